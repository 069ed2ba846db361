/*
 * Wraps a native decoder library's per-symbology settings in a managed object built around one
 * cached, marshalled struct. The constructor decides whether the symbology takes only flags or
 * flags plus a length range, sets the struct's Size to match, and loads the Default setup from the
 * native side. The properties edit only the cached struct. WriteConfig sends it to the decoder,
 * ReadConfig reloads it, and SetToDefaults resets the decoder's copy without touching the cached
 * one. Every native result code is passed to DecodeAssembly.LastDecodeResult.
 */
using System;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Decoding
{
    public class SymbologyConfigurator : IDisposable
    {
        /// <summary>
        /// Shares its leading fields with FlagsRangeSettings and is only ever measured with
        /// Marshal.SizeOf, to get the smaller Size value for flag-only symbologies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
            private struct FlagsSettings
        {
            public int Size;
            public BitMasks Mask;
            public SymbologyFlags Flags;
            /// <summary>
            /// Structs here cannot declare a parameterless constructor, so l_Required is a dummy
            /// argument whose value is never read.
            /// </summary>
            public FlagsSettings(short l_Required)
            {
                // Both enums are int-backed by default, so this layout is three ints, 12 bytes.
                this.Size = Marshal.SizeOf(typeof(FlagsSettings));
                // All is 7, the OR of the Flags, MinLength and MaxLength bits (1|2|4).
                this.Mask = BitMasks.All;
                this.Flags = SymbologyFlags.Enable;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
            private struct FlagsRangeSettings
        {
            public int Size;
            public BitMasks Mask;
            public SymbologyFlags Flags;
            public int MinLength;
            public int MaxLength;
            public FlagsRangeSettings(short l_Required)
            {
                // Five ints, so 20 bytes, against 12 for FlagsSettings.
                this.Size = Marshal.SizeOf(typeof(FlagsRangeSettings));
                this.Mask = BitMasks.All;
                this.Flags = SymbologyFlags.Enable;
                // -1 for both lengths marks them as not yet read; the configurator constructor
                // overwrites them with the decoder's values straight away.
                this.MinLength = -1; 
                this.MaxLength = -1; 
            }
        }

        /// <summary>
        /// Fills FlagsRange in place through the ref; SetupType selects which stored setup is read,
        /// and the constructor passes Default.
        /// </summary>
        [DllImport("Decoder.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "decReadSymbologyConfig")]
        static extern DecodeAssembly.ResultCodes hhpdecReadSymbologyConfig(
            [In] DecodeAssembly.SetupTypes SetupType,
            [In] Symbologies Sym,
            [In, Out] ref FlagsRangeSettings FlagsRange);

        /// <summary>
        /// Returns through Min and Max the length limits the decoder allows for Sym, separate from
        /// the configured lengths.
        /// </summary>
        [DllImport("Decoder.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "decReadSymbologyMinMaxRange")]
        static extern DecodeAssembly.ResultCodes hhpdecReadSymbologyMinMaxRange(
            [In] Symbologies Sym,
            [In, Out] ref int Min,
            [In, Out] ref int Max);

        /// <summary>
        /// Internal, so other code in the assembly can reset a symbology without creating a
        /// configurator.
        /// </summary>
        [DllImport("Decoder.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "decSetSymbologyDefaults")]
        internal static extern DecodeAssembly.ResultCodes hhpdecSetSymbologyDefaults(
            [In] Symbologies Sym);

        /// <summary>
        /// The cached struct is passed by reference, so the Size, Mask, Flags and lengths held at
        /// call time are what the decoder receives.
        /// </summary>
        [DllImport("Decoder.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "decWriteSymbologyConfig")]
        static extern DecodeAssembly.ResultCodes hhpdecWriteSymbologyConfig(
            [In] Symbologies Sym,
            [In, Out] ref FlagsRangeSettings FlagsRange);

        /// <summary>
        /// Both readonly fields are fixed in the constructor and decide which native calls and
        /// length setters make sense.
        /// </summary>
        private readonly Symbologies m_Symbology;
        private readonly ConfigurationTypes m_SymbologyConfigurationType;

        /// <summary>
        /// The single struct shared by every property and native call; its Size is replaced in the
        /// constructor before first use.
        /// </summary>
        FlagsRangeSettings oFlagsRange = new FlagsRangeSettings(0);

        /// <summary>
        /// Setting Flags changes only the cached copy; nothing reaches the decoder until
        /// WriteConfig.
        /// </summary>
        public SymbologyFlags Flags
        {
            get { return oFlagsRange.Flags; }
            set { oFlagsRange.Flags = value; }
        }

        /// <summary>
        /// Sent with the struct on WriteConfig; values are combinations of BitMasks bits.
        /// </summary>
        public BitMasks Mask
        {
            get { return oFlagsRange.Mask; }
            set { oFlagsRange.Mask = value; }
        }

        public int MaxLength
        {
            get { return oFlagsRange.MaxLength; }
            set
            {
                // For Flags-only symbologies the value is dropped and UnSupported is passed to
                // LastDecodeResult instead, so the cached length keeps whatever the decoder last
                // returned.
                if (SymbologyConfigurationType == ConfigurationTypes.FlagsRange)
                    oFlagsRange.MaxLength = value;
                else
                    DecodeAssembly.LastDecodeResult(DecodeAssembly.ResultCodes.UnSupported);
            }
        }

        public int MinLength
        {
            get { return oFlagsRange.MinLength; }
            set
            {
                // Same guard as MaxLength: only FlagsRange symbologies store a minimum.
                if (SymbologyConfigurationType == ConfigurationTypes.FlagsRange)
                    oFlagsRange.MinLength = value;
                else
                    DecodeAssembly.LastDecodeResult(DecodeAssembly.ResultCodes.UnSupported);
            }
        }

        public Symbologies Symbology { get { return m_Symbology; } }
        public ConfigurationTypes SymbologyConfigurationType { get { return m_SymbologyConfigurationType; } }

        /// <summary>
        /// Chooses the configuration type, sizes the cached struct, then reads the Default setup,
        /// so a new instance starts with the decoder's values rather than the struct initializer's.
        /// </summary>
        public SymbologyConfigurator(Symbologies Symbology)
        {
            try
            {
                this.m_Symbology = Symbology;
                // The listed symbologies take a length range; every other value, such as EAN13,
                // UPCA, OCR or the postal codes, falls to default and takes flags only. For
                // example Code128 gives FlagsRange and EAN8 gives Flags.
                switch (Symbology)
                {
                    case Symbologies.Aztec:
                    case Symbologies.CodaBar:
                    case Symbologies.Code11:
                    case Symbologies.Code128:
                    case Symbologies.Code39:
                    case Symbologies.Code49:
                    case Symbologies.Code93:
                    case Symbologies.Composite:
                    case Symbologies.DataMatrix:
                    case Symbologies.Int25:
                    case Symbologies.MaxiCode:
                    case Symbologies.MicroPDF:
                    case Symbologies.PDF417:
                    case Symbologies.QR:
                    case Symbologies.RSS:
                    case Symbologies.IATA25:
                    case Symbologies.CodaBlock:
                    case Symbologies.MSI:
                    case Symbologies.Strt25:
                    case Symbologies.Matrix25:
                    case Symbologies.Plessey:
                    case Symbologies.ChinaPost:
                    case Symbologies.KoreaPost:
                    case Symbologies.TelePen:
                    case Symbologies.Code16K:
                    case Symbologies.PosiCode:
                    case Symbologies.GS1_128:
                    case Symbologies.HanXin:
                    case Symbologies.GridMatrix:
                        this.m_SymbologyConfigurationType = ConfigurationTypes.FlagsRange;
                        break;

                    default:
                        this.m_SymbologyConfigurationType = ConfigurationTypes.Flags;
                        break;
                }

                // The full 20-byte struct is still marshalled either way, but a Flags symbology
                // gets Size 12, covering only Size, Mask and Flags.
                if (this.m_SymbologyConfigurationType == ConfigurationTypes.Flags)
                    this.oFlagsRange.Size = Marshal.SizeOf(typeof(FlagsSettings));
                else
                    this.oFlagsRange.Size = Marshal.SizeOf(typeof(FlagsRangeSettings));

                // Reads directly into the cached struct, replacing the Enable flag and -1 lengths
                // set by its initializer.
                DecodeAssembly.LastDecodeResult(hhpdecReadSymbologyConfig(
                    DecodeAssembly.SetupTypes.Default,
                    Symbology,
                    ref this.oFlagsRange));
            }
            catch (Exception ex)
            {
                // Rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        #region Destructors and Dispose methods

        /// <summary>
        /// Standard dispose pattern: managed cleanup through Dispose(true), then the finalizer is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true); // pass true to the Dispose method
                GC.SuppressFinalize(this); // Call this so the garbage collector will not call the Finalize method
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, and passes false so managed objects are not
        /// touched.
        /// </summary>
        ~SymbologyConfigurator()
        {
            this.Dispose(false); // pass false to the Dispose method
        }
        
        /// <summary>
        /// Holds no cleanup of its own; the cached struct needs no release, and subclasses may
        /// override to add some.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            try
            {
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion // Destructors and Dispose methods
        
        /// <summary>
        /// Values are numbered by declaration order from 0 (Aztec 0, CodaBar 1, …) and passed
        /// straight to the native calls, so reordering or inserting members changes the numbers
        /// sent; All is fixed at 100.
        /// </summary>
        public enum Symbologies
        {
            Aztec,
            CodaBar,
            Code11,
            Code128,
            Code39,
            Code49,
            Code93,
            Composite,
            DataMatrix,
            EAN8,
            EAN13,
            Int25,
            MaxiCode,
            MicroPDF,
            OCR,
            PDF417,
            PostNet,
            QR,
            RSS,
            UPCA,
            UPCE0,
            UPCE1,
            ISBT,
            BPO,
            CanPost,
            AusPost,
            IATA25,
            CodaBlock,
            JaPost,
            Planet,
            DutchPost,
            MSI,
            TLC39,
            Trioptic,
            Code32,
            Strt25,
            Matrix25,
            Plessey,
            ChinaPost,
            KoreaPost,
            TelePen,
            Code16K,
            PosiCode,
            CouponCode,
            Usps4Cb,
            IDTag,
            LabelCode,
            GS1_128,
            HanXin,
            GridMatrix,
            Postals,
            USPostals_1,
            All = 100,
        };

        /// <summary>
        /// Several members share a value, such as EAN, UPC and CouponCode at 69, so converting such
        /// a value back to a name cannot tell them apart.
        /// </summary>
        public enum AimID
        {
            Code128 = 67,
            EAN = 69,
            Int25 = 73,
            Code39 = 65,
            Code93 = 71,
            UPC = 69,
            MSI = 77,
            Code49 = 84,
            PDF417 = 76,
            TLC39 = 76,
            QR = 81,
            DataMatrix = 100,
            MaxiCode = 85,
            MicroPDF = 76,
            Aztec = 122,
            OCR = 90,
            PostNet = 88,
            Planet = 88,
            CodaBar = 70,
            RSS = 101,
            Composite = 101,
            Trioptic = 88,
            CouponCode = 69,
            Strt25 = 83,
            Matrix25 = 88,
            ISBT = 67,
            Code11 = 72,
            Code16K = 75,
            Plessey = 80,
            ChinaPost = 88,
            KoreaPost = 88,
            DutchPost = 88,
            USPS4CB = 88,
            LabelCode = 88,
            HANXIN = 88,
            PosiCode = 112,
            GRIDMATRIX = 103,
            IATA25 = 82,
            AusPost = 88,
            CanPost = 88,
            BPO = 88,
            Code32 = 88,
            GS1_128 = 67,
            CodaBlock = 79,
            TelePen = 66,
            JaPost = 88
        }

        /// <summary>
        /// Values repeat here too, for example Code128 and ISBT at 106, MaxiCode and GRIDMATRIX at
        /// 120, and UPC and CouponCode at 99.
        /// </summary>
        public enum CodeID
        {
            Code128 = 106, //Code128
            UPCE = 69, //UPCE
            Int25 = 101, //Int25
            Code39 = 98, //Code39
            Code93 = 105, //Code93
            CodaBar = 97, //CodaBar
            UPC = 99, //UPC
            MSI = 103, //MSI
            Code49 = 108, //Code49
            PDF417 = 114, //PDF417
            TLC39 = 84, //TLC39
            QR = 115, //QR
            DataMatrix = 119, //DataMatrix
            MaxiCode = 120, //MaxiCode
            MicroPDF = 82, //MicroPDF
            Aztec = 122, //Aztec
            OCR = 79,
            PostNet = 80,
            CouponCode = 99, //CouponCode
            RSS = 121, //RSS
            Composite = 121, //Composite
            Trioptic = 61, //Trioptic
            Strt25 = 102, //Strt25
            Matrix25 = 109, //Matrix25
            Plessey = 110, //Plessey
            ChinaPost = 81, //ChinaPost
            KoreaPost = 63, //KoreaPost
            DutchPost = 75,
            Planet = 76,
            USPS4CB = 77,
            LabelCode4 = 62,
            LabelCode5 = 44,
            HANXIN = 72,
            PosiCode = 87,
            GRIDMATRIX = 120,
            IATA25 = 102,
            AusPost = 65,
            CanPost = 67,
            BPO = 66,
            Code32 = 60,
            Code11 = 104,
            GS1_128 = 73,
            CodaBlock = 113,
            TelePen = 116,
            JaPost = 74,
            EAN8 = 68,
            EAN = 100,
            Code16K = 111,
            ISBT = 106
        }

        /// <summary>
        /// Single bits that can be ORed; for example Flags|MaxLength gives 5, and All equals all
        /// three together.
        /// </summary>
        public enum BitMasks
        {
            All = 7,
            Flags = 1,
            MinLength = 2,
            MaxLength = 4
        }

        /// <summary>
        /// Set once per instance by the constructor's switch; FlagsRange is the only type for which
        /// the length setters store values.
        /// </summary>
        public enum ConfigurationTypes
        {
            Flags,
            FlagsRange
        }

        /// <summary>
        /// Sequential values from None = 0 to MicrUnsupported = 4, not bit flags.
        /// </summary>
        public enum OCRFonts
        {
            None,
            A,
            B,
            Both,
            MicrUnsupported,
        };

        /// <summary>
        /// Distinct powers of two, so templates can be combined; PassportTemplate|ISBNTemplate
        /// gives 6.
        /// </summary>
        public enum OCRTemplates
        {
            UserTemplate = 1,
            PassportTemplate = 2,
            ISBNTemplate = 4,
            PriceFieldTemplate = 8,
            MicrE13BTemplate = 16,
        };

        /// <summary>
        /// Off = 0 through Both = 3, in declaration order.
        /// </summary>
        public enum OCREnableModes
        {
            Off,
            NormalVideo,
            InverseVideo,
            Both
        }

        /// <summary>
        /// Each member is a separate bit, so options are combined with |; for example
        /// Enable|CheckEnable|CheckTransmit gives 7.
        /// </summary>
        public enum SymbologyFlags
        {
            Enable = 1,
            CheckEnable = 2,
            CheckTransmit = 4,
            StartStopTransmit = 8,
            EnableAppendMode = 16,
            EnableFullAscii = 32,
            NumSysTransmit = 64,
            Addenda2Digit = 128,
            Addenda5Digit = 256,
            AddendaRequired = 512,
            AddendaSeparator = 1024,
            ExpandedUpcE = 2048,
            CompositeUpc = 8192,
            AztecRunEnable = 16384,
            UPCFar = 131072,
            AustralianBarWidth = 65536,
            RssEnable = 33554432,
            RseEnable = 8388608,
            RslEnable = 16777216,
            TelePenOldStyle = 67108864,
            PosiCodeLimited1 = 134217728,
            PosiCodeLimited2 = 268435456,
            CodaBarConcatenate = 536870912,
            Code128Far = 262144
        }

        /// <summary>
        /// Queries the decoder's allowed limits for this symbology and leaves the cached struct
        /// alone; any values the caller passes in are sent to the native call as well.
        /// </summary>
        public virtual void GetMinMaxLengthLimits(ref int Min, ref int Max)
        {
            try
            {
                DecodeAssembly.LastDecodeResult(SymbologyConfigurator.hhpdecReadSymbologyMinMaxRange(
                    this.m_Symbology,
                    ref Min,
                    ref Max));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the cached struct from the chosen setup, discarding any property edits not yet
        /// written.
        /// </summary>
        public void ReadConfig(DecodeAssembly.SetupTypes SetupType)
        {
            try
            {
                DecodeAssembly.LastDecodeResult(SymbologyConfigurator.hhpdecReadSymbologyConfig(
                    SetupType,
                    this.m_Symbology,
                    ref this.oFlagsRange));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Resets only the decoder's settings; the cached struct keeps its old values until
        /// ReadConfig is called.
        /// </summary>
        public void SetToDefaults()
        {
            try
            {
                DecodeAssembly.LastDecodeResult(SymbologyConfigurator.hhpdecSetSymbologyDefaults(this.m_Symbology));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the cached struct as it stands, with the Size chosen in the constructor and the
        /// current Mask, Flags and lengths.
        /// </summary>
        public void WriteConfig()
        {
            try
            {
                DecodeAssembly.LastDecodeResult(SymbologyConfigurator.hhpdecWriteSymbologyConfig(
                    this.m_Symbology,
                    ref this.oFlagsRange));
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Members number 0 to 2 by declaration order: Both, Property, Symbology.
    /// </summary>
    public enum ExmDecodeSection
    {
        Both,
        Property,
        Symbology,
    }
}
