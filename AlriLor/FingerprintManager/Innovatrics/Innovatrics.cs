/*
 * Wraps a native fingerprint engine through P/Invoke. It initialises the engine once, turns BMP
 * images into raw pixel buffers, extracts ANSI or ISO templates from those buffers, and matches
 * two templates for a score. The usual order is InitEngine, then ImageGetRaw, which returns an
 * error until initialisation succeeds, then ImageGetTemplate with the width and height it
 * returned, then TemplateMatch on two templates of the same format. Native status codes come back
 * as the ErrorCodes enum. Exceptions are caught, passed to the base class's Exception method, and
 * replaced by a fixed fallback code. The hardware id lookup goes to a second native library and
 * does not check the initialised flag.
 */
using System;
using System.Text;
using AlriLor.Common;
using FensaZa.Logging;
using static AlriLor.FingerprintManager.Innovatrics.Innovatrics.consts;

namespace AlriLor.FingerprintManager.Innovatrics
{
    /// <summary>
    /// Each instance keeps its own initialised flag and cached init code, so code that relies on
    /// them must reuse the same instance.
    /// </summary>
    public class Innovatrics : AlriLorBase
    {
        #region private
        private bool initialized;
        /// <summary>
        /// Starting at IENGINE_E_BADLICENSE means that before InitEngine runs, InitializaResult and
        /// ImageGetRaw report a failure rather than IENGINE_E_NOERROR.
        /// </summary>
        private ErrorCodes initResult = ErrorCodes.IENGINE_E_BADLICENSE;
        #endregion

        #region Properties
        public bool Initialized
        {
            get { return initialized; }
        }

        /// <summary>
        /// Holds the code from the last native init attempt; it stays at the starting value if
        /// InitEngine was never called or threw before assigning it.
        /// </summary>
        public ErrorCodes InitializaResult
        {
            get { return initResult; }
        }
        #endregion

        #region public metods
        /// <summary>
        /// Returns true only when both native calls return IENGINE_E_NOERROR; on any failure or
        /// exception hardwareId stays an empty string.
        /// </summary>
        public bool HardwareId(out string hardwareId)
        {
            hardwareId = "";
            try
            {
                int i = 0;
                // The first call passes a null pointer so the library only writes the needed byte
                // count into i; the second call fills a buffer of that size. For example, if i
                // comes back as 20, a 20-byte array is allocated and filled.
                if (idkit.IEngine_GetHardwareId(IntPtr.Zero, ref i) != ErrorCodes.IENGINE_E_NOERROR)
                    return false;
                byte[] hw_id = new byte[i];
                if (idkit.IEngine_GetHardwareId(hw_id, ref i) != ErrorCodes.IENGINE_E_NOERROR)
                    return false;

                // The whole buffer is decoded as UTF-8, using the length the library reported.
                hardwareId = Encoding.UTF8.GetString(hw_id, 0, hw_id.Length);
                return true;
            }
            catch(Exception ex)
            {
                // After the exception is reported, control falls through to return false.
                Exception(ex, @"Cannot get Innovatrics Hardware Id");
            }
            

            return false;
        }
        public ErrorCodes InitEngine(bool idKit)
        {
            try
            {
                // Only a successful init sets the flag, so a later call retries the native Init
                // after a failed attempt. After a success, the cached IENGINE_E_NOERROR is
                // returned without calling native code again.
                if (!Initialized)
                {
                    idKit = false;
                    initResult = iengine.__IEngine_Init();
                    // The flag is derived from the stored code, so Initialized and
                    // InitializaResult cannot disagree after a completed attempt.
                    initialized = (InitializaResult == ErrorCodes.IENGINE_E_NOERROR);
                    return InitializaResult;
                }
                return InitializaResult;
            }
            catch (Exception ex)
            {
                Exception(ex, @"Cannot get Innovatrics Hardware Id");
            }
            // Reached only when an exception was caught; initResult keeps its previous value in
            // that case.
            return ErrorCodes.IENGINE_E_BADLICENSE;
        }

