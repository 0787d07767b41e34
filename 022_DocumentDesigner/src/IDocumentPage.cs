/// <summary>
/// Describes a named document page that can create its own view.
/// </summary>
internal interface IDocumentPage
{
    string Name { get; }

    IPageView View ();
}
