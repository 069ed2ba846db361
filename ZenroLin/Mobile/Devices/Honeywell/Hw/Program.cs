using System.Windows.Forms;
using ZenroLin.Mobile.Devices.Hw.Base;

namespace ZenroLin.Mobile.Devices.Honeywell.Hw
{
    static class Program
    {
        /// <summary>
        /// Serves the Honeywell devices on 127.0.0.1:8092 while the scan form is open.
        /// </summary>
        static void Main()
        {
            var frm = new frmScan();
            using (var server = new HoneywellHwServer(frm))
            using ((HardwareProvider)server.HardwareProvider)
            {
                Application.Run(frm);
            }
        }
    }
}
