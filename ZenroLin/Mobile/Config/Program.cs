using System;
using System.Linq;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Config
{
	internal static class Program
	{
		/// <summary>
		///   The main entrance of the app.
		/// </summary>
		[MTAThread]
		private static void Main(string[] args)
		{
			// With no arguments these defaults open MainForm with startZenroLin set.
			bool killDb = false;
			bool startZenroLin = true;
			bool skipDependencies = false;
			bool startMainForm = true;
			bool showMainFormOnly = true;
			string autoClientId = null;

			if (args.Length > 0)
			{
				// "-v" wins over every other flag and exits right after printing.
				if (args.Contains("-v"))
				{
					Console.WriteLine(Helper.ConfigAppVersion);
					return;
				}

				// "-kill" takes precedence over "-r" and "-rename". It only stops processes and
				// starts nothing.
				if (args.Contains("-kill"))
				{
					startZenroLin = false;
					startMainForm = false;
					killDb = false;
					showMainFormOnly = true;
				}
				else if (args.Contains("-r") || args.Contains("-rename"))
				{
					showMainFormOnly = true;
					startZenroLin = true;
					startMainForm = false;
					// "-rename" also renames the database, while "-r" only restarts.
					killDb = args.Contains("-rename");
				}
				else
				{
					// Determine if ZenroLin should be started after Reset or Upgrade occurs
					// The command line argument of "-s" will force ZenroLin to restart
					if (args.Contains("-s"))
					{
						startZenroLin = true;
					}

					// handle skip dependencies arguement
					if (args.Contains("-l"))
					{
						skipDependencies = true;
					}

					// Determine if an upgrade should take place.
					// The command line is -u "somePath\upgradeFileName.upgrade"
					if (args.Contains("-u"))
					{
						// After the Upgrading form closes, startMainForm is false and
						// showMainFormOnly is still true, so the kill and restart branch runs.
						startMainForm = false;

						var upg = new Upgrading
						          {
						          	TopMost = true,
						          	SkipDependencies = skipDependencies,
						          	StartZenroLin = startZenroLin
						          };

						// this argument will allow the Config.exe to be tested without the need of the proper environment setup
						if (!args.Contains("-d"))
						{
							// packages saved to a mobile device will have a -u argument that is full path
							var argsCol = args.ToList();
							// The path is the argument after "-u", with one surrounding quote
							// removed from each end.
							var uploadPathIndex = argsCol.IndexOf("-u");

							if (args.Length > uploadPathIndex + 1)
							{
								var uploadPath = argsCol[uploadPathIndex + 1];

								if (uploadPath.StartsWith("\""))
								{
									uploadPath = uploadPath.Remove(0, 1);
								}

								if (uploadPath.EndsWith("\""))
								{
									uploadPath = uploadPath.Remove(uploadPath.Length - 1, 1);
								}

								upg.PackagePath = uploadPath;
							}
							else
							{
								throw new Exception("Could not find upgrade path.");
							}
						}

						upg.Go();

						upg.BringToFront();

						Application.Run(upg);
					}

					// autoclientid used from Core for sales order retrieval
					if (args.Contains("-a"))
					{
						var argsCol = args.ToList();
						var autoclientIndex = argsCol.IndexOf("-a");

						if (args.Length > autoclientIndex + 1)
						{
							autoClientId = argsCol[autoclientIndex + 1];
						}
					}
				}
			}

			if (startMainForm)
			{
				var mf = new MainForm
				         {
				         	StartZenroLin = startZenroLin,
				         	SkipDependencies = skipDependencies,
				         	AutoClientId = autoClientId
				         };

				Application.Run(mf);
			}
			else if (showMainFormOnly || startZenroLin)
			{
				// Each kill is wrapped on its own so one failure does not stop the others.
				try
				{
					// this will kill the Application.exe is the target assembly
					Terranova.API.ProcessCE.FindAndKill("\\Program Files\\Zenrolin\\Application.exe");
				}
				catch // this is normal if the process isn't running
				{
				}

				try
				{
					// this will kill the service if the target assembly
					Terranova.API.ProcessCE.FindAndKill("\\Program Files\\Zenrolin\\ZenroLin.Mobile.DecoderService.exe");
				}
				catch
				{
				}

				try
				{
					Terranova.API.ProcessCE.FindAndKill("\\Program Files\\Zenrolin\\ZenroLin.Mobile.Devices.Honeywell.Hw.exe");
				}
				catch
				{
				}

				try
				{
					Terranova.API.ProcessCE.FindAndKill("\\Program Files\\Zenrolin\\ZenroLin.Mobile.Devices.Intermec.CN70.Hw.exe");
				}
				catch
				{
				}

				// Only true when "-rename" was given.
				if (killDb)
				{
					try
					{
						// This is rename only not delete.
						Core.DataAccess.BackupDeleteDatabase();
					}
					catch
					{
					}
				}

				if (startZenroLin)
				{
					try
					{
						System.Diagnostics.Process.Start(BaseConfig.ApplicationStartupPath + "Application.exe", "-autologin");
					}
					catch
					{
						// Do nothing... Just stop the exception!
					}
				}
			}
		} // Main

		/// <summary>
		///  Added to kill application.exe. 
		///  With v1.0.5400.21261 the process.start command was not
		///  terminating the current processes and so the next process
		///  was not started.
		/// </summary>
		private static void killApplicationExe()
		{
			try
			{
				// Makes two attempts at most: one retry after an exception, then gives up
				// silently.
				var iterationCount = 0;
				while (true)
				{
					try
					{
						System.Threading.Thread.Sleep(100);
						var procEntries = WinApi.WinHelper.EnumerateProcesses();
						foreach (var proc in procEntries)
						{
							if (proc != null && "Application.exe".Equals(proc.ExeName,
							                                             StringComparison.OrdinalIgnoreCase))
							{
								WinApi.WinHelper.KillProcess(proc.ID);
								// Stops after the first matching process, so other instances keep
								// running.
								break;
							}
						}
						break;
					}
					catch (Exception)
					{
						try
						{
							iterationCount++;
							if (iterationCount < 2)
							{
								continue;
							}
						}
						catch
						{
						}
						break;
					}
				}
			}
			catch
			{					
			}

			// Pauses again so the killed process can exit before anything is started.
			System.Threading.Thread.Sleep(100);	// sleep for 100 ms then start
		}
	}
}
