using System;

namespace MiveRix.Embedded.Utility
{
	/// <summary>
	/// This class provides notification of key strokes
	/// such as power key, caps lock state, and num lock state.
	/// </summary>
	/// <remarks>
	/// This class need only be instantiated one time.
	/// Carries power, caps-lock and num-lock changes to subscribers; the enable flags only store
	/// preferences and are not read in this class.
	/// </remarks>
	public partial class KeyBoardManager
	{

		/// <summary>
		/// Defines the state of various keyboard keys.
		/// </summary>
		/// <remarks>The KeyboardState enum defines the state of
		/// various keyboard keys such as CapLockOn, and PowerKeyPressed.
		/// to get the actual key state, query this member of the
		/// KeyboardStateChangedEventArgs.</remarks>
		public enum KeyboardState
		{
			/// <summary>
			/// Indicates that the power key has been pressed.
			/// </summary>
			PowerKeyPressed,
			/// <summary>
			/// Indicates the capslock key is in the on State.
			/// </summary>
			CapLockOn,
			/// <summary>
			/// Indicates the capslock key is in the off state.
			/// </summary>
			CapLockOff,
			/// <summary>
			/// Indicates the numlock key is in the on state.
			/// </summary>
			NumLockOn,
			/// <summary>
			/// Indicates the numlock key is in the off state.
			/// </summary>
			NumLockOff
		}

        /// <summary>
        /// Provides data for the KeyboardStateChanged Event.
        /// </summary>
        public class KeyboardStateChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Readonly and set once in the constructor, so a handler cannot alter the state seen
            /// by handlers invoked later on the same event.
            /// </summary>
            private readonly KeyboardState mKeyboardState;

            /// <summary>
            /// Internal constructor that takes a KeyboardState Enum.
            /// </summary>
            /// <param name="state">
            /// An Instance Of the KeyboardState Enum which defines the current State of
            /// the keyboard which changed the state.
            /// </param>
            internal KeyboardStateChangedEventArgs(KeyboardState state)
            {
                mKeyboardState = state;
            }

            /// <summary>
            /// Returns the current key state.
            /// </summary>
            public KeyboardState CurrentKeyState
            {
                get
                {
                    return mKeyboardState;
                }
            }
        }

        /// <summary>
        /// KeyboardStateChangedEventHandler defines the type of the event
        /// delegate which will handle the keyboardstatechanged event.
        /// </summary>
        public delegate void KeyboardStateChangedEventHandler(object sender, KeyboardStateChangedEventArgs e);

		/// <summary>
		/// Internal so that only this assembly creates the instance; callers outside share that one
		/// instance instead of building their own.
		/// </summary>
		internal KeyBoardManager()
		{
		}

		/// <summary>
		/// Multi Cast event for keyboard state change events.
		/// </summary>
		public event KeyboardStateChangedEventHandler KeyboardStateChanged;


		/// <summary>
		/// Raises the <b>KeyboardStateChanged</b> event.
		/// </summary>
		/// <param name="e">The <see cref="KeyboardStateChangedEventArgs">KeyboardStateChangedEventArgs</see> containing the event data.</param>
		internal void OnKeyboardStateChanged(KeyboardStateChangedEventArgs e)
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// between the null check and the call cannot leave a null to invoke.
			KeyboardStateChangedEventHandler handler = KeyboardStateChanged;
			// With no subscribers the event is null, so the notice is simply dropped and nothing
			// is raised.
			if(handler != null)
			{
				handler(this, e);
			}
		}

	    /// <summary>
		/// Accessor function indicating that the state of power key presses should be trapped.
		/// </summary>
		public bool EnablePowerKeyNotification
		{
			get
			{
				return mEnablePowerKey;
			}
			set
			{
				// Only the flag is stored here; nothing in this class reads it before raising the
				// event, so the check is left to whoever calls OnKeyboardStateChanged.
				mEnablePowerKey = value;				
			}
		}


		/// <summary>
		/// Accessor function indicating that the state of NumLock notification should be trapped.
		/// </summary>
		/// <remarks>If numlock toggles in between the point after hooking in and the moment after
		/// setting this property to true, the first notification may not occur.</remarks>
		public bool EnableNumLockNotification
		{
			get
			{
				return mEnableNumLock;
			}
			set
			{
				// Setting the flag does not report the current lock state, which is why the first
				// toggle can be missed, as the remarks say.
				mEnableNumLock = value;
			}
		}
		

		/// <summary>
		/// Accessor function indicating that the state of CapLock notification should be trapped.
		/// </summary>
		/// <remarks>If CapLock toggles in between the point after hooking in and the moment after
		/// setting this property to true, the first notification may not occur.</remarks>
		public bool EnableCapLockNotification
		{
			get
			{
				return mEnableCapLock;
			}
			set
			{
				mEnableCapLock = value;
			}
		}


		/// <summary>
		/// All three flags start false, so no notice of any kind is wanted until a caller turns it
		/// on.
		/// </summary>
		private bool mEnablePowerKey;
		private bool mEnableNumLock;
		private bool mEnableCapLock;


    }
}
