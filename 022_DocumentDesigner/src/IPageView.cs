/*
 * Abstracts a page view that wraps a Gtk widget, joins a notebook, refreshes, detaches and
 * subscribes handlers to property changes.
 */
using System.ComponentModel;
using Gtk;

internal interface IPageView
{
    Widget GetWidget ();

    void SubscribePropertyChanged (object source, PropertyChangedEventHandler handler);

    void AttachToNotebook (Notebook notebook, int position);

    void Refresh ();

    void Detach ();
}
