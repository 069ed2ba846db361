/*
 * Wraps Windows CE coredll calls that read device identity strings and force a power state. The
 * OEM and platform readers fill a 256-character buffer through SystemParametersInfoW and return a
 * caller-chosen fallback when the call reports failure. Their parameterless overloads use null as
 * that fallback and turn it into an exception. Shutdown and Reboot call SetSystemPowerState with
 * POWER_FORCE.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZenroLin.Mobile.Config.WinAPI
{
    class Device
    {
        [DllImport("coredll.dll")]
        public static extern int SetSystemPowerState(string psState, PowerState StateFlags, PowerRequirement Options);

        /// <summary>
        /// The Unicode charset matches the W entry point, so the StringBuilder is marshaled as a
        /// wide-character buffer that the native call writes into.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        private static extern int SystemParametersInfoW(SystemParametersInfoActions action, uint uiParam, StringBuilder pvParam, uint fWinIni);

        public enum SystemParametersInfoActions : uint
        {
            SPI_GETPLATFORMTYPE = 0x0101,
            SPI_GETOEMINFO = 0x0102,
        }

        public enum PowerState
        {
            POWER_STATE_ON = 0x10000,
            POWER_STATE_OFF = 0x20000,
            POWER_STATE_CRITICAL = 0x40000,
            POWER_STATE_BOOT = 0x80000,
            POWER_STATE_IDLE = 0x100000,
            POWER_STATE_SUSPEND = 0x200000,
            POWER_STATE_UNATTENDED = 0x400000,
            POWER_STATE_RESET = 0x800000,
            POWER_STATE_USERIDLE = 0x1000000,
            POWER_STATE_PASSWORD = 0x10000000,
        }

        public enum PowerRequirement
        {
            POWER_NAME = 1,  // pszDeviceName is valid and lower case 
            POWER_FORCE = 0x00001000,// ignore any Power Managable requests.
            POWER_DUMPDW = 0x00002000// dump all device states to stable storage.
        } 

        public static string GetOemInfo(string onError)
        {
            // The capacity of 256 is passed as uiParam, telling the native call how many
            // characters the buffer can hold.
            StringBuilder buf = new StringBuilder(256);

            // A zero return means failure, and onError is then returned as given, null included.
            if (SystemParametersInfoW(SystemParametersInfoActions.SPI_GETOEMINFO,
              (uint)buf.Capacity,
              buf,
              0) == 0)
            {
                return onError;
            }
            else
            {
                return buf.ToString();
            }
        }

        public static string GetOemInfo()
        {
            string OemInfo = GetOemInfo(null);
            // Null can come only from the failure path, because StringBuilder.ToString never
            // returns null and null was passed as the fallback.
            if (OemInfo == null)
            {
                throw new Exception("Error getting OEM info.");
            }
            return OemInfo;
        }

        public static string GetPlatformType(string onError)
        {
            StringBuilder buf = new StringBuilder(256);

            if (SystemParametersInfoW(SystemParametersInfoActions.SPI_GETPLATFORMTYPE,
              (uint)buf.Capacity,
              buf,
              0) == 0)
            {
                return onError;
            }
            else
            {
                return buf.ToString();
            }
        }

        public static string GetPlatformType()
        {
            string PlatformInfo = GetPlatformType(null);
            if (PlatformInfo == null)
            {
                throw new Exception("Error getting platform info.");
            }
            return PlatformInfo;
        }

        public static string GetDeviceString()
        {
            // A failed lookup does not throw here; "Unknown" takes the place of the OEM string.
            return GetOemInfo("Unknown");
        }

        public static void Shutdown()
        {
            // Passes no device name and asks for the off state with POWER_FORCE; the native result
            // is discarded.
            SetSystemPowerState(null, PowerState.POWER_STATE_OFF, PowerRequirement.POWER_FORCE);
        }

        public static void Reboot()
        {
            SetSystemPowerState(null, PowerState.POWER_STATE_RESET, PowerRequirement.POWER_FORCE);
        }
    }
}
