using System;
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
namespace MiveRix.Embedded.Utility
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Carries power, caps-lock and num-lock changes to subscribers; the enable flags only store
    /// preferences and are not read in this class.
    /// </summary>
    public class KeyBoardManager
    {
        /// <summary>
        /// Lock keys report on and off as separate values; the power key has only a pressed value.
        /// </summary>
        public enum KeyboardState
        {
            PowerKeyPressed = 0,
            CapLockOn = 1,
            CapLockOff = 2,
            NumLockOn = 3,
            NumLockOff = 4
        }


        public delegate void KeyboardStateChangedEventHandler(Object sender ,KeyboardStateChangedEventArgs e);
        public class KeyboardStateChangedEventArgs : EventArgs
        {
            readonly KeyboardState mKeyboardState;

            /// <summary>
            /// Only the assembly can create the args, so subscribers receive states but cannot
            /// raise events themselves.
            /// </summary>
            internal KeyboardStateChangedEventArgs(KeyboardState state)
            {
                mKeyboardState = state;
            }
            public KeyboardState CurrentKeyState { get { return mKeyboardState; } }
        }

        public event KeyboardStateChangedEventHandler KeyboardStateChanged;

        internal KeyBoardManager()
        {
        }

        /// <summary>
        /// Raising with no subscribers is a no-op; the handler is checked and invoked without a
        /// local copy, so it must not be unsubscribed concurrently.
        /// </summary>
        internal void OnKeyboardStateChanged(KeyboardStateChangedEventArgs e)
        {
            if (KeyboardStateChanged != null)
                KeyboardStateChanged(this, e);
        }
        /// <summary>
        /// All notifications start disabled until a caller opts in.
        /// </summary>
        private bool mEnablePowerKey = false;
        private bool mEnableNumLock = false;
        private bool mEnableCapLock = false;

        public bool EnablePowerKeyNotification
        {
            get { return mEnablePowerKey; }
            set { mEnablePowerKey = value; }
        }

        public bool EnableNumLockNotification
        {
            get { return mEnableNumLock; }
            set { mEnableNumLock = value; }
        }

        public bool EnableCapLockNotification
        {
            get { return mEnableCapLock; }
            set { mEnableCapLock = value; }
        }

    }
}
