/*
 * Tests drive one ImageAssembly per test through loading and saving files, pixel operations, the
 * imager connection and error reporting. xUnit builds a new instance of the class for each test,
 * so each test gets its own temporary directory and assembly. MakePng builds a known picture,
 * Pixel reads the current buffer back through GetImage, and Code turns a thrown ImageException
 * into its ResultCode. Order matters inside the tests: most operations need a loaded image first,
 * and Connect needs ConfigFilePath set by Profiles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using MiveRix.Embedded.Imaging;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    // ImageAssembly over the imgapi.dll stand-in: files, operations and the imager.
    public class Issue5_ImageAssemblyTests : IDisposable
    {
        /// <summary>
        /// The "N" Guid format gives 32 hex digits with no hyphens, so each instance writes into a
        /// directory of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "issue5-img-" + Guid.NewGuid().ToString("N"));
        private readonly ImageAssembly ia = new ImageAssembly();

        public Issue5_ImageAssemblyTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            ia.Disconnect();
            // The recursive flag removes the saved outputs too; without it Directory.Delete throws
            // on a non-empty directory.
            Directory.Delete(dir, true);
        }

        // A 64x48 grey picture with a white square at 8..23 and a black pixel at 40,10.
        private string MakePng()
        {
            string file = Path.Combine(dir, "in.png");
            // A 24-bit source is why the first test expects GetImageBitCount to report 24 after
            // loading.
            using (Bitmap b = new Bitmap(64, 48, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.FromArgb(128, 128, 128));
                    g.FillRectangle(Brushes.White, 8, 8, 16, 16);
                }
                // The pixel is set after the Graphics block, so the grey fill cannot paint over
                // it.
                b.SetPixel(40, 10, Color.Black);
                b.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// GetImage hands back an Image that this helper disposes, so each call reads the buffer as
        /// it is at that moment.
        /// </summary>
        private Color Pixel(int x, int y)
        {
            using (Bitmap b = (Bitmap)ia.GetImage())
                return b.GetPixel(x, y);
        }

        /// <summary>
        /// Assert.Throws fails the test unless exactly an ImageException is thrown, then the helper
        /// returns that exception's result code.
        /// </summary>
        private static ImageAssembly.ResultCodes Code(Action a)
        {
            return Assert.Throws<ImageException>(a).ResultCode;
        }

        [Fact]
        public void A_file_loads_changes_and_saves_in_each_format()
        {
            ia.LoadFile(MakePng(), ImageAssembly.ImageFormats.Png);
            Assert.Equal(24, ia.GetImageBitCount());
            // (10,10) lies inside the white square that covers 8..23.
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), Pixel(10, 10).ToArgb());

            // Inverting turns grey 128 into 127 and the black pixel white. The horizontal flip of
            // the 64-wide image maps x to 63-x, so x 40 becomes 23. The crop keeps x 0..31 and y
            // 0..23, so (23,10) survives while the square, now at 40..55, is cut away.
            ia.InvertImage();
            ia.FlipImage(ImageAssembly.ImageFlip.Horizontal);
            ia.CropImage(0, 0, 32, 24);
            Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), Pixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), Pixel(23, 10).ToArgb()); // the black pixel, inverted and mirrored

            // The third argument is 0 for BMP and PNG but 90 for JPEG; a JPEG save with 0 is
            // refused with ErrorInvalidParm in a later test.
            ia.SaveFile(Path.Combine(dir, "o.bmp"), ImageAssembly.ImageFormats.Bmp, 0);
            ia.SaveFile(Path.Combine(dir, "o.jpg"), ImageAssembly.ImageFormats.Jpeg, 90);
            ia.SaveFile(Path.Combine(dir, "o.png"), ImageAssembly.ImageFormats.Png, 0);
            // Comparing RawFormat GUIDs checks what was actually written, not just the file
            // extension.
            Assert.Equal(ImageFormat.Bmp.Guid, Saved("o.bmp").Guid);
            Assert.Equal(ImageFormat.Jpeg.Guid, Saved("o.jpg").Guid);
            Assert.Equal(ImageFormat.Png.Guid, Saved("o.png").Guid);

            // Reloading the JPEG shows that the saved file round-trips at the cropped size.
            ia.LoadFile(Path.Combine(dir, "o.jpg"), ImageAssembly.ImageFormats.Jpeg);
            using (Image back = ia.GetImage())
                Assert.Equal(new Size(32, 24), back.Size);
        }

        /// <summary>
        /// Each saved file must have the cropped 32x24 size before its format is returned for
        /// comparison.
        /// </summary>
        private ImageFormat Saved(string name)
        {
            using (Image i = Image.FromFile(Path.Combine(dir, name)))
            {
                Assert.Equal(new Size(32, 24), i.Size);
                return i.RawFormat;
            }
        }

        [Fact]
        public void An_invalid_file_raises_ImageException_and_keeps_the_current_image()
        {
            string png = MakePng();
            ia.LoadFile(png, ImageAssembly.ImageFormats.Png);
            // The text file carries a .bmp name but no picture data.
            File.WriteAllText(Path.Combine(dir, "bad.bmp"), "not a picture");

            // Bad content, a missing file and a valid PNG read as JPEG all report the same
            // ErrorInvalidDIB code, so the format argument must match the file's real content.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, Code(() => ia.LoadFile(Path.Combine(dir, "bad.bmp"), ImageAssembly.ImageFormats.Bmp)));
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, Code(() => ia.LoadFile(Path.Combine(dir, "none.png"), ImageAssembly.ImageFormats.Png)));
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, Code(() => ia.LoadFile(png, ImageAssembly.ImageFormats.Jpeg)));

            // The size and the black pixel both show that the 64x48 image loaded first is still
            // the current buffer after the three failures.
            using (Image kept = ia.GetImage())
                Assert.Equal(new Size(64, 48), kept.Size);
            Assert.Equal(Color.Black.ToArgb(), Pixel(40, 10).ToArgb());
        }

        [Fact]
        public void Operations_take_their_arguments_as_ImageAssembly_maps_them()
        {
            ia.LoadFile(MakePng(), ImageAssembly.ImageFormats.Png);
            ia.AdjustBrightness(50); // 0..100 onto -255..255: 50 is no change
            // 128 is the untouched grey of the background.
            Assert.Equal(128, Pixel(0, 0).R);
            ia.AdjustContrast(0);    // -255: everything mid-grey
            // The pixel sampled here lies in the former white square, and it reads 128 too.
            Assert.Equal(128, Pixel(10, 10).R);
            ia.AdjustBrightness(100);
            // 100 is the top of the 0..100 range, so the mid-grey saturates at 255.
            Assert.Equal(255, Pixel(0, 0).R);

            ia.ClearImage(Color.Red); // a colour becomes the grey level of its 24 bits scaled to 0..255
            // Red is 0xFF0000 = 16711680, and 16711680 × 255 / 16777215 comes to about 254.
            Assert.Equal(254, Pixel(5, 5).R);

            // 50 percent of 64x48 is 32x24.
            ia.Scale(50);
            using (Image half = ia.GetImage())
                Assert.Equal(new Size(32, 24), half.Size);

            ia.DitherAlgorithm(ImageAssembly.ImageDither.TwoColor);
            // The two-colour dither leaves a 1-bit image, which GetImageColorDepth reports as
            // Color_2.
            Assert.Equal(1, ia.GetImageBitCount());
            Assert.Equal(ImageAssembly.ColorDepth.Color_2, ia.GetImageColorDepth());
        }

        [Fact]
        public void Bad_arguments_and_a_missing_image_raise_ImageException_with_their_code()
        {
            // Off the device the constructor makes no image buffer.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, Code(() => ia.InvertImage()));
            // Saving is refused with the same code when there is no buffer to write.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, Code(() => ia.SaveFile(Path.Combine(dir, "x.png"), ImageAssembly.ImageFormats.Png, 0)));

            ia.LoadFile(MakePng(), ImageAssembly.ImageFormats.Png);
            // A negative x is refused.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidParm, Code(() => ia.CropImage(-1, 0, 10, 10)));
            // x 60 plus width 10 reaches 70, past the 64-pixel width.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidParm, Code(() => ia.CropImage(60, 0, 10, 10)));
            // 7 is cast in and is not a named ImageFlip value; the same holds for the dither value
            // below.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidParm, Code(() => ia.FlipImage((ImageAssembly.ImageFlip)7)));
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidParm, Code(() => ia.DitherAlgorithm((ImageAssembly.ImageDither)7)));
            // JPEG with quality 0 is refused, although BMP and PNG accept 0.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidParm, Code(() => ia.SaveFile(Path.Combine(dir, "x.jpg"), ImageAssembly.ImageFormats.Jpeg, 0)));
        }

        /// <summary>
        /// The file lists two profile names, one per line. Connect reads it through ConfigFilePath
        /// and fails with ErrorConfigFileRead while no file has been set.
        /// </summary>
        private string Profiles()
        {
            string file = Path.Combine(dir, "ImagingProfiles.exm");
            File.WriteAllText(file, "Normal\nHighSpeed\n");
            ia.ConfigFilePath = file;
            return file;
        }

        [Fact]
        public void Captures_report_through_their_events_and_give_frames_once_connected()
        {
            // The handlers keep the latest arguments; fullEvents counts how many full-capture
            // events arrive.
            ImageAssembly.ImageEventArgs full = null, preview = null;
            int fullEvents = 0;
            ia.ImageEvent += delegate(object s, ImageAssembly.ImageEventArgs e) { full = e; fullEvents++; };
            ia.PreviewEvent += delegate(object s, ImageAssembly.ImageEventArgs e) { preview = e; };

            // Off the device there is no capture buffer: the capture fails into the event, not to the caller.
            ia.CaptureFullImage();
            // A failing capture still raises exactly one event.
            Assert.Equal(1, fullEvents);
            Assert.Null(full.Image);
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, full.ImageException.ResultCode);

            // A loaded image is a buffer; the imager still needs Connect.
            ia.LoadFile(MakePng(), ImageAssembly.ImageFormats.Png);
            ia.CaptureFullImage();
            // The second event replaces the first one in full; this time the code reports the
            // missing connection.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorNotInitialized, full.ResultCode);

            Profiles();
            ia.Connect();
            ia.CapturePreviewImage();
            Assert.Equal(ImageAssembly.ResultCodes.Success, preview.ResultCode);
            // A preview reports its size through Width and Height, smaller than the 640x480 full
            // frame.
            Assert.Equal(new Size(213, 160), new Size(preview.Width, preview.Height));
            ia.CaptureFullImage();
            Assert.Equal(ImageAssembly.ResultCodes.Success, full.ResultCode);
            Assert.Equal(new Size(640, 480), full.Image.Size);
            // After the full capture the current image is 8-bit, no longer the 24-bit PNG loaded
            // earlier.
            Assert.Equal(8, ia.GetImageBitCount());
            Assert.Equal(ImageAssembly.ColorDepth.Color_256, ia.GetImageColorDepth());
        }

        /// <summary>
        /// The handle check is called straight from imgapi.dll, so the test does not depend on
        /// ImageAssembly after Dispose.
        /// </summary>
        [DllImport("imgapi.dll")]
        private static extern ImageAssembly.ResultCodes imgHDIBIsValid(IntPtr hDIB);

        [Fact]
        public void Dispose_releases_the_image_buffer()
        {
            ia.LoadFile(MakePng(), ImageAssembly.ImageFormats.Png);
            // The private field hDIB is read by reflection before Dispose; renaming that field
            // breaks this test.
            IntPtr buffer = (IntPtr)typeof(ImageAssembly).GetField("hDIB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ia);
            ia.Dispose();
            Assert.Equal(ImageAssembly.ResultCodes.ErrorInvalidDIB, imgHDIBIsValid(buffer));
        }

        [Fact]
        public void Camera_settings_need_a_connected_imager_and_a_known_profile()
        {
            // A property read has to be a statement, hence the throwaway local b; Aimer is refused
            // before Connect.
            Assert.Equal(ImageAssembly.ResultCodes.ErrorNotInitialized, Code(() => { bool b = ia.Aimer; }));
            Assert.Equal(ImageAssembly.ResultCodes.ErrorConfigFileRead, Code(() => ia.Connect()));

            Profiles();
            ia.Connect();
            ia.Illumination = true;
            Assert.True(ia.Illumination);
            // Profile names may carry trailing NUL characters, so they are trimmed before
            // comparison.
            Assert.Equal(new[] { "Normal", "HighSpeed" }, Array.ConvertAll(ia.ProfileList, p => p.TrimEnd('\0')));

            ia.Profile = "HighSpeed";
            Assert.Equal(ImageAssembly.ResultCodes.ErrorProfileNotFound, Code(() => ia.Profile = "Nope"));
            // The refused name leaves the profile that was set before it.
            Assert.Equal("HighSpeed", ia.Profile);
        }
    }
}
