using System.Configuration;

namespace TranslationHelper.Properties
{
    /// <summary>
    /// The user's saved setup: the template, the folder of locale subfolders, the project name
    /// and whether setup opens on every start.
    /// </summary>
    internal sealed partial class Settings
    {
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PotFile
        {
            get { return (string)this["PotFile"]; }
            set { this["PotFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LocaleFolder
        {
            get { return (string)this["LocaleFolder"]; }
            set { this["LocaleFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProjectName
        {
            get { return (string)this["ProjectName"]; }
            set { this["ProjectName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AskForSetupOnStartup
        {
            get { return (bool)this["AskForSetupOnStartup"]; }
            set { this["AskForSetupOnStartup"] = value; }
        }
    }
}
