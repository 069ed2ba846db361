using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Utility
{
    /// <summary>
    /// The UtilMethods Class provides access to Native Methods and Device Specific Queries
    /// </summary>
    public static class UtilMethods
    {

        #region Public Data Types
        public enum KeyboardType
        {
            Key43 = 1,
            Key56 = 2,
            Key35 = 3,
            Key25 = 4,
            /// <summary>
            /// Key56CALC has the same value as Key25 (4), so a value of 4 cast to this enum can
            /// show as either name.
            /// </summary>
            Key56CALC = 4,   // used with CALCDEV3
            Key36 = 5,    // YKDII
            Key29 = 12,
            Key38 = 13,
            Key45 = 14,    // 9540
            Key31 = 15,    // 9500&9510
            Key55 = 19,
            Key34 = 20,
            Key43a = 21,
            KeyUPS = 22
        }

        /// <summary>
        /// Keyboard Scanner Types
        /// </summary>
        public enum ScannerType
        {
            /// <summary>
            /// Unknown (-1) is not produced by GetScannerType itself; any int the HAL returns is
            /// cast through unchecked.
            /// </summary>
            Unknown = -1,
            None = 0,
            It4200 = 1,
            Se1200 = 2,
            Se1223 = 3,
            RfId = 4,
            It4000 = 5,
            It4100 = 6,
            It4300 = 7,
            It5100 = 8,
            It5300 = 9,
            N5603 = 12,
            N5600 = 13
        }
        #endregion

        #region P/Invoke
        [DllImport("coredll.dll", EntryPoint = "SetCleanRebootFlag", SetLastError = true)]
        extern static private void sysSetCleanRebootFlag();

        [DllImport("coredll.dll", EntryPoint = "GwesPowerOffSystem", SetLastError = true)]
        extern static private void sysGwesPowerOffSystem();
        #endregion


        #region Device Methods

        #region HalStrings IOCTLHAL Functions

        #region Public Methods

        /// <summary>
        /// Get the Device Serial Number
        /// </summary>
        /// <returns>The Device Serial Number</returns>
        public static string GetSerialNumber()
        {
            string strSerialNumber = string.Empty;

            try
            {
                // Attempt to Get the Serial Number Extended
                strSerialNumber = IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.SerialNumberEx);
                // An empty extended serial number falls back to the plain one; the result is
                // trimmed only at the end, so a whitespace-only extended value does not trigger
                // the fallback.
                if (String.Compare(string.Empty, strSerialNumber) == 0)
                {
                    // Fall Back to Serial Number
                    strSerialNumber = IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.SerialNumber);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return strSerialNumber.Trim();
        }

        #endregion

        #region Kernel Methods

        #region Public Methods

        /// <summary>
        /// Get the Kernel Version
        /// </summary>
        /// <returns>The Kernel Version</returns>
        public static string GetKernelVersion()
        {
            StringBuilder strKernelVersion;
            try
            {
                strKernelVersion = new StringBuilder();
                // Get the Major Version
                strKernelVersion.Append(IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KernelMajorVersion, 0).ToString().Trim());
                strKernelVersion.Append(".");
                // Get the Minor Version
                strKernelVersion.Append(String.Format("{0:D2}", IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KernelMinorVersion, 0)).Trim());
                // Get the Suffix Version
                strKernelVersion.Append(IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KernelSuffixVersion).Trim());
                // Return the Concatenation of the Above
                return strKernelVersion.ToString().Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Kernel Date
        /// </summary>
        /// <returns>The Kernel Date</returns>
        public static string GetKernelDate()
        {
            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KernelDate).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Kernel Time
        /// </summary>
        /// <returns>The Kernel Time</returns>
        public static string GetKernelTime()
        {
            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KernelTime).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region Bootloader Methods

        #region Public Methods
        /// <summary>
        /// Get the Boot Loader Version
        /// </summary>
        /// <returns>The Boot Loader Version</returns>
        public static string GetBootLoaderVersion()
        {
            StringBuilder strBootLoaderVersion;
            try
            {
                strBootLoaderVersion = new StringBuilder();
                // Get the Major Version
                strBootLoaderVersion.Append(IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.BootloaderMajorVersion, 0).ToString().Trim());
                strBootLoaderVersion.Append(".");
                // Get the Minor Version
                strBootLoaderVersion.Append(String.Format("{0:D2}", IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.BootloaderMinorVersion, 0)).Trim());
                // Get the Suffix Version
                strBootLoaderVersion.Append(IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.BootloaderSuffixVersion).Trim());
                // Return the Concatenation of the Above
                return strBootLoaderVersion.ToString().Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Boot Loader Date
        /// </summary>
        /// <returns>The Boot Loader Date</returns>
        public static string GetBootLoaderDate()
        {
            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.BootloaderDate).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Boot Loader Time
        /// </summary>
        /// <returns>The Boot Loader Time</returns>
        public static string GetBootLoaderTime()
        {

            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.BootloaderTime).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region Keyboard Methods

        #region Public Methods

        /// <summary>
        /// Get the Keyboard Version
        /// </summary>
        /// <returns>The Keyboard Version</returns>
        public static string GetKeyboardVersion()
        {
            StringBuilder strKeyboardVersion;
            try
            {
                strKeyboardVersion = new StringBuilder();
                // Get the Major Version
                strKeyboardVersion.Append(IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KeyboardMajorVersion, 0).ToString().Trim());
                strKeyboardVersion.Append(".");
                // Get the Minor Version
                strKeyboardVersion.Append(String.Format("{0:D2}", IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KeyboardMinorVersion, 0)).Trim());
                // Get the Suffix Version
                strKeyboardVersion.Append(IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KeyboardSuffixVersion).Trim());
                // Return the Concatenation of the Above
                return strKeyboardVersion.ToString().Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Keyboard Type
        /// </summary>
        /// <returns>The Keyboard Type</returns>
        public static KeyboardType GetKeyboardType()
        {
            try
            {
                // The raw HAL value is cast with no range check, so an unlisted value gives an
                // unnamed enum value.
                return (KeyboardType)IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.KeyboardType, 0);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region Scanner Methods

        #region Public Methods

        /// <summary>
        /// Get the Keyboard Scanner, if any.
        /// </summary>
        /// <returns>The Scanner Type</returns>
        public static ScannerType GetScannerType()
        {
            try
            {
                return (ScannerType)IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.ScannerType, 0);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region Hardware Methods

        #region Public Methods

        /// <summary>
        /// Get the Hardware Revision
        /// </summary>
        /// <returns>The Hardware Revision Number</returns>
        public static string GetHardwareRev()
        {
            string strHardwareRevision;
            try
            {
                strHardwareRevision = IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.HardwareRevision, 0).ToString().Trim();
            }
            catch (Exception)
            {
                throw;
            }
            return strHardwareRevision;
        }

        /// <summary>
        /// Get the Date the device was assembled apon
        /// </summary>
        /// <returns>The Assembly Date</returns>
        public static string GetManufacturingDate()
        {
            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.ManufactureDate).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Device Part Number
        /// </summary>
        /// <returns>The Part Number</returns>
        public static string GetPartNumber()
        {
            string strPartNumber = string.Empty;
            try
            {
                // Attempt to Get the PartNumber EX
                strPartNumber = IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.PartNumberEx);
                    // If empty, fall back to PartNumber
                if(String.Compare(string.Empty,strPartNumber) == 0)
                {
                    strPartNumber = IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.PartNumber);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return strPartNumber.Trim();
        }

        /// <summary>
        /// Is the Device a Touch Panel
        /// </summary>
        /// <returns>True if device has a touch panel, Otherwise False</returns>
        public static bool IsTouchPanel()
        {
            try
            {
                // Any positive touch-panel type counts as a touch panel; zero or a negative value
                // does not.
                if (0 < IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.TouchpanelType, 0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Configuration Number of the Device
        /// </summary>
        /// <returns>The Configuration Number</returns>
        public static string GetConfigurationNumber()
        {
            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.ConfigurationNumber).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Model Number for the Device
        /// </summary>
        /// <returns>The Model Number</returns>
        public static string GetModelNumber()
        {
            string strModelNumber;
            try
            {
                strModelNumber = IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.ModelNumber, 0).ToString().Trim();
            }
            catch (Exception)
            {
                throw;
            }
            return strModelNumber;
        }

        /// <summary>
        /// Get the CPLD Firmware version information for the device
        /// The CPLD is a Compexx Programmable Logic Device (Chip) 
        /// used for hardware control. e.i. Back light, Color LCD, Wan power
        /// </summary>
        /// <returns>The CPLD Revision</returns>
        public static string GetCPLDVersion()
        {
            try
            {
                return IOCTLDefs.GetDeviceInfo(IOCTLDefs.HalStrings.CpldRevision).Trim();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region Power and Reboot Methods

        #region Public Methods

        /// <summary>
        /// Gets the Handle to the Window
        /// </summary>
        /// <param name="CLASSNAME"></param>
        /// <param name="CONTROL_TITLE"></param>
        /// <returns></returns>
        public static IntPtr GetWindowHandle(string CLASSNAME, string CONTROL_TITLE)
        {
            try
            {
                IntPtr hWnd = IntPtr.Zero;
                IntPtr siblingHWnd;
                char[] charBuffer = new char[128];
                int count = 0;

                //  First check if you are it
                hWnd = WinAPI.sysFindWindow(CLASSNAME, null);
                WinAPI.sysGetWindowText(hWnd, charBuffer, charBuffer.Length);

                string returnvalue = new string(charBuffer);    //convert back to string
                // The buffer is read up to the first NUL; a title filling all 128 chars with no
                // NUL makes IndexOf return -1, and Substring then throws.
                returnvalue = returnvalue.Substring(0, returnvalue.IndexOf('\0'));
                if (returnvalue == CONTROL_TITLE) return hWnd;

                // first check the first child,  do a quick sweep
                hWnd = WinAPI.sysGetWindow(hWnd, WinAPI.GetWindowType.Child);

                int j;

                // Up to 101 siblings are scanned, each one searched down at most 5 levels of first
                // children; siblingHWnd restores the sibling before moving to the next one.
                for (count = 0; count <= 100; count++)
                {
                    siblingHWnd = hWnd;
                    for (j = 0; j < 5; j++)
                    {
                        WinAPI.sysGetWindowText(hWnd, charBuffer, charBuffer.Length);
                        returnvalue = new string(charBuffer);    //convert back to string
                        returnvalue = returnvalue.Substring(0, returnvalue.IndexOf('\0'));
                        if (returnvalue == CONTROL_TITLE)
                        {
                            return hWnd;
                        }
                        hWnd = WinAPI.sysGetWindow(hWnd, WinAPI.GetWindowType.Child);
                        if (hWnd == IntPtr.Zero) break;
                    }
                    hWnd = siblingHWnd;
                    hWnd = WinAPI.sysGetWindow(hWnd, WinAPI.GetWindowType.Next);
                    if (hWnd == IntPtr.Zero) break;
                }
                hWnd = IntPtr.Zero;
                // The fallback scan starts from the first top-level window and matches by class
                // name and title; count carries over from the loop above, so this scan gets only
                // the steps the first pass left unused.
                hWnd = WinAPI.sysGetWindow(IntPtr.Zero, WinAPI.GetWindowType.Child);

                string classvalue;

                //sanity check
                while (count++ < 100)
                {
                    WinAPI.sysGetClassName(hWnd, charBuffer, charBuffer.Length);
                    classvalue = new string(charBuffer);    //convert back to string
                    classvalue = classvalue.Substring(0, classvalue.IndexOf('\0'));

                    if (classvalue == CLASSNAME)
                    {
                        WinAPI.sysGetWindowText(hWnd, charBuffer, charBuffer.Length);
                        returnvalue = new string(charBuffer);    //convert back to string
                        returnvalue = returnvalue.Substring(0, returnvalue.IndexOf('\0'));
                        if (returnvalue == CONTROL_TITLE)
                            return hWnd;
                    }
                    hWnd = WinAPI.sysGetWindow(hWnd, WinAPI.GetWindowType.Next);
                }

                // Running out of steps returns IntPtr.Zero, the same as not found.
                if (count >= 100) hWnd = IntPtr.Zero;
                return hWnd;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Determies If the Application is Already Running
        /// </summary>
        /// <param name="windowName"></param>
        /// <returns></returns>
        public static bool IsAlreadyRunning(string windowName)
        {
            try
            {
                // This class name is the one used for .NET Compact Framework forms, so only
                // managed forms with this exact title are matched; the one found is brought to the
                // front.
                IntPtr hWnd = WinAPI.sysFindWindow("#NETCF_AGL_BASE_", windowName);
                if (!hWnd.Equals(new IntPtr(0)))
                {
                    WinAPI.sysSetForegroundWindow(hWnd);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Enable or Disable Power On the Serial Port Backup Battery Pack
        /// </summary>
        /// <param name="enable"></param>
        public static void EnableSerialPower(bool enable)
        {
            try
            {
                // Local Variable Definitions
                int retValue = 0;
                bool halOK = false;
                IOCTLDefs.HalStrings halDefString;
                
                {
                    // Which Command to Pass
                    if (enable)
                    {
                        halDefString = IOCTLDefs.HalStrings.Serial5VEnable; 
                    }
                    else
                    {
                        halDefString = IOCTLDefs.HalStrings.Serial5VDisable;
                    }

                    //	Execute it
                    halOK = IOCTLDefs.sysKernelIoControl(halDefString, null, 0, null, 0, ref retValue);

                    if (false == halOK)
                    {
                        throw new Exception("Enable serial power fail.");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Forces a  Warm Reset of the Device
        /// </summary>
        public static void WarmReset()
        {
            try
            {
                int dwRetVal = 0;
                int unused = 0;

                // The reboot call's result is ignored; on success control is not expected to
                // return.
                IOCTLDefs.sysKernelIoControl(IOCTLDefs.HalStrings.Reboot, null, 0, ref unused, 0, ref dwRetVal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Forces a Cold Reset of the Device
        /// </summary>
        public static void ColdReboot()
        {
            try
            {
                // Local Variable Definitions
                int outValue = 0;
                int unused = 0;

                // If the HAL cold boot is refused, the clean-reboot flag is set and a warm reset
                // is made, so the next boot starts clean.
                if (false == IOCTLDefs.sysKernelIoControl(IOCTLDefs.HalStrings.ColdBoot, null, 0, ref unused, 0, ref outValue))
                {
                    sysSetCleanRebootFlag();
                    WarmReset();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Forces a Factory Reset of the Device
        /// </summary>
        public static void FactoryReset()
        {
            try
            {
                int retValue = 0;
                int unused = 0;

                // The checks short-circuit: a cold boot is tried only if factory reset fails, and
                // the warm reset with the clean flag runs only if both fail.
                if (false == IOCTLDefs.sysKernelIoControl(IOCTLDefs.HalStrings.FactoryReset, null, 0, ref unused, 0, ref retValue)
                    && false == IOCTLDefs.sysKernelIoControl( IOCTLDefs.HalStrings.ColdBoot, null, 0, ref unused, 0, ref retValue))
                {
                    sysSetCleanRebootFlag();
                    WarmReset();
                }
                // Hopefully 'We've Gone Dark Cap'n'
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the Screen Black and Wait for on Off or There Abouts to Resume Device
        /// </summary>
        public static void SuspendDevice()
        {
            try
            {
                // Returns after the device wakes; the caller runs on after resume.
                sysGwesPowerOffSystem();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #endregion

        #endregion
    }
}
