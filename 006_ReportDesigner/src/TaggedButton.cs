/*
 * Gtk button holding one arbitrary object; SetTag replaces it and GetTag returns it, null until
 * set.
 */
using Gtk;

internal sealed class TaggedButton : Button
{
    #region members

    private object _tag;

    #endregion

    #region constructors

    public TaggedButton()
    {
    }

    public TaggedButton(Widget child) : base(child)
    {
    }
    #endregion

    #region methods

    public object GetTag()
    {
        return _tag;
    }

    public void SetTag(object tag)
    {
        _tag = tag;
    }
    #endregion
}
