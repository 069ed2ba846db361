using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using MiveRix.Embedded.Hardware;
using MiveRix.Embedded.Utility;

namespace MiveRix.Embedded.Decoding
{
    /// <summary>
    /// Provides simple interface to the Decode Assembly. 
    /// </summary>
    /// <example><code>
    /// /// //Scan single IqImage using <see cref="IqImageComponent.ScanKey"/> property
    /// iqImageComponent1.ScanKey = IqImageComponent.ScanKeys.Scan; 
    /// </code></example>
    public partial class IqImageComponent : Component
    {
        #region Enumerations

        /// <summary>
        /// Scan key values provided
        /// </summary>
        public enum ScanKeys
        {
            /// <summary>
            /// The Enter soft scan key
            /// </summary>
            Enter = 13,
            /// <summary>
            /// The Scan hard scan key
            /// </summary>
            Scan = 42
        }

        #endregion

        #region PrivateMembers
        //config
        private int m_AimerDelay;
        /// <summary>
        /// Stored only; no shown code reads it.
        /// </summary>
        private bool m_ContinuousScan;
        private bool m_LEDsOnDecode = true;
        private int m_LinearRange = 3;
        private int m_PrintWeight = 4;
        private ScanKeys m_ScanKey = ScanKeys.Scan;
        private DecodeAssembly.ScanningLightsModes m_ScanningLightsMode =
           DecodeAssembly.ScanningLightsModes.AimerAndIllumination;
        /// <summary>
        /// Milliseconds. Pushed to the decoder when the value is set at run time.
        /// </summary>
        private int m_ScanTimeout = 5000;
        private bool m_SoundOnDecode = true;
        //descriptor
        private int m_AspectRatio = 1;
        /// <summary>
        /// Cropping rectangle defaults, copied into the image descriptors on each scan-key press.
        /// </summary>
        private int m_Height = 65;
        private DecodeAssembly.IqImageFormats m_IqImageFormat =
           DecodeAssembly.IqImageFormats.Gray;
        private int m_OffsetX = 2;
        private int m_OffsetY = 45;
        private int m_Resolution = 4;
        private int m_Width = 120;

        /// <summary>
        /// Created only on WinCE in the constructor. On other platforms it stays null, so run-time
        /// setters that use it would throw.
        /// </summary>
        private DecodeAssembly oDecodeAssembly;
        private object oDecodeDisplayControl;
        private Device.LedSelect m_LedGreen;
        private Device.LedSelect m_LedRed;
        private DecodeAssembly.DecodeModes m_DecodeMode;
        /// <summary>
        /// Created lazily on the first key press and then reused, with its fields refreshed on
        /// every press.
        /// </summary>
        private DecodeAssembly.IqImageDescriptors oIqImageDescriptors;
        private object oIqImageDisplayControl;
        /// <summary>
        /// Delivers scan key press and release events; the registered key follows ScanKey.
        /// </summary>
        private HotKey oHotKey;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the aimer delay.
        /// </summary>
        /// <value>The aimer delay.</value>
        /// <returns>Aimer delay in milliseconds</returns>
        public int AimerDelay
        {
            get
            {
                return m_AimerDelay;
            }
            set
            {
                // The range is only checked in the designer, where an out-of-range value shows a
                // message box and is dropped. At run time any value is stored.
                if (Site.DesignMode)
                {
                    // The upper check excludes int.MaxValue, which makes the valid range 0 to
                    // 2147483646.
                    if ((value < 0) || (value >= int.MaxValue))
                    {
                        DisplayPropertyRange("AimerDelay", "0", "2147483646");
                        return;
                    }
                }
                // Read on each key press: a value above zero turns the aimer on and blocks the key
                // handler thread for this many milliseconds before capture.
                m_AimerDelay = value;
            }
        }

        /// <summary>
        /// Continuous IqImage scanning after scan is initiated with
        /// <see cref="ScanKey"/> or 
        /// <see cref="Device.DeviceTriggers"/>IqImageBarcode
        /// </summary>
        public bool ContinuousScan
        {
            get
            {
                return m_ContinuousScan;
            }
            set
            {
                m_ContinuousScan = value;
            }
        }

