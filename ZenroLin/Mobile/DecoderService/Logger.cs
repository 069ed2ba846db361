/*
 * Sends each exception to the exception web service, tagged with the shared static user name.
 */
using System;

namespace ZenroLin.Mobile.DecoderService
{
    public class Logger
    {
        public static String UserName { get; set; }
        public void Exception(Exception ex, string msg)
        {
            Exceptions.ExceptionHandling.LogExceptionThroughWebService(ex, UserName ?? String.Empty);
        }
    }
}
