/*
 * An exception that carries a SigResult code along with its message; the constructor fixes the
 * code and the Result property reads it back.
 */
using System;

namespace MiveRix.Embedded.SignatureUserControl
{
    /// <summary>
    /// Signature control exceptions, carrying the result code of the failure.
    /// </summary>
    public class SignatureException : Exception
    {
        public enum SigResult
        {
            sigMemoryError,
            sigInvalidArgument
        }

        /// <summary>
        /// Readonly and set only in the constructor, so a caught exception's code cannot change.
        /// </summary>
        private readonly SigResult m_Result;
        public SigResult Result
        {
            get
            {
                return m_Result;
            }
        }

        public SignatureException(SigResult Result, string Message)
            : base(Message)
        {
            m_Result = Result;
        }
    }
}
