/*
 * Declares native window calls from coredll.dll, bound to their Unicode entry points, to find a
 * window by class or title, step to its child and sibling windows, read its text and class name
 * and bring it to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Utility
{
    /// <summary>
    /// The window functions of the operating system that UtilMethods uses to find windows.
    /// </summary>
    internal static class WinAPI
    {
        /// <summary>
        /// These are the uCmd values for GetWindow: Child gives a window's first child, and Next
        /// gives the sibling that follows it.
        /// </summary>
        internal enum GetWindowType
        {
            Next = 2,
            Child = 5
        }

        [DllImport("coredll.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr sysFindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Fills the caller's buffer with up to nMaxCount chars and returns how many it copied.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int sysGetWindowText(IntPtr hWnd, [In, Out] char[] lpString, int nMaxCount);

        [DllImport("coredll.dll", EntryPoint = "GetWindow", SetLastError = true)]
        internal static extern IntPtr sysGetWindow(IntPtr hWnd, GetWindowType uCmd);

        [DllImport("coredll.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int sysGetClassName(IntPtr hWnd, [In, Out] char[] lpClassName, int nMaxCount);

        [DllImport("coredll.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
        internal static extern bool sysSetForegroundWindow(IntPtr hWnd);
    }
}
