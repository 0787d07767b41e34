/*
 * Holds small nested classes that carry state for the order page's predicates and callbacks. The
 * caller fills an instance's fields and then hands one of its methods to a search, a timer or a
 * save. Most are one-condition filters over entities, order rows, details or partners.
 * OrderSplitter, OrderPair and FinalizeState also change and commit orders. Most methods read
 * their fields without null checks, so the fields must be set before the method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;
using Entity = Warehouse.TouchScreen.Entity;
using Warehouse.Business.TouchOperations;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	private sealed partial class FilterHolder
	{
		internal HashSet<string> ItemNames;

		/// <summary>
		/// Matches by name only, so distinct items that share a name both pass; a null ItemNames
		/// makes the call throw.
		/// </summary>
		internal bool IsListedItem (Item item)
		{
			return ItemNames.Contains (item.Name);
		}
	}

	private sealed class ComboDetailFilter
	{
		public RestaurantOrderDetail ComboOrder;
		public Func<RestaurantOrderDetail, bool> ComboFilter;

		internal bool MatchesCombo (RestaurantOrderDetail detail)
		{
			// A detail counts as part of the combo when it has ComboOrder's ComboId, a positive
			// ComboSetId and a nonzero quantity, so emptied combo lines drop out.
			return detail.ComboId == ComboOrder.ComboId && detail.ComboSetId > 0 && !Number.IsZero (detail.Quantity);
		}
	}

	private sealed class IdListFilter
	{
		public List<long> IdList;

		internal bool ContainsId (ObjectsContainer<long, int> container)
		{
			// Only Value1 of the pair is compared; Value2 plays no part, and the lookup is a
			// linear scan of IdList.
			return IdList.Contains (container.Value1);
		}
	}

	private sealed class EntityDeleteContext
	{
		public long ParentId;

		internal bool MatchesParentWithTypes (Entity entity)
		{
			// Accepts either of two entity types under ParentId, while MatchesParentWithType below
			// accepts a single type.
			return entity.ParentEntityId == ParentId &&
				(entity.Type == StringDecoder.Decode (-56719534) || entity.Type == StringDecoder.Decode (-56719453));
		}

		internal bool MatchesParentWithType (Entity entity)
		{
			return entity.ParentEntityId == ParentId && entity.Type == StringDecoder.Decode (-56720096);
		}
	}

	/// <summary>
	/// Divides the current order SplitCount ways: the current order keeps each quantity divided by
	/// SplitCount, and SplitCount - 1 clones are saved, one per target entity.
	/// </summary>
	private sealed class OrderSplitter
	{
		public long [] ExcludedIds;
		public RestaurantOrderPage Owner;
		public int SplitCount;
		public Entity [] TargetEntities;
		public bool Aborted;

		internal bool IsUnexcludedType (Entity entity)
		{
			// True for entities of one type whose EntityId is not in ExcludedIds.
			return entity.Type == StringDecoder.Decode (-56720076) && !ExcludedIds.Contains (entity.EntityId);
		}

		internal void SplitOperation ()
		{
			ApplicationLogEntry.AddNew (string.Format (Translator.GetString (StringDecoder.Decode (-56744489)),
				Owner.currentOrder.PartnerName, Owner.currentOrder.Location, SplitCount));

			// Left without Complete (a veto or an error), this rolls back the copies already saved
			// and gives the current order back its undivided quantities.
			using var transaction = new DbTransaction (BusinessDomain.DataAccessProvider);
			transaction.SnapshotObject (Owner.currentOrder);
			// Quantities are divided before any clone is made, so every clone starts from the
			// divided values. With 3 parts, a quantity of 6 becomes Round(2) on every order; with
			// 5 the rounded parts can sum to something other than 5.
			foreach (RestaurantOrderDetail detail in Owner.currentOrder.Details)
				detail.Quantity = Quantity.Round (detail.Quantity / SplitCount);

			long rootLocationId = Entity.GetRootLocation (Owner.currentOrder.LocationId);
			for (int i = 0; i < SplitCount - 1; i++) {
				RestaurantOrder order = Owner.currentOrder.Clone<RestaurantOrder, RestaurantOrderDetail> ();
				// The clone, its properties and its details all get id -1, so none of them keeps
				// the ids of the rows it was copied from.
				order.Id = -1;
				// The i-th clone takes the i-th target entity's id as its partner, so
				// TargetEntities needs at least SplitCount - 1 entries.
				order.PartnerId = TargetEntities [i].EntityId;
				// A veto from the workflow stops the split as a whole: the orders already committed
				// are rolled back and the current order keeps its quantities.
				if (!BusinessDomain.WorkflowManager.OnSaleItemEvaluating (order)) {
					Aborted = true;
					return;
				}

				foreach (OperationProperty property in order.Properties)
					property.Id = -1;

				foreach (RestaurantOrderDetail detail in order.Details) {
					detail.DetailId = -1;
					foreach (OperationProperty property in detail.Properties)
						property.Id = -1;
				}

				// Each clone is saved inside the transaction, and a clone that has a receipt also
				// raises the cash-receipt-created notification.
				order.CommitChanges ();
				if (order.Receipt != null)
					ECRReceipt.OnCashReceiptCreated (order, null, ECRReceiptType.Receipt, null, null);
			}

			// The current order with its divided quantities is saved last, and Complete keeps
			// every write made in the loop.
			Owner.currentOrder.CommitChanges ();
			transaction.Complete ();
		}
	}

	private sealed class ParentEntityMatcher
	{
		public long ParentKey;
		public long? OptionalId;

		internal bool MatchesParentOfType (Entity entity)
		{
			return entity.ParentEntityId == ParentKey &&
				(entity.Type == StringDecoder.Decode (-56719534) || entity.Type == StringDecoder.Decode (-56719453));
		}

		/// <summary>
		/// Unlike MatchesParentOfType, this matches the entity whose own EntityId is ParentKey
		/// rather than its children.
		/// </summary>
		internal bool MatchesEntityOfType (Entity entity)
		{
			return entity.EntityId == ParentKey &&
				(entity.Type == StringDecoder.Decode (-56719534) || entity.Type == StringDecoder.Decode (-56719453));
		}

		internal bool MatchesOptionalId (Entity entity)
		{
			// When OptionalId is null the lifted comparison is false, so no entity matches.
			return entity.EntityId == OptionalId;
		}
	}

	private sealed class AncestorWalker
	{
		public Entity ExpectedParent;

		internal bool MatchesExpectedParent (Entity entity)
		{
			// Finds the parent of ExpectedParent by comparing against Id, not EntityId, and only
			// when it has the one given type.
			return entity.Id == ExpectedParent.ParentEntityId && entity.Type == StringDecoder.Decode (-56720030);
		}
	}

	private sealed class EntrySelectionFilter
	{
		public OrderRow Reference;

		internal bool SameCustomerAs (OrderRow row)
		{
			return row.GetPartner ().Id == Reference.GetPartner ().Id;
		}
	}

	private sealed class PositionRangeFilter
	{
		public int MinX;
		public int MinY;

		internal bool IsInRange (Entity entity)
		{
			// The window is inclusive, three columns by four rows: MinX 4 and MinY 1 accept X from
			// 4 to 6 and Y from 1 to 4.
			return entity.X >= MinX && entity.X <= MinX + 2 &&
				entity.Y >= MinY && entity.Y <= MinY + 3;
		}
	}

	private sealed class PartnerMatcher
	{
		public long PartnerId;
		public RestaurantOrderPage Page;

		internal bool MatchesPartner (Partner partner)
		{
			return partner.Id == PartnerId;
		}

		internal bool FocusCustomerFilter ()
		{
			// Always returns false; grabbing focus is its only effect.
			Page.txtCustomersFilter.GrabFocus ();
			return false;
		}
	}

	private sealed class ItemFinder
	{
		public List<Item> Items;

		internal Item FindItem (long id)
		{
			// A new matcher is built for each call, and List.Find returns null when no item has
			// the id.
			ItemIdMatcher matcher = new ItemIdMatcher ();
			matcher.itemId = id;
			return Items.Find (matcher.MatchesItemId);
		}
	}

	private sealed class NoteCapture
	{
		public CustomDrawToggleButton ToggleButton;

		internal bool ContainsToggle (ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> container)
		{
			// Looks only in the third list of the tag group, which holds its toggle buttons.
			return container.Value3.Contains (ToggleButton);
		}
	}

	private sealed class PartnerSelectionNotifier
	{
		public Action<Partner> PartnerCallback;

		internal void NotifyPartner (OrderRow row)
		{
			// A null row passes a null partner to the callback, and a null callback makes this do
			// nothing.
			PartnerCallback?.Invoke (row?.GetPartner ());
		}
	}

	private sealed class IdleRefreshState
	{
		public RestaurantOrderPage Page;
		public DateTime Interval;

		internal bool Start2 ()
		{
			// Schedules Tick 200 ms later and returns false, so Start2 itself does not repeat when
			// run as a GLib callback.
			GLib.Timeout.Add (200, Tick);
			return false;
		}

		internal bool Tick ()
		{
			// Uses the last page of the locations book; a missing page or a disposed order page
			// stops the timer.
			LocationBookPage bookPage = Page.locationsBook [Page.locationsBook.PagesCount - 1];
			if (bookPage == null || Page.disposed)
				return false;

			// Returning true keeps the 200 ms timer alive, so the check repeats until the page is
			// shown.
			if (!bookPage.Visible)
				return true;

			try {
				List<long> ids = null;
				List<OperationProperty> properties = null;
				LazyListModel<Reservation> reservations = null;
				// The three lists start null and are passed by reference, so values one button's
				// update stores are seen by the next button.
				foreach (LocationButton button in bookPage.GetFlowLayout ().Entities)
					button.UpdateStatusCached (Interval, ref ids, ref properties, ref reservations);
			} catch (Exception) {
			}

			// Once the page has been shown the statuses are updated a single time, and the timer
			// stops even if the update threw.
			return false;
		}
	}

	private sealed class OtherPartnerFilter
	{
		public Partner Partner;

		internal bool IsOtherPartner (OrderRow row)
		{
			// Matches rows whose partner id differs from Partner's.
			return row.GetPartner ().Id != Partner.Id;
		}
	}

	private sealed class EntityParentMatcher
	{
		public Entity Entity;

		internal bool MatchesParentOfEntity (Entity entity)
		{
			// Matches direct children of Entity by its Id.
			return entity.ParentEntityId == Entity.Id;
		}
	}

	private sealed class OperationCommitter
	{
		public Operation Operation;

		internal void CommitOperation ()
		{
			Operation.Commit ();
		}
	}

	private sealed class ConfigurationWidgetProvider
	{
		public CustomDrawBookPage Page;
		public RestaurantOrderPage Owner;

		internal IEnumerable<object> GetConfigurationWidgets (ITouchOperationScreenCustomizer customizer)
		{
			// The customizer's result must be an object array, or the cast throws
			// InvalidCastException.
			return (object []) customizer.GetConfigurationWidgets (Page, Owner.all);
		}
	}

	private sealed class EntityDetailFilter
	{
		public long EntityId;

		internal bool MatchesEntityId (OrderRow row)
		{
			return row.GetEntity ().EntityId == EntityId;
		}
	}

	private sealed class GrowHeightClosure
	{
		public RestaurantOrderPage Page;
		public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GridLayout;

		internal void UpdateLabel ()
		{
			// Shows the panel's current height as the height button's label.
			Page.heightButton.SetChildLabelText (GridLayout.PanelSettings.Height.ToString ());
		}
	}

	private sealed class GridRow
	{
		public int Index;
	}

	private sealed class CustomerIdentityComparer
	{
		public OrderRow Target;

		internal bool IsSameReference (OrderRow row)
		{
			// IsSameReference matches only this exact row instance, while SameCustomerId matches
			// any row with the same partner id.
			return ReferenceEquals (row, Target);
		}

		internal bool SameCustomerId (OrderRow row)
		{
			return row.GetPartner ().Id == Target.GetPartner ().Id;
		}
	}

	private sealed class FinalizeState
	{
		public RestaurantOrderPage Owner;
		public FinalizeOperationOptions Options;
		public Action<long, Partner> PartnerChangedCallback;
		public Func<Payment, bool> PaymentFilter;

		internal void ApplyPartner (long partnerId, Partner oldPartner)
		{
			Partner partner = Partner.Cache.GetById (partnerId);
			// An id that is not in the partner cache leaves the order unchanged.
			if (partner == null)
				return;

			Owner.currentOrder2.PartnerId = partnerId;
			Owner.currentOrder2.PartnerName = partner.Name;
			Owner.currentOrder2.PartnerName2 = partner.Name2;
			// Price rules are applied again for the new partner.
			PriceRule.ApplyBeforeOperationSaved (Owner.currentOrder2, null, false, null);
		}

		internal bool IsPaymentValid (Payment payment)
		{
			// && binds tighter than ||, so an unsaved sale (Id <= 0) accepts every payment. With
			// Sale.Id 5, a payment with Quantity 10 and Id -1 passes, and one with Id 7 fails.
			return Options.Sale.Id <= 0 || payment.Quantity > 0 && payment.Id < 0;
		}
	}

	private sealed class PageState
	{
		public OrderItemsPage Owner;

		internal bool IsPanelChild (Entity entity)
		{
			// Matches entities of one type that sit on the item grid's current panel.
			return entity.Type == StringDecoder.Decode (-56703260) &&
				entity.ParentEntityId == Owner.GetItemGrid ().PanelSettings.Id;
		}
	}

	private sealed class LocationMatchContext
	{
		public ObjectsContainer<long, int> Location;

		internal bool MatchesLocation (RestaurantOrderRequest request)
		{
			return request.LocationId == Location.Value1;
		}
	}

	private sealed class OrderPair
	{
		public RestaurantOrder OrderA;
		public RestaurantOrder OrderB;
		public bool IsSaving;
		public Action SaveCallback;

		internal void CheckAndSave ()
		{
			// The first call stores SaveBoth in SaveCallback, so later calls pass the same
			// delegate; a callback set beforehand is used in its place.
			OrderA.CheckForSavedModification (SaveCallback ?? (SaveCallback = SaveBoth), false);
		}

		internal void SaveBoth ()
		{
			// Both commits keep their original creation timestamps (a saved operation keeps its TimeStamp).
			{
				// When one order is saved and the other is new, and every detail of the saved one
				// passes the cached check, the new order takes over the saved order's id. The
				// saved order is committed first, then the new one.
				if (OrderB.State == OperationState.Saved && OrderA.State == OperationState.New &&
					OrderB.Details.All (DelegateCache.IsDetailInsufficient ?? (DelegateCache.IsDetailInsufficient = DelegateCache.Instance.IsDetailZeroQty))) {
					OrderA.Id = OrderB.Id;
					OrderA.DetailsLoaded = true;
					OrderB.CommitChanges ();
					OrderA.CommitChanges ();
				} else if (OrderA.State == OperationState.Saved && OrderB.State == OperationState.New &&
					OrderA.Details.All (DelegateCache.IsDetailAutoProduced ?? (DelegateCache.IsDetailAutoProduced = DelegateCache.Instance.IsDetailZeroQuantityCheck))) {
					OrderB.Id = OrderA.Id;
					OrderB.DetailsLoaded = true;
					OrderA.CommitChanges ();
					OrderB.CommitChanges ();
				} else {
					OrderB.CommitChanges ();
					OrderA.CommitChanges ();
				}
			}

			// Reached only when no commit throws; an exception leaves IsSaving set.
			IsSaving = false;
		}
	}

	private sealed class ButtonState
	{
		public Entity Entity;
		public ICashReceiptPrinterController Printer;

		internal bool IsChildOfEntity (Entity entity) => entity.ParentEntityId == Entity.Id;

		/// <summary>
		/// The error response is not inspected; any printer error leads to a duplicate print
		/// request.
		/// </summary>
		internal void OnPrinterError (HardwareErrorResponse response) => Printer.PrintDuplicate ();
	}

	private sealed class PartnerChangeContext
	{
		public RestaurantOrderPage Page;
		public Partner NewPartner;
		public Partner OldPartner;

		/// <summary>
		/// Applies a row built from NewPartner to the page's order.
		/// </summary>
		internal void ApplyPartnerChange () => Page.ApplyOrderChanges (new OrderRow (NewPartner), true);
	}

	private sealed class ReservationCarrier
	{
		public Reservation Reservation;

		internal void CommitReservation () => Reservation.CommitChanges ();
	}

	private sealed class ButtonContext
	{
		public TouchScreenEntityButton Owner;

		internal void ShowCashRegister (HardwareErrorResponse response)
		{
			// The button's EntityId, cast to int, selects the cash direction, and the dialog is
			// disposed after Run returns.
			using (FiscalRegisterCash dialog = new FiscalRegisterCash ((RegisterCashDirection) (int) Owner.ButtonSettings.EntityId, true, true))
				dialog.Run ();
		}
	}

	/// <summary>
	/// From here to the end, each class only carries fields and has no methods of its own.
	/// </summary>
	private sealed class SplitProgress
	{
		public int Position;
		public CountHolder Counter;
	}

	private sealed class ReservationHolder
	{
		public Reservation Reservation;
	}

	private sealed class PageGridHolder
	{
		public RestaurantOrderPage Page;
		public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GridLayout;
	}

	private sealed class CountHolder
	{
		public int Count;
	}

	private sealed class ToggleButtonMatcher
	{
		public CustomDrawToggleButton ToggleButton;
		public Func<CustomDrawToggleButton, bool> ToggleFilter;
	}

	private sealed class PanelGridHolder
	{
		public RestaurantOrderPage Page;
		public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GridLayout;
	}

	private sealed class DetailHolder2
	{
		public RestaurantOrderDetail Detail;
	}

	private sealed class EntityHolder
	{
		public Entity Entity;
	}

	private sealed class ItemGridHolder
	{
		public RestaurantOrderPage Page;
		public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GridLayout;
	}

	private sealed class GridRefresher
	{
		public RestaurantOrderPage Page;
		public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GridLayout;
	}

	private sealed class ItemsTagDetailFilter
	{
		public ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> ItemsTagGroup;
		public int Limit;
		public Func<RestaurantOrderDetail, bool> DetailFilter;
	}

	private sealed class GridOwner
	{
		public RestaurantOrderPage Page;
		public CustomDrawGridLayout<TouchScreenEntityButton, Entity> GridLayout;
	}

	private sealed class PartnerHolder
	{
		public Partner Partner;
	}

	private sealed class TagPredicateFilter
	{
		public long Key;
		public Predicate<ItemsTag> TagFilter;
	}

	private sealed class PartnerRecordHolder
	{
		public Partner Partner;
	}
}
