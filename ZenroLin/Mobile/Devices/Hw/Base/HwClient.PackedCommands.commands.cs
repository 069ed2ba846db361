/*
 * Locates, starts and health-checks the separate hardware provider executable and asks it for its
 * process id over the loopback link. ServiceRun works on the static peripheralProcess handle. It
 * reuses a provider that answers, attaches to one already running, and otherwise launches the exe
 * and polls it until it replies. Each probe builds a short-lived HwClient, which starts its own
 * reader thread, and disposes it afterwards. The constructor also sets the static exe name that
 * every later launch uses.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    using ZenroLin.Exceptions;
    using ZenroLin.Mobile.Configuration;
    using ZenroLin.Mobile.Devices.Hw.Base.packets;

    public partial class HwClient
    {
        /// <summary> Get or Start Hw Client Process </summary>
        /// <param name="clientBaseName">Client Exe Name</param>
        public HwClient(string clientBaseName)
        {
            /// Passing null sets us to use the default provider name
            if (string.IsNullOrEmpty(clientBaseName))
            {
                // An empty argument falls back to the configured device assembly, then to the exe
                // name already stored in the static field.
                clientBaseName = AppConfig.DeviceAssembly;
            }

            /// Dont know the provider name, but we have default
            if (string.IsNullOrEmpty(clientBaseName) && string.IsNullOrEmpty(clientBaseExeName))
            {
                throw new System.Data.NoNullAllowedException("provider name cannot be null/empty");
            }

            /// No provider name: keep the default
            if (string.IsNullOrEmpty(clientBaseName))
            {
                clientBaseName = clientBaseExeName;
            }

            /// Default name
            clientBaseName = clientBaseName.Trim();
            // A name that already ends in .exe is kept as given. Otherwise ChangeExtension
            // replaces the last extension, so "Scanner" and "Scanner.dll" both become
            // "Scanner.Hw.exe".
            if (clientBaseName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                // The static field is shared by all instances, so the last constructor call
                // decides which exe ServiceRun launches.
                clientBaseExeName = clientBaseName;
            }
            else
            {
                clientBaseExeName = Path.ChangeExtension(clientBaseName, ".Hw.exe");
            }

            /// Start Client Thread 
            this.ThreadStart();
        }

        /// <summary> Is Service Running </summary>
        /// <returns>True if service started</returns>
        public static bool ServiceRun()
        {
            /// 1. Client Process Missing => Start
            var start = new Func<bool>(() =>
            {
                // The busy form stays on screen for the whole launch and the up to 40 s wait, and
                // is hidden again before the lambda returns.
                ShowBusy(true);

                /// Cleanup Existing
                if (peripheralProcess != null)
                {
                    peripheralProcess.Dispose();
                    peripheralProcess = null;
                }

                if (peripheralProcess == null)
                {
                    // The exe is looked for in the directory of the assembly that holds HwClient,
                    // and that directory is also the working directory.
                    var processLocation = Path.GetDirectoryName(
                        typeof(HwClient).Assembly.ManifestModule.FullyQualifiedName);
                    var processIn = Path.Combine(processLocation, clientBaseExeName);
                    peripheralProcess =
                        new Process { StartInfo = new ProcessStartInfo { Arguments = string.Empty, FileName = processIn, UseShellExecute = true, Verb = string.Empty, WorkingDirectory = processLocation } };

                    HwClient client = null;

                    try
                    {
                        var started = peripheralProcess.Start();
                        if (!started)
                        {
                            peripheralProcess.Dispose();
                            peripheralProcess = null;
                        }

                        var processId = 0;

                        /// Check if service process id is ok
                        client = new HwClient(string.Empty);
                        var dt = DateTime.Now;
                        // Polls once a second. A reply of any process id counts as success, and
                        // the loop ends as soon as one arrives.
                        while (!client.cmdGetProcessId(out processId, true))
                        {
                            Thread.Sleep(1000);

                            /// 40s wait for provider process
                            if ((DateTime.Now - dt).TotalSeconds > 40)
                            {
                                /// No answer: not started
                                if (peripheralProcess != null)
                                {
                                    peripheralProcess.Dispose();
                                    peripheralProcess = null;
                                }
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        /// Exceptions during startup should be of little worry
                        /// Cleanup
                        if (peripheralProcess != null)
                        {
                            peripheralProcess.Dispose();
                            peripheralProcess = null;
                        }
                    }
                    finally
                    {
                        if (client != null)
                        {
                            // Disposing the probe client releases its reader thread and socket
                            // whether the launch succeeded or not.
                            client.Dispose();
                        }
                    }
                }
                ShowBusy(false);
                // Success means a process handle survived: Start did not fail, there was no
                // exception and there was no 40 s timeout.
                return peripheralProcess != null;
            });

            /// 2. Client Process Available => Check Health
            if (peripheralProcess == null)
            {
                /// Get if  Client Process is Running
                HwClient client = null;
                try
                {
                    client = new HwClient(string.Empty);
                    var processId = 0;
                    // A provider launched by an earlier run or another host answers here, and the
                    // code attaches to it by id instead of starting a second one.
                    if (client.cmdGetProcessId(out processId, true))
                    {
                        peripheralProcess = Process.GetProcessById(processId);
                    }
                }
                finally
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
            }

            /// Peripheral Client Not Running
            if (peripheralProcess == null)
            {
                /// Start service....
                return start();
            }

            /// Peripheral Client Running => Check Process Id
            var processIdGot = 0;
            HwClient client2 = null;
            try
            {
                client2 = new HwClient(string.Empty);
                // Even a tracked process must answer a fresh process-id query; silence leads to a
                // relaunch.
                if (!client2.cmdGetProcessId(out processIdGot, true))
                {
                    /// start service....
                    return start();
                }
            }
            finally
            {
                if (client2 != null)
                {
                    client2.Dispose();
                }
            }

            /// Help with memory management
            if (peripheralProcess.HasExited)
            {
                peripheralProcess.Dispose();
                peripheralProcess = null;

                /// start service....
                return start();
            }
            /// All seems to be in order
            return true;
        }

        /// <summary> Display busy UI </summary>
        static void ShowBusy(bool visible)
        {
            try
            {
                if (visible)
                {
                    /// Setup screen
                    if (frmLoading == null)
                    {
                        // The form is built once, full screen, borderless and topmost, and later
                        // calls only toggle Visible.
                        frmLoading = new Form { TopMost = true, FormBorderStyle = FormBorderStyle.None, WindowState = FormWindowState.Maximized };
                        var lblLoading = new Label { Parent = frmLoading, Dock = DockStyle.Fill, Text = "Loading Hardware Driver..." };
                        lblLoading.Font = new System.Drawing.Font(lblLoading.Font.Name, 12f, System.Drawing.FontStyle.Bold);
                        frmLoading.Show();
                        frmLoading.Refresh();
                    }

                    /// Show
                    frmLoading.Visible = true;
                    // Pumps the message queue so the form paints even though the caller goes on to
                    // block the UI thread.
                    Application.DoEvents();
                }
                else
                {
                    /// form not used
                    if (frmLoading == null)
                    {
                        return;
                    }

                    /// hide
                    frmLoading.Visible = false;
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        protected bool cmdGetProcessId(out int processId, bool inStartup)
        {
            // -1 is left in processId whenever the method returns false.
            processId = -1;

            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(inStartup))
                {
                    var packetOut = new pktProcessId();
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    // The reply is taken as the first queued packet within timeoutDefault seconds;
                    // a packet of another type makes the cast null, which counts as no answer.
                    var pktReceived = this.ConnectionWaitReply(this.timeoutDefault) as pktProcessId;
                    if (pktReceived == null)
                    {
                        return false;
                    }
                    processId = pktReceived.ProcessId;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

            return false;
        }
    }
}
