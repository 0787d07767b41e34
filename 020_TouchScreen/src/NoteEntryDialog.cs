/*
 * Shows a message-entry dialog with the translated exit-window title and lock-code prompt, assigns
 * the constructor argument to the inherited Text property, and reports its own fixed help id.
 */
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

sealed class NoteEntryDialog : MessageEntry
{
    public NoteEntryDialog(string windowTitle)
        : base(Translator.GetString(TranslatableStrings.ExitWindowTitle), "id.dialogMessageEntryExit",
                   Translator.GetString(TranslatableStrings.LockCode), null)
    {
        this.Text = windowTitle;
    }

    public override string HelpFile
    {
        get
        {
            return "id.dialofMessageExitEntry";
        }
    }
}
