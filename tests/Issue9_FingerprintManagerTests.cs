/*
 * Tests the process-wide fingerprint manager singleton end to end. Each test points
 * FINGERPRINT_IMAGE at its own temporary BMP, sets callbacks and template flags, then starts a
 * scan and waits on an event for the callback it expects. Because every test shares one manager
 * instance, the constructor resets its settings and Dispose stops scanning and clears the
 * callbacks. Startup output is captured only once, by the first test to run, and is reused by
 * every test after it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using AlriLor.FingerprintManager;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    /// <summary>
    /// The fingerprint manager (008) as a caller uses it, through FingerprintManager.Instance: it
    /// finds the file reader plug-in in bin/ and drives the unlicensed engine stand-ins there.
    /// The finger is the BMP named by FINGERPRINT_IMAGE.
    /// </summary>
    public class Issue9_FingerprintManagerTests : IDisposable
    {
        // The manager is made once per process: what it logs while it starts is kept here.
        static readonly Lazy<string> startLog = new Lazy<string>(() =>
        {
            // Standard error is swapped for a StringWriter so that whatever the manager prints
            // while it is first built can be read back.
            var saved = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                // Only the first access builds the manager, so the log holds its startup output
                // only if this runs before anything else touches Instance.
                var unused = FingerprintManager.Instance;
            }
            finally
            {
                // Restored in finally so a failing constructor does not leave standard error
                // redirected for the rest of the run.
                Console.SetError(saved);
            }
            return log.ToString();
        });

        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own file name and
        /// cannot read another test's finger.
        /// </summary>
        readonly string bmp = Path.Combine(Path.GetTempPath(), "issue9-finger-" + Guid.NewGuid().ToString("N") + ".bmp");
        readonly FingerprintManager manager;

        public Issue9_FingerprintManagerTests()
        {
            // Forcing the lazy value here ensures the manager is first created under the
            // redirected error stream, whichever test runs first.
            Assert.NotNull(startLog.Value);
            manager = FingerprintManager.Instance;
            // These settings persist on the shared instance, so every test resets them before
            // changing them.
            manager.TimeoutInSeconds = 5;
            manager.TemplateAnsi = false;
            manager.TemplateIso = false;
            Environment.SetEnvironmentVariable("FINGERPRINT_IMAGE", bmp);
        }

        /// <summary>
        /// Scanning is stopped before the callbacks are cleared, so a scan still running cannot
        /// call into a test that has already finished.
        /// </summary>
        public void Dispose()
        {
            manager.StopScanning();
            manager.OnFingerprintScanned = null;
            manager.OnTimeoutOrFail = null;
            manager.OnAnsiTemplate = null;
            manager.OnIsoTemplate = null;
            // Some tests never create the file; File.Delete does nothing when the file does not
            // exist.
            File.Delete(bmp);
        }

        void PlaceFinger(int width, int height)
        {
            using (var finger = new Bitmap(width, height))
                finger.Save(bmp, ImageFormat.Bmp);
        }

        [Fact]
        public void Instance_reads_the_hardware_id_and_the_engine_reports_the_missing_licence()
        {
            // Reads the expected id from /etc/machine-id, trimmed, and falls back to the machine
            // name when that file is absent.
            string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            Assert.Equal(machineId, manager.InnovatricsHardwareId);
            Assert.Contains("Innovatrics HW Id : " + machineId + ", Init result IENGINE_E_BADLICENSE", startLog.Value);
            Assert.False(manager.TemaplteEngineStarted);
        }

        [Fact]
        public void StartScanning_hands_the_readers_image_to_OnFingerprintScanned()
        {
            PlaceFinger(24, 16);
            byte[] image = null;
            int width = 0, height = 0;
            var scanned = new ManualResetEvent(false);
            manager.OnFingerprintScanned = (i, w, h) => { image = i; width = w; height = h; scanned.Set(); };

            Assert.True(manager.StartScanning());
            // The ten-second limit makes a missing callback fail the test instead of hanging it.
            Assert.True(scanned.WaitOne(10000));
            Assert.True(manager.StopScanning());
            // The callback receives the whole BMP file, header included, not just the decoded
            // pixels.
            Assert.Equal(File.ReadAllBytes(bmp), image);
            Assert.Equal(24, width);
            Assert.Equal(16, height);
        }

        [Fact]
        public void With_templates_on_extraction_is_refused_unlicensed_and_the_image_still_arrives()
        {
            PlaceFinger(24, 16);
            manager.TemplateAnsi = true;
            manager.TemplateIso = true;
            int templates = 0;
            manager.OnAnsiTemplate = t => templates++;
            manager.OnIsoTemplate = t => templates++;
            var scanned = new ManualResetEvent(false);
            manager.OnFingerprintScanned = (i, w, h) => scanned.Set();

            Assert.True(manager.StartScanning());
            Assert.True(scanned.WaitOne(10000));
            // Neither template callback fires, and both extraction times stay at zero, because the
            // engine rejected the licence.
            Assert.Equal(0, templates);
            Assert.Equal(TimeSpan.Zero, manager.AnsiExtractionTime);
            Assert.Equal(TimeSpan.Zero, manager.IsoExtractionTime);
        }

        [Fact]
        public void OnTimeoutOrFail_after_the_managers_timeout_when_the_reader_has_no_image()
        {
            // The reader has the default 30 s unless the manager passes its timeout on.
            manager.TimeoutInSeconds = 1;
            bool scanned = false;
            manager.OnFingerprintScanned = (i, w, h) => scanned = true;
            var failed = new ManualResetEvent(false);
            manager.OnTimeoutOrFail = () => failed.Set();

            // No finger is placed here, so the file does not exist and the one-second manager
            // timeout should fire well within the ten-second wait.
            Assert.True(manager.StartScanning());
            Assert.True(failed.WaitOne(10000));
            Assert.False(scanned);
        }

        [Fact]
        public void TamplateMatch_gives_the_engines_refusal_as_score_minus_one()
        {
            var template = new byte[64];
            int score;
            // Identical templates still fail to match, and the score is -1 rather than a real
            // comparison result.
            Assert.False(manager.TamplateMatchAnsi(template, template, 30, out score));
            Assert.Equal(-1, score);
            Assert.False(manager.TamplateMatchIso(template, template, 30, out score));
            Assert.Equal(-1, score);
        }

        [Fact]
        public void Information_names_the_reader_found_in_bin()
        {
            Assert.Equal("File fingerprint reader", manager.Information);
        }

        [Fact]
        public void Finger_Name_names_each_finger_and_falls_back_past_the_last()
        {
            Assert.Equal("Not Defined", FingerprintTemplateNames.Finger_Name(EFingerTemplateFingerID.NOT_DEFINED));
            Assert.Equal("Right Thumb", FingerprintTemplateNames.Finger_Name(EFingerTemplateFingerID.RIGHT_THUMB));
            Assert.Equal("Left Ring", FingerprintTemplateNames.Finger_Name(EFingerTemplateFingerID.LEFT_RING_FINGER));
            Assert.Equal("Left Little", FingerprintTemplateNames.Finger_Name(EFingerTemplateFingerID.LEFT_LITTLE_FINGER));
            // The value 11 is cast past the last defined finger and falls back to the same name as
            // NOT_DEFINED.
            Assert.Equal("Not Defined", FingerprintTemplateNames.Finger_Name((EFingerTemplateFingerID)11));
        }
    }
}
