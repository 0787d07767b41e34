/*
 * A kiosk screen that asks the customer for a client card before going on. A card read arrives
 * through OnIdentificationRecognized, and manual entry goes through a pinpad dialog. Both end in
 * PasswordEntered, which looks the card up with the active loyalty provider, sets the session
 * partner on a match and raises skipCardRequested. The continue-without-card button raises the
 * same event without touching the partner. Texts are set each time the layout is shown, and both
 * arrangement methods stack the main message at the top, the buttons at the bottom and the
 * sub-message in between.
 */
using System;
using System.Collections.Generic;
using Gdk;
using System.Threading;
using Warehouse.Widgets.CustomDraw.Themes;
using Warehouse.Presentation.Dialogs;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;

sealed class CardPaymentLayout: ReservationLayoutBase
{
	readonly KioskSettings config;
	readonly OrderSession session;
	readonly RoundedMessage pedir;
	readonly TextMessage mensaje;
	readonly CustomDrawButton entrarManualmente;
	readonly CustomDrawButton continuarSinTarjeta;
	readonly RoundedError roundedZeroError;

	/// <summary>
	/// Created on the first manual-entry press and reused afterwards, so its positive handler is
	/// attached only once.
	/// </summary>
	PinpadIdentificationDialog password;
	/// <summary>
	/// Raised after a card matches and by the continue-without-card button, so subscribers cannot
	/// tell the two apart by the event alone.
	/// </summary>
	EventHandler skipCardRequested;


	public CardPaymentLayout(KioskSettings config, OrderSession session): base(config, true)
	{
		this.config = config;
		this.session = session;
		pedir = new RoundedMessage(this)
		{
			Type = RoundedMessage.MessageType.Message,
		};
		mensaje = new TextMessage(this, null)
		{
			MessageSeverity = ErrorSeverity.Information,
			Foreground = config.GetMessageTheme().PanelFgColor
		};
		if (config.AllowManualCardEntry) {
			entrarManualmente = new CustomDrawButton(this, null, null, -1, true)
			{
				Theme = config.GetSubActionButtonTheme()
			}.OnPressed(OnEntrarManualmente);
			
		}

		continuarSinTarjeta = new CustomDrawButton(this, null, null, -1, true)
		{
			Theme = (ButtonTheme)ButtonThemeMainAction.Instance
		}.OnPressed(OnContinuarSinTarjeta);
		roundedZeroError = new RoundedError(this, -1);
	}

	/// <summary>
	/// Compare-and-swap loop: combine the handler with a snapshot and publish only if the field
	/// still holds that snapshot. Otherwise retry with the value another thread wrote, so
	/// concurrent adds are not lost.
	/// </summary>
	public void AddCompleted(EventHandler handler)
	{
		EventHandler current = skipCardRequested;
		EventHandler previous;
		do {
			previous = current;
			var combined = (EventHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref skipCardRequested, combined, previous);
		} while (!ReferenceEquals(current, previous));
	}

	/// <summary>
	/// Same lock-free loop as AddCompleted; a handler that was never added leaves the list
	/// unchanged.
	/// </summary>
	public void RemoveCompleted(EventHandler handler)
	{
		EventHandler current = skipCardRequested;
		EventHandler previous;
		do {
			previous = current;
			var reduced = (EventHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref skipCardRequested, reduced, previous);
		} while (!ReferenceEquals(current, previous));
	}

	public override void OnLayoutShown()
	{
		base.OnLayoutShown();
		
		// Sets the session language so each Translator.GetString fallback below comes out in it.
		using (var tc = new TranslationContext(session.GetLanguage()))
		{
			// Each text follows one rule: take the localized configured value, and use the
			// translated default when it is null, empty or whitespace.
			var set = LocalizationSet.FromJson(config.CustomClientCardLocalizationString);
			var mainMessage = set.GetLocalizedPropertyValue(config, () => config.CustomClientCardMainMessage, session.GetLanguage());
			if (string.IsNullOrWhiteSpace(mainMessage))
			{
				mainMessage = Translator.GetString("Enter your card to release your batch");
			}
			pedir.Text = mainMessage;
			var subMessage = set.GetLocalizedPropertyValue(config, () => config.CustomClientCardSubMessage, session.GetLanguage());
			if (string.IsNullOrWhiteSpace(subMessage))
			{
				subMessage = Translator.GetString("Present your card to the reader or enter it manually");
			}
			mensaje.Text = subMessage;
			if (entrarManualmente != null)
			{
				var enterManuallyValue = set.GetLocalizedPropertyValue(config, () => config.CustomClientCardEnterManuallyMessage, session.GetLanguage());
				if (string.IsNullOrWhiteSpace(enterManuallyValue))
				{
					enterManuallyValue = Translator.GetString("Enter manually");
				}
				entrarManualmente.Text = enterManuallyValue;
			}
			var continueWithoutCardValue = set.GetLocalizedPropertyValue(config, () => config.CustomClientCardContinueWithoutCardMessage, session.GetLanguage());
			if (string.IsNullOrWhiteSpace(continueWithoutCardValue))
			{
				continueWithoutCardValue = Translator.GetString("Continue without card");
			}
			continuarSinTarjeta.Text =continueWithoutCardValue;
		}
	}

