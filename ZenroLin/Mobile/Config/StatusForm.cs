using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Config
{
	/// <summary>
	/// The screen Config.exe shows while it works: the logo, a status line and a progress bar.
	/// </summary>
	public class StatusForm : Form
	{
		private readonly Label statusLabel;
		private readonly ProgressBar progressBar;

		public StatusForm()
		{
			Text = "ZenroLin Config";
			ClientSize = new Size(240, 180);
			BackColor = Color.White;

			var logo = new PictureBox
			           {
			           	Image = Helper.GetLogo(),
			           	SizeMode = PictureBoxSizeMode.CenterImage,
			           	Bounds = new Rectangle(0, 20, 240, 64)
			           };
			statusLabel = new Label {Bounds = new Rectangle(10, 100, 220, 30), TextAlign = ContentAlignment.MiddleCenter};
			progressBar = new ProgressBar {Bounds = new Rectangle(10, 140, 220, 20), Minimum = 0, Maximum = 100};

			Controls.Add(logo);
			Controls.Add(statusLabel);
			Controls.Add(progressBar);
		}

		public string Status
		{
			get { return statusLabel.Text; }
			set { statusLabel.Text = value; }
		}

		public int Progress
		{
			get { return progressBar.Value; }
			set { progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value)); }
		}

		/// <summary>
		/// Downloads the missing or changed dependencies from the first licence server that answers.
		/// A failure is shown and written to UpgradeErrors.txt.
		/// </summary>
		protected void CheckDependencies()
		{
			foreach (var licServerUrl in BaseConfig.LicenseServerUrls)
			{
				try
				{
					Helper.CheckDependencies(licServerUrl, null, null,
					                         p =>
					                         {
					                         	Progress = p;
					                         	Application.DoEvents();
					                         },
					                         s =>
					                         {
					                         	Status = s;
					                         	Application.DoEvents();
					                         });
					return;
				}
				catch (Exception ex)
				{
					Status = @"Error: See UpgradeErrors.txt";
					Helper.WriteToUpgradeErrorLog(ex);
				}
			}
		}
	}
}
