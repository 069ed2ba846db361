/*
 * IOCTLDefs holds Windows CE KernelIoControl and DeviceIoControl P/Invoke declarations from
 * coredll.dll, together with the control codes used to query or drive the device. The codes are
 * built at compile time by putting a device type in the high bits and ORing in a low value.
 * GetDeviceInfo wraps KernelIoControl for one of two outputs: an Int32 filled in place, or a
 * wide-character buffer turned into a string.
 */
using System;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Utility
{
	internal static class IOCTLDefs
	{

		//constants for IOCTL codes
		#region Constants
		private const uint FILE_DEVICE_HAL    = 0x00000101;
		/// <summary>
		/// These device-type values go into bits 16 and up of the composed codes below.
		/// </summary>
		private const uint FILE_DEVICE_KEYBOARD = 0x0000000b;
		private const uint FILE_DEVICE_BATTERY = 0x00000029;
		private const uint FILE_DEVICE_SERIAL_PORT = 0x0000001b;
		private const uint METHOD_BUFFERED    = 0x00000000;
		private const uint FILE_ANY_ACCESS    = 0x00000000;
		/// <summary>
		/// For HAL, 0x101 &lt;&lt; 16 gives 0x01010000, and the access bits add 0. Reboot therefore
		/// becomes 0x01010000 | 0x3c = 0x0101003C.
		/// </summary>
		private const uint IOCTL_HAL = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14);
		private const uint IOCTL_KB = ((FILE_DEVICE_KEYBOARD) << 16) | ((FILE_ANY_ACCESS) << 14);
		private const uint IOCTL_BAT = ((FILE_DEVICE_BATTERY) << 16) | ((FILE_ANY_ACCESS) << 14);
		private const uint IOCTL_SERIAL = ((FILE_DEVICE_SERIAL_PORT) << 16) | ((FILE_ANY_ACCESS) << 14);
		#endregion

		#region Enumerations
        /// <summary>
        /// The enum has uint as its base type, so a member can be passed directly as the control
        /// code to the KernelIoControl declarations.
        /// </summary>
        internal enum HalStrings : uint
        {
            Reboot = IOCTLDefs.IOCTL_HAL | 0x3c
            ,
            ColdBoot = IOCTLDefs.IOCTL_HAL | 0x25cc
            ,
            FactoryReset = IOCTLDefs.IOCTL_HAL | 0x25d4
            ,

            HardwareRevision = IOCTLDefs.IOCTL_HAL | 0x20d4
            ,
            ScannerType = IOCTLDefs.IOCTL_HAL | 0x20d8
            ,
            ManufactureDate = IOCTLDefs.IOCTL_HAL | 0x23f0
            ,
            SerialNumber = IOCTLDefs.IOCTL_HAL | 0x23f4
            ,
            SerialNumberEx = IOCTLDefs.IOCTL_HAL | 0x2418
            ,
            PartNumber = IOCTLDefs.IOCTL_HAL | 0x23f8
            ,
            PartNumberEx = IOCTLDefs.IOCTL_HAL | 0x241c
            ,
            TouchpanelType = IOCTLDefs.IOCTL_HAL | 0x23fc
            ,
            SpecialPartNumber = IOCTLDefs.IOCTL_HAL | 0x2400
            ,
            ModelNumber = IOCTLDefs.IOCTL_HAL | 0x2404
            ,
            CpldRevision = IOCTLDefs.IOCTL_HAL | 0x23a4
            ,

            ConfigurationNumber = IOCTLDefs.IOCTL_HAL | 0x2424
            ,

            BootloaderMajorVersion = IOCTLDefs.IOCTL_HAL | 0x2260
            ,
            BootloaderMinorVersion = IOCTLDefs.IOCTL_HAL | 0x2264
            ,
            BootloaderSuffixVersion = IOCTLDefs.IOCTL_HAL | 0x2268
            ,
            BootloaderDate = IOCTLDefs.IOCTL_HAL | 0x226c
            ,
            BootloaderTime = IOCTLDefs.IOCTL_HAL | 0x2270
            ,

            KernelMajorVersion = IOCTLDefs.IOCTL_HAL | 0x2580
            ,
            KernelMinorVersion = IOCTLDefs.IOCTL_HAL | 0x2584
            ,
            KernelSuffixVersion = IOCTLDefs.IOCTL_HAL | 0x2588
            ,
            KernelDate = IOCTLDefs.IOCTL_HAL | 0x258c
            ,
            KernelTime = IOCTLDefs.IOCTL_HAL | 0x2590
            ,

            KeyboardType = IOCTLDefs.IOCTL_KB | 0x20d0
            ,
            KeyboardMajorVersion = IOCTLDefs.IOCTL_KB | 0x20d4
            ,
            KeyboardMinorVersion = IOCTLDefs.IOCTL_KB | 0x20d8
            ,
            KeyboardSuffixVersion = IOCTLDefs.IOCTL_KB | 0x20dc
            ,

            BatterySerialNumber = IOCTLDefs.IOCTL_BAT | 0x20d0
            ,

            /// <summary>
            /// These two values are not combined with any device-type prefix, so they go to the
            /// call exactly as written.
            /// </summary>
            FiveVoltEnable = 0x11
            ,
            FiveVoltDisable = 0x12
            ,
            Serial5VEnable = IOCTLDefs.IOCTL_SERIAL | 0x20f8
            ,
            Serial5VDisable = IOCTLDefs.IOCTL_SERIAL | 0x20fc
            ,


        }
#endregion enumerations

        /// <summary>
        /// Two declarations share the same entry point and differ only in the output buffer: a char
        /// array for text or a ref Int32 for a number.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern bool sysKernelIoControl(
            IOCTLDefs.HalStrings dwIoControlCode,
			String lpInBuf,
			Int32  nInBufSize, 
			Char[] lpOutBuf, 
			Int32  nOutBufSize,
			ref int    bytesReturned);

        // Overloaded method to return integer contents
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool sysKernelIoControl(
            IOCTLDefs.HalStrings dwIoControlCode,
            String lpInBuf,
            Int32 nInBufSize,
            ref Int32 lpOutBuf,
            Int32 nOutBufSize,
            ref int bytesReturned);

		
		//following method is a wrapper for the DeviceIoControl API call
		[DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern bool sysDeviceIoControl(
			IntPtr hDevice,
			UInt32 dwIoControlCode,
			Char[] lpInBuf,
			UInt32 nInBufSize,                 
			Char[] lpOutBuf,             
			UInt32 nOutBufSize,
			ref Int32  bytesReturned,
			IntPtr lpOverlapped);
		
        //wrapper method for IOCTL code to return an integer for the device code
        internal static int GetDeviceInfo(IOCTLDefs.HalStrings code, int  value)
        {
            int m_BytesReturned = 0;

            // For an int this is 4 bytes, the size of the output buffer passed to the call.
            int out_buffer_size = Marshal.SizeOf(value);

            // The caller's value is also the output buffer, so whatever the call leaves in it is
            // what gets returned. If nothing is written, the value passed in comes back.
            sysKernelIoControl(code, null, 0, ref value, out_buffer_size, ref m_BytesReturned);

            return value;
        }

        //wrapper method for IOCTL code to return a string for the device code
		//new method to return contents of device information
		internal static String GetDeviceInfo(IOCTLDefs.HalStrings code)
		{
			int m_BytesReturned	= 0;

			// The buffer holds 128 characters, and longer output is cut to fit.
			char[] outBuffer = new char[128];

			// This is the size of the IOCTL output buffer in bytes
            char lp = new char();
            int out_buffer_size = Marshal.SizeOf(lp) * 128;
			// A false return gives an empty string rather than an exception.
			if(sysKernelIoControl(code, null, 0, outBuffer, out_buffer_size, ref m_BytesReturned) == false)
			{
				return string.Empty;
			}

            // new char[1] holds a single '\0', so trailing NULs are trimmed. For example, "ABC"
            // followed by 125 NULs becomes "ABC".
            return new string(outBuffer).TrimEnd(new char[1]);
		}

    }
}
