using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;
using ZenroLin.Mobile.Core;

namespace ZenroLin.Mobile.Tests
{
	/// <summary>
	/// Starts the programs in bin/ under Mono as a user would, with the device folders laid out.
	/// </summary>
	internal static class Issue2Programs
	{
		// the test runner runs a shadow copy: the CodeBase is bin/
		public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(Issue2Programs).Assembly.CodeBase).LocalPath);
		public static readonly string AppLog = Path.Combine(Bin, "Application.log");

		static Issue2Programs()
		{
			// Runs once, before Issue2Programs is first used; the script is not a .exe, so it runs
			// directly under bash, and a nonzero exit fails the test.
			Mono("/bin/bash", "\"" + Path.Combine(Bin, "..", "stubs", "device-folders.sh") + "\"", Bin, null);
		}

		public static Process Start(string program, string args, string cwd, IDictionary<string, string> env, bool output = false)
		{
			// With cwd null the program runs in bin/; with output set, the caller must read
			// standard output.
			var info = new ProcessStartInfo(program, args)
			           {
			           	UseShellExecute = false,
			           	RedirectStandardOutput = output,
			           	WorkingDirectory = cwd ?? Bin
			           };
			// Set before the caller's variables, so a caller's env could override it.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			foreach (var e in env ?? new Dictionary<string, string>())
			{
				info.EnvironmentVariables[e.Key] = e.Value;
			}
			return Process.Start(info);
		}

		/// <summary>
		/// Runs a program (mono X.exe when it is a .exe of bin/) to its end; gives its output when asked
		/// (only of programs that start no other: a started one would hold the output open).
		/// </summary>
		public static string Mono(string program, string args, string cwd = null, IDictionary<string, string> env = null, bool output = false)
		{
			// A .exe is resolved against bin/ and run as "mono <path>"; other programs, such as
			// bash or mcs, run as named.
			if (program.EndsWith(".exe"))
			{
				args = "\"" + Path.Combine(Bin, program) + "\" " + args;
				program = "mono";
			}
			using (var p = Start(program, args, cwd, env, output))
			{
				// Reads to the end before waiting, so a child can't block on a full output pipe;
				// ReadToEnd returns only once the output closes.
				var text = output ? p.StandardOutput.ReadToEnd() : null;
				Assert.True(p.WaitForExit(90000), program + " " + args + " did not end");
				Assert.True(p.ExitCode == 0, program + " " + args + " in " + cwd + " ended with " + p.ExitCode);
				return text;
			}
		}

		/// <summary>Compiles a small program against bin/ with mcs, runs it and expects it to end, with 0, within 30 s.</summary>
		public static void CompileAndRunToEnd(string name, string code, string references)
		{
			string source = Path.Combine(Path.GetTempPath(), name + ".cs");
			string exe = Path.Combine(Bin, name + ".exe");
			File.WriteAllText(source, code);
			try
			{
				// The exe is written into bin/ so that Mono finds the referenced bin/ assemblies
				// beside it.
				Mono("mcs", references + " -out:\"" + exe + "\" \"" + source + "\"");
				using (var program = Start("mono", "\"" + exe + "\"", null, null))
				{
					bool ended = program.WaitForExit(30000);
					// Killed before the assert, so a hung program doesn't outlive the failed test.
					if (!ended)
						program.Kill();
					Assert.True(ended, name + " did not end");
					Assert.Equal(0, program.ExitCode);
				}
			}
			finally
			{
				// Deleted even when compiling or running failed.
				File.Delete(exe);
				File.Delete(source);
			}
		}

		public static string[] AppStarts()
		{
			// No log yet means no start so far; CleanUp deletes the log between tests.
			return File.Exists(AppLog) ? File.ReadAllLines(AppLog) : new string[0];
		}

		/// <summary>Starts the app stand-in from the device folder, as the device runs it, and waits until it runs.</summary>
		public static Process StartApp()
		{
			var before = AppStarts().Length;
			// Its only argument makes the log line "started: running".
			var app = Start("mono", "\"/Program Files/Zenrolin/Application.exe\" running", null, null);
			WaitFor(() => AppStarts().Length > before);
			return app;
		}

		/// <summary>Ids of the running app stand-ins of this bin/ (mono ...bin/Application.exe or the device folder's).</summary>
		public static int[] AppPids()
		{
			var pids = new List<int>();
			foreach (var dir in Directory.GetDirectories("/proc"))
			{
				int pid;
				string cmdline;
				try
				{
					if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
					cmdline = File.ReadAllText(dir + "/cmdline").Replace('\\', '/');
				}
				catch (IOException)
				{
					// An entry that can't be read, such as one whose process just ended, is
					// skipped.
					continue;
				}
				// The raw cmdline is NUL-separated; each path lies within a single argument, so a
				// plain Contains finds it.
				if (cmdline.Contains(Bin + "/Application.exe") || cmdline.Contains("/Program Files/Zenrolin/Application.exe"))
				{
					pids.Add(pid);
				}
			}
			return pids.ToArray();
		}

		public static void WaitFor(Func<bool> condition)
		{
			// Polls up to 100 times, 100 ms apart (about 10 s), then checks once more, so a
			// condition met on the last poll still passes.
			for (var i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(condition());
		}

		/// <summary>Stops every app stand-in still running and deletes what the programs wrote into bin/.</summary>
		public static void CleanUp(params string[] files)
		{
			foreach (var pid in AppPids())
			{
				// ArgumentException means the process ended in the meantime.
				try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { }
			}
			// These three are always deleted, as well as the caller's names; deleting a file that
			// isn't there does nothing.
			foreach (var f in files.Concat(new[] {"Application.log", "Upgrade.config", "UpgradeErrors.txt"}))
			{
				File.Delete(Path.Combine(Bin, f));
			}
		}

		/// <summary>A device path (\tmp\x\y) for a path of this machine.</summary>
		public static string DevicePath(string path)
		{
			// Only swaps separators: /tmp/x becomes \tmp\x, with no drive letter.
			return path.Replace('/', '\\');
		}
	}

	public class Issue2_ConfigTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh folder.
		/// </summary>
		private readonly string temp = Path.Combine(Path.GetTempPath(), "issue2-" + Guid.NewGuid().ToString("N"));

		public Issue2_ConfigTests()
		{
			Directory.CreateDirectory(temp);
			// Clears what an earlier run may have left, before this test starts.
			Issue2Programs.CleanUp();
		}

		public void Dispose()
		{
			// The files these tests make Config write into bin/.
			Issue2Programs.CleanUp("Issue2A.txt", "New.dll", "Changed.dll", "Same.dll");
			Directory.Delete(temp, true);
		}

		[Fact]
		public void Version_PrintsTheProgramsVersion()
		{
			var output = Issue2Programs.Mono("Config.exe", "-v", output: true);

			Assert.Matches(@"^1\.0\.[1-9]\d*\.\d+$", output.Trim());
			Assert.Equal(AssemblyName.GetAssemblyName(Path.Combine(Issue2Programs.Bin, "Config.exe")).Version.ToString(), output.Trim());
		}

		private string WritePackage(params UpgradeItem[] items)
		{
			// Each call overwrites the same temp/package.upgrade, an XML List<UpgradeItem>.
			var package = Path.Combine(temp, "package.upgrade");
			using (var writer = File.CreateText(package))
			{
				new XmlSerializer(typeof(List<UpgradeItem>)).Serialize(writer, items.ToList());
			}
			return package;
		}

		private UpgradeItem Item(string name, string content, string destination, DateTime date)
		{
			// Writes the content into temp/name; the item names it by its bare name and by its
			// device path.
			File.WriteAllText(Path.Combine(temp, name), content);
			return new UpgradeItem
			       {
			       	DeviceUpgradeGuid = Guid.NewGuid(),
			       	UpgradeFileLocation = name,
			       	UpgradeTempLocation = Issue2Programs.DevicePath(Path.Combine(temp, name)),
			       	UpgradeFileDestination = destination,
			       	UpgradeDate = date,
			       	Version = "2.0"
			       };
		}

		[Fact]
		public void Upgrade_CopiesThePackagesFilesLogsThemInDateOrderAndRestartsTheApp()
		{
			// The app runs first, so the test can see Config stop it and start it again.
			var running = Issue2Programs.StartApp();
			Directory.CreateDirectory(Path.Combine(temp, "out"));
			// Listed February first, January second; the relative destination .\Issue2A.txt must
			// land in bin/ (checked below), although Config runs in temp.
			var package = WritePackage(Item("a.txt", "first file", @".\Issue2A.txt", new DateTime(2024, 2, 1)),
			                           Item("b.txt", "second file", Issue2Programs.DevicePath(Path.Combine(temp, "out", "b.txt")), new DateTime(2024, 1, 1)));

			Issue2Programs.Mono("Config.exe", "-l -u \"" + Issue2Programs.DevicePath(package) + "\"", temp);

			Assert.Equal("first file", File.ReadAllText(Path.Combine(Issue2Programs.Bin, "Issue2A.txt")));
			Assert.Equal("second file", File.ReadAllText(Path.Combine(temp, "out", "b.txt")));
			var upgrades = XDocument.Load(Path.Combine(Issue2Programs.Bin, "Upgrade.config")).Root.Element("upgrades").Elements("upgrade").ToList();
			// Logged in date order, January's b.txt before February's a.txt, not in package order.
			Assert.Equal(new[] {"b.txt", "a.txt"}, upgrades.Select(u => (string)u.Attribute("UpgradeFileLocation")));
			Assert.All(upgrades, u => Assert.NotEqual("", (string)u.Attribute("AppliedDate")));
			Assert.True(running.WaitForExit(10000));
			Issue2Programs.WaitFor(() => Issue2Programs.AppStarts().Length == 2);
			Assert.Equal("started: -autologin", Issue2Programs.AppStarts().Last());
			Assert.Single(Issue2Programs.AppPids());
		}

		[Fact]
		public void Upgrade_WithARebootItem_AsksTheDeviceToResetAndNeverPowersOff()
		{
			var power = Path.Combine(temp, "power.log");
			// Select is used only to set Reboot on the single item.
			var package = WritePackage(new[] {Item("a.txt", "first file", @".\Issue2A.txt", new DateTime(2024, 2, 1))}
			                           .Select(i => { i.Reboot = true; return i; }).ToArray());

			Issue2Programs.Mono("Config.exe", "-l -u \"" + Issue2Programs.DevicePath(package) + "\"", temp,
			                    new Dictionary<string, string> {{"COREDLL_POWER_LOG", power}});

			Assert.Equal("first file", File.ReadAllText(Path.Combine(Issue2Programs.Bin, "Issue2A.txt")));
			// Assert.Single requires exactly one logged power call, so no second request followed
			// the first.
			var request = Assert.Single(File.ReadAllLines(power));
			Assert.EndsWith("SetSystemPowerState state=(null) flags=0x800000 options=0x1000", request);
		}

		[Fact]
		public void Upgrade_OfAMissingPackage_IsLoggedAndTheAppIsStillStarted()
		{
			Issue2Programs.Mono("Config.exe", "-l -u \"" + Issue2Programs.DevicePath(Path.Combine(temp, "missing.upgrade")) + "\"", temp);

			// The error log is written into Config's working folder, temp, and names the missing
			// package.
			Assert.Contains("missing.upgrade", File.ReadAllText(Path.Combine(temp, "UpgradeErrors.txt")));
			Assert.False(File.Exists(Path.Combine(Issue2Programs.Bin, "Upgrade.config")));
			// The failed upgrade still ends with one start of the app.
			Issue2Programs.WaitFor(() => Issue2Programs.AppStarts().Length == 1);
			Assert.Equal("started: -autologin", Issue2Programs.AppStarts().Last());
		}

		[Fact]
		public void Kill_StopsTheAppAndDoesNotStartIt()
		{
			var running = Issue2Programs.StartApp();

			// With no cwd given, Config runs in bin/.
			Issue2Programs.Mono("Config.exe", "-kill");

			Assert.True(running.WaitForExit(10000));
			// Still the single start from StartApp: -kill must not start the app again.
			Assert.Single(Issue2Programs.AppStarts());
			Assert.Empty(Issue2Programs.AppPids());
		}

		[Fact]
		public void Rename_MovesTheDatabaseAsideAndRestartsTheApp()
		{
			var running = Issue2Programs.StartApp();
			var database = Path.Combine(Issue2Programs.Bin, DataAccess.DatabaseFile);
			File.WriteAllText(database, "local data");

			Issue2Programs.Mono("Config.exe", "-rename");

			Assert.False(File.Exists(database));
			// Exactly one backup named DatabaseFile.<something>.bak, holding the old content.
			var backup = Assert.Single(Directory.GetFiles(Issue2Programs.Bin, DataAccess.DatabaseFile + ".*.bak"));
			Assert.Equal("local data", File.ReadAllText(backup));
			// CleanUp doesn't know this name, so the test deletes it itself.
			File.Delete(backup);
			Assert.True(running.WaitForExit(10000));
			Issue2Programs.WaitFor(() => Issue2Programs.AppStarts().Length == 2);
			Assert.Equal("started: -autologin", Issue2Programs.AppStarts().Last());
		}

		/// <summary>The dependency folder that the shipped bin/app.config names.</summary>
		private static string DependenciesFolder()
		{
			// Single throws when the key is missing or appears twice.
			return XDocument.Load(Path.Combine(Issue2Programs.Bin, "app.config")).Root.Element("appSettings").Elements("add")
			                .Single(e => (string)e.Attribute("key") == "DeviceDependenciesFolder").Attribute("value").Value;
		}

		[Fact]
		public void MainForm_DownloadsNewAndChangedDependenciesThenStartsTheAppWithTheClientId()
		{
			var deps = Directory.CreateDirectory(Path.Combine(temp, DependenciesFolder())).FullName;
			File.WriteAllText(Path.Combine(deps, "New.dlldep"), "new");
			File.WriteAllText(Path.Combine(deps, "Changed.dlldep"), "changed v2");
			File.WriteAllText(Path.Combine(deps, "Same.dlldep"), "same");
			File.WriteAllText(Path.Combine(Issue2Programs.Bin, "Changed.dll"), "changed v1");
			File.WriteAllText(Path.Combine(Issue2Programs.Bin, "Same.dll"), "same");
			var sameTime = new DateTime(2020, 1, 1);
			// An old timestamp on Same.dll: if the time is still 2020 afterwards (checked below),
			// the file was not rewritten.
			File.SetLastWriteTime(Path.Combine(Issue2Programs.Bin, "Same.dll"), sameTime);

			using (var server = Issue2Programs.Start("mono", "\"" + Path.Combine(Issue2Programs.Bin, "DeviceSetupService.exe") + "\" \"" + temp + "\"", temp, null, true))
			{
				try
				{
					// Waits for the server's first line before starting Config, so it listens at
					// 8801 by then.
					Assert.StartsWith("DeviceSetup stand-in on http://127.0.0.1:8801/", server.StandardOutput.ReadLine());

					// The client id 42 is expected to reach the app's start: "-autologin -a 42".
					Issue2Programs.Mono("Config.exe", "-a 42");
				}
				finally
				{
					// Killed in finally, so the server doesn't outlive a failed assert.
					server.Kill();
				}
			}

			Assert.Equal("new", File.ReadAllText(Path.Combine(Issue2Programs.Bin, "New.dll")));
			Assert.Equal("changed v2", File.ReadAllText(Path.Combine(Issue2Programs.Bin, "Changed.dll")));
			Assert.Equal(sameTime, File.GetLastWriteTime(Path.Combine(Issue2Programs.Bin, "Same.dll")));
			Issue2Programs.WaitFor(() => Issue2Programs.AppStarts().Length == 1);
			Assert.Equal("started: -autologin -a 42", Assert.Single(Issue2Programs.AppStarts()));
		}

		[Fact]
		public void Download_ThatBreaksOff_LeavesNoFileThatTheCacheWouldTakeForAWholeOne()
		{
			// Port 0 lets the system pick a free port; a raw TCP listener can send a broken reply
			// that an HTTP server wouldn't.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/logo.png";
			var file = Path.Combine(temp, "Cache", "logo.png");
			// a chunked answer that breaks off inside its second chunk
			Task.Run(() =>
			{
				using (var client = listener.AcceptTcpClient())
				{
					var stream = client.GetStream();
					// Reads up to 4096 bytes of the request and ignores them.
					stream.Read(new byte[4096], 0, 4096);
					// Chunk sizes are hex: the first chunk, 4 bytes "logo", is whole; the second
					// announces 0x10 (16) bytes but only "bro" (3) arrives before the connection
					// closes.
					var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n4\r\nlogo\r\n10\r\nbro");
					stream.Write(reply, 0, reply.Length);
				}
			});
			try
			{
				// xUnit's Assert.Throws needs exactly Exception, not a subclass.
				Assert.Throws<Exception>(() => Config.DownloadHelper.Download(url, file));
				// No partial logo.png may remain, or a later read of the cache would take it for a
				// whole file.
				Assert.False(File.Exists(file));
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void MainForm_WithSkipDependencies_AsksNoServerAndStartsTheApp()
		{
			Issue2Programs.Mono("Config.exe", "-l", temp);

			// No UpgradeErrors.txt in Config's working folder.
			Assert.False(File.Exists(Path.Combine(temp, "UpgradeErrors.txt")));
			Issue2Programs.WaitFor(() => Issue2Programs.AppStarts().Length == 1);
			// One start, with -autologin as its only argument.
			Assert.Equal("started: -autologin", Assert.Single(Issue2Programs.AppStarts()));
		}
	}
}
