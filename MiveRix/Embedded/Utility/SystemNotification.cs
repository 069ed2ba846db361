using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;

namespace MiveRix.Embedded.Utility
{
    #region BatteryManagerClass
    /// <summary>
    /// This class manages battery, power state and keyboard related notifications. 
    /// </summary>
    public class SystemNotification : IDisposable
    {
        #region Constants

        /// <summary>
        /// WAIT_OBJECT_0 is 0, so a case of WAIT_OBJECT + n means the handle at index n of the wait
        /// array.
        /// </summary>
        private const int WAIT_OBJECT = 0;
        private const int MSGQUEUE_NOPRECOMMIT = 1;

        #endregion

        #region Internal & Member Variables

        private IntPtr[] WaitOnStopOrEventNotificationPtr;
        private IntPtr[] WaitOnKillOrStart;
        private IntPtr PtrStopTheThread;
        private IntPtr PtrStartTheThread;
        private IntPtr PtrKillTheThread;
        private IntPtr MsgQPtr = IntPtr.Zero;
        private IntPtr PtrRequestPowerNotify = IntPtr.Zero;
        Thread workerThread;
        MsgQueueOptions msgQOptions;
        bool done;
        IntPtr PtrPowerKeyLockoutEvent;
        IntPtr PtrPowerKeyNotifyEvent;
        IntPtr PtrBackLightOnNotifyEvent;
        IntPtr PtrBackLightOffNotifyEvent;
        IntPtr PtrNumLockOnNotifyEvent;
        IntPtr PtrNumLockOffNotifyEvent;
        IntPtr PtrCapsLockOnNotifyEvent;
        IntPtr PtrCapsLockOffNotifyEvent;
        /// <summary>
        /// These cached states choose which event of each on/off pair the worker waits on. Start
        /// seeds them, and the worker flips them on each signal.
        /// </summary>
        bool bBackLightOn;
        bool bNumLockOn;
        bool bCapsLockOn;
        public BatteryManager BatteryManager;
        public StateManager StateManager;
        public KeyBoardManager KeyboardManager;
        /// <summary>
        /// Static, so every instance shares one set of requested broadcast types. Bits are only
        /// ever added with |=, never removed.
        /// </summary>
        private static PowerBroadcastTypes CurrentlySelected;
        private bool disposed;

        #endregion

        #region Enums/Consts/Structs

        /// <summary>
        /// Layout of the queued message: Message at offset 0, Flags at 4, Length at 8, then Length
        /// bytes of SYSTEM_POWER_STATE data from offset 12.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        internal class POWER_BROADCAST
        {
            // We marshal POWER_BROADCAST into a byte[] so we can retain
            // the Battery, and BackupBattery data at the end of the memory structure.
            // This is because the size of this memory structure is based on the
            // physical size, and required size of the battery state information.
            // What this all means is that if we marshal into a structure then we
            // do not have a way to determine the correct size of the unmanaged memory
            // so that we can marshal it correctly.
            private byte[] buffer;

            public POWER_BROADCAST(int size)
            {
                buffer = new byte[size];
            }

            // Used for marshaling
            public byte[] Data { get { return buffer; } }

            // POWER_BROADCAST fields
            public PowerBroadcastTypes Message { get { return (PowerBroadcastTypes)BitConverter.ToUInt32(buffer, 0); } }
            public PowerState Flags { get { return (PowerState)BitConverter.ToUInt32(buffer, 4); } }
            public UInt32 Length { get { return BitConverter.ToUInt32(buffer, 8); } }

            // Battery state data
            public byte[] SystemPowerState
            {
                get
                {
                    // Length comes from the message itself. Offset 12 plus Length must stay within
                    // the 1024-byte buffer, or BlockCopy throws.
                    byte[] array = new byte[Length];
                    Buffer.BlockCopy(buffer, 12, array, 0, (int)Length);
                    return array;
                }
            }
        }
        /// <summary>
        /// This object captures the data returned by SYSP_STATE and SYSP_BATTERYINFOCHANGE 
        /// notifications.
        /// 
        /// Notifications SYSP_STATE and SYSP_BATTERYINFOCHANGE return a 
        /// SYSTEM_POWER_STATE structure.  The SYSTEM_POWER_STATE structure 
        /// contains battery information that needs to be parsed.  This type
        /// wraps SYSTEM_POWER_STATE up into a more .NET friendly package.
        /// </summary>
        internal class POWER_BROADCAST_INFO
        {
            public readonly UInt32 BatteryNumLevels;
            public readonly TimeSpan BatteryLifeTime;
            public readonly TimeSpan BatteryFullLifeTime;
            public readonly TimeSpan BackupBatteryLifeTime;
            public readonly TimeSpan BackupBatteryFullLifeTime;
            public readonly BatteryManager.ACLineStatus ACLineStatus;
            public readonly BatteryManager.BatteryState BatteryFlag;
            public readonly int BatteryLifePercent;
            public readonly BatteryManager.BatteryState BackupBatteryFlag;
            public readonly int BackupBatteryLifePercent;

