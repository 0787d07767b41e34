/*
 * A text entry whose placeholder is the translated word "Password" and whose display shows one dot
 * per character.
 */
using Gtk;

using Warehouse.Business;

namespace Warehouse.Widgets.CustomDraw
{
    public class PasswordEntry : TextEntry
    {
        public PasswordEntry(object parent)
            : base (parent)
        {
            placeholderText = Translator.GetString("Password");
        }

        protected override string GetDisplayText()
        {
            // Null text shows nothing.
            return new string('●', (Text ?? string.Empty).Length);
        }
    }
}
