/*
 * Pairs a message id with its translated text as two mutable strings, matching a PO entry's msgid
 * and msgstr.
 */
namespace TranslationHelper
{
    public class TranslationEntry
    {
        private string msgid;
        private string msgstr;

        public string Msgid 
        {
            get { return msgid; }
            set { msgid = value; }
        }

        public string Msgstr
        {
            get { return msgstr; }
            set { msgstr = value; }
        }

        public TranslationEntry(string messageId, string translatedMessage)
        {
            msgid = messageId;
            msgstr = translatedMessage;
        }
	}
}
