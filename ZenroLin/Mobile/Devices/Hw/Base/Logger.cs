/*
 * Reports an exception through the web-service logger with the static UserName, or an empty string
 * when none is set.
 */
using System;
using ZenroLin.Exceptions;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public class Logger
    {
        public static string UserName { get; set; }

        public void Exception(Exception ex, string msg)
        {
            ExceptionHandling.LogExceptionThroughWebService(ex, UserName ?? string.Empty);
        }
    }
}
