using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;

namespace MiveRix.Embedded.Imaging
{
    /// <summary>
    /// Contains methods to interface to LANLETIX's proprietary Camera devices on Dolphin CE devices.
    /// </summary>
    public class ImageAssembly : IDisposable
    {
        #region "DLL Functions"

        #region "Initialization"

		[DllImport("imgapi.dll", EntryPoint = "imgInitCamera", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixInitCamera([In]string lpFileName, [In]string lpProfileName, [In]ref uint pdwFlags);

        [DllImport("imgapi.dll", EntryPoint = "imgInitCameraEx", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixInitCameraEx([In] string lpFileName,
                                                          [In] string lpProfileName,
                                                          [In] ref uint pdwFlags,
                                                          ref ImagerProperties lpProps);
        #endregion

        [DllImport("imgapi.dll", EntryPoint = "imgGetImagerFullWidth", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern uint lanletixGetImagerFullWidth();

        [DllImport("imgapi.dll", EntryPoint = "imgGetImagerFullHeight", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern uint lanletixGetImagerFullHeight();

        [DllImport("imgapi.dll", EntryPoint = "imgUninitCamera", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixUninitCamera();

        [DllImport("imgapi.dll", EntryPoint = "imgCaptureImage", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixCaptureImage([In()] [Out()]IntPtr hDIB, [In()]int CaptureType);

        [DllImport("imgapi.dll", EntryPoint = "imgStartCapture", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixStartCapture();

        [DllImport("imgapi.dll", EntryPoint = "imgStopCapture", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixStopCapture();

        [DllImport("imgapi.dll", EntryPoint = "imgCreateHDIBExt", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr lanletixCreateHDIBExt([In()]int width, [In()]int height, [In()]int bkgColor, [In()]int bitDepth);

        [DllImport("imgapi.dll", EntryPoint = "imgBitmapHandle", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr lanletixBitmapHandle([In()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgGetAimer", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixGetAimer([In()] [Out()]ref bool pAimer);

        [DllImport("imgapi.dll", EntryPoint = "imgSetAimer", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSetAimer([In()]bool Aimer);

        [DllImport("imgapi.dll", EntryPoint = "imgGetExposureMode", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixGetExposureMode([In()] [Out()] ref int mode);

        [DllImport("imgapi.dll", EntryPoint = "imgSetExposureMode", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSetExposureMode([In()]int mode);

        [DllImport("imgapi.dll", EntryPoint = "imgGetIllumination", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixGetIllumination([In()] [Out()] ref bool pIllumination);

        [DllImport("imgapi.dll", EntryPoint = "imgSetIllumination", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSetIllumination([In()] bool Illumination);

        [DllImport("imgapi.dll", EntryPoint = "imgNumColors", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern int lanletixNumColors([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgConvert", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixConvert([In()]
                                                     [Out()]IntPtr hDIB,
                                                     [In()]int bitDepth);

        [DllImport("imgapi.dll", EntryPoint = "imgGetProfileList", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int lanletixGetProfileList(string lpFileName,
                                                    byte[] ProfileList,
                                                    int size);

        [DllImport("imgapi.dll", EntryPoint = "imgAverage", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixAverage([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgInfinityFilter", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixInfinityFilter([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgFlipHorizontal", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixFlipHorizontal([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgFlipVertical", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixFlipVertical([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgDither16Color", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixDither16Color([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgDither2Color", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixDither2Color([In()] [Out()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgSharpen", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSharpen([In()] [Out()] IntPtr hDIB, [In()]int sharpen);

        [DllImport("imgapi.dll", EntryPoint = "imgBrightness", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixBrightness([In()] [Out()] IntPtr hDIB, [In()] int brightness);

        [DllImport("imgapi.dll", EntryPoint = "imgContrast", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixContrast([In()] [Out()] IntPtr hDIB, [In()] int contrast);

        [DllImport("imgapi.dll", EntryPoint = "imgThreshold", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixThreshold([In()] [Out()] IntPtr hDIB, [In()] int threshold);

        [DllImport("imgapi.dll", EntryPoint = "imgSaveBMP", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSaveBMP([In()] IntPtr hDIB, [In()] string sFilename);

        [DllImport("imgapi.dll", EntryPoint = "imgSaveJPG", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSaveJPG([In()] IntPtr hDIB, [In()] string sFilename, [In()] int quality);

        [DllImport("imgapi.dll", EntryPoint = "imgSavePNG", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSavePNG([In()] IntPtr hDIB, [In()] string sFilename);

        [DllImport("imgapi.dll", EntryPoint = "imgLoadBMP", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr lanletixLoadBMP([In()] string sFilename);

        [DllImport("imgapi.dll", EntryPoint = "imgLoadJPG", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr lanletixLoadJPG([In()] string sFilename);

        [DllImport("imgapi.dll", EntryPoint = "imgLoadPNG", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr lanletixLoadPNG([In()] string sFilename);

        [DllImport("imgapi.dll", EntryPoint = "imgHDIBIsValid", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixHDIBIsValid([In()] IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgUnloadHDIB", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixUnloadHDIB([In()] IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgDespeckle", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixDespeckle([In()] [Out()] IntPtr hDIB, [In()] uint threshold, [In()] int bkgColor);

        [DllImport("imgapi.dll", EntryPoint = "imgInvert", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixInvert([In()] [Out()] IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgOverlayBuffer", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixOverlayBuffer([In()] [Out()] IntPtr hDIB,
                                                           [In()]string buffer, [In()]ImageAlignment imgAlignment,
                                                           [In()]int fontHeight, [In()]RasterOp rasterOp);

        [DllImport("imgapi.dll", EntryPoint = "imgOverlayTimeDate", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixOverlayTimeDate([In()] [Out()] IntPtr hDIB,
                                                             [In()]ImageAlignment imgAlignment,
                                                             [In()]int fontHeight,
                                                             [In()]RasterOp rasterOp);

        [DllImport("imgapi.dll", EntryPoint = "imgRankFilter", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixRankFilter([In()] [Out()] IntPtr hDIB, [In()] int rank);

        [DllImport("imgapi.dll", EntryPoint = "imgHistogramStretch", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixHistogramStretch([In()] [Out()] IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgGammaCorrection", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixGammaCorrection([In()] [Out()] IntPtr hDIB, [In()] double gamma);

        [DllImport("imgapi.dll", EntryPoint = "imgScale", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixScale([In()] [Out()] IntPtr hDIB, [In()] int scale);

        [DllImport("imgapi.dll", EntryPoint = "imgGetImagerType", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern int lanletixGetImagerType();

        [DllImport("imgapi.dll", EntryPoint = "imgBitCount", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern int lanletixBitCount([In()] [Out()] IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgSetExposureSettings", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixSetExposureSettings([In()] int[] pArray, [In()] int arrayLength);

        [DllImport("imgapi.dll", EntryPoint = "imgGetExposureSettings", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixGetExposureSettings([In()] [Out()] int[] pArray, [In()] int arrayLength);

        [DllImport("imgapi.dll", EntryPoint = "imgCrop", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixCrop([In()]IntPtr hDIB, [In()]uint x, [In()]uint y, [In()]uint width, [In()] uint height);

        [DllImport("imgapi.dll", EntryPoint = "imgCreateCopyHDIB", CharSet=CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr lanletixCreateCopyHDIB([In()]IntPtr hDIB);

        [DllImport("imgapi.dll", EntryPoint = "imgClear", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ResultCodes lanletixClear([In()]IntPtr hDIB, [In()]int bkgColor);
        #endregion

        #region "Enums"

        /// <summary>
        /// Specifies the ResultCodes returned from platform based image object library.
        /// </summary>
        public enum ResultCodes : int
        {
            /// <summary>
            /// Success Initialize
            /// </summary>
            Initialize = -1,
            /// <summary>
            /// Success return code.
            /// </summary>
            Success = 0x00,
            /// <summary>
            /// Failed to allocate resources for function.
            /// </summary>
            ErrorMemoryAllocation,
            /// <summary>
            /// Failed to free resources allocated for function.
            /// </summary>
            ErrorMemoryFree,
            /// <summary>
            /// Failed to create the specified file.
            /// </summary>
            ErrorFileCreation,
            /// <summary>
            /// Failed to write to the specified file.
            /// </summary>
            ErrorFileWrite,
            /// <summary>
            /// Invalid Device Independent Bitmap was specified in paramenter.
            /// </summary>
            ErrorInvalidDIB,
            /// <summary>
            /// Unknown Error.
            /// </summary>
            ErrorUnknown,
            /// <summary>
            /// Supplied parameters for function was invalid.
            /// </summary>
            ErrorInvalidParm,
            /// <summary>
            /// Windows CE imaging has already been initialized.
            /// </summary>
            ErrorAlreadyInitialized,
            /// <summary>
            /// Windows CE imaging is not initialized.
            /// </summary>
            ErrorNotInitialized,
            /// <summary>
            /// Function returned when attempting to add a profile that already exists.
            /// </summary>
            ErrorDuplicateProfile,
            /// <summary>
            /// A attempt was made to write to a read only profile.
            /// </summary>
            ErrorReadOnlyProfile,
            /// <summary>
            /// The specified profile does not exist.
            /// </summary>
            ErrorProfileNotFound,
            /// <summary>
            /// The imaging category type is invalid.
            /// </summary>
            ErrorInvalidProfile,
            /// <summary>
            /// A capture is already in process.
            /// </summary>
            ErrorAlreadyCapturing,
            /// <summary>
            /// Currently not capturing video.
            /// </summary>
            ErrorNotCapturing,
            /// <summary>
            /// Failed to read from the specified file.
            /// </summary>
            ErrorFileRead,
            /// <summary>
            /// Failed to read from the specified config file.
            /// </summary>
            ErrorConfigFileRead
        }

        /// <summary>
        /// Specifies Color Depth
        /// </summary>
		public enum ColorDepth : int
		{
			/// <summary>
			/// 2 colored image.
			/// </summary>
			Color_2 = 1,
			/// <summary>
			/// 16 colored image.
			/// </summary>
			Color_16 = 4,
			/// <summary>
			/// 256 colored image.
			/// </summary>
			Color_256 = 8
		}

        /// <summary>
        /// This is passed as the capture type to imgCaptureImage: Full by CaptureFullImage and
        /// Preview by CapturePreviewImage.
        /// </summary>
        internal enum ImageCaptureType : int
        {
            Full = 2,
            Preview = 3
        }

        /// <summary>
        /// Specifies the Filter Rank to use.
        /// </summary>
		public enum FilterRank : int
		{
			/// <summary>
			/// Minimum Rank Filter
			/// </summary>
			Minimum = 0,
			/// <summary>
			/// Median Rank Filter
			/// </summary>
			Median = 4,
			/// <summary>
			/// Maximum Rank Filter
			/// </summary>
			Maximum = 8
		}

        /// <summary>
        /// Specifies image alignment.
        /// </summary>
        public enum ImageAlignment : int
        {
            /// <summary>
            /// Top left alignment
            /// </summary>
            TopLeft = 0,
            /// <summary>
            /// Top right alignment
            /// </summary>
            TopRight = 1,
            /// <summary>
            /// Bottom right alignment
            /// </summary>
            BottomRight = 2,
            /// <summary>
            /// Bottom left alignment
            /// </summary>
            BottomLeft = 3,
            /// <summary>
            /// Top center alignment
            /// </summary>
            TopCenter = 4,
            /// <summary>
            /// Bottom center alignment
            /// </summary>
            BottomCenter = 5,
            /// <summary>
            /// Center alignment
            /// </summary>
            Center = 6
        }

        /// <summary>
        /// Specifies image dither mode
        /// </summary>
		public enum ImageDither : int
		{
			/// <summary>
			/// Dither from 256 color to 2 color
			/// </summary>
			TwoColor = 0,
			/// <summary>
			/// Dither from 256 color to 16 color
			/// </summary>
			SixteenColor = 1
		}

        /// <summary>
        /// Specifies image flip mode.
        /// </summary>
		public enum ImageFlip : int
		{
            /// <summary>
            /// Flip image horizontally
            /// </summary>
			Horizontal = 0, 
            /// <summary>
            /// Flip image vertically
            /// </summary>
			Vertical = 1
		}

        /// <summary>
        /// Specifies image file formats
        /// </summary>
		public enum ImageFormats : int
		{
			/// <summary>
			/// Microsoft Windows Bitmap file format
			/// </summary>
			Bmp = 0,
			/// <summary>
			/// Joint Photographic Experts Group file format
			/// </summary>
			Jpeg = 1,
			/// <summary>
			/// Portable Network Graphics file format
			/// </summary>
			Png = 2,
		}

        /// <summary>
        /// The bit-wise replacement scheme to apply when performing a bit-blit overlay.
        /// </summary>
        public enum RasterOp : int
        {
            /// <summary>
            /// These are the standard GDI ternary raster operation codes, passed unchanged to the
            /// overlay calls.
            /// </summary>
            SRCCOPY = 0xCC0020,
            SRCPAINT = 0xEE0086,
            SRCAND = 0x8800C6,
            SRCINVERT = 0x660046,
            SRCERASE = 0x440328,
            NOTSRCCOPY = 0x330008,
            NOTSRCERASE = 0x1100A6,
            MERGECOPY = 0xC000CA,
            MERGEPAINT = 0xBB0226,
            PATCOPY = 0xF00021,
            PATPAINT = 0xFB0A09,
            PATINVERT = 0x5A0049,
            DSTINVERT = 0x550009,
            BLACKNESS = 0x000042,
            WHITENESS = 0xFF0062
        }

        #endregion

        #region "Structures"

        /// <summary>
        /// Imager properties passed to the extended camera initialization.
        /// </summary>
        public struct ImagerProperties
        {
            /// <summary>
            /// This is marshalled by reference to imgInitCameraEx as nine consecutive 32-bit
            /// fields, 36 bytes in declaration order. Adding, removing or reordering fields changes
            /// the layout the native side receives.
            /// </summary>
            private uint Size;
            private uint EngineID;
            private uint ImagerRows;
            private uint ImagerCols;
            private uint BitsPerPixel;
            private uint Rotation;
            private uint AimerXoffset;
            private uint AimerYoffset;
            private uint YDepth;
        }

        #endregion

        #region "Local Variables"

        private uint mFlags;
		/// <summary>
		/// Each input option is a separate bit, so options combine with OR. For example, 0x100 |
		/// 0x400 gives 0x500 for 640x480 with native resolution.
		/// </summary>
		private const uint mIn_640x480 = 0x00000100;
		private const uint mIn_752x480 = 0x00000200;
		private const uint mIn_NativeResolution = 0x00000400;
		private const uint mIn_Default = 0x00000000;
		private const uint mIn_ClearReadOnly = 0x00000001;
		private const uint mIn_SetReadOnly = 0x00000002;
		private const uint mIn_Overwrite = 0x00000004;
		private const uint mIn_OpenAlways = 0x00000008;
		private const uint mOut_ReadOnly = 0x00001000;

        private string mConfigFilePath =  "/Honeywell/ImagingProfiles.exm";
        private string mProfile = "Normal";
		private const int MAX_PATH = 260;
		private const int MAX_PROFILES = 100;
        private IntPtr hDIB = IntPtr.Zero;

		private Image oEventArgsPreviewImage;
		private Image oEventArgsFullImage;

		private bool mIsCapturing = false;
		private bool mEnable752x480 = false;
		private bool mEnableNativeResolution = false;

        #endregion

        /// <summary>
        /// Image Assembly
        /// </summary>
        public ImageAssembly()
        {
            // Any failure to create the buffer or initialize the imager is traced and rethrown, so
            // construction fails.
            try
            {
                // Only initialize Imager if running on device.
                if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // EnableNativeResolution is still false during construction, so this buffer is
                    // always created at 640x480 with a bit depth of 8. The 0xFF background equals
                    // what SysColorToDolphin returns for white. Off Windows CE, hDIB stays
                    // IntPtr.Zero and the imager is not initialized.
                    hDIB = lanletixCreateHDIBExt(CaptureImageFullSize.Width, CaptureImageFullSize.Height, 0xFF, 8);
                    InitializeImager();
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

        /// <summary>
        /// Connect image capture device.
        /// </summary>
        public void Connect()
        {
            try
            {
                // Disconnect runs first so Connect also works on an imager that is already
                // connected. It stops a running stream and uninitializes before initializing
                // again.
                this.Disconnect();
                InitializeImager();

                // Disconnect leaves mIsCapturing set, so a running stream is started again.
                if (Capturing)
                {
                    ImageAssembly.LastImageResult(lanletixStartCapture());
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

        /// <summary>
        /// Disconnects image capture device.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if(this.Capturing)
                {
                    // The native stop is called directly rather than through the Capturing setter,
                    // so mIsCapturing keeps its value. Connect, Profile and the resolution setters
                    // rely on this to restart a running capture after re-initializing.
                    ImageAssembly.LastImageResult(lanletixStopCapture());
                }

                ImageAssembly.LastImageResult(lanletixUninitCamera());
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose 
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true);
                // This is reached only when Dispose(true) completes. If that throws, the finalizer
                // still runs later.
                GC.SuppressFinalize(this);
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

        /// <summary>
        /// Dispose by destructor
        /// </summary>
        ~ImageAssembly()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose resource.
        /// </summary>
        /// <param name="Disposing"></param>
        protected virtual void Dispose(bool Disposing)
        {
            try
            {
                // The imager and the event images are released only through Dispose(). The
                // native image buffer is released on both paths.
                if(Disposing)
                {
                    this.Disconnect();

                    if(oEventArgsFullImage != null)
                    {
                        oEventArgsFullImage.Dispose();
                    }
                    if(oEventArgsPreviewImage != null)
                    {
                        oEventArgsPreviewImage.Dispose();
                    }
                }

                lanletixUnloadHDIB(hDIB);
                hDIB = IntPtr.Zero;
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

        #endregion
        #region "Events"

        #region "ImageEventArgs class"

		/// <summary>
		/// Each instance describes one of three outcomes:
		/// </summary>
		public class ImageEventArgs : System.EventArgs
		{
            private readonly Image m_Image;
            private readonly int m_Height;
            private readonly int m_Width;
			private readonly Exception m_Exception;
			private readonly ImageException m_ImageException;
			private readonly ResultCodes m_ResultCode;
			
            /// <summary>
            /// Height comes before width here, the reverse of Size, and every call site passes
            /// Height and then Width.
            /// </summary>
            internal ImageEventArgs(Image img, int height, int width, ImageException ie, Exception ex, ResultCodes rc)
			{
				this.m_Exception = ex;
				this.m_ImageException = ie;
				this.m_ResultCode = rc;
                this.m_Image = img;
                this.m_Height = height;
                this.m_Width = width;
			}

            /// <summary>
            /// Returned if any standard system exception is returned from image rendering.
            /// </summary>
			public Exception Exception
			{
				get { return m_Exception; }
			}

            /// <summary>
            /// Returned if any imaging exceptions are returned from image rendering.
            /// </summary>
            public ImageException ImageException
			{
				get { return m_ImageException; }
			}

            /// <summary>
            /// Contains the ResultCode for the image process completed.
            /// </summary>
			public ResultCodes ResultCode
			{
				get { return m_ResultCode; }
			}

            /// <summary>
            /// Contains the Image from the image process completed.
            /// </summary>
            public Image Image
            {
                get { return m_Image; }
            }

            /// <summary>
            /// Contains the image height from the image process completed.
            /// </summary>
            public int Height
            {
                get { return m_Height; }
            }

            /// <summary>
            /// Contains the image width from the image process completed.
            /// </summary>
            public int Width
            {
                get { return m_Width; }
            }
		}

        #endregion

		/// <summary>
        /// Fires when ever Imager Assembly has finished its task.
        /// </summary>
		public event ImageEventHandler ImageEvent;

		/// <summary>
        /// Delegate that will fires when ever Imager Assembly has finished its task.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		public delegate void ImageEventHandler(object sender, ImageEventArgs e);

		/// <summary>
		/// Raises the ImageEvent event
		/// </summary>
		protected virtual void OnImageEvent(ImageEventArgs e)
		{
			if(ImageEvent != null)
			{
				ImageEvent(this, e);
			}
		}

        /// <summary>
        /// Fires when preview render has completed on the device.
        /// </summary>
		public event PreviewEventHandler PreviewEvent;

        /// <summary>
        /// Preview Event Delegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		public delegate void PreviewEventHandler(object sender, ImageEventArgs e);

        /// <summary>
        /// Triggered when preview rendering has completed.
        /// </summary>
        protected virtual void OnPreviewEvent(ImageEventArgs e)
        {
            if (PreviewEvent != null)
            {
                PreviewEvent(this, e);
            }
        }

        #endregion

        #region "Error Handling"

        internal static void LastImageResult(ResultCodes RC)
        {
            try
            {
                // Any code other than Success throws, including Initialize. The message is traced
                // here and again by every catch block the exception passes through on its way out.
                if (RC != ResultCodes.Success)
                {
                    throw new ImageException(RC);
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

        #endregion

        #region "Methods Calling Dll Prototypes"

        private void InitializeImager()
		{
            try
            {
                // mFlags is rebuilt from scratch on every initialization because the native call
                // takes it by reference and may write into it. The 640x480 bit is always present,
                // and the native-resolution and 752x480 bits are added on top of it.
                mFlags = mIn_640x480;

                if (this.EnableNativeResolution)
                {
                    mFlags |= mIn_NativeResolution;
                }

                if(this.Enable752x480)
                {
                    mFlags |= mIn_752x480;
                }

				// Only an empty profile name sets mIn_OpenAlways. String.Compare orders null
				// before String.Empty, so a null profile does not set the flag.
				if(String.Compare(mProfile, String.Empty) == 0)
				{
					mFlags |= mIn_OpenAlways;
				}
				
				ImageAssembly.LastImageResult(lanletixInitCamera(mConfigFilePath, mProfile, ref mFlags));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

		private Size CaptureImageFullSize
		{
			get
			{
				if(!EnableNativeResolution)
				{
					return new Size(640, 480);
				}
				else
				{
					// The native size is queried from the imager on each read. This property is
					// read only during construction, when it returns 640x480.
					return new Size((int)lanletixGetImagerFullWidth(), (int)lanletixGetImagerFullHeight());
				}
			}
		}

		private Size CaptureImagePreviewSize
		{
			get 
			{
				if(!EnableNativeResolution)
				{
					return new Size(212, 160);
				}
				else
				{
					return new Size(276, 160);
				}
			}
		}
			
		private int SysColorToDolphin(Color objColor)
		{
			// Only the 24 RGB bits are kept, and alpha is dropped. That value is scaled linearly
			// from 0..16777215 onto 0..255 and rounded. White (16777215) gives 255 and black gives
			// 0. Pure red (16711680) gives 254.004, which rounds to 254, while pure blue (255)
			// gives 0.0039, which rounds to 0. The red byte therefore dominates the result.
			double color = objColor.ToArgb() & 0x00FFFFFF;
			color = color * (255.0/16777215);
			return (int)System.Math.Round(color, 0);
		}

        /// <summary>
        /// Adjust Brightness
        /// </summary>
        /// <param name="brightness"></param>
		public void AdjustBrightness(int brightness)
		{
            try
            {
                int calc = 0;
                // This maps a 0..100 percentage onto -255..255, so 0 gives -255, 50 gives 0 and
                // 100 gives 255. Math.Round rounds halves to the even neighbour: 75 gives 127.5
                // and becomes 128, and 25 gives -127.5 and becomes -128. Values outside 0..100 are
                // not clamped and produce results beyond ±255.
                float flo = (Convert.ToSingle(brightness) * 510 / 100) - 255;
                calc = (int)Math.Round(flo, 0);
                ImageAssembly.LastImageResult(lanletixBrightness(hDIB, calc));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Adjust Contrast
        /// </summary>
        /// <param name="contrast"></param>
		public void AdjustContrast(int contrast)
		{
            try
            {
                int calc = 0;
                // This uses the same mapping as AdjustBrightness. For example, 0 gives -255, 50
                // gives 0, 100 gives 255, and 75 rounds from 127.5 to 128. Inputs outside 0..100
                // are passed on unclamped.
                float flo = (Convert.ToSingle(contrast) * 510 / 100) - 255;
                calc = (int)Math.Round(flo, 0);
                ImageAssembly.LastImageResult(lanletixContrast(hDIB, calc));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Adjust Threshold
        /// </summary>
        /// <param name="threshold"></param>
		public void AdjustThreshold(int threshold)
		{
            try
            {
                // The threshold goes to the native call unscaled, unlike brightness and contrast.
                ImageAssembly.LastImageResult(lanletixThreshold(hDIB, threshold));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Average Algorithm
        /// </summary>
		public void AverageAlgorithm()
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixAverage(hDIB));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Capture image
        /// </summary>
		public void CaptureFullImage()
		{
            try
            {
                // On Windows CE, setting Capturing to true starts the native stream before the
                // frame is grabbed. If that start fails, the flag stays false, the catch below
                // reports the exception through the event, and the finally block skips the stop.
                if (!this.Capturing)
                {
                    this.Capturing = true;
                }

                ResultCodes RC = ResultCodes.ErrorUnknown;

                RC = lanletixCaptureImage(hDIB, (int)ImageCaptureType.Full);

                if (RC == ResultCodes.Success)
                {
                    // The previous full image is disposed before it is replaced. An Image received
                    // from an earlier ImageEvent becomes unusable after the next successful full
                    // capture, so handlers that keep it must copy it.
                    if (oEventArgsFullImage != null)
                    {
                        oEventArgsFullImage.Dispose();
                    }
                    oEventArgsFullImage = Image.FromHbitmap(lanletixBitmapHandle(hDIB));
                    ImageData = new ImageEventArgs(oEventArgsFullImage, oEventArgsFullImage.Height, oEventArgsFullImage.Width, null, null, RC);
                }
                else
                {
                    // A non-success code is reported through ImageException, with no image and
                    // zero size. Nothing is thrown to the caller.
                    ImageData = new ImageEventArgs(null, 0, 0, new ImageException(RC), null, RC);
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);

				// ResultCodes.Initialize (-1) marks an exception that did not come from an imager
				// result code. In that case Exception is set and ImageException is null.
				ImageData = new ImageEventArgs(null, 0, 0, null, exL, ResultCodes.Initialize);
            }
            finally
            {
                // The event is raised in finally, so ImageEvent fires once per call whether the
                // capture succeeded, returned an error code or threw. The handler runs while the
                // stream is still started, and the stream is stopped only after the handler
                // returns.
                this.OnImageEvent(ImageData);
                if (this.Capturing)
                {
                    this.Capturing = false;
                }
            }
		}

        /// <summary>
        /// Capture Preview Image
        /// </summary>
		public void CapturePreviewImage()
		{
            try
            {
                if (!this.Capturing)
                {
                    this.Capturing = true;
                }

                ResultCodes RC = ResultCodes.ErrorUnknown;

                RC = lanletixCaptureImage(hDIB, (int)ImageCaptureType.Preview);

                if (RC == ResultCodes.Success)
                {
                    // The previous preview image is disposed before it is replaced. An Image from
                    // an earlier PreviewEvent becomes unusable after the next successful preview,
                    // so handlers that keep it must copy it.
                    if (oEventArgsPreviewImage != null)
                    {
                        oEventArgsPreviewImage.Dispose();
                    }
                    oEventArgsPreviewImage = Image.FromHbitmap(lanletixBitmapHandle(hDIB));

					PreviewData = new ImageEventArgs(oEventArgsPreviewImage, oEventArgsPreviewImage.Height, oEventArgsPreviewImage.Width, null, null, RC);
                }
                else
                {
                    // A failed preview is reported the same way as a failed full capture: no
                    // image, zero size, and the code in ImageException.
                    PreviewData = new ImageEventArgs(null, 0, 0,  new ImageException(RC), null, RC);
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);

                PreviewData = new ImageEventArgs(null, 0, 0, null, exL, ResultCodes.Initialize);
            }
            finally
            {
                // Unlike CaptureFullImage, this leaves the stream running after the event. Later
                // preview calls find Capturing already true and do not start it again.
                // StopPreviewCapture, or a full capture, ends it.
                this.OnPreviewEvent(PreviewData);
            }
		}

        /// <summary>
        /// Clear Image
        /// </summary>
        /// <param name="bkgColor"></param>
		public void ClearImage(Color bkgColor)
		{
            try
            {
                int Dolphin_Color = SysColorToDolphin(bkgColor);
                ImageAssembly.LastImageResult(lanletixClear(hDIB, Dolphin_Color));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Crop Image
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
		public void CropImage(int x, int y, int width, int height)
		{
            try
            {
                // Negative arguments are not rejected. The unchecked cast turns -1 into 4294967295
                // before it reaches the native call.
                ImageAssembly.LastImageResult(lanletixCrop(hDIB, (uint)x, (uint)y, (uint)width, (uint)height));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Despeckle Image
        /// </summary>
        /// <param name="threshold"></param>
        /// <param name="bkgColor"></param>
        public void DespeckleImage(int threshold, Color bkgColor)
		{
            try
            {
                // The threshold goes through the same unchecked cast, so -1 arrives as 4294967295.
                // The background color is reduced to 0..255 by SysColorToDolphin.
                ImageAssembly.LastImageResult(lanletixDespeckle(hDIB, (uint)threshold, SysColorToDolphin(bkgColor)));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Dithering Algorithm
        /// </summary>
        /// <param name="ditherMode"></param>
		public void DitherAlgorithm(ImageDither ditherMode)
		{
            try
            {
                switch(ditherMode)
                {
                    case ImageDither.TwoColor:
                        ImageAssembly.LastImageResult(lanletixDither2Color(hDIB));
                        break;
                    case ImageDither.SixteenColor:
                        ImageAssembly.LastImageResult(lanletixDither16Color(hDIB));
                        break;
                    default:
                        // C# enums accept any integer, so any value other than the two members
                        // ends up here as ErrorInvalidParm.
                        throw new ImageException(ResultCodes.ErrorInvalidParm);
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Flip Image
        /// </summary>
        /// <param name="flipMode"></param>
		public void FlipImage(ImageFlip flipMode)
		{
            try
            {
                switch(flipMode)
                {
                    case ImageFlip.Horizontal:
                        ImageAssembly.LastImageResult(lanletixFlipHorizontal(hDIB));
                        break;
                    case ImageFlip.Vertical:
                        ImageAssembly.LastImageResult(lanletixFlipVertical(hDIB));
                        break;
                    default:
                        // Any integer cast to ImageFlip other than the two members is rejected
                        // here as ErrorInvalidParm.
                        throw new ImageException(ResultCodes.ErrorInvalidParm);
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Get Image Bit Count
        /// </summary>
        /// <returns> Image Bit Count</returns>
        public int GetImageBitCount()
        {
            try
            {
                // The raw native value is returned, and no result code is checked here.
                return lanletixBitCount(hDIB);
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
        }

		/// <summary>
		/// Retrieves the number of colors in the current image
		/// </summary>
		/// <returns>Returns enum value of ColorDepth</returns>
		public ColorDepth GetImageColorDepth()
		{
            try
            {
                // The native result is a number of colours (2, 16, 256); ColorDepth counts bits
                // per pixel (1, 4, 8), so the count is turned into its power of two.
                int colors = lanletixNumColors(hDIB);
                int bits = 0;
                while ((1L << bits) < colors)
                    bits++;
                return (ColorDepth)bits;
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Get Image
        /// </summary>
		public Image GetImage()
		{
            try
            {
                // Each call wraps the current bitmap handle in a new Image that this class does
                // not keep, so the caller is responsible for disposing it.
                return Image.FromHbitmap(lanletixBitmapHandle(hDIB));
            
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Infinity Algorithm
        /// </summary>
		public void InfinityFilter()
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixInfinityFilter(hDIB));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Invert Image
        /// </summary>
		public void InvertImage()
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixInvert(hDIB));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Load Image File
        /// </summary>
        /// <param name="sFilename"></param>
        /// <param name="fileFormat"></param>
		public void LoadFile(string sFilename, ImageFormats fileFormat)
		{
            try
            {
                IntPtr hDIBTemp = IntPtr.Zero;
                switch(fileFormat)
                {
                    case ImageFormats.Bmp:
                        hDIBTemp = lanletixLoadBMP(sFilename);
                        break;
                    case ImageFormats.Jpeg:
                        hDIBTemp = lanletixLoadJPG(sFilename);
                        break;
                    case ImageFormats.Png:
                        hDIBTemp = lanletixLoadPNG(sFilename);
                        break;
                }

                // The new handle is checked before the current one is freed, so a file that fails
                // to load leaves the current image in place. A format outside the three members
                // leaves hDIBTemp at IntPtr.Zero, and that value goes to the same check.
                ImageAssembly.LastImageResult(lanletixHDIBIsValid(hDIBTemp));

                // If it is valid, free these resources since it is
                //   being copied into memory
                ImageAssembly.LastImageResult(lanletixUnloadHDIB(hDIB));

                // Copy handle
                hDIB = hDIBTemp;
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Overlays buffer 
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="alignment"></param>
        /// <param name="fontHeight"></param>
        /// <param name="rasterOp"></param>
        /// <example> This example overlays the string "Hello World!" onto an image, with the default alignment 
        /// being the upper left hand corner, a font height of 10, and with each pixel being ANDed with the background.
        /// <code>
        /// imagAssembly.OverlayWithBuffer("Hello World!", ImageAssembly.ImageAlignment.TopLeft, 10, ImageAssembly.RasterOp.SRCAND);
        /// </code>
        /// </example>
		public void OverlayWithBuffer(string buffer, ImageAlignment alignment, int fontHeight, RasterOp rasterOp)
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixOverlayBuffer(hDIB, buffer, alignment, fontHeight, rasterOp));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

		/// <summary>
        /// Overlays date and time formatted to device settings onto image.
        /// </summary>
        /// <param name="alignment"></param>
        /// <param name="fontHeight"></param>
        /// <param name="rasterOp"></param>
        /// <example> This example overlays the current date and time onto an image, with the default alignment 
        /// being the upper left hand corner, a font height of 10, and with each pixel being ANDed with the background.
        /// <code>
        /// imagAssembly.OverlayWithTimeDate(ImageAssembly.ImageAlignment.TopLeft, 10, ImageAssembly.RasterOp.SRCAND);
        /// </code>
        /// </example>
		public void OverlayWithTimeDate(ImageAlignment alignment, int fontHeight, RasterOp rasterOp)
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixOverlayTimeDate(hDIB, alignment, fontHeight, rasterOp));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Rank filter algorithm
        /// </summary>
        /// <param name="rank"></param>
		public void RankFilter(FilterRank rank)
		{
            try
            {
                // The FilterRank member is passed as its integer value: 0, 4 or 8.
                ImageAssembly.LastImageResult(lanletixRankFilter(hDIB, (int)rank));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Save Image to Image file
        /// </summary>
        /// <param name="sFilename"></param>
        /// <param name="fileFormat"></param>
        /// <param name="qualFactor"></param>
        public void SaveFile(string sFilename, ImageFormats fileFormat, int qualFactor)
		{
            try
            {
                // qualFactor is used only for Jpeg. A format outside the three members matches no
                // case, so the method returns without saving anything or raising an error.
                switch(fileFormat)
                {
                    case ImageFormats.Bmp:
                        ImageAssembly.LastImageResult(lanletixSaveBMP(hDIB, sFilename));
                        break;
                    case ImageFormats.Jpeg:
                        ImageAssembly.LastImageResult(lanletixSaveJPG(hDIB, sFilename, qualFactor));
                        break;
                    case ImageFormats.Png:
                        ImageAssembly.LastImageResult(lanletixSavePNG(hDIB, sFilename));
                        break;
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Scales image from 10% to 200%
        /// Scale tested from 25% to 200%
        /// </summary>
        /// <param name="scale">10 to 200</param>
        /// <example> This example scales an image to 125% of its original size.
        /// <code>
        /// imagAssembly.Scale(125);
        /// </code>
        /// </example>
        public void Scale(int scale)
		{
            try
            {
                // The percentage is passed unchanged, so 125 asks for 125% of the current size.
                ImageAssembly.LastImageResult(lanletixScale(hDIB, scale));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Sharpen Image
        /// </summary>
        /// <param name="sharpen"></param>
		public void SharpenImage(int sharpen)
		{
            try
            {
                int calc = 0;
                // Convert a number between 0 to 100 to a number between 32 to 9
                float flo = Convert.ToSingle(sharpen) * -23 / 100 + 32;
                // Worked values: 0 gives 32, 100 gives 9, and 50 gives 20.5, which rounds to the
                // even neighbour 20. A larger sharpen argument therefore sends a smaller number to
                // the native call. Inputs outside 0..100 are not clamped.
                calc = (int)Math.Round(flo);
                ImageAssembly.LastImageResult(lanletixSharpen(hDIB, calc));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Sets image color depth up to 2 color, 16 color, or 256 color
        /// </summary>
        /// <param name="color"></param>
		public void SetImageColorDepth(ColorDepth color)
		{
            try
            {
                // This conversion is only valid for CE.NET
                if(System.Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // The ColorDepth value is passed as the bit depth: 1, 4 and 8 bits give 2, 16
                    // and 256 colors. Off Windows CE, the call is skipped and nothing is reported.
                    ImageAssembly.LastImageResult(lanletixConvert(hDIB, (int)color));
                }
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        /// <summary>
        /// Sets image gamma correction.
        /// </summary>
        /// <param name="gamma"></param>
        /// <example> This example sets an image to gamma correction to 30.
        /// <code>
        /// imagAssembly.SetImageGammaCorrection(30);
        /// </code>
        /// </example>
		public void SetImageGammaCorrection(double gamma)
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixGammaCorrection(hDIB, gamma));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

		/// <summary>
		/// Apart from CaptureFullImage, this is how the stream left running by CapturePreviewImage
		/// is ended. It has no effect when nothing is capturing.
		/// </summary>
		internal void StopPreviewCapture()
		{
			if(Capturing)
			{
				Capturing = false;
			}
		}

        /// <summary>
        /// Stretch Histogram
        /// </summary>
		public void StretchHistogram()
		{
            try
            {
                ImageAssembly.LastImageResult(lanletixHistogramStretch(hDIB));
            }
            catch(Exception exL)
            {
                Trace.WriteLine(exL.Message);
                throw;
            }
		}

        #endregion

		#region "Properties"

        private ImageEventArgs ImageData;
        private ImageEventArgs PreviewData;

        #region "Capture Properties"

        /// <summary>
        /// mIsCapturing changes only after the native start or stop succeeds, so a failed call
        /// leaves the flag at its old value. Off Windows CE, only the flag changes.
        /// </summary>
        private bool Capturing
		{
			get
            {
                return mIsCapturing;
            }
			set
            {
                try
                {
                    // This function only applies to CE 5 or higher
                    if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        if (value)
                        {
                            ImageAssembly.LastImageResult(lanletixStartCapture());
                        }
                        else
                        {
                            ImageAssembly.LastImageResult(lanletixStopCapture());
                        }
                    }
                    mIsCapturing = value;
                }
                catch(Exception exL)
                {
                    Trace.WriteLine(exL.Message);
                    throw;
                }
            }
		}

		/// <summary>
		/// Gets or sets additional imaging resolution.
		/// </summary>
		/// <remarks>
		/// Enables additional imaging resolution of 752x480.  This resolution provides a 16:9
		/// image resolution option.  This is useful when rendering any images having a widescreen format.
		/// </remarks>
        /// <example> This example enables the 752x480 imaging resolution.
        /// <code>
        /// imagingAssembly.Enable752x480 = true;
        /// </code>
        /// </example>
		public bool Enable752x480
		{
            get
            {
                return mEnable752x480;
            }
            set
            {
                // This holds the previous value so it can be put back if disconnecting or
                // re-initializing throws. Only the field is restored before the exception is
                // rethrown.
                bool previousValue = mEnable752x480;

                try
                {
                    mEnable752x480 = value;

                    Disconnect();

                    InitializeImager();

                    // Disconnect stops the stream by calling the native function directly, so
                    // mIsCapturing still reads true at this point. The stream is restarted the
                    // same way so the device matches that flag after re-initialization.
                    if (Capturing)
                    {
                        ImageAssembly.LastImageResult(lanletixStartCapture());
                    }
                }
                catch(Exception)
                {
                    mEnable752x480 = previousValue;
                    throw;
                }
            }
		}

		/// <summary>
		/// Gets or sets native imaging resolution.
		/// </summary>
		/// <remarks>
		/// Enables native imaging resolution. The native resolution differs between 
		/// due to the imaging device being used. Native resolutions as follows.
		/// - Gemini: 640x480 throws the property back to false.
		/// - Kodiak: 672x480 translates to provide a 16:9 image.
		/// - Sirius: 960x720 translates to provide a 16:9 image.
		/// - Kodiak unit using new imager upgrade: 800x600 translates to provide a 4:3 image.
		/// </remarks>
        /// <example> This example enables the native imaging resolution.
        /// <code>
        /// imagingAssembly.EnableNativeResolution = true;
        /// </code>
        /// </example>
		public bool EnableNativeResolution
		{
            get
            {
                return mEnableNativeResolution;
            }
            set
            {
                // The previous value is kept and written back to the field if disconnecting or
                // re-initializing throws, as in Enable752x480.
                bool previousValue = mEnableNativeResolution;
                try
                {
                    mEnableNativeResolution = value;

                    Disconnect();

                    InitializeImager();

                    if (Capturing)
                    {
                        ImageAssembly.LastImageResult(lanletixStartCapture());
                    }
                }
                catch(Exception)
                {
                    mEnableNativeResolution = previousValue;
                    throw;
                }
            }
		}

		/// <summary>
        /// Gets or sets the aimer state.
        /// </summary>
        /// <remarks>
        /// This property enables/disables the aimer on handheld imagers.
        /// </remarks>
        /// <example> This example turns on the aimer.
        /// <code>
        /// imagingAssembly.Aimer = true;
        /// </code>
        /// </example>
		public bool Aimer
		{
            get
            {
                try
                {
                    bool pAiming = false;
                    // The aimer state is read from the device on every get, and no value is cached
                    // here.
                    ImageAssembly.LastImageResult(lanletixGetAimer(ref pAiming));
                    return pAiming;
                }
                catch (Exception exL)
                {
                    Trace.WriteLine(exL.Message);
                    throw;
                }
            }
            set
            {
                try
                {
                    ImageAssembly.LastImageResult(lanletixSetAimer(value));
                }
                catch(Exception exL)
                {
                    Trace.WriteLine(exL.Message);
                    throw;
                }
            }
		}

        /// <summary>
        /// Get/Set the config file path
        /// </summary>
        public string ConfigFilePath
        {
            get { return mConfigFilePath; }
            // The path is read only when the imager is initialized and when ProfileList is read. A
            // new value reaches the camera at the next Connect, resolution change or Profile
            // change.
            set { mConfigFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the illumination state.
        /// </summary>
        /// <remarks>
        /// This property enables/disables the illumination on handheld imagers.
        /// </remarks>
        /// <example> This example turns on the illumination.
        /// <code>
        /// imagingAssembly.Illumination = true;
        /// </code>
        /// </example>
        public bool Illumination
		{
            get
            {
                try
                {
                    bool pIllumination = false;
                    // The illumination state is read from the device on every get, and no value is
                    // cached here.
                    ImageAssembly.LastImageResult(lanletixGetIllumination(ref pIllumination));
                    return pIllumination;
                }
                catch (Exception exL)
                {
                    Trace.WriteLine(exL.Message);
                    throw;
                }
            }
            set
            {
                try
                {
                    ImageAssembly.LastImageResult(lanletixSetIllumination(value));
                }
                catch(Exception exL)
                {
                    Trace.WriteLine(exL.Message);
                    throw;
                }
            }
		}

		/// <summary>
        /// Gets or sets the imager profile.
        /// </summary>
        /// <example> This example sets the imager profile equal to "HighSpeed".
        /// <code>
        /// imagingAssembly.Profile = "HighSpeed";
        /// </code>
        /// </example>
		public string Profile
		{
            get
            {
                return mProfile;
            }
            set
            {
                // The previous profile name is kept and written back to the field if
                // uninitializing or re-initializing throws.
                string previousProfile = mProfile;
                try
                {
                    mProfile = value;

                    // As in the resolution setters, a running capture is stopped before the
                    // imager is uninitialized and started again afterwards.
                    Disconnect();

                    InitializeImager();

                    if (Capturing)
                    {
                        ImageAssembly.LastImageResult(lanletixStartCapture());
                    }
                }
                catch(Exception)
                {
                    mProfile = previousProfile;
                    throw;
                }
            }
		}
		
        /// <summary>
        /// Gets list of profiles (for use with Profile Property).
        /// </summary>
		public string[] ProfileList
		{
            get
            {
                // The buffer holds MAX_PROFILES slots of MAX_PATH UTF-16 characters each, so it is
                // 100 × 260 × 2 = 52000 bytes. The native call returns the number of slots it
                // filled, and that count sizes the result array. A count of zero yields an empty
                // array.
                byte[] pProfileList = new byte[MAX_PROFILES * MAX_PATH * 2];
                int profileCount = lanletixGetProfileList(mConfigFilePath, pProfileList, pProfileList.Length);
                string[] profiles = new string[profileCount];
                for (int i = 0; i <= profiles.GetUpperBound(0); i++)
                {
                    StringBuilder builder = new StringBuilder();
                    for (int j = 0; j < (MAX_PATH * 2); j += 2)
                    {
                        // Slot i starts at byte i × 520, because 520 = MAX_PATH × 2. For example,
                        // slot 2 starts at byte 1040. BitConverter.ToChar joins two bytes, in the
                        // machine's byte order, into one UTF-16 code unit. All 260 characters of a
                        // slot are appended, so each returned string is MAX_PATH characters long,
                        // including whatever follows the name in its slot.
                        char ch = BitConverter.ToChar(pProfileList, (i * 520) + j);
                        builder.Append(ch);
                    }
                    profiles[i] = builder.ToString();
                }
                return profiles;
            }
		}
        #endregion
		#endregion

	}
}
