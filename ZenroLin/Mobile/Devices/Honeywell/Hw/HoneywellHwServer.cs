using ZenroLin.Mobile.Devices.Hw.Base;

namespace ZenroLin.Mobile.Devices.Honeywell.Hw
{
    /// <summary>
    /// The hardware service for the Honeywell devices; every connection shares one provider.
    /// </summary>
    public class HoneywellHwServer : HwServer
    {
        public HoneywellHwServer(frmScan form)
            : base(form)
        {
        }

        public override IHardwareProvider HardwareProvider
        {
            get
            {
                return SingletonHelper.AquireSingleton<IHardwareProvider, HoneywellHardwareProvider>(HardwareProvidersingletonLock, ref HardwareProvidersingleton);
            }
        }
    }
}
