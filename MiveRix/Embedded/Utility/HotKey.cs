/*
 * Turns a single key into down and up notifications for subscribers. The constructor creates a
 * message window and listens for the messages it receives. RegisterHotKey stores the key code and
 * asks the native library to bind that key to the window's handle under id 0, or to unbind it.
 * Each WM_HOTKEY the window receives triggers a poll of the key's live state, and HotKeyEvent is
 * raised only when that state differs from the last one reported. Dispose releases the binding and
 * then the window.
 */
namespace MiveRix.Embedded.Utility
{
    using System;
    using System.Runtime.InteropServices;

    public class HotKey : IDisposable
    {
        public enum HotKeyStates
        {
            KeyDown = 0,
            KeyUp = 1
        }

        #region Variable Declarations

        #region Private Integers

        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Every registration and unregistration uses this same id, so one instance addresses a
        /// single binding at a time.
        /// </summary>
        private const int m_HotKeyId = 0;

        #endregion

        #region Private AsyncMessageWindows

        private AsyncMessageWindow oAsyncMessageWindow;
        
        #endregion

        #region Private ints

        /// <summary>
        /// The key code polled with GetAsyncKeyState when a WM_HOTKEY arrives. RegisterHotKey sets
        /// it, and it stays 0 until then.
        /// </summary>
        private int m_ScanKey = 0;

        #endregion

        #region Private HotKeyEventArgs

        /// <summary>
        /// Holds the arguments of the most recent event raised, replaced by a new object on each
        /// transition.
        /// </summary>
        private HotKeyEventArgs HotKeyData;

        #endregion

        #region private events

        #region HotKeyEventHandler

        public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);

        #endregion

        #region HotKeyEvent

        public event HotKeyEventHandler HotKeyEvent;

        #endregion

        #endregion

        #region HotKeyEventArgs

        public class HotKeyEventArgs : EventArgs
        {
            #region Local Variables

            private readonly HotKeyStates m_HotKeyState;

            #endregion

            #region Constructor

            internal HotKeyEventArgs(HotKeyStates HotKeyState)
            {
                this.m_HotKeyState = HotKeyState;
            }

            #endregion

            #region HotKeyState

            public HotKeyStates HotKeyState
            {
                get { return this.m_HotKeyState; }
            }

            #endregion
        }
        #endregion

        #endregion

        #region Events

        #region OnHotKeyEvent

        /// <summary>
        /// Derived classes can override this to intercept notifications. The null check skips
        /// raising the event when nobody has subscribed.
        /// </summary>
        protected virtual void OnHotKeyEvent(HotKeyEventArgs e)
        {
            if (this.HotKeyEvent != null)
            {
                this.HotKeyEvent(this, e);
            }
        }

        #endregion

        #endregion

        #region Properties

        #region Private

        /// <summary>
        /// Starts at KeyUp, so the first poll that finds the key up raises nothing and the first
        /// one that finds it down raises KeyDown.
        /// </summary>
        private HotKeyStates m_LastHotKeyState = HotKeyStates.KeyUp;

        #endregion

        #region Public

        #region LastHotKeyState

        /// <summary>
        /// Reports the state of the most recent transition without polling the key.
        /// </summary>
        public HotKeyStates LastHotKeyState
        {
            get { return this.m_LastHotKeyState; }
        }

        #endregion

        #endregion

        #endregion

        #region PInvoke Signatures

