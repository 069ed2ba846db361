/*
 * Tests the decoder settings through three routes: SymbologyConfigurator for one symbology,
 * DecodeAssembly for decoder-wide options, and ConfigureFromExm for an EXM file that sets both.
 * Each test gets its own instance. Its constructor connects the decoder and returns every
 * symbology to its defaults, so reads start from known flags. Dispose releases the decoder and
 * deletes the folder Exm writes into. Values written through a separate SymbologyConfigurator are
 * read back through DecodeAssembly, which shows that both reach the same decoder settings.
 */
using System;
using System.IO;
using MiveRix.Embedded.Decoding;
using MiveRix.Embedded.Hardware;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    // DecodeAssembly, SymbologyConfigurator and the EXM configurator over the Decoder.dll stand-in,
    // which keeps the settings it is given. Off Windows CE the DecodeAssembly constructor connects
    // nothing, so each test connects as a caller would.
    public class Issue4_DecodingTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID, formatted without hyphens, names the folder, so each instance writes
        /// scanner.exm into a folder of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "issue4-decode-" + Guid.NewGuid().ToString("N"));
        private readonly DecodeAssembly decoder = new DecodeAssembly();

        public Issue4_DecodingTests()
        {
            Directory.CreateDirectory(dir);
            // Connect must come first: the NotConnected test shows that decoder calls fail before
            // it.
            decoder.Connect();
            decoder.SetSymbologyDefaults(SymbologyConfigurator.Symbologies.All);
        }

        public void Dispose()
        {
            decoder.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SymbologyConfigurator_writes_reads_back_and_returns_to_defaults()
        {
            SymbologyConfigurator code128 = new SymbologyConfigurator(SymbologyConfigurator.Symbologies.Code128);
            int min = 0, max = 0;
            // The allowed length range comes back through the refs, and the new lengths stay
            // inside it: with limits 1 and 80 the test would write 4 and 70.
            code128.GetMinMaxLengthLimits(ref min, ref max);
            // This is read before any change, so the reset below can be compared with the default.
            int defaultMax = code128.MaxLength;
            code128.Flags = SymbologyConfigurator.SymbologyFlags.Enable | SymbologyConfigurator.SymbologyFlags.CheckEnable;
            code128.MinLength = min + 3;
            code128.MaxLength = max - 10;
            code128.WriteConfig();

            // A second configurator reads the values back, which proves that WriteConfig stored
            // them in the decoder and not only in code128.
            SymbologyConfigurator current = new SymbologyConfigurator(SymbologyConfigurator.Symbologies.Code128);
            current.ReadConfig(DecodeAssembly.SetupTypes.Current);
            Assert.Equal(code128.Flags, current.Flags);
            Assert.Equal(min + 3, current.MinLength);
            Assert.Equal(max - 10, current.MaxLength);

            // After the reset only Enable remains set, so CheckEnable is cleared, and MaxLength
            // returns to the value read at the start.
            current.SetToDefaults();
            current.ReadConfig(DecodeAssembly.SetupTypes.Current);
            Assert.Equal(SymbologyConfigurator.SymbologyFlags.Enable, current.Flags);
            Assert.Equal(defaultMax, current.MaxLength);
        }

        [Fact]
        public void Lengths_of_a_symbology_without_a_range_are_refused_with_the_decoder_text()
        {
            SymbologyConfigurator ean13 = new SymbologyConfigurator(SymbologyConfigurator.Symbologies.EAN13);
            // EAN13 is configured by flags only, which is why its length setters throw.
            Assert.Equal(SymbologyConfigurator.ConfigurationTypes.Flags, ean13.SymbologyConfigurationType);

            DecodeException refused = Assert.Throws<DecodeException>(() => ean13.MinLength = 4);
            Assert.Equal(DecodeAssembly.ResultCodes.UnSupported, refused.ResultCode);
            // The message joins the decoder's text and the result code as "text : RC=code".
            Assert.Equal("Unsupported : RC=UnSupported", refused.Message);
        }

        [Fact]
        public void Decoder_calls_before_Connect_fail_with_NotConnected()
        {
            // The finally block reconnects, so Dispose and later calls meet a connected decoder
            // even if the assertion fails.
            decoder.Disconnect();
            try
            {
                DecodeException e = Assert.Throws<DecodeException>(() => decoder.LinearRange = 4);
                Assert.Equal(DecodeAssembly.ResultCodes.NotConnected, e.ResultCode);
            }
            finally
            {
                decoder.Connect();
            }
        }

        /// <summary>
        /// Only the font, pattern and group G are joined with spaces; group H and the check
        /// character are dropped. An empty group G leaves a trailing space, as in "A dddd ".
        /// </summary>
        private string Ocr()
        {
            SymbologyConfigurator.OCRFonts font = SymbologyConfigurator.OCRFonts.None;
            string pattern = null, groupG = null, groupH = null, check = null;
            decoder.GetOcr(ref font, ref pattern, ref groupG, ref groupH, ref check);
            return font + " " + pattern + " " + groupG;
        }

        [Fact]
        public void DecodeAssembly_enables_and_disables_symbologies_and_keeps_its_options()
        {
            decoder.EnableSymbology(SymbologyConfigurator.Symbologies.Code39, false);
            Assert.False(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.Code39));
            Assert.True(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.Code128));
            decoder.EnableSymbology(SymbologyConfigurator.Symbologies.Code39, true);
            Assert.True(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.Code39));

            decoder.LinearRange = 5;
            decoder.DecodeMode = DecodeAssembly.DecodeModes.QuickOmni;
            decoder.ScanningLightsMode = DecodeAssembly.ScanningLightsModes.AimerOnly;
            decoder.SetExposureSettings(DecodeAssembly.ExposureSettings.FixedGain, 7);
            // The arguments follow GetOcr's order: font, pattern, group G, group H, check
            // character.
            decoder.SetOcr(SymbologyConfigurator.OCRFonts.B, "ddddd", "0123", "", "");
            Assert.Equal(5, decoder.LinearRange);
            Assert.Equal(DecodeAssembly.DecodeModes.QuickOmni, decoder.DecodeMode);
            Assert.Equal(DecodeAssembly.ScanningLightsModes.AimerOnly, decoder.ScanningLightsMode);
            Assert.Equal(7, decoder.GetExposureSettings(DecodeAssembly.ExposureSettings.FixedGain));
            Assert.Equal("B ddddd 0123", Ocr());
        }

        [Fact]
        public void RSS_counts_as_enabled_when_any_of_its_three_kinds_is_on()
        {
            // Disabling RSS turns all three kinds off; a flag set written with only RslEnable is
            // then enough for IsSymbologyEnabled to report RSS as on.
            decoder.EnableSymbology(SymbologyConfigurator.Symbologies.RSS, false);
            Assert.False(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.RSS));

            SymbologyConfigurator rss = new SymbologyConfigurator(SymbologyConfigurator.Symbologies.RSS);
            rss.Flags = SymbologyConfigurator.SymbologyFlags.RslEnable;
            rss.WriteConfig();
            Assert.True(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.RSS));
        }

        [Fact]
        public void The_decode_centering_window_set_is_the_one_read_back()
        {
            // The four values are left, top, right and bottom, in the order the assertion reads
            // them back.
            decoder.SetDecodeCenteringWindow(DecodeAssembly.SetupTypes.Current, true,
                new DecodeAssembly.CenteringWindow(10, 20, 300, 400));

            bool enabled = false;
            DecodeAssembly.CenteringWindow window = new DecodeAssembly.CenteringWindow(0, 0, 0, 0);
            // The window's bounds are written into the object passed in, while the enabled state
            // comes back through ref.
            decoder.GetDecodeCenteringWindow(DecodeAssembly.SetupTypes.Current, ref enabled, window);
            Assert.True(enabled);
            Assert.Equal(new[] { 10, 20, 300, 400 }, new[] { window.Left, window.Top, window.Right, window.Bottom });
        }

        /// <summary>
        /// Each call writes scanner.exm, replacing the last one. The Property section wraps the
        /// given Decode keys and a Device section that always turns the aimer on. The Symbology
        /// section holds the given Sym elements.
        /// </summary>
        private string Exm(string decode, string symbologies)
        {
            string path = Path.Combine(dir, "scanner.exm");
            File.WriteAllText(path, "<ConfigDoc><Section name=\"Property\"><Section name=\"Decode\">" + decode +
                "</Section><Section name=\"Device\"><Key id=\"Aimer\">true</Key></Section></Section>" +
                "<Section name=\"Symbology\">" + symbologies + "</Section></ConfigDoc>");
            return path;
        }

        [Fact]
        public void ConfigureFromExm_applies_the_decode_device_and_symbology_sections()
        {
            // The WinCE constructor gives the decoder its Device; off CE the caller does.
            decoder.Device = new Device();
            // Plain keys set decoder properties by name, and Command elements call the named
            // method with their keys as arguments. Keys marked gr="flag" combine into the
            // symbology's flags.
            string exm = Exm(
                "<Key id=\"LinearRange\">6</Key><Key id=\"DecodeMode\">LinearPriority</Key>" +
                "<Command id=\"SetOcr\"><Key id=\"OcrFont\">A</Key><Key id=\"Pattern\">dddd</Key>" +
                "<Key id=\"GroupG\"></Key><Key id=\"GroupH\"></Key><Key id=\"CheckChar\"></Key></Command>" +
                "<Command id=\"SetExposureSettings\"><Key id=\"MaximumGain\">12</Key></Command>",
                "<Sym id=\"Code128\"><Key id=\"Enable\" gr=\"flag\">true</Key><Key id=\"CheckTransmit\" gr=\"flag\">true</Key>" +
                "<Key id=\"MinLength\">4</Key><Key id=\"MaxLength\">40</Key></Sym>" +
                "<Sym id=\"Code39\"><Key id=\"Enable\" gr=\"flag\">false</Key></Sym>");
            // ConfigureFromExm takes its target by ref; passing the same decoder makes the results
            // visible on decoder.
            DecodeAssembly configured = decoder;

            decoder.ConfigureFromExm(ref configured, exm, ExmDecodeSection.Both);

            Assert.Equal(6, decoder.LinearRange);
            Assert.Equal(DecodeAssembly.DecodeModes.LinearPriority, decoder.DecodeMode);
            Assert.Equal(12, decoder.GetExposureSettings(DecodeAssembly.ExposureSettings.MaximumGain));
            Assert.Equal("A dddd ", Ocr());
            Assert.True(decoder.Device.Aimer);
            Assert.False(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.Code39));
            SymbologyConfigurator code128 = new SymbologyConfigurator(SymbologyConfigurator.Symbologies.Code128);
            code128.ReadConfig(DecodeAssembly.SetupTypes.Current);
            // Only the flags the file marks true are set, so the result is Enable and
            // CheckTransmit, without CheckEnable.
            Assert.Equal(SymbologyConfigurator.SymbologyFlags.Enable | SymbologyConfigurator.SymbologyFlags.CheckTransmit,
                code128.Flags);
            Assert.Equal(4, code128.MinLength);
            Assert.Equal(40, code128.MaxLength);
        }

        [Fact]
        public void An_EXM_All_section_disables_everything_before_the_sections_after_it_enable_single_symbologies()
        {
            // The file lists All before QR. Code128, enabled by the constructor's defaults, ends
            // up off while QR ends up on, so All is applied first and the later single entry wins.
            DecodeAssembly configured = decoder;
            string exm = Exm("",
                "<Sym id=\"All\"><Key id=\"Enable\" gr=\"flag\">false</Key></Sym>" +
                "<Sym id=\"QR\"><Key id=\"Enable\" gr=\"flag\">true</Key></Sym>");

            decoder.ConfigureFromExm(ref configured, exm, ExmDecodeSection.Symbology);

            Assert.True(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.QR));
            Assert.False(decoder.IsSymbologyEnabled(SymbologyConfigurator.Symbologies.Code128));
        }

        [Fact]
        public void An_EXM_key_that_names_no_property_is_refused()
        {
            DecodeAssembly configured = decoder;
            // Brightness matches no decoder property, so the Property pass throws, quoting the
            // key's id in the message.
            string exm = Exm("<Key id=\"Brightness\">3</Key>", "");

            DecodeException e = Assert.Throws<DecodeException>(() =>
                decoder.ConfigureFromExm(ref configured, exm, ExmDecodeSection.Property));
            Assert.Equal("'Brightness' is NOT a Valid Decode SDK Property", e.Message);
        }

        [Fact]
        public void Disposing_a_DeviceHardwareAssembly_that_connected_nothing_leaves_the_decoder_connected()
        {
            // No assertion follows: had this Dispose disconnected the decoder, setting LinearRange
            // would throw NotConnected and fail the test.
            new DeviceHardwareAssembly().Dispose();
            decoder.LinearRange = 4;
        }
    }
}
