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
        /// Only stops the receive thread; the socket is not closed here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.ThreadStop();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, false);
            }
        }

        #endregion IDisposable Members
    }
}