        /// <summary>
        /// Converts a BMP to the engine's raw image and gives its width and height; output is
        /// empty and the sizes 0 on any failure.
        /// </summary>
        public ErrorCodes ImageGetRaw(byte[] input, out byte[] output, out int width, out int height)
        {
            output = new byte[0];
            width = 0;
            height = 0;
            // Returns the stored init code, which is IENGINE_E_BADLICENSE before any attempt or
            // the failing code of the last attempt.
            if (!initialized)
            {
                return initResult;
            }

            try
            {
                int win = 0;
                int hin = 0;
                int lin = 0;
                // Size-query pass: the nint overload receives IntPtr.Zero, so the engine reports
                // width, height and the needed byte length in lin without writing pixels.
                ErrorCodes ec = iengine.__IEngine_ConvertBMP(input, ref win, ref hin, IntPtr.Zero, ref lin);
                if (ec != ErrorCodes.IENGINE_E_NOERROR)
                {
                    return ec;
                }

                byte[] raw = new byte[lin];
                // Second pass with a buffer of exactly lin bytes; the [Out] marshalling copies the
                // filled pixels back into raw.
                ec = iengine.__IEngine_ConvertBMP(input, ref win, ref hin, raw, ref lin);
                if (ec != ErrorCodes.IENGINE_E_NOERROR)
                {
                    return ec;
                }

                // The outputs are assigned only after both passes succeed, so any failure leaves
                // the empty array and zero sizes set at the top.
                output = raw;
                width = win;
                height = hin;
                return ec;
            }
            catch (Exception ex)
            {
                Exception(ex, @"Cannot get Innovatrics Hardware Id");
            }

            // Fallback used only after an exception.
            return ErrorCodes.IENGINE_E_BADIMAGE;
        }

        /// <summary>
        /// Clamps the rotation to the range 0 to 180 and sends template1 as the probe and template2
        /// as the gallery template to the matcher for the chosen format. The score stays 0 unless
        /// the native call writes it. This method does not check the initialised flag.
        /// </summary>
        public ErrorCodes TemplateMatch(IENGINE_TEMPLATE_FORMAT templateType, byte[] template1, byte[] template2, int maxRoration, out int score)
        {
            score = 0;
            // Example: 270 becomes 180, -30 becomes 0, and 90 passes through unchanged.
            if(maxRoration > 180)
            {
                maxRoration = 180;
            }    
            if(maxRoration < 0)
            {
                maxRoration = 0;
            }
            try
            {
                switch (templateType)
                {
                    case IENGINE_TEMPLATE_FORMAT.FORMAT_ANSI:
                        return iengine.__ANSI_VerifyMatch(template1, template2, maxRoration, ref score);
                    case IENGINE_TEMPLATE_FORMAT.FORMAT_ISO:
                        return iengine.__ISO_VerifyMatch(template1, template2, maxRoration, ref score);
                    // FORMAT_ICS, FORMAT_ANSI_PLUS and FORMAT_ISO_PLUS end up here without any
                    // native call.
                    default:
                        return ErrorCodes.IENGINE_E_BADTEMPLATE;
                }
            }
            catch (Exception ex)
            {
                Exception(ex, @"Cannot extract temaplte");
            }
            return ErrorCodes.IENGINE_E_BADTEMPLATE;
        }