        /// <summary>
        /// Used only to read the live state of the registered key. Presses themselves are detected
        /// through WM_HOTKEY messages.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetAsyncKeyState",
            CharSet = CharSet.Unicode, SetLastError = true)]
        static private extern short sysGetAsyncKeyState([In] int vKey);

        [DllImport("KernelLib.dll", EntryPoint = "RegisterKeyboardHook",
            CharSet = CharSet.Unicode, SetLastError = true)]
        static private extern bool lanletixRegisterKeyboardHook(IntPtr hEventWnd, Int32 id, UInt32 vk);

        [DllImport("KernelLib.dll", EntryPoint = "UnregisterKeyboardHook",
            CharSet = CharSet.Unicode, SetLastError = true)]
        static private extern bool lanletixUnregisterKeyboardHook(IntPtr hEventWnd, Int32 id);
        #endregion

        #region Code

        #region Constructor

        /// <summary>
        /// Subscribing here means messages are handled from construction on, even before any key is
        /// registered.
        /// </summary>
        public HotKey()
        {
            try
            {
                oAsyncMessageWindow = new AsyncMessageWindow();
                oAsyncMessageWindow.MessageReceived +=
                    new AsyncMessageWindow.MessageReceivedEventHandler(oAsyncMessageWindow_MessageReceived);
            }
            catch (Exception)
            {
                
                throw;
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Passing true runs the unbinding and the window disposal in Dispose(bool).
        /// SuppressFinalize then stops the finalizer from calling Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion

        #region Destructor

        ~HotKey()
        {
            this.Dispose(false);
        }

        #endregion

        #region Dispose(bool Disposing)

        protected virtual void Dispose(bool Disposing)
        {
            try
            {
                // The message window is managed, so it is disposed only on an explicit Dispose and
                // not from the finalizer. Its keyboard hook is released first.
                if (Disposing == true)
                {
                    lanletixUnregisterKeyboardHook(this.oAsyncMessageWindow.Hwnd, m_HotKeyId);
                    this.oAsyncMessageWindow.Dispose();
                }
            }
            catch (Exception)
            {
                
                throw;
            }
        }
        #endregion

        #region oAsyncMessageWindow_MessageReceived

        /// <summary>
        /// Example: while the key is held, several WM_HOTKEY messages may arrive. The first one
        /// finds the key down with KeyUp recorded and raises KeyDown. The later ones find KeyDown
        /// already recorded and return. The first message after release finds the key up and raises
        /// KeyUp. Any other message number is ignored.
        /// </summary>
        void oAsyncMessageWindow_MessageReceived(object sender, AsyncMessageWindow.MessageReceivedEventArgs e)
        {
            try
            {
                switch (e.ReceivedMessage.Msg)
                {
                    case WM_HOTKEY:
                        // GetAsyncKeyState sets the high bit of its result while the key is down,
                        // so a negative value reads as -1 (down) and any other as 0 (up).
                        switch (sysGetAsyncKeyState(this.m_ScanKey) < 0 ? -1 : 0)
                        {
                         
                            // The key is currently down.
                            case -1:
                                // Repeated down readings are dropped here, so subscribers see one
                                // KeyDown per press.
                                if (this.m_LastHotKeyState == HotKeyStates.KeyDown)
                                {
                                    return;
                                }

                                this.m_LastHotKeyState = HotKeyStates.KeyDown;
                                this.HotKeyData = new HotKeyEventArgs(this.m_LastHotKeyState);
                                this.OnHotKeyEvent(this.HotKeyData);
                                break;

                            case 0:
                                // Likewise, an up reading with KeyUp already recorded raises
                                // nothing.
                                if (this.m_LastHotKeyState == HotKeyStates.KeyUp)
                                {
                                    return;
                                }

                                this.m_LastHotKeyState = HotKeyStates.KeyUp;

                                this.HotKeyData = new HotKeyEventArgs(this.m_LastHotKeyState);
                                this.OnHotKeyEvent(this.HotKeyData);
                                break;
                        }
                        break;
                }
            }
            catch (Exception)
            {
                
                throw;
            }
        }
        #endregion

        #region RegisterHotKey
        /// <summary>
        /// Passing true binds ScanKey to the window under id 0. Passing false unbinds id 0 whatever
        /// key is passed, though ScanKey is still stored and later polled.
        /// </summary>
        public void RegisterHotKey(int ScanKey, bool State)
        {
            try
            {
                this.m_ScanKey = ScanKey;
                if (State == true)
                {
                    // The unchecked cast keeps all 32 bits, so a negative ScanKey reaches the
                    // native call as a large unsigned value; for example, -1 becomes 4294967295.
                    lanletixRegisterKeyboardHook(this.oAsyncMessageWindow.Hwnd, m_HotKeyId, 
                        (UInt32) this.m_ScanKey);
                }
                else
                {
                    lanletixUnregisterKeyboardHook(oAsyncMessageWindow.Hwnd, m_HotKeyId);
                }
            }
            catch (Exception)
            {
                
                throw;
            }
        }
        #endregion

        #endregion
    }
}
