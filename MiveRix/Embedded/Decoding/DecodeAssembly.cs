using System;
using System.Globalization;
using System.Runtime.InteropServices;
using MiveRix.Embedded.Hardware;
using MiveRix.Embedded.Utility;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

using System.Reflection;
using System.Threading;

namespace MiveRix.Embedded.Decoding
 {
    /// <summary> This component contains all the functions and methods necessary to perform a barcode 
    /// symbology decode, including: configuration of the decoder, starting the decoding process and 
    /// receiving and interpreting the resulting barcode data.
    /// </summary>
    /// <example>
    /// <code>
    /// private DecodeAssembly m_oDecodeAssembly;
    /// 
    /// private void Form1_Load(object sender, System.EventArgs e)
    /// {
    /// 	try
    /// 	{
    /// 		m_oDecodeAssembly = new DecodeAssembly();
    /// 		m_oDecodeAssembly.DecodeEvent += new DecodeAssembly.DecodeEventHandler(oDecodeEvent);
    /// 		m_oDecodeAssembly.ScanBarcode();
    /// 	}
    /// 	catch (DecodeException DecodeException)
    /// 	{
    /// 		System.Console.WriteLine("Error: " + DecodeException.ToString());
    /// 	}
    /// }
    /// 
    /// private void oDecodeEvent(object sender, DecodeAssembly.DecodeEventArgs ea)
    /// {
    /// 	if (ea.ResultCode != DecodeAssembly.ResultCodes.Success)
    /// 	{
    /// 		System.Console.WriteLine("Error: " + ea.DecodeException.ToString());
    /// 	}
    /// 	else
    /// 	{
    /// 		System.Console.WriteLine("Decoded data : " + ea.Message);
    /// 	}
    /// }
    /// </code>
    /// </example>
    /// <hideApi/>
    public class DecodeAssembly: IDisposable
    {
		/// <summary>Optional properties for controlling scanner position and optics.</summary>
		private struct DecodeOptions
		{
			/// <summary>Threshold that determines minimum contrast between light and dark areas of decoded bar code symbol.</summary>
			public int Weight;

			/// <summary>Decode mode.</summary>
			public DecodeModes Mode;

			/// <summary>Linear decode range.</summary>
			public int Range;

			/// <summary>TRUE to enable video reverse.</summary>
			public bool Reverse;

			/// <summary>Number of times the decoder will attempt to decode a symbol before it times out.</summary>
			public int DecodeLimit;

			/// <summary>Search time limit.</summary>
			public int SearchLimit;

			/// <summary>
			/// The parameter only exists so the struct can have a constructor that sets defaults;
			/// its value is never read. The struct goes by ref to decGetSetDecodeOptions, so field
			/// order and types must match the native layout.
			/// </summary>
			public DecodeOptions(short l_Required)
			{
				Weight = 4;
				Mode = DecodeModes.Standard;
				Range = 3;
				Reverse = false;
				DecodeLimit = 800;
				SearchLimit = 400;
			}
		}

		/// <summary>Decode modes for DecodeAssembly.DecodeMode.</summary>
		public enum DecodeModes : int
		{
			/// <summary>Standard decode mode.</summary>
			Standard = 0,
			/// <summary>Quick omni-directional decode mode.</summary>
			QuickOmni = 1,
			/// <summary>Linear priority decode mode.</summary>
			LinearPriority = 2
		}

		/// <summary>Scanning modes for DecodeAssembly.ScanningLightsMode.</summary>
		/// <remarks>Values for LLL_SCANNING_MODE.</remarks>
		public enum ScanningLightsModes : int
		{
			/// <summary><para>Just the engine defaults.</para><para>Window_PicklistMode=0, Window_IlluminationMode=0.</para></summary>
			None = 0,
			/// <summary><para>Show the aiming crosshairs only.</para><para>Window_PicklistMode=1, Window_IlluminationMode=0.</para></summary>
			AimerOnly = 1,
			/// <summary><para>Turn the engine on all the time but don't show the aiming crosshairs.</para><para>Window_PicklistMode=0, Window_IlluminationMode=1.</para></summary>
			IlluminationOnly = 2,
			/// <summary><para>Show the aiming crosshairs and turn the engine on all the time.</para><para>Window_PicklistMode=1, Window_IlluminationMode=1.</para></summary>
			AimerAndIllumination = 3,
			/// <summary><para>Allow the decoder to share the imager.</para>
			/// <para>Window_PicklistMode=0, Window_IlluminationMode=2.</para></summary>
			Concurrent = 4
		}

		/// <summary>Exposure modes for DecodeAssembly.ExposureMode.</summary>
		/// <remarks>Values for Exposure_Mode.</remarks>
		public enum ExposureModes : int
		{
			/// <summary>Enumeration for exposure mode Fixed.</summary>
			Fixed = 0,
			/// <summary>Enumeration for exposure mode OnChip.</summary>
			OnChip = 1,
			/// <summary>Enumeration for exposure mode LANLETIX.</summary>
			LANLETIX = 2
		}

		/// <summary>Settings for automatic exposure mode.</summary>
		/// <remarks>Values for Exposure_TargetMethod..Exposure_FixedFrameRate.</remarks>
		public enum ExposureSettings : int
		{
			/// <summary>Exposure method.</summary>
			ExposureMethod = 0,
			/// <summary>Target value.</summary>
			TargetValue = 1,
			/// <summary>Target percentile.</summary>
			TargetPercentile = 2,
			/// <summary>Accept gap.</summary>
			TargetAcceptGap = 3,
			/// <summary>Maximum exposure.</summary>
			MaximumExposure = 4,
			/// <summary>Maximum gain.</summary>
			MaximumGain = 5,
			/// <summary>Conform exposure/gain to the sensor’s main trends.</summary>
			ConformImage = 9,
			/// <summary>Attempts for conform image.</summary>
			ConformAttempts = 10,
			/// <summary>Fixed exposure.</summary>
			FixedExposure = 14,
			/// <summary>Fixed gain.</summary>
			FixedGain = 15,
			/// <summary>Fixed frame rate.</summary>
			FixedFrameRate = 16
		}

		/// <summary>OCR formats.</summary>
		public enum OcrFormats : int
		{
			/// <summary>No OCR format.</summary>
			None = 0,
			/// <summary>OCR-A.</summary>
			A = 1,
			/// <summary>OCR-B.</summary>
			B = 2,
			/// <summary>OCR-A and OCR-B.</summary>
			Both = 3
		}

		/// <summary>Result codes returned by the decoder.</summary>
		public enum ResultCodes : int
		{
			/// <summary>Not yet set.</summary>
			Initialize = -1,
			/// <summary>Success.</summary>
			Success = 0,
			/// <summary>Bad region.</summary>
			BadRegion = 1,
			/// <summary>Driver error.</summary>
			DriverError = 2,
			/// <summary>Engine busy.</summary>
			EngineBusy = 3,
			/// <summary>Memory error.</summary>
			MemoryError = 4,
			/// <summary>No decode.</summary>
			NoDecode = 5,
			/// <summary>No image.</summary>
			NoImage = 6,
			/// <summary>No response.</summary>
			NoResponse = 7,
			/// <summary>Not connected.</summary>
			NotConnected = 8,
			/// <summary>Parameter error.</summary>
			ParameterError = 9,
			/// <summary>Unsupported.</summary>
			UnSupported = 10,
			/// <summary>No trigger.</summary>
			NoTrigger = 11,
			/// <summary>Bad smart image.</summary>
			BadSmartImage = 12,
			/// <summary>Smart image too large.</summary>
			SmartImageTooLarge = 13,
			/// <summary>Too much interpolation.</summary>
			TooMuchInterpolation = 14,
			/// <summary>Wrong result structure.</summary>
			WrongResultStruct = 15,
			/// <summary>Thread error.</summary>
			ThreadError = 16,
			/// <summary>Cancelled.</summary>
			Cancel = 17
		}

		/// <summary>Setup types.</summary>
		public enum SetupTypes : int
		{
			/// <summary>Default settings.</summary>
			Default = 0,
			/// <summary>Current settings.</summary>
			Current = 1
		}

		private enum DecodeTypes : int
		{
			Barcode = 0,
			Cancel = 1,
			IqImage = 2
		}

		// An expanded decode event to include more data from the 2DE
		/// <summary>Decode events.</summary>
		public class DecodeEventArgs : System.EventArgs
		{
			/// <summary>Any unhandled exception.</summary>
			public Exception Exception
			{
				get { return m_Exception; }
			}
			private readonly Exception m_Exception;

			/// <summary>Errors we may trap.</summary>
			public DecodeException DecodeException
			{
				get { return m_DecodeException; }
			}
			private readonly DecodeException m_DecodeException;

			/// <summary>New error codes.</summary>
			public ResultCodes ResultCode
			{
				get { return m_ResultCode; }
			}
			private readonly ResultCodes m_ResultCode;

			/// <summary>Barcode data in readable text.</summary>
			public string Message
			{
				get { return m_Message; }
			}
			private readonly string m_Message;

			/// <summary>AIM Symbology letter.</summary>
			public string CodeId
			{
				get { return m_CodeId; }
			}
			private readonly string m_CodeId;

			/// <summary>AIM Symbology Identifier.</summary>
			public string AimId
			{
				get { return m_AimId; }
			}
			private readonly string m_AimId;

			/// <summary>AIM Symbology Modifier.</summary>
			public string AimModifier
			{
				get { return m_AimModifier; }
			}
			private readonly string m_AimModifier;

			/// <summary>Length of data in chars (Unicode).</summary>
			public int Length
			{
				get { return m_Length; }
			}
			private readonly int m_Length;

			/// <summary>Decoded data returned as raw bytes.</summary>
			public byte[] RawData
			{
				get { return m_rawData; }
			}
			private readonly byte[] m_rawData;

			// Constructor that gets the decoded data from the native DLL
			internal DecodeEventArgs(Exception Exception, DecodeException DecodeException, ResultCodes ResultCode, string Message, byte[] RawData, string CodeId, string AimId, string AimModifier, int Length)
			{
				m_Exception = Exception;
				m_DecodeException = DecodeException;
				m_ResultCode = ResultCode;
				m_Message = Message;
				m_rawData = RawData;
				m_CodeId = CodeId;
				m_AimId = AimId;
				m_AimModifier = AimModifier;
				m_Length = Length;
			}
		}

		/// <summary>Multiple decode events.</summary>
		public class MultiDecodeEventArgs : DecodeEventArgs
		{
			/// <summary>
			/// The Exception argument is dropped, and the base always receives null.
			/// </summary>
			internal MultiDecodeEventArgs(Exception Exception, DecodeException DecodeException, ResultCodes ResultCode, string Message, byte[] RawData, string CodeId, string AimId, string AimModifier, int Length)
				: base(null, DecodeException, ResultCode, Message, RawData, CodeId, AimId, AimModifier, Length)
			{
			}
		} // End MultiDecodeEventArgs

		/// <summary>A rectangle used as the decode centering window.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public class CenteringWindow
		{
			/// <summary>Left edge.</summary>
			public readonly int Left;

			/// <summary>Top edge.</summary>
			public readonly int Top;

			/// <summary>Right edge.</summary>
			public readonly int Right;

			/// <summary>Bottom edge.</summary>
			public readonly int Bottom;

			/// <summary>Creates a window covering the full image of the installed engine.</summary>
			public CenteringWindow()
			{
				// The window covers the full sensor with inclusive edges, so Right is width minus
				// 1 and Bottom is height minus 1. For example, 752 columns give 751.
				try
				{
					Imager.EngineIds EngineId = Imager.EngineIds.None;
					// A failed engine query throws a DecodeException from the constructor.
					DecodeAssembly.LastDecodeResult((ResultCodes)Imager.hhpdecGetEngineId(ref EngineId));
					switch (EngineId)
					{
						case Imager.EngineIds.ImagerIt4000:
						case Imager.EngineIds.ImagerIt4100:
						case Imager.EngineIds.ImagerIt4300:
							Left = 0;
							Top = 0;
							Right = 639;
							Bottom = 479;
							break;
						case Imager.EngineIds.ImagerIt5100:
						case Imager.EngineIds.ImagerIt5300:
							Left = 0;
							Top = 0;
							Right = 751;
							Bottom = 479;
							break;
						case Imager.EngineIds.ImagerN5603:
						case Imager.EngineIds.ImagerN5600:
							Left = 0;
							Top = 0;
							Right = 831;
							Bottom = 639;
							break;
						// Unknown engines get the 640 by 480 window.
						default:
							Left = 0;
							Top = 0;
							Right = 639;
							Bottom = 479;
							break;
					}
				}
				catch (Exception)
				{
					throw;
				}
			}

			/// <summary>Creates a window from the given edges.</summary>
			public CenteringWindow(int Left, int Top, int Right, int Bottom)
			{
				this.Left = Left;
				this.Top = Top;
				this.Right = Right;
				this.Bottom = Bottom;
			}
		}

		/// <summary> Handles a decode event.
		/// </summary>
		public delegate void DecodeEventHandler(object sender, DecodeEventArgs e);

		/// <summary>
		/// Multi-decode message structure.
		/// </summary>
		private struct DecodeMsg_t
		{
			/// <summary>Pointer to decoded message string.</summary>
			public IntPtr Message;
			
			/// <summary>Character code identifier.</summary>
			public byte CodeID;

			/// <summary>Symbology letter.</summary>
			public byte SymLetter;

			/// <summary>Symbology identifier.</summary>
			public byte SymModifier;

			/// <summary>Length of the decoded data.</summary>
			public short Length;
		}

		/// <summary>Used in conjunction with ContinueMultiDecodeDelegate</summary>
		/// <param name="ptr"></param>
		/// <returns></returns>
		private delegate int MultiDecodeDelegate(ref DecodeMsg_t ptr); // DecodeMsg_t *

		/// <summary>
		/// Used in conjunction with DecodeMsg_t
		/// </summary>
		/// <returns></returns>
		private delegate int ContinueMultiDecodeDelegate();

		private const int WM_ASYNC_DECODE_COMPLETED = 0x36E7;

		private AsyncMessageWindow oAsyncMessageWindow;
		private DecodeTypes m_DecodeType;

		/// <summary>The device the decoder runs on.</summary>
		public Device Device;

		/// <summary>Success and failure sounds.</summary>
		public Sound Sound;

		private int m_vKey;
		private bool m_ContinueMultiDecode;
		private DecodeEventArgs DecodeData;
		private MultiDecodeEventArgs MultiDecodeData;
		private IqImageDescriptors m_IqImageDescriptors;
		private IqImageTypes m_IqImageType;
		private int m_IqImageTimeout;
		private IqImageEventArgs IqImageData;

		/// <summary>
		/// These defaults live only in this object and are not read from the device. Each setter
		/// writes the whole struct, so changing one property also writes the cached values of all
		/// the others.
		/// </summary>
		private DecodeOptions oDecodeOptions = new DecodeOptions(0);
		/// <summary>
		/// Cached value only. The getter returns it until the setter succeeds, whatever the device
		/// currently uses.
		/// </summary>
		private ScanningLightsModes m_ScanningLightsMode = ScanningLightsModes.AimerAndIllumination;
		private ExposureModes m_ExposureMode = ExposureModes.LANLETIX;
		private int m_ScanTimeout = 5000;
		private ResultCodes m_lastMultiDecodeResult = ResultCodes.Initialize;

		#region Native Methods

		[DllImport("Decoder.dll", EntryPoint = "decGetSetLightsMode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int hhpdecGetSetLightsMode([In] bool Enable, [In] SetupTypes SetupType, [In, Out] ref ScanningLightsModes Mode);

		[DllImport("Decoder.dll", EntryPoint = "decAsyncDecode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecAsyncDecode([In] int TimeOut, [In] IntPtr Hwnd);

		[DllImport("Decoder.dll", EntryPoint = "decCancelAsyncDecode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecCancelAsyncDecode();

		[DllImport("Decoder.dll", EntryPoint = "decConnect", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecConnect();

		[DllImport("Decoder.dll", EntryPoint = "decDisconnect", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecDisconnect();

		[DllImport("Decoder.dll", EntryPoint = "decEnableDisableSymbology", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecEnableDisableSymbology([In] SymbologyConfigurator.Symbologies Sym, [In] bool Enable);

		[DllImport("Decoder.dll", EntryPoint = "decGetAPIRevision", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetApiRevision([Out] char[] Rev);

		[DllImport("Decoder.dll", EntryPoint = "decGetAsyncDecodeResult", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetAsyncDecodeResult([Out] byte[] Message, [In, Out] ref byte CodeId, [In, Out] ref byte AimId, [In, Out] ref byte AimModifier, [In, Out] ref int Length);

		[DllImport("Decoder.dll", EntryPoint = "decGetDecoderRevision", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetDecoderRevision([Out] char[] Rev);

		[DllImport("Decoder.dll", EntryPoint = "decGetLastDecodeTime", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetLastDecodeTime([In, Out] ref int Time);

		[DllImport("Decoder.dll", EntryPoint = "decGetMaxMessageChars", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetMaxMessageChars([In, Out] ref short MaxChars);

		[DllImport("Decoder.dll", EntryPoint = "decGetSetDecodeCenteringWindow", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetSetDecodeCenteringWindow([In] bool Set, [In] SetupTypes SetupType, [In, Out] ref bool Enable, [In] CenteringWindow CW);

		[DllImport("Decoder.dll", EntryPoint = "decGetSetDecodeOptions", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetSetDecodeOptions([In] bool Set, [In] SetupTypes SetupType, [In, Out] ref DecodeOptions Options);

		[DllImport("Decoder.dll", EntryPoint = "decGetSetExposureMode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetSetExposureMode([In] bool Set, [In, Out] ref ExposureModes Mode);

		[DllImport("Decoder.dll", EntryPoint = "decGetSetExposureSettings", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetSetExposureSettings([In] bool Set, [In] int[] Array, [In] int Length);

		[DllImport("Decoder.dll", EntryPoint = "decGetSetupOCR", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetSetupOcr([In] SetupTypes SetupType, [In, Out] ref SymbologyConfigurator.OCRFonts Font, [Out] char[] Template, [Out] char[] GroupG, [Out] char[] GroupH, [Out] char[] CheckChar);

		[DllImport("Decoder.dll", EntryPoint = "decGetScanDriverRevision", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetScanDriverRevision([Out] char[] Rev);

		[DllImport("Decoder.dll", EntryPoint = "decInitAsyncDecode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecInitAsyncDecode([In] IntPtr Hevent);

		[DllImport("Decoder.dll", EntryPoint = "decScanInProgress", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool hhpdecScanInProgress();

		[DllImport("Decoder.dll", EntryPoint = "decSetupOCR", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecSetupOcr([In] SymbologyConfigurator.OCRFonts Font, [In] string Template, [In] string GroupG, [In] string GroupH, [In] string CheckChar);

		[DllImport("Decoder.dll", EntryPoint = "decSetOCRTemplates", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecSetOCRTemplates([In] SymbologyConfigurator.OCRTemplates Template);

		[DllImport("Decoder.dll", EntryPoint = "decSetOCRUserTemplate", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecSetOCRUserTemplate([In] SymbologyConfigurator.OCREnableModes Mode, [In] byte[] Template);

		[DllImport("Decoder.dll", EntryPoint = "decWaitMultipleDecode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecWaitMultipleDecode(int Timeout, [MarshalAs(UnmanagedType.FunctionPtr)] MultiDecodeDelegate MultiDecodePtr, [MarshalAs(UnmanagedType.FunctionPtr)] ContinueMultiDecodeDelegate ContinueMultiPtr);

		[DllImport("coredll.dll", EntryPoint = "GetAsyncKeyState", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern short sysGetAsyncKeyState(int vKey);

		[DllImport("Decoder.dll", EntryPoint = "decSetScanningMode", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecSetScanningMode([In] int Mode);

		[DllImport("Decoder.dll", EntryPoint = "decSetDecodeParameter", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecSetDecoderParameter([In] int Property, [In] int Value);

		[DllImport("Decoder.dll", EntryPoint = "decGetIntellImage", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetIqImage([In] IqImageDescriptors Descriptors, [Out] byte[] ImageBuffer, [In, Out] ref int Bytes);

		[DllImport("Decoder.dll", EntryPoint = "decGetLastImage", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetLastImage([Out] byte[] ImageBuffer, [In, Out] ref int Size, [In] LastImageAttributes Attributes);

		[DllImport("Decoder.dll", EntryPoint = "decGetLastImageSize", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern ResultCodes hhpdecGetLastImageSize([In, Out] ref short Columns, [In, Out] ref short Rows, [In, Out] ref int Size);

		#endregion

		/// <summary> Creates the decoder component and connects to the decoder.
		/// </summary>
		public DecodeAssembly()
		{
			try
			{
				// On other platforms nothing is created or connected, and Device and Sound stay
				// null.
				if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					oAsyncMessageWindow = new AsyncMessageWindow();
					oAsyncMessageWindow.MessageReceived += new AsyncMessageWindow.MessageReceivedEventHandler(oAsyncMessageWindow_MessageReceived);
					Device = new Device();
					try
					{
						// If the sound resources are not supported, a default Sound is used and
						// construction continues.
						Sound = new Sound("MiveRix.Embedded.Decoding", "Success.wav", "Failure.wav");
					}
					catch (PlatformNotSupportedException)
					{
						Sound = new Sound();
					}
					// The decoder must be connected before async decoding is set up. Completion
					// goes to the window handle passed with each decode, so no event handle is
					// given here.
					LastDecodeResult(hhpdecConnect());
					LastDecodeResult(hhpdecInitAsyncDecode(IntPtr.Zero));
				}
			}
			catch (Exception)
			{
				// The caller gets no object to dispose, so the message window is released here.
				if (oAsyncMessageWindow != null)
				{
					oAsyncMessageWindow.Dispose();
				}
				throw;
			}
		}

		private int MultiDecodeCallback(ref DecodeMsg_t message)
		{
			try
			{
				// LastMultiDecodeResult holds Success for the whole wait, so this branch only runs
				// when a callback arrives after the field has been given another value.
				if (LastMultiDecodeResult != ResultCodes.Success)
				{
					MultiDecodeData = new MultiDecodeEventArgs(null, new DecodeException(LastMultiDecodeResult),
						LastMultiDecodeResult, string.Empty, null, string.Empty, string.Empty, string.Empty, 0);
				}
				if (message.Length != 0)
				{
					byte[] RawData = new byte[message.Length];
					if (MultiDecodeEvent != null)
					{
						// The bytes are copied only when someone subscribes. With no subscriber,
						// MultiDecodeData is not rebuilt for this message.
						Marshal.Copy(message.Message, RawData, 0, message.Length);
						Encoding encoding = Encoding.GetEncoding(CultureInfo.CurrentUICulture.TextInfo.ANSICodePage);
						byte[] RawCopy = new byte[message.Length];
						Array.Copy(RawData, 0, RawCopy, 0, message.Length);
						MultiDecodeData = new MultiDecodeEventArgs(null, null, LastMultiDecodeResult, encoding.GetString(RawData, 0, message.Length),
							RawCopy, encoding.GetString(new byte[] {message.CodeID}, 0, 1), encoding.GetString(new byte[] {message.SymLetter}, 0, 1),
							encoding.GetString(new byte[] {message.SymModifier}, 0, 1), message.Length);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// The event is raised from finally, so subscribers are notified even when copying
				// the message throws; the exception is then rethrown to the native caller.
				OnMultiDecodeEvent(MultiDecodeData);
			}
			return 1; // Success
		}

		private int ContinueMultiDecodeCallback()
		{
			try
			{
				// A virtual key of 0 skips key polling, and only CancelMultiDecode can then clear
				// ContinueMultiDecode.
				if (VirtualKey != 0)
				{
					// GetAsyncKeyState sets the high bit of its short result while the key is
					// down, so a negative value means the key is still held. Releasing the key
					// ends the multi-decode on the next poll.
					ContinueMultiDecode = 0 > sysGetAsyncKeyState(VirtualKey);
				}
				if (ContinueMultiDecode == false)
				{
					// 0 is returned once ContinueMultiDecode is false, 1 while it is still true.
					return 0;
				}
				return 1;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Handles a multi-decode event.
		/// </summary>
		public delegate void MultiDecodeEventHandler(object sender, MultiDecodeEventArgs e);

		/// <summary> Receives the event from the async decode event.
		/// </summary>
		private void oAsyncMessageWindow_MessageReceived(object sender, AsyncMessageWindow.MessageReceivedEventArgs e)
		{
			try
			{
				switch (e.ReceivedMessage.Msg)
				{
					// Only the completion message is handled; any other message to the window is
					// ignored.
					case WM_ASYNC_DECODE_COMPLETED:
						switch (m_DecodeType)
						{
							case DecodeTypes.Barcode:
								CompleteAsyncDecode();
								break;
							case DecodeTypes.Cancel:
								DecodeData = new DecodeEventArgs(null, new DecodeException(ResultCodes.Cancel),
									ResultCodes.Cancel, string.Empty, null, string.Empty, string.Empty, string.Empty, 0);
								OnDecodeEvent(DecodeData);
								break;
							case DecodeTypes.IqImage:
								IqImage();
								break;
						}
						break;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Cleans up any resources being used.
		/// </summary>
		public void Dispose()
		{
			try
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Cleans up any resources being used.
		/// </summary>
		~DecodeAssembly()
		{
			Dispose(false);
		}

		/// <summary> Cleans up any resources being used.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			try
			{
				// Only the message window is released. The decoder is not disconnected, and the
				// finalizer path releases nothing.
				if (Disposing)
				{
					// Release the window for receiving async decode messages
					if (oAsyncMessageWindow != null)
					{
						oAsyncMessageWindow.Dispose();
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		//-----------------------------------------------------------------
		//  Trap the Async Decode event and pass it to the decode event handler
		//-----------------------------------------------------------------
		/// <summary> Fires when a decode completes.
		/// </summary>
		public event DecodeEventHandler DecodeEvent;

		/// <summary> Fires the DecodeAssembly event to the caller.
		/// </summary>
		protected virtual void OnDecodeEvent(DecodeEventArgs e)
		{
			if (DecodeEvent != null)
			{
				DecodeEvent(this, e);
			}
		}

		/// <summary> Fires for each bar code of a multiple bar code decode.
		/// </summary>
		public event MultiDecodeEventHandler MultiDecodeEvent;

		/// <summary> Fires the Multi-Decode event to the caller.
		/// </summary>
		protected virtual void OnMultiDecodeEvent(MultiDecodeEventArgs e)
		{
			if (MultiDecodeEvent != null)
			{
				MultiDecodeEvent(this, e);
			}
		}

		/// <summary> Gets or sets the number of decode attempts.
		/// </summary>
		public int DecodeAttemptLimit
		{
			get
			{
				return oDecodeOptions.DecodeLimit;
			}
			set
			{
				oDecodeOptions.DecodeLimit = value;
				SaveDecodeOptions();
			}
		}

		/// <summary> Gets or sets the decode mode.
		/// </summary>
		public DecodeModes DecodeMode
		{
			get
			{
				return oDecodeOptions.Mode;
			}
			set
			{
				oDecodeOptions.Mode = value;
				SaveDecodeOptions();
			}
		}

		/// <summary> Gets or sets the linear decode range.
		/// </summary>
		public int LinearRange
		{
			get
			{
				return oDecodeOptions.Range;
			}
			set
			{
				oDecodeOptions.Range = value;
				SaveDecodeOptions();
			}
		}

		/// <summary> Gets or sets the print weight.
		/// </summary>
		public int PrintWeight
		{
			get
			{
				return oDecodeOptions.Weight;
			}
			set
			{
				oDecodeOptions.Weight = value;
				SaveDecodeOptions();
			}
		}

		/// <summary> Gets or sets the search time limit.
		/// </summary>
		public int SearchTimeLimit
		{
			get
			{
				return oDecodeOptions.SearchLimit;
			}
			set
			{
				oDecodeOptions.SearchLimit = value;
				SaveDecodeOptions();
			}
		}

		/// <summary> Gets or sets whether video reverse is enabled.
		/// </summary>
		public bool VideoReverse
		{
			get
			{
				return oDecodeOptions.Reverse;
			}
			set
			{
				oDecodeOptions.Reverse = value;
				SaveDecodeOptions();
			}
		}

		/// <summary> Gets or sets the scanning light type.
		/// </summary>
		/// <remarks>DecodeAssembly.ScanningLightsModes.None just use current settings (but initialize if necessary); DecodeAssembly.ScanningLightsModes.AimerOnly just show the aimer; DecodeAssembly.ScanningLightsModes.IlluminationOnly just keep illumination on; DecodeAssembly.ScanningLightsModes.AimerAndIllumination has aimer & illumination; DecodeAssembly.ScanningLightsModes.Concurrent shares imager with capture assembly.</remarks>
		public ScanningLightsModes ScanningLightsMode
		{
			get
			{
				return m_ScanningLightsMode;
			}
			set
			{
				try
				{
					ScanningLightsModes Mode;
					Mode = value;
					// Mode is passed by ref, so the stored value is whatever the native call
					// leaves in it. A failure throws a plain Exception with the code, not a
					// DecodeException.
					int rc = hhpdecGetSetLightsMode(true, SetupTypes.Current, ref Mode);
					if (rc != (int)ResultCodes.Success)
					{
						throw new Exception("Error Invoking Decoder.decGetSetLightsMode : RC=" + rc.ToString());
					}
					m_ScanningLightsMode = Mode;
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary> Gets or sets the exposure mode (DecodeAssembly.ExposureModes.Fixed, DecodeAssembly.ExposureModes.LANLETIX, DecodeAssembly.ExposureModes.OnChip).
		/// </summary>
		/// <remarks>This setting is temporary and to maintain settings after a reset or power cycle you will need an ExM file.</remarks>
		public ExposureModes ExposureMode
		{
			get
			{
				return m_ExposureMode;
			}
			set
			{
				try
				{
					ExposureModes eMode;
					eMode = value;
					LastDecodeResult(hhpdecGetSetExposureMode(true, ref eMode));
					// The value is stored only after the native call succeeds; a failure leaves
					// the previous cached mode.
					m_ExposureMode = eMode;
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary> Gets the amount of time it took the 2DE to decode the last barcode in ms.
		/// </summary>
		/// <returns>Decode time in ms.</returns>
		public int LastDecodeTime
		{
			get
			{
				try
				{
					int Time = 0;
					LastDecodeResult(hhpdecGetLastDecodeTime(ref Time));
					return Time;
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary>Gets the maximum number of chars for all decodes.</summary>
		/// <returns>Maximum number of decode chars as count Unicode characters.</returns>
		public int MaxMessageChars
		{
			get
			{
				try
				{
					short MaxChars = 0;
					LastDecodeResult(hhpdecGetMaxMessageChars(ref MaxChars));
					return MaxChars;
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary> Performs a quick query to determine if a scan is already in progress.
		/// </summary>
		/// <returns>TRUE if scan is in progress, FALSE otherwise.</returns>
		public bool ScanInProgress
		{
			get
			{
				try
				{
					return hhpdecScanInProgress();
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary> How long the scanner is to try decoding (milliseconds).
		/// </summary>
		public int ScanTimeout
		{
			get
			{
				return m_ScanTimeout;
			}
			set
			{
				m_ScanTimeout = value;
			}
		}

		private int VirtualKey
		{
			get
			{
				return m_vKey;
			}
			set
			{
				m_vKey = value;
			}
		}

		private bool ContinueMultiDecode
		{
			get
			{
				return m_ContinueMultiDecode;
			}
			set
			{
				m_ContinueMultiDecode = value;
			}
		}

		private ResultCodes LastMultiDecodeResult
		{
			get
			{
				return m_lastMultiDecodeResult;
			}
			set
			{
				m_lastMultiDecodeResult = value;
			}
		}

		/// <summary> Gets the revision of the decoder API.
		/// </summary>
		public string ApiRevision
		{
			get
			{
				try
				{
					char[] Rev = new char[128];
					LastDecodeResult(hhpdecGetApiRevision(Rev));
					return StripMksFormatting(Rev);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary>Display the decoder revision</summary>
		public string DecoderRevision
		{
			get
			{
				try
				{
					char[] Rev = new char[128];
					LastDecodeResult(hhpdecGetDecoderRevision(Rev));
					return StripMksFormatting(Rev);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		//------------------------------------------------------------------------------
		//  Get the revision of the barcode reader driver (decoder.dll)
		//------------------------------------------------------------------------------
		/// <summary> Gets the revision level of the scanner driver.
		/// </summary>
		/// <returns> Returns version (including date) as a string.</returns>
		public string ScanDriverRevision
		{
			get
			{
				try
				{
					char[] Rev = new char[128];
					LastDecodeResult(hhpdecGetScanDriverRevision(Rev));
					return StripMksFormatting(Rev);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary> Connects to the decoder.
		/// </summary>
		public void Connect()
		{
			try
			{
				// This runs the same two steps as the constructor, in the same order.
				LastDecodeResult(hhpdecConnect());
				LastDecodeResult(hhpdecInitAsyncDecode(IntPtr.Zero));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Disconnects from the decoder.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				LastDecodeResult(hhpdecDisconnect());
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Starts an asynchronous decode; the result is delivered through DecodeEvent.
		/// </summary>
		public void ScanBarcode()
		{
			try
			{
				InitiateAsyncDecode(DecodeTypes.Barcode);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Cancels a running bar code decode.
		/// </summary>
		public void CancelScanBarcode()
		{
			try
			{
				m_DecodeType = DecodeTypes.Cancel; // The completion message is then reported as cancelled
				LastDecodeResult(hhpdecCancelAsyncDecode());
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Decodes bar codes until the timeout expires, the key is released or the decode is cancelled.
		/// </summary>
		/// <param name="scanTimeout">Timeout for the multiple decode.</param>
		/// <param name="vKey">Virtual key that must stay pressed, or 0 for none.</param>
		public void ScanMultipleBarcodes(int scanTimeout, int vKey)
		{
			try
			{
				ContinueMultiDecode = true;
				VirtualKey = vKey;
				// This is set to Success before the call because the value returned by
				// hhpdecWaitMultipleDecode is stored only after it returns. Callbacks raised
				// during the wait therefore always see Success here.
				LastMultiDecodeResult = ResultCodes.Success;
				// The native call blocks until the multi-decode ends, and both callbacks run
				// during it. Any return other than NoTrigger, Success included, is reported as
				// NoDecode. So after the per-barcode events, subscribers always get one final
				// event with empty data and a DecodeException.
				LastMultiDecodeResult = hhpdecWaitMultipleDecode(scanTimeout, new MultiDecodeDelegate(MultiDecodeCallback),
					new ContinueMultiDecodeDelegate(ContinueMultiDecodeCallback));
				if (LastMultiDecodeResult == ResultCodes.NoTrigger)
				{
					OnMultiDecodeEvent(new MultiDecodeEventArgs(null, new DecodeException(LastMultiDecodeResult),
						LastMultiDecodeResult, string.Empty, null, string.Empty, string.Empty, string.Empty, 0));
				}
				else
				{
					LastMultiDecodeResult = ResultCodes.NoDecode;
					OnMultiDecodeEvent(new MultiDecodeEventArgs(null, new DecodeException(LastMultiDecodeResult),
						LastMultiDecodeResult, string.Empty, null, string.Empty, string.Empty, string.Empty, 0));
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Cancel a multiple bar code decode.
		/// </summary>
		public void CancelMultiDecode()
		{
			try
			{
				// This only clears the flag. It takes effect the next time the decoder calls
				// ContinueMultiDecodeCallback, not immediately.
				ContinueMultiDecode = false;
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void CompleteAsyncDecode()
		{
			try
			{
				// The native call fills at most this 4000-byte buffer and reports the used byte
				// count in Length. RawCopy then holds exactly Length bytes.
				byte[] RawData = new byte[4000];
				byte CodeID = 0;
				byte SymLetter = 0;
				byte SymModifier = 0;
				int Length = 0;
				ResultCodes LastResult = ResultCodes.NoDecode;
				LastResult = hhpdecGetAsyncDecodeResult(RawData, ref CodeID, ref SymLetter, ref SymModifier, ref Length);

				// An exception to prevent System.ArgumentException: Destination array is not long enough to copy all the items in the collection. Check array index and length.
				byte[] RawCopy = new byte[Length];
				Array.Copy(RawData, 0, RawCopy, 0, Length);

				if (LastResult == ResultCodes.Success)
				{
					// Event args are rebuilt only when someone subscribes. Otherwise finally
					// passes the previous DecodeData, and OnDecodeEvent has no one to call.
					if (DecodeEvent != null)
					{
						// Text uses the ANSI code page of the current UI culture. Each single-byte
						// identifier is decoded on its own as one character.
						Encoding encoding = Encoding.GetEncoding(CultureInfo.CurrentUICulture.TextInfo.ANSICodePage);
						DecodeData = new DecodeEventArgs(null, null, LastResult, encoding.GetString(RawData, 0, Length),
							RawCopy, encoding.GetString(new byte[] {CodeID}, 0, 1), encoding.GetString(new byte[] {SymLetter}, 0, 1),
							encoding.GetString(new byte[] {SymModifier}, 0, 1), Length);
					}
				}
				else
				{
					DecodeData = new DecodeEventArgs(null, new DecodeException(LastResult), LastResult, string.Empty,
						null, string.Empty, string.Empty, string.Empty, 0);
				}
			}
			catch (Exception e)
			{
				// Any exception here is reported through DecodeEvent with the Exception set and
				// ResultCode Initialize, instead of being thrown to the message loop.
				DecodeData = new DecodeEventArgs(e, null, ResultCodes.Initialize, string.Empty,
					null, string.Empty, string.Empty, string.Empty, 0);
			}
			finally
			{
				OnDecodeEvent(DecodeData);
			}
		}

		/// <summary>Determine if a barcode symbology is currently enabled.</summary>
		/// <param name="Symbology">Symbology to check the state of.</param>
		/// <returns>True if enabled, false if disabled.</returns>
		public bool IsSymbologyEnabled(SymbologyConfigurator.Symbologies Symbology)
		{
			try
			{
				// All and OCR have no single enable state and are rejected with a ParameterError
				// DecodeException.
				if ((Symbology == SymbologyConfigurator.Symbologies.All) || (Symbology == SymbologyConfigurator.Symbologies.OCR))
				{
					LastDecodeResult(ResultCodes.ParameterError);
				}
				SymbologyConfigurator NewSymbology = new SymbologyConfigurator(Symbology);
				NewSymbology.ReadConfig(SetupTypes.Current);
				if (SymbologyConfigurator.Symbologies.RSS == Symbology) // Returns three states
				{
					// It's possible, but not probable to have these combinations
                    const SymbologyConfigurator.SymbologyFlags RssFlags = SymbologyConfigurator.SymbologyFlags.RssEnable | SymbologyConfigurator.SymbologyFlags.RseEnable | SymbologyConfigurator.SymbologyFlags.RslEnable;
					bool bRss = false;
					// Only the three listed flags are tested, so any one of them counts as
					// enabled; the other flags have no effect here.
					if ((NewSymbology.Flags & RssFlags) != 0)
					{
						bRss = true;
					}
					return bRss;
				}
				else
				{
					// For other symbologies only the Enable bit is used.
					return Convert.ToBoolean((int)(NewSymbology.Flags & SymbologyConfigurator.SymbologyFlags.Enable));
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>Enable the barcode symbology.</summary>
		/// <param name="Symbology">Symbology to enable or disable.</param>
		/// <param name="State">True to enable, false to disable.</param>
		public void EnableSymbology(SymbologyConfigurator.Symbologies Symbology, bool State)
		{
			try
			{
				LastDecodeResult(hhpdecEnableDisableSymbology(Symbology, State));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>Set the symbology defaults for a barcode symbology.</summary>
		/// <param name="Symbology">Symbology to apply default values.</param>
		public void SetSymbologyDefaults(SymbologyConfigurator.Symbologies Symbology)
		{
			try
			{
				LastDecodeResult(SymbologyConfigurator.hhpdecSetSymbologyDefaults(Symbology));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Gets and sets decode centering windows
		/// </summary>
		/// <param name="SetupType"></param>
		/// <param name="Enabled"></param>
		/// <param name="Rectangle"></param>
		public void GetDecodeCenteringWindow(SetupTypes SetupType, ref bool Enabled, CenteringWindow Rectangle)
		{
			try
			{
				bool bEnabled = false;
				// Enabled is written only after the call succeeds; on failure the caller's value
				// is left unchanged.
				LastDecodeResult(hhpdecGetSetDecodeCenteringWindow(false, SetupType, ref bEnabled, Rectangle));
				Enabled = bEnabled;
			}
			catch (Exception)
			{
				throw;
			}
		}

		// Get and set extended options mostly for the 2D decoder exposure parameters, etc.
		/// <summary>Get advanced decode options.</summary>
		/// <param name="ExposureSetting">The specific option to get.</param>
		/// <returns>The value of the option.</returns>
		public int GetExposureSettings(ExposureSettings ExposureSetting)
		{
			try
			{
				int[] iArray = new int[2];
				iArray[0] = (int)ExposureSetting;
				// The native length is in bytes: 2 ints of 4 bytes each give 8. Slot 0 sends the
				// setting id and slot 1 receives its value.
				LastDecodeResult(hhpdecGetSetExposureSettings(false, iArray, iArray.Length * 4));
				return iArray[1];
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Gets the current OCR settings.
		/// </summary>
		public void GetOcr(ref SymbologyConfigurator.OCRFonts OcrFont, ref string Pattern, ref string GroupG,
			ref string GroupH, ref string CheckChar)
		{
			try
			{
				char[] Template = new char[128];
				char[] G = new char[128];
				char[] H = new char[128];
				char[] Check = new char[128];
				LastDecodeResult(hhpdecGetSetupOcr(SetupTypes.Current, ref OcrFont, Template, G, H, Check));
				string sTemplate = new string(Template);
				// Each buffer must hold a '\0' within its 128 characters, or IndexOf returns -1
				// and Substring throws.
				Pattern = sTemplate.Substring(0, sTemplate.IndexOf('\0'));

				string sG = new string(G);
				GroupG = sG.Substring(0, sG.IndexOf('\0'));

				string sH = new string(H);
				GroupH = sH.Substring(0, sH.IndexOf('\0'));

				string sCheck = new string(Check);
				CheckChar = sCheck.Substring(0, sCheck.IndexOf('\0'));
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void InitiateAsyncDecode(DecodeTypes DecodeType)
		{
			try
			{
				// A scan requested while another is in progress is dropped with no exception and
				// no event.
				if (ScanInProgress == false)
				{
					// The decode type must be set before the scan starts, because the completion
					// handler branches on it.
					m_DecodeType = DecodeType;
					// This needs the message window, which the constructor creates only on Windows
					// CE. The completion message is posted to that window's handle.
					LastDecodeResult(hhpdecAsyncDecode(ScanTimeout, oAsyncMessageWindow.Hwnd));
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Throws a DecodeException when the result code is not success.
		/// </summary>
		internal static void LastDecodeResult(ResultCodes RC)
		{
			try
			{
				// Every non-success code becomes a DecodeException carrying that code; Success
				// returns normally.
				if (RC != ResultCodes.Success)
				{
					throw new DecodeException(RC);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Writes the decode options to the current settings.
		/// </summary>
		private void SaveDecodeOptions()
		{
			try
			{
				// The whole cached struct is written to the current settings, so a failure leaves
				// the cached field changed but not applied.
				LastDecodeResult(hhpdecGetSetDecodeOptions(true, SetupTypes.Current, ref oDecodeOptions));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>Enable or disable decode result window centering.</summary>
		/// <param name="SetupType">ST_DEFAULT and ST_CURRENT configuration settings.</param>
		/// <param name="Enable">Determines whether window is required.</param>
		/// <param name="Rectangle">A CenteringWindow containing the left, top, right, and bottom edges of the window (all >= 0).</param>
		public void SetDecodeCenteringWindow(SetupTypes SetupType, bool Enable, CenteringWindow Rectangle)
		{
			try
			{
				bool bEnable = Enable;  // Workaround: do not pass by ref directly or managed only attribute will munge it.
				LastDecodeResult(hhpdecGetSetDecodeCenteringWindow(true, SetupType, ref bEnable, Rectangle));
			}
			catch (Exception)
			{
				throw;
			}
		}

		// Get and set extended options mostly for the 2D decoder exposure parameters, etc.
		/// <summary>Set advanced decode options.</summary>
		/// <param name="ExposureSetting">The specific option to set.</param>
		/// <param name="Value">Sets the value of the option.</param>
		public void SetExposureSettings(ExposureSettings ExposureSetting, int Value)
		{
			try
			{
				// The layout matches GetExposureSettings: the setting id, then the value, passed
				// as 8 bytes.
				int[] iArray = new int[] {(int)ExposureSetting, Value};
				LastDecodeResult(hhpdecGetSetExposureSettings(true, iArray, iArray.Length * 4));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Set a custom OCR template.
		/// </summary>
		/// <param name="OcrFont">The OCR font for the custom template.</param>
		/// <param name="Pattern">The template pattern.</param>
		/// <param name="GroupG">Characters of group G.</param>
		/// <param name="GroupH">Characters of group H.</param>
		/// <param name="CheckChar">Check character setting.</param>
		public void SetOcr(SymbologyConfigurator.OCRFonts OcrFont, string Pattern, string GroupG,
			string GroupH, string CheckChar)
		{
			try
			{
				LastDecodeResult(hhpdecSetupOcr(OcrFont, Pattern, GroupG, GroupH, CheckChar));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Enable predefined OCR templates.
		/// </summary>
		/// <remarks>Bitmask of OCRTemplates.</remarks>
		public void SetOcrTemplates(SymbologyConfigurator.OCRTemplates OcrTemplates)
		{
			try
			{
				LastDecodeResult(hhpdecSetOCRTemplates(OcrTemplates));
			}
			catch (Exception)
			{
				throw;
			}
		}

		// Added to enable user defined OCR templates in Auto Mode
		/// <summary> Enable User Defined Template.
		/// </summary>
		public void SetOcrUserTemplate(SymbologyConfigurator.OCREnableModes OcrMode,byte[] Template)
		{
			try
			{
				LastDecodeResult(hhpdecSetOCRUserTemplate(OcrMode,Template));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Set the Scanning mode to either Normal or Linear Direction
		/// </summary>
		/// <param name="Mode"></param>
		public void SetScanningMode(int Mode)
		{
			try
			{
				LastDecodeResult(hhpdecSetScanningMode(Mode));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary> Sets a decoder parameter.
		/// </summary>
		public void SetDecoderProperty(int Property, int Value)
		{
			try
			{
				// The result code is not passed to LastDecodeResult, so this method never throws a
				// DecodeException for a failed setting.
				hhpdecSetDecoderParameter(Property, Value);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>Configure the decoder (settings, symbols and OCR) from an ExM file.</summary>
		/// <param name="oDecodeAssembly">The DecodeAssembly control.</param>
		/// <param name="ExmFile">Full path to Configuration (ExM) file (e.g. \Windows\MyConfig.exm).</param>
		/// <param name="ExmSection">Configuration settings, symbologies, OCR or all configuration sections.</param>
		public void ConfigureFromExm(ref DecodeAssembly oDecodeAssembly, string ExmFile, ExmDecodeSection ExmSection)
		{
			try
			{
				DecodeConfigurator ExmConfigurator = new DecodeConfigurator(ExmFile);
				ExmConfigurator.ApplySettings(ref oDecodeAssembly, ExmSection);
				ExmConfigurator.Dispose();
			}
			catch (Exception)
			{
				throw;
			}
		}

		// Just a little cleaner than using the 2D EA code.
		private string StripMksFormatting(char[] l_CharArray)
		{
			try
			{
				string Temp = new string(l_CharArray);
				// The value is the text between the last ':' and the last '$', trimmed. For
				// example, "Rev: 1.2 $" gives "1.2". With no ':', Start is 0.
				int Start = Temp.LastIndexOf(":") + 1;
				// A '$' must come after the last ':', or Substring throws
				// ArgumentOutOfRangeException.
				return Temp.Substring(Start, Temp.LastIndexOf("$") - Start).Trim();
			}
			catch (Exception)
			{
				throw;
			}
		}

		#region IQ Image Members

			private byte[] m_IqImageRawData;

			/// <summary>Return Iq data in the Raw format, essential for clients on PCs/netCF where array
			/// bounds errors are checked for c# array structures. </summary>
			/// <returns>Raw iq data blob </returns>
			public byte[] IqImageRawData
			{
				// Each capture allocates a new array, so a reference a caller already holds keeps
				// the earlier data.
				get {return m_IqImageRawData;}
			}


			/// <summary>Handles an IQ Image event.</summary>
			public delegate void IqImageEventHandler(object sender, IqImageEventArgs e);

		/// <summary>Fires when an IQ image capture completes.</summary>
		public event IqImageEventHandler IqImageEvent;

		/// <summary>Fires the IQ Image event to the caller, containing the image.</summary>
		protected virtual void OnIqImageEvent(IqImageEventArgs e)
		{
			if (IqImageEvent != null)
			{
				IqImageEvent(this, e);
			}
		}
		/// <summary>Cancels IQ Image Capture.</summary>
		public void CancelCaptureIqImage()
		{
			try
			{
				m_DecodeType = DecodeTypes.Cancel;
				// A zeroed deadline makes any later BadRegion check report NoImage instead of
				// retrying.
				m_IqImageTimeout = 0;
				LastDecodeResult(hhpdecCancelAsyncDecode());
				// The event is raised here directly. Because m_DecodeType is already Cancel, the
				// completion message that follows takes the Cancel branch and raises DecodeEvent,
				// so subscribers of both events hear about the cancel.
				IqImageData = new IqImageEventArgs(null, new DecodeException(ResultCodes.Cancel),ResultCodes.Cancel, string.Empty,
					 null, string.Empty, string.Empty, string.Empty, 0,null);
				OnIqImageEvent(IqImageData);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>Capture and start processing of an Iq Image.</summary>
		/// <param name="IqImageType">Image and/or barcode capture.</param>
		/// <param name="IqImageDescriptors">Set of IQ Image parameters.</param>
		public void CaptureIqImage(IqImageTypes IqImageType, IqImageDescriptors IqImageDescriptors)
		{
			try
			{
				if (IqImageDescriptors != null)
				{
					this.m_IqImageDescriptors = IqImageDescriptors;
					// The deadline is an absolute tick count. With TickCount at 1,000,000 and the
					// default 5000 ms timeout, retries stop after 1,005,000.
					m_IqImageTimeout = Environment.TickCount + ScanTimeout;
					m_IqImageType = IqImageType;
					if (m_IqImageType == IqImageTypes.BarcodeAndImage)
					{
						// Barcode-and-image waits for the decode; IqImage then runs from the
						// completion message on the window's thread.
						InitiateAsyncDecode(DecodeTypes.IqImage);
					}
					else
					{
						// An image-only capture runs synchronously on the calling thread and
						// raises IqImageEvent before this method returns.
						IqImage();
					}
				}
				else
				{
					// Null descriptors are rejected with a ParameterError DecodeException.
					LastDecodeResult(ResultCodes.ParameterError);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		//----------------------------------------------------------------------
		//  Clear Iq values when decode completes.
		//----------------------------------------------------------------------
		private void ClearIqImageSettings()
		{
			try
			{
				this.m_IqImageDescriptors = null;
				m_IqImageTimeout = 0;
			}
			catch (Exception)
			{
				throw;
			}
		}

		//----------------------------------------------------------------------
		//  Create a .NET image from the Iq image buffer
		//----------------------------------------------------------------------
		private Image GetImageFromBuffer(int Width, int Height, byte[] ImageData)
		{
			try
			{
				Bitmap ImageBitmap = new Bitmap(
					Width, Height, PixelFormat.Format24bppRgb);
				BitmapData bitmapData = ImageBitmap.LockBits(
					new Rectangle(0, 0, Width, Height),
					ImageLockMode.ReadWrite,
					PixelFormat.Format24bppRgb);

				// Some pixel formats cause the stride to be aligned on word boundaries, i.e. in multiples of 4 bytes.
				// So we can't assume the following, even for 8-bit grayscale:
				//   ******stride = TOTAL_COLUMNS_IN_THE_IMAGE;
				int stride = bitmapData.Stride;

				int ImageCounter = 0;
				int NewCounter = 0;
				// Each pixel becomes three identical bytes, so the gray value fills the blue,
				// green and red channels of the 24bpp bitmap. Rows are laid out by stride. For
				// example, a width of 3 gives 9 data bytes in a 12-byte row, and the last 3 bytes
				// stay zero.
				byte[] NewImageData = new byte[stride * Height];
				for (int y = 0; y < Height; y++)
				{
					// The write position restarts at the start of each row, so row padding is
					// skipped. The source index runs on without gaps because the source rows are
					// packed.
					NewCounter = y * stride;
					for (int x = 0; x < Width; x++)
					{
						//By using stride size while creating the byte array fixes the diagnet which usually occurs because of different
						//rowbytes retrived by different platforms.
						NewImageData[NewCounter++] = ImageData[ImageCounter];
						NewImageData[NewCounter++] = ImageData[ImageCounter];
						NewImageData[NewCounter++] = ImageData[ImageCounter];
						ImageCounter++;
					}
				}
				// The whole array, padding included, is copied to Scan0 before UnlockBits; the
				// image data must not be touched after unlocking.
				Marshal.Copy(NewImageData, 0, bitmapData.Scan0, NewImageData.Length);
				ImageBitmap.UnlockBits(bitmapData);

				return ImageBitmap;
			}
			catch (Exception)
			{
				throw;
			}
		}

		//----------------------------------------------------------------------
		//  Get the attributes of the last decoded image
		//----------------------------------------------------------------------
		/// <summary>Gets the width, height and size values of the last captured image.</summary>
		public void GetLastImageSize(ref short Width, ref short Height, ref int Size)
		{
			try
			{
				LastDecodeResult(hhpdecGetLastImageSize(ref Width, ref Height, ref Size));
			}
			catch (Exception)
			{
				throw;
			}
		}

		//----------------------------------------------------------------------
		//  Call after iq capture event completes.
		//----------------------------------------------------------------------
		private void IqImage()
		{
			try
			{
				byte[] RawData = new byte[4000];
				byte CodeID = 0;
				byte SymLetter = 0;
				byte SymModifier = 0;
				int Length = 0;
				ResultCodes LastResult = ResultCodes.NoImage;
				// Only barcode-and-image captures fetch a decode result. For image-only captures
				// Length stays 0, so the message and raw data come out empty.
				if (m_IqImageType == IqImageTypes.BarcodeAndImage)
				{
					LastResult = hhpdecGetAsyncDecodeResult(RawData, ref CodeID, ref SymLetter, ref SymModifier, ref Length);
				}

				// Image-only captures pass here even though LastResult is still NoImage.
				if ((LastResult == ResultCodes.Success) || (m_IqImageType == IqImageTypes.ImageOnly))
				{
					IqImageDescriptors Descriptors = m_IqImageDescriptors;
					Image CapturedImage = null; // Before we create the local empty bitmap to prevent diagnet problems
					int ImageSize = 0;
					int TotalWidth = Descriptors.Width * Descriptors.Resolution;
					int TotalHeight = Descriptors.Height * Descriptors.Resolution;
					// Worked example: a width of 150 at resolution 1 gives 150, which rounds down
					// to 148; 400 stays 400.
					TotalWidth = (TotalWidth / 4) * 4; // Undo potential WORD alignment performed by the decoder
					// The buffer holds one byte per pixel. Width 400 and height 200 at resolution
					// 1 give 80,000 bytes.
					m_IqImageRawData = new byte[TotalWidth * TotalHeight];
					LastResult = hhpdecGetIqImage(Descriptors, m_IqImageRawData, ref ImageSize);
					if (LastResult == ResultCodes.Success)
					{
						if (IqImageEvent != null)
						{
							// An image is built only when the decoder reports a non-zero size;
							// otherwise the event carries a null IqImage.
							if (ImageSize > 0)
							{
								CapturedImage = GetImageFromBuffer(
									TotalWidth, TotalHeight,
									m_IqImageRawData);
							}
							Encoding encoding = Encoding.GetEncoding(CultureInfo.CurrentUICulture.TextInfo.ANSICodePage);
							byte[] RawCopy = new byte[Length];
							Array.Copy(RawData, 0, RawCopy, 0, Length);
							IqImageData = new IqImageEventArgs(null, null, LastResult,
								encoding.GetString(RawData, 0, Length), RawCopy, encoding.GetString(new byte[] { CodeID }, 0, 1),
								encoding.GetString(new byte[] { SymLetter }, 0, 1), encoding.GetString(new byte[] { SymModifier }, 0, 1),
								Length, CapturedImage);
						}
						// Settings are cleared only after a successful capture or after the
						// deadline passes, never on a pending retry.
						ClearIqImageSettings();
					}
					else if (LastResult == ResultCodes.BadRegion)
					{
						// BadRegion is retried only until the deadline set in CaptureIqImage.
						// After that the capture ends with NoImage and the settings are cleared.
						if (Environment.TickCount <= m_IqImageTimeout)
						{
							if (m_IqImageType == IqImageTypes.BarcodeAndImage)
							{
								// A barcode-and-image capture restarts the async decode and raises
								// no event now. This method runs again when the next completion
								// message arrives.
								InitiateAsyncDecode(DecodeTypes.IqImage);
								IqImageData = null; // Make sure we don't send an event
							}
							else
							{
								// An image-only capture is not retried. BadRegion is reported at
								// once, and the descriptors and deadline stay set.
								IqImageData = new IqImageEventArgs(null, new DecodeException(LastResult), LastResult,
									string.Empty, null, string.Empty, string.Empty, string.Empty, 0, null);
							}
						}
						else
						{
							ClearIqImageSettings();
							IqImageData = new IqImageEventArgs(null, new DecodeException(ResultCodes.NoImage),
								ResultCodes.NoImage, string.Empty, null, string.Empty, string.Empty, string.Empty, 0, null);
						}
					}
					else
					{
						IqImageData = new IqImageEventArgs(null, new DecodeException(LastResult), LastResult,
							string.Empty, null, string.Empty, string.Empty, string.Empty, 0, null);
					}
				}
				else
				{
					IqImageData = new IqImageEventArgs(null, new DecodeException(LastResult), LastResult,
						 string.Empty, null, string.Empty, string.Empty, string.Empty, 0, null);
				}
			}
			catch (Exception e)
			{
				IqImageData = new IqImageEventArgs(e, null, ResultCodes.Initialize,
					 string.Empty, null, string.Empty, string.Empty, string.Empty, 0, null);
			}
			finally
			{
				// IqImageData is null only when a retry is pending, so no event is raised for that
				// attempt.
				if (IqImageData != null)
				{
					OnIqImageEvent(IqImageData);
				}
			}
		}

		/// <summary>
		/// The decoder receives this object, so field order and types make up the native layout.
		/// </summary>
		private class LastImageAttributes
		{
			public readonly int Size;
			public readonly int Exposure;
			public readonly int Gain;
			public readonly int IlluminationValue;
			public readonly int IlluminationMax;
			public readonly int IlluminationClip;

			public LastImageAttributes()
			{
				Size = 0;
				Exposure = 0;
				Gain = 0;
				IlluminationValue = 0;
				IlluminationMax = 0;
				IlluminationClip = 0;
			}
		}

		/// <summary>A class that describes an image</summary>
		public class IqImageDescriptors
		{
			/// <summary>Aspect ratio.</summary>
			public int AspectRatio;

			/// <summary>X offset.</summary>
			public int OffsetX;

			/// <summary>Y offset.</summary>
			public int OffsetY;

			/// <summary>Image width.</summary>
			public int Width;

			/// <summary>Image height.</summary>
			public int Height;

			/// <summary>Image resolution.</summary>
			public int Resolution;

			/// <summary>Image format, binary or gray.</summary>
			public IqImageFormats Format;
			/// <summary>
			/// This field is part of the layout marshalled to decGetIntellImage and keeps this
			/// initial value in every constructor.
			/// </summary>
			public int Reserved = -1;

			/// <summary>Constructor for the image descriptors.</summary>
			public IqImageDescriptors()
			{
			}

			/// <summary>Constructor for image descriptors.</summary>
			/// <param name="AspectRatio">Specifies horizontal to vertical ratio, 0 to 10,000. Ratio of 0 is free form default.</param>
			/// <param name="OffsetX">Specifies the horizontal image offset (in multiples of the specified resolution).</param>
			/// <param name="OffsetY">Specifies the vertical image offset (in multiples of the specified resolution).</param>
			/// <param name="Width">Specifies the width in 0.5-mil units, where 400 equals 200-mils.</param>
			/// <param name="Height">specifies the height in 0.5-mil units, where 400 equals 200-mils.</param>
			/// <param name="Resolution">Instructs the driver how to interpolate the image, where 1=6, 2=12, 4=24-mil resolution.</param>
			public IqImageDescriptors(int AspectRatio, int OffsetX, int OffsetY, int Width, int Height, int Resolution)
			{
				this.AspectRatio = AspectRatio;
				this.OffsetX = OffsetX;
				this.OffsetY = OffsetY;
				this.Width = Width;
				this.Height = Height;
				this.Resolution = Resolution;
				this.Format = IqImageFormats.Binary;
			}

			/// <summary>Constructor for image descriptors.</summary>
			/// <param name="AspectRatio">Specifies horizontal to vertical ratio, 0 to 10,000. Ratio of 0 is free form default.</param>
			/// <param name="OffsetX">Specifies the horizontal image offset (in multiples of the specified resolution).</param>
			/// <param name="OffsetY">Specifies the vertical image offset (in multiples of the specified resolution).</param>
			/// <param name="Width">Specifies the width in 0.5-mil units, where 400 equals 200-mils.</param>
			/// <param name="Height">specifies the height in 0.5-mil units, where 400 equals 200-mils.</param>
			/// <param name="Resolution">Instructs the driver how to interpolate the image, where 1=6, 2=12, 4=24-mil resolution.</param>
			/// <param name="ImageFormat">Image format, binary or grayscale.</param>
			public IqImageDescriptors(int AspectRatio, int OffsetX, int OffsetY, int Width, int Height, int Resolution, IqImageFormats ImageFormat)
			{
				this.AspectRatio = AspectRatio;
				this.OffsetX = OffsetX;
				this.OffsetY = OffsetY;
				this.Width = Width;
				this.Height = Height;
				this.Resolution = Resolution;
				this.Format = ImageFormat;
			}
		}

		/// <summary>IQ Image formats.</summary>
		/// <remarks>Specifies image format values for IQ descriptors. </remarks>
		public enum IqImageFormats : int
		{
			/// <summary>Image format binary.</summary>
			Binary = 0,
			/// <summary>Image format grayscale.</summary>
			Gray = 1
		}

		/// <summary>IQ Image capture types.</summary>
		public enum IqImageTypes : int
		{
			/// <summary>Image and barcode capture.</summary>
			BarcodeAndImage = 0,
			/// <summary>Image only capture.</summary>
			ImageOnly = 1
		}

		/// <summary>File formats for saving an image.</summary>
		public enum IqImageFileFormats : int
		{
			/// <summary>Bitmap.</summary>
			Bmp = 0,
			/// <summary>GIF.</summary>
			Gif = 1,
			/// <summary>JPEG.</summary>
			Jpeg = 2,
			/// <summary>PNG.</summary>
			Png = 3
		}

		/// <summary>An expanded IqImage event to include the attributes from the last image.</summary>
		public class IqImageEventArgs : DecodeEventArgs
		{
			readonly Image m_IqImage;

			internal IqImageEventArgs(Exception Exception, DecodeException DecodeException,
				ResultCodes ResultCode, string Message, byte[] RawData, string CodeId, string AimId, string AimModifier,
				int Length, Image IqImage)
				: base(Exception, DecodeException, ResultCode, Message, RawData, CodeId, AimId, AimModifier, Length)
			{
				m_IqImage = IqImage;
			}

			/// <summary>Gets a complete .NET image from the captured image.</summary>
			public Image IqImage
			{
				get { return m_IqImage; }
			}
		}
		#endregion

		#region Lightning Added

			/// <summary>Save the last image to a file.</summary>
			/// <param name="ImageFileFormat">BMP, GIF, JPEG or PNG.</param>
			public void SaveLastImage(IqImageFileFormats ImageFileFormat)
			{
				try
				{
					string imageFile = @"\Honeywell\SaveLastImage_";
					string extension = string.Empty;
					ImageFormat oImageFormat = null;
					switch (ImageFileFormat)
					{
						case IqImageFileFormats.Bmp:
							extension = ".Bmp";
							oImageFormat = ImageFormat.Bmp;
							break;
						case IqImageFileFormats.Gif:
							extension = ".Gif";
							oImageFormat = ImageFormat.Gif;
							break;
						case IqImageFileFormats.Jpeg:
							extension = ".Jpeg";
							oImageFormat = ImageFormat.Jpeg;
							break;
						case IqImageFileFormats.Png:
							extension = ".Png";
							oImageFormat = ImageFormat.Png;
							break;
					}

					int i = 1;
					// The first free number from 1 is chosen. If _1 and _2 exist, the file is
					// written as _3.
					while (File.Exists(imageFile + i.ToString() + extension))
					{
						i += 1;
					}

					imageFile = imageFile + i.ToString() + extension;

					// Get last image
					short Width = 0, Height = 0;
					int Size = 0;
					// The size is fetched first so the buffer can be allocated to exactly that
					// many bytes.
					LastDecodeResult(hhpdecGetLastImageSize(ref Width, ref Height, ref Size));
					byte[] ImageData = new byte[Size];
					LastDecodeResult(hhpdecGetLastImage(ImageData, ref Size, new LastImageAttributes()));

					// creating image and save to file
					Image oLastImage = GetImageFromBuffer(Width, Height, ImageData);
					if (oLastImage != null)
					{
						oLastImage.Save(imageFile, oImageFormat);
						oLastImage.Dispose();
					}
					else
					{
						LastDecodeResult(ResultCodes.NoImage);
					}
				}
				catch (IOException)
				{
					// File errors are reported as a MemoryError DecodeException.
					LastDecodeResult(ResultCodes.MemoryError);
				}
				catch (Exception)
				{
					throw;
				}
			}

		#endregion
     }
}
