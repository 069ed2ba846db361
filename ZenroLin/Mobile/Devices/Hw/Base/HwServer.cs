/*
 * Runs a loopback TCP server for hardware requests. The constructor starts a background thread
 * that opens the listener on first use and gives the form it was passed to the subclass's
 * HardwareProvider. The thread then polls about every 10 ms, accepting at most one pending
 * connection per pass and handing it, with the provider, to a new HwServerWorker that serves that
 * client on its own thread. Dispose asks the loop to end, waits for it and then stops the
 * listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public abstract class HwServer : IDisposable
    {
        #region Variables
        protected static volatile object HardwareProvidersingletonLock = new object();
        protected static IHardwareProvider HardwareProvidersingleton = null;
        
        #region Listener
        private const int listenerPort = 8092;
        #endregion
        #region Threading
        /// <summary>
        /// The loop sets threadRunning while it is alive; threadMustRun is the request to keep
        /// going, and ThreadStop clears it.
        /// </summary>
        private bool threadRunning = false;
        private bool threadMustRun = false;
        private Thread thMain = null;
        #endregion
        #region Misc
        Logger logger;
        private TcpListener listener = null;
        frmScan frm = null;
        #endregion
        #endregion

        #region Concrete methods

        #region XThread
        private void threadMain()
        {
            threadRunning = true;
            // This is set once before accepting begins, so workers reach the form through the
            // provider they are given.
            HardwareProvider.ScanForm = frm;
            while (threadMustRun)
            {
                try
                {
                    if (ListenerCheck())
                        if (listener.Pending())
                            new HwServerWorker(listener.AcceptTcpClient(), HardwareProvider);

                    Thread.Sleep(10);

                }
                catch (Exception ex)
                {
                    // Errors are logged and polling continues; if the listener failed to start,
                    // ListenerCheck tries again on the next pass.
                    logger.Exception(ex, "threadMain");
                }
            }

            threadRunning = false;

        }
        #endregion

        /// <summary>
        /// Creates and starts the listener lazily. If Start throws, the unstarted listener is
        /// dropped, so the next pass tries again.
        /// </summary>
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

            return (listener != null);
        }

        private bool ThreadStart()
        {
            try
            {
                // Stops any loop and listener that are already running before a new thread is
                // created.
                ThreadStop();

                threadRunning = false;
                threadMustRun = true;
                thMain = new Thread(threadMain);
                thMain.IsBackground = true;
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
                        // Polls every 10 ms; if the loop has not cleared threadRunning within 30
                        // seconds, the thread is aborted.
                        DateTime stopStarted = DateTime.Now;
                        do
                        {
                            if ((DateTime.Now - stopStarted).TotalSeconds > 30d)
                            {
                                thMain.Abort();
                                break;
                            }
                            Thread.Sleep(10);
                        }
                        while (threadRunning);
                    }
                    thMain = null;
                }

                // The listener is stopped only after the thread has finished, so the loop cannot
                // reopen it afterwards.
                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStop");
            }
        }

        /// <summary>
        /// The accept thread starts here, before the constructor returns.
        /// </summary>
        protected HwServer(frmScan form)
        {
            logger = new Logger();
            this.frm = form;
            ThreadStart();
        }
        #endregion

        #region Implementing IDisposable
        public void Dispose()
        {
            try
            {
                ThreadStop();
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "Dispose");
            }
        }
        #endregion

        public abstract IHardwareProvider HardwareProvider { get; }
    }
}