        /// <summary>
        /// Control to which IqImages will be displayed
        /// </summary>
        /// <example><code>
        /// //Control PictureBox1 using <see cref="DecodeAssembly.IqImageEvent"/>
        /// <example>
        /// decodeAssembly1.DecodeMode = 
        ///   DecodeAssembly<see cref="DecodeAssembly.DecodeModes">.DecodeModes</see>.IqImage;
        /// iqImageComponent1.DecodeDisplayControl = pictureBox1;
        /// <font color=green>//IqImage event handler</font>
        /// void iqImageComponent1_IqImageEvent(object sender, 
        ///   DecodeAssembly<see cref="DecodeAssembly.IqImageEventArgs">.IqImageEventArgs</see> e) {
        ///   pictureBox1.Image = e.IqImage;
        /// }
        /// </example>
        /// <seealso cref="IqImageComponent.IqImageDisplayControl"/>
        /// <seealso cref="DecodeAssembly.IqImageEvent"/>
        /// <seealso cref="DecodeAssembly.IqImageEventArgs"/>
        /// </code></example>
        public object DecodeDisplayControl
        {
            set
            {
                oDecodeDisplayControl = value;
            }
        }

        /// <summary>
        /// Sets the decode mode to be used by decoding assembly
        /// <see cref="DecodeAssembly.DecodeModes">DecodeAssembly.DecodeModes</see>
        /// </summary>
        public DecodeAssembly.DecodeModes DecodeMode
        {
            get
            {
                return m_DecodeMode;
            }
            set
            {
                m_DecodeMode = value;
                // In the designer only the field is stored. At run time the decoder is updated at
                // once.
                if (!Site.DesignMode)
                {
                    oDecodeAssembly.DecodeMode = m_DecodeMode;
                }
            }
        }

        /// <summary>
        /// Enables LEDs during certain operations
        /// </summary>
        public bool LEDsOnDecode
        {
            get
            {
                return m_LEDsOnDecode;
            }
            set
            {
                m_LEDsOnDecode = value;
            }
        }

        /// <summary>
        /// Sets Linear decode range (Narrow=1, Short=2, Medium=3, Long=4, Max=5, 
        /// PDF=6)
        /// </summary>
        public int LinearRange
        {
            get
            {
                return m_LinearRange;
            }
            set
            {
                // Checked only in the designer. At run time a value outside 1 to 6 still reaches
                // the decoder.
                if (Site.DesignMode)
                {
                    if ((value < 1) || (value > 6))
                    {
                        DisplayPropertyRange("LinearRange", "1", "6");
                        return;
                    }
                }
                m_LinearRange = value;
                if (!Site.DesignMode)
                {
                    oDecodeAssembly.LinearRange = m_LinearRange;
                }
            }
        }

        /// <summary>
        /// Sets print weight of linear barcodes around which imager attempts
        /// decode in pixels
        /// </summary>
        public int PrintWeight
        {
            get
            {
                return m_PrintWeight;
            }
            set
            {
                // Checked only in the designer. At run time a value outside 1 to 7 still reaches
                // the decoder.
                if (Site.DesignMode)
                {
                    if ((value < 1) || (value > 7))
                    {
                        DisplayPropertyRange("PrintWeight", "1", "7");
                        return;
                    }
                }
                m_PrintWeight = value;
                if (!Site.DesignMode)
                {
                    oDecodeAssembly.PrintWeight = m_PrintWeight;
                }
            }
        }

        /// <summary>
        /// Sets key used to initiate scans (ScanKeys.Scan={42}=Hard Scan Key) 
        /// (ScanKeys.Enter={13}=Soft Scan Key)
        /// </summary>
        /// <example>Scan single IqImage using <see cref="ScanKey"/> property
        /// <code>
        /// iqImageComponent1.ScanKey = IqImageComponent.<see cref="ScanKeys">ScanKeys</see>.Scan; 
        /// </code></example>
        public ScanKeys ScanKey
        {
            get
            {
                return m_ScanKey;
            }
            set
            {
                // The old key is unregistered before the new one is registered.
                if (!Site.DesignMode)
                    oHotKey.RegisterHotKey((int)m_ScanKey, false);
                m_ScanKey = value;
                if (!Site.DesignMode)
                {
                    // The second argument registers the key; Dispose passes false to remove it.
                    oHotKey.RegisterHotKey((int)m_ScanKey, true);
                }
            }
        }

        /// <summary>
        /// Sets scanning lights modes (Off, Aimer, Illumination,
        /// AimerAndIllumination)
        /// </summary>
        public DecodeAssembly.ScanningLightsModes ScanningLightsMode
        {
            get
            {
                return m_ScanningLightsMode;
            }
            set
            {
                m_ScanningLightsMode = value;
                if (!Site.DesignMode)
                {
                    oDecodeAssembly.ScanningLightsMode = m_ScanningLightsMode;
                }
            }
        }

