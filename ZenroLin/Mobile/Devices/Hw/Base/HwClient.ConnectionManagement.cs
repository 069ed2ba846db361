/*
 * Keeps one TCP link to a local hardware provider process and uses it to wait for command replies.
 * ConnectionCheck opens the link on demand, ConnectionClose tears it down, and ConnectionWaitReply
 * polls the packet queue that the reader loop fills. While a wait is in progress, the
 * inCommandWaitReply flag stops the reader loop from handing queued packets to the async
 * dispatcher, so the reply stays in the queue for the waiting caller.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows.Forms;

    using ZenroLin.Exceptions;
    using ZenroLin.Mobile.Configuration;
    using ZenroLin.Mobile.Devices.Hw.Base.packets;

    public partial class HwClient
    {
        /// <summary> Connect wait replay </summary>
        private pktBase ConnectionWaitReply(int waitTimeout)
        {
            try
            {
                try
                {
                    /// we are waiting for acks in command mode
                    this.inCommandWaitReply = true;

                    /// Any connection?
                    if (this.clientConnection == null)
                    {
                        /// No connection
                        return null;
                    }

                    /// Wait for data
                    var done = false;
                    // The start time is taken once; waitTimeout counts in seconds from here. With
                    // waitTimeout 10, the loop gives up after roughly 10 s of 10 ms polls.
                    var dt = DateTime.Now;

                    while (!done)
                    {
                        // The queue is tested outside the lock, so a packet may be seen one poll
                        // late.
                        if (this.packetQueue.Any())
                        {
                            lock (this.packetQueue)
                            {
                                var packet = this.packetQueue.Dequeue();
                                done = true;

                                // Whatever packet is at the head of the queue is returned,
                                // whatever its type; callers cast it and treat a mismatch as no
                                // reply.
                                return packet;
                            }
                        }
                        Thread.Sleep(10);

                        /// check
                        if ((DateTime.Now - dt).TotalSeconds > waitTimeout)
                        {
                            /// timeout passed, no reply
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandling.HandleException(ex);
                }
            }
            finally
            {
                // Runs on every exit, including the early null return and the return from inside
                // the loop, so async dispatch resumes after each command.
                this.inCommandWaitReply = false;
            }

            /// Default no reply
            return null;
        }

        /// <summary> Close connection to server </summary>
        protected void ConnectionClose()
        {
            try
            {
                /// Have connection
                if (this.clientConnection != null)
                {
                    //// Forceful close
                    try
                    {
                        // The socket and the TcpClient are closed in separate try blocks, so a
                        // failure on the socket still lets the client be closed.
                        this.clientConnection.Client.Close();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandling.HandleException(ex);
                    }

                    //// graceful close
                    try
                    {
                        this.clientConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandling.HandleException(ex);
                    }
                }

                // The field is cleared even if both closes threw, so the next ConnectionCheck
                // always builds a fresh client.
                this.clientConnection = null;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary> Check connnection </summary>
        protected bool ConnectionCheck(bool inStartup)
        {
            try
            {
                //// Is Connected
                if ((this.clientConnection != null) && !this.clientConnection.Client.Connected)
                {
                    //// No longer connected
                    this.ConnectionClose();
                }

                //// We are connected
                if (this.clientConnection != null)
                {
                    return true;
                }

                //// Try establich connection, on-demand
                try
                {
                    // NoDelay turns off Nagle batching, so small command packets go out at once
                    // instead of waiting to coalesce.
                    this.clientConnection = new TcpClient();
                    this.clientConnection.NoDelay = true;
                    var loopback = new byte[4];
                    loopback[0] = 127;
                    loopback[3] = 1;
                    this.clientConnection.Connect(new IPEndPoint(new IPAddress(loopback), serverPort));
                }
                catch (Exception ex)
                {
                    // During startup the provider may not be listening yet, so connect failures
                    // are expected and not reported.
                    if (!inStartup)
                    {
                        ExceptionHandling.HandleException(ex);
                    }

                    this.ConnectionClose();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

            // True only if a client still exists, either the earlier live one or a newly connected
            // one.
            return this.clientConnection != null;
        }
    }
}
