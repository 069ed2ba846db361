using System;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Decoding
{
    /// <summary>
    /// Exception thrown by the decoder wrapper: either from a decoder result code, whose text
    /// the decoder supplies, or from a message of its own.
    /// </summary>
    public class DecodeException : Exception
    {
        [DllImport("Decoder.dll", EntryPoint = "decGetErrorMessage", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern private DecodeAssembly.ResultCodes hhpdecGetErrorMessage([Out] Char[] ErrorMessage, [In] DecodeAssembly.ResultCodes RC);

        private readonly DecodeAssembly.ResultCodes m_ResultCode = DecodeAssembly.ResultCodes.Initialize;

        /// <summary>
        /// The decoder result code, or Initialize when the exception carries only a message.
        /// </summary>
        public DecodeAssembly.ResultCodes ResultCode
        {
            get { return m_ResultCode; }
        }

        internal DecodeException(String Message)
            : base(Message)
        {
        }

        internal DecodeException(DecodeAssembly.ResultCodes ResultCode)
            : base(DecodeResultToString(ResultCode) + " : RC=" + ResultCode)
        {
            m_ResultCode = ResultCode;
        }

        static private String DecodeResultToString(DecodeAssembly.ResultCodes ResultCode)
        {
            char[] pszErrorMsg = new char[255];
            hhpdecGetErrorMessage(pszErrorMsg, ResultCode);
            string msg = new string(pszErrorMsg);
            int end = msg.IndexOf('\0');
            return end < 0 ? msg : msg.Substring(0, end);
        }
    }
}
