/*
 * Supplies the configuration app's shared utilities: loading images and streams from a web cache,
 * a local path or embedded resources, applying an upgrade package, and checking device
 * dependencies against the license server. GetLogo and GetImage go through GetFileStream, which
 * picks a source by the shape of the string. Upgrade deserializes a package and applies its items
 * in date order. It records each applied item in Upgrade.config, then reboots or restarts
 * Application.exe. CheckDependencies takes its folder and key from app.config when they are not
 * given, asks the service built by GetDeviceSetup for the dependency list, and downloads only
 * files that are missing locally or whose MD5 differs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ZenroLin.Mobile.Config.DeviceSetup;
using ZenroLin.Mobile.Config.WinAPI;
using ZenroLin.Mobile.Core;

namespace ZenroLin.Mobile.Config
{
	/// <summary>
	/// Generic class to provide configuration utility functions
	/// </summary>
	internal static class Helper
	{
		/// <summary>
		/// Can't use the embedded assembly for Image
		/// So a general GetImage() method is needed here
		/// </summary>
		/// <returns></returns>
		public static Image GetLogo()
		{
			return GetImage(BaseConfig.BaseLogoLocation);
		} //GetLogo

		/// <summary>
		/// Builds a new service proxy on each call, with fixed credentials in its auth header; the
		/// endpoint comes from BaseConfig for the given server URL.
		/// </summary>
		public static DeviceSetup.DeviceSetup GetDeviceSetup(string licenseServerUrl)
		{
			return new DeviceSetup.DeviceSetup
				              {
				              	AuthHeaderValue = new AuthHeader
				              	                  {
				              	                  	Username = "config",
				              	                  	Password = "<password>"
				              	                  },
				              	Url = BaseConfig.GetLicenseServerService(licenseServerUrl)
				              };
		}

		/// <summary>
		/// Reports the version of the assembly that holds Program, which Main prints for the -v
		/// argument.
		/// </summary>
		public static Version ConfigAppVersion
		{
			get
			{
				return typeof(Program).Assembly.GetName().Version;
			}
		}

		/// <summary>
		/// Gets an image from the embedded assembly or a .jpg image that
		/// resides in a web uri.
		/// </summary>
		/// <param name="imageName">
		/// Can Be:
		/// 1. Embedded Resource path in Dot(.) Notation
		/// 2. Embedded Resource path in Hash(#) Notation
		/// 3. .Jpg located on a web server
		/// </param>
		/// <returns></returns>
		public static Image GetImage(string imageName)
		{
			// Stays null when GetFileStream finds nothing, so callers can receive null; any
			// exception instead yields a 1x1 bitmap.
			Bitmap image = null;

			try
			{
				using (Stream stream = GetFileStream(imageName))
				{
					if (stream != null)
					{
						image = new Bitmap(stream);
						stream.Close();
					}
				}
			}
			catch
			{
				return new Bitmap(1, 1);
			}

			return image;

		} //GetImage

		/// <summary>
		/// Will return a stream for the requested resource. The resource can either be embedded
		/// as a resource in the current assembly, or on a web url.
		/// </summary>
		/// <param name="uriResourceOrPath">url and filepath support is added along with embedded resources</param>
		/// <returns>Stream of the requested resource</returns>
		public static Stream GetFileStream(string uriResourceOrPath)
		{
			if (uriResourceOrPath.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
			{
				// work with url
				var uri = new Uri(uriResourceOrPath);
				var urlPath = uri.ToString().Remove(0, uri.GetLeftPart(UriPartial.Authority).Length);
				uriResourceOrPath = BaseConfig.ApplicationStartupPath + @"\Cache" + urlPath.Replace("/", "\\");
				var file = new FileInfo(uriResourceOrPath);
				// A cached copy is reused without contacting the server again, so each path is
				// downloaded only once.
				if (!file.Exists)
				{
					if (!file.Directory.Exists)
					{
						file.Directory.Create();
					}
					DownloadHelper.Download(uri.ToString(), uriResourceOrPath);
				}

				return File.OpenRead(uriResourceOrPath);
			}
			else if (uriResourceOrPath.Contains(@"\"))
			{
				// work with file paths
				if (uriResourceOrPath.Trim().StartsWith(@".\"))
				{
					// Drops the leading dot, so .\img.jpg becomes \img.jpg appended to the startup
					// path.
					uriResourceOrPath = uriResourceOrPath.Trim().Remove(0, 1);
					uriResourceOrPath = BaseConfig.ApplicationStartupPath + uriResourceOrPath;
				}

				if (File.Exists(uriResourceOrPath))
				{
					return File.OpenRead(uriResourceOrPath);
				}

				// Missing files return null rather than throwing, and GetImage passes this on as a
				// null image.
				return null;
			}

			// Names without a backslash are looked up in this assembly's manifest.
			return CurrentAssembly.GetManifestResourceStream(uriResourceOrPath);
		} //GetFileStream

		public static XmlDocument GetUpgradeConfigDoc()
		{
			var xmlDoc = new XmlDocument();

			// Falls back to an empty skeleton so Upgrade can still find an upgrades node.
			if (File.Exists(BaseConfig.ApplicationStartupPath + @"Upgrade.config"))
			{
				xmlDoc.Load(BaseConfig.ApplicationStartupPath + @"Upgrade.config");
			}
			else
			{
				xmlDoc.LoadXml("<data><configFiles></configFiles><upgrades></upgrades></data>");
			}

			return xmlDoc;
		}

		public static void Upgrade(string packagePath, Upgrading upgrading)
		{
			upgrading.Status = "Reading Package";
			// Pumps the message loop so the Upgrading form repaints between blocking steps.
			Application.DoEvents();

			List<UpgradeItem> upgradeList;
			using (StreamReader reader = File.OpenText(packagePath))
			{
				var serializer = new XmlSerializer(typeof(List<UpgradeItem>));
				// The package file is an XML-serialized list of UpgradeItem.
				upgradeList = (List<UpgradeItem>)serializer.Deserialize(reader);
			}

			upgrading.Progress = 1;
			Application.DoEvents();

			XmlDocument upgradeDoc = GetUpgradeConfigDoc();
			XmlNode upgradeParentNode = upgradeDoc.SelectSingleNode("//upgrades");

			var reboot = false;
			try
			{
				int count = 0;
				// Items are applied in ascending UpgradeDate; an exception stops the loop, but
				// items already recorded are still saved below.
				foreach (var upgradeItem in upgradeList.OrderBy(l => l.UpgradeDate))
				{
					count++;

					if (upgradeItem.Reboot)
					{
						reboot = true;
					}

					if (upgradeItem.ExecuteFile)
					{
						var file = Path.GetFileName(upgradeItem.UpgradeFileLocation);
						// Copies the temp file into its own folder under the name of the
						// destination file before launching it, so it runs under that name.
						var tmpPath = Path.GetDirectoryName(upgradeItem.UpgradeTempLocation) + @"\" + file;

						File.Copy(upgradeItem.UpgradeTempLocation, tmpPath, true);
						var proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tmpPath) {
							UseShellExecute = true
						});
						// Waits at most 60 seconds, then moves on even if the process is still
						// running.
						proc.WaitForExit(60*1000); // 1 minute max in case we goof and the window pops up
					}
					else
					{
						var dest = upgradeItem.UpgradeFileDestination;
						// Destinations that start with .\ or contain no backslash are resolved
						// against the startup path; all others are used as given.
						if (dest.StartsWith(@".\"))
						{
							dest = BaseConfig.ApplicationStartupPath + dest.Substring(1);
						}
						else if (!dest.Contains(@"\"))
						{
							dest = BaseConfig.ApplicationStartupPath + @"\" + dest;
						}

						// With DoNotOverwrite set, File.Copy throws if the target exists, which
						// ends the whole loop through the catch below.
						File.Copy(upgradeItem.UpgradeTempLocation, dest, !upgradeItem.DoNotOverwrite);
					}

					upgradeItem.AppliedDate = DateTimeUtil.DateTimeUtcNow;

					var upgradeNode = upgradeDoc.CreateElement("upgrade");

					// Every public property becomes an attribute on the upgrade element;
					// properties whose read or conversion throws are skipped.
					foreach (var member in upgradeItem.GetType().GetProperties())
					{
						try
						{
							upgradeNode.SetAttribute(member.Name, Convert.ToString(member.GetValue(upgradeItem, null)));
						}
						catch { }
					}

					upgradeParentNode.AppendChild(upgradeNode);

					// Percent of items done, e.g. item 3 of 8 gives 37.5, which Math.Round's
					// default to-even rounding turns into 38.
					upgrading.Progress = Convert.ToInt32(Math.Round((count / (double)upgradeList.Count * 100), 0));
					Application.DoEvents();
				}

				upgrading.Status = @"Successful. " + (reboot ? " Rebooting" : "Starting");
				Application.DoEvents();
			}
			catch (Exception ex)
			{
				upgrading.Status = @"Error: See UpgradeErrors.txt";
				WriteToUpgradeErrorLog(ex);
			}

			// Saved whether or not an item failed, so the file lists the items applied before the
			// error.
			upgradeDoc.Save(BaseConfig.ApplicationStartupPath + @"Upgrade.config");

			// Reboot wins if any item asked for it; otherwise Application.exe is launched.
			if (reboot)
			{
				Device.Reboot();
			}
			else
			{
				System.Diagnostics.Process.Start(@"Application.exe", "");
			}
		}

		public static void WriteToUpgradeErrorLog(Exception err)
		{
			// Appends to UpgradeErrors.txt by relative path, writing the timestamped message and
			// then the full exception text.
			using (StreamWriter w = File.AppendText("UpgradeErrors.txt"))
			{
				w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + @" : " + err.Message);
				w.WriteLine(err.ToString());
				w.Close();
			}
		}

		public static void CheckDependencies(string licServerUrl, string deviceDependenciesFolder,
		                                     string clientConfigKey, Action<int> progressAmount,
		                                     Action<string> progressStatus)
		{
			// Null or empty arguments fall back to app.config; if no folder is found there either,
			// the method returns without contacting the server.
			if (string.IsNullOrEmpty(deviceDependenciesFolder))
			{
				// read from config
				deviceDependenciesFolder = ValueFromAppConfig("DeviceDependenciesFolder");
			}

			if (string.IsNullOrEmpty(clientConfigKey))
			{
				// read from config
				clientConfigKey = ValueFromAppConfig("ClientConfigKey");
			}

			if (string.IsNullOrEmpty(deviceDependenciesFolder))
			{
				// finished if no device dependencies
				return;
			}

			progressStatus.Invoke("Checking Dependancies...");

			Dependency[] deps = GetDeviceSetup(licServerUrl).GetDependencies(deviceDependenciesFolder, clientConfigKey,
			                                                                 Device.GetDeviceString());

			// The local name is the URL's last segment with .dlldep replaced by .dll, under the
			// startup path; a dependency is kept when that file is absent or its hex MD5 differs
			// from MD5Checksum.
			var notInstalledDeps = from d in deps
			                       select new
			                              {
			                              	Dependency = d,
			                              	FileName = BaseConfig.ApplicationStartupPath + @"\" +
			                                           Path.GetFileName(d.Url).Replace(".dlldep", ".dll")
			                              }
			                       into j
			                       where !(File.Exists(j.FileName)) ||
			                             (File.Exists(j.FileName) && ComputeMD5Hash(j.FileName) != j.Dependency.MD5Checksum)
			                       select j;

			var instCount = 0;
			// The query is lazy, so Count() runs the existence and hash checks once and the
			// foreach runs them again.
			int instCountMax = notInstalledDeps.Count();

			foreach (var d in notInstalledDeps)
			{
				instCount++;

				if (!d.Dependency.Url.StartsWith("/"))
				{
					d.Dependency.Url = "/" + d.Dependency.Url.Substring(1);
				}

				// Dependency URLs are treated as relative to the server and appended to the
				// license server URL.
				var url = licServerUrl + d.Dependency.Url;

				progressStatus.Invoke($"Downloading ({instCount}/{instCountMax})...");

				DownloadHelper.Download(url, d.FileName, progressAmount);
			}
		}

		private static string ValueFromAppConfig(string key)
		{
			string ret = null;

			var configFile = BaseConfig.ApplicationStartupPath + "app.config";

			if (File.Exists(configFile))
			{
				XElement config = XDocument.Load(configFile).Root;
				IEnumerable<XElement> appSettings = config.Element("appSettings").Elements("add");
				// Returns null when the file or the key is absent; on duplicate keys the first add
				// element wins.
				XElement setting = appSettings.Where(s => s.Attribute("key").Value == key).FirstOrDefault();

				if (setting != null)
				{
					ret = setting.Attribute("value").Value;
				}
			}

			return ret;
		}

		private static string ComputeMD5Hash(string filePath)
		{
			Stream file = File.Open(filePath, FileMode.Open, FileAccess.Read);
			byte[] checksum = null;
			using (file)
			{
				var md5 = new MD5CryptoServiceProvider();
				checksum = md5.ComputeHash(file);
				file.Close();
			}
			var sb = new StringBuilder(checksum.Length * 2);
			for (int i = 0; i < checksum.Length; i++)
			{
				// X2 gives two uppercase hex digits per byte, 32 characters for MD5's 16 bytes;
				// CheckDependencies compares this with an ordinal, case-sensitive string
				// comparison.
				sb.Append(checksum[i].ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Shortcut method to return the current assembly;
		/// used for retrieving the manifest
		/// </summary>
		/// <value>The current assembly.</value>
		public static Assembly CurrentAssembly
		{
			// Resolves to the assembly containing this code, which holds the embedded resources
			// that GetFileStream reads.
			get { return Assembly.GetExecutingAssembly(); }
		} //CurrentAssembly
	} //Helper class
}