            // Only criterion for anyone outside of this type constructing an object is 
            // to know how to parse a SYSTEM_POWER_STATE with a BATTERY_DRIVER_MEMORY entry.
            internal POWER_BROADCAST_INFO(byte[] powerInfoData)
            {
                // Payload offsets: 0 level count, 4 life, 8 full life, 12 backup life, 16 backup
                // full life (each 4 bytes), then single bytes at 20 AC status, 21 flag, 22
                // percent, 23 backup flag, 24 backup percent.
                BatteryNumLevels = BitConverter.ToUInt32(powerInfoData, 0);

                // According to ntsdk.h and pmif.h BATTERY_FULL_LIFE_TIME_UNKNOWN == 0xFFFFFFFF
                if (BitConverter.ToUInt32(powerInfoData, 4) != UInt32.MaxValue)
                {
                    // When the value is 0xFFFFFFFF the field keeps its default TimeSpan.Zero. An
                    // unknown lifetime and a real zero therefore read the same.
                    BatteryLifeTime = TimeSpan.FromSeconds(BitConverter.ToUInt32(powerInfoData, 4));
                }

                // According to ntsdk.h and pmif.h BATTERY_FULL_LIFE_TIME_UNKNOWN == 0xFFFFFFFF
                if (BitConverter.ToUInt32(powerInfoData, 8) != UInt32.MaxValue)
                {
                    BatteryFullLifeTime = TimeSpan.FromSeconds(BitConverter.ToUInt32(powerInfoData, 8));
                }

                // According to ntsdk.h and pmif.h BATTERY_FULL_LIFE_TIME_UNKNOWN == 0xFFFFFFFF
                if (BitConverter.ToUInt32(powerInfoData, 12) != UInt32.MaxValue)
                {
                    BackupBatteryLifeTime = TimeSpan.FromSeconds(BitConverter.ToUInt32(powerInfoData, 12));
                }

                // According to ntsdk.h and pmif.h BATTERY_FULL_LIFE_TIME_UNKNOWN == 0xFFFFFFFF
                if (BitConverter.ToUInt32(powerInfoData, 16) != UInt32.MaxValue)
                {
                    BackupBatteryFullLifeTime = TimeSpan.FromSeconds(BitConverter.ToUInt32(powerInfoData, 16));
                }

                // AC status and the battery fields are single bytes, cast straight to the enums.
                // The enums can receive values outside their named members.
                ACLineStatus = (BatteryManager.ACLineStatus)powerInfoData[20];

                BatteryFlag = (BatteryManager.BatteryState)powerInfoData[21];
                BatteryLifePercent = powerInfoData[22];

                BackupBatteryFlag = (BatteryManager.BatteryState)powerInfoData[23];
                BackupBatteryLifePercent = powerInfoData[24];
            }
        }
        /// <summary>
        /// Describes the reasons as to why you got a PowerNotification.
        /// </summary>
        [Flags]
        internal enum PowerBroadcastTypes
        {
            /// <summary>
            /// PBT_TRANSITION indicates that the system has been powered
            /// either by a battery, or AC and that the system powers or 
            /// resumes due to a state change transition.  To find out the
            /// specific type of transition on Windows CE you can look at
            /// the Flags value that is returned in the POWER_BROADCAST 
            /// structure.
            /// </summary>
            Transition = 0x01,
            /// <summary>
            /// Resume indicates that the system has resumed operation
            /// after being suspended.
            /// </summary>
            Resume = 0x02,
            /// <summary>
            /// PowerStatusChange is generated when the parameters of the
            /// Power Supply changes. Note, there are no flags set for 
            /// this message.  If you so wish, you can call GetSystemPowerStatusEx2
            /// to determine the current state of the power supply.
            /// </summary>
            PowerStatusChange = 0x04,
            /// <summary>
            /// PowerInfochange indicates that the state of the system battery has changed. 
            /// There are no flags that are associated with this broadcase type.  To receive
            /// detailed information about this notification you should call
            /// RequestPowerNotification specifying SYSP_BATTERYINFOCHANGE.
            /// </summary>
            PowerInfoChange = 0x08
        }
        [StructLayoutAttribute(LayoutKind.Sequential)]
        internal struct MsgQueueOptions
        {
            public UInt32 Size;
            public UInt32 Flags;
            public UInt32 MaxMessages;
            public UInt32 MaxMessage;
            public bool ReadAccess;
        }
        /// <summary>
        /// Field order and sizes must match the native struct byte for byte. The Reserved bytes
        /// keep the following fields at their native offsets, and Marshal.SizeOf of this struct is
        /// passed as the size argument.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEM_POWER_STATUS_EX2
        {
            /// <summary>
            /// When this member is 0, the device is running on battery power. When the 
            /// process cannot determine the power status for any reason, this member is 
            /// Unknown.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte ACLineStatus;
            /// <summary>
            /// When the device is running on battery power, this member is 0. When the 
            /// process cannot determine the power status for any reason, this member is Unknown.
            /// This member will also be Unknown if there is no battery installed or if there is 
            /// no system power.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte BatteryFlag;
            /// <summary>
            /// Percentage of full battery charge remaining. If this value cannot be determined, this member 
            /// can be Unknown (the value is 255).
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte BatteryLifePercent;
            [MarshalAs(UnmanagedType.U1)]
            public byte Reserved1;
            /// <summary>
            /// Number of seconds of battery life remaining, or 0xFFFFFFFF if remaining seconds cannot be determined.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatteryLifeTime;
            /// <summary>
            /// Number of seconds of battery life when at full charge, or 0xFFFFFFFF if full lifetime cannot be determined.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatteryFullLifeTime;
            [MarshalAs(UnmanagedType.U1)]
            public byte Reserved2;
            /// <summary>
            /// When the device is running on system power, this member is 1. When the process 
            /// cannot determine the power status for any reason, this member is Unknown.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte BackupBatteryFlag;
            /// <summary>
            /// Reports how much of the system power is remaining as a percentage
            /// of full charge, or 255 if this cannot be determined.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte BackupBatteryLifePercent;
            [MarshalAs(UnmanagedType.U1)]
            public byte Reserved3;
            /// <summary>
            /// Reports the remaining system power amount in seconds of backup battery life,
            /// or 0xFFFFFFFF if it cannot determine the remaining seconds.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BackupBatteryLifeTime;
            /// <summary>
            /// Reports the full charge for the system power in seconds of battery life,
            /// or 0xFFFFFFFF if it cannot determine the full charge value.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BackupBatteryFullLifeTime;
            /// <summary>
            /// Voltage in mV of the battery, or Unknown (0xffff) if it cannot determine the voltage.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 BatteryVoltage; // mV
            /// <summary>
            /// Current in mA of the battery, if charging this value is positive; otherwise
            /// it is negative.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatteryCurrent; // mA
            /// <summary>
            /// Measured average instantaneous current in mA over the last Timeslice.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatteryAverageCurrent; // mA
            /// <summary>
            /// Measured average instantaneous current in mA over the last Timeslice if the device 
            /// had been at a user-idle state instead of suspend.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatteryAverageInterval; // mSec
            /// <summary>
            /// Actual cumulative mAhours consumed since last fully charged.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatterymAHourConsumed; // mA * Hour
            /// <summary>
            /// Relative temperature measured in 1/10 of a degree Centigrade.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BatteryTemperature; // 1/10 Celcius
            /// <summary>
            /// Backup System Power Voltage in mV.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 BackupBatteryVoltage; // mV
            /// <summary>
            /// Variable to reflect technology being used in the battery pack.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte BatteryChemistry;
        }
        /// <summary>
        /// Devices that are Windows CE may notify their subscribers of one
        /// of several state transitions.  The enumerated constants below 
        /// describe the different power states that Windows CE can transition to.
        /// </summary>
        public enum PowerState
        {
            // PowerNotifications Called from the Microsoft API
            /// <summary>
            /// PBT_TRANSITION notification indicating the system has powered on from sleep. .Microsoft
            /// </summary>
            On = 0x00010000,
            /// <summary>
            /// PBT_TRANSITION notification indicating the system has gone into a suspended state. .Microsoft
            /// </summary>
            Off = 0x00020000,
            /// <summary>
            /// PBT_TRANSITION notification indicating the system has transitioned to a critical
            /// power state.
            /// </summary>
            Critical = 0x00040000,
            /// <summary>
            /// PBT_TRANSITION notification indicating that the system is booting.
            /// </summary>
            Boot = 0x00080000,
            /// <summary>
            /// PBT_TRANSITION notification indicates that the system is waking from
            /// an idle state.
            /// </summary>
            Idle = 0x00100000,
            /// <summary>
            /// PBT_TRANSITION notification indicates that the system is being suspended.
            /// </summary>
            Suspend = 0x00200000,
            /// <summary>
            /// PBT_TRANSITION notification indicates that the system is suspended and the
            /// user is no longer present. Devices that are capable of transitioning themselves
            /// out of the suspended state should transition at this time.
            /// </summary>
            Unattended = 0x00400000,
            /// <summary>
            /// PBT_TRANSITION notification indicates that the system will be reset.
            /// </summary>
            Reset = 0x00800000,
            /// <summary>
            /// PBT_TRANSITION notification indicates that the system is waking from
            /// an user idle state.
            /// </summary>
            UserIdle = 0x01000000,
            /// <summary>
            /// PBT_TRANSITION transition is to turn on the backlight.
            /// </summary>
            BackLightOn = 0x02000000,
            /// <summary>
            /// PBT_TRANSITION notification that the device has suspended due to
            /// inactivity and is password protected.
            /// </summary>
            PasswordProtected = 0x10000000,
            /// <summary>
            /// PBT_RESUME notification indicating that the system is resuming from
            /// a suspended state.
            /// </summary>
            Resume = 0x10000001,
            /// <summary>
            /// PBT_TRANSITION is to turn down the backlight.
            /// </summary>
            BackLightOff = 0x10000002
        }

