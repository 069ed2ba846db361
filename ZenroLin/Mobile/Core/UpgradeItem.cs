/*
 * Holds the same upgrade fields as DeviceSetup.Upgrade except its checksum and creation date, plus
 * a temporary location and two dates; AppliedDate stays null until assigned.
 */
using System;

namespace ZenroLin.Mobile.Core
{
    public class UpgradeItem
    {
        public Guid DeviceUpgradeGuid { get; set; }

        public string UpgradeFileDestination { get; set; }

        public string UpgradeFileLocation { get; set; }

        public bool ExecuteFile { get; set; }

        public bool DoNotOverwrite { get; set; }

        public bool Reboot { get; set; }

        public string Version { get; set; }

        public DateTime UpgradeDate { get; set; }

        public string UpgradeTempLocation { get; set; }

        public DateTime? AppliedDate { get; set; }
    }
}
