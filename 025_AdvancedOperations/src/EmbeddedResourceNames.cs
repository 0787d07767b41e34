/// <summary>The names the layouts of the card scan dialog are embedded under.</summary>
internal static class EmbeddedResourceNames
{
    public const string _Dialogs_ScanCardDialogForm_glade = "ScanCardDialogForm.glade";
}
