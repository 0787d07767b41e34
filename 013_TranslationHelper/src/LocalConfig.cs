using System;
using TranslationHelper.Properties;

namespace TranslationHelper
{
    /// <summary>
    /// The tool's setup, kept in the user's settings; Save writes it back.
    /// </summary>
    public static class LocalConfig
    {
        public static bool AskForSetupOnStartup
        {
            get { return Settings.Default.AskForSetupOnStartup; }
            set { Settings.Default.AskForSetupOnStartup = value; }
        }

        public static string PotFile
        {
            get { return Settings.Default.PotFile; }
            set { Settings.Default.PotFile = value; }
        }

        public static string LocaleFolder
        {
            get { return Settings.Default.LocaleFolder; }
            set { Settings.Default.LocaleFolder = value; }
        }

        public static string ProjectName
        {
            get { return Settings.Default.ProjectName; }
            set { Settings.Default.ProjectName = value; }
        }

        public static bool IsWindows
        {
            get { return Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX; }
        }

        public static void Save()
        {
            Settings.Default.Save();
        }
    }
}
