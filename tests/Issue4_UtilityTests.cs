/*
 * Drives UtilMethods, SystemNotification and HotKey through the native libraries they call,
 * steering the device state from the test side. The constructor points both environment variables
 * into a new temporary folder, and Dispose clears them and deletes it. Each test therefore writes
 * its own device.ini through Device and reads only its own requests.log. The test also imports
 * coredll functions itself to send power messages, inject key events and create windows. Events
 * raised on other threads are collected in BlockingCollections and taken through Await with a
 * five-second limit, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using MiveRix.Embedded.Utility;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    // UtilMethods, SystemNotification and HotKey over the coredll and KernelLib stand-ins: the device
    // identity and battery come from STANDIN_DEVICE_INI, requests land in STANDIN_REQUEST_LOG.
    public class Issue4_UtilityTests : IDisposable
    {
        /// <summary>
        /// This is the key code that Press sends to produce a PowerKeyPressed event.
        /// </summary>
        private const byte VK_OFF = 0xDF;
        /// <summary>
        /// This keybd_event flag marks a key release; flags 0 means a press.
        /// </summary>
        private const int KEYEVENTF_KEYUP = 2;

        /// <summary>
        /// Takes a message code and flags and is called to produce the battery and power-state
        /// events the tests await; in the battery test it must return 1.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern int StandInPowerBroadcast(uint message, uint flags);

        [DllImport("coredll.dll")]
        private static extern void keybd_event(byte vk, byte scan, int flags, IntPtr extra);

        /// <summary>
        /// Unicode marshalling passes the class name and title as UTF-16 to the W entry point.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint exStyle, string cls, string title, uint style, int x, int y,
            int w, int h, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("coredll.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        private readonly string dir = Path.Combine(Path.GetTempPath(), "issue4-util-" + Guid.NewGuid().ToString("N"));
        private readonly string ini;
        private readonly string log;

        public Issue4_UtilityTests()
        {
            Directory.CreateDirectory(dir);
            ini = Path.Combine(dir, "device.ini");
            log = Path.Combine(dir, "requests.log");
            Environment.SetEnvironmentVariable("STANDIN_DEVICE_INI", ini);
            Environment.SetEnvironmentVariable("STANDIN_REQUEST_LOG", log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_DEVICE_INI", null);
            Environment.SetEnvironmentVariable("STANDIN_REQUEST_LOG", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Replaces the whole ini file; with no lines it leaves an empty file, so no device value
        /// is present.
        /// </summary>
        private void Device(params string[] lines)
        {
            File.WriteAllLines(ini, lines);
        }

        /// <summary>
        /// Sends a full keystroke: key down without flags, then key up with KEYEVENTF_KEYUP.
        /// </summary>
        private static void Press(byte vk)
        {
            keybd_event(vk, 0, 0, IntPtr.Zero);
            keybd_event(vk, 0, KEYEVENTF_KEYUP, IntPtr.Zero);
        }

        /// <summary>
        /// TryTake waits at most 5000 ms, so the assertion fails with its message when no event
        /// arrives in time.
        /// </summary>
        private static T Await<T>(BlockingCollection<T> queue)
        {
            T item;
            Assert.True(queue.TryTake(out item, 5000), "no event within 5 s");
            return item;
        }

        [Fact]
        public void UtilMethods_reports_the_device_identity_from_the_HAL()
        {
            // The serial number is padded with spaces that GetSerialNumber trims. The kernel
            // version joins the major number, the minor number padded to two digits, and the
            // suffix, so 5, 3 and b read as 5.03b.
            Device("SerialNumberEx=  21345B0042  ", "PartNumberEx=7850-0E0-5412", "ModelNumber=7850",
                "KernelMajorVersion=5", "KernelMinorVersion=3", "KernelSuffixVersion=b", "KernelDate=11/03/2011",
                "ScannerType=12", "TouchpanelType=1", "KeyboardType=2");

            Assert.Equal("21345B0042", UtilMethods.GetSerialNumber());
            Assert.Equal("7850-0E0-5412", UtilMethods.GetPartNumber());
            Assert.Equal("7850", UtilMethods.GetModelNumber());
            Assert.Equal("5.03b", UtilMethods.GetKernelVersion());
            Assert.Equal("11/03/2011", UtilMethods.GetKernelDate());
            Assert.Equal(UtilMethods.ScannerType.N5603, UtilMethods.GetScannerType());
            Assert.True(UtilMethods.IsTouchPanel());
            Assert.Equal(UtilMethods.KeyboardType.Key56, UtilMethods.GetKeyboardType());
        }

        [Fact]
        public void Serial_and_part_numbers_fall_back_to_the_short_HAL_values_when_the_extended_ones_are_missing()
        {
            // Only the short keys are present, so with the extended values missing the short ones
            // are returned.
            Device("SerialNumber=S100", "PartNumber=P200");

            Assert.Equal("S100", UtilMethods.GetSerialNumber());
            Assert.Equal("P200", UtilMethods.GetPartNumber());

            // With nothing in the file the serial number is empty, not null.
            Device();
            Assert.Equal(string.Empty, UtilMethods.GetSerialNumber());
        }

        [Fact]
        public void IsAlreadyRunning_finds_the_top_window_of_a_program_with_that_title()
        {
            Assert.False(UtilMethods.IsAlreadyRunning("Issue4 Scanner"));
            // A top-level window with this title makes IsAlreadyRunning true for that title, while
            // any other title stays false.
            IntPtr form = CreateWindowExW(0, "#NETCF_AGL_BASE_", "Issue4 Scanner", 0, 0, 0, 240, 320,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            try
            {
                Assert.True(UtilMethods.IsAlreadyRunning("Issue4 Scanner"));
                Assert.False(UtilMethods.IsAlreadyRunning("Issue4 Other"));
            }
            finally
            {
                // The window is destroyed in finally so no later test finds the title still open.
                DestroyWindow(form);
            }
        }

        [Fact]
        public void Resets_and_power_requests_reach_the_HAL_and_are_recorded_not_carried_out()
        {
            UtilMethods.EnableSerialPower(true);
            UtilMethods.WarmReset();
            UtilMethods.ColdReboot();
            UtilMethods.FactoryReset();
            UtilMethods.SuspendDevice();

            // Each log line carries one request after its first space; everything up to that space
            // is dropped before comparing.
            string[] requests = Array.ConvertAll(File.ReadAllLines(log), l => l.Substring(l.IndexOf(' ') + 1));
            // The requests appear in call order, one line each, and SuspendDevice is logged as
            // GwesPowerOffSystem.
            Assert.Equal(new[] { "KernelIoControl Serial5VEnable", "KernelIoControl WarmReset", "KernelIoControl ColdBoot",
                "KernelIoControl FactoryReset", "GwesPowerOffSystem" }, requests);
        }

        [Fact]
        public void Static_battery_and_lock_key_calls_read_the_device_state()
        {
            Device("ACLineStatus=0", "BatteryFlag=2", "BatteryLifePercent=31");
            Assert.Equal(BatteryManager.ACLineStatus.Offline, SystemNotification.GetACLineStatus());
            Assert.Equal(31, SystemNotification.GetBatteryLife());

            // Only 0, 1 and 255 are AC line values; anything else reads as Unknown.
            Device("ACLineStatus=7");
            Assert.Equal(BatteryManager.ACLineStatus.Unknown, SystemNotification.GetACLineStatus());

            // Each lock-key setter is read back through its getter.
            SystemNotification.SetNumlockKeyState(true);
            Assert.True(SystemNotification.GetNumlockKeyState());
            SystemNotification.SetNumlockKeyState(false);
            Assert.False(SystemNotification.GetNumlockKeyState());
            SystemNotification.SetCapslockKeyState(false);
            Assert.False(SystemNotification.GetCapslockKeyState());
        }

        [Fact]
        public void SystemNotification_raises_battery_state_and_keyboard_events_and_Dispose_ends_its_thread()
        {
            Device("ACLineStatus=1", "BatteryFlag=9", "BatteryLifePercent=80");
            // Caps Lock and Num Lock are forced off before Start, so each later toggle in the test
            // is a real change that raises an event.
            SystemNotification.SetCapslockKeyState(false);
            SystemNotification notification = new SystemNotification();
            BlockingCollection<string> events = new BlockingCollection<string>();
            // Each kind of notification is enabled on its own; the next test shows that kinds left
            // disabled raise nothing.
            notification.BatteryManager.EnableBatteryNotifications = true;
            notification.StateManager.EnableSuspendTransitionChange = true;
            notification.StateManager.EnableResumeChange = true;
            notification.KeyboardManager.EnablePowerKeyNotification = true;
            notification.KeyboardManager.EnableCapLockNotification = true;
            notification.KeyboardManager.EnableNumLockNotification = true;
            SystemNotification.SetNumlockKeyState(false);
            notification.BatteryManager.BatteryChanged += (s, e) =>
                events.Add(e.ACLineStatus + " " + e.Battery.State + " " + e.Battery.LifePercent);
            notification.StateManager.StateChanged += (s, e) => events.Add(e.CurrentState.ToString());
            notification.KeyboardManager.KeyboardStateChanged += (s, e) => events.Add(e.CurrentKeyState.ToString());
            notification.NotificationError += (s, e) => events.Add("error " + e.Message);
            notification.Start();
            // The private workerThread is read through reflection so the test can check that the
            // thread ends after Dispose; renaming the field breaks this line.
            Thread worker = (Thread)typeof(SystemNotification)
                .GetField("workerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notification);
            try
            {
                // BatteryFlag 9 is High and Charging: one event for each.
                Assert.Equal(1, StandInPowerBroadcast(0x08, 0));
                Assert.Equal("Online High 80", Await(events));
                Assert.Equal("Online Charging 80", Await(events));

                // The suspend flag sent with the message comes back as the current state Suspend,
                // and the following message as Resume.
                StandInPowerBroadcast(0x01, (uint)SystemNotification.PowerState.Suspend);
                Assert.Equal("Suspend", Await(events));
                StandInPowerBroadcast(0x02, 0);
                Assert.Equal("Resume", Await(events));

                // Power key, Caps Lock and Num Lock changes each raise one keyboard event, named
                // by the new state.
                Press(VK_OFF);
                Assert.Equal("PowerKeyPressed", Await(events));
                SystemNotification.SetCapslockKeyState(true);
                Assert.Equal("CapLockOn", Await(events));
                SystemNotification.SetCapslockKeyState(false);
                Assert.Equal("CapLockOff", Await(events));
                // One event per toggle: the rest would be left in the queue (checked after Dispose).
                for (int i = 0; i < 20; i++)
                {
                    SystemNotification.SetNumlockKeyState(true);
                    Assert.Equal("NumLockOn", Await(events));
                    SystemNotification.SetNumlockKeyState(false);
                    Assert.Equal("NumLockOff", Await(events));
                }
            }
            finally
            {
                notification.Dispose();
            }
            // The thread must end within five seconds of Dispose, and no event may be left over,
            // which catches any toggle reported twice.
            Assert.True(worker.Join(5000), "the notification thread still runs after Dispose");
            Assert.Equal(0, events.Count);
        }

        [Fact]
        public void Notifications_left_disabled_raise_nothing()
        {
            Device("ACLineStatus=1", "BatteryFlag=1", "BatteryLifePercent=50");
            SystemNotification notification = new SystemNotification();
            BlockingCollection<string> events = new BlockingCollection<string>();
            // Only the suspend transition is enabled here, so the battery message and the power
            // key must pass without an event.
            notification.StateManager.EnableSuspendTransitionChange = true;
            notification.BatteryManager.BatteryChanged += (s, e) => events.Add("battery");
            notification.StateManager.StateChanged += (s, e) => events.Add(e.CurrentState.ToString());
            notification.KeyboardManager.KeyboardStateChanged += (s, e) => events.Add(e.CurrentKeyState.ToString());
            notification.Start();
            try
            {
                StandInPowerBroadcast(0x08, 0);
                // Idle combined with Suspend is still reported as Suspend.
                StandInPowerBroadcast(0x01, (uint)(SystemNotification.PowerState.Idle | SystemNotification.PowerState.Suspend));
                Press(VK_OFF);
                Assert.Equal("Suspend", Await(events));
                string extra;
                Assert.False(events.TryTake(out extra, 300), "unexpected event " + extra);
            }
            finally
            {
                notification.Dispose();
            }
        }

        [Fact]
        public void SystemNotification_keeps_working_after_a_second_Start_a_handler_error_and_a_Stop_while_busy()
        {
            SystemNotification notification = new SystemNotification();
            BlockingCollection<string> events = new BlockingCollection<string>();
            ManualResetEvent release = new ManualResetEvent(false);
            // The fail and hold flags steer the handler from the test: fail makes it throw after
            // recording its event, and hold makes it block until release is set.
            bool fail = false, hold = false;
            Thread worker = null;
            notification.StateManager.EnableSuspendTransitionChange = true;
            notification.StateManager.StateChanged += (s, e) =>
            {
                // Read first, so each call acts on what the test set before its event.
                bool failNow = fail, holdNow = hold;
                events.Add(e.CurrentState.ToString());
                if (holdNow)
                    release.WaitOne();
                if (failNow)
                    throw new InvalidOperationException("handler failed");
            };
            notification.NotificationError += (s, e) => events.Add("error " + e.Message);
            notification.Start();
            try
            {
                StandInPowerBroadcast(0x01, (uint)SystemNotification.PowerState.Suspend);
                Assert.Equal("Suspend", Await(events));
                // A second Start while the worker runs must leave delivery working, so the next
                // broadcast is still answered.
                notification.Start();
                StandInPowerBroadcast(0x01, (uint)SystemNotification.PowerState.Suspend);
                Assert.Equal("Suspend", Await(events));

                // The worker ends through the handler's error; Start monitors again.
                fail = true;
                StandInPowerBroadcast(0x01, (uint)SystemNotification.PowerState.Suspend);
                Assert.Equal("Suspend", Await(events));
                // The handler's exception reaches NotificationError with its message, after its
                // event was recorded.
                Assert.Equal("error handler failed", Await(events));
                fail = false;
                notification.Start();
                StandInPowerBroadcast(0x01, (uint)SystemNotification.PowerState.Suspend);
                Assert.Equal("Suspend", Await(events));

                // Stop while the worker is still in a handler: it parks, and Dispose ends it.
                worker = (Thread)typeof(SystemNotification)
                    .GetField("workerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notification);
                hold = true;
                StandInPowerBroadcast(0x01, (uint)SystemNotification.PowerState.Suspend);
                Assert.Equal("Suspend", Await(events));
                // Stop is called while the worker is blocked inside the handler.
                notification.Stop();
            }
            finally
            {
                // Release must be set before Dispose so the parked handler can return; otherwise
                // the worker stays in WaitOne and the join below fails.
                release.Set();
                notification.Dispose();
            }
            Assert.True(worker.Join(5000), "the notification thread still runs after Stop and Dispose");
        }

        [Fact]
        public void HotKey_reports_one_KeyDown_per_press_and_a_KeyUp_on_release()
        {
            HotKey hotKey = new HotKey();
            BlockingCollection<HotKey.HotKeyStates> states = new BlockingCollection<HotKey.HotKeyStates>();
            hotKey.HotKeyEvent += (s, e) => states.Add(e.HotKeyState);
            // Passing true registers key 42 for hot-key events; the same call with false
            // unregisters it.
            hotKey.RegisterHotKey(42, true);
            try
            {
                HotKey.HotKeyStates extra;
                keybd_event(42, 0, 0, IntPtr.Zero);
                Assert.Equal(HotKey.HotKeyStates.KeyDown, Await(states));
                // The key repeats while held: no second KeyDown.
                keybd_event(42, 0, 0, IntPtr.Zero);
                Assert.False(states.TryTake(out extra, 300), "unexpected " + extra);
                keybd_event(42, 0, KEYEVENTF_KEYUP, IntPtr.Zero);
                Assert.Equal(HotKey.HotKeyStates.KeyUp, Await(states));

                // After unregistering, a full press raises nothing.
                hotKey.RegisterHotKey(42, false);
                Press(42);
                Assert.False(states.TryTake(out extra, 300), "event after unregistering: " + extra);
            }
            finally
            {
                hotKey.Dispose();
            }
        }

        /// <summary>
        /// Used only to check whether a hook for a window handle and id still remains.
        /// </summary>
        [DllImport("KernelLib.dll")]
        private static extern bool UnregisterKeyboardHook(IntPtr hwnd, int id);

        [Fact]
        public void HotKey_Dispose_releases_its_keyboard_hook()
        {
            HotKey hotKey = new HotKey();
            hotKey.RegisterHotKey(42, true);
            // The private oAsyncMessageWindow holds the window the hook belongs to, and its handle
            // is read before Dispose.
            object window = typeof(HotKey).GetField("oAsyncMessageWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hotKey);
            IntPtr hwnd = (IntPtr)window.GetType().GetProperty("Hwnd").GetValue(window, null);
            hotKey.Dispose();
            // Unregistering id 0 for that handle after Dispose must fail, which shows that Dispose
            // already removed the hook.
            Assert.False(UnregisterKeyboardHook(hwnd, 0), "the hook outlived its window");
        }
    }
}
