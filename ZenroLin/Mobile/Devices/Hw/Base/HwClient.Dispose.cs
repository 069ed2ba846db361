/*
 * Shuts down a client by stopping its receive loop and then closing its connection, with any error
 * passed to the exception handler.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;
    using System.Net.Sockets;
    using System.Windows.Forms;

    using ZenroLin.Exceptions;
    using ZenroLin.Mobile.Configuration;
    using ZenroLin.Mobile.Devices.Hw.Base.packets;

    public partial class HwClient
    {
        #region IDisposable Members

        /// <summary>
        /// Stops the receive thread and closes the connection.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The loop is stopped first so it no longer polls the socket being closed.
                this.ThreadStop();
                this.ConnectionClose();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, false);
            }
        }

        #endregion IDisposable Members
    }
}