        /// <summary>
        /// Expects the raw buffer, width and height produced by ImageGetRaw. It returns a template
        /// trimmed to the size the engine reports. The initialised flag is not checked, and
        /// unsupported formats return IENGINE_E_BADFORMAT, not the IENGINE_E_BADTEMPLATE that
        /// TemplateMatch uses.
        /// </summary>
        public ErrorCodes ImageGetTemplate(IENGINE_TEMPLATE_FORMAT templateType, byte[] imageRaw, int width, int height, out byte[] template)
        {
            template = new byte[0];
            
            try
            {
                switch (templateType)
                {
                    case IENGINE_TEMPLATE_FORMAT.FORMAT_ANSI:
                        {
                            // The engine writes the template into a fixed 2048-byte buffer; the
                            // real length is read back afterwards.
                            byte[] outputBuffer = new byte[2048];
                            var resA = iengine.__ANSI_CreateTemplate(width, height, imageRaw, outputBuffer);
                            if (resA != ErrorCodes.IENGINE_E_NOERROR)
                            {
                                return resA;
                            }
                            uint templateSize = 0;
                            // Asks the engine to read the template size from the data just
                            // written. For example, a reported size of 600 leads to a 600-byte
                            // array holding the first 600 bytes of the buffer.
                            resA = iengine.__ANSI_GetTemplateParameter(outputBuffer, (uint)IENGINE_TEMPLATE_PARAMETER.PARAM_TEMPLATE_SIZE, ref templateSize);
                            if (resA != ErrorCodes.IENGINE_E_NOERROR)
                            {
                                return resA;
                            }
                            template = new byte[templateSize];
                            Array.Copy(outputBuffer, 0, template, 0, (template.Length));
                            return resA;
                        }
                    // Same steps as the ANSI case, using the ISO entry points.
                    case IENGINE_TEMPLATE_FORMAT.FORMAT_ISO:
                        {
                            byte[] outputBuffer = new byte[2048];
                            var resA = iengine.__ISO_CreateTemplate(width, height, imageRaw, outputBuffer);
                            if (resA != ErrorCodes.IENGINE_E_NOERROR)
                            {
                                return resA;
                            }
                            uint templateSize = 0;
                            resA = iengine.__ISO_GetTemplateParameter(outputBuffer, (uint)IENGINE_TEMPLATE_PARAMETER.PARAM_TEMPLATE_SIZE, ref templateSize);
                            if (resA != ErrorCodes.IENGINE_E_NOERROR)
                            {
                                return resA;
                            }
                            template = new byte[templateSize];
                            Array.Copy(outputBuffer, 0, template, 0, (template.Length));
                            return resA;
                        }
                    default:
                        return ErrorCodes.IENGINE_E_BADFORMAT;
                }
            }
            catch (Exception ex)
            {
                Exception(ex, @"Cannot extract temaplte");
            }
            // Reached only when an exception was caught; template stays an empty array.
            return ErrorCodes.IENGINE_E_BADIMAGE;
        }
        #endregion

        #region public class  
        /// <summary>
        /// Nested static class that groups the enums; the file's using static directive lets them
        /// be named without the consts prefix.
        /// </summary>
        public static class consts
        {
            #region Errors Enum
            /// <summary>
            /// Values mirror the native status codes. 0 means success, and failures fall in the
            /// 11xx and 12xx ranges. Most extern declarations below return this type directly.
            /// </summary>
            public enum ErrorCodes
            {
            IENGINE_E_NOERROR = 0,

            /// IENGINE_E_BADPARAM -> 1101
            IENGINE_E_BADPARAM = 1101,

            /// IENGINE_E_NOFINGERPRINT -> 1102
            IENGINE_E_NOFINGERPRINT = 1102,

            IENGINE_E_DBOPEN = 1111,

            IENGINE_E_DBFAILED = 1112,

            IENGINE_E_DBACCESSDENIED = 1113,

            IENGINE_E_BLANKIMAGE = 1114,

            IENGINE_E_BADIMAGE = 1115,

            IENGINE_E_INIT = 1116,

            IENGINE_E_FILE = 1117,

            IENGINE_E_BADUSER = 1118,

            IENGINE_E_BADINDEX = 1119,

            IENGINE_E_MEMORY = 1120,

            IENGINE_E_NULLPARAM = 1121,

            IENGINE_E_OTHER = 1122,

            IENGINE_E_NOIMAGE = 1123,

            IENGINE_E_INTERNAL = 1124,

