/*
 * Runs a background thread that listens on loopback port 8091 and gives each accepted TCP
 * connection to a new DecoderWorker, which serves that client on its own thread. The constructor
 * starts the thread at once. threadMain first touches ANPRDecode and SADlVl so their static setup
 * runs before any client is served. The listener is created lazily and is retried on each pass if
 * binding failed. Stop clears threadMustRun, waits up to 30 seconds for the loop to end and aborts
 * it after that, then stops the listener.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
namespace ZenroLin.Mobile.DecoderService
{
    public class DecoderService
    {
        private const int listenerPort = 8091;
        private bool threadRunning = false;
        /// <summary>
        /// threadMustRun asks the loop to keep going; threadRunning reports whether the loop is
        /// still executing, and ThreadStop polls it.
        /// </summary>
        private bool threadMustRun = false;
        private Thread thMain = null;
        private Logger logger = null;
        private TcpListener listener = null;
        /// <summary>
        /// Program's Main polls this flag to decide when to call Stop.
        /// </summary>
        public bool ExitMainLoop { get; set; }
        private bool ListenerCheck()
        {
            try
            {
                if (listener == null)
                {
                    listener = new TcpListener(new IPAddress(new byte[] { 127, 0, 0, 1 }), listenerPort);
                    listener.Start();
                }
            }
            catch (Exception ex)
            {
                listener = null;
                logger.Exception(ex, "ListenerCheck");
            }
            // If Start throws, listener is cleared, so the next call tries the bind again.
            return listener != null;
        }
        private void threadMain()
        {
            threadRunning = true;
            // These calls run the static constructors, so engine creation and barcode manager
            // setup happen on this thread before the first client.
            ANPRDecode.Check();
            SADlVl.Check();
            while (threadMustRun)
            {
                try
                {
                    // Pending is checked first so AcceptTcpClient never blocks, which keeps the
                    // loop able to see threadMustRun change.
                    if (ListenerCheck())
                        if (listener.Pending())
                        {
                            // The worker is not stored: its constructor starts its own thread, and
                            // it ends through its idle timeout.
                            new DecoderWorker(listener.AcceptTcpClient());
                        }
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues while threadMustRun holds.
                    logger.Exception(ex, "threadMain");
                }
            }
            threadRunning = false;
        }
        public DecoderService() 
        {
            logger = new Logger();
            ThreadStart();
        }
        /// <summary>
        /// Stops accepting new clients and frees the port. Workers already running are not stopped
        /// and end through their own timeout.
        /// </summary>
        public void Stop() 
        {
            try
            {
                ThreadStop();
                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "Stop");
            }
        }
        private bool ThreadStart()
        {
            try
            {
                // Any running loop is stopped first, so a restart never leaves two loops running.
                ThreadStop();
                threadRunning = false;
                threadMustRun = true;
                thMain = new Thread(threadMain);
                thMain.Start();
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStart");
            }
            return false;
        }
        private void ThreadStop()
        {
            try
            {
                threadMustRun = false;
                if (thMain != null)
                {
                    if (threadRunning)
                    {
                        // Polls every 10 ms; after 30 seconds without the loop ending, the thread
                        // is aborted.
                        DateTime timeCheck = DateTime.Now;
                        while (threadRunning)
                        {
                            if ((DateTime.Now - timeCheck).TotalSeconds > 30)
                            {
                                thMain.Abort();
                                break;
                            }
                            Thread.Sleep(10);
                        }
                    }
                    thMain = null;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStop");
            }
        }
    }
}
