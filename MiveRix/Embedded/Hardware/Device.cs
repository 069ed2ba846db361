using System;
using System.Runtime.InteropServices;

// ReSharper disable CheckNamespace
namespace MiveRix.Embedded.Hardware
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The handheld around the scan engine: its engine data (Imager), its notification LEDs and
    /// the aimer.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// LED numbers as the notification LED driver counts them.
        /// </summary>
        public enum LedSelect
        {
            RightGreen = 0,
            RightRed = 1,
            LeftGreen = 2,
            LeftRed = 3
        };

        public enum LedState
        {
            Off = 0,
            On = 1,
            Blink = 2
        };

        /// <summary>
        /// Settings of one LED, passed by reference to NLedSetDevice; field order and widths
        /// must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NLedSettingsInfo
        {
            public int LedNum;
            public int OffOnBlink;
            public int TotalCycleTime;
            public int OnTime;
            public int OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        };

        private const int NLED_SETTINGS_INFO_ID = 2;

        /// <summary>
        /// Info id 0 returns the number of LEDs.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "NLedGetDeviceInfo", SetLastError = true)]
        public static extern bool NLedGetDeviceInfo(int InfoId, ref int Result);

        [DllImport("coredll.dll", EntryPoint = "NLedSetDevice", SetLastError = true)]
        private static extern bool sysNLedSetDevice(int InfoId, ref NLedSettingsInfo Settings);

        [DllImport("Decoder.dll", EntryPoint = "decAimerOn", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int hhpdecAimerOn(bool On);

        /// <summary>
        /// The engine fitted in this device.
        /// </summary>
        public readonly Imager Imager;

        private bool m_Aimer;

        public Device()
        {
            Imager = new Imager();
        }

        /// <summary>
        /// Turns the aimer on or off, as AimerOn does; settable from the Device section of an
        /// EXM file.
        /// </summary>
        public bool Aimer
        {
            get { return m_Aimer; }
            set { AimerOn(value); }
        }

        public void AimerOn(bool On)
        {
            int rc = hhpdecAimerOn(On);
            if (rc != 0)
                throw new Exception(@"Error Invoking Decoder.decAimerOn : RC=" + rc);
            m_Aimer = On;
        }

        /// <summary>
        /// Sets one LED; OnTime and OffTime (microseconds) matter only when it blinks.
        /// </summary>
        public void SetLEDs(LedSelect Led, LedState State, int OnTime, int OffTime)
        {
            NLedSettingsInfo info = new NLedSettingsInfo();
            info.LedNum = (int)Led;
            info.OffOnBlink = (int)State;
            info.OnTime = OnTime;
            info.OffTime = OffTime;
            info.TotalCycleTime = OnTime + OffTime;
            if (!sysNLedSetDevice(NLED_SETTINGS_INFO_ID, ref info))
                throw new Exception(@"Error Invoking coredll.NLedSetDevice : LED=" + Led);
        }
    }
}
