namespace MiveRix.Embedded.Imaging
{
	/// <summary>
	/// Class: ImageException
	/// Abstract: This is the exceptions for the imaging library.
	/// </summary>
	public class ImageException : System.Exception
	{
		/// <summary>
		/// CharSet.Unicode marshals the char array as 2-byte wide characters.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Decoder.dll", EntryPoint="decGetErrorMessage", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
		private static extern ImageAssembly.ResultCodes hhpdecGetErrorMessage([System.Runtime.InteropServices.Out] char[] ErrorMessage, [System.Runtime.InteropServices.In] ImageAssembly.ResultCodes RC);
		public ImageAssembly.ResultCodes ResultCode
		{
			get
			{
				return m_ResultCode;
			}
		}

		private readonly ImageAssembly.ResultCodes m_ResultCode = ImageAssembly.ResultCodes.Initialize;
		internal ImageException() { }
		internal ImageException(string Message):base(Message) {}


		internal ImageException(string Message, System.Exception InnerException):base(Message, InnerException) {}
		/// <summary>
		/// Builds the message as the decoder text, then " : RC=" and the enum name.
		/// </summary>
		internal ImageException(ImageAssembly.ResultCodes ResultCode):base(DecodeResultToString(ResultCode) + " : RC=" + ResultCode.ToString())
		{
			m_ResultCode = ResultCode;

		}
        internal ImageException(ImageAssembly.ResultCodes ResultCode, System.Exception ex):base(DecodeResultToString(ResultCode) + " : RC=" + ResultCode.ToString(), ex)
        {
            m_ResultCode = ResultCode;
        }


		// Converts the result code into a string message.
		private static string DecodeResultToString(ImageAssembly.ResultCodes ResultCode)
		{
			try
			{
				// Note: In C++ a character is only 1 byte, but in C# a character is 2 bytes!!!
				char[] buffer = new char[255];
				// The decoder's own return code is ignored; only the buffer is read.
				hhpdecGetErrorMessage(buffer, ResultCode);
				string s = new string(buffer);
				// The decoder's text ends at the first NUL. If the buffer holds no NUL, IndexOf
				// returns -1 and Substring throws.
				return s.Substring(0, s.IndexOf("\0"));
			}
			catch (System.Exception)
			{
				throw;
			}
		}
		public override string Message
		{
			get
			{
				// Always re-decodes the stored code, so the text passed to a string constructor
				// never shows here; those instances report the decoder's text for Initialize.
				return DecodeResultToString(m_ResultCode);
			}
		}
	}
}
