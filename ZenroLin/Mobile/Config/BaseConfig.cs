/*
 * Reads key/value settings once from a Base.config file beside the running assembly and exposes
 * them, plus values built from them, through static properties. Config parses the file's
 * appSettings children on first access under a lock and caches the dictionary. LicenseServerUrls,
 * BaseLogoLocation and IsTrue all read through that cache, so the file is parsed at most once per
 * process. LicenseServerUrls also caches its own list, so later edits to the dictionary do not
 * reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace ZenroLin.Mobile.Config
{
    public static class BaseConfig
    {
        /// <summary>
        /// Held while _config is built and while it is returned.
        /// </summary>
        private static readonly object lockObject = new object();
        private static string applicationStartupPath;
        private static Dictionary<string, string> _config;
        private static List<string> licenseServerUrls;

        public static string ApplicationStartupPath
        {
            get
            {
                if (applicationStartupPath == null)
                {
                    // Takes the directory of the executing assembly's CodeBase, turned into a
                    // local path, and appends a backslash so callers can add file names directly.
                    applicationStartupPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\";
                }
                return applicationStartupPath;
            }
        }

        public static Dictionary<string, string> Config
        {
            get
            {
                lock (lockObject)
                {
                    // A missing file leaves an empty dictionary cached, so the file is not looked
                    // for again.
                    if (_config == null)
                    {
                        _config = new Dictionary<string, string>();

                        if (File.Exists(ApplicationStartupPath + "\\Base.config"))
                        {
                            var elements = XDocument.Load(ApplicationStartupPath + "\\Base.config").Root.Element("appSettings").Elements().ToList();
                            foreach (var element in elements)
                            {
                                // Elements are applied in document order. A repeated add
                                // overwrites the earlier value, an add without a value attribute
                                // stores an empty string, a remove of an absent key does nothing,
                                // and a clear drops everything added above it. Other element names
                                // are ignored.
                                switch (element.Name.LocalName)
                                {
                                    case "add":
                                        _config[element.Attribute("key").Value] = (element.Attribute("value") != null) ? element.Attribute("value").Value : string.Empty;
                                        break;
                                    case "remove":
                                        if (_config.ContainsKey(element.Attribute("key").Value)) _config.Remove(element.Attribute("key").Value);
                                        break;
                                    case "clear":
                                        _config.Clear();
                                        break;
                                }
                            }

                        }
                    }
                    return _config;
                }
            }
        }

        public static List<string> LicenseServerUrls
        {
            get
            {
                if (licenseServerUrls == null)
                {
                    licenseServerUrls = new List<string>();
                    // An exact LicenseServerUrl key wins and yields one entry. Otherwise every key
                    // starting with that prefix (e.g. LicenseServerUrl1, LicenseServerUrl2) adds
                    // one entry, in dictionary enumeration order. With neither, a single built-in
                    // default is used.
                    if (Config.ContainsKey("LicenseServerUrl"))
                    {
                        licenseServerUrls.Add(Convert.ToString(Config["LicenseServerUrl"]));
                    }
                    else if (Config.Keys.Where(k => k.StartsWith("LicenseServerUrl")).Count() > 0)
                    {
                        Config.Keys.Where(k => k.StartsWith("LicenseServerUrl")).ToList().ForEach(k => licenseServerUrls.Add(Config[k]));
                    }
                    else
                    {
                        licenseServerUrls.Add("http://lic.licensing.example");
                    }
                }
                return licenseServerUrls;
            }
        }

        public static string BaseLogoLocation
        {
            get
            {
                if (Config.ContainsKey("BaseLogoLocation"))
                {
                    return Convert.ToString(Config["BaseLogoLocation"]);
                }
                else
                {
                    // Fallback when the setting is absent; the setting is looked up on every call
                    // rather than cached here.
                    return "ZenroLin.Mobile.Config.ZenroLin64.png";
                }
            }
        }

        public static string GetLicenseServerService(string licenseServerUrl)
        {
            string lic = licenseServerUrl;
            // A base with or without a trailing slash both end up as base +
            // "/Services/DeviceSetup.asmx"; a null argument throws at EndsWith.
            if (lic.EndsWith("/") == false)
            { lic += "/"; }
            lic += "Services/DeviceSetup.asmx";
            return lic;
        }

        public static bool? IsTrue(string config)
        {
            if (BaseConfig.Config.ContainsKey(config))
            {
                // Returns null only when the key is missing; a value other than "True" or "False"
                // (case-insensitive) makes Convert.ToBoolean throw FormatException.
                return Convert.ToBoolean(Config[config]);
            }
            else
            {
                return null;
            }
        }
    }
}
