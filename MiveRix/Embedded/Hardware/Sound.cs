using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Hardware
{
    /// <summary>
    /// Sound Class
    /// 
    /// This class is responsible for playing Sound based upon which hardware features
    /// are supported.
    /// 
    /// The class gets instantiated during the RDT (Device Abstraction Layer )construction first loads
    /// a list of Sounds then wait To play them When instructed
    /// </summary>
    /// <remarks>
    /// Plays success and failure sounds. Which output is used is decided once, in the constructor,
    /// from a value the kernel reports; only the speaker path can actually play anything here.
    /// </remarks>
    public partial class Sound
    {
        #region P/Invoke
        /// <summary>
        /// Make a Kernel IO Call
        /// </summary>
        /// <param name="dwIoControlCode"></param>
        /// <param name="lpInBuf"></param>
        /// <param name="nInBufSize"></param>
        /// <param name="lpOutBuf"></param>
        /// <param name="nOutBufSize"></param>
        /// <param name="lpBytesReturned"></param>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl", CharSet = CharSet.Unicode, SetLastError = true)]
        extern static private void sysKernelIoControl(
            [In] UInt32 dwIoControlCode,
            [In] string lpInBuf,
            [In] Int32 nInBufSize,
            [In, Out] ref int lpOutBuf,
            [Out] int nOutBufSize,
            [In, Out] ref int lpBytesReturned);

        /// <summary>
        /// Open the Beeper 
        /// </summary>
        /// <param name="lpFileName"></param>
        /// <param name="dwDesiredAccess"></param>
        /// <param name="dwShareMode"></param>
        /// <param name="lpSecurityAttributes"></param>
        /// <param name="dwCreationDisposition"></param>
        /// <param name="hTemplateFile"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        extern static private IntPtr sysCreateFileW(
            [In] string lpFileName,
            [In] UInt32 dwDesiredAccess,
            [In] UInt32 dwShareMode,
            [In] IntPtr lpSecurityAttributes,
            [In] UInt32 dwCreationDisposition,
            [In] UInt32 dwFlagsAndAttributes,
            [In] IntPtr hTemplateFile);

        /// <summary>
        /// Excute
        /// </summary>
        /// <param name="hDevice"></param>
        /// <param name="dwIoControlCode"></param>
        /// <param name="lpInBuffer"></param>
        /// <param name="nInBufferSize"></param>
        /// <param name="lpOutBuffer"></param>
        /// <param name="nOutBufferSize"></param>
        /// <param name="lpBytesReturned"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", CharSet = CharSet.Unicode, SetLastError = true)]
        extern static private bool sysDeviceIoControl(
            [In] IntPtr hDevice,
            [In] UInt32 dwIoControlCode,
            [In] char[] lpInBuffer,
            [In] UInt32 nInBufferSize,
            [Out] char[] lpOutBuffer,
            [Out] UInt32 nOutBufferSize,
            [Out] UInt32 lpBytesReturned,
            [In] IntPtr lpOverlapped);

        /// <summary>
        /// Close
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Unicode, SetLastError = true)]
        extern static private bool sysCloseHandle([In] IntPtr hObject);
        #endregion

        #region Private Defines

        const UInt32 OPEN_EXISTING = 3;
        /// <summary>
        /// PlaySound flags: these combine by bitwise OR, for example SND_MEMORY | SND_ASYNC =
        /// 0x0005.
        /// </summary>
        const int SND_ASYNC = 0x0001;
        const int SND_MEMORY = 0x0004;
        const int SND_FILENAME = 0x00020000;

        const UInt32 IOCTL_HAL_GET_DEVICE_INFO = 0x01012404;
        const UInt32 IOCTL_HAL_BEEPER_CONTROL = 0x01012960;

        /// <summary>
        /// Device codes returned by IOCTL_HAL_GET_DEVICE_INFO that mark beeper models.
        /// </summary>
        const int ED_AUX = 7850;
        const int ED_99S = 8560;
        const int ED_99X = 8570;

        /// <summary>
        /// Used for PlaySound Function (Play from Buffer or File)
        /// PInvoke
        /// </summary>
        /// <param name="Sound"></param>
        /// <param name="File"></param>
        /// <param name="Flags"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", EntryPoint = "PlaySound", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int sysPlaySoundFromBuffer(
            [In] byte[] Sound,
            [In] IntPtr File, // null
            [In] int Flags);

        /// <summary>
        /// Used for PlaySound Function (Play from Buffer or File)
        /// PInvoke
        /// </summary>
        /// <param name="Sound"></param>
        /// <param name="File"></param>
        /// <param name="Flags"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", EntryPoint = "PlaySound", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int sysPlaySoundFromFile(
            [In] string Sound,
            [In] IntPtr File, // null
            [In] int Flags);

        /// <summary>
        /// Chosen by SetSoundSource from the device code; it defaults to Speaker for any unlisted
        /// model.
        /// </summary>
        enum SoundSources
        {
            Beeper,
            Speaker
        };
        #endregion

        #region Public Data Types
        public enum SoundTypes
        {
            Failure = 0,
            Success = 1
        };
        #endregion

        #region Private Data Members
        private string m_BeeperAddress;
        private uint m_ControlCode;
        private IntPtr oBeeperHandle = IntPtr.Zero;
        private char[] m_Buffer = new char[0];
        private byte[] m_BytesFailure;
        private byte[] m_BytesSuccess;
        private SoundSources m_SoundSource = SoundSources.Speaker;
        #endregion

        #region Constructors
        /// <summary>
        /// Default Sound Constructor
        /// </summary>
        internal Sound()
        {
            try
            {
                // Off Windows CE nothing is probed, so the source stays Speaker and the buffers
                // stay null; a later Play then passes null to PlaySound.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // This Device Has Sound, Determine Source
                    SetSoundSource();
                    // With the default constructor no sound buffers are loaded, so a speaker
                    // device is refused here; a beeper device or any platform other than Windows
                    // CE gets through.
                    if (m_SoundSource == SoundSources.Speaker)
                    {
                        throw new PlatformNotSupportedException("Device Does Not Have Beeper Support");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Namespace Sound Constructor
        /// </summary>
        /// <param name="l_Namespace">The Fully Qualified Namespace</param>
        /// <param name="l_SuccessResource">The Name of the Success Resource</param>
        /// <param name="l_FailureResource">The Name of the Failure Resource</param>
        internal Sound(string l_Namespace, string l_SuccessResource, string l_FailureResource)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // This Device Has Sound, Determine Source
                    SetSoundSource();
                    // Only a speaker device loads the two buffers; a beeper device throws here,
                    // since this class plays sounds only through PlaySound.
                    if (m_SoundSource == SoundSources.Speaker)
                    {

                        // Get Embedded Resources
                        Assembly myAssembly = Assembly.GetExecutingAssembly();

                        // Load the Failure Buffer
                        Stream myStream = myAssembly.GetManifestResourceStream(l_Namespace + "." + l_FailureResource);
                        // The failure resource is loaded before the success one, so a missing
                        // failure resource fails first and the success stream is never opened.
                        LoadFailureBuffer(ref myStream);

                        // Load the Success Buffer
                        myStream = myAssembly.GetManifestResourceStream(l_Namespace + "." + l_SuccessResource);
                        LoadSuccessBuffer(ref myStream);

                    }
                    else
                    {
                        // The beeper opened by SetSoundSource is released before failing, so the
                        // caller's fallback Sound can open it.
                        sysCloseHandle(oBeeperHandle);
                        oBeeperHandle = IntPtr.Zero;
                        throw new PlatformNotSupportedException("Device Does Not Have Speaker Support");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// File Path Sound Constructor
        /// </summary>
        /// <param name="l_SuccessSoundFile">The Path to the Sound</param>
        /// <param name="l_FailureSoundFile">The Path to the Sound</param>
        internal Sound(string l_SuccessSoundFile, string l_FailureSoundFile)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // This Device Has Sound, Determine Source
                    SetSoundSource();
                    if (m_SoundSource == SoundSources.Speaker)
                    {
                        // The Failure File Functionality
                        Stream myStream = System.IO.File.Open(l_FailureSoundFile, FileMode.Open);
                        LoadFailureBuffer(ref myStream);

                        // The Success File Functionality
                        myStream = System.IO.File.Open(l_SuccessSoundFile, FileMode.Open); ;
                        LoadSuccessBuffer(ref myStream);
                    }
                    else
                    {
                        // The beeper opened by SetSoundSource is released before failing, so the
                        // caller's fallback Sound can open it.
                        sysCloseHandle(oBeeperHandle);
                        oBeeperHandle = IntPtr.Zero;
                        throw new PlatformNotSupportedException("Device Does Not Have Speaker Support");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Finalizer
        /// </summary>
        ~Sound()
        {
            // Only a beeper handle that was opened is closed: it stays IntPtr.Zero on a speaker
            // device and off Windows CE, and is -1 when the open failed.
            if (oBeeperHandle != (IntPtr)(-1) && oBeeperHandle != IntPtr.Zero)
            {
                sysCloseHandle(oBeeperHandle);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Loads the Failure Buffer from the embedded resource or the file location
        /// </summary>
        /// <param name="oSoundFile"></param>
        private void LoadFailureBuffer(ref Stream oSoundFile)
        {
            try
            {
                // The whole stream is read into one array sized from Length, so the stream must
                // support Length; a file over int.MaxValue bytes overflows the cast below.
                m_BytesFailure = new byte[oSoundFile.Length];
                // Read in the Raw Sound
                oSoundFile.Read(m_BytesFailure, 0, (int)oSoundFile.Length);
                // The stream is closed here after one Read, so the caller must not use it
                // afterwards; the buffer keeps its own copy of the bytes.
                oSoundFile.Close(); // Don't Need It With Embedded Resource
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the Success Buffer from the embedded resource or the file location
        /// </summary>
        /// <param name="oSoundFile"></param>
        private void LoadSuccessBuffer(ref Stream oSoundFile)
        {
            try
            {
                // Same rules as LoadFailureBuffer: the stream is sized from Length, read once and
                // closed by this method.
                m_BytesSuccess = new byte[oSoundFile.Length];
                // Read in the Raw Sound
                oSoundFile.Read(m_BytesSuccess, 0, (int)oSoundFile.Length);
                oSoundFile.Close(); // Don't Need It With Embedded Resource
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Play a Sound Based on Type
        /// </summary>
        /// <param name="Type"></param>
        public void Play(SoundTypes Type)
        {
            try
            {
                switch (Type)
                {
                    case SoundTypes.Failure:
                        // A beeper device never reaches this point through the two sound-loading
                        // constructors, because they throw; it can through the default
                        // constructor.
                        if (m_SoundSource == SoundSources.Speaker)
                        {
                            // SND_MEMORY plays from the byte array and SND_ASYNC returns at once,
                            // so the array must stay alive while it plays; the field keeps it
                            // referenced.
                            sysPlaySoundFromBuffer(this.m_BytesFailure, System.IntPtr.Zero, (SND_MEMORY | SND_ASYNC));
                        }
                        else
                        {
                            throw new PlatformNotSupportedException("Device Does Not Have Beeper Support");
                        }
                        break;
                    case SoundTypes.Success:
                        if (m_SoundSource == SoundSources.Speaker)
                        {
                            sysPlaySoundFromBuffer(this.m_BytesSuccess, System.IntPtr.Zero, (SND_MEMORY | SND_ASYNC));
                        }
                        else
                        {
                            throw new PlatformNotSupportedException("Device Does Not Have Beeper Support");
                        }
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Play a Sound from a File
        /// </summary>
        /// <param name="SoundFile">Path to the file that contains the sound</param>
        public void Play(string SoundFile)
        {
            try
            {
                if (m_SoundSource == SoundSources.Speaker)
                {
                    // SND_FILENAME reads the path as a file name; with SND_ASYNC the call returns
                    // before playback ends, and its result is ignored.
                    sysPlaySoundFromFile(SoundFile, System.IntPtr.Zero, SND_ASYNC | SND_FILENAME);
                }
                else
                {
                    throw new PlatformNotSupportedException("Device Does Not Have Speaker Support");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Try to Open Access to the Speaker or Beeper
        /// </summary>
        private void SetSoundSource()
        {
            try
            {
                int nValue = 0;
                int nBytesReturned = 0;
                // The HAL device-info call fills one int with the device code; if the call fails,
                // nValue stays 0 and the device is treated as speaker-only.
                sysKernelIoControl(IOCTL_HAL_GET_DEVICE_INFO, null, 0, ref nValue, Marshal.SizeOf(nValue), ref nBytesReturned);
                switch (nValue)
                {
                    case ED_AUX:
                    case ED_99S:
                    case ED_99X:
                        {
                            m_SoundSource = SoundSources.Beeper;
                            // The inner switch picks the beeper device name and its control code
                            // by model; FSP1: uses control code 1, BPR1: uses the HAL beeper
                            // IOCTL.
                            switch (nValue)
                            {
                                case ED_AUX:
                                    m_BeeperAddress = @"FSP1:";
                                    m_ControlCode = 1;
                                    break;
                                case ED_99S:
                                case ED_99X:
                                    m_BeeperAddress = @"BPR1:";
                                    m_ControlCode = IOCTL_HAL_BEEPER_CONTROL;
                                    break;
                            }
                            // The beeper is opened with zero access and no sharing; the handle is
                            // kept for the life of the object and is closed only in the finalizer
                            // (or by a constructor that then refuses the beeper device).
                            oBeeperHandle = sysCreateFileW(m_BeeperAddress, 0, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                            // CreateFile signals failure with INVALID_HANDLE_VALUE (-1), not zero.
                            if (oBeeperHandle == (IntPtr)(-1))
                            {
                                throw new IOException("Unable to Access Beeper");
                            }
                            break;
                        }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
