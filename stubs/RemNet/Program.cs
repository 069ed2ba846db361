// Stand-in for \Windows\RemNet.exe, the device's dial-up program that RemNetProxy starts.
// It appends "started: <arguments>" to \Windows\RemNet.log (/Windows/RemNet.log here) and ends.
using System;
using System.IO;

namespace StandIn.RemNet
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            File.AppendAllText(@"\Windows\RemNet.log", "started: " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
