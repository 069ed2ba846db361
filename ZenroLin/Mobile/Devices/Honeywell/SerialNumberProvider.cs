/*
 * Supplies the device serial number, read once from the embedded utility and then kept in a static
 * field shared by all instances.
 */
using MiveRix.Embedded.Utility;

namespace ZenroLin.Mobile.Devices.Honeywell
{
    public class SerialNumberProvider : ZenroLin.Mobile.Devices.IDeviceDetailProvider
    {
        private static string serialNumber;

        #region IDeviceDetailProvider Members

        public string GetSerialNumber()
        {
            if (serialNumber == null)
            {
                serialNumber = MiveRix.Embedded.Utility.UtilMethods.GetSerialNumber();
            }

            return serialNumber;
        }

        #endregion

    }
}
