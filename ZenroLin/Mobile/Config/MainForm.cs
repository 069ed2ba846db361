using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Config
{
	/// <summary>
	/// Config.exe without a package: checks the dependencies, then starts the app and closes.
	/// </summary>
	public class MainForm : StatusForm
	{
		public bool StartZenroLin { get; set; }

		public bool SkipDependencies { get; set; }

		/// <summary>
		/// Passed on to the app (-a), used from Core for sales order retrieval.
		/// </summary>
		public string AutoClientId { get; set; }

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Application.DoEvents();

			if (!SkipDependencies)
			{
				CheckDependencies();
			}

			if (StartZenroLin)
			{
				Status = "Starting";
				Application.DoEvents();
				try
				{
					Process.Start(BaseConfig.ApplicationStartupPath + "Application.exe",
					              "-autologin" + (string.IsNullOrEmpty(AutoClientId) ? "" : " -a " + AutoClientId));
				}
				catch (Exception ex)
				{
					Helper.WriteToUpgradeErrorLog(ex);
				}
				Close();
			}
			else
			{
				Status = "Done";
			}
		}
	}
}
