using System;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Imaging
{
    /// <summary>
    /// Class: ImageException
    /// Abstract: This is the exceptions for the imaging library.
    /// Exception thrown by embedded decoder.
    /// </summary>
    /// <remarks>
    /// In general, clients should be prepared to handle these exceptions.
    /// If the decoder does not fully initialize, the recommendation is to
    /// free the decoder and try again.  
    /// </remarks>
    public partial class ImageException : Exception
    {
        #region Native Methods
        /// <summary>
        /// Internal method to obtain a message associated with a given result code
        /// </summary>
        /// <param name="ErrorMessage">Array used to return a code's associated error message</param>
        /// <param name="RC">The ResultCode enumeration returned when a function fails</param>
        /// <returns>ResultCode associated with the Error Message array</returns>
        [DllImport("Decoder.dll", EntryPoint = "decGetErrorMessage", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern private ImageAssembly.ResultCodes hhpdecGetErrorMessage([Out] Char[] ErrorMessage, [In] ImageAssembly.ResultCodes RC);
        #endregion

        /// <summary>
        /// If the exception was thrown as a result of a failed function call, 
        /// this property will hold the result code associated with the exception.
        /// </summary>
        public ImageAssembly.ResultCodes ResultCode
        {
            // This returns Initialize unless the exception was created from a decoder result code.
            get { return m_ResultCode; }
        }
        //Contains the result code associated with the thrown exception
        private readonly ImageAssembly.ResultCodes m_ResultCode = ImageAssembly.ResultCodes.Initialize;

        #region Constructors

        /// <summary>
        /// Internal constructor used by the embedded decoder library
        /// </summary>
        internal ImageException()
            : base()
        {
        }

        /// <summary>
        /// Internal constructor used by the embedded decoder library
        /// </summary>
        /// <param name="Message">Message to place in exception</param>
        internal ImageException(String Message)
            : base(Message)
        {
        }

        /// <summary>
        /// Internal constructor used by the embedded decoder library
        /// </summary>
        /// <param name="Message">Message to place in exception</param>
        /// <param name="InnerException">Caught exception</param>
        internal ImageException(String Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }

        /// <summary>
        /// Internal constructor used by the embedded decoder library
        /// </summary>
        /// <param name="ResultCode">Decoder error code</param>
        internal ImageException(ImageAssembly.ResultCodes ResultCode)
            : base(DecodeResultToString(ResultCode) + " : RC=" + ResultCode)
        {
            // The field is readonly, so it can only be set here and in the other result-code
            // constructor. The remaining constructors leave it at Initialize.
            m_ResultCode = ResultCode;
        }

        /// <summary>
        /// Internal constructor used by the embedded decoder library
        /// </summary>
        /// <param name="ResultCode">Decoder error code</param>
        /// <param name="ex">Decoder error condition</param>
        internal ImageException(ImageAssembly.ResultCodes ResultCode, Exception ex)
            : base(DecodeResultToString(ResultCode) + " : RC=" + ResultCode, ex)
        {
            m_ResultCode = ResultCode;
        }

        #endregion

        /// <summary>
        /// Decodes result code to a string array
        /// </summary>
        /// <param name="ResultCode">Decoder error code</param>
        /// <returns>Message associated with decoder error code</returns>
        static private String DecodeResultToString(ImageAssembly.ResultCodes ResultCode)
        {
            try
            {
                // The native call fills this fixed 255-character buffer in place, so the message
                // it can return is limited to that length.
                char[] pszErrorMsg = new char[255];
                // Any exception from the native call, such as a missing Decoder.dll, propagates
                // out of this method and so out of the constructor that called it.
                hhpdecGetErrorMessage(pszErrorMsg, ResultCode);
                string msg = new string(pszErrorMsg);
                // Only the characters before the first NUL are kept, so the unused zeroed tail of
                // the buffer is dropped. If no NUL is found, all 255 characters are returned.
                int end = msg.IndexOf('\0');
                return end < 0 ? msg : msg.Substring(0, end);
            }
            catch (Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the error message that is associated with the exception.
        /// </summary>
        public override String Message
        {
            get
            {
                // Each read asks the native decoder again for the text of m_ResultCode. Exceptions
                // built without a result code keep the text passed to their constructor.
                return (m_ResultCode == ImageAssembly.ResultCodes.Initialize) ? base.Message : DecodeResultToString(m_ResultCode);
            }
        }

    }

}
