/*
 * Shows a notebook of properties for the selected drawable object. Its first tab holds the editor
 * widget, another tab holds a style editor, and the editor's own pages start at position 2. Change
 * events from the object and its style are stored and passed to a debounce helper. The debounced
 * broadcast refreshes the editor, re-lays out the topmost container, and then notifies external
 * listeners. ShowEditor must be called before any change is broadcast, because the broadcast uses
 * the current handler.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Glade;
using System.ComponentModel;
using Warehouse.Component;

sealed class DrawableObjectPage
{		
	[Widget] private Gtk.Alignment algRoot;
	[Widget] private Notebook nbRoot;
	[Widget] private Label lblBasicProperties;
	private readonly StyleEditor stylePropertiesHandler;

	FormDrawableObject formDrawable;
	/// <summary>
	/// Re-entrancy guard, so a style change raised while another style change is being handled is
	/// ignored.
	/// </summary>
	bool blockPropertyChanged;
	private readonly GtkDebounceHelper propertyChangedDebounceHelper;
	/// <summary>
	/// Only the most recent sender and property name are kept, so a burst of changes is reported
	/// once, as its last change.
	/// </summary>
	private object notifyObject;
	private string notifyMember;
	private IPageView currentHandler;

	public DrawableObjectPage ()
	{
		ComponentHelper.LoadLocalGlade (this);
		InitializeTexts ();

		stylePropertiesHandler = new StyleEditor ();

		var stylePropertiesPage = new Label { Xpad = 2 };
		stylePropertiesPage.SetText (Translator.GetString ("Basic properties"));
		nbRoot.AppendPage (stylePropertiesHandler.GetRootWidget (), stylePropertiesPage);
		stylePropertiesHandler.GetRootWidget ().Show ();

		// The debounce helper is given 300 as its delay, so rapid edits are merged into a single
		// BroadcastPropertyChanged call.
		propertyChangedDebounceHelper = new GtkDebounceHelper (BroadcastPropertyChanged, 300);
	}

	public Gtk.Container AlignmentProperty {
		get { return algRoot; }
	}

	public FormDrawableObject GetDrawableObject ()
	{
		return formDrawable;
	}

	public void SetDrawableObject (FormDrawableObject value)
	{
		var oldValue = formDrawable;

		// Handlers are removed from the old object before new ones are attached, so setting the
		// same object again does not subscribe twice.
		if (formDrawable != null)
		{
			formDrawable.PropertyChanged -= OnFormDrawablePropertyChanged;

			if (formDrawable.Style != null)
			{
				formDrawable.Style.PropertyChanged -= OnStylePropertyChanged;
			}
		}

		formDrawable = value;

		// An object without a Style is stored but not subscribed to. A null value also leaves the
		// style editor showing its previous style.
		if (formDrawable?.Style == null)
		{
			return;
		}

		formDrawable.PropertyChanged += OnFormDrawablePropertyChanged;
		formDrawable.Style.PropertyChanged += OnStylePropertyChanged;

		// The style editor is reloaded only when the object actually changed.
		if (formDrawable != oldValue)
		{
			stylePropertiesHandler.ShowStyle(formDrawable.Style);
		}
	}

	private PropertyChangedEventHandler propertyChanged;

	public void AddPropertyChanged (PropertyChangedEventHandler handler)
	{
		propertyChanged += handler;
	}

	public void RemovePropertyChanged (PropertyChangedEventHandler handler)
	{
		propertyChanged -= handler;
	}

	void OnFormDrawablePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		RaiseChangeSignal(sender, e.PropertyName);
	}		

	protected void OnStylePropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
	{
		if (blockPropertyChanged)
		{
			return;
		}
		blockPropertyChanged = true;
		RaiseChangeSignal(sender, eventArgs.PropertyName);
		blockPropertyChanged = false;
	}

	private void InitializeTexts()
	{
		lblBasicProperties.SetText (Translator.GetString ("Basic"));
	}

	public void ShowEditor(IPageView handler, FormDrawableObject drawable)
	{			
		// Passing nulls unsubscribes the previous handler before the new one takes over.
		currentHandler?.SubscribePropertyChanged(null, null);
		
		handler.SubscribePropertyChanged(drawable, OnStylePropertyChanged);
		
		handler.AttachToNotebook (nbRoot, 2);
		
		var firstPage = (Gtk.Container) nbRoot.GetNthPage (0);
		var basicBinChild = firstPage.Children [0] as Bin;
		// Empties the first tab's inner Bin so the new handler's widget can be placed in it.
		while (basicBinChild.Children.Length != 0) {
			basicBinChild.Remove (basicBinChild.Children [0]);
		}
		if (handler.GetWidget () != null) {
			basicBinChild.Child = handler.GetWidget ();
		}
		currentHandler = handler;
		var oldVisible = firstPage.Visible;
		// Handlers that return no widget, such as NullEditor, hide the first tab. The notebook
		// switches back to tab 0 only when the tab has just become visible.
		firstPage.Visible = handler.GetWidget () != null;
		if (firstPage.Visible && oldVisible != firstPage.Visible) {
			nbRoot.CurrentPage = 0;
		}
		SetDrawableObject (drawable);
	}

	protected void RaiseChangeSignal(object sender, string s)
	{
		notifyObject = sender;
		notifyMember = s;
		propertyChangedDebounceHelper.Signal();
	}

	private void BroadcastPropertyChanged()
	{

		// Property changed && Redraw Sizeallocate and refresh for realtime changes in Editor :) 
		nbRoot.Sensitive = false;

		currentHandler.Refresh();

		var topMost = formDrawable?.TopMost as FormDrawableContainer;
		// Listeners are notified only when a live topmost container exists. Otherwise the refresh
		// still runs but no event is raised.
		if (topMost != null && !topMost.IsDisposed)
		{
			topMost.QueueAllocateDown(true);
			topMost.QueueRedistributeDown();

			propertyChanged?.Invoke(notifyObject, new PropertyChangedEventArgs(notifyMember));
		}

		currentHandler.Detach();

		nbRoot.Sensitive = true;
	}

}