            IENGINE_E_NONEXISTINGID = 1125,

            IENGINE_E_DUPLICATEID = 1126,

            IENGINE_E_BADUSERID = 1127,

            IENGINE_E_DBFULL = 1128,

            IENGINE_E_BADLICENSE = 1129,

            IENGINE_E_EXPIREDLICENSE = 1130,

            IENGINE_E_MISSINGDLL = 1131,

            IENGINE_E_BADFORMAT = 1132,

            IENGINE_E_BADVALUE = 1133,

            IENGINE_E_INCONSISTENTSIZE = 1134,

            IENGINE_E_BADTEMPLATE = 1135,

            IENGINE_E_QUERYSYNTAX = 1136,

            IENGINE_E_BADCRYPTKEY = 1140,

            IENGINE_E_SSL = 1141,

            IENGINE_E_SRVFAILED = 1201,

            IENGINE_E_CONSTR = 1202,

            IENGINE_E_CONTYPE = 1203,

            IENGINE_E_NOTCONNECTED = 1204,

            IENGINE_E_MAXCLIENTS = 1205,

            IENGINE_E_NONODE = 1206,

            IENGINE_E_NODEDISCONNECTED = 1207,

            IENGINE_E_TEMPORARY = 1208,

            IENGINE_E_PROTOCOL = 1209,

            IENGINE_E_PASSWORD = 1210,

            IENGINE_E_NOTSUPPORTED = 1211
            }
            #endregion

            #region PARAMETERS enum
            /// <summary>
            /// Of these formats, only FORMAT_ANSI and FORMAT_ISO are handled by the methods of this
            /// class.
            /// </summary>
            public  enum IENGINE_TEMPLATE_FORMAT
            {
                FORMAT_ICS = 1,
                FORMAT_ANSI = 2,
                FORMAT_ISO = 3,
                FORMAT_ANSI_PLUS = 4,
                FORMAT_ISO_PLUS = 5
            }

            public enum IENGINE_TEMPLATE_PARAMETER
            {
                PARAM_PRODUCT_OWNER = 0,
                PARAM_PRODUCT_VERSION = 1,
                /// <summary>
                /// The only parameter this class queries; it is cast to uint for the
                /// GetTemplateParameter calls.
                /// </summary>
                PARAM_TEMPLATE_SIZE = 2,
                PARAM_CAPTURE_EQUIPMENT_COMPLIANCE = 3,
                PARAM_CAPTURE_EQUIPMENT_ID = 4,
                PARAM_FINGER_VIEW_COUNT = 5,
                PARAM_FINGER_POSITION = 10,
                PARAM_IMPRESSION_TYPE = 11,
                PARAM_FINGER_QUALITY = 12,
            }
            #endregion
        }
        #endregion


        #region private class
        /// <summary>
        /// Bindings to idkit.dll declared with SetLastError = true. Entry points with two overloads
        /// take either a byte[] that receives data, or an nint so a caller can pass IntPtr.Zero to
        /// query only the length.
        /// </summary>
        private static class idkit
        {
            public static string AFIS_CUSTOM_USER_ID = "AFIS_CUSTOM_USER_ID";  
            
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_GetHardwareId", SetLastError = true)]
            internal static extern ErrorCodes IEngine_GetHardwareId(byte[] hwId, ref int length);
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_GetHardwareId", SetLastError = true)]
            internal static extern ErrorCodes IEngine_GetHardwareId(nint hwId, ref int length);

            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_InitModule", SetLastError = true)]
            internal static extern ErrorCodes IEngine_InitModule();
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_TerminateModule", SetLastError = true)]
            internal static extern ErrorCodes IEngine_TerminateModule();

