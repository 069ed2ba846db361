using System;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Config
{
	/// <summary>
	/// Applies an upgrade package (Config.exe -u "package") and closes itself when done.
	/// </summary>
	public class Upgrading : StatusForm
	{
		private readonly Timer closeTimer = new Timer {Interval = 1000};

		public Upgrading()
		{
			closeTimer.Tick += (s, e) =>
			                   {
			                   	closeTimer.Enabled = false;
			                   	Close();
			                   };
		}

		public bool SkipDependencies { get; set; }

		public bool StartZenroLin { get; set; }

		/// <summary>
		/// The package to apply; none in the test mode (-d).
		/// </summary>
		public string PackagePath { get; set; }

		/// <summary>
		/// Shows the form, checks the dependencies (unless SkipDependencies) and applies the package,
		/// then closes the form once it runs.
		/// </summary>
		public void Go()
		{
			Show();
			Application.DoEvents();

			if (!SkipDependencies)
			{
				CheckDependencies();
			}

			if (PackagePath != null)
			{
				try
				{
					Helper.Upgrade(PackagePath, this);
				}
				catch (Exception ex)
				{
					Status = @"Error: See UpgradeErrors.txt";
					Helper.WriteToUpgradeErrorLog(ex);
				}
			}

			closeTimer.Enabled = true;
		}
	}
}
