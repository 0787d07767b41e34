/*
 * Applies touch-screen adjustments while at least one touch-screen page is open, counting pages in
 * TouchScreenConfiguration.OpenedTouchScreenPages. EnterTouchScreenPage and LeaveTouchScreenPage
 * are meant to be called in pairs. The first entry saves the real scrollbar slider width, widens
 * it through a GTK rc style and subscribes the dialog hooks; the last leave restores the width and
 * unsubscribes. While subscribed, each DialogBase being shown or restructured is made touch
 * friendly and its requested dialog id gets "-touchfriendly" appended. Each step depends on its
 * own add-in setting.
 */
using Gtk;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal static class TouchScreenDialogHooks
{
	public static void EnterTouchScreenPage(Container container, ScrolledWindow scrolledWindow)
	{
		TouchScreenConfiguration.OpenedTouchScreenPages++;

		if (TouchScreenConfig.Addin.OpenVirtualKeyboard)
		{
			// The keyboard is notified on every entry, before the first-page check, while leaving
			// closes it only when the count reaches zero.
			VirtualKeyboardHelper.OnScreenOpened(container);
		}

		// Only the first open page (count 1) goes on to change scrollbars and hooks.
		if (TouchScreenConfiguration.OpenedTouchScreenPages > 1)
		{
			return;
		}

		if (TouchScreenConfig.Addin.UseWideScrollbars)
		{
			// The original width is saved so the last LeaveTouchScreenPage can restore it.
			TouchScreenConfiguration.RealScrollbarWidth = (int)scrolledWindow.VScrollbar.StyleGetProperty("slider-width");
			Rc.ParseString($@"
            style 'scrollbar'
            {{
                GtkScrollbar::slider-width = {TouchScreenConfiguration.NewScrollbarWidth}
            }}");
		}

		if (TouchScreenConfig.Addin.ShowBigDialogs)
		{
			SubscribeDialogHooks();
		}
	}

	public static void LeaveTouchScreenPage()
	{
		TouchScreenConfiguration.OpenedTouchScreenPages--;

		if (TouchScreenConfig.Addin.OpenVirtualKeyboard && TouchScreenConfiguration.OpenedTouchScreenPages == 0)
		{
			VirtualKeyboardHelper.OnScreenClosed();
		}

		if (TouchScreenConfiguration.OpenedTouchScreenPages > 0)
		{
			return;
		}

		// Restores only when a positive width was saved.
		if (TouchScreenConfig.Addin.UseWideScrollbars && TouchScreenConfiguration.RealScrollbarWidth > 0)
		{
			Rc.ParseString($@"
                style 'scrollbar'
                {{
                    GtkScrollbar::slider-width = {TouchScreenConfiguration.RealScrollbarWidth}
                }}");
		}

		if (TouchScreenConfig.Addin.ShowBigDialogs)
		{
			UnsubscribeDialogHooks();
		}
	}

	public static void SubscribeDialogHooks()
	{
		// Removing before adding keeps each handler subscribed once even when this is called
		// repeatedly.
		DialogBase.BeforeShown -= DialogBase_BeforeShown;
		DialogBase.StructureChanged -= DialogBase_StructureChanged;
		DialogBase.IdRequested -= DialogBase_IdRequested;

		DialogBase.BeforeShown += DialogBase_BeforeShown;
		DialogBase.StructureChanged += DialogBase_StructureChanged;
		DialogBase.IdRequested += DialogBase_IdRequested;
	}

	public static void UnsubscribeDialogHooks()
	{
		DialogBase.BeforeShown -= DialogBase_BeforeShown;
		DialogBase.StructureChanged -= DialogBase_StructureChanged;
		DialogBase.IdRequested -= DialogBase_IdRequested;
	}

	static void DialogBase_BeforeShown(object sender, System.EventArgs e)
	{
		Warehouse.Component.ITouchFriendlyCustomizable newDialog;
		var dialog = ((DialogBase)sender);

		Warehouse.Component.ComponentHelper.MakeTouchFriendly(dialog.DialogControl);

		// Dialogs that implement ITouchFriendlyCustomizable also get their own adjustment, after
		// the generic one.
		if ((newDialog = dialog as Warehouse.Component.ITouchFriendlyCustomizable) != null)
		{
			newDialog.MakeForTouchFriendly();
		}
	}

	static void DialogBase_StructureChanged(object sender, System.EventArgs e)
	{
		Warehouse.Component.ComponentHelper.MakeTouchFriendly(((DialogBase)sender).DialogControl);
	}

	static void DialogBase_IdRequested(object sender, DialogIdRequestEventArgs e)
	{
		e.DialogId += "-touchfriendly";
	}
}
