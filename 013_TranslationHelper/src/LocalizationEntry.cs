/*
 * Describes one locale folder of translations. The locale names come from the last segment of the
 * FilePath held by the FileEntry base, and the language name is added for display in ToString.
 */
using System;

namespace TranslationHelper
{
    public class LocalizationEntry : FileEntry
    {
        private string languageName;
        
        public string LanguageName
        {
            get { return languageName; }
            set { languageName = value; }
        }

        public string LocaleName
        {
            // A folder named pt_BR yields pt-BR.
            get { return LocaleFolderName.Replace('_', '-'); }
        }

        public string LocaleFolderName
        {
            get { return System.IO.Path.GetFileName(FilePath); }
        }

        public LocalizationEntry(string filePath, string languageName): base(filePath)
        {
            this.languageName = languageName;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(languageName))
            {
                return LocaleName;
            }

            // Shown as "pt-BR (Portuguese)", or as the bare locale when no language name is set.
            return string.Format("{0} ({1})", LocaleName, languageName);
        }
    }
}
