using System;
using System.IO;
using System.Windows.Forms;

namespace ZenroLin.Exceptions
{
    /// <summary>
    /// Reports exceptions. No web service address or contract is known, so every report is
    /// logged locally: a line in Exceptions.log beside this assembly, and on standard error.
    /// </summary>
    public static class ExceptionHandling
    {
        static readonly object logLock = new object();

        public static void LogExceptionThroughWebService(Exception ex, string userName)
        {
            Log(ex, userName);
        }

        public static void HandleException(Exception ex)
        {
            Log(ex, null);
        }

        /// <summary>
        /// The flag's meaning is named nowhere in the tree; the exception is logged either way.
        /// </summary>
        public static void HandleException(Exception ex, bool flag)
        {
            Log(ex, null);
        }

        public static void HandleExceptionWithOwnerForm(Exception ex, bool flag, Form ownerForm)
        {
            Log(ex, null);
        }

        static void Log(Exception ex, string userName)
        {
            String line = String.Format("{0:s} [{1}] {2}", DateTime.Now, userName ?? String.Empty, ex);
            try
            {
                lock (logLock)
                {
                    Console.Error.WriteLine(line);
                    String dir = Path.GetDirectoryName(typeof(ExceptionHandling).Assembly.Location);
                    File.AppendAllText(Path.Combine(dir, "Exceptions.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