            /// <summary>
            /// Returns a native handle as nint, the same type taken by IEngine_FreeUser,
            /// IEngine_AddFingerprint and IEngine_ExportUserTemplate.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_InitUser", SetLastError = true)]
            internal static extern nint IEngine_InitUser();
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_FreeUser", SetLastError = true)]
            internal static extern ErrorCodes IEngine_FreeUser(nint user);
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_AddFingerprint", SetLastError = true)]
            internal static extern ErrorCodes IEngine_AddFingerprint(nint user, EFingerTemplateFingerID fingerPosition, byte[] fingerprintImage);

            /// <summary>
            /// Follows the same length-query pattern as IEngine_GetHardwareId: the nint overload
            /// takes a null pointer and the byte[] overload receives the data.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_ExportUserTemplate", SetLastError = true)]
            internal static extern ErrorCodes IEngine_ExportUserTemplate(nint user, IENGINE_TEMPLATE_FORMAT format, byte[] templateData, ref int length);
            [System.Runtime.InteropServices.DllImport("idkit.dll", EntryPoint = "IEngine_ExportUserTemplate", SetLastError = true)]
            internal static extern ErrorCodes IEngine_ExportUserTemplate(nint user, IENGINE_TEMPLATE_FORMAT format, nint templateData, ref int length);

        }
        /// <summary>
        /// Bindings to iengine_ansi_iso.dll. Each managed name carries a double-underscore prefix,
        /// and EntryPoint maps it to the unprefixed native function.
        /// </summary>
        private static class iengine
        {
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "IEngine_SetLicenseContent")]
            internal static extern ErrorCodes __IEngine_SetLicenseContent(byte[] licenseContent, int length);
           
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "IEngine_Init")]
            internal static extern ErrorCodes __IEngine_Init();
           
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "IEngine_Terminate")]
            internal static extern ErrorCodes __IEngine_Terminate();

          
            /// <summary>
            /// [Out] on the byte[] overload makes the marshaller copy the engine's pixels back into
            /// the managed array after the call.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "IEngine_ConvertBMP")]
            internal static extern ErrorCodes __IEngine_ConvertBMP(byte[] bmpImage, ref int width, ref int height, [System.Runtime.InteropServices.Out] byte[] rawImage, ref int length);
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "IEngine_ConvertBMP")]
            internal static extern ErrorCodes __IEngine_ConvertBMP(byte[] bmpImage, ref int width, ref int height, [System.Runtime.InteropServices.Out] nint rawImage, ref int length);

            
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "IEngine_GetImageQuality")]
            internal static extern ErrorCodes __IEngine_GetImageQuality(int width, int height, byte[] rawImage, ref int quality);
           
            /// <summary>
            /// The Template buffer must be allocated by the caller; ImageGetTemplate passes 2048
            /// bytes.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "ANSI_CreateTemplate")]
            internal static extern ErrorCodes __ANSI_CreateTemplate(int width, int height, byte[] rawImage, [System.Runtime.InteropServices.Out] byte[] Template);
            
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "ANSI_GetTemplateParameter")]
            internal static extern ErrorCodes __ANSI_GetTemplateParameter(byte[] Template, uint parameter, ref uint value);
           
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "ISO_CreateTemplate")]
            internal static extern ErrorCodes __ISO_CreateTemplate(int width, int height, byte[] rawImage, [System.Runtime.InteropServices.Out] byte[] Template);
            
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "ISO_GetTemplateParameter")]
            internal static extern ErrorCodes __ISO_GetTemplateParameter(byte[] Template, uint parameter, ref uint value);

            
            /// <summary>
            /// The score is returned through the ref argument, while the return value only reports
            /// success or the error.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "ANSI_VerifyMatch")]
            internal static extern ErrorCodes __ANSI_VerifyMatch(byte[] probeTemplate, byte[] galleryTemplate, int maxRotation, ref int score);
           
            [System.Runtime.InteropServices.DllImport("iengine_ansi_iso.dll", EntryPoint = "ISO_VerifyMatch")]
            internal static extern ErrorCodes __ISO_VerifyMatch(byte[] probeTemplate, byte[] galleryTemplate, int maxRotation, ref int score);
          
        }


        #endregion
    }
}
