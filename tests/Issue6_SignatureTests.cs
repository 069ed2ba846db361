/*
 * Drives a SignatureControl hosted on a real WinForms form by sending synthetic X11 button and
 * motion events straight to the control's window. It then checks the stored segments, validity,
 * raw and vector formats, saved images and property ranges. The constructor gives each test a
 * fresh form, control and temporary folder, and Dispose removes them. Mouse sends one event and
 * pumps the message loop so the control handles it before the next call, and Stroke chains a
 * press, motions and a release into one stroke. Raw builds the binary layout that GetRawData,
 * SetRawData and the vector file are compared against.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MiveRix.Embedded.SignatureUserControl;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    // The signature control on a form under Xvfb; the pen is the mouse, driven through the X server.
    public class Issue6_SignatureTests : IDisposable
    {
        /// <summary>
        /// A folder unique to this instance through the GUID, so files saved by one test never meet
        /// another's; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "issue6-sig-" + Guid.NewGuid().ToString("N"));
        private readonly Form form;
        private readonly SignatureControl sig;

        public Issue6_SignatureTests()
        {
            Directory.CreateDirectory(dir);
            form = new Form();
            form.ClientSize = new Size(320, 200);
            // The control covers 300 by 150 pixels at (10,10), and these are the sizes GetRawData,
            // SaveImage and the upside-down mapping report back.
            sig = new SignatureControl(new Rectangle(10, 10, 300, 150));
            form.Controls.Add(sig);
            form.Show();
            // Lets the form show and the control's window exist before any X event is addressed to
            // its handle.
            Pump(200);
        }

        public void Dispose()
        {
            // Disposing the form also disposes the signature control it contains.
            form.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Runs the WinForms message loop for about ms milliseconds; the do-while processes events
        /// at least once, even for a zero wait.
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

        #region Mouse through the X server
        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, long[] xevent);
        [DllImport("libX11")]
        private static extern int XFlush(IntPtr display);

        /// <summary>
        /// Opened on the first Mouse call and shared by every test instance from then on; nothing
        /// here closes it.
        /// </summary>
        private static IntPtr display;
        /// <summary>
        /// Xlib event type codes, and the Button1 bit of an event's state field.
        /// </summary>
        private const int ButtonPress = 4, ButtonRelease = 5, MotionNotify = 6, Button1Mask = 1 << 8;

        // An XButtonEvent / XMotionEvent (same layout up to 'state') at x,y of the control's window.
        private void Mouse(int type, int x, int y)
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);
            // 24 longs is the size of Xlib's XEvent union on a 64-bit system; with 8-byte slots,
            // slot 0 is the type, 3 the display, 4 the window, 8 x and y, 10 state plus button,
            // and 11 same_screen.
            long[] ev = new long[24];
            ev[0] = type;
            ev[3] = display.ToInt64();
            ev[4] = sig.Handle.ToInt64();
            // x fills the low 32 bits and y the high 32 bits, so (20,30) becomes 20 | 30 << 32;
            // the uint cast keeps a negative x from spilling into y's half.
            ev[8] = (uint)x | ((long)y << 32);
            // The state shows Button1 held for motion and release but not for the press, because X
            // reports the state from before the event; the high half is button 1 for press and
            // release and stays 0 for motion, where that byte is is_hint.
            ev[10] = (type == ButtonPress ? 0 : Button1Mask) | (type == MotionNotify ? 0 : 1L << 32);
            ev[11] = 1;
            // XSendEvent needs a mask the window selected: ButtonPressMask for a press,
            // ButtonReleaseMask for a release, and the pointer-motion and button-motion masks for
            // motion.
            long mask = type == ButtonPress ? 1 << 2 : type == ButtonRelease ? 1 << 3 : (1 << 6) | (1 << 8) | (1 << 13);
            XSendEvent(display, sig.Handle, false, new IntPtr(mask), ev);
            XFlush(display);
            // Gives the control time to handle this event before the next one is sent, so a
            // stroke's points arrive in order.
            Pump(20);
        }

        private void Stroke(params Point[] points)
        {
            // With a single point there is no motion, only press and release at the same spot,
            // which produces a tap.
            Mouse(ButtonPress, points[0].X, points[0].Y);
            for (int i = 1; i < points.Length; i++)
                Mouse(MotionNotify, points[i].X, points[i].Y);
            Mouse(ButtonRelease, points[points.Length - 1].X, points[points.Length - 1].Y);
        }
        #endregion

        /// <summary>
        /// Writes little-endian Int32 width, height and segment count, then for each segment its
        /// point count and each point's X and Y; with no segments the result is 12 bytes, with the
        /// count at offset 8.
        /// </summary>
        private static byte[] Raw(int width, int height, params Point[][] segments)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(width);
            w.Write(height);
            w.Write(segments.Length);
            foreach (Point[] seg in segments)
            {
                w.Write(seg.Length);
                foreach (Point p in seg)
                {
                    w.Write(p.X);
                    w.Write(p.Y);
                }
            }
            return m.ToArray();
        }

        [Fact]
        public void Mouse_strokes_become_segments_and_a_tap_a_dot()
        {
            int updates = 0;
            sig.SignatureUpdate += delegate { updates++; };

            Stroke(new Point(20, 30), new Point(60, 40), new Point(120, 60));
            // A tap at (200,100).
            Stroke(new Point(200, 100));

            Assert.Equal(2, sig.Segments.Count);
            Assert.Equal(new[] { new Point(20, 30), new Point(60, 40), new Point(120, 60) }, (Point[])sig.Segments[0]);
            // The tap is kept as a two-point vertical segment running from one pixel above the
            // tapped point to two below it.
            Assert.Equal(new[] { new Point(200, 99), new Point(200, 102) }, (Point[])sig.Segments[1]);
            // One update for each finished stroke.
            Assert.Equal(2, updates);
            Assert.True(sig.IsValid);

            sig.Clear();
            Assert.Empty(sig.Segments);
            Assert.False(sig.IsValid);
        }

        [Fact]
        public void Upside_down_drawing_stores_points_upright()
        {
            sig.DrawUpsideDown = true;
            // Lets the control handle the property change before drawing starts.
            Pump(50);
            Stroke(new Point(10, 20), new Point(50, 20));

            // Points are stored as if the control were upright: (10,20) becomes (300-10, 150-20) =
            // (290,130), and (50,20) becomes (250,130).
            Assert.Equal(new[] { new Point(290, 130), new Point(250, 130) }, (Point[])sig.Segments[0]);
        }

        [Fact]
        public void IsValid_needs_one_finished_segment_whose_squared_steps_reach_MinSigLength_squared()
        {
            // 16 steps of (3,4) add up to 16 * 25 = 400 = 20 * 20.
            Point[] seg = new Point[17];
            for (int i = 0; i < seg.Length; i++)
                seg[i] = new Point(10 + 3 * i, 10 + 4 * i);
            // This segment totals only 3² + 4² = 25, so validity has to come from the long one.
            Point[] shortSeg = { new Point(0, 0), new Point(3, 4) };
            Assert.True(sig.SetRawData(Raw(300, 150, shortSeg, seg)));

            Assert.True(sig.IsValid);
            // 20.5² = 420.25 exceeds 400, while adding the short segment's 25 would give 425; the
            // false result shows each segment is measured on its own.
            sig.MinSigLength = 20.5f;
            Assert.False(sig.IsValid);
            Assert.Equal(SignatureException.SigResult.sigInvalidArgument,
                Assert.Throws<SignatureException>(() => sig.MinSigLength = 0).Result);

            // A stroke still being drawn does not count.
            sig.MinSigLength = 1;
            sig.Clear();
            // A press and a long motion with no release leave the stroke open, so it must not
            // count yet.
            Mouse(ButtonPress, 20, 20);
            Mouse(MotionNotify, 100, 100);
            Assert.False(sig.IsValid);
            Mouse(ButtonRelease, 100, 100);
            Assert.True(sig.IsValid);
        }

        [Fact]
        public void GetRawData_gives_size_and_segments_and_SetRawData_restores_them()
        {
            Stroke(new Point(5, 6), new Point(7, 8));
            byte[] raw = sig.GetRawData();
            Assert.Equal(Raw(300, 150, new[] { new Point(5, 6), new Point(7, 8) }), raw);

            sig.Clear();
            Assert.True(sig.SetRawData(raw));
            Assert.Equal(new[] { new Point(5, 6), new Point(7, 8) }, (Point[])sig.Segments[0]);

            // A segment count the data cannot hold is refused.
            byte[] bad = Raw(300, 150);
            // Overwrites the segment count at offset 8 with 5 while no segment data follows.
            BitConverter.GetBytes(5).CopyTo(bad, 8);
            Assert.False(sig.SetRawData(bad));
            // The refused load also leaves none of the segments from the earlier SetRawData.
            Assert.Empty(sig.Segments);
        }

        [Fact]
        public void SaveVector_and_LoadVector_round_trip_the_signature()
        {
            string file = Path.Combine(dir, "sig.vec");
            Stroke(new Point(20, 30), new Point(40, 50), new Point(90, 60));
            Stroke(new Point(150, 80), new Point(150, 120));
            // A copy, because Clear empties sig.Segments itself.
            ArrayList before = new ArrayList(sig.Segments);

            Assert.True(sig.SaveVector(file));
            // The vector file is the raw data plus two bytes.
            Assert.Equal(2 + sig.GetRawData().Length, new FileInfo(file).Length);
            sig.Clear();
            Assert.True(sig.LoadVector(file));

            Assert.Equal(before.Count, sig.Segments.Count);
            for (int i = 0; i < before.Count; i++)
                Assert.Equal((Point[])before[i], (Point[])sig.Segments[i]);
            // A missing file raises a plain Exception rather than returning false.
            Exception e = Assert.Throws<Exception>(() => sig.LoadVector(Path.Combine(dir, "missing.vec")));
            Assert.Contains("Not Found", e.Message);
        }

        [Fact]
        public void SaveImage_draws_the_strokes_in_the_pen_colour_into_each_format()
        {
            sig.PenColor = Color.Red;
            sig.PenWidth = 4;
            // A 4-pixel red line across the row y = 75.
            Stroke(new Point(20, 75), new Point(280, 75));

            string png = Path.Combine(dir, "sig.png");
            Assert.Equal(0, sig.SaveImage(png, SignatureControl.ImgFormat.IMG_PNG, 0));
            using (Bitmap b = new Bitmap(png))
            {
                Assert.Equal(new Size(300, 150), b.Size);
                Assert.True(b.RawFormat.Equals(ImageFormat.Png));
                // (150,75) lies on the line, and (150,120) is 45 pixels below it, clear of a
                // 4-pixel pen.
                Color on = b.GetPixel(150, 75), off = b.GetPixel(150, 120);
                Assert.True(on.R > 200 && on.G < 60 && on.B < 60, "stroke pixel " + on);
                Assert.Equal(Color.White.ToArgb(), off.ToArgb());
            }
            string jpg = Path.Combine(dir, "sig.jpg"), bmp = Path.Combine(dir, "sig.bmp");
            // The quality-like third argument is 90 for JPEG and 0 for PNG and BMP; every save is
            // expected to return 0.
            Assert.Equal(0, sig.SaveImage(jpg, SignatureControl.ImgFormat.IMG_JPG, 90));
            Assert.Equal(0, sig.SaveImage(bmp, SignatureControl.ImgFormat.IMG_BMP, 0));
            using (Bitmap b = new Bitmap(jpg))
                Assert.True(b.RawFormat.Equals(ImageFormat.Jpeg));
            using (Bitmap b = new Bitmap(bmp))
            {
                Assert.True(b.RawFormat.Equals(ImageFormat.Bmp));
                // Unlike the PNG check, the BMP pixel has to be exactly red.
                Assert.Equal(Color.Red.ToArgb(), b.GetPixel(150, 75).ToArgb());
            }
        }

        [Fact]
        public void Out_of_range_PenWidth_and_BorderWidth_raise_SignatureException()
        {
            // PenWidth takes 1 to 20 and BorderWidth 0 to 32: the values just outside each range
            // throw, and the limits themselves are kept.
            foreach (int bad in new[] { 0, 21 })
                Assert.Equal(SignatureException.SigResult.sigInvalidArgument,
                    Assert.Throws<SignatureException>(() => sig.PenWidth = bad).Result);
            foreach (int bad in new[] { -1, 33 })
                Assert.Equal(SignatureException.SigResult.sigInvalidArgument,
                    Assert.Throws<SignatureException>(() => sig.BorderWidth = bad).Result);
            sig.PenWidth = 20;
            sig.BorderWidth = 0;
            sig.BorderWidth = 32;
            Assert.Equal(20, sig.PenWidth);
            Assert.Equal(32, sig.BorderWidth);
        }
    }
}
