/*
 * Copies a saved booking into the page's working booking and keeps the footers of its three grids
 * filled with counts and totals. LoadOperation copies the header fields, then the details through
 * LoadOperationDetails and LoadSecondaryOperationDetails, and then refreshes the totals, the
 * booking fields, the location count and the statistics. SetPartner puts the new partner into
 * guest lists that are empty or held only the previous partner. InitializeStatistics creates the
 * footer cells and UpdateStatistics fills them; both return at once when operation statistics are
 * turned off in the configuration.
 */
using System;
using System.Linq;
using System.Globalization;
using Gdk;
using Glade;
using Gtk;
using Pango;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Forms;
using Warehouse.Presentation.Dialogs;
using Translator = Warehouse.Business.Translator;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Warehouse.AdvancedOperations.Business.Operations.Booking, BookingSaleDetail, BookingDetail>
{
	/// <summary>
	/// The order matters: the details must be loaded before the totals and statistics are computed,
	/// and InitializeStatistics creates the footer cells that UpdateStatistics then writes to.
	/// </summary>
	public override void LoadOperation(Operation o)
	{
		operation.LocationId = o.LocationId;
		operation.Location = o.Location;
		operation.Location2 = o.Location2;
		operation.ChildLocationId = o.ChildLocationId;
		operation.ChildLocation = o.ChildLocation;
		operation.ChildLocation2 = o.ChildLocation2;
		SetPartner(Warehouse.Business.Entities.Partner.Cache.GetById(o.PartnerId));
		SetUser(Warehouse.Business.Entities.User.Cache.GetById(o.UserId));
		SetNote(null);
		operation.Arrival = o.GetDateTimePropertyValue("arrival");
		operation.Departure = o.GetDateTimePropertyValue("departure");
		LoadOperationDetails(o);
		LoadSecondaryOperationDetails(o);
		SetOperationTotalAndNewMode();
		UpdateOperationTotal();
		RefreshBookingFields(null,null);
		// The location entry shows how many additional details there are, so three room rows give
		// "3".
		cbeLocations.Entry.Text = operation.AdditionalDetails.Count.ToString();
		InitializeStatistics();
		UpdateStatistics();
		// This is also true for an empty list, so a booking with no additional details checks the
		// default location box.
		if(operation.AdditionalDetails.All(detail => detail.LocationId <= 0))
		{
			chkUseDefaultLocation.Active = true;
		}
	}
	
	public override void SetPartner(Partner o)
	{
		// A null partner or one with an Id of zero or less skips the guest update and only goes to
		// the base method.
		if(o?.Id>0)
		{
			foreach(var detail in operation.AdditionalDetails)
			{
				var guestsIds=detail.GuestsIds;
				// A guest list is kept when it names other guests. It is replaced when it is empty
				// or holds only the current partner's Id, read before base.SetPartner runs. For
				// example, going from partner 5 to 7 turns {} and {5} into {7} but leaves {5,9} as
				// it is.
				if(guestsIds.Length!=0)
				{
					if(guestsIds.Length!=1 || guestsIds[0]!=partner?.Id)
					{
						continue;
					}
				}
				detail.GuestsIds=new long[]{o.Id};
			}
		}
		base.SetPartner(o);
	}
	
	/// <summary>
	/// The base call fills operation.Details, and the booking-only fields are then copied by
	/// position. This relies on both lists having the same order and at least as many rows.
	/// </summary>
	protected override void LoadOperationDetails(Operation o)
	{
		base.LoadOperationDetails(o);
		var booking=(Warehouse.AdvancedOperations.Business.Operations.Booking)o;
		for(int index=0;index<booking.Details.Count;index++)
		{
			BookingSaleDetail sourceDetail=booking.Details[index];
			BookingSaleDetail detail=operation.Details[index];
			detail.Properties=sourceDetail.Properties;
			detail.SaleId=sourceDetail.SaleId;
			detail.SaleDate=sourceDetail.SaleDate;
			detail.LocationId=sourceDetail.LocationId;
			detail.LocationName=sourceDetail.LocationName;
			detail.SaleUserId=sourceDetail.SaleUserId;
			detail.SaleLoggedInUserId=sourceDetail.SaleLoggedInUserId;
		}
	}
	
	protected override void LoadSecondaryOperationDetails(Operation o)
	{
		base.LoadSecondaryOperationDetails(o);
		var booking=(Warehouse.AdvancedOperations.Business.Operations.Booking)o;
		// SourceDetail and SourceSaleDetail point at objects in the source booking, so they are
		// first stored as positions and then resolved against this page's own lists.
		var sourceDetailIndexes=new int?[booking.Details.Count];
		var sourceSaleDetailIndexes=new int?[booking.Details.Count];
		for(int index=0;index<booking.AdditionalDetails.Count;index++)
		{
			BookingDetail sourceDetail=booking.AdditionalDetails[index];
			BookingDetail detail=operation.AdditionalDetails[index];
			detail.Properties=sourceDetail.Properties;
			detail.LocationId=sourceDetail.LocationId;
			detail.LocationName=sourceDetail.LocationName;
		}
		for(int index=0;index<booking.Details.Count;index++)
		{
			BookingSaleDetail saleDetail=booking.Details[index];
			if(saleDetail.SourceDetail!=null)
			{
				sourceDetailIndexes[index]=booking.AdditionalDetails.IndexOf(saleDetail.SourceDetail);
			}
			if(saleDetail.SourceSaleDetail!=null)
			{
				sourceSaleDetailIndexes[index]=booking.Details.IndexOf(saleDetail.SourceSaleDetail);
			}
		}
		for(int index=0;index<booking.Details.Count;index++)
		{
			BookingSaleDetail detail=operation.Details[index];
			if(sourceDetailIndexes[index]!=null)
			{
				detail.SourceDetail=operation.AdditionalDetails[sourceDetailIndexes[index].Value];
			}
			else
			{
				// A sale detail with no recorded source lets SetSourceDetail choose one from the
				// page's additional details.
				detail.SetSourceDetail(operation.AdditionalDetails);
			}
			if(sourceSaleDetailIndexes[index]!=null)
			{
				detail.SourceSaleDetail=operation.Details[sourceSaleDetailIndexes[index].Value];
			}
		}
	}
	
	protected override void SetOperationTotalAndEditMode()
	{
		base.SetOperationTotalAndEditMode();
		UpdateGridView();
	}
	
	protected override void SetOperationTotalAndNewMode()
	{
		base.SetOperationTotalAndNewMode();
		UpdateGridView();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		lblAmount.SetText(Translator.GetString("Goods"));
		lblTotal.SetText(Translator.GetString("Total"));
		SecondGridDescription=Translator.GetString("Guests");
	}

	/// <summary>
	/// Returns true only when the detail used a constant price, the user has ManageRates access and
	/// confirms the dialog; the flag is then cleared. Without access an error is shown and false is
	/// returned.
	/// </summary>
	private static bool
	ConfirmRemoveConstantPrice(BookingDetail o)
	{
		if(!o.UsesConstantPrice)
		{
			return false;
		}
		if(!BusinessDomain.LoggedInUser.HasAccess("ManageRates"))
		{
			MessageError.ShowDialog(Translator.GetString("Forbidden operation"),ErrorSeverity.Important,null,MessageButtons.Ok);
			return false;
		}
		if(Message.ShowQuestionDialog(Translator.GetString("Confirm the change to the advanced rate"),Translator.GetString("Replacement of constant price"),string.Empty,"ManageRates")!=ResponseType.Yes)
		{
			return false;
		}
		o.UsesConstantPrice=false;
		return true;
	}
	
	protected override void InitializeStatistics()
	{
		if(!BusinessDomain.AppConfiguration.ShowOperationStatistics)
		{
			return;
		}
		grid.FooterVisible=true;
		ArrivalColumn.FooterCell=new CellTextFooter();
		// These columns may be null, so each footer cell is created only when its column exists.
		if(colAdditionalQuantity!=null)
		{
			colAdditionalQuantity.FooterCell=new CellTextFooter{Alignment=Pango.Alignment.Right};
		}
		if(colAdditionalTotal!=null)
		{
			colAdditionalTotal.FooterCell=new CellTextFooter{Alignment=Pango.Alignment.Right};
		}
		listView.FooterVisible=true;
		arrivalColumn.FooterCell=new CellTextFooter();
		if(colTypeQuantity!=null)
		{
			colTypeQuantity.FooterCell=new CellTextFooter{Alignment=Pango.Alignment.Right};
		}
		secondGrid.FooterVisible=true;
		secondGrid.ColumnController[0].FooterCell=new CellTextFooter();
		colSecondQuantity.FooterCell=new CellTextFooter{Alignment=Pango.Alignment.Right};
	}
	
	protected override void UpdateStatistics()
	{
		if(!BusinessDomain.AppConfiguration.ShowOperationStatistics)
		{
			return;
		}
		// The additional-details grid shows the number of rows with an item, the sum of adults
		// under the quantity column and the sum of children under the total column. Invariant
		// culture keeps the digits free of locale formatting.
		ArrivalColumn.FooterText=operation.AdditionalDetails.Count(DelegateCache.DefaultInstance.HasItemId).ToString(CultureInfo.InvariantCulture);
		if(colAdditionalQuantity!=null)
		{
			colAdditionalQuantity.FooterText=operation.AdditionalDetails.Sum(DelegateCache.DefaultInstance.GetAdults).ToString(CultureInfo.InvariantCulture);
		}
		if(colAdditionalTotal!=null)
		{
			colAdditionalTotal.FooterText=operation.AdditionalDetails.Sum(DelegateCache.DefaultInstance.GetChildren).ToString(CultureInfo.InvariantCulture);
		}
		grid.QueueDraw();
		arrivalColumn.FooterText=operation.DetailsByType.Count(DelegateCache.DefaultInstance.HasItemIdByType).ToString(CultureInfo.InvariantCulture);
		if(colTypeQuantity!=null)
		{
			colTypeQuantity.FooterText=operation.DetailsByType.Sum(o => o.Quantity).ToString(CultureInfo.InvariantCulture);
		}
		listView.QueueDraw();
		secondGrid.ColumnController[0].FooterText=operation.Details.Count(DelegateCache.DefaultInstance.HasSaleItemId).ToString(CultureInfo.InvariantCulture);
		// The sale quantity total goes through Quantity.ToString rather than invariant formatting,
		// because it is a quantity and not a plain count.
		colSecondQuantity.FooterText=Quantity.ToString(operation.Details.Sum(o => o.Quantity));
		secondGrid.QueueDraw();
	}
}
