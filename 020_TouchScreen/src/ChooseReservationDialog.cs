/*
 * Shows a grid of reservations that can be narrowed to one hall, a date range and an operator, and
 * turns the user's button choice into the dialog's response. Picking "new" empties SelectedItems
 * so the caller sees that no existing reservation was chosen. Editing opens ReservationEditDialog.
 * An Ok result there commits and reloads the list. An Apply result commits, stores the edit
 * dialog's result action for GetChosenReservation and closes this dialog with Apply. Deleting
 * cancels the reservation through Annul after a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;

sealed class ChooseReservationDialog : OperationChooseDialog<Reservation>
{
    readonly Location hall;
    readonly DateTime? dateFrom;
    readonly DateTime? dateTo;
	/// <summary>
	/// When true, GetAllEntities passes it to Reservation.GetAll as the last argument; the
	/// constructor defaults it to true.
	/// </summary>
	readonly bool filterLocation;

	/// <summary>
	/// Set only by btnNew_Clicked and never reset, so once "new" is pressed SelectedItems stays
	/// empty for this dialog instance.
	/// </summary>
	bool isNewSelected = false;
	/// <summary>
	/// Assigned only in the Apply branch of btnEdit_Clicked; until then GetChosenReservation
	/// returns the default OrderStage.
	/// </summary>
	OrderStage resultAction;

    public ChooseReservationDialog(Location hall = null, DateTime? dateFrom = null, DateTime? dateTo = null, bool filterLocation = true)
	{
		this.hall = hall;
        this.dateFrom = dateFrom;
        this.dateTo = dateTo;
        this.filterLocation = filterLocation;

		// Runs last because InitializeForm and the overridden grid and label setup read hall and
		// the date fields.
		Initialize();			
	}

	protected override string GetQueryStateKey() => StringDecoder.Decode(-56711000);

	public override string HelpFile => StringDecoder.Decode(-56710938);

	public override Reservation[] SelectedItems => isNewSelected ? new Reservation[0] : base.SelectedItems;

	public OrderStage GetChosenReservation()
	{
		return resultAction;
	}

	protected override void InitializeForm()
	{
		base.InitializeForm();

		okAllowed = true;
		// Creating a new reservation is offered only when a hall was given, on top of the access
		// check.
		newAllowed = BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56710971)) && (hall != null);
		editAllowed = BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56710866));
		deleteAllowed = BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56710890));
		
		var image = FormHelper.LoadLocalImage(StringDecoder.Decode(-56710788));
		dlgChooseEdit.Icon = image.Pixbuf;
		image.Show();

		image = FormHelper.LoadLocalImage(StringDecoder.Decode(-56710788));
		algDialogIcon.Add(image);
		image.Show();

		InitializeGrid();

		SetText(Translator.GetString(StringDecoder.Decode(-56710736)));
		ClearFilterRows();

		var dlg = AddDefaultFilter();

		if(TouchScreenConfiguration.AllowOperatorsManage)
		{
			AddUserFilter();
		}

		// Only a complete range presets the date filter. With one or both dates missing, the
		// status filter is enabled instead.
		if(dateFrom != null && dateTo != null)
		{
			var filter = dlg.GetDataFilter();
			filter.Values = new object[] { dateFrom, dateTo };
			dlg.SetDataFilter(filter);
		}
		else
			EnableStatusFilter();

		ReinitializeGrid(true, null);
		// Runs after ReinitializeGrid so the freshly loaded rows are shown in descending order.
		grid.Sort(StringDecoder.Decode(-56710770), SortDirection.Descending);

		InitializeFormStrings();
		SetButtonLabels();
	}

	protected override void SetButtonLabels()
	{
		// With a hall the OK button reads "Continue", which matches btnOK_Clicked answering Ok
		// directly.
		if(hall != null)
		{
			btnOK.SetChildLabelText(Translator.GetString("Continue"));
			btnOK.SetChildImage(FormHelper.LoadImage("Dialog_OK.png"));
		}
		else
			base.SetButtonLabels();
	}

	protected override string KeyForKeyboardBindings => StringDecoder.Decode(-56710684);
	
	protected override void InitializeGrid()
	{
		base.InitializeGrid();

		grid.WidthRequest = 400;
		grid.HeightRequest = 300; 
        
        grid.ColumnController = new Warehouse.Component.ListView.ColumnController
		{
			new Warehouse.Component.ListView.Column(Translator.GetString(StringDecoder.Decode(-56710717), "Reservation"), new Warehouse.Component.ListView.CellTextDateTime(StringDecoder.Decode(-56710717)), 1.0, StringDecoder.Decode(-56710717)) { MinWidth = 120 },
            new Warehouse.Component.ListView.Column(Translator.GetString(StringDecoder.Decode(-56709591), "Reservation"), new Warehouse.Component.ListView.CellTextDateTime(StringDecoder.Decode(-56709591)), 1.0, StringDecoder.Decode(-56709591)) { MinWidth = 120 },
            new Warehouse.Component.ListView.Column(Translator.GetString(StringDecoder.Decode(-56719534)), StringDecoder.Decode(-56719534), 1.0, StringDecoder.Decode(-56719534)) { MinWidth = 100 }, 
            new Warehouse.Component.ListView.Column(Translator.GetString(StringDecoder.Decode(-56709575)), new Warehouse.Component.ListView.CellTextNumber(StringDecoder.Decode(-56709575)), 1.0, StringDecoder.Decode(-56709575)) { MinWidth = 100 }, 
            new Warehouse.Component.ListView.Column(Translator.GetString(StringDecoder.Decode(-56720076)), StringDecoder.Decode(-56711903), 1.0, StringDecoder.Decode(-56711903)) { MinWidth = 100 }, 
			new Warehouse.Component.ListView.Column(Translator.GetString(StringDecoder.Decode(-56711881)), StringDecoder.Decode(-56711936), 1.0, StringDecoder.Decode(-56711936)) { MinWidth = 100 }
		};

        // The second column is hidden in the hall-specific view.
        if (hall != null)
            grid.ColumnController[1].Visible = false;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
        
		dlgChooseEdit.Title = (hall != null) ? string.Format(Translator.GetString("List of reservations of: {0}"), hall.Name) : Translator.GetString("Choose reservation");
	}

	protected override void btnOK_Clicked(object sender, EventArgs e)
	{
		// With a hall, OK closes the dialog with Ok and skips the base handler.
		if(hall != null)
			dlgChooseEdit.Respond(ResponseType.Ok);
		else
			base.btnOK_Clicked(sender, e);
	}

	protected string GetDeleteSingleEntityCaption()
	{
		return Translator.GetString("Cancel the reservation");
	}

	protected override void AddExtraLines(Reservation entity, List<KeyValuePair<string, string>> columns)
	{
		// A reservation without details adds no preview lines, not even the "__preOrder" header.
		if(entity.Details.Count == 0)
			return;

		columns.Add(new KeyValuePair<string, string>(Translator.GetString("__preOrder"), string.Empty));

        // Adds one line per detail whose item is in Item.Cache, with the value quantity, "x" and
        // unit name. For example, quantity 2 with unit "pcs" shows "2xpcs". Details whose item is
        // not cached are skipped silently.
        foreach (var i in entity.Details)
		{
            var item = Warehouse.Business.Entities.Item.Cache.GetById(i.ItemId);
            if (item != null)

                columns.Add(new KeyValuePair<string, string>(item.Name,
                    i.Quantity + "x" + i.MUnitName));
		}
	}

	protected override IList<Warehouse.Data.DataField> GetExportFields()
	{
		var fields = new DataField[]
		{
			DataField.OperationsOperator,
            DataField.OperationsPartner,
            DataField.OperationTimeStamp,
            DataField.ReservationDateTime,
            DataField.DetailDescriptions
		};

		return fields;
	}

	protected override void btnNew_Clicked(object sender, EventArgs e)
	{
		isNewSelected = true;
		dlgChooseEdit.Respond(ResponseType.Ok);
	}

	protected override void btnEdit_Clicked(object sender, EventArgs e)
	{
		var selected = grid.FocusedRow;

		// A negative focused row means nothing is focused. An index past the end of entities is
		// caught below and also ends the edit quietly.
		if(selected < 0)
			return;

		Reservation reservation;

		try
		{
			reservation = entities[selected];
		}
		catch(ArgumentOutOfRangeException)
		{
			return;
		}

		selectedId = reservation.Id;

		using(var context = new ReservationEditDialog(reservation, true))
		{
			switch(context.Run())
			{
				// Ok keeps this dialog open and only refreshes the list after saving. Apply saves,
				// records the chosen action and closes this dialog with Apply.
				case ResponseType.Ok:
				{
					reservation = context.CollectReservation();
					reservation.CommitChanges();

					OnEntitiesChanged(null);
					break;
				}

				case ResponseType.Apply:
				{
					reservation = context.CollectReservation();
					reservation.CommitChanges();

					resultAction = context.GetResultAction();
					dlgChooseEdit.Respond(ResponseType.Apply);
					break;
				}
			}
		}
	}
    
	protected override bool DeleteEntity(Reservation entity, Dictionary<DeletePermission, bool> permissions)
	{
		selectedId = entity.Id;
		// The reservation is cancelled through Annul rather than removed, and the method reports
		// success unconditionally.
		entity.Annul();

		return true;
	}
	
	protected override bool AskDeleteSingleEntity(Reservation entity)
	{
		using(var dlg = new MessageOkCancel(Translator.GetString("Cancel reservation"), string.Empty, Translator.GetString("Do you really want to cancel this reservation?"), "_No"))
		{
			// Only an Ok response counts as confirmation.
			return dlg.Run() == ResponseType.Ok;
		}
	}

	protected override bool AskDeleteMultipleEntities(int count)
	{
		using(var dlg = new MessageOkCancel(Translator.GetString("Cancel reservations"), string.Empty, string.Format(Translator.GetString("{0} reservation(s) was(were) selected.\nDo you really want to cancel those reservations?"), count), "_No"))
		{
			return dlg.Run() == ResponseType.Ok;
		}
	}

	protected override void GetAllEntities(string searchString)
	{
		var query = BuildQuery();

		// First throws if the built query has no FinishedAt filter. Its first two values are used
		// as the from and to dates, and either may be null.
		var filter = query.Filters.First(item => item.FilteredFields.Contains(DataField.FinishedAt));
		var filterByWaiter = query.Filters.FirstOrDefault(item => item.FilteredFields.Contains(DataField.UserId));
		// The operator filter is used only when it exists and is valid, and then its first value
		// is taken as the user id.
		long? id = (filterByWaiter != null && filterByWaiter.IsValid) ? (long?)filterByWaiter.Values[0] : null;

		// Without a hall, null is passed as the location id.
		entities = Reservation.GetAll(hall?.Id, null, id, (DateTime?)filter.Values[0], (DateTime?)filter.Values[1], filterLocation);
	}

    #region Compact

    protected override bool IsPreviewShownByDefault()
    {
        // Preview visibility is read from, and saved back to, the add-in settings, so it persists
        // between uses.
        return TouchScreenConfig.Addin.ShowReservationPreview;
    }

    protected override void OnPreviewToggled(bool value)
    {
        TouchScreenConfig.Addin.ShowReservationPreview = value;
    }

    protected override PreviewOperation CreatePreview() { return new ReservationPreview(); }
    
    #endregion
}
