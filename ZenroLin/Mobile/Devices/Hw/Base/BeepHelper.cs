/*
 * Plays system notification sounds through the MessageBeep function imported from coredll.dll,
 * either on the calling thread or on a new thread that makes one beep and ends.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    /// <summary>
    /// BeepHelper class.
    /// </summary>
    public static class BeepHelper
    {
        /// <summary>
        /// Takes the sound type as a raw unsigned value; Beep casts the enum to it unchanged and
        /// ignores the returned bool.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "MessageBeep")]
        static extern bool _MessageBeep(uint type);

        /// <summary>
        /// BeepType enumeration.
        /// </summary>
        public enum BeepType : uint
        {
            Simeple = 0xffffffff,
            MB_ICONASTERISK = 0x00000040,
            MB_ICONEXCLAMATION = 0x00000030,
            /// <summary>
            /// Several names share a value, such as MB_ICONERROR, MB_ICONHAND and MB_ICONSTOP at
            /// 0x10, so they play the same sound.
            /// </summary>
            MB_ICONERROR = 0x00000010,
            MB_ICONHAND = 0x00000010,
            MB_ICONINFORMATION = 0x00000040,
            MB_ICONQUESTION = 0x00000020,
            MB_ICONSTOP = 0x00000010,
            MB_ICONWARNING = 0x00000030,
            MB_OK = 0x00000000
        }

        /// <summary>
        /// Beep method
        /// </summary>
        /// <param name="beepType">BeepType</param>
        public static void Beep(BeepType beepType)
        {
            _MessageBeep((uint)beepType);
        }

        public static void BeepInThread(BeepType beepType)
        {
            // Each call starts a fresh thread, so the caller returns without waiting for the
            // sound; the thread keeps the default foreground setting.
            Thread thrBeep = new Thread(delegate()
                {
                    BeepHelper.Beep(beepType);
                });
            thrBeep.Start();
        }
    }
}
