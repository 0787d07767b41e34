/*
 * A text box component that serves as a designer page with a TextBoxEditor view. A new instance
 * starts with the translated word "Text", and cloning runs inside a DesignScope.
 */
using System.Text;
using Warehouse.Business;
using System.Xml.Linq;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

sealed class PlaceholderTextBox : Warehouse.Component.Documenting.TextBox, IDocumentPage
{
    public PlaceholderTextBox()
    {
        text = Translator.GetString("Text");
    }

    /// <summary>
    /// Loading from XML skips the default text, so the stored text is kept.
    /// </summary>
    public PlaceholderTextBox(XElement e, BindableFieldsContainer container) : base(e, container) { }

    /// <summary>
    /// The page name adds the current text after the label, e.g. "Text : Total"; with empty text it
    /// is just "Text".
    /// </summary>
    public string Name { get { var text = Translator.GetString("Text"); return string.IsNullOrEmpty(Text) ? text : string.Format("{0} : {1}", text, Text); } }

    public IPageView View()
    {
        return new TextBoxEditor();
    }

    public override object Clone()
    {
        using (new DesignScope())
            return base.Clone();
    }
}
