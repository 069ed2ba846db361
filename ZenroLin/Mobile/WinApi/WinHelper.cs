using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZenroLin.Mobile.WinApi
{
	/// <summary>
	/// A running process: its program's file name and its id.
	/// </summary>
	public class ProcessEntry
	{
		public string ExeName { get; set; }

		public int ID { get; set; }
	}

	public static class WinHelper
	{
		public static ProcessEntry[] EnumerateProcesses()
		{
			return Process.GetProcesses().Select(p => new ProcessEntry {ExeName = ExeName(p), ID = p.Id}).ToArray();
		}

		public static void KillProcess(int id)
		{
			Process.GetProcessById(id).Kill();
		}

		/// <summary>
		/// The program's file name. Under Mono a .exe runs as "mono X.exe": then it is the X.exe of the command line.
		/// </summary>
		private static string ExeName(Process process)
		{
			var cmdline = "/proc/" + process.Id + "/cmdline";
			if (process.ProcessName.StartsWith("mono") && File.Exists(cmdline))
			{
				var exe = File.ReadAllText(cmdline).Split('\0').Skip(1).FirstOrDefault(a => a.Length > 0 && !a.StartsWith("-"));
				if (exe != null)
				{
					return Path.GetFileName(exe.Replace('\\', '/'));
				}
			}
			return process.ProcessName + ".exe";
		}
	}
}
