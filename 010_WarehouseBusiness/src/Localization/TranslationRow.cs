using System.ComponentModel;

namespace Warehouse.Business.Localization
{
    /// <summary>
    /// One translation of a source text, for one language. Binds directly to a row
    /// of the translations grid.
    ///
    /// Translation is the *effective* text: the user's value when there is one, else
    /// the bundled one, else blank. Writing to it therefore always means "the user
    /// wants this", so a grid editor and a code path never diverge.
    /// </summary>
    public sealed class TranslationRow : INotifyPropertyChanged
    {
        /// <summary>
        /// The catalog set that owns this row; every write to Translation goes through it.
        /// </summary>
        private readonly TranslationCatalogSet set;
        private string translation;
        private TranslationStatus status;
        private string statusText;

        public TranslationRow(TranslationCatalogSet owner, string key)
        {
            set = owner;
            Key = key;
            // SplitKey yields the context and the source text. A null context is stored as empty,
            // so ToString can test Length safely.
            string ctx;
            string src;
            PoEntry.SplitKey(key, out ctx, out src);
            Context = ctx ?? string.Empty;
            Source = src;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; }
        public string Context { get; }
        public string Source { get; }
        public string Reference { get; internal set; } = string.Empty;
        public bool InTemplate { get; internal set; } = true;

        /// <summary>What the bundled files say, or null when they say nothing.</summary>
        public string AppTranslation { get; internal set; }

        /// <summary>What the user's own file says, or null when they say nothing.</summary>
        public string UserTranslation
        {
            get { return translation; }
            // Only the catalog set assigns this field. Because Translation reads the same field,
            // both change notifications are raised.
            internal set
            {
                // Skipping an equal value avoids raising change notifications for no change.
                if (translation == value) return;

                translation = value;
                OnPropertyChanged("UserTranslation");
                OnPropertyChanged("Translation");
            }
        }

        public string Translation
        {
            // Order of precedence: the user's value, then the bundled one, then blank. Translation
            // is never null.
            get { return translation ?? AppTranslation ?? string.Empty; }
            set
            {
                // This only delegates to the owning set. The row's own state changes when the set
                // assigns UserTranslation, not here.
                set.SetTranslation(this, value);
            }
        }

        public TranslationStatus Status
        {
            get { return status; }
            internal set
            {
                if (status == value) return;

                status = value;
                OnPropertyChanged("Status");
            }
        }

        public string StatusText
        {
            // With no text set, the status enum's name is shown.
            get { return statusText ?? status.ToString(); }
            set
            {
                if (statusText == value) return;

                statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        /// <summary>True when the user has a value of their own, which is what gets saved.</summary>
        public bool IsChanged => translation != null;

        /// <summary>
        /// Raises PropertyChanged with the given property name. The event is skipped when nothing
        /// listens.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            // A row with context "menu" and source "Open" shows as "[menu] Open".
            return Context.Length > 0 ? "[" + Context + "] " + Source : Source;
        }
    }
}
