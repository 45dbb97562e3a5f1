using System;
using System.Text.RegularExpressions;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// The rules behind setting this computer up for unattended access and the update check,
    /// kept apart from the window.
    /// </summary>
    internal static class AccessRules
    {
        /// <summary>"" when the name can be this computer's description, else the message for it.</summary>
        public static string HostDescError(string hostDesc)
        {
            if (string.IsNullOrEmpty(hostDesc))
                return "Enter a name for this computer.";
            if (!Regex.IsMatch(hostDesc, "^[A-Za-z0-9_-]+$"))
                return "Invalid Computer Name. Allowed special characters are '_' and '-'.";
            return string.Empty;
        }

        /// <summary>"" when the key is 2 to 15 characters long and confirmed, else the message for it.</summary>
        public static string HostKeyError(string key, string confirmKey)
        {
            if (key.Length < 2 || key.Length > 15)
                return "The key must be 2 to 15 characters long.";
            if (key != confirmKey)
                return "The keys do not match.";
            return string.Empty;
        }

        /// <summary>
        /// False only while the reminder the user chose in the update window ("remind me after")
        /// has not come due.
        /// </summary>
        public static bool UpdateReminderDue()
        {
            string days;
            bool due = CommonUtilityFunctions.ReadDateFromIni(out days);
            return due || string.IsNullOrEmpty(days);
        }

        /// <summary>True when latest is a higher version number than installed (each as 1.2.3.4).</summary>
        public static bool IsNewerVersion(string latest, string installed)
        {
            Version latestVersion, installedVersion;
            if (!Version.TryParse((latest ?? string.Empty).Trim(), out latestVersion)
                || !Version.TryParse((installed ?? string.Empty).Trim(), out installedVersion))
                return false;
            return Full(latestVersion) > Full(installedVersion);
        }

        /// <summary>Missing parts count as 0, so "3.2" and "3.2.0.0" are the same version.</summary>
        private static Version Full(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }
    }
}
