namespace Warehouse.Business.Documenting
{
    using System;
    using System.IO;

    /// <summary>
    /// Holds the template file and the folder it lives in, and keeps the two in step when either
    /// one changes.
    /// </summary>
    public abstract class DocumentBase : ICloneable
    {
        private string templateFile;
        private string baseFolder;

        public abstract string Name { get; }

        /// <summary>The day the document was made.</summary>
        public virtual DateTime Date { get; set; }

        /// <summary>The template's file in the base folder: the form's own path, unless the document names another.</summary>
        public virtual string FileName => FormName;

        /// <summary>The name a saved copy of the document takes, with {0} for what tells copies apart; null for none.</summary>
        public virtual string DefaultFileFormat => null;

        public abstract string FormName { get; }

        /// <summary>The language the document is printed in; null for the one in use.</summary>
        public string Localization { get; protected set; }

        /// <summary>Whether the user may be asked before the document is printed.</summary>
        public virtual bool CanAskUserBeforePrint => true;

        public abstract object Clone();

        public string TemplateFile
        {
            get
            {
                return this.templateFile;
            }
            set
            {
                this.templateFile = value;
                if (this.templateFile != null && File.Exists(this.templateFile))
                {
                    // A template file that exists brings its own folder, so a folder cached
                    // earlier is dropped and worked out again from the file.
                    this.baseFolder = null;
                }
            }
        }

        public string BaseFolder
        {
            get
            {
                if (this.baseFolder != null)
                {
                    return this.baseFolder;
                }
                else if (this.templateFile != null && File.Exists(this.templateFile))
                {
                    // The folder is taken from the file once and then cached.
                    return this.baseFolder = Path.GetDirectoryName(this.templateFile);
                }
                return null;
            }
            set
            {
                this.baseFolder = value;
                if (this.templateFile != null && File.Exists(this.templateFile))
                {
                    // The file keeps its name but moves to the new folder. This only happens while
                    // the old path still exists on disk.
                    this.templateFile = Path.Combine(value, Path.GetFileName(this.templateFile));
                }
            }
        }

        public long? CurrencyId { get; set; }

        public double? CurrencyRate { get; set; }

        public DocumentBase SetTemplateFile(string templateFile)
        {
            this.TemplateFile = templateFile;
            return this;
        }

        public DocumentBase SetBaseFolder(string baseFolder)
        {
            // A null folder falls back to the configured templates folder.
            this.BaseFolder = baseFolder == null ? BusinessDomain.AppConfiguration.DocumentTemplatesFolder : baseFolder;
            return this;
        }
    }
}
