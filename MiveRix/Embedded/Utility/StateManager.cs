/*
 * Relays power state transitions to subscribers as StateChanged events carrying a
 * SystemNotification.PowerState. The constructor and OnStateChanged are internal, so only code in
 * this assembly can create the manager and raise its event. The twelve Enable flags are plain
 * stored booleans, each false until set. OnStateChanged raises the event without reading any of
 * them, so any filtering depends on the code that calls it.
 */
using System;

namespace MiveRix.Embedded.Utility
{
    /// <summary>
    /// Carries power state transitions from SystemNotification to subscribers; each Enable flag
    /// chooses whether that transition is reported.
    /// </summary>
    public class StateManager
    {
        public class StateChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The state is fixed at construction, so every handler in one raise sees the same
            /// value.
            /// </summary>
            private readonly SystemNotification.PowerState mPowerState;

            internal StateChangedEventArgs(SystemNotification.PowerState state)
            {
                mPowerState = state;
            }

            public SystemNotification.PowerState CurrentState { get { return mPowerState; } }
        }

        public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);

        public event StateChangedEventHandler StateChanged;

        internal StateManager()
        {
        }

        internal void OnStateChanged(StateChangedEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a NullReferenceException.
            StateChangedEventHandler handler = StateChanged;
            if (handler != null)
            {
                // Handlers run in subscription order on the raising thread. An exception from one
                // handler stops the handlers after it and passes up to the caller of
                // OnStateChanged.
                handler(this, e);
            }
        }

        /// <summary>
        /// Like every flag below, this starts false, and its setter only stores the value; it has
        /// no side effects and raises no event.
        /// </summary>
        private bool mEnableBackLightTransitionChange;

        public bool EnableBackLightTransitionChange
        {
            get { return mEnableBackLightTransitionChange; }
            set { mEnableBackLightTransitionChange = value; }
        }

        private bool mEnableBootTransitionChange;

        public bool EnableBootTransitionChange
        {
            get { return mEnableBootTransitionChange; }
            set { mEnableBootTransitionChange = value; }
        }

        private bool mEnableCriticalTransitionChange;

        public bool EnableCriticalTransitionChange
        {
            get { return mEnableCriticalTransitionChange; }
            set { mEnableCriticalTransitionChange = value; }
        }

        private bool mEnableIdleTransitionChange;

        public bool EnableIdleTransitionChange
        {
            get { return mEnableIdleTransitionChange; }
            set { mEnableIdleTransitionChange = value; }
        }

        private bool mEnableOffTransitionChange;

        public bool EnableOffTransitionChange
        {
            get { return mEnableOffTransitionChange; }
            set { mEnableOffTransitionChange = value; }
        }

        private bool mEnableOnTransitionChange;

        public bool EnableOnTransitionChange
        {
            get { return mEnableOnTransitionChange; }
            set { mEnableOnTransitionChange = value; }
        }

        private bool mEnablePasswordProtectedTransitionChange;

        public bool EnablePasswordProtectedTransitionChange
        {
            get { return mEnablePasswordProtectedTransitionChange; }
            set { mEnablePasswordProtectedTransitionChange = value; }
        }

        private bool mEnableResetTransitionChange;

        public bool EnableResetTransitionChange
        {
            get { return mEnableResetTransitionChange; }
            set { mEnableResetTransitionChange = value; }
        }

        /// <summary>
        /// Unlike its neighbours, this flag's name has no Transition in it; code setting it must
        /// use EnableResumeChange as written.
        /// </summary>
        private bool mEnableResumeChange;

        public bool EnableResumeChange
        {
            get { return mEnableResumeChange; }
            set { mEnableResumeChange = value; }
        }

        private bool mEnableSuspendTransitionChange;

        public bool EnableSuspendTransitionChange
        {
            get { return mEnableSuspendTransitionChange; }
            set { mEnableSuspendTransitionChange = value; }
        }

        private bool mEnableUnattendedTransitionChange;

        public bool EnableUnattendedTransitionChange
        {
            get { return mEnableUnattendedTransitionChange; }
            set { mEnableUnattendedTransitionChange = value; }
        }

        private bool mEnableUserIdleTransitionChange;

        public bool EnableUserIdleTransitionChange
        {
            get { return mEnableUserIdleTransitionChange; }
            set { mEnableUserIdleTransitionChange = value; }
        }
    }
}
