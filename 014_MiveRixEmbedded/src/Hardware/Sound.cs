using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Hardware
{
    /// <summary>
    /// Plays success and failure sounds. Which output is used is decided once, in the constructor,
    /// from a value the kernel reports; only the speaker path can actually play anything here.
    /// </summary>
    public class Sound
    {
        #region enum

        /// <summary>
        /// Chosen in SetSoundSource. Every device that matches none of the listed values is treated
        /// as Speaker.
        /// </summary>
        private enum SoundSources
        {
            Beeper,
            Speaker
        }

        #endregion

        #region Constants

        /// <summary>
        /// CreateFileW creation disposition: open only a device that already exists, never create
        /// one.
        /// </summary>
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// PlaySound returns at once and the sound plays in the background, so the caller's thread
        /// is not held for the length of the clip.
        /// </summary>
        private const int SND_ASYNC = 0x0001;
        /// <summary>
        /// PlaySound treats its first argument as a pointer to a complete in-memory sound image,
        /// not as a name.
        /// </summary>
        private const int SND_MEMORY = 0x0004;
        /// <summary>
        /// PlaySound treats its first argument as a file path.
        /// </summary>
        private const int SND_FILENAME = 0x00020000;

        #endregion

        #region Enumerations

        public enum SoundTypes
        {
            Failure,
            Success
        }

        #endregion

        #region PrivateMembers

        /// <summary>
        /// Device name opened for the beeper, set only on the beeper path of SetSoundSource.
        /// </summary>
        private string m_BeeperAddress;
        private uint m_ControlCode;
        /// <summary>
        /// Whole contents of the failure sound, read once at construction and passed to PlaySound
        /// with SND_MEMORY on each Play.
        /// </summary>
        private byte[] m_BytesFailure;
        private byte[] m_BytesSuccess;

        /// <summary>
        /// The output buffer is a single Int32 passed by reference, so the queried value must fit
        /// in four bytes.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl",
           SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern void sysKernelIoControl(
           [In] uint dwIoControlCode,
           [In] String lpInBuf,
           [In] Int32 nInBufSize,
           [In, Out] ref Int32 lpOutBuf,
           [Out] Int32 nOutBufSize,
           [In, Out] ref Int32 lpBytesReturned);

        [DllImport("coredll.dll", EntryPoint = "CreateFileW",
           SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr sysCreateFileW(
           [In] String lpFileName,                  // file name 
           [In] uint dwDesiredAccess,               // access mode 
           [In] uint dwShareMode,                   // share mode 
           [In] IntPtr lpSecurityAttributes,        // SD 
           [In] uint dwCreationDisposition,         // how to create 
           [In] uint dwFlagsAndAttributes,          // file attributes 
           [In] IntPtr hTemplateFile);               // handle to template file 

        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl",
           SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool sysDeviceIoControl(
           [In] IntPtr hDevice,                     // handle to device 
           [In] uint dwIoControlCode,               // operation 
           [In] char[] lpInBuffer,                  // input data buffer 
           [In] uint nInBufferSize,                 // size of input data buffer 
           [Out] char[] lpOutBuffer,                // output data buffer 
           [Out] uint nOutBufferSize,               // size of output data buffer 
           [Out] uint lpBytesReturned,              // byte count 
           [In] IntPtr lpOverlapped);                // overlapped information 

        [DllImport("coredll.dll", EntryPoint = "CloseHandle",
           SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool sysCloseHandle(
           [In] IntPtr hObject);                     // handle to object 

        /// <summary>
        /// Two imports share the PlaySound entry point so that one overload can take a byte buffer
        /// and the other a path string.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "PlaySound",
           SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int sysPlaySoundFromBuffer([In] byte[] Sound,
           [In] IntPtr File, [In] int Flags);

        [DllImport("coredll.dll", EntryPoint = "PlaySound",
            SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int sysPlaySoundFromFile([In] String Sound, [In] IntPtr File,
           [In] int Flags);

        /// <summary>
        /// Stays IntPtr.Zero unless a beeper device was opened. CreateFileW reports failure as -1,
        /// not zero.
        /// </summary>
        private IntPtr oBeeperHandle = IntPtr.Zero;
        private char[] m_Buffer = new char[0];
        /// <summary>
        /// Defaults to Speaker, so when the platform is not WinCE no query runs and the speaker
        /// paths are taken.
        /// </summary>
        private SoundSources m_SoundSource = SoundSources.Speaker;

        #endregion

        #region MemberFunctions

        /// <summary>
        /// Succeeds on WinCE only when a beeper was detected and opened, and throws on speaker
        /// devices. Off WinCE it performs no checks.
        /// </summary>
        internal Sound()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    SetSoundSource();
                    if (m_SoundSource == SoundSources.Speaker)
                    {
                        throw (new PlatformNotSupportedException(
                           "Device Does Not Have Beeper Support"));
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads both sounds from resources embedded in this assembly, named
        /// "&lt;namespace&gt;.&lt;resource&gt;". This works only on speaker devices and throws on
        /// beeper devices.
        /// </summary>
        internal Sound(string l_Namespace, string l_SuccessResource,
           string l_FailureResource)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    SetSoundSource();
                    if (m_SoundSource == SoundSources.Speaker)
                    {
                        System.Reflection.Assembly a =
                           System.Reflection.Assembly.GetExecutingAssembly();
                        Stream oSoundFile;

                        // A wrong resource name yields a null stream, which then fails inside
                        // LoadFailureBuffer.
                        oSoundFile = a.GetManifestResourceStream(l_Namespace + "." +
                           l_FailureResource);
                        LoadFailureBuffer(ref oSoundFile);
                        oSoundFile = a.GetManifestResourceStream(l_Namespace + "." +
                           l_SuccessResource);
                        LoadSuccessBuffer(ref oSoundFile);
                    }
                    else
                    {
                        throw (new PlatformNotSupportedException(
                           "Device Does Not Have Speaker Support"));
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads both sounds from files on disk, failure first. A missing file makes File.Open
        /// throw and the constructor fails.
        /// </summary>
        internal Sound(string l_SuccessSoundFile, string l_FailureSoundFile)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    SetSoundSource();
                    if (m_SoundSource == SoundSources.Speaker)
                    {
                        Stream oSoundFile;
                        // Each stream is closed by the Load method that reads it.
                        oSoundFile = File.Open(l_FailureSoundFile,
                           FileMode.Open);
                        LoadFailureBuffer(ref oSoundFile);
                        oSoundFile = File.Open(l_SuccessSoundFile, FileMode.Open);
                        LoadSuccessBuffer(ref oSoundFile);
                    }
                    else
                    {
                        throw (new PlatformNotSupportedException(
                           "Device Does Not Have Speaker Support"));
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        ~Sound()
        {
            if (oBeeperHandle != (IntPtr)(-1))
            {
                sysCloseHandle(oBeeperHandle);
            }
        }

        /// <summary>
        /// Reads the whole stream into memory and closes it. The buffer is sized from Length, so
        /// the stream must be seekable and smaller than 2 GB for the int cast to hold.
        /// </summary>
        private void LoadFailureBuffer(ref Stream oSoundFile)
        {
            try
            {
                m_BytesFailure = new byte[oSoundFile.Length];
                // A single Read call is relied on to fill the buffer; the return count is not
                // checked.
                oSoundFile.Read(m_BytesFailure, 0, (int)oSoundFile.Length);
                oSoundFile.Close();
            }
            catch
            {
                throw;
            }
        }

        private void LoadSuccessBuffer(ref Stream oSoundFile)
        {
            try
            {
                m_BytesSuccess = new byte[oSoundFile.Length];
                oSoundFile.Read(m_BytesSuccess, 0, (int)oSoundFile.Length);
                oSoundFile.Close();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Plays a preloaded clip asynchronously. On a beeper device this always throws, whichever
        /// type is requested.
        /// </summary>
        public void Play(SoundTypes Type)
        {
            try
            {
                switch (Type)
                {
                    case SoundTypes.Failure:
                        if (m_SoundSource == SoundSources.Speaker)
                        {
                            // The buffer must outlive playback because the play is asynchronous;
                            // it is held in a field for that reason.
                            sysPlaySoundFromBuffer(m_BytesFailure, IntPtr.Zero,
                               SND_MEMORY | SND_ASYNC);
                        }
                        else
                        {
                            throw (new PlatformNotSupportedException(
                               "Device Does Not Have Beeper Support"));
                        }
                        break;
                    case SoundTypes.Success:
                        if (m_SoundSource == SoundSources.Speaker)
                        {
                            sysPlaySoundFromBuffer(m_BytesSuccess, IntPtr.Zero,
                               SND_MEMORY | SND_ASYNC);
                        }
                        else
                        {
                            throw (new PlatformNotSupportedException(
                               "Device Does Not Have Beeper Support"));
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Plays a sound file by path, asynchronously. The file is not checked here, and
        /// PlaySound's result is ignored.
        /// </summary>
        public void Play(string SoundFile)
        {
            try
            {
                if (m_SoundSource == SoundSources.Speaker)
                {
                    sysPlaySoundFromFile(SoundFile, IntPtr.Zero,
                       SND_FILENAME | SND_ASYNC);
                }
                else
                {
                    throw (new PlatformNotSupportedException(
                       "Device Does Not Have Speaker Support"));
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Queries the kernel for a device value and picks the output from it. Only the listed
        /// values select the beeper and open its device; for any other value the source stays
        /// Speaker.
        /// </summary>
        private void SetSoundSource()
        {
            try
            {
                int lpOutBuf = 0, BytesReturned = 0;

                // Output goes into lpOutBuf; a value matching none of the cases below leaves the
                // defaults in place.
                sysKernelIoControl(0X01012404, null, 0, ref lpOutBuf,
                   Marshal.SizeOf(lpOutBuf), ref BytesReturned);

                switch (lpOutBuf)
                {
                    case 7850:
                    case 8560:
                    case 8570:
                        m_SoundSource = SoundSources.Beeper;
                        // The inner switch picks the device name and control code for each value
                        // handled by the outer cases.
                        switch (lpOutBuf)
                        {
                            case 7850:
                                m_BeeperAddress = @"FSP1:";
                                m_ControlCode = 1;
                                break;
                            case 8560:
                            case 8570:
                                m_BeeperAddress = @"BPR1:";
                                m_ControlCode = 0X01012960;
                                break;
                        }
                        // The handle is kept for the object's lifetime and released in the
                        // finalizer.
                        oBeeperHandle = sysCreateFileW(m_BeeperAddress, 0, 0, IntPtr.Zero,
                           OPEN_EXISTING, 0, IntPtr.Zero);
                        // -1 is CreateFileW's failure value; it is turned into an exception so
                        // that construction fails.
                        if (oBeeperHandle == (IntPtr)(-1))
                        {
                            throw (new IOException("Unable to Access Beeper"));
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
