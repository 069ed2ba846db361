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
                    this.inCommndWaitReply = true;

                    /// Any connection?
                    if (this.clentConnection == null)
                    {
                        /// No connection
                        return null;
                    }

                    /// Wait for data
                    var done = false;
                    var dt = DateTime.Now;

                    while (!done)
                    {
                        if (this.packetQueue.Any())
                        {
                            lock (this.packetQueue)
                            {
                                var o = this.packetQueue.Dequeue();
                                done = true;

                                return o;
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
                // Always cleared, even on early return, so async processing resumes.
                this.inCommndWaitReply = false;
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
                if (this.clentConnection != null)
                {
                    //// Forceful close
                    try
                    {
                        // The socket is closed before the TcpClient wrapper, and each close has
                        // its own try, so a failure in one still runs the other; the field is then
                        // always nulled.
                        this.clentConnection.Client.Close();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandling.HandleException(ex);
                    }

                    //// graceful close
                    try
                    {
                        this.clentConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandling.HandleException(ex);
                    }
                }

                this.clentConnection = null;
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
                if ((this.clentConnection != null) && !this.clentConnection.Client.Connected)
                {
                    //// No longer connected
                    this.ConnectionClose();
                }

                //// We are connected
                if (this.clentConnection != null)
                {
                    return true;
                }

                //// Try establich connection, on-demand
                try
                {
                    this.clentConnection = new TcpClient();
                    this.clentConnection.NoDelay = true;
                    var a = new byte[4];
                    a[0] = 127;
                    a[3] = 1;
                    this.clentConnection.Connect(new IPEndPoint(new IPAddress(a), serverPort));
                }
                catch (Exception ex)
                {
                    // Failures during startup probing are expected while the helper is still
                    // launching, so they are not reported.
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

            return this.clentConnection != null;
        }
    }
}