        #endregion

        #region Private Methods & P-Invokes

        /// <summary>
        /// The returned handle is what StopPowerNotifications later takes. Start replaces it on
        /// each request.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RequestPowerNotifications", CharSet = CharSet.Unicode, SetLastError = true)]
        // Power Notification Methods & Structures
        private static extern IntPtr sysRequestPowerNotifications([In] IntPtr hMsgQ, [In] PowerBroadcastTypes Flags);
        [DllImport("coredll.dll", EntryPoint = "StopPowerNotifications", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int sysStopPowerNotifications([In] IntPtr requestPowerHandle);

        [DllImport("coredll.dll", EntryPoint = "WaitForMultipleObjects", CharSet = CharSet.Unicode, SetLastError = true)]
        // WaitForMultipleObject method used by threading and messaging
        private static extern int sysWaitForMultipleObjects([In] int cObjects, [In] IntPtr[] lphObjects,
                                                            [In] bool fWaitAll, [In] UInt32 dwTimeout);

        [DllImport("coredll.dll", EntryPoint = "CreateMsgQueue", CharSet = CharSet.Unicode, SetLastError = true)]
        // Lower level messaging support methods.
        private static extern IntPtr sysCreateMsgQueue([In]string name, [In]ref MsgQueueOptions options);

        [DllImport("coredll.dll", EntryPoint = "CloseMsgQueue", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr sysCloseMsgQueue([In] IntPtr hMsgQ);

        /// <summary>
        /// The worker passes a zero timeout, so a read on an empty queue returns false at once.
        /// This ends the drain loop and goes back to waiting.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "ReadMsgQueue", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool sysReadMsgQueue([In] IntPtr hMsgQ, [Out] byte[] lpBuffer, [In] UInt32 cbBufSize, out UInt32 lpNumRead, [In] int dwTimeout, [In] ref UInt32 pdwFlags);

        [DllImport("coredll.dll", EntryPoint = "CreateEventW", CharSet = CharSet.Unicode, SetLastError = true)]
        // Lower level kernel function support methods for eventing and threading.
        private static extern IntPtr sysCreateEventW([In] IntPtr lpEventAttributes, [In] bool bManualReset,
                                                    [In] bool bInitialState, [In] string lpName);
        [DllImport("coredll.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool sysCloseHandle([In] IntPtr hObject);

        [DllImport("coredll.dll", EntryPoint = "EventModify", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool sysEventModify([In] IntPtr hEvent, [In] int state);

        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int sysWaitForSingleObject([In] IntPtr handle, [In] int timeout);

        [DllImport("coredll.dll", EntryPoint = "GetSystemPowerStatusEx2", CharSet = CharSet.Unicode, SetLastError = true)]
        // Power handling methods
        private static extern UInt32 sysGetSystemPowerStatusEx2([In][Out]ref SYSTEM_POWER_STATUS_EX2 pStatus, [In]UInt32 size, [In]bool bState);


        [DllImport("coredll.dll", EntryPoint = "GwesPowerOffSystem", SetLastError = true)]
        private static extern void sysGwesPowerOffSystem();

        [DllImport("coredll.dll", EntryPoint = "keybd_event", CharSet = CharSet.Unicode, SetLastError = true)]
        // Keyboard manager methods and structures
        private static extern void sysKeyboardEvent([In] Byte bVk, Byte bScan, [In] Int32 dwFlags, [In, Out] ref IntPtr fpCallBack);

        [DllImport("coredll.dll", EntryPoint = "GetLastError", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 sysGetLastError();

        #endregion

        #region Thread Methods & Messaging Methods

        #region ThreadRun()

        /// <summary>
        /// This method monitors the system's notification thread.  It will be
        /// invoked when the Start() method is called by the user.
        /// </summary>
        private void ThreadRun()
        {
            UInt32 lpNumRead = 0;
            UInt32 pdwFlags = 0;
            // The buffer size matches MaxMessage (1024) in the queue options set in the
            // constructor. A smaller buffer than the largest queued message would make the read
            // fail.
            POWER_BROADCAST PowerBroadCast = new POWER_BROADCAST(1024);
            // Starting at -1 means the first battery message always differs from the stored values
            // and is reported. Percent and flag are read from single bytes and are never negative.
            int LastBatteryLifePercent = -1;
            int LastBatteryFlag = -1;

            try
            {
                // The start event is created by the worker. Start and Stop test it to learn
                // whether the thread has run.
                PtrStartTheThread = sysCreateEventW(IntPtr.Zero, true, false, null);

                while (!done)
                {
                    // The order of this array fixes the indexes the switch below relies on: 0
                    // kill, 1 stop, 2 start, 3 message queue, 4 power key, 5 backlight, 6 num
                    // lock, 7 caps lock. Reordering or inserting a handle shifts every case. The
                    // array is rebuilt each pass because slots 5 to 7 watch the event for the
                    // opposite of the cached state, so after a toggle the next wait watches the
                    // other event.
                    WaitOnStopOrEventNotificationPtr = new IntPtr[] 
                    {
                        PtrKillTheThread,
                        PtrStopTheThread,
                        PtrStartTheThread,
                        MsgQPtr,
                        PtrPowerKeyNotifyEvent,
                        bBackLightOn ? PtrBackLightOffNotifyEvent : PtrBackLightOnNotifyEvent,
                        bNumLockOn ? PtrNumLockOffNotifyEvent : PtrNumLockOnNotifyEvent,
                        bCapsLockOn ? PtrCapsLockOffNotifyEvent : PtrCapsLockOnNotifyEvent
                    };
                    WaitOnKillOrStart = new IntPtr[] { PtrKillTheThread, PtrStartTheThread };

                    // Wait on stop event or notifications.  Wait returns either the event index,
                    // or notification index.  Notice that we subtact the object's position by its
                    // array's lower bound.
                    int objPos = sysWaitForMultipleObjects(WaitOnStopOrEventNotificationPtr.Length, WaitOnStopOrEventNotificationPtr, false, UInt32.MaxValue); 
                    // WaitForMultipleObjects returns WAIT_OBJECT_0 plus the index of the signalled
                    // handle. Index 3 (message queue) falls to the default case here and is
                    // handled after the switch.
                    switch (objPos)
                    {
                        case (WAIT_OBJECT + 0):  // Kill Thread
                            done = true;
                            break;
                        // A stop parks the worker in a second wait that only wakes on kill or
                        // start. While parked, no notifications of any kind are delivered.
                        case (WAIT_OBJECT + 1):    // Stop Thread or Start Thread
                            {
                                objPos = sysWaitForMultipleObjects(WaitOnKillOrStart.Length, WaitOnKillOrStart, false, UInt32.MaxValue);
                                switch (objPos)
                                {
                                    case (WAIT_OBJECT + 0):  // Kill Thread
                                        ResetEvent(PtrKillTheThread);
                                        done = true;
                                        break;
                                    case (WAIT_OBJECT + 1):    // Start Thread
                                        ResetEvent(PtrStartTheThread);
                                        break;
                                }
                            }
                            // All of these events are manual-reset, so they stay signalled until
                            // reset. Without this reset the outer wait would return index 1 again
                            // at once and park the thread a second time.
                            ResetEvent(PtrStopTheThread);
                            break;
                        // A Start while the worker runs unparked only needs its manual-reset
                        // event cleared, or every wait would return index 2 again at once.
                        case (WAIT_OBJECT + 2):  // Start Thread
                            ResetEvent(PtrStartTheThread);
                            break;
                        case (WAIT_OBJECT + 4):  // Power Key pressed
                            if (KeyboardManager.EnablePowerKeyNotification)
                            {
                                KeyBoardManager.KeyboardStateChangedEventArgs keyboardArgs = new KeyBoardManager.KeyboardStateChangedEventArgs(KeyBoardManager.KeyboardState.PowerKeyPressed);
                                KeyboardManager.OnKeyboardStateChanged(keyboardArgs);
                            }
                            break;
                        case (WAIT_OBJECT + 5):  // Back Light Event
                            // The cached state flips first so the event arguments carry the new
                            // state. On the next pass the wait array watches the opposite
                            // backlight event.
                            bBackLightOn = !bBackLightOn;
                            if (StateManager.EnableBackLightTransitionChange)
                            {
                                StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(bBackLightOn ? PowerState.BackLightOn : PowerState.BackLightOff);
                                StateManager.OnStateChanged(stateArgs);
                            }
                            break;
                        case (WAIT_OBJECT + 6):  // Num Lock Event
                            bNumLockOn = !bNumLockOn;
                            if (KeyboardManager.EnableNumLockNotification)
                            {
                                KeyBoardManager.KeyboardStateChangedEventArgs keyboardArgs = new KeyBoardManager.KeyboardStateChangedEventArgs(bNumLockOn ? KeyBoardManager.KeyboardState.NumLockOn : KeyBoardManager.KeyboardState.NumLockOff);
                                KeyboardManager.OnKeyboardStateChanged(keyboardArgs);
                            }
                            break;
                        case (WAIT_OBJECT + 7):  // Caps Lock Event
                            bCapsLockOn = !bCapsLockOn;
                            if (KeyboardManager.EnableCapLockNotification)
                            {
                                KeyBoardManager.KeyboardStateChangedEventArgs keyboardArgs = new KeyBoardManager.KeyboardStateChangedEventArgs(bCapsLockOn ? KeyBoardManager.KeyboardState.CapLockOn : KeyBoardManager.KeyboardState.CapLockOff);
                                KeyboardManager.OnKeyboardStateChanged(keyboardArgs);
                            }
                            break;
                        default:
                            break;
                    }

                    // Only the message queue carries power notifications.
                    if (objPos != (WAIT_OBJECT + 3))
                        continue;

                    // Process Event Notifications
                    while (sysReadMsgQueue(MsgQPtr, PowerBroadCast.Data, (UInt32)PowerBroadCast.Data.Length, out lpNumRead, 0, ref pdwFlags))
                    {
                        // The switch matches the whole Message value, not single bits. A message
                        // that carries several PowerBroadcastTypes bits only reaches a case
                        // written for that exact combination.
                        switch(PowerBroadCast.Message)
                        {
                            // A continue inside this switch moves on to the next queued message,
                            // not to the next outer wait.
                            case PowerBroadcastTypes.PowerInfoChange:
                                {
                                    // Only process if we are receiving battery notifications.
                                    if (!BatteryManager.EnableBatteryNotifications)
                                        continue;

                                    // SystemPowerState copies Length bytes starting at offset 12.
                                    // POWER_BROADCAST_INFO reads up to byte 24, so Length must be
                                    // at least 25. A shorter payload throws, which lands in the
                                    // outer catch and ends the worker.
                                    POWER_BROADCAST_INFO powerInfo = new POWER_BROADCAST_INFO(PowerBroadCast.SystemPowerState);
                                    BatteryManager.ACLineStatus acLineStatus = powerInfo.ACLineStatus;
                                    int batteryLifePercent = powerInfo.BatteryLifePercent;

                                    // No change from last notification, leave..
                                    if (LastBatteryFlag == (int)powerInfo.BatteryFlag && LastBatteryLifePercent == batteryLifePercent)
                                        continue;

                                    // Keep track of the last notification to throttle the number of notifications.
                                    if (LastBatteryLifePercent != batteryLifePercent)
                                        LastBatteryLifePercent = batteryLifePercent;
                                    if (LastBatteryFlag != (int)powerInfo.BatteryFlag)
                                        LastBatteryFlag = (int)powerInfo.BatteryFlag;

                                    // Unknown status is compared as a whole value. When it
                                    // matches, one event is raised and the per-bit checks below
                                    // are skipped.
                                    if (powerInfo.BatteryFlag == BatteryManager.BatteryState.UnknownStatus)
                                    {
                                        BatteryManager.BatteryChangedEventArgs batteryArgs = new BatteryManager.BatteryChangedEventArgs(acLineStatus, new BatteryManager.Battery(BatteryManager.BatteryState.UnknownStatus, batteryLifePercent));
                                        BatteryManager.OnBatteryChanged(batteryArgs);

                                        continue;
                                    }

                                    // Battery is at high level
                                    if ((powerInfo.BatteryFlag & BatteryManager.BatteryState.High) > 0)
                                    {
                                        // BatteryFlag is a bit set, so one message can raise
                                        // several events. They are raised in this order: High,
                                        // Charging, Critical, Low, NoSystemBattery. Each carries
                                        // the same AC status and percent.
                                        BatteryManager.BatteryChangedEventArgs batteryArgs = new BatteryManager.BatteryChangedEventArgs(acLineStatus, new BatteryManager.Battery(BatteryManager.BatteryState.High, batteryLifePercent));
                                        BatteryManager.OnBatteryChanged(batteryArgs);
                                    }

                                    // Charging is in progress
                                    if ((powerInfo.BatteryFlag & BatteryManager.BatteryState.Charging) > 0)
                                    {
                                        BatteryManager.BatteryChangedEventArgs batteryArgs = new BatteryManager.BatteryChangedEventArgs(acLineStatus, new BatteryManager.Battery(BatteryManager.BatteryState.Charging, batteryLifePercent));
                                        BatteryManager.OnBatteryChanged(batteryArgs);
                                    }

                                    // Battery is at critical level
                                    if ((powerInfo.BatteryFlag & BatteryManager.BatteryState.Critical) > 0)
                                    {
                                        BatteryManager.BatteryChangedEventArgs batteryArgs = new BatteryManager.BatteryChangedEventArgs(acLineStatus, new BatteryManager.Battery(BatteryManager.BatteryState.Critical, batteryLifePercent));
                                        BatteryManager.OnBatteryChanged(batteryArgs);
                                    }

                                    // Battery is at low level
                                    if ((powerInfo.BatteryFlag & BatteryManager.BatteryState.Low) > 0)
                                    {
                                        BatteryManager.BatteryChangedEventArgs batteryArgs = new BatteryManager.BatteryChangedEventArgs(acLineStatus, new BatteryManager.Battery(BatteryManager.BatteryState.Low, batteryLifePercent));
                                        BatteryManager.OnBatteryChanged(batteryArgs);
                                    }

                                    // No system battery
                                    if ((powerInfo.BatteryFlag & BatteryManager.BatteryState.NoSystemBattery) > 0)
                                    {
                                        BatteryManager.BatteryChangedEventArgs batteryArgs = new BatteryManager.BatteryChangedEventArgs(acLineStatus, new BatteryManager.Battery(BatteryManager.BatteryState.NoSystemBattery, batteryLifePercent));
                                        BatteryManager.OnBatteryChanged(batteryArgs);
                                    }
                                }
                                break;
                            case PowerBroadcastTypes.Resume:
                                if (StateManager.EnableResumeChange)
                                {
                                    StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Resume);
                                    StateManager.OnStateChanged(stateArgs);
                                }
                                break;
                            // Transition and Resume can arrive together as one value. That
                            // combination is consumed here without raising a state event.
                            case PowerBroadcastTypes.Transition | PowerBroadcastTypes.Resume:
                                break;
                            // PowerStatusChange is requested alongside PowerInfoChange but raises
                            // nothing. Battery events come only from PowerInfoChange.
                            case PowerBroadcastTypes.PowerStatusChange:
                                break;
                            case PowerBroadcastTypes.Transition:
                                // A transition's Flags can hold several bits, and each is checked
                                // on its own. One message can therefore raise several state
                                // events, in the order written here. The Resume and BackLightOff
                                // values are never used as masks; they only label event arguments.
                                if ((PowerBroadCast.Flags & PowerState.PasswordProtected) > 0)
                                {
                                    if (StateManager.EnablePasswordProtectedTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.PasswordProtected);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.UserIdle) > 0)
                                {
                                    if (StateManager.EnableUserIdleTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.UserIdle);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Reset) > 0)
                                {
                                    if (StateManager.EnableResetTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Reset);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Unattended) > 0)
                                {
                                    if (StateManager.EnableUnattendedTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Unattended);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Suspend) > 0)
                                {
                                    if (StateManager.EnableSuspendTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Suspend);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Idle) > 0)
                                {
                                    if (StateManager.EnableIdleTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Idle);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Boot) > 0)
                                {
                                    if (StateManager.EnableBootTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Boot);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Critical) > 0)
                                {
                                    if (StateManager.EnableCriticalTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Critical);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.Off) > 0)
                                {
                                    if (StateManager.EnableOffTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.Off);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }

                                if ((PowerBroadCast.Flags & PowerState.On) > 0)
                                {
                                    if (StateManager.EnableOnTransitionChange)
                                    {
                                        StateManager.StateChangedEventArgs stateArgs = new StateManager.StateChangedEventArgs(PowerState.On);
                                        StateManager.OnStateChanged(stateArgs);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Stop the message queue and dispose of the power notification handle
                sysStopPowerNotifications(PtrRequestPowerNotify);

                // This is reached only after the kill event ends the loop. Notifications are
                // stopped before the queue they write into is closed.
                PerformCleanup();
            }
            catch (Exception ex)
            {
                // Handles are released before the error is reported, so a handler that restarts
                // does not find half-closed handles. The error event is raised on the worker
                // thread, not the caller's.
                PerformCleanup();

                // Send our error notification event.
                OnNotificationError(ex);
            }
        }

        #endregion ThreadRun()
        #region StopThread()

        /// <summary>
        /// This method will call the StopEvent.
        /// </summary>
        private void StopThread()
        {
            try
            {
                SetEvent(PtrStopTheThread);
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region ShutdownThread()

        /// <summary>
        /// This method will call the KillEvent and fall through to the
        /// Dispose operation.
        /// </summary>
        private void ShutdownThread()
        {
            try
            {
                // If the kill event cannot be set, the worker cannot be told to run its own
                // cleanup, so the handles are released here on the calling thread.
                if(!SetEvent(PtrKillTheThread))
                    PerformCleanup();
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region PerformCleanup()

        /// <summary>
        /// This function performs the bulk of clean-up operations for this class.
        /// </summary>
        private void PerformCleanup()
        {
            try
            {
                // PtrPowerKeyLockoutEvent is only created in Start when power-key notification is
                // enabled. This guard keeps the reset tied to that same condition.
                if (KeyboardManager.EnablePowerKeyNotification)
                    ResetEvent(PtrPowerKeyLockoutEvent);

                sysCloseMsgQueue(MsgQPtr);
                sysCloseHandle(PtrPowerKeyNotifyEvent);
                sysCloseHandle(PtrBackLightOnNotifyEvent);
                sysCloseHandle(PtrBackLightOffNotifyEvent);
                sysCloseHandle(PtrNumLockOnNotifyEvent);
                sysCloseHandle(PtrPowerKeyLockoutEvent);
                sysCloseHandle(PtrNumLockOffNotifyEvent);
                sysCloseHandle(PtrCapsLockOnNotifyEvent);
                sysCloseHandle(PtrCapsLockOffNotifyEvent);
                sysCloseHandle(PtrStopTheThread);
                sysCloseHandle(PtrStartTheThread);
                sysCloseHandle(PtrKillTheThread);
                // Cleared so that the next Start builds a new worker and queue instead of
                // signalling the handles closed here.
                workerThread = null;
                MsgQPtr = IntPtr.Zero;
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region SetEvent(), ResetEvent(), PulseEvent()

        /// <summary>
        /// Sets a event handle
        /// </summary>
        /// <param name="hEvent"></param>
        /// <returns></returns>
        private static bool SetEvent(IntPtr hEvent)
        {
            try
            {
                // EventModify with 3 (EVENT_SET) signals the event. On a manual-reset event it
                // stays signalled until reset.
                return sysEventModify(hEvent, 3);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Resets an event handle.
        /// </summary>
        /// <param name="hEvent"></param>
        /// <returns></returns>
        private static bool ResetEvent(IntPtr hEvent)
        {
            try
            {
                // EventModify with 2 (EVENT_RESET) clears the event.
                return sysEventModify(hEvent, 2);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This will pulse an event wait that is waiting on the specified
        /// event handle.
        /// </summary>
        /// <param name="hEvent"></param>
        /// <returns></returns>
        private static bool PulseEvent(IntPtr hEvent)
        {
            try
            {
                // EventModify with 1 (EVENT_PULSE) releases current waiters and leaves the event
                // unsignalled.
                return sysEventModify(hEvent, 1);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// This class will manage certain subsystems that can be
        /// controleld by handheld applications.  Rather than instantiate
        /// this object multiple times within an application, it is better
        /// to manage it from within a single point.  The reason this class
        /// does not have a ctor to provide it with one or more events to
        /// monitor is that has a tendency to decrease coding efficiency.
        /// By this, it would then require Start() and Stop() type events
        /// to follow them to let the class know what events to listen for.
        /// </summary>
        public SystemNotification()
        {
            try
            {
                msgQOptions = new MsgQueueOptions();
                // The API reads Size to know the struct layout, so it must be filled in before the
                // call. The bool uses the default 4-byte BOOL marshaling: four UInt32 fields plus
                // 4 bytes give 20.
                msgQOptions.Size = (UInt32)Marshal.SizeOf(msgQOptions);
                // MSGQUEUE_NOPRECOMMIT lets the queue allocate message memory as needed instead of
                // reserving all of it up front.
                msgQOptions.Flags = MSGQUEUE_NOPRECOMMIT;
                msgQOptions.MaxMessages = 4;
                // MaxMessages 4 holds at most four unread messages. MaxMessage 1024 must not
                // exceed the POWER_BROADCAST buffer allocated in ThreadRun.
                msgQOptions.MaxMessage = 1024;
                // A null name gives an unnamed queue, readable only through this handle.
                msgQOptions.ReadAccess = true;
                MsgQPtr = sysCreateMsgQueue(null, ref msgQOptions);
                BatteryManager = new BatteryManager();
                StateManager = new StateManager();
                KeyboardManager = new KeyBoardManager();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This is to clean up this object in the case that
        /// the user does not call Dispose().
        /// </summary>
        ~SystemNotification()
        {
            // Dispose(false) does nothing, so a finalized instance does not stop the worker or
            // close handles. Only Dispose() or the worker's own exit releases them.
            Dispose(false);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Clean up the managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Clean up the unmanaged resources.
        /// </summary>
        /// <param name="disposing">Indicates whether to free unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    ShutdownThread();
                }
            }
            // The flag is set on every call, so a second Dispose never signals the kill event
            // again.
            disposed = true;
        }

        #endregion

        #region	NotificationErrorHandler Event

        /// <summary>
        /// This event handler delegate processes an exception from inside this 
        /// class to the outside world.  If these exceptions are NOT caught by the
        /// user's application, the thread will most likely abort.
        /// </summary>
        public delegate void NotificationErrorHandler(Object sender, Exception e);
        /// <summary>
        /// This event contains information about any exception that may 
        /// have occurred within the SystemNotification's workerThread.
        /// </summary>
        public event NotificationErrorHandler NotificationError = null;

        /// <summary>
        /// This class will throw this event up to the application when
        /// a notification exception occurs within the internal workerThread.
        /// </summary>
        /// <param name="e">Exception object</param>
        private void OnNotificationError(Exception e)
        {
            if (NotificationError != null)
                NotificationError(this, e);
        }

        #endregion

        #region AsyncNotification Methods

        /// <summary>
        /// This method allows one to begin asynchronous monitoring of events that have
        /// been selected.
        /// </summary>
        public void Start()
        {
            try
            {
                // If we are passed in either a kill or stop, we want to see if we should restart
                // the thread.  Remember, at the beginning of this method, we check to see if
                // the workerThread was created already or not.  Then we set the appropriate handle.
                if (PtrStartTheThread != IntPtr.Zero && workerThread != null)
                {
                    // Notifications are requested again only after Stop released them; the
                    // queue stays the same. CurrentlySelected is static and only built in the
                    // first-start branch. A restart re-requests the same broadcast types; enable
                    // flags changed afterwards are not re-read here.
                    if (PtrRequestPowerNotify == IntPtr.Zero)
                    {
                        PtrRequestPowerNotify = sysRequestPowerNotifications(MsgQPtr, CurrentlySelected);
                    }

                    // Set the first event object...
                    SetEvent(PtrStartTheThread);
                }
                else
                {
                    // create workerThread and set foreground execution
                    workerThread = new Thread(new ThreadStart(ThreadRun));
                    // A foreground thread keeps the process alive until it leaves ThreadRun. The
                    // thread only exits through the kill event or an exception, so Dispose is what
                    // lets the process end.
                    workerThread.IsBackground = false;

                    // PowerStatusChange and PowerInfoChange are requested together. Only
                    // PowerInfoChange produces battery events in ThreadRun.
                    if (BatteryManager.EnableBatteryNotifications)
                        CurrentlySelected |= (PowerBroadcastTypes.PowerStatusChange | PowerBroadcastTypes.PowerInfoChange);

                    if (StateManager.EnableResumeChange)
                        CurrentlySelected |= PowerBroadcastTypes.Resume;

                    // Any single transition flag requests the whole Transition broadcast.
                    // ThreadRun then filters the individual PowerState bits against their own
                    // enable flags.
                    if ( StateManager.EnableBootTransitionChange || StateManager.EnableUserIdleTransitionChange
                            || StateManager.EnableCriticalTransitionChange || StateManager.EnableIdleTransitionChange
                            || StateManager.EnableOffTransitionChange || StateManager.EnableOnTransitionChange
                            || StateManager.EnablePasswordProtectedTransitionChange || StateManager.EnableResetTransitionChange
                            || StateManager.EnableSuspendTransitionChange || StateManager.EnableUnattendedTransitionChange )
                        CurrentlySelected |= PowerBroadcastTypes.Transition;

                    if (KeyboardManager.EnablePowerKeyNotification)
                    {
                        // Named events are shared system-wide. If an event of that name already
                        // exists, CreateEvent opens it and ignores the initial-state arguments.
                        // This event is set at Start and reset again in PerformCleanup.
                        PtrPowerKeyLockoutEvent = sysCreateEventW(IntPtr.Zero, true, false, "PowerKeyLockoutEvent");
                        SetEvent(PtrPowerKeyLockoutEvent);
                    }

                    PtrKillTheThread = sysCreateEventW(IntPtr.Zero, true, false, null);
                    PtrStopTheThread = sysCreateEventW(IntPtr.Zero, true, false, null);
                    PtrPowerKeyNotifyEvent = sysCreateEventW(IntPtr.Zero, true, false, "PowerKeyNotifyEvent");
                    PtrBackLightOnNotifyEvent = sysCreateEventW(IntPtr.Zero, true, false, "BackLightOnNotifyEvent");
                    // Unlike the other notify events, the backlight-off event is created
                    // signalled. This only takes effect if no event of this name existed before.
                    PtrBackLightOffNotifyEvent = sysCreateEventW(IntPtr.Zero, true, true, "BackLightOffNotifyEvent");
                    PtrNumLockOnNotifyEvent = sysCreateEventW(IntPtr.Zero, true, false, "NumLockOnNotifyEvent");
                    PtrNumLockOffNotifyEvent = sysCreateEventW(IntPtr.Zero, true, false, "NumLockOffNotifyEvent");
                    PtrCapsLockOnNotifyEvent = sysCreateEventW(IntPtr.Zero, true, false, "CapsLockOnNotifyEvent");
                    PtrCapsLockOffNotifyEvent = sysCreateEventW(IntPtr.Zero, true, false, "CapsLockOffNotifyEvent");

                    // A zero timeout polls without blocking. WaitForSingleObject returns 0
                    // (WAIT_OBJECT_0) when the event is signalled, and IntPtr.Zero.ToInt32() is
                    // that same 0. The cached states decide which event of each pair the first
                    // wait watches.
                    bCapsLockOn = sysWaitForSingleObject(PtrCapsLockOnNotifyEvent, 0) == IntPtr.Zero.ToInt32();
                    bBackLightOn = sysWaitForSingleObject(PtrBackLightOnNotifyEvent, 0) == IntPtr.Zero.ToInt32();
                    bNumLockOn = sysWaitForSingleObject(PtrNumLockOnNotifyEvent, 0) == IntPtr.Zero.ToInt32();

                    // The worker's cleanup closed the queue of an earlier run.
                    if (MsgQPtr == IntPtr.Zero)
                        MsgQPtr = sysCreateMsgQueue(null, ref msgQOptions);

                    // Notifications are requested before the thread starts. Messages arriving in
                    // between are held in the queue and read on the first pass.
                    PtrRequestPowerNotify = sysRequestPowerNotifications(MsgQPtr, CurrentlySelected);

                    // run the thread - which begins listening for messages.
                    workerThread.Start();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method will ineffectively put the thread to sleep as it puts
        /// the event waiter's to sleep.  Note that it does not abort, suspend 
        /// or join the thread.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (PtrStartTheThread != IntPtr.Zero)
                {
                    // The stop event parks the worker. The queue it reads stays open until the
                    // worker's cleanup, since a busy worker reads and waits on it once more
                    // before it parks.
                    SetEvent(PtrStopTheThread);
                    // StopPowerNotifications releases the request handle. Zeroing it is what
                    // tells the next Start to request notifications again.
                    sysStopPowerNotifications(PtrRequestPowerNotify);
                    PtrRequestPowerNotify = IntPtr.Zero;
                }
                else
                {
                    // PtrStartTheThread is non-zero only once the worker has run. Calling Stop
                    // before that throws.
                    throw new Exception("Thread has not been started!");
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region PowerManagerMethods

        public static void SuspendDevice()
        {
            try
            {
                // This suspends the device immediately. Calls on this thread resume only after the
                // device wakes.
                sysGwesPowerOffSystem();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This method is used to determine if the device is connected
        /// to AC power or not.
        /// </summary>
        /// <returns>The AC line status of the device</returns>
        public static BatteryManager.ACLineStatus GetACLineStatus()
        {
            try
            {
                SYSTEM_POWER_STATUS_EX2 stat = new SYSTEM_POWER_STATUS_EX2();
                UInt32 size = (uint)Marshal.SizeOf(stat);

                // GetSystemPowerStatusEx2 returns 0 on failure. With SetLastError on the import,
                // Win32Exception takes its code from the last error. Passing true asks for fresh
                // values rather than cached ones.
                if (0 == sysGetSystemPowerStatusEx2(ref stat, size, true))
                    throw new Win32Exception();

                // This is a workaround since I am not sure as to what is broken 
                // in the implementation of this method for some battery types.
                if (!(stat.ACLineStatus == 1 || stat.ACLineStatus == 0 || stat.ACLineStatus == 255))
                    stat.ACLineStatus = 255;

                // Any byte other than 0, 1 or 255 was coerced to 255 above, so this cast only
                // yields those three values.
                return (BatteryManager.ACLineStatus)stat.ACLineStatus;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Percentage of full battery charge remaining. This member can be a value 
        /// in the range 0 to 100, or 255 if status is unknown.
        /// </summary>
        /// <returns>Battery Percentage</returns>
        public static int GetBatteryLife()
        {
            try
            {
                SYSTEM_POWER_STATUS_EX2 stat = new SYSTEM_POWER_STATUS_EX2();
                UInt32 size = (uint)Marshal.SizeOf(stat);

                if (0 == sysGetSystemPowerStatusEx2(ref stat, size, true))
                    throw new Win32Exception();

                // The value is 0 to 100, or 255 when the level is unknown, so callers must handle
                // 255 separately from a percentage.
                return stat.BatteryLifePercent;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This method disables the power key.  Correctly use and implementation is
        /// required. If this is not done correctly, the device can go into an infinite
        /// loop.  Please use caution with this.
        /// </summary>
        /// <param name="lockout">Flag indicating if you are enabling or disabling the lockout mechanism.</param>
        public static void EnablePowerKey(bool lockout)
        {
            try
            {
                bool result = false;
                // This opens the same named lockout event that Start creates. The local handle is
                // closed right after, but the event itself lives on while any other handle to it
                // is open.
                IntPtr hEvent = sysCreateEventW(IntPtr.Zero, true, false, "PowerKeyLockoutEvent");

                // true sets the lockout event and false resets it.
                if (lockout)
                {
                    result = SetEvent(hEvent);
                }
                else
                {
                    result = ResetEvent(hEvent);
                }

                // The handle is closed before the result is checked, so a failed set or reset does
                // not leak it.
                sysCloseHandle(hEvent);

                if (false == result)
                    throw new Win32Exception();
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region KeyboardManagerMethods

        /// <summary>
        /// This method allows one to determine the state of the
        /// handheld's number key.  If the key is 'on' then the method
        /// will return true, otherwise false.
        /// 
        /// NOTE:  This method will not work if you have not
        /// called the Start() method on the device yet.
        /// </summary>
        /// <returns></returns>
        public static bool GetNumlockKeyState()
        {
            try
            {
                bool ret = false;
                // If no other party has created this named event, this call creates a new
                // unsignalled one and the method reports off. This is why Start must run first.
                IntPtr hEvent = sysCreateEventW(IntPtr.Zero, true, false, "NumLockOnNotifyEvent");

                // A zero timeout only polls. A return of 0 means the event was signalled, so num
                // lock is on.
                if (sysWaitForSingleObject(hEvent, 0) == IntPtr.Zero.ToInt32())
                {
                    ret = true;
                }

                sysCloseHandle(hEvent);

                return ret;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This method allows one to set the state of the handheld's num key.
        /// true for 'on', false for 'off'.  
        /// 
        /// NOTE:  This method will not work if you have not
        /// called the Start() method on the device yet.
        /// </summary>
        /// <param name="state">
        /// Boolean value specifying if the state is on or not.  
        /// If value is true then key is pressed. If false then key is pressed. </param>
        public static void SetNumlockKeyState(bool state)
        {
            try
            {
                IntPtr null_ptr = IntPtr.Zero;
                // 0x90 is the Windows virtual-key code for Num Lock.
                byte VK_NUMLOCK = 0x90;

                // Only poll the state if we need to actually change it.
                if (state != GetNumlockKeyState())
                {
                    sysKeyboardEvent(VK_NUMLOCK, 0, 0x0, ref null_ptr);
                    sysKeyboardEvent(VK_NUMLOCK, 0, 0x2, ref null_ptr);
                }

                IntPtr hOnEvent = sysCreateEventW(IntPtr.Zero, true, false, "NumLockOnNotifyEvent");
                IntPtr hOffEvent = sysCreateEventW(IntPtr.Zero, true, false, "NumLockOffNotifyEvent");

                // Wait for up to three seconds for the response.
                sysWaitForSingleObject((state) ? hOnEvent : hOffEvent, 3000);

                sysCloseHandle(hOnEvent);
                sysCloseHandle(hOffEvent);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This method allows one to determine the state of the
        /// handheld's caps key.  If the key is 'on' then the method
        /// will return true, otherwise false.
        /// 
        /// NOTE:  This method will not work if you have not
        /// called the Start() method on the device yet.
        /// </summary>
        /// <returns></returns>
        public static bool GetCapslockKeyState()
        {
            try
            {
                bool ret = false;
                // This opens or creates the named caps-on event. A newly created event is
                // unsignalled, so the method reports off unless Start or the driver set it.
                IntPtr hEvent = sysCreateEventW(IntPtr.Zero, true, false, "CapsLockOnNotifyEvent");

                // A zero timeout only polls. A return of 0 means the event was signalled, so caps
                // lock is on.
                if (sysWaitForSingleObject(hEvent, 0) == IntPtr.Zero.ToInt32())
                {
                    ret = true;
                }

                sysCloseHandle(hEvent);

                return ret;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// This method allows one to set the state of the handheld's caps key.
        /// true for 'on', false for 'off'.  
        /// 
        /// NOTE:  This method will not work if you have not
        /// called the Start() method on the device yet.
        /// </summary>
        /// <param name="state">
        /// Boolean value specifying if the state is on or not.  
        /// If value is true then key is pressed. If false then key is pressed.</param>
        public static void SetCapslockKeyState(bool state)
        {
            try
            {
                IntPtr null_ptr = IntPtr.Zero;
                // 0x14 is the Windows virtual-key code for Caps Lock.
                byte VK_CAPITAL = 0x14;

                // Only poll the state if we need to actually change it.
                if (state != GetCapslockKeyState())
                {
                    // The key is sent down and then up (0x2, KEYEVENTF_KEYUP). Only a state change
                    // sends it, since each press toggles Caps Lock.
                    sysKeyboardEvent(VK_CAPITAL, 0, 0x0, ref null_ptr);
                    sysKeyboardEvent(VK_CAPITAL, 0, 0x2, ref null_ptr);
                }

                IntPtr hOnEvent = sysCreateEventW(IntPtr.Zero, true, false, "CapsLockOnNotifyEvent");
                IntPtr hOffEvent = sysCreateEventW(IntPtr.Zero, true, false, "CapsLockOffNotifyEvent");

                // Wait for up to three seconds for the response.
                sysWaitForSingleObject((state) ? hOnEvent : hOffEvent, 3000);

                sysCloseHandle(hOnEvent);
                sysCloseHandle(hOffEvent);
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
    #endregion
}
