/*
 * Holds one translatable message with its optional context, its translation and the methods that
 * use it, and reports changes through INotifyPropertyChanged so bound views refresh. The quoted
 * Formatted properties are the editing surface: their setters strip the surrounding quotes and
 * also announce the dependent WarningStatus and Status. The translation setter additionally marks
 * the entry as edited. WarningStatus grades the translation, and Status maps that grade to one of
 * three images that the static constructor loads once from embedded resources.
 */
using TranslationHelper.Properties;

using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace TranslationHelper
{
	public class MessageValue: INotifyPropertyChanged
	{
		private string message;
		private string translation;
        private int translationLine;
        /// <summary>
        /// Filled by POTHelper with usage references; the list is exposed directly and changed in
        /// place, including being sorted whenever a PO file is written.
        /// </summary>
        private readonly List<string> usages = new List<string>();
        private bool isEdited;

        /// <summary>
        /// Each is an Icon on Windows and a Bitmap elsewhere, hence typed as object; each is null
        /// when its resource is absent.
        /// </summary>
        private static readonly object empty;
        private static readonly object warning;
        private static readonly object error;

        public List<string> Usages
        {
            get { return usages; }
        }

        public string Context
        {
            get;
            set;
        }

		public string Message
		{
			get { return message; }
			// Unlike the FormattedMessage setter, this raises only Message, so WarningStatus and
			// Status listeners are not notified.
			set 
            {
                message = value;
                OnPropertyChanged("Message");
            }
		}

        public string FormattedMessage
        {
            get 
            {
                return string.Format("\"{0}\"", message);
            }
            set
            { 
                if (value == null)
                {
                    message = string.Empty;
                }
                else
                {
                    message = value;

                    // One leading and one trailing quote are removed: "\"abc\"" becomes abc, a
                    // lone "\"" becomes empty, and null becomes empty.
                    if (message.StartsWith("\""))
                    {
                        message = message.Substring(1);
                    }

                    if (message.EndsWith("\""))
                    {
                        // The string ends with a quote, so LastIndexOf finds that final character
                        // and only it is dropped.
                        message = message.Substring(0, message.LastIndexOf("\""));
                    }
                }

                OnPropertyChanged("Message");
                OnPropertyChanged("FormattedMessage");
                OnPropertyChanged("WarningStatus");
                OnPropertyChanged("Status"); 
            }
        }

		public string Translation
		{
			get { return translation; }
            // Plain assignment, as POTHelper does when loading PO files, does not set IsEdited.
            set
            {
                translation = value;
                OnPropertyChanged("Translation");
            }
		}

        public int TranslationLine
        {
            get { return translationLine; }
            set
            {
                translationLine = value;
                OnPropertyChanged("TranslationLine");
            }
        }

        public string FormattedTranslation
        {
            get 
            {
                return string.Format("\"{0}\"", translation); 
            }
            set 
            {
                if (value == null)
                {
                    translation = string.Empty;
                }
                else
                {
                    translation = value;

                    if (translation.StartsWith("\""))
                    {
                        translation = translation.Substring(1);
                    }

                    if (translation.EndsWith("\""))
                    {
                        translation = translation.Substring(0, translation.LastIndexOf("\""));
                    }
                }

                // Only edits made through this quoted setter mark the entry as edited.
                this.isEdited = true;
                OnPropertyChanged("Translation");
                OnPropertyChanged("FormattedTranslation");
                OnPropertyChanged("WarningStatus");
                OnPropertyChanged("Status"); 
            }
        }

        public MessageWarningLevel WarningStatus
        {
            get 
            {
                // A null, empty or whitespace-only translation counts as an error.
                if (string.IsNullOrWhiteSpace(translation))
                {
                    return MessageWarningLevel.Error;
                }

                // A non-blank translation that is ordinally identical to the source text is only a
                // warning.
                if (message == translation)
                {
                    return MessageWarningLevel.Warning;
                }

                return MessageWarningLevel.None;
            }
        }

        public object Status
        {
            get 
            {
                switch (WarningStatus)
                {
                    case MessageWarningLevel.None:
                        return empty; 
                    case MessageWarningLevel.Warning:
                        return warning;
                    // Error, and any value not listed above, share the error image.
                    default:
                        return error;
                }
            }
        }

        public bool IsEdited
        {
            get { return isEdited; }
            set { isEdited = value; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        static MessageValue()
        {
            // Resource names are resolved in the entry assembly's manifest, not this class's
            // assembly.
            Assembly asm = Assembly.GetEntryAssembly();
            using (Stream str = asm.GetManifestResourceStream("TranslationHelper.Icons.Empty16.ico"))
            {
                empty = LoadImage(str);
            }

            using (Stream str = asm.GetManifestResourceStream("TranslationHelper.Icons.Warning16.ico"))
            {
                warning = LoadImage(str);
            }

            using (Stream str = asm.GetManifestResourceStream("TranslationHelper.Icons.Error16.ico"))
            {
                error = LoadImage(str);
            }
        }

        private static object LoadImage(Stream str)
        {
            // A missing resource stream leaves that status without an image instead of throwing.
            if (str == null)
            {
                return null;
            }
            else if (LocalConfig.IsWindows)
            {
                // LocalConfig.IsWindows selects an Icon; otherwise the same stream is decoded as a
                // Bitmap.
                return new System.Drawing.Icon(str);
            }
            else
            {
                return new System.Drawing.Bitmap(str);
            }
        }
    }
}
