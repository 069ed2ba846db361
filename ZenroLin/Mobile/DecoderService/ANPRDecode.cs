/*
 * Wraps a native number-plate recognition engine as one process-wide instance, created once by the
 * static constructor through double-checked locking. AnprDecode passes an in-memory image to the
 * engine and copies each plate it finds into an OIPlate record. Engine creation and every
 * recognition run take lockObj, so only one image is processed at a time. If native creation
 * returns a failure code, engine stays null, and every later decode returns false with an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZenroLin.Mobile.DecoderService.Types;
using DTKANPRLib;
namespace ZenroLin.Mobile.DecoderService
{
    public static class ANPRDecode
    {
        /// <summary>
        /// Guards both engine creation in init and each recognition call in AnprDecode, because the
        /// engine keeps the last image's plates as shared state.
        /// </summary>
        private static volatile Object lockObj = new Object();
        private static ANPREngine engine = null;
        private static Logger statLogger = new Logger();
        private static Logger logger = new Logger();

        #region DLL Imports
        [DllImport("DTKANPR.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 CreateANPREngine(ref ANPREngine engine);
        [DllImport("DTKANPR.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 DestroyANPREngine(ANPREngine engine);
        #endregion
        //initialize ANPR engine
        private static void init()
        {
            // Fast path that skips the lock once the engine exists.
            if (engine != null)
                return;
            try
            {
                lock (lockObj)
                {
                    // Checked again under the lock because another thread may have created the
                    // engine between the first check and taking the lock.
                    if (engine != null)
                        return;
                    // A nonzero return means creation failed; engine is reset to null so
                    // AnprDecode sees no engine and returns false.
                    if (CreateANPREngine(ref engine) != 0)
                    {
                        engine = null;
                        return;
                    }
                    engine.Init(false);

                    engine.MinCharHeight = 8;
                    engine.MaxCharHeight = 400;
                    engine.PlateColorSchema = (PlateColorSchemaEnum)1;
                    engine.ContrastLevel = (ImageContrastLevelEnum)2;
                    engine.PreciseMode = (PreciseModeEnum)0;
                    engine.DeviationAngle = 30;//maximum tilted angle from vertical in degree
                    engine.SetCountryCode("ZA");
                    var licenseMan = engine.LicenseManager;
                    licenseMan.AddLicenseKey("<ANPR_LICENSE_KEY_1>");
                    licenseMan.AddLicenseKey("<ANPR_LICENSE_KEY_2>");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the static constructor that calls
                // init does not fail the type.
                statLogger.Exception(ex, "init");
            }
        }
        static ANPRDecode()
        {
            init();
        }
        /// <summary>
        /// Has an empty body; calling it forces the static constructor, and so engine creation, to
        /// run at that point rather than on the first decode.
        /// </summary>
        public static void Check() { }
        public static bool AnprDecode(byte[] img, out List<OIPlate> plates)
        {
            plates = new List<OIPlate>();
            if (engine == null)
                return false;
            // Null input or input shorter than 100 bytes is rejected before the engine is called.
            if (img == null || img.Length < 100)
                return false;
            lock (lockObj)
            {
                // Plates and RecognitionTime are read inside the same lock, because they describe
                // the image loaded by this call.
                engine.ReadFromMemFile(img, img.Length, 0);
                for (int i = 0; i < engine.Plates.Count; i++)
                {
                    var objPlate = engine.Plates[i];
                    try
                    {
                        plates.Add(new OIPlate()
                        {
                            ConfidenceLevel = objPlate.ConfidenceLevel,
                            countryCode = objPlate.countryCode,
                            Text = objPlate.Text,
                            RecognitionTime = engine.RecognitionTime
                        });
                    }
                    finally
                    {
                        // Each plate's COM object is released in finally, so it is freed even when
                        // copying its fields throws.
                        Marshal.ReleaseComObject(objPlate);
                    }
                }
            }            
            // True only when at least one plate was recognised; plates is an empty list otherwise.
            return plates.Count > 0;
        }
    }
}
