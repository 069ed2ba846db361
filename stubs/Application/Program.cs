// Stand-in for Application.exe, the main ZenroLin app (not in this tree), which Config.exe starts and stops.
// It appends "started: <arguments>" to Application.log beside itself and runs until it is killed.
using System;
using System.IO;
using System.Threading;

namespace StandIn.Application
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var exe = typeof(Program).Assembly.Location;
            File.AppendAllText(Path.ChangeExtension(exe, ".log"), "started: " + string.Join(" ", args) + Environment.NewLine);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
