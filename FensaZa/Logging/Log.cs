namespace FensaZa.Logging
{
    using System;

    /// <summary>
    /// The log the AlriLor classes write to: one line per entry on stderr, the exception after it.
    /// </summary>
    public static class Log
    {
        public static void Exception(string source, Exception ex, string text)
        {
            Console.Error.WriteLine("{0} {1} EXCEPTION: {2}", DateTime.Now.ToString("s"), source, text);
            Console.Error.WriteLine(ex);
        }
    }
}
