/*
 * Relays battery and AC-line changes to subscribers through the BatteryChanged event. The
 * constructor and OnBatteryChanged are internal, so only code in this assembly can create the
 * manager and raise the event. Each raise carries the AC status and a read-only Battery snapshot.
 * EnableBatteryNotifications is only stored here; OnBatteryChanged does not read it.
 */
using System;

namespace MiveRix.Embedded.Utility
{
    /// <summary>
    /// Carries battery and AC-line changes from SystemNotification to subscribers.
    /// </summary>
    public class BatteryManager
    {
        /// <summary>
        /// AC line status as the power manager reports it.
        /// </summary>
        public enum ACLineStatus
        {
            Offline = 0x00,
            Online = 0x01,
            Unknown = 0xFF
        }

        /// <summary>
        /// Battery flags as the power manager reports them; one event is raised per flag set.
        /// </summary>
        [Flags]
        public enum BatteryState
        {
            /// <summary>
            /// The members are single bits that can combine, for example Low | Charging gives 0x0A.
            /// UnknownStatus is 0xFF, which sets all of the bits, so a value equal to UnknownStatus
            /// passes a HasFlag test for every other member.
            /// </summary>
            High = 0x01,
            Low = 0x02,
            Critical = 0x04,
            Charging = 0x08,
            NoSystemBattery = 0x80,
            UnknownStatus = 0xFF
        }

        public class Battery
        {
            /// <summary>
            /// Both fields are set once by the internal constructor, so subscribers cannot change a
            /// snapshot.
            /// </summary>
            private readonly BatteryState mState;
            private readonly int mLifePercent;

            internal Battery(BatteryState state, int lifePercent)
            {
                mState = state;
                mLifePercent = lifePercent;
            }

            public BatteryState State { get { return mState; } }

            public int LifePercent { get { return mLifePercent; } }
        }

        public class BatteryChangedEventArgs : EventArgs
        {
            private readonly ACLineStatus mACLineStatus;
            private readonly Battery mBattery;

            internal BatteryChangedEventArgs(ACLineStatus acLineStatus, Battery battery)
            {
                mACLineStatus = acLineStatus;
                mBattery = battery;
            }

            public ACLineStatus ACLineStatus { get { return mACLineStatus; } }

            public Battery Battery { get { return mBattery; } }
        }

        public delegate void BatteryChangedEventHandler(object sender, BatteryChangedEventArgs e);

        public event BatteryChangedEventHandler BatteryChanged;

        internal BatteryManager()
        {
        }

        internal void OnBatteryChanged(BatteryChangedEventArgs e)
        {
            // The handler is copied before the null check, so a subscriber leaving on another
            // thread between the check and the call cannot cause a NullReferenceException.
            // Handlers run synchronously on the caller's thread.
            BatteryChangedEventHandler handler = BatteryChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private bool mEnableBatteryNotifications;

        public bool EnableBatteryNotifications
        {
            get { return mEnableBatteryNotifications; }
            set { mEnableBatteryNotifications = value; }
        }
    }
}
