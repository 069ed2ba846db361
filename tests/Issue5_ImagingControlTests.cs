/*
 * Tests host an ImagingUserControl on a real Form and pump its messages by hand. Private fields
 * (trackbar, scrollbar, source rectangle, focus point, hot key) are read by reflection to check
 * zoom, scrolling, file rules, trigger-key capture and AutoCapture polling. Exceptions thrown on
 * the UI thread arrive through Application.ThreadException and are collected, so a test can assert
 * on them instead of crashing. Show must run before any control call, because it creates the
 * control, sets EnableScrollbars and shows the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MiveRix.Embedded.Imaging;
using MiveRix.Embedded.Utility;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    // The imaging control on a form under Xvfb, over the imgapi.dll stand-in.
    public class Issue5_ImagingControlTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "issue5-ctl-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The list gathers exceptions raised during message pumping, such as the painting failure
        /// asserted in the first test.
        /// </summary>
        private readonly List<Exception> uiErrors = new List<Exception>();
        private readonly Form form = new Form();
        /// <summary>
        /// Stays null until Show creates the control.
        /// </summary>
        private ImagingUserControl control;

        public Issue5_ImagingControlTests()
        {
            Directory.CreateDirectory(dir);
            // Application.ThreadException is static, so it is attached here and detached in
            // Dispose; otherwise later tests would report into this instance's list.
            Application.ThreadException += OnUiError;
        }

        public void Dispose()
        {
            // Disposing the form also disposes the controls added to it.
            form.Dispose();
            Application.ThreadException -= OnUiError;
            Directory.Delete(dir, true);
        }

        private void OnUiError(object sender, ThreadExceptionEventArgs e)
        {
            uiErrors.Add(e.Exception);
        }

        /// <summary>
        /// The 320x240 client area is the view that the zoom sizes are based on, for example
        /// 288x216 after one zoom step. The 200 ms pump lets creation and layout messages run
        /// before the test calls the control.
        /// </summary>
        private void Show(bool scrollbars)
        {
            control = new ImagingUserControl();
            control.EnableScrollbars = scrollbars;
            form.ClientSize = new Size(320, 240);
            form.Controls.Add(control);
            form.Show();
            Pump(200);
        }

        /// <summary>
        /// With no Application.Run on the test thread, posted messages, timers and hot-key messages
        /// are handled only here. The do-while runs at least one DoEvents pass even for 0 ms, with
        /// a 5 ms sleep between passes.
        /// </summary>
        private static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (DateTime.Now < end);
        }

        private T Field<T>(string name)
        {
            // GetField returns null for an unknown name, so a renamed field fails here with a
            // NullReferenceException.
            return (T)typeof(ImagingUserControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        /// <summary>
        /// GDI+ cannot create a Graphics on an indexed pixel format, so the picture is drawn at 24
        /// bits and then cloned into the requested format before saving.
        /// </summary>
        private string MakeFile(string name, PixelFormat format, ImageFormat type)
        {
            string file = Path.Combine(dir, name);
            using (Bitmap b = new Bitmap(640, 480, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(Color.Gray);
                using (Bitmap c = b.Clone(new Rectangle(0, 0, 640, 480), format))
                    c.Save(file, type);
            }
            return file;
        }

        [Fact]
        public void A_loaded_file_zooms_and_scrolls_while_painting_fails_on_the_host()
        {
            Show(false);
            control.LoadFile(MakeFile("c.png", PixelFormat.Format24bppRgb, ImageFormat.Png), ImageAssembly.ImageFormats.Png);
            using (Image loaded = control.GetImage())
                Assert.Equal(new Size(640, 480), loaded.Size);

            // The zoom trackbar and horizontal scrollbar are the control's private children, read
            // directly to check their values.
            TrackBar zoom = Field<TrackBar>("oTrackbar");
            ScrollBar across = Field<ScrollBar>("oHscroll");
            control.ZoomReset(); // Mono's TrackBar starts at 0, below its Minimum of 1
            // Two steps in from the reset value 1 give 3.
            control.Zoom(ImagingUserControl.Magnification.In);
            control.Zoom(ImagingUserControl.Magnification.In);
            Assert.Equal(3, zoom.Value);
            // At zoom 3 the source rectangle is 512x384, four fifths of 640x480.
            Assert.Equal(new Size(512, 384), Field<Rectangle>("srcRect").Size);

            int before = across.Value;
            // A large step to the right moves the scrollbar by 5, and the focus point's X follows
            // the scrollbar value.
            control.Scroll(ImagingUserControl.ScrollDirection.Right, ImagingUserControl.ScrollChange.Large);
            Assert.Equal(before + 5, across.Value);
            Assert.Equal(across.Value, Field<Point>("pointOfFocus").X);

            // Zoomed right out the whole image is in view, so there is nothing to scroll.
            control.ZoomReset();
            control.Scroll(ImagingUserControl.ScrollDirection.Right, ImagingUserControl.ScrollChange.Small);
            // 320 is half of 640, the image centre, and scrolling leaves it there.
            Assert.Equal(320, Field<Point>("pointOfFocus").X);

            // Off the device OnPaint draws the placeholder through the 16-bit back buffer: libgdiplus refuses it.
            control.Refresh();
            Pump(50);
            // Refresh paints at once; the failure comes back through ThreadException into
            // uiErrors.
            Assert.Contains(uiErrors, e => e is OutOfMemoryException);
        }

        [Fact]
        public void LoadFile_with_scrollbars_shown_refuses_only_a_24_bit_bitmap()
        {
            Show(true);
            // A 24-bit BMP is refused with a message naming it.
            ImageException refused = Assert.Throws<ImageException>(() => control.LoadFile(MakeFile("c24.bmp", PixelFormat.Format24bppRgb, ImageFormat.Bmp), ImageAssembly.ImageFormats.Bmp));
            Assert.Contains("24 bit BMP", refused.Message);

            // A 24-bit PNG loads with scrollbars shown, so the refusal depends on the BMP format.
            control.LoadFile(MakeFile("c8.png", PixelFormat.Format24bppRgb, ImageFormat.Png), ImageAssembly.ImageFormats.Png);
            control.SetImageColorDepth(ImageAssembly.ColorDepth.Color_256); // off the device: no conversion
            // The sixteen-colour dither leaves a 4-bit image, so the BMP saved and reloaded next
            // is not a 24-bit one and is accepted.
            control.DitherAlgorithm(ImageAssembly.ImageDither.SixteenColor);
            control.SaveFile(Path.Combine(dir, "c4.bmp"), ImageAssembly.ImageFormats.Bmp, 0);
            control.LoadFile(Path.Combine(dir, "c4.bmp"), ImageAssembly.ImageFormats.Bmp);
            Assert.Equal(4, control.GetImageBitCount());
        }

        [Fact]
        public void Scaling_a_loaded_image_zooms_within_its_new_size()
        {
            Show(false);
            control.ZoomReset(); // before any image: nothing to size yet
            control.LoadFile(MakeFile("s.png", PixelFormat.Format24bppRgb, ImageFormat.Png), ImageAssembly.ImageFormats.Png);
            // Halving gives 320x240, so the next zoom step works from that size, not the file's
            // 640x480.
            control.Scale(50);
            control.Zoom(ImagingUserControl.Magnification.In);
            Assert.Equal(new Size(288, 216), Field<Rectangle>("srcRect").Size); // 9/10 of 320x240
        }

        /// <summary>
        /// keybd_event injects key presses; flag 0 is a key-down and 2 (KEYEVENTF_KEYUP) a key-up.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern void keybd_event(byte vk, byte scan, int flags, IntPtr extra);

        [Fact]
        public void The_trigger_key_with_scrollbars_shown_previews_then_reports_the_full_capture()
        {
            Show(true);
            List<ImageAssembly.ImageEventArgs> full = new List<ImageAssembly.ImageEventArgs>();
            control.ImageEvent += delegate(object s, ImageAssembly.ImageEventArgs e) { full.Add(e); };
            // The hot key object is private to the control and is reached through reflection.
            HotKey hotKey = Field<HotKey>("oHotKey");
            hotKey.RegisterHotKey(42, true); // as the TriggerKey setter does on the device
            try
            {
                // Pressing the key starts previewing, seen as AutoCapture turning true.
                keybd_event(42, 0, 0, IntPtr.Zero);
                Pump(200);
                Assert.True(control.AutoCapture, "the trigger key started no preview");
                // Releasing the key stops previewing and produces one full capture, reported
                // through ImageEvent.
                keybd_event(42, 0, 2, IntPtr.Zero);
                Pump(200);
                Assert.False(control.AutoCapture);
                // Off the device there is no capture buffer: the failed capture still reaches the host.
                Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, Assert.Single(full).ImageException.ResultCode);
            }
            finally
            {
                // Unregistering in finally leaves no registered key behind when an assertion
                // fails.
                hotKey.RegisterHotKey(42, false);
            }
        }

        [Fact]
        public void AutoCapture_polls_previews_that_fail_without_a_capture_buffer()
        {
            Show(false);
            List<ImageAssembly.ImageEventArgs> previews = new List<ImageAssembly.ImageEventArgs>();
            control.PreviewEvent += delegate(object s, ImageAssembly.ImageEventArgs e) { previews.Add(e); };

            // Previews are produced only while the pump runs, so AutoCapture stays on for 100 ms
            // of pumping.
            control.AutoCapture = true;
            Pump(100);
            control.AutoCapture = false;
            // The count taken just after switching off, compared after a second pump, shows that
            // polling stops.
            int seen = previews.Count;
            Pump(100);

            Assert.True(seen > 0);
            Assert.Equal(seen, previews.Count);
            Assert.All(previews, e => Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, e.ImageException.ResultCode));
        }

        [Fact]
        public void A_program_showing_the_control_ends_after_its_form_closes()
        {
            // Off Windows CE the control never disposes its HotKey window; the program must end all the same.
            Issue2Programs.CompileAndRunToEnd("Issue5ShowControl", "class P { static void Main() { var f = new System.Windows.Forms.Form(); " +
                "f.Controls.Add(new MiveRix.Embedded.Imaging.ImagingUserControl()); f.Shown += (s, e) => f.Close(); " +
                "System.Windows.Forms.Application.Run(f); } }",
                "-r:ZenroLin.Mobile.Library.dll -r:System.Windows.Forms -r:System.Drawing");
        }
    }
}