	protected override void OnSizeAllocated(Rectangle allocation)
	{
		base.OnSizeAllocated(allocation);
		// The error overlay covers the whole panel and is given the continue button's rectangle to
		// line up with.
		roundedZeroError.Allocation = GetPanelBackground().Allocation;
		roundedZeroError.ButtonAllocation = continuarSinTarjeta.Allocation;
		if (CurrentDialog != null)
		{
			CurrentDialog.SetAllocation(allocation);
		}
	}

	protected override void OnWideLayoutArranged(Rectangle allocation, Warehouse.Business.Geometry.RectangleD dimensions)
	{
		// Calculamos el margen.
		int marginX = Math.Min(28, (allocation.Width * 28) / 1024);
		int marginY = (allocation.Height * 28) / 768;

		dimensions.Inflate((int)-marginX, (int)-marginY);

		// Order matters: the top message is cut first, then the buttons from the bottom upward,
		// and mensaje gets what remains. At height 768 that is 230 for pedir and 70 for each
		// button.
		pedir.Allocation = dimensions.CutFromTop((allocation.Height * 230) / 768);
		dimensions.CutFromTop(marginY);
		
		continuarSinTarjeta.Allocation = dimensions.CutFromBottom((allocation.Height * (70)) / 768);
		dimensions.CutFromBottom(marginY);
		if (entrarManualmente != null)
		{
			entrarManualmente.Allocation = dimensions.CutFromBottom((allocation.Height * (70)) / 768);
			dimensions.CutFromBottom(marginY);
		}
		mensaje.Allocation = dimensions;
	}

	protected override void OnNarrowLayoutArranged(Rectangle allocation, Warehouse.Business.Geometry.RectangleD dimensions)
	{
		// Calculamos el margen.
		int marginX = Math.Min(28, (allocation.Width * 28) / 768);
		int marginY = (allocation.Height * 28) / 1024;

		dimensions.Inflate((int)-marginX, (int)-marginY);

		pedir.Allocation = dimensions.CutFromTop((allocation.Height * 230) / 1024);
		dimensions.CutFromTop(marginY);
		
		continuarSinTarjeta.Allocation = dimensions.CutFromBottom((allocation.Height * (70)) / 1024);
		dimensions.CutFromBottom(marginY);
		if (entrarManualmente != null)
		{
			entrarManualmente.Allocation = dimensions.CutFromBottom((allocation.Height * (70)) / 1024);
			dimensions.CutFromBottom(marginY);
		}
		mensaje.Allocation = dimensions;
	}

	protected override void OnDrawOverlay(CustomDrawContext context)
	{
		pedir.OnDraw(context);
		mensaje.OnDraw(context);
		if (entrarManualmente != null)
		{
			// Sensitivity is recomputed on every draw, so buttons stay disabled while a dialog or
			// the error overlay is visible.
			entrarManualmente.Sensitive = !DialogVisible && !roundedZeroError.Visible;
		}
		if(entrarManualmente != null){
			entrarManualmente.OnDraw(context);
		}
		continuarSinTarjeta.Sensitive = !DialogVisible && !roundedZeroError.Visible;
		continuarSinTarjeta.OnDraw(context);
		// Drawn last so the error sits above everything else.
		roundedZeroError.OnDraw(context);
	}

	void OnEntrarManualmente(CustomDrawButton sender)
	{
		if (password == null)
		{
			password = new PinpadIdentificationDialog(this, config, GetBackgroundColor(), false, null);
			password.AddPositiveHandler(PasswordEntered);
		}

		using (new TranslationContext(session.GetLanguage()))
		{
			// Texts and the cleared identification are reset on every opening, so a language
			// change or a previous entry does not carry over.
			password.SetPlaceholder(Translator.GetString("Introduce your card number"));
			password.SetPositiveButtonText(Translator.GetString("OK"));
			password.SetNegativeButtonText(Translator.GetString("Don't forget to release your batch"));
		}
		password.SetIdentification(string.Empty);
		password.Visible = true;
	}
	void PasswordEntered(object sender, DialogPositiveEventArgs e)
	{

		Partner result = LoyaltyProvider.GetActive().FindPartnerByCard(e.Identification);

		// When no partner matches, the session partner stays as it was and no event is raised; the
		// failure travels back only through e.
		if (result == null)
		{
			e.Success = false;
			using (new TranslationContext(session.GetLanguage()))
			{
				e.ErrorMessage = Translator.GetString("The card does not exist.");
			}
			return;
		}

		e.Success = true;
		session.ChangePartner(result);
		// The sender is passed through unchanged: the dialog or the card-read source, unlike the
		// continue button, which passes this.
		skipCardRequested?.Invoke(sender, EventArgs.Empty);
	}

	public override void OnIdentificationRecognized(object sender, IdentificationReadArgs e)
	{
		// Reuses the manual-entry path by wrapping the read in dialog args. Its outcome then
		// drives the error overlay, and a success hides any error left from an earlier read.
		var eventArgs = new DialogPositiveEventArgs()
		{
			Identification = e.Identification
		};
		PasswordEntered(sender, eventArgs);

		if (!eventArgs.Success)
		{
			roundedZeroError.Text = eventArgs.ErrorMessage;
			roundedZeroError.Visible = true;
		}
		else
		{
			roundedZeroError.Visible = false;
		}
	}

	void OnContinuarSinTarjeta(CustomDrawButton sender)
	{
		skipCardRequested?.Invoke(this, EventArgs.Empty);
	}



}
