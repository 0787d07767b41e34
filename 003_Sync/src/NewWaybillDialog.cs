/*
 * Collects and sends a new rs.ge waybill built from a shared document. The constructor stores the
 * document and calls Initialize. InitializeForm fills the sender and recipient fields from the
 * document, loads stored suggestions and last-used transport values, and schedules an idle
 * callback that fetches waybill and transport types from the service. Picking waybill type AW
 * shows the main waybill field and queries recent waybills for the entered driver and vehicle. OK
 * turns the fields into an RsGeWaybillDescription and sends it; on success it saves suggestions
 * and last-used values and responds Ok, and on failure it shows the error and leaves the dialog
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common.Exchange;
using Warehouse.Sync.Common.RsGe;

using Action = System.Action;

internal sealed class NewWaybillDialog: DialogBase
{
	#region Declarations
	/// <summary>
	/// Supplies the supplier, recipient, number, date, total and detail lines. It is read both
	/// during form setup and in CreateWaybill.
	/// </summary>
	private readonly SharedDocumentDescription _document;

	[Widget] private Dialog dlgNewRsGeWaybill;
	[Widget] private Button btnOK;
	[Widget] private Button btnCancel;

	[Widget] private Label lblFromCompany;
	[Widget] private Entry txtFromCompany;
	[Widget] private Label lblFromUIC;
	[Widget] private Entry txtFromUIC;
	[Widget] private Button btnFromUIC;
	[Widget] private Label lblFromAddress;
	[Widget] private Entry txtFromAddress;

	[Widget] private Label lblToCompany;
	[Widget] private Entry txtToCompany;
	[Widget] private Label lblToUIC;
	[Widget] private Entry txtToUIC;
	[Widget] private Button btnToUIC;
	[Widget] private Label lblToAddress;
	[Widget] private Entry txtToAddress;

	[Widget] private Label lblTransportType;
	[Widget] private ComboBox cboTransportType;
	[Widget] private Label lblVehicleId;
	[Widget] private ComboBoxEntry cbeVehicleId;
	[Widget] private Label lblDriverName;
	[Widget] private ComboBoxEntry cbeDriverName;
	[Widget] private Label lblDriverId;
	[Widget] private ComboBoxEntry cbeDriverId;
	[Widget] private Button btnDriverId;
	[Widget] private Label lblTransportDate;
	[Widget] private Entry txtTransportDate;
	[Widget] private Button btnTransportDate;

	[Widget] private Label lblWaybillNumber;
	[Widget] private Label lblWaybillNumberValue;
	[Widget] private Label lblWaybillType;
	[Widget] private ComboBox cboWaybillType;
	[Widget] private Label lblWaybillStatus;
	[Widget] private ComboBox cboWaybillStatus;
	[Widget] private Label lblMainWaybill;
	[Widget] private ComboBoxEntry cbeMainWaybill;
	[Widget] private Label lblNote;
	[Widget] private Entry txtNote;

	/// <summary>
	/// Id and number pairs from the latest main waybill query. It starts empty, so until a query
	/// succeeds the lookup in CreateWaybill returns a default pair whose Key is 0.
	/// </summary>
	private KeyValuePair<int, string>[] mainWaybillOptions = new KeyValuePair<int, string>[0];
	#endregion

	#region Construction
	public NewWaybillDialog(SharedDocumentDescription document)
	{
		this._document = document;
		// Runs after _document is assigned because form setup reads it.
		this.Initialize();
	}

	public override Dialog DialogControl => dlgNewRsGeWaybill;

	protected override void InitializeForm()
	{
		//Load glade resource
		ComponentHelper.LoadLocalGlade(this, @"WayBillEditor", @"NewRsGeWaybill_Layout");

		//Loadimages
		dlgNewRsGeWaybill.Icon = FormHelper.LoadImage(@"RsGeWaybill").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage(@"FormOk"));
		btnCancel.SetChildImage(FormHelper.LoadImage(@"FormCancel"));

		//Add Handlers
		btnOK.Clicked += this.HandleBtnOKClicked;
		btnCancel.Clicked  +=this.HandleBtnCancelClicked;

		base.InitializeForm();

		//initialize strings
		this.InitializeFormStrings();

		//Set from company details
		txtFromCompany.Text = _document.SupplierName.Trim();
		txtFromUIC.Text = _document.SupplierNumber.Trim();
		txtFromAddress.Text = _document.SupplierAddress.Trim();

		// Wires the search button so it fills the company name from the UIC typed next to it.
		CreateDialogHelper(btnFromUIC, txtFromUIC, txtFromCompany);

		//Set to company details
		var transferReceipt = _document.SourceDocument as TransferReceipt;
		// For a transfer receipt both ends belong to the same company, so name and UIC are copied
		// from the sender. Each address comes from the first address property of the source or
		// target location and falls back to the supplier address when the location has none.
		if (transferReceipt != null)
		{
			txtToCompany.Text = txtFromCompany.Text;
			txtToUIC.Text = txtFromUIC.Text;
			txtFromAddress.Text = LocationsProperty.Cache.Get(transferReceipt.SourceLocationId).OfType<LocationAddressProperty>().FirstOrDefault()?.StringValue ?? txtFromAddress.Text;
			txtToAddress.Text = LocationsProperty.Cache.Get(transferReceipt.TargetLocationId).OfType<LocationAddressProperty>().FirstOrDefault()?.StringValue ?? txtFromAddress.Text;
		}
		else
		{
			// Recipient values may be null, so they fall back to an empty string before trimming.
			txtToCompany.Text = (_document.RecipientName ?? string.Empty).Trim();
			txtToUIC.Text = (_document.RecipientNumber ?? string.Empty).Trim();
			txtToAddress.Text = (_document.RecipientAddress ?? string.Empty).Trim();
		}

		CreateDialogHelper(btnToUIC, txtToUIC, txtToCompany);

		//Load transport details
		cbeVehicleId.Load(CustomEntitySuggestion.GetSuggestions(@"rs.ge vehicle ID", false), valueMember: null, textMember: null);
		cbeDriverName.Load(CustomEntitySuggestion.GetSuggestions(@"rs.ge driver name", false), valueMember: null, textMember: null);
		cbeDriverId.Load(CustomEntitySuggestion.GetSuggestions(@"rs.ge driver ID", false), valueMember: null, textMember: null);
		// Reuses the company lookup: the driver ID is sent as the UIC and the returned name goes
		// into the driver name entry.
		CreateDialogHelper(btnDriverId, cbeDriverId.Entry, cbeDriverName.Entry);

		//Load transport date
		txtTransportDate.Text = BusinessDomain.GetFormattedDate(_document.Date);
		ChooseFieldHelper.AttachHandlers(txtTransportDate, btnTransportDate, DataField.RsGeTransportDate);

		//Load waybill details
		lblWaybillNumberValue.SetText(_document.Number);
		// The keys Write, Sent and Confirmed are stored as values and the translated text is
		// shown. CreateWaybill reads the key.
		cboWaybillStatus.Load(
			new[]
			{
				new KeyValuePair<string, string>(@"Write",		Translator.GetString(@"Write",		@"Language")),
				new KeyValuePair<string, string>(@"Sent",		Translator.GetString(@"Sent",		@"Language")),
				new KeyValuePair<string, string>(@"Confirmed",	Translator.GetString(@"Confirmed",	@"Language")),
			},
			valueMember: @"Key",
			textMember: @"Value");

		// Stays hidden until HandleCboWaybillTypeChanged sees type AW.
		lblMainWaybill.Visible = cbeMainWaybill.Visible = false;

		//Set defaults from configuration
		var appConfiguration = BusinessDomain.AppConfiguration;
		// Defaults are the values saved by the last successful send in HandleBtnOKClicked.
		cbeVehicleId.Entry.Text = appConfiguration.RsGeLastVehicleId;
		cbeDriverName.Entry.Text = appConfiguration.RsGeLastDriverName;
		cbeDriverId.Entry.Text = appConfiguration.RsGeLastDriverId;
		cbeMainWaybill.Entry.Text = appConfiguration.RsGeLastMainWaybill;

		// The type combo is still empty at this point. It is filled later, inside the timeout
		// callback.
		cboWaybillType.Changed += this.HandleCboWaybillTypeChanged;

		//Load main waybill suggestion on focus out
		cbeDriverId.Entry.FocusOutEvent += this.HandleEntryDriverIdFocusOutEvent;
		cbeVehicleId.Entry.FocusOutEvent += this.HandleEntryDriverIdFocusOutEvent;

		//Load transport types
		GLib.Timeout.Add(
			0,
			() =>
			{
				// Runs once from the main loop after setup. It uses a zero delay, and returning
				// false at the end stops it from repeating. The service calls run behind a
				// progress dialog whose pulse callback is fed by the wrapper.
				using (var pd = new MessageProgress(StringResources.GetString(-1678076878),
													Translator.GetString(@"ReadingInformation"),
													@"FormLogo",
													true))
				{
					pd.Show();

					var waybillTypes = new List<KeyValuePair<string, string>>();
					var transportTypes = new List<KeyValuePair<string, string>>();
					// When TryRunWithRsGe reports failure, neither combo is loaded and an error is
					// shown, so type and transport stay unselectable.
					if (SharedDocumentExchange2.TryRunWithRsGe(rs =>
						{
							waybillTypes = rs.GetWaybillTypes();
							transportTypes = rs.GetTransportTypes();
						}, (s, e) => pd.PulseCallback()))
					{
						cboWaybillType.Load(waybillTypes, valueMember: @"Key", textMember: @"Value");
						cboTransportType.Load(transportTypes, valueMember: @"Key", textMember: @"Value");
					}
					else
					{
						MessageError.ShowDialog(Translator.GetString(@"ErrorRsGeUnits"), ErrorSeverity.Error);
					}
				}
				
				return false;
			});
	}

	/// <summary>
	/// Both UIC labels use the workflow's company ID name, so sender and recipient fields are
	/// labelled alike.
	/// </summary>
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgNewRsGeWaybill.Title = Translator.GetString(@"RsGeNewWaybill");

		lblFromCompany.SetText(Translator.GetString(@"Company"));
		lblFromUIC.SetText(BusinessDomain.WorkflowManager.CompanyIdName);
		lblFromAddress.SetText(Translator.GetString(@"StartAddress"));
		lblToCompany.SetText(Translator.GetString(@"EndCompany"));
		lblToUIC.SetText(BusinessDomain.WorkflowManager.CompanyIdName);
		lblToAddress.SetText(Translator.GetString(@"EndAddress"));
		lblTransportType.SetText(Translator.GetString(@"TransportType"));
		lblVehicleId.SetText(Translator.GetString(@"VehicleId"));
		lblDriverName.SetText(Translator.GetString(@"DriverName", @"Language"));
		lblDriverId.SetText(Translator.GetString(@"DriverId", @"Language"));
		lblTransportDate.SetText(Translator.GetString(@"BeganAt"));
		lblWaybillNumber.SetText(Translator.GetString(@"Number"));
		lblWaybillType.SetText(Translator.GetString(@"WaybillType"));
		lblWaybillStatus.SetText(Translator.GetString(@"WaybillStatus"));
		lblMainWaybill.SetText(Translator.GetString(@"MainWaybill"));
		lblNote.SetText(Translator.GetString(@"FormNote"));

		//Set button levels
		btnOK.SetChildLabelText(Translator.GetString(@"FormCreate"), false);
		btnCancel.SetChildLabelText(Translator.GetString(@"FormCancel"), false);
	}
	#endregion

	#region Methods
	/// <summary>
	/// Stores the two entries in the button's Data bag so the static HandleButtonClicked can find
	/// them. The same handler serves all three search buttons.
	/// </summary>
	private void CreateDialogHelper(Button button, Entry txtUIC, Entry txtCompany)
	{
		var image = FormHelper.LoadImage(@"SearchIcon");
		image.Show();
		button.Add(image);
		button.TooltipText = Translator.GetString(@"ChooseSupplier");
		button.ShowAll();
		button.Data[@"UIC"] = txtUIC;
		button.Data[@"Company"] = txtCompany;
		button.Clicked += HandleButtonClicked;
	}

	private void HandleCboWaybillTypeChanged(object sender, EventArgs e)
	{
		// Visibility follows the selection both ways. The query is deferred through a zero timeout
		// so it runs after the change event returns.
		var showMainWaybill = cboWaybillType.GetSelectedValue<string>() == @"AW";

		lblMainWaybill.Visible = cbeMainWaybill.Visible = showMainWaybill;
		if (showMainWaybill)
		{
			GLib.Timeout.Add(
				0,
				() =>
				{
					this.HandleRefreshMainWaybillOptions();
					return false;
				});
		}
	}

	private void HandleEntryDriverIdFocusOutEvent(object sender, EventArgs e)
	{
		GLib.Timeout.Add(
			0,
			() =>
			{
				this.HandleRefreshMainWaybillOptions();
				return false;
			});
	}

	/// <summary>
	/// Queries only when the type is AW, the driver ID has at least 9 characters and the vehicle ID
	/// is not empty. For example, an 8-character driver ID makes no call.
	/// </summary>
	private void HandleRefreshMainWaybillOptions()
	{
		if (this.cboWaybillType.GetSelectedValue<string>() != @"AW")
		{
			return;
		}

		var driverId = this.cbeDriverId.Entry.Text;
		var vehicleId = this.cbeVehicleId.Entry.Text;

		if (driverId.Length < 9 || vehicleId.Length == 0)
		{
			//no sense making a query
			return;
		}

		// Skips the query when the pair matches the last successful one. The pair is stored only
		// on success, so a failed query is retried on the next focus-out.
		if (driverId == this._mainWaybillLastDriverIdQueryResult && vehicleId == this._mainWaybillLastVehicleIdQueryResult)
		{
			return;
		}

		IList<RsGeWaybillDescription>? waybills = null;
		var now = DateTime.Today;
		// Searches from 10 days before today to tomorrow. For example, if today is the 20th, the
		// range runs from the 10th to the 21st.
		var waybillArchiveFrom = now.AddDays(-10);
		var waybillArchiveTo = now.AddDays(1);

		if (SharedDocumentExchange2.TryRunWithRsGe(rs =>
			{
				var filter = StringResources.GetString(-1678073223);
				// Sent and received waybills are fetched with the same range, vehicle, driver and
				// filter, then concatenated.
				var sentWaybills = rs.GetAllSentWaybills( waybillArchiveFrom, waybillArchiveTo, null, null, vehicleId, driverId, filter);
				var receivedWaybills = rs.GetAllReceivedWaybills(waybillArchiveFrom, waybillArchiveTo, null, null, vehicleId, driverId, filter);
				waybills = sentWaybills.Concat(receivedWaybills).ToList();
			}, null))
		{
			this._mainWaybillLastDriverIdQueryResult = driverId;
			this._mainWaybillLastVehicleIdQueryResult = vehicleId;
			// Keeps entries whose Type equals the fixed string below, sorts them newest first and
			// takes at most five as id/number pairs.
			this.mainWaybillOptions = waybills
				.Where(w => w.Type == @"ზედნადები") // take only ზედნადები,
				.OrderByDescending(w => w.CreatedAt) // ordered by date,
				.Take(5) // first five
				.Select(w => new KeyValuePair<int, string>(w.Id, w.Number)) // load id and number
				.ToArray();
			this.cbeMainWaybill.Load(this.mainWaybillOptions.Select(o => o.Value).ToArray(), valueMember: null, textMember: null);

			// Fills the entry only when it is empty, so a number typed by the user or restored
			// from configuration is not overwritten.
			if (string.IsNullOrEmpty(this.cbeMainWaybill.Entry.Text) && mainWaybillOptions.Length >0)
			{
				this.cbeMainWaybill.Entry.Text = mainWaybillOptions[0].Value;
			}
		}
	}

	/// <summary>
	/// Looks up a waybill by its number. It returns true only when the service call succeeds and
	/// yields a non-zero Id, passing that Id back as a string; otherwise parentId is empty and it
	/// returns false.
	/// </summary>
	private static bool TryGetParentIdFromText(string number, out string? parentId)
	{
		RsGeWaybillDescription? waybill = null;
		if (SharedDocumentExchange2.TryRunWithRsGe(rs => waybill = rs.GetWaybillByNumber(number), null))
		{
			if (waybill?.Id != null && waybill.Id != default(int))
			{
				parentId = waybill.Id.ToString();
				return true;
			}
		}

		parentId = string.Empty;
		return false;
	}

	/// <summary>
	/// Reads the UIC from the entry stored under UIC and writes the service's name into the entry
	/// stored under Company. If the call fails it shows an error naming the UIC and leaves the name
	/// unchanged.
	/// </summary>
	private static void HandleButtonClicked(object sender, EventArgs e)
	{
		var button = (Button)sender;
		var uicEntry = (Entry)button.Data[@"UIC"];
		var uic = uicEntry.Text;

		var entry = (Entry)button.Data[@"Company"];
		string? name = null;
		if (SharedDocumentExchange2.TryRunWithRsGe(rs => name = rs.GetNameFromUic(uic), null))
		{
			entry.Text = name!;
		}
		else
		{
			MessageError.ShowDialog(string.Format(Translator.GetString(@"ErrorCompanyNotAvailableFormat"), uic), ErrorSeverity.Error);
		}
	}

	/// <summary>
	/// Copies the form state and the document's values into a new description. It reads but does
	/// not change the widgets.
	/// </summary>
	private RsGeWaybillDescription CreateWaybill()
	{
		var waybill = new RsGeWaybillDescription();
		waybill.SellerName = txtFromCompany.Text;
		waybill.SellerTin = txtFromUIC.Text;
		waybill.StartAddress = txtFromAddress.Text;
		waybill.BuyerName = txtToCompany.Text;
		waybill.BuyerTin = txtToUIC.Text;
		waybill.EndAddress = txtToAddress.Text;
		waybill.Type = cboWaybillType.GetSelectedValue<string>();
		waybill.Status = cboWaybillStatus.GetSelectedValue<string>();
		var transportDate = BusinessDomain.GetDateValue(txtTransportDate.Text);
		// An empty or unparsable date returns DateTime.MinValue, which falls back to the document
		// date.
		waybill.BeganAt = transportDate == DateTime.MinValue ? _document.Date : transportDate;
		waybill.Number = _document.Number;
		// Total includes VAT and is converted from the document's numeric type to decimal.
		waybill.Total = (decimal)_document.TotalPlusVAT;
		waybill.Note = txtNote.Text;
		waybill.DeliveryType = cboTransportType.GetSelectedValue<string>();
		waybill.DriverCarNumber = cbeVehicleId.Entry.Text;
		waybill.DriverName = cbeDriverName.Entry.Text;
		waybill.DriverTin = cbeDriverId.Entry.Text;

		//get parent id
		if (waybill.Type == @"AW" && cbeMainWaybill.Visible)
		{
			var mainWaybillNumber = cbeMainWaybill.Entry.Text;
			var mainWaybillOption = this.mainWaybillOptions.FirstOrDefault(o => o.Value == mainWaybillNumber);
			if (mainWaybillOption.Key != default(int))
			{
				waybill.ParentId = mainWaybillOption.Key.ToString();
			}
			else
			{
				if (!string.IsNullOrEmpty(mainWaybillNumber) && TryGetParentIdFromText(mainWaybillNumber, out var parentId))
				{
					waybill.ParentId = parentId;
				}
			}
		}

		// Fill details
		waybill.Details = _document.Details.Select(detail => new RsGeWaybillDetailDescription
														{
															ItemName = detail.ItemName,
															ItemBarcode = detail.ItemBarcode,
															ItemUnit = detail.MUnit,
															TaxCode = detail.TaxCode,
															Price = (decimal)detail.PriceWithTax,
															Quantity = (decimal)detail.Quantity,
															Total = (decimal)(detail.PriceWithTax * detail.Quantity)
														})
									.ToArray();

		if (waybill.Type == @"Sent")
		{
			waybill.Total = 0;
			foreach (var wbDetail in waybill.Details)
			{
				wbDetail.Price = 0;
				wbDetail.Total = 0;
			}
		}

		return waybill;
	}

	/// <summary>
	/// The last driver and vehicle IDs that produced a successful main waybill query. They stay
	/// null until the first success.
	/// </summary>
	private string _mainWaybillLastVehicleIdQueryResult;
	private string _mainWaybillLastDriverIdQueryResult;
	#endregion

	#region Handlers
	private void HandleBtnOKClicked(object? sender, EventArgs e)
	{
		// A visible main waybill field must not be blank. Focus goes back to it, and nothing is
		// built or sent.
		if (cbeMainWaybill.Visible && string.IsNullOrWhiteSpace(cbeMainWaybill.Entry.Text))
		{
			MessageError.ShowDialog(Translator.GetString(@"MainWaybillRequiredWhenCreatingReturnError"), ErrorSeverity.Error);
			cbeMainWaybill.Entry.GrabFocus();
			return;
		}

		var waybill = this.CreateWaybill();
		string? errorMessage = null;

		using (var pd = new MessageProgress(StringResources.GetString(-1678076878),
									Translator.GetString(@"SendingRsGeWaybill", null),
									@"FormLogo",
									true))
		{
			pd.Show();
			// errorMessage stays null only when both the wrapper and SendWaybill succeed. A
			// refused send with a blank message, or a failed wrapper, both end up with the
			// ErrorUnknown marker. A non-blank message from the service is kept as is.
			if (!SharedDocumentExchange2.TryRunWithRsGe(rs => { if (!rs.SendWaybill(waybill, out errorMessage) && string.IsNullOrWhiteSpace(errorMessage)) errorMessage = @"ErrorUnknown"; }, (s, args) => pd.PulseCallback()))
			{
				if (string.IsNullOrWhiteSpace(errorMessage))
				{
					errorMessage = @"ErrorUnknown";
				}
			}
		}

		if (errorMessage != null)
		{
			// The marker is replaced by a translated generic message. Service messages are shown
			// untranslated.
			if (errorMessage == @"ErrorUnknown")
			{
				errorMessage = Translator.GetString(@"ErrorCreateRsGeWaybill");
			}

			// On error the dialog is not answered, so the user can correct the fields and press OK
			// again.
			ComponentHelper.Invoke(
				() =>
					{
						MessageError.ShowDialog(errorMessage, ErrorSeverity.Error);
					});
		}
		else
		{
			// Saves the transport values under the same keys InitializeForm loads, so they show up
			// as suggestions next time.
			CustomEntitySuggestion.AddSuggestion(cbeDriverName.Entry.Text, @"rs.ge driver name", 15, 90);
			CustomEntitySuggestion.AddSuggestion(cbeDriverId.Entry.Text, @"rs.ge driver ID", 15, 90);
			CustomEntitySuggestion.AddSuggestion(cbeVehicleId.Entry.Text, @"rs.ge vehicle ID", 15, 90);

			// These become the defaults applied when the next dialog opens.
			var appConfig = BusinessDomain.AppConfiguration;
			appConfig.RsGeLastVehicleId = cbeVehicleId.Entry.Text;
			appConfig.RsGeLastDriverName = cbeDriverName.Entry.Text;
			appConfig.RsGeLastDriverId = cbeDriverId.Entry.Text;
			appConfig.RsGeLastMainWaybill = cbeMainWaybill.Entry.Text;

			BusinessDomain.FeedbackProvider.TrackEvent(@"RsGeTransportationSent", _document.Title, null);

			// return ok
			dlgNewRsGeWaybill.Respond(ResponseType.Ok);
		}
	}

	/// <summary>
	/// Answers Cancel without building or sending anything.
	/// </summary>
	private void HandleBtnCancelClicked(object? sender, EventArgs e)
	{
		dlgNewRsGeWaybill.Respond(ResponseType.Cancel);
	}
#endregion
}
