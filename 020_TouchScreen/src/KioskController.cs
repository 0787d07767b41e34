/*
 * Runs one full-screen kiosk window that moves a customer from a welcome page, through an optional
 * client-card page, to an order page. All pages share one settings profile and one OrderSession.
 * Start builds the single instance after disposing any earlier one, and Stop2 or closing the
 * window tears it down. Each page is built on first use and then swapped in by DisplayLayout,
 * which also restarts the inactivity timer. When the timer fires, the session is reset to the
 * welcome page, or on the order page a countdown overlay is shown first.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen.Kiosk;
using Warehouse.Widgets.CustomDraw;
using Window = Gtk.Window;
using NewtonsoftJson = Newtonsoft.Json;

internal sealed class KioskController : IDisposable
{
	/// <summary>
	/// The one live controller: Start replaces it, Stop2 clears it and NotifyActivity reaches it
	/// through this field.
	/// </summary>
	private static KioskController instance;

	private readonly KioskSettings settings;
	/// <summary>
	/// Shared by every page. OnAutoCancel reloads it in place, so the pages keep the same
	/// reference.
	/// </summary>
	private readonly OrderSession session;

	private Window window;
	private WelcomeLanguageLayout welcomePage;
	private CardPaymentLayout requestCardPage;
	private RestaurantOrderLayout orderPage;
	private GtkDebounceHelper timeoutDebouncer;
	/// <summary>
	/// True when the wait is 15 000 ms or more; the debouncer then fires 10 000 ms early so the
	/// countdown overlay can be shown.
	/// </summary>
	private bool inTimeout;
	/// <summary>
	/// Set while PerformAutoCancel runs, so RestartTimeoutDialog calls made during that run return
	/// at once.
	/// </summary>
	private bool debouncedInProgress;
	private MessageOverlay autoLogoutDialog;

	private KioskController()
	{
		window = new Window("Kiosk") {
			IconList = new[] {
				FormHelper.LoadImage("TouchscreenIco.png").Pixbuf,
				FormHelper.LoadImage("EndSelling16X.png").Pixbuf,
			},
			WindowPosition = WindowPosition.Center,
		};
		settings = KioskSettings.GetCurrentProfile();
		session = new OrderSession(settings);

		InitializeAndShowWelcomePage();

		// The window is first placed inside monitor 0, then maximized on macOS and made fullscreen
		// elsewhere.
		var monitorGeometry = Gdk.Screen.Default.GetMonitorGeometry(0);
		window.Move(monitorGeometry.X + 100, monitorGeometry.Y + 100);

		if (PlatformHelper.Platform == PlatformTypes.MacOs) {
			window.Maximize();
		}
		else {
			window.Fullscreen();
		}
		// Pushed as modal before showing; Dispose pops it again.
		ComponentHelper.PushModal(window);
		window.Show();

		BusinessDomain.FeedbackProvider.TrackEvent("Kiosk", "Opened", null);

		window.KeyPressEvent += OnKeyPressed;
		window.DeleteEvent += OnDeleteEvent;
		// Any dialog shown by either base class counts as activity and re-arms the inactivity
		// timer.
		DialogBase.DialogShown += OnDialogShown;
		LayoutDialogBase.DialogShown += OnDialogShown;

		TouchScreenDialogHooks.SubscribeDialogHooks();
	}

	private void OnDialogShown(object sender, EventArgs args)
	{
		RestartTimeoutDialog();
	}

	/// <summary>
	/// ConnectBefore lets this handler run before the window's default handling; key presses go to
	/// whichever layout is currently displayed.
	/// </summary>
	[GLib.ConnectBefore]
	private void OnKeyPressed(object o, KeyPressEventArgs args)
	{
		(window.Child as LayoutBase)?.OnKeyPressEvent(o, args);
	}

	[GLib.ConnectBefore]
	private void OnDeleteEvent(object o, DeleteEventArgs args)
	{
		// Closing the window disposes the controller and clears the static instance.
		Stop2();
	}

	private void InitializeAndShowWelcomePage()
	{
		// Pages are built once and reused, so their handlers are attached only once.
		if (welcomePage == null) {
			welcomePage = new WelcomeLanguageLayout(settings, session);
			welcomePage.AddContinued(OnWelcomeContinued);
			welcomePage.AddIdentificationRecognized(OnIdentificationRecognized);
			welcomePage.Show();
		}
		DisplayLayout(welcomePage);
	}

	private void OnWelcomeContinued(object sender, EventArgs e)
	{
		// Both of these settings put the card page between the welcome page and the order page.
		if (settings.ClientCardRequest == ClientCardRequestType.AfterWelcome
		    || settings.ClientCardRequest == ClientCardRequestType.AfterWelcomeAndBeforePayment)
			InitializeAndShowRequestCardPage();
		else
			InitializeAndShowOrderPage();
	}

	private void OnIdentificationRecognized(object sender, IdentificationReadArgs args)
	{
		// The order page must exist before the recognized identification is passed on to it.
		InitializeAndShowOrderPage();
		orderPage.OnIdentificationRecognized(sender, args);
	}

	private void InitializeAndShowRequestCardPage()
	{
		if (requestCardPage == null) {
			requestCardPage = new CardPaymentLayout(settings, session);
			requestCardPage.AddCompleted(OnRequestCardCompleted);
			requestCardPage.Show();
		}
		DisplayLayout(requestCardPage);
	}

	private void OnRequestCardCompleted(object sender, EventArgs e)
	{
		InitializeAndShowOrderPage();
		// With an empty order, only the order page is shown. With items already in the order, the
		// view is refreshed and finishing starts at once.
		if (session.GetOrder().Details.Count <= 0)
			return;

		orderPage.RefreshOrderView(session.GetOrder(), null);
		orderPage.FinishOrderAsync();
	}

	private void InitializeAndShowOrderPage()
	{
		if (orderPage == null) {
			orderPage = new RestaurantOrderLayout(settings, session);
			// This acts only while the partner is still the default one and the settings ask for a
			// card before payment. It then sets the event's flag and shows the card page;
			// otherwise the args are left untouched.
			orderPage.AddPaymentRequested((sender, e) => {
				if (session.GetPartner().Id != settings.DefaultPartnerId)
					return;

				if (settings.ClientCardRequest == ClientCardRequestType.BeforePayment || settings.ClientCardRequest == ClientCardRequestType.AfterWelcomeAndBeforePayment) {
					e.SetFlag(true);
					InitializeAndShowRequestCardPage();
				}
			});
			// A closed order goes back to the welcome page through the same reset as an inactivity
			// timeout.
			orderPage.AddOrderClosed(OnAutoCancel);
			orderPage.Show();
		}
		DisplayLayout(orderPage);
	}

	private void DisplayLayout(LayoutBase layout)
	{
		// After Dispose the window is null, so late calls are ignored.
		if (window == null)
			return;

		// The old layout is told it was hidden before the new one is added and told it is shown.
		var child = window.RemoveChild() as LayoutBase;
		child?.OnLayoutHidden();
		window.Add(layout);
		layout.OnLayoutShown();
		RestartTimeoutDialog();
	}

	public static void Start()
	{
		// Any earlier instance is disposed first, so only one kiosk window exists at a time.
		Stop2();
		instance = new KioskController();
	}

	public static void Stop2()
	{
		instance?.Dispose();
		instance = null;
	}

	public static void NotifyActivity()
	{
		// The global auto-logout timer restarts even when no kiosk is running.
		AutoLogoutTimer.Restart();
		instance?.RestartTimeoutDialog();
	}

	private void RestartTimeoutDialog()
	{
		if (debouncedInProgress)
			return;

		var waitTime = settings.AutoCancelAfterInactivity;
		// A non-positive wait, or no saved logged-in user, turns auto-cancel off and stops any
		// pending debounce.
		if (waitTime <= 0 || !BusinessDomain.LoggedInUser.IsSaved) {
			timeoutDebouncer?.Stop();
			return;
		}

		if (timeoutDebouncer == null)
			timeoutDebouncer = new GtkDebounceHelper(PerformAutoCancel, 500);

		// Example: a wait of 60 000 ms fires after 50 000 ms with inTimeout true, so the overlay
		// is shown. A wait of 10 000 ms fires after 10 000 ms with inTimeout false, so the order
		// is cancelled directly.
		inTimeout = waitTime >= 15_000;
		timeoutDebouncer.SetNextWait(inTimeout ? waitTime - 10_000 : waitTime);
		timeoutDebouncer.Signal();
	}

	private void PerformAutoCancel()
	{
		// Nothing happens once the window is gone or hidden.
		if (window == null || !window.Visible)
			return;

		try {
			debouncedInProgress = true;

			// The welcome page has nothing to cancel.
			if (welcomePage != null && window.Child == welcomePage)
				return;

			// Without the countdown, or on any page but the order page, the session is reset at
			// once.
			if (!inTimeout || (orderPage == null || window.Child != orderPage)) {
				OnAutoCancel(null, EventArgs.Empty);
				return;
			}

			// The overlay is built once over the order page. Confirming resets the session, and
			// cancelling re-arms the timer.
			if (autoLogoutDialog == null) {
				autoLogoutDialog = new MessageOverlay(orderPage, settings, settings.GetPanelBgColor(), 10, -1);
				autoLogoutDialog.AddConfirmed(OnAutoCancel);
				autoLogoutDialog.AddCancelled(OnNotCancel);
			}

			// Texts are translated into the session's language, and the message depends on how the
			// kiosk finishes an operation.
			using (new TranslationContext(session.GetLanguage())) {
				autoLogoutDialog.SetMessageText(settings.FinishOperationAs == KioskFinishing.SaleWithCard
					? Translator.GetString("YourBoughtArticlesCancelIn")
					: Translator.GetString("YourOrderCancelIn"));
				autoLogoutDialog.SetPrimaryButtonText(Translator.GetString("NoWaitAMoment"));
				autoLogoutDialog.SetSecondaryButtonText(Translator.GetString("WillBeCanceledDueToBeingAway"));
			}
			autoLogoutDialog.Visible = true;
		}
		finally {
			// Runs on every exit path, including the early returns above.
			debouncedInProgress = false;
		}
	}

	public void Dispose()
	{
		// The debouncer goes first, so it cannot call PerformAutoCancel during teardown.
		if (timeoutDebouncer != null)
			timeoutDebouncer.Dispose();
		timeoutDebouncer = null;

		// A null window means teardown already ran; a second call only clears the debouncer.
		if (window == null)
			return;

		var child = window.RemoveChild() as LayoutBase;
		child?.OnLayoutHidden();
		orderPage?.Dispose();
		orderPage = null;

		window.DeleteEvent -= OnDeleteEvent;
		window.KeyPressEvent -= OnKeyPressed;
		// Matches the PushModal in the constructor.
		ComponentHelper.PopModal(window);
		window.Hide();
		window.Dispose();
		window = null;

		// Unsubscribing from these static events stops them from still reaching this disposed
		// controller.
		DialogBase.DialogShown -= OnDialogShown;
		LayoutDialogBase.DialogShown -= OnDialogShown;

		TouchScreenDialogHooks.UnsubscribeDialogHooks();
	}

	private void OnAutoCancel(object sender, EventArgs e)
	{
		// Closes open dialogs, reloads the session from settings and returns to the welcome page.
		ComponentHelper.CloseAllDialogs(window);
		session.LoadSession(settings);
		InitializeAndShowWelcomePage();
	}

	private void OnNotCancel(object sender, EventArgs e)
	{
		RestartTimeoutDialog();
	}
}
