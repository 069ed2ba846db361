// Stand-in for Terranova.API.ProcessCE, the Windows CE process library that Config.exe calls
// (no registry serves it). Only the member Config.exe calls: FindAndKill(path).
// Here a program runs either natively or, for a .exe, as "mono X.exe", so the program path of a
// process is the first word of /proc/<pid>/cmdline, or the first non-option word after mono.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Terranova.API
{
    public static class ProcessCE
    {
        [DllImport("libc", EntryPoint = "realpath")]
        private static extern IntPtr realpath(string path, IntPtr resolved);

        [DllImport("libc", EntryPoint = "free")]
        private static extern void free(IntPtr ptr);

        /// <summary>
        /// Kills every running process whose program path is <paramref name="fullExePath"/>
        /// (a device path such as \Program Files\Zenrolin\Application.exe); throws when none runs.
        /// </summary>
        public static void FindAndKill(string fullExePath)
        {
            var wanted = RealPath(fullExePath.Replace('\\', '/'));
            var killed = 0;
            var self = Process.GetCurrentProcess().Id;

            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid) || pid == self)
                {
                    continue;
                }

                var program = ProgramPath(dir);
                if (program == null || !string.Equals(RealPath(program), wanted, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                try
                {
                    Process.GetProcessById(pid).Kill();
                    killed++;
                }
                catch (ArgumentException)
                {
                    // it ended meanwhile
                }
            }

            if (killed == 0)
            {
                throw new Exception("Process not found: " + fullExePath);
            }
        }

        private static string ProgramPath(string procDir)
        {
            string[] args;
            string cwd;
            try
            {
                args = File.ReadAllText(procDir + "/cmdline", Encoding.UTF8).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                cwd = RealPath(procDir + "/cwd");
            }
            catch (Exception)
            {
                return null; // gone, or not ours to read
            }

            if (args.Length == 0)
            {
                return null;
            }

            var program = args[0];
            if (Path.GetFileName(program).StartsWith("mono", StringComparison.Ordinal))
            {
                program = null;
                for (var i = 1; i < args.Length && program == null; i++)
                {
                    if (!args[i].StartsWith("-", StringComparison.Ordinal))
                    {
                        program = args[i];
                    }
                }
            }

            if (program == null)
            {
                return null;
            }

            program = program.Replace('\\', '/');
            return Path.IsPathRooted(program) || cwd == null ? program : Path.Combine(cwd, program);
        }

        // The path with its links resolved, so that /Program Files/Zenrolin/X.exe matches the folder it points at.
        private static string RealPath(string path)
        {
            var resolved = realpath(path, IntPtr.Zero);
            if (resolved == IntPtr.Zero)
            {
                return path;
            }

            try
            {
                return Marshal.PtrToStringAnsi(resolved);
            }
            finally
            {
                free(resolved);
            }
        }
    }
}