        /// <summary>
        /// Sets scan timeout in milliseconds
        /// </summary>
        /// <returns>1-2147483646 milliseconds 0=indefinite</returns>
        public int ScanTimeout
        {
            get
            {
                return m_ScanTimeout;
            }
            set
            {
                if (Site.DesignMode)
                {
                    // In the designer the minimum is 1, but at run time 0 is also passed through,
                    // and the docs above call it indefinite.
                    if ((value < 1) || (value >= int.MaxValue))
                    {
                        DisplayPropertyRange("ScanTimeout", "1", "2147483646");
                        return;
                    }
                }
                m_ScanTimeout = value;
                if (!Site.DesignMode)
                {
                    oDecodeAssembly.ScanTimeout = m_ScanTimeout;
                }
            }
        }

        /// <summary>
        /// Enables sounds during certain operations
        /// </summary>
        public bool SoundOnDecode
        {
            get
            {
                return m_SoundOnDecode;
            }
            set
            {
                m_SoundOnDecode = value;
            }
        }

        /// <summary>
        /// Selects scanner aspect ratio (1=Square, 4=Region of Interest
        /// mode(Human))
        /// </summary>
        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        /// <seealso cref="DecodeAssembly.IqImageEvent">DecodeAssembly.IqImageEvent</seealso>
        public int AspectRatio
        {
            get
            {
                return m_AspectRatio;
            }
            set
            {
                // This field and the cropping fields below are only stored; they take effect on
                // the next scan-key press.
                m_AspectRatio = value;
            }
        }

