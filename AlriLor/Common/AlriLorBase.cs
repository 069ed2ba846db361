namespace AlriLor.Common
{
    using System;
    using FensaZa.Logging;

    /// <summary>
    /// Base of the AlriLor classes that log their failures.
    /// </summary>
    public abstract class AlriLorBase
    {
        protected void Exception(Exception ex, string text)
        {
            Log.Exception(GetType().Name, ex, text);
        }
    }
}
