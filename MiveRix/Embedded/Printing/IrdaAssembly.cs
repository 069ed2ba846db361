using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Printing
{
    /// <summary>
    /// Dependant on hhpirda.dll that is build from a lower layer API.
    /// Based on the PrintCE.dll built in eVB.
    /// </summary>
    public class IrdaPrint : System.IDisposable
    {
        #region Enumerations
        /// <summary>
        /// Used in options methods for setting a state option.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// These values are passed to the native option call as the option name, so they must
            /// not be renumbered.
            /// </summary>
            Pdulen = 0x13,
            Exclusive = 0x14,
            IrLpt = 0x15,
            Wire9 = 0x16,
            Sharp = 0x20,
        }

        /// <summary>
        /// Values cross the P/Invoke boundary as the native return code, so each number must stay
        /// as declared.
        /// </summary>
        public enum ResultCodes
        {
            /// <summary>
            /// Not a native code; it is the default ResultCode of an IrdaException built without
            /// one.
            /// </summary>
            Initialize = -1,
            Success = 0,
            CreateSocketError = 1,
            ConnectError = 2,
            SendError = 3,
            ReceiveError = 4,
            SocketCloseError = 5,
            EnumDevicesError = 6,
            SetOptionError = 7,
            RetryError = 8,
            UnsupportedDevice = 9,
            IrLPTQueryError = 10,
            IrCOMMQuery = 11,
            EnableIrLPTError = 12,
            TimeOut = 13,
            MemoryAllocationError = 14,
            AbortError = 15,
            CreateFileError = 16,
            BadPointerError = 17,
        }
        /// <summary>
        /// Passed to native code as an int by declaration order (Query 0, IrLpt 1, IrComm 2);
        /// reordering changes what is sent.
        /// </summary>
        public enum Service
        {
            Query,
            IrLpt,
            IrComm
        }

        #endregion Enumerations

        #region Structures
        #region struct Byte22
        /// <summary>
        /// Wrapper Structure for accomadating non-managable (char[22]) style members of a managable struct.
        /// </summary>
        /// <remarks>
        /// Used in device listing.
        /// </remarks>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct Byte22
        {
            /// <summary>
            /// Exactly 22 single-byte fields in sequence so the struct takes the same 22 bytes as
            /// the native char[22] name field; adding or removing one shifts every later field in
            /// IRDA_DEVICE_INFO.
            /// </summary>
            public byte b1; public byte b2; public byte b3; public byte b4; public byte b5;
            public byte b6; public byte b7; public byte b8; public byte b9; public byte b10;
            public byte b11; public byte b12; public byte b13; public byte b14; public byte b15;
            public byte b16; public byte b17; public byte b18; public byte b19; public byte b20;
            public byte b21; public byte b22;

            public Byte22(byte val)
            {
                b1 = val; b2 = val; b3 = val; b4 = val; b5 = val;
                b6 = val; b7 = val; b8 = val; b9 = val; b10 = val;
                b11 = val; b12 = val; b13 = val; b14 = val; b15 = val;
                b16 = val; b17 = val; b18 = val; b19 = val; b20 = val;
                b21 = val; b22 = val;
            }

            /// <summary>
            /// Each byte maps to the char with the same code point. The result is cut at the first
            /// null, so anything after an embedded null is dropped; a name with no null yields all
            /// 22 characters.
            /// </summary>
            public override string ToString()
            {
                string s = string.Empty;

                s += Convert.ToChar(b1).ToString();
                s += Convert.ToChar(b2).ToString();
                s += Convert.ToChar(b3).ToString();
                s += Convert.ToChar(b4).ToString();
                s += Convert.ToChar(b5).ToString();
                s += Convert.ToChar(b6).ToString();
                s += Convert.ToChar(b7).ToString();
                s += Convert.ToChar(b8).ToString();
                s += Convert.ToChar(b9).ToString();
                s += Convert.ToChar(b10).ToString();
                s += Convert.ToChar(b11).ToString();
                s += Convert.ToChar(b12).ToString();
                s += Convert.ToChar(b13).ToString();
                s += Convert.ToChar(b14).ToString();
                s += Convert.ToChar(b15).ToString();
                s += Convert.ToChar(b16).ToString();
                s += Convert.ToChar(b17).ToString();
                s += Convert.ToChar(b18).ToString();
                s += Convert.ToChar(b19).ToString();
                s += Convert.ToChar(b20).ToString();
                s += Convert.ToChar(b21).ToString();
                s += Convert.ToChar(b22).ToString();

                // strip 'trailing' null characters
                int end = s.IndexOf('\0');
                if (end >= 0)
                    s = s.Substring(0, end);

                return s;
            }
        }
        #endregion struct Byte22

        #region struct IRDA_DEVICE_INFO
        /// <summary>
        /// Device Information for each remote device in RANGE. 
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct IRDA_DEVICE_INFO
        {
            /// <summary>
            /// If this is less than 1, the device ID on the
            /// remote machine is not known.
            /// </summary>
            public int irdaDeviceID;
            /// <summary>
            /// Name of the remote device.
            /// </summary>
            public Byte22 irdaDeviceName;
            /// <summary>
            /// Keeps the native entry size at 28 bytes, so the following entries in the device list
            /// line up.
            /// </summary>
            public short reserved;

            /// <summary>
            /// A struct constructor must assign every field; all are zeroed.
            /// </summary>
            public IRDA_DEVICE_INFO(int val)
            {
                irdaDeviceID = 0;
                irdaDeviceName = new Byte22(0);
                reserved = 0;
            }
        }
        #endregion struct IRDA_DEVICE_INFO

        #region struct IRDA_DEVICE_LIST
        /// <summary>
        /// Informational holder for up to 5 devices in range.
        /// </summary>
        /// <remarks>
        /// Inline Array was impractical for most of the year as of 2005-APR-06.
        /// </remarks>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IRDA_DEVICE_LIST
        {
            /// <summary>
            /// Five named fields stand in for an inline array of MAX_DEVICES entries; their order
            /// and count set the native layout and must match SetArray.
            /// </summary>
            public IRDA_DEVICE_INFO device0;
            public IRDA_DEVICE_INFO device1;
            public IRDA_DEVICE_INFO device2;
            public IRDA_DEVICE_INFO device3;
            public IRDA_DEVICE_INFO device4;

            public IRDA_DEVICE_LIST(IRDA_DEVICE_INFO di)
            {
                device0 = di;
                device1 = di;
                device2 = di;
                device3 = di;
                device4 = di;
            }

        }
        #endregion struct IRDA_DEVICE_LIST

        #endregion Structures
        #region Classes
        #region class DeviceList
        /// <summary>
        /// This structure provides a list of the devices that were found.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceList
        {
            /// <summary>
            /// Number of IrDA devices found.
            /// </summary>
            public int numDevices;
            /// <summary>
            /// List of up to 5 (MAX_DEVICES) IR-enabled device IDs on the network.
            /// </summary>
            public IRDA_DEVICE_LIST device;

            /// <summary>
            /// Starts with a count of zero, so no index is valid before the first successful
            /// enumeration.
            /// </summary>
            public DeviceList(int val)
            {
                numDevices = 0;
                device = new IRDA_DEVICE_LIST(new IRDA_DEVICE_INFO());
            }
        }

        /// <summary>
        /// Wrapper Class for accomadating un-managable inline array.
        /// </summary>
        /// <remarks>
        /// Used in device listing.
        /// </remarks>
        internal class DeviceArray
        {
            /// <summary>
            /// Indexable copy of the five named entries in mDeviceList.device. It holds the results
            /// of the last successful EnumIrDADevices and is read by index in ConnectDevice and the
            /// GetIrDA* methods.
            /// </summary>
            public IRDA_DEVICE_INFO[] device = new IRDA_DEVICE_INFO[MAX_DEVICES];

            /// <summary>
            /// Copies exactly five entries, so MAX_DEVICES, this method and the fields of
            /// IRDA_DEVICE_LIST must always agree in count.
            /// </summary>
            public void SetArray(IRDA_DEVICE_LIST list)
            {
                device[0] = list.device0;
                device[1] = list.device1;
                device[2] = list.device2;
                device[3] = list.device3;
                device[4] = list.device4;
            }
        }
        #endregion class DeviceList
        #endregion Classes

        #region Class-fields
        /// <summary>
        /// Represents the max number of devices searched for.
        /// </summary>
        public const int MAX_DEVICES = 5;

        /// <summary>
        /// String for legacy IrLpt Scviec type.
        /// </summary>
        public const string IRDA_SERVICE_LPT = "IrLPT";

        /// <summary>
        /// String for the IrCOMM public Service.
        /// </summary>
        public const string IRDA_SERVICE_COMM = "IrDA:IrCOMM";
        #endregion Class-fields

        #region Private fields
        /// <summary>
        /// Handle for the IR Port.
        /// </summary>
        private IntPtr mSocket;
        private DeviceList mDeviceList;
        private DeviceArray mDeviceArray;
        private int mDevListSize;

        private bool mDisposed = false;
        #endregion Private fields
        #region API Imports
        #region hhpIrDAAbort
        [DllImport("hhpirda.dll", EntryPoint = "IrDAAbort", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDAAbort();
        #endregion hhpIrDAAbort

        #region hhpIrDAClose
        [DllImport("hhpirda.dll", EntryPoint = "IrDAClose", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDAClose([In] IntPtr sock);
        #endregion hhpIrDAClose

        #region hhpIrDAConnect
        /// <summary>
        /// The service name goes as a byte array so it reaches native code as single-byte
        /// characters; the string parameters of the other imports marshal as UTF-16 under
        /// CharSet.Unicode.
        /// </summary>
        [DllImport("hhpirda.dll", EntryPoint = "IrDAConnect", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDAConnect(
            [In] IntPtr sock, [Out, In] ref int deviceID, [In] byte[] servicename);
        #endregion hhpIrDAConnect

        #region hhpIrDAEnumDevices
        [DllImport("hhpirda.dll", EntryPoint = "IrDAEnumDevices", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDAEnumDevices(
            [In] IntPtr sock, [Out, In] ref DeviceList devList, [In] int size, [In] int retry);
        #endregion hhpIrDAEnumDevices

        #region hhpIrDAGetServiceName
        [DllImport("hhpirda.dll", EntryPoint = "IrDAGetServiceName", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDAGetServiceName(
            [In] IntPtr sock, [Out, In] ref int deviceID, [Out] byte[] serviceName);
        #endregion hhpIrDAGetServiceName

        #region hhpIrDAOpen
        [DllImport("hhpirda.dll", EntryPoint = "IrDAOpen", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr hhpIrDAOpen();
        #endregion hhpIrDAOpen

        #region hhpIrDARecvBuffer
        /// <summary>
        /// size is in/out: on entry the buffer capacity, on return the number of bytes received.
        /// </summary>
        [DllImport("hhpirda.dll", EntryPoint = "IrDARecvBuffer", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDARecvBuffer([In] IntPtr sock, [Out] byte[] buffer, [In, Out] ref int size, [In] int startTime, [In] int intTime);
        #endregion hhpIrDARecvBuffer

        #region hhpIrDASendBuffer
        [DllImport("hhpirda.dll", EntryPoint = "IrDASendBuffer", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDASendBuffer([In] IntPtr sock, [Out] byte[] buffer, [In] int size);
        #endregion hhpIrDASendBuffer

        #region hhpIrDASendFile
        [DllImport("hhpirda.dll", EntryPoint = "IrDASendFile", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDASendFile([In] IntPtr sock, [In] string fileName);
        #endregion hhpIrDASendFile

        #region hhpIrDASendStr
        [DllImport("hhpirda.dll", EntryPoint = "IrDASendStr", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDASendStr([In] IntPtr sock, [In] string buffer);
        #endregion hhpIrDASendStr

        #region hhpIrDASetOption
        [DllImport("hhpirda.dll", EntryPoint = "IrDASetOption", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpIrDASetOption([In] IntPtr sock, [In] Mode optName, [In, Out] ref int optValue, [In] int size);
        #endregion hhpIrDASetOption

        #region hhpPrintCEClose
        [DllImport("hhpirda.dll", EntryPoint = "PrintCEClose", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpPrintCEClose([In] IntPtr sock);
        #endregion hhpPrintCEClose

        #region hhpPrintCEConnect
        [DllImport("hhpirda.dll", EntryPoint = "PrintCEConnect", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr hhpPrintCEConnect([In] int retry, [In] Service serviceName);
        #endregion hhpPrintCEConnect

        #region hhpPrintCERequestData
        [DllImport("hhpirda.dll", EntryPoint = "PrintCERequestData", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpPrintCERequestData([In] string command, [Out] StringBuilder buffer, [In, Out] ref int size, [In] int retry, [In] int startTime, [In] int intTime, [In] Service serviceName);
        #endregion hhpPrintCERequestData

        #region hhpPrintCERequestDataB
        [DllImport("hhpirda.dll", EntryPoint = "PrintCERequestDataB", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpPrintCERequestData(
            [In] byte[] command, [In] int commandLen, [Out] byte[] buffer, [In, Out] ref int size, [In] int retry, [In] int startTime, [In] int intTime, [In] Service serviceName);
        #endregion hhpPrintCERequestDataB

        #region hhpPrintCEFile
        [DllImport("hhpirda.dll", EntryPoint = "PrintCEFile", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpPrintCEFile([In] string fileName, [In] int retry, [In] Service serviceName);
        #endregion hhpPrintCEFile

        #region hhpPrintCEString
        [DllImport("hhpirda.dll", EntryPoint = "PrintCEString", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern ResultCodes hhpPrintCEString([In] string buffer, [In] int retry, [In] Service serviceName);
        #endregion hhpPrintCEString

        #endregion API Imports
        #region Construction/destruction
        public IrdaPrint()
        {
            try
            {
                mSocket = IntPtr.Zero;
                mDeviceList = new DeviceList();
                mDeviceArray = new DeviceArray();
                // Byte size of the native device list, computed once because the layout is fixed.
                // With 28-byte entries (4 id + 22 name + 2 reserved) and a 4-byte count, this
                // comes to 4 + 5 × 28 = 144.
                mDevListSize = Marshal.SizeOf(mDeviceList);

            }
            catch (Exception)
            {
                throw;
            }
        }


        ~IrdaPrint()
        {
            // Runs only if Dispose was not called, since Dispose suppresses finalization.
            Dispose(false);
        }
        #endregion Construction/destruction
        #region Destructors
        public void Dispose()
        {
            Dispose(true);
            // Prevents the finalizer from running Dispose(false) a second time.
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                //close unmanaged resources
                // A handle from Open or ConnectPrinter that Close or ClosePrinter has not cleared
                // is closed here; no exception, since this also runs from the finalizer.
                if (mSocket.ToInt32() > 0)
                {
                    hhpIrDAClose(mSocket);
                    mSocket = IntPtr.Zero;
                }
            }
            // Set on every call, so later calls see the object as already disposed.
            mDisposed = true;
        }
        #endregion Destructors

        #region Public Methods
        #region Open
        /// <summary>
        /// Open an IR socket.
        /// </summary>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        /// <remarks>
        /// Ported from hhpOpenSocket.
        /// </remarks>
        public void Open()
        {
            try
            {
                mSocket = hhpIrDAOpen();
                // A negative handle is how the native open reports failure.
                if (mSocket.ToInt32() < 0)
                {
                    throw new IrdaException(ResultCodes.CreateSocketError);
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Open

        #region Close
        /// <summary>
        /// The IrdaClose function closes the IrDA socket. 
        /// </summary>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        /// <remarks>
        /// Ported from hhpCloseSocket.
        /// </remarks>
        public void Close()
        {

            try
            {
                // If closing fails, LastIrdaResult throws before the handle is cleared, so mSocket
                // keeps its old value.
                LastIrdaResult(hhpIrDAClose(mSocket));
                mSocket = IntPtr.Zero;
            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion Close
        #region ConnectDevice
        /// <summary>
        /// The IrdaConnect function establishes an IrDA connection with the remote IrDA-enabled device whose device ID is at Index of the device id list.
        /// </summary>
        /// <param name="index">the device to connect with.</param>
        /// <param name="serviceName">Name of service.</param>
        /// <exception cref="ArgumentException">throws exception if index is out of range;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public void ConnectDevice(int index, string serviceName)
        {
            try
            {
                // Valid indexes run from 0 to numDevices - 1 of the last successful
                // EnumIrDADevices.
                if ((index >= 0) && (index < mDeviceList.numDevices))
                {
                    // The ID is copied to a local, so anything the native call writes back through
                    // the reference leaves the stored list unchanged.
                    int devId = mDeviceArray.device[index].irdaDeviceID;

                    // Convert to ANSI since it's ansi here
                    byte[] svcName = Encoding.ASCII.GetBytes(serviceName);

                    // Encoding.ASCII turns characters outside ASCII into '?'; a null serviceName
                    // throws ArgumentNullException from GetBytes.
                    LastIrdaResult(hhpIrDAConnect(mSocket, ref devId, svcName));
                    return;
                }

                throw new ArgumentException();
            }
            catch (Exception)
            {
                throw;
            }
            
        }
        

        #endregion ConnectDevice
        #region SendFile
        /// <summary>
        /// The IrdaSendFile function sends the specified file to the IR port.
        /// </summary>
        /// <param name="filename">Name of file to send.</param>
        /// <exception cref="FileNotFoundException">throws exception if file doesn't exist;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public void SendFile(string filename)
        {
            try
            {

                // Checking first means a missing file surfaces as FileNotFoundException instead of
                // a native error code.
                if (!File.Exists(filename))
                    throw new FileNotFoundException();

                LastIrdaResult(hhpIrDASendFile(mSocket, filename));

            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion SendFile
        #region Send
        /// <summary>
        /// The IrdaSendBuffer function sends the specified buffer to the IR port.
        /// </summary>
        /// <param name="buffer">Binary buffer to be sent.</param>
        /// <param name="bufSize">Size of buffer.</param>
        /// <exception cref="ArgumentException">throws exception if buffer is null or size is inappropriate;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public void Send(byte[] buffer, int bufSize)
        {
            try
            {
                // A null buffer or a size below 1 is rejected before the native call.
                if ((buffer == null) || (bufSize < 1))
                    throw new ArgumentException();

                LastIrdaResult(hhpIrDASendBuffer(mSocket, buffer, bufSize));

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The IrdaSendStr function sends the specified ANSI string to the IR port.
        /// </summary>
        /// <param name="buffer">ANSI string (char[]) to be sent.</param>
        /// <exception cref="ArgumentException">throws exception if buffer is empty string;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public void Send(string buffer)
        {
            try
            {
                // Only the empty string is rejected here; a null reference goes on to the native
                // call.
                if (buffer == string.Empty)
                    throw new ArgumentException();

                LastIrdaResult(hhpIrDASendStr(mSocket, buffer));
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Send
        #region Abort
        /// <summary>
        /// The IrdaAbort function notifies the target device a stream transmission has been aborted. This function is closely related to the IrdaSetOption function.
        /// </summary>
        /// <remarks>The caller can send out the special data to the target device by calling the IrdaAbort function and telling the target device a transmission has been aborted. </remarks>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public void Abort()
        {
            try
            {
                // Takes no socket handle, so it does not depend on the state of this instance.
                LastIrdaResult(hhpIrDAAbort());
            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion Abort
        #region ConnectPrinter
        /// <summary>
        /// Allows a ceDevice to collaboratively print to hardypc using BT, IrComm, IrLpt, Wire9(RS-232) and the lower layer API.
        /// </summary>
        ///<param name="retry">Number of times to repeat message.</param>
        ///<param name="service">Type of service.</param>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        /// <remarks>
        /// Ported from HHPOpenPrinter.
        /// </remarks>
        public void ConnectPrinter(int retry, Service service)
        {

            try
            {
                // The printer connection replaces the handle that the instance Send and Receive
                // methods use.
                mSocket = hhpPrintCEConnect(retry, service);
                if (mSocket.ToInt32() < 0)
                {
                    throw new IrdaException(ResultCodes.CreateSocketError);
                }

            }
            catch (Exception)
            {
                throw;
            }

        }
        #endregion ConnectPrinter
        #region ClosePrinter
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        /// <remarks>
        /// Ported from HHPClosePrinter.
        /// </remarks>
        public void ClosePrinter()
        {

            try
            {
                // Only a positive handle is closed; zero means nothing is open, and the reset
                // below makes a second call do nothing.
                if (mSocket.ToInt32() > 0)
                {
                    LastIrdaResult(hhpPrintCEClose(mSocket));
                    // Cleared only after a successful close, so a failed close leaves the handle
                    // in place.
                    mSocket = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion ClosePrinter

        #region GetIrDAServiceName
        /// <summary>
        /// The irdaGetServiceName function retrieves the names of the remote device’s IrDA services. Since devices can have support for multiple services, this function should be called in a loop until it fails to obtain a complete list of services.
        /// </summary>
        /// <param name="index">Index of device. </param>
        /// <returns>The IrdaGetServiceName call should use service names in the public domain such as the IrLPT.</returns>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public string GetIrDAServiceName(int index)
        {
            try
            {
                // Fixed 22-byte buffer, the same width as the device name field; unused bytes stay
                // zero and are trimmed below.
                byte[] buf = new byte[22];
                int devId;

                if ((index >= 0) && (index < mDeviceList.numDevices))
                {
                    devId = mDeviceArray.device[index].irdaDeviceID;

                    LastIrdaResult(hhpIrDAGetServiceName(mSocket, ref devId, buf));
                }
                else
                {
                    throw new ArgumentException();
                }
                // Trailing nulls left from the zeroed buffer are removed; nulls in the middle
                // stay.
                return Encoding.ASCII.GetString(buf, 0, buf.Length).TrimEnd(new char[] { '\0' });
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion GetIrDAServiceName
        #region GetIrDADeviceID
        /// <summary>
        /// Gets the IrDA device ID from device collection.
        /// </summary>
        /// <param name="index">Index of device within the list.</param>
        /// <returns>Device ID.</returns>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public int GetIrDADeviceID(int index)
        {
            try
            {
                // Out-of-range indexes throw ArgumentOutOfRangeException here, while ConnectDevice
                // and GetIrDAServiceName throw plain ArgumentException.
                if ((index >= 0) && (index < mDeviceList.numDevices))
                    return mDeviceArray.device[index].irdaDeviceID;
                else
                    throw new ArgumentOutOfRangeException();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion GetIrDADeviceID
        #region GetIrDAFriendlyName
        /// <summary>
        /// Gets the IrDA Friendly Name from device collection.
        /// </summary>
        /// <param name="index">Index of device within the list.</param>
        /// <returns>Friendly name.</returns>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public string GetIrDADeviceName(int index)
        {
            try
            {
                if ((index >= 0) && (index < mDeviceList.numDevices))
                {
                    return mDeviceArray.device[index].irdaDeviceName.ToString().TrimEnd(new char[] { '\0' });
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }


            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion GetIrDAFriendlyName
        #region ReceiveString
        /// <summary>
        /// Converts byte data returned from Irda via byte to string conversion.
        /// </summary>
        /// <param name="maxBufSize">Maximum buffer size.</param>
        /// <param name="startTime">Start time</param>
        /// <param name="intTime">Interval.</param>
        /// <returns>Converted string.</returns>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public string ReceiveString(int maxBufSize, int startTime, int intTime)
        {
            try
            {
                // A negative maxBufSize makes the array allocation throw OverflowException before
                // any native call.
                byte[] buffer = new byte[maxBufSize];
                LastIrdaResult(hhpIrDARecvBuffer(mSocket, buffer, ref maxBufSize, startTime, intTime));
                // Only the received count is decoded, then trailing nulls are trimmed. For
                // example, capacity 256 with 10 bytes received yields at most 10 characters.
                return Encoding.ASCII.GetString(buffer, 0, maxBufSize).TrimEnd(new char[] { '\0' });
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion ReceiveString
        #region ReceiveBytes
        /// <summary>
        /// Returns raw byte data over the air from Irda.
        /// </summary>
        /// <param name="maxBufSize">Maximum buffer.</param>
        /// <param name="startTime">Time this send started.</param>
        /// <param name="intTime">Interval time.</param>
        /// <returns>Byte array of received data.</returns>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public byte[] ReceiveBytes(int maxBufSize, int startTime, int intTime)
        {
            try
            {
                byte[] buf = new byte[maxBufSize];
                LastIrdaResult(hhpIrDARecvBuffer(mSocket, buf, ref maxBufSize, startTime, intTime));
                // Copies just the received bytes. For example, capacity 256 with 10 received
                // returns a 10-byte array.
                byte[] buffer = new byte[maxBufSize];
                Array.Copy(buf, buffer, maxBufSize);
                return buffer; // trim extra 0's
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion ReceiveBytes
        #region SetIrDAOption
        /// <summary>
        /// The IrdaSetOption function sets the options for the IrDA socket. There are two supported options.
        /// Hardware IR Printer setting is recommended when printing to actual IR printers.
        /// </summary>
        /// <remarks>
        /// IrDA Printer works through IrLPT mode, which is not the faster way to reach IR printers
        /// because this mode checks end-of-transcation signal. So IrDA Printer mode should be used
        /// with the purpose of distinguishing IR printers from other devices, so that the hardware IR
        /// printer setting is recommended when printing to actual IR printers.
        /// Exceptionally, if there are some changes in the IR printer's firmware, or you want to print
        /// by IrLPT protocol, use IrDA Printer setting for printing, which ignores end-of-transcation
        /// signal and sends all data strictly.
        /// </remarks>
        /// 
        /// <param name="mode">Mode enumeration parameter.</param>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public void SetIrDAOption(Mode mode)
        {
            try
            {

                // Every option is always set to 1 with a 4-byte (int) value; this method never
                // turns an option off.
                int val = 1;
                LastIrdaResult(hhpIrDASetOption(mSocket, mode, ref val, 4));

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion SetIrDAOption
        #region EnumIrDADevices
        /// <summary>
        /// The IrdaEnumDevices function gets information about the IrDA-enabled devices within range.
        /// </summary>
        /// <param name="retry">Minimum times to retry.</param>
        /// <returns>An interger value representing number of devices discovered.</returns>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public int EnumIrDADevices(int retry)
        {
            try
            {

                // The native call fills mDeviceList in place through the reference; mDevListSize
                // tells it how many bytes it may write, which covers exactly MAX_DEVICES entries.
                ResultCodes rc = hhpIrDAEnumDevices(mSocket, ref mDeviceList, mDevListSize, retry);

                if (rc != IrdaPrint.ResultCodes.Success)
                {
                    // On failure the count is reset to zero so every index-checked method
                    // (ConnectDevice, GetIrDAServiceName, GetIrDADeviceID, GetIrDADeviceName)
                    // rejects all indexes until the next successful enumeration.
                    mDeviceList.numDevices = 0;
                    throw new IrdaException(rc);
                }
                // The indexable copy is refreshed only after a successful call. Readers check
                // indexes against mDeviceList.numDevices, so both must be updated together.
                mDeviceArray.SetArray(mDeviceList.device);
                return mDeviceList.numDevices;

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion EnumIrDADevices
        #region PrintFile
        /// <summary>
        /// Allows a ceDevice to print a file to HardyPC via
        /// ActiveSync over IrDA.
        /// </summary>
        /// <param name="filename">File to print.</param>
        /// <param name="retry">Number of times to retry.</param>
        /// <param name="service">Service to utilize (from hardypc).</param>
        /// <exception cref="FileNotFoundException">throws exception if file doesn't exist;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public static void PrintFile(string filename, int retry, Service service)
        {
            try
            {
                // Checking first means a missing file surfaces as FileNotFoundException instead of
                // a native error code.
                if (!File.Exists(filename))
                    throw new FileNotFoundException();
                LastIrdaResult(hhpPrintCEFile(filename, retry, service));
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion PrintFile
        #region PrintText
        /// <summary>
        /// Allows a ceDevice to print text to HardyPC via
        /// ActiveSync over IrDA.
        /// </summary>
        /// <param name="text">Text to print.</param>
        /// <param name="retry">Number of times to retry.</param>
        /// <param name="service">Service to utilize (from hardypc).</param>
        /// <exception cref="ArgumentException">throws exception if no text in string to send;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        /// <remarks>
        /// Ported from HHPTextPrinter.
        /// </remarks>
        public static void PrintText(string text, int retry, Service service)
        {
            try
            {
                // Only the empty string is rejected here; a null reference goes on to the native
                // call.
                if (text == string.Empty)
                    throw new ArgumentException();
                LastIrdaResult(hhpPrintCEString(text, retry, service));
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion PrintText
        #region RequestStringData
        /// <summary>
        /// Allows a ceDevice to issue a command and request data from a PC with active sync.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="retry">Number of times to retry.</param>
        /// <param name="startTime">Beginning time.</param>
        /// <param name="intTime">Interval time.</param>
        /// <param name="service">Service to utilize (from hardypc) - DEPRECATED.</param>
        /// <returns>String received from hardypc.</returns>
        /// <exception cref="ArgumentException">throws exception if no command in string;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public static string RequestStringData(string command, int retry, int startTime, int intTime, Service service)
        {
            IntPtr socket = IntPtr.Zero;
            try
            {
                if (command == string.Empty)
                    throw new ArgumentException();

                socket = hhpPrintCEConnect(retry, Service.IrLpt);

                // Unlike ConnectPrinter, zero also counts as a failed connection here.
                if (socket.ToInt32() <= 0)
                {
                    throw new IrdaException(ResultCodes.ConnectError);
                }

                LastIrdaResult(hhpIrDASendStr(socket, command));

                // Replies are read into a fixed 1024-byte buffer; size comes back as the count
                // actually received.
                byte[] buffer = new byte[1024];
                int size = 1024;

                LastIrdaResult(hhpIrDARecvBuffer(socket, buffer, ref size, startTime, intTime));

                // Receiving no bytes gives an empty string, not an exception.
                if (size <= 0)
                {
                    return string.Empty;
                }
                // Only the received count is decoded. For example, 12 bytes received give a
                // 12-character string even though the buffer holds 1024.
                return Encoding.ASCII.GetString(buffer, 0, size);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The connection is closed on every way out: after a reply, after an empty one,
                // and when the send or receive fails.
                if (socket.ToInt32() > 0)
                    hhpPrintCEClose(socket);
            }
        }
        /// <summary>
        /// Allows a ceDevice to issue a command and request data from a PC with active sync.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="size">Size of command.</param>
        /// <param name="retry">Number of times to retry.</param>
        /// <param name="startTime">Beginning time.</param>
        /// <param name="intTime">Interval time.</param>
        /// <param name="service">Service to utilize (from hardypc) - DEPRECATED.</param>
        /// <returns>String received from hardypc.</returns>
        /// <exception cref="ArgumentException">throws exception if no command in string;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public static string RequestStringData(byte[] command, int size, int retry, int startTime, int intTime, Service service)
        {
            IntPtr socket = IntPtr.Zero;
            try
            {
                // A null command or a size of zero or less is rejected before any connection is
                // made.
                if ((command == null) || (size <= 0))
                {
                    throw new ArgumentException();
                }

                socket = hhpPrintCEConnect(retry, Service.IrLpt);

                if (socket.ToInt32() <= 0)
                {
                    throw new IrdaException(ResultCodes.ConnectError);
                }

                LastIrdaResult(hhpIrDASendBuffer(socket, command, size));

                byte[] buffer = new byte[1024];
                int recvSize = 1024;

                LastIrdaResult(hhpIrDARecvBuffer(socket, buffer, ref recvSize, startTime, intTime));

                // Receiving no bytes gives an empty string, not an exception.
                if (recvSize <= 0)
                {
                    return string.Empty;
                }
                return Encoding.ASCII.GetString(buffer, 0, recvSize);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (socket.ToInt32() > 0)
                    hhpPrintCEClose(socket);
            }
        }
        #endregion RequestStringData
        #region RequestByteData
        /// <summary>
        /// Allows a ceDevice to issue a command and request data from a PC with active sync.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="retry">Number of times to retry.</param>
        /// <param name="startTime">Beginning time.</param>
        /// <param name="intTime">Interval time.</param>
        /// <param name="service">Service to utilize (from hardypc) - DEPRECATED.</param>
        /// <returns>Data received from hardypc.</returns>
        /// <exception cref="ArgumentException">throws exception if no command in string;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public static byte[] RequestByteData(string command, int retry, int startTime, int intTime, Service service)
        {
            IntPtr socket = IntPtr.Zero;
            try
            {
                if (command == string.Empty)
                    throw new ArgumentException();

                socket = hhpPrintCEConnect(retry, Service.IrLpt);

                if (socket.ToInt32() <= 0)
                {
                    throw new IrdaException(ResultCodes.ConnectError);
                }

                LastIrdaResult(hhpIrDASendStr(socket, command));

                byte[] buffer = new byte[1024];
                int size = 1024;

                LastIrdaResult(hhpIrDARecvBuffer(socket, buffer, ref size, startTime, intTime));

                // Receiving no bytes gives null, not an empty array.
                if (size <= 0)
                {
                    return null;
                }
                byte[] buf = new byte[size];
                Array.Copy(buffer, buf, size);
                return buf;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (socket.ToInt32() > 0)
                    hhpPrintCEClose(socket);
            }
        }
        /// <summary>
        /// Allows a ceDevice to issue a command and request data from a PC with active sync.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="size">Size of Command to send.</param>
        /// <param name="retry">Number of times to retry.</param>
        /// <param name="startTime">Beginning time.</param>
        /// <param name="intTime">Interval time.</param>
        /// <param name="service">Service to utilize (from hardypc) - DEPRECATED.</param>
        /// <returns>Data received from hardypc.</returns>
        /// <exception cref="ArgumentException">throws exception if no command in string;</exception>
        /// <exception cref="IrdaException">throws exception from failed device.</exception>
        public static byte[] RequestByteData(byte[] command, int size, int retry, int startTime, int intTime, Service service)
        {
            IntPtr socket = IntPtr.Zero;
            try
            {
                if ((command == null) || (size <= 0))
                    throw new ArgumentException();

                socket = hhpPrintCEConnect(retry, Service.IrLpt);

                if (socket.ToInt32() <= 0)
                {
                    throw new IrdaException(ResultCodes.ConnectError);
                }

                LastIrdaResult(hhpIrDASendBuffer(socket, command, size));

                byte[] buffer = new byte[1024];
                int recvSize = 1024;

                LastIrdaResult(hhpIrDARecvBuffer(socket, buffer, ref recvSize, startTime, intTime));

                // Receiving no bytes gives null, not an empty array.
                if (recvSize <= 0)
                {
                    return null;
                }
                byte[] buf = new byte[recvSize];
                Array.Copy(buffer, buf, recvSize);
                return buf;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (socket.ToInt32() > 0)
                    hhpPrintCEClose(socket);
            }
        }
        #endregion RequestByteData
        #endregion Public Methods

        #region Private Methods
        internal static void LastIrdaResult(ResultCodes RC)
        {
            try
            {
                // Any code other than Success becomes an IrdaException carrying that code; Success
                // returns normally.
                if (RC != ResultCodes.Success)
                {
                    throw new IrdaException(RC);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Private Methods
    }

    /// <summary>
    /// Irda Exceptions.
    /// </summary>
    public class IrdaException : Exception
    {
        /// <summary>
        /// Stays Initialize (-1) for exceptions created from a message only, so -1 marks "no native
        /// result code".
        /// </summary>
        private readonly IrdaPrint.ResultCodes m_ResultCode = IrdaPrint.ResultCodes.Initialize;
        public IrdaPrint.ResultCodes ResultCode
        {
            get
            {
                return m_ResultCode;
            }
        }

        internal IrdaException()
            : base()
        {
        }

        internal IrdaException(string Message)
            : base(Message)
        {
        }

        internal IrdaException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
        /// <summary>
        /// Message reads like "RC=TimeOut", using the enum name of the code.
        /// </summary>
        internal IrdaException(IrdaPrint.ResultCodes ResultCode)
            : base(@"RC=" + ResultCode.ToString())
        {
            m_ResultCode = ResultCode;
        }
        internal IrdaException(IrdaPrint.ResultCodes ResultCode, Exception ex)
            : base(@"RC=" + ResultCode.ToString(), ex)
        {
            m_ResultCode = ResultCode;
        }
    }

}
