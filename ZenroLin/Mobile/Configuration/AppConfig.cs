/*
 * Reads the add entries under appSettings in the app.config that sits beside this assembly's
 * manifest module. It loads them into a dictionary once, on first access under a lock, and
 * DeviceAssembly reads its setting from that dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ZenroLin.Mobile.Configuration
{
    /// <summary>
    /// The app's settings: the appSettings of app.config beside this assembly
    /// (&lt;appSettings&gt;&lt;add key="..." value="..."/&gt;&lt;/appSettings&gt;).
    /// </summary>
    public static class AppConfig
    {
        private static readonly object lockObject = new object();
        /// <summary>
        /// Config builds this on the first read and then keeps it, so later edits to app.config are
        /// not seen.
        /// </summary>
        private static Dictionary<string, string> _config;

        /// <summary> File name of the device assembly (the service program is named after it) </summary>
        public static string DeviceAssembly
        {
            get
            {
                string value;
                // A missing key gives null, while an entry with no value attribute gives an empty
                // string.
                return Config.TryGetValue("DeviceAssembly", out value) ? value : null;
            }
        }

        private static Dictionary<string, string> Config
        {
            get
            {
                lock (lockObject)
                {
                    if (_config == null)
                    {
                        _config = new Dictionary<string, string>();
                        var file = Path.Combine(Path.GetDirectoryName(typeof(AppConfig).Assembly.ManifestModule.FullyQualifiedName), "app.config");
                        // With no file, the empty dictionary is still cached, so every key reads
                        // as missing.
                        if (File.Exists(file))
                        {
                            foreach (var element in XDocument.Load(file).Root.Element("appSettings").Elements("add").ToList())
                            {
                                // If a key appears twice, the value later in the file wins.
                                _config[element.Attribute("key").Value] = (element.Attribute("value") != null) ? element.Attribute("value").Value : string.Empty;
                            }
                        }
                    }
                    return _config;
                }
            }
        }
    }
}
