using System.Diagnostics;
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
			return Process.GetProcesses().Select(p => new ProcessEntry { ExeName = p.ProcessName + ".exe", ID = p.Id }).ToArray();
		}

		public static void KillProcess(int id)
		{
			Process.GetProcessById(id).Kill();
		}
	}
}