        /// <summary>
        /// Y dimension of IqImage cropping rectangle in pixels
        /// </summary>
        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        public int Height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
            }
        }

        /// <summary>
        /// Control to which IqImage will be displayed in snapshot mode
        /// </summary>
        /// <example><code>
        /// //Control PictureBox1 using <see cref="DecodeAssembly.IqImageEvent"/>
        /// <example>
        /// decodeAssembly1.DecodeMode = 
        ///   DecodeAssembly<see cref="DecodeAssembly.DecodeModes">.DecodeModes</see>.IqImage;
        /// iqImageComponent1.IqImageDisplayControl = pictureBox1;
        /// <font color=green>//IqImage event handler</font>
        /// void iqImageComponent1_IqImageEvent(object sender, 
        ///   DecodeAssembly<see cref="DecodeAssembly.IqImageEventArgs">.IqImageEventArgs</see> e) {
        ///   pictureBox1.Image = e.IqImage;
        /// }
        /// </example>
        /// <seealso cref="IqImageComponent.DecodeDisplayControl"/>
        /// <seealso cref="DecodeAssembly.IqImageEvent"/>
        /// <seealso cref="DecodeAssembly.IqImageEventArgs"/>
        /// </code></example>
        public object IqImageDisplayControl
        {
            set
            {
                oIqImageDisplayControl = value;
            }
        }

        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        /// <seealso cref="DecodeAssembly.IqImageEvent"/>
        public DecodeAssembly.IqImageFormats IqImageFormat
        {
            get
            {
                return m_IqImageFormat;
            }
            set
            {
                m_IqImageFormat = value;
            }
        }

        /// <summary>
        /// X offset of IqImage cropping rectangle in pixels from horizontal 
        /// center
        /// </summary>
        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        public int OffsetX
        {
            get
            {
                return m_OffsetX;
            }
            set
            {
                m_OffsetX = value;
            }
        }

        /// <summary>
        /// Y offset of IqImage cropping rectangle in pixels from vertical 
        /// center
        /// </summary>
        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        public int OffsetY
        {
            get
            {
                return m_OffsetY;
            }
            set
            {
                m_OffsetY = value;
            }
        }

        /// <summary>
        /// Resolution of cropped IqImage
        /// </summary>
        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        public int Resolution
        {
            get
            {
                return m_Resolution;
            }
            set
            {
                m_Resolution = value;
            }
        }

        /// <summary>
        /// X dimension of IqImage cropping rectangle in pixels
        /// </summary>
        /// <seealso cref="DecodeAssembly.IqImageDescriptors">DecodeAssembly.IqImageDescriptors</seealso>
        public int Width
        {
            get
            {
                return m_Width;
            }
            set
            {
                m_Width = value;
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate declaration asynchronous Decode complete notification
        /// </summary>
        public delegate void IqImageEventHandler(object sender,
           DecodeAssembly.IqImageEventArgs e);

        /// <summary>
        /// Async complete event object declaration
        /// </summary>
        public event IqImageEventHandler IqImageEvent;

        #endregion

        #region MemberFunctions

        /// <summary>
        /// Constructor for the IqImageComponent.
        /// </summary>
        /// <param name="Container">The container holding the component</param>
        /// <example><code>
        /// <see cref="IqImageComponent.IqImageComponent"/>(<see cref="IContainer">IContainer</see> Container);
        /// </code></example>
        public IqImageComponent(IContainer Container)
        {
            // On platforms other than WinCE nothing is created and the component is not added to
            // the container.
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // Adding to the container lets the container dispose this component along with
                    // the form.
                    Container.Add(this);
                    oDecodeAssembly = new DecodeAssembly();
                    oDecodeAssembly.IqImageEvent +=
                       oDecodeAssembly_IqImageEvent;
                    // The HotKey is created after the decoder because its events start a capture
                    // on oDecodeAssembly.
                    oHotKey = new HotKey();
                    oHotKey.HotKeyEvent += oHotKey_HotKeyEvent;
                    // Throws if the LED count is out of range, which makes construction fail.
                    FillLedHolders();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Desctructor for the IqImageComponent.
        /// </summary>
        ~IqImageComponent()
        {
            // Passes false, so no managed members are touched from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Release all resources held by this object
        /// </summary>
        /// <param name="Disposing"></param>
        protected override void Dispose(bool Disposing)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // Managed cleanup runs only when called through Dispose(); the decoder is
                    // released before the scan key is unregistered.
                    if (Disposing == true)
                    {
                        oDecodeAssembly.Dispose();
                        // Unregisters the same key that ScanKey last registered.
                        oHotKey.RegisterHotKey((int)m_ScanKey, false);
                        oHotKey.Dispose();
                        base.Dispose(Disposing);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method can be overridden by inherited classes to provide
        /// custom processing of an OnIqImageEvent.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnIqImageEvent(DecodeAssembly.IqImageEventArgs e)
        {
            // Raised only if a handler is attached.
            if (IqImageEvent != null)
                IqImageEvent(this, e);
        }

        /// <summary>
        /// A press starts a barcode-and-image capture and a release cancels it. A press during a
        /// capture that is already running is ignored, so holding the key never stacks captures.
        /// </summary>
        private void oHotKey_HotKeyEvent(object sender,
           HotKey.HotKeyEventArgs e)
        {
            try
            {
                if (e.HotKeyState == HotKey.HotKeyStates.KeyDown)
                {
                    //Attempt scan
                    if (oDecodeAssembly.ScanInProgress)
                    {
                        return;
                    }
                    // The red LED stays on from the press until the release handler turns it off.
                    if (LEDsOnDecode)
                    {
                        SetRedLed(Device.LedState.On);
                    }
                    if (m_AimerDelay > 0)
                    {
                        // The aimer stays on through the delay so that the user can aim before
                        // capture. This call blocks the thread raising key events.
                        oDecodeAssembly.Device.AimerOn(true);
                        Thread.Sleep(m_AimerDelay);
                    }
                    // Descriptors are rebuilt from the current properties on every press, so
                    // changes made between scans take effect.
                    if (oIqImageDescriptors == null)
                    {
                        oIqImageDescriptors = new DecodeAssembly.IqImageDescriptors(m_AspectRatio,
                           m_OffsetX,
                           m_OffsetY, m_Width, m_Height, m_Resolution);
                    }
                    else
                    {
                        oIqImageDescriptors.AspectRatio = m_AspectRatio;
                        oIqImageDescriptors.OffsetX = m_OffsetX;
                        oIqImageDescriptors.OffsetY = m_OffsetY;
                        oIqImageDescriptors.Width = m_Width;
                        oIqImageDescriptors.Height = m_Height;
                        oIqImageDescriptors.Resolution = m_Resolution;
                    }
                    // The format is set outside the constructor, so it applies on both the create
                    // path and the refresh path.
                    oIqImageDescriptors.Format = m_IqImageFormat;
                    oDecodeAssembly.CaptureIqImage(DecodeAssembly.IqImageTypes.BarcodeAndImage,
                       oIqImageDescriptors);
                }
                else
                {
                    //Attempt cancel
                    oDecodeAssembly.Device.AimerOn(false);
                    // Cancel is called only while a capture is running.
                    if (oDecodeAssembly.ScanInProgress)
                    {
                        oDecodeAssembly.CancelCaptureIqImage();
                    }
                    // Both LEDs are cleared on release, though only the red LED was lit on press.
                    if (LEDsOnDecode)
                    {
                        SetGreenLed(Device.LedState.Off);
                        SetRedLed(Device.LedState.Off);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Configures the component from an exm config file
        /// </summary>
        /// <param name="ExmFile">Path to the exm file.</param>
        /// <example><code>
        /// iqImageComponent1.<see cref="IqImageComponent.ConfigureFromExm">
        /// ConfigureFromExm</see>(<see cref="String">String</see> ExmFile);
        /// </code></example>
        public void ConfigureFromExm(string ExmFile)
        {
            try
            {
                DecodeConfigurator oDecodeConfigurator = new
                   DecodeConfigurator(ExmFile);
                // Passed by ref, so the configurator may replace the decoder reference.
                oDecodeConfigurator.ApplySettings(ref oDecodeAssembly,
                   ExmDecodeSection.Both);
                oDecodeConfigurator.Dispose();
                // Must come after ApplySettings; otherwise the getters keep their old values.
                ReadExmSettingsFromDevice();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Design-time feedback for a rejected property value.
        /// </summary>
        private void DisplayPropertyRange(string l_PropertyName, string l_Min,
           string l_Max)
        {
            try
            {
                MessageBox.Show(l_PropertyName + " Range:" + "\r\n" + "Min: " +
                   l_Min + "\r\n" + "Max: " + l_Max, "Check Constraints",
                   MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                   MessageBoxDefaultButton.Button1);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Enable/Disable symbologies using
        /// <see cref="SymbologyConfigurator.Symbologies">SymbologyConfigurator.Symbologies</see>
        /// </summary>
        /// <example>"Enable Aztec"
        /// <code>
        /// iqImageComponent1.EnableSymbology(<see cref="SymbologyConfigurator.Symbologies">Config.Symbologies</see>.Aztec, true);
        /// </code></example>
        public void EnableSymbology(SymbologyConfigurator.Symbologies Symbology,
           bool State)
        {
            try
            {
                oDecodeAssembly.EnableSymbology(Symbology, State);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Play Sound using
        /// <see cref="Sound.SoundTypes">Sound.SoundTypes</see>
        /// </summary>
        /// <example>Play Sound on successful IqImage completion
        /// <code>
        /// <font color=green>//IqImage event handler</font>
        /// void oDecodeAssembly_IqImageEvent(object sender, DecodeAssembly.IqImageEventArgs e) {
        ///   iqImageComponent1.<see cref="Play">Play</see>(Sound.<see cref="Sound.SoundTypes">SoundTypes</see>.Success);
        /// }
        /// </code></example>
        public void Play(Sound.SoundTypes Type)
        {
            // Goes through the Sound owned by the decoder, so it throws in the same cases as
            // Sound.Play.
            try
            {
                oDecodeAssembly.Sound.Play(Type);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Picks which LED ids serve as green and red from the LED count the device reports. A
        /// count outside 1 to 6 fails construction.
        /// </summary>
        private void FillLedHolders()
        {
            try
            {
                int LedCount = 0;

                // LedCount is filled with the number of LEDs the device reports.
                Device.NLedGetDeviceInfo(0, ref LedCount);
                if ((LedCount <= 0) || (LedCount > 6))
                {
                    throw (new DecodeException("Returned invalid LED count"));
                }

                if (LedCount <= 3)
                {
                    m_LedGreen = Device.LedSelect.RightGreen;
                    m_LedRed = Device.LedSelect.RightRed;
                }
                else
                {
                    m_LedGreen = Device.LedSelect.LeftGreen;
                    m_LedRed = Device.LedSelect.RightRed;
                }
            }
            catch
            {
                throw;
            }
        }

        private void SetRedLed(Device.LedState l_State)
        {
            try
            {
                // The two zero arguments are passed unchanged to SetLEDs.
                oDecodeAssembly.Device.SetLEDs(m_LedRed, l_State, 0, 0);
            }
            catch
            {
                throw;
            }
        }

        private void SetGreenLed(Device.LedState l_State)
        {
            try
            {
                oDecodeAssembly.Device.SetLEDs(m_LedGreen, l_State, 0, 0);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the fields directly, not through the setters, so nothing is sent back to the
        /// decoder and the designer range checks are skipped.
        /// </summary>
        private void ReadExmSettingsFromDevice()
        {
            m_DecodeMode = oDecodeAssembly.DecodeMode;
            m_LinearRange = oDecodeAssembly.LinearRange;
            m_PrintWeight = oDecodeAssembly.PrintWeight;
            m_ScanningLightsMode = oDecodeAssembly.ScanningLightsMode;
            m_ScanTimeout = oDecodeAssembly.ScanTimeout;
        }

        #endregion
    }
}
