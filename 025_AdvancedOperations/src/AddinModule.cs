/*
 * Installs a payment processor provider that offers a fixed set of hotel link processors. It also
 * supplies the UI hooks those processors call back into: a reservation search dialog, error
 * dialogs run through ComponentHelper.Invoke, and a license check. Register always attaches the
 * load handler first. It then installs a new instance only when the current provider is not
 * already of this type.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.HotelLink;

internal sealed class AddinModule : PaymentProcessorProvider
{
	/// <summary>
	/// The array is built once per module instance, and GetProcessorTypes returns this same array
	/// on every call.
	/// </summary>
	private readonly HotelLinkPaymentProcessor[] processors = new HotelLinkPaymentProcessor[]
	{
		new ProtelApiHotelLink(),
		new PaymentProcessorProvider2(),
		new FidelioOperaPaymentProcessor(),
		new ClockPmsPlusHotelLink(),
        new CreatoSolutionsHotelLinkProvider(),
		new MineLorHotelLinkProvider()
	};

	public override HotelLinkPaymentProcessor[] GetProcessorTypes()
	{
		return processors;
	}

	public static void Register()
	{
		RegisterLoadHandler();

		// Returning here keeps repeated Register calls from replacing the installed instance and
		// its processors.
		if (GetCurrent() is AddinModule)

		{
			return;
		}

		SetCurrent(new AddinModule());
	}
	public override CustomerRecord CreateReservationSources(Payment payment, HotelReservationSearchType[] searchTypes, System.Func<string, HotelReservationSearchType, CustomerRecord[]> search)

	{
		using (var srd = new HotelReservationDialog(payment, searchTypes))
		{
			// Each search request from the dialog passes the entered text and search type to the
			// caller's delegate and feeds the returned records back as the dialog's filters.
			srd.AddSearchRequested((o, e) =>
			{
				e.SetSearchFilters(search(e.GetSearchText(), e.GetSearchType()));
			});

			if ((Gtk.ResponseType)srd.Run() == Gtk.ResponseType.Ok)
			{
				return srd.GetSelectedReservation();
			}

		}
		// Reached for any dialog response other than Ok; the dialog has already been disposed by
		// then.
		return null;
	}

	public override void ShowError(System.Func<string> message, ErrorSeverity severity = ErrorSeverity.Error)
	{
		// The message delegate is evaluated inside the invoked action, so the text is produced
		// only when the dialog is actually shown.
		ComponentHelper.Invoke(() =>
		{
			MessageError.ShowDialog(message.Invoke(), severity);
		});
	}

	public override bool IsActive()
	{
		LicenseStatusConsumer info = LicenseStatusConsumer.GetInstance();
		// An Admin secondary status makes the link inactive. Any other status keeps it active, but
		// the license limitation dialog is shown first until the warning flag has been set.
		if (info?.GetSecondaryStatus() == LicenseConsumerStatus.Admin) return false;

		if (HotelLinkConfiguration.LicenseLimitationWarningDisplayed)
			return true;

		LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1290980940)));
		HotelLinkConfiguration.LicenseLimitationWarningDisplayed = true;

		return true;
	}
}
