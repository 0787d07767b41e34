namespace TranslationHelper
{
    /// <summary>
    /// A file or folder on disk, listed by its path.
    /// </summary>
    public class FileEntry
    {
        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public FileEntry(string filePath)
        {
            this.filePath = filePath;
        }

        public override string ToString()
        {
            return filePath;
        }
    }
}
