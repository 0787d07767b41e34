using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv
{
	/// <summary>
	/// Booking rules shared by appointments, room stays, class places, passes and memberships; each
	/// saving method runs its writes in one transaction.
	/// </summary>
	public class ResvBookingService
	{
		public const int StayCheckInHour = 14;

		public const int StayCheckOutHour = 12;

		/// <summary>
		/// A hotel room holds one booking at a time whatever its capacity; other kinds take up to
		/// Capacity overlapping bookings. A null resource or an empty or reversed range is never
		/// free. Pass the booking's own Id to leave it out when it is being edited, or -1 for a new
		/// one.
		/// </summary>
		public static bool IsSlotFree(Resource resource, DateTime start, DateTime end, long excludeBookingId)
		{
			if (resource == null || end <= start)
				return false;

			long overlapping = BusinessDomain.DataAccessProvider.CountResvOverlaps(resource.Id, start, end, excludeBookingId);
			int limit = resource.Kind == ResourceKind.HotelRoom ? 1 : resource.Capacity;
			return overlapping < limit;
		}

		/// <summary>
		/// Builds the invoice outside the transaction, then saves it, applies price rules before
		/// and after the save and marks the booking, all or nothing. The booking can only be marked
		/// after the save because it needs the sale Id.
		/// </summary>
		public static long Checkout(Booking booking, IList<BookingLine> lines, long locationId, long userId)
		{
			Sale sale = BuildCheckoutSale(booking, lines, locationId, userId);

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				IManageableListModel<PriceRule> priceRulesList = PriceRule.GetAll();
				PriceRule.ApplyBeforeOperationSaved(sale, null, false, priceRulesList);

				sale.Commit();
				PriceRule.ApplyAfterOperationSaved(sale, priceRulesList);
				ApplyCheckout(booking, lines, sale.Id);

				transaction.Complete();
			}
			return sale.Id;
		}

		/// <summary>
		/// Builds the invoice without saving anything. Every line carries its own price, so a
		/// negotiated rate survives the invoicing. A service repeated on further lines is invoiced
		/// again only when that line carries a price; the folio charges of the booking follow.
		/// </summary>
		public static Sale BuildCheckoutSale(Booking booking, IList<BookingLine> lines, long locationId, long userId)
		{
			if (booking == null)
				throw new InvalidOperationException("Checkout without a booking.");
			if (booking.SaleId != null)
				throw new InvalidOperationException("The booking is already invoiced.");
			if (lines == null || lines.Count == 0)
				throw new InvalidOperationException("The booking has no lines to invoice.");

			Sale sale = new Sale {
				LocationId = locationId,
				PartnerId = booking.PartnerId,
				UserId = userId,
				LoggedUserId = userId,
				Date = DateTime.Today,
				TimeStamp = DateTime.Now
			};

			// Holds the item Ids already invoiced, so only the first free line of a service is
			// kept. Add must come first in the condition so every item is recorded even when its
			// line carries a price.
			HashSet<long> bookedCharges = new HashSet<long>();
			foreach (BookingLine line in lines)
			{
				// free legs repeating an already invoiced service are dropped
				if (bookedCharges.Add(line.ItemId) || line.Price != 0)
					AddSaleLine(sale, line.ItemId, line.Qty, line.Price, "A booked service no longer exists as an item.");
			}

			foreach (FolioCharge charge in FolioCharge.GetForBooking(booking.Id))
				AddSaleLine(sale, charge.ItemId, charge.Qty, charge.Price, "A folio charge no longer exists as an item.");

			return sale;
		}

		/// <summary>
		/// Marks the booking as invoiced and dirties the rooms that checked out; needs the
		/// invoice already saved.
		/// </summary>
		public static void ApplyCheckout(Booking booking, IList<BookingLine> lines, long saleId)
		{
			booking.SaleId = saleId;
			booking.Status = BookingStatus.Completed;
			booking.ModifiedAt = DateTime.Now;
			booking.CommitChanges();

			if (booking.Kind == BookingKind.Stay && lines != null)
			{
				// One stay line per room; Distinct keeps a room listed on two lines from being
				// handled twice.
				foreach (long roomId in lines.Select(line => line.ResourceId).Distinct())
				{
					Resource room = Resource.GetAll().FirstOrDefault(r => r.Id == roomId);
					// only a clean room becomes dirty; one that already needs cleaning stays as it is
					if (room != null && room.CleanState == 1)
					{
						room.CleanState = 2;
						room.CommitChanges();
					}
				}
			}
		}

		/// <summary>
		/// Single-resource form of the multi-booking below; a null resource reaches it as an empty
		/// list and is rejected there.
		/// </summary>
		public static Booking SaveAppointment(Booking booking, long partnerId, BookableService service, Resource resource, DateTime start, string note, long userId)
		{
			return SaveAppointment(booking, partnerId, service, resource == null ? null : new[] { resource }, start, note, userId);
		}

		/// <summary>
		/// A multi-booking: every picked resource takes its own line for the same service and time
		/// range — a massage room plus its therapist when they want the same duration. The charge
		/// sits on the first line; the others are free legs.
		/// </summary>
		public static Booking SaveAppointment(Booking booking, long partnerId, BookableService service, IList<Resource> resources, DateTime start, string note, long userId)
		{
			if (partnerId <= 0)
				throw new InvalidOperationException(Translator.GetString("Select a partner"));

			// Nulls are dropped and a resource picked twice keeps one line, so it is checked and
			// booked once.
			List<Resource> picked = (resources ?? new Resource[0]).Where(r => r != null).GroupBy(r => r.Id).Select(g => g.First()).ToList();
			if (service == null || picked.Count == 0)
				throw new InvalidOperationException(Translator.GetString("Each line needs a resource, a service and a valid time range"));

			Item item = Item.GetById(service.ItemId);
			if (item == null)
				throw new InvalidOperationException("A booked service no longer exists as an item.");

			booking = booking ?? new Booking();
			// A new booking (Id 0 or less) skips the editable check; a saved one must still be a
			// draft or confirmed.
			if (booking.Id > 0 && !booking.IsEditable)
				throw new InvalidOperationException(Translator.GetString("Only a draft or confirmed booking can be edited"));

			// The duration is at least one minute, so the range is never empty. With 60 minutes
			// and a 15-minute buffer, 10:00 books 10:00 to 11:00 and checks and holds the resource
			// lines from 10:00 to 11:15.
			DateTime end = start.AddMinutes(Math.Max(1, service.DurationMinutes));
			DateTime heldEnd = end.AddMinutes(Math.Max(0, service.BufferMinutes));

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				foreach (Resource resource in picked)
				{
					// the buffer the service leaves behind must be free as well
					if (!IsSlotFree(resource, start, heldEnd, booking.Id))
						throw new InvalidOperationException(string.Format(Translator.GetString("{0} is fully booked in that time range"), resource.Name));
				}

				// the rate already on the booking wins over the list price
				double charge = item.RetailPrice;
				if (booking.Id > 0)
				{
					List<BookingLine> existing = BookingLine.GetForBooking(booking.Id).ToList();
					// The price is kept only when the line found is of the same service; after a
					// change of service the new item's list price applies.
					BookingLine priced = existing.FirstOrDefault(l => l.ItemId == item.Id && l.Price != 0) ?? existing.FirstOrDefault();
					if (priced != null && priced.ItemId == item.Id)
						charge = priced.Price;
				}

				booking.PartnerId = partnerId;
				booking.Kind = BookingKind.Appointment;
				if (booking.Id <= 0)
				{
					booking.Status = BookingStatus.Confirmed;
					booking.UserId = userId;
					booking.CreatedAt = DateTime.Now;
				}
				else
				{
					booking.ModifiedAt = DateTime.Now;
				}
				booking.StartDate = start;
				booking.EndDate = end;
				// Persons is kept on edit but never falls below one.
				booking.Persons = booking.Persons < 1 ? 1 : booking.Persons;
				booking.Note = note;
				booking.CommitChanges();

				// The code is built from the Id, which exists only after the first commit, hence
				// the second commit.
				if (string.IsNullOrEmpty(booking.Code))
				{
					booking.Code = CodeFor(booking.Id);
					booking.CommitChanges();
				}

				// The lines are rebuilt in full each time; the first picked resource carries the
				// charge and the others are free legs at price 0.
				BookingLine.DeleteForBooking(booking.Id);
				for (int i = 0; i < picked.Count; i++)
				{
					new BookingLine {
						BookingId = booking.Id,
						ResourceId = picked[i].Id,
						ItemId = item.Id,
						StartDate = start,
						EndDate = heldEnd,
						Qty = 1,
						Price = i == 0 ? charge : 0
					}.CommitChanges();
				}

				transaction.Complete();
			}
			return booking;
		}

		/// <summary>
		/// Allowed moves are Draft to Confirmed, Confirmed to CheckedIn or NoShow, and Draft or
		/// Confirmed to Cancelled. Completed is never reached here, only through checkout.
		/// </summary>
		public static bool CanChangeStatus(Booking booking, BookingStatus target)
		{
			if (booking == null)
				return false;

			switch (target)
			{
				case BookingStatus.Confirmed:
					return booking.Status == BookingStatus.Draft;
				case BookingStatus.CheckedIn:
				case BookingStatus.NoShow:
					return booking.Status == BookingStatus.Confirmed;
				case BookingStatus.Cancelled:
					return booking.Status == BookingStatus.Draft || booking.Status == BookingStatus.Confirmed;
				default:
					return false;
			}
		}

		public static void SetStatus(Booking booking, BookingStatus target)
		{
			if (!CanChangeStatus(booking, target))
				throw new InvalidOperationException(Translator.GetString("That status change is not allowed"));

			booking.Status = target;
			booking.ModifiedAt = DateTime.Now;
			booking.CommitChanges();
		}

		/// <summary>
		/// Registers money received on account of the booking: an advance payment plus a
		/// cash-book entry, and adds it to the booking's advance amount.
		/// </summary>
		public static Payment RegisterAdvance(Booking booking, double amount, long paymentTypeId, long locationId, long userId)
		{
			if (booking == null)
				throw new InvalidOperationException(Translator.GetString("Booking not found"));
			if (amount <= 0)
				throw new InvalidOperationException(Translator.GetString("The amount must be positive"));
			// A checked-in guest may still pay an advance even though the booking is no longer
			// editable.
			if (!booking.IsEditable && booking.Status != BookingStatus.CheckedIn)
				throw new InvalidOperationException(Translator.GetString("Only a draft or confirmed booking can take an advance"));

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				Payment payment = new Payment {
					PartnerId = booking.PartnerId,
					Quantity = amount,
					TypeId = (int)paymentTypeId,
					Sign = +1,
					Date = DateTime.Now,
					LocationId = locationId,
					UserId = userId
				};
				payment.CommitAdvance();

				new CashBookEntry {
					Amount = amount,
					OperationNumber = payment.OperationId,
					Description = Translator.GetString("Advance payment") + " " + booking.Code,
					PartnerName = Partner.Cache.GetById(booking.PartnerId)?.Name,
					TurnoverType = TurnoverType.ReservationAdvance,
					LocationId = locationId,
					UserId = userId
				}.CommitChanges();

				// The advance is added up, so several advances on one booking accumulate.
				booking.AdvanceAmount += amount;
				booking.ModifiedAt = DateTime.Now;
				booking.CommitChanges();

				transaction.Complete();
				return payment;
			}
		}

		/// <summary>
		/// Adds one sale line of the item with the given quantity and price.
		/// </summary>
		private static void AddSaleLine(Sale sale, long itemId, double qty, double price, string missing)
		{
			Item item = Item.GetById(itemId);
			if (item == null)
				throw new InvalidOperationException(missing);

			SaleDetail detail = sale.AddNewDetail();
			detail.Item = item;
			detail.ItemId = item.Id;
			detail.ItemName = item.Name;
			detail.VatGroup = item.GetVATGroup();
			detail.ItemGroupId = item.GroupId;
			detail.Quantity = qty;
			detail.PriceOut = price;
			detail.PriceIn = item.Cost;
			detail.VATEvaluate();
			detail.PriceEvaluate();
		}
		
		/// <summary>
		/// Books a stay: one booking with one line per room for the night(s). Every room must be
		/// free for the whole stay.
		/// </summary>
		public static Booking CreateStay(long partnerId, DateTime checkIn, int nights, IList<(Resource room, long itemId, double price)> rooms, int persons, string note, bool confirmed, long userId)
		{
			if (nights < 1)
				throw new InvalidOperationException("A stay needs at least one night.");
			if (rooms == null || rooms.Count == 0)
				throw new InvalidOperationException("A stay needs at least one room.");

			// A stay runs from 14:00 on the check-in day to 12:00 after the last night: 3 nights
			// from the 5th is the 5th 14:00 to the 8th 12:00. The two-hour gap lets a room turn
			// over on the same day without overlapping.
			DateTime start = checkIn.Date.AddHours(StayCheckInHour);
			DateTime end = checkIn.Date.AddDays(nights).AddHours(StayCheckOutHour);

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				foreach (var pick in rooms)
				{
					Resource room = pick.room;
					// Passes -1 because the booking does not exist yet, so nothing is excluded.
					if (!IsSlotFree(room, start, end, -1))
						throw new InvalidOperationException(string.Format(Translator.GetString("{0} is fully booked in that time range"), room.Name));
				}

				Booking booking = new Booking {
					PartnerId = partnerId,
					Kind = BookingKind.Stay,
					Status = confirmed ? BookingStatus.Confirmed : BookingStatus.Draft,
					StartDate = start,
					EndDate = end,
					Persons = persons < 1 ? 1 : persons,
					Note = note,
					UserId = userId,
					CreatedAt = DateTime.Now
				};
				booking.CommitChanges();

				booking.Code = CodeFor(booking.Id);
				booking.CommitChanges();

				foreach (var pick in rooms)
				{
					Resource room = pick.room;
					long itemId = pick.itemId;
					new BookingLine {
						BookingId = booking.Id,
						ResourceId = room.Id,
						ItemId = itemId,
						StartDate = start,
						EndDate = end,
						Qty = nights,
						Price = pick.price
					}.CommitChanges();
				}

				transaction.Complete();
				return booking;
			}
		}

		/// <summary>Suspends an active membership from today.</summary>
		public static void FreezeMembership(Membership membership)
		{
			if (membership == null || membership.Status != MembershipStatus.Active)
				throw new InvalidOperationException("Only an active membership can be frozen.");

			membership.Status = MembershipStatus.Suspended;
			membership.FrozenAt = DateTime.Today;
			membership.CommitChanges();
		}

		/// <summary>Reactivates a frozen membership and extends it by the frozen days.</summary>
		public static void UnfreezeMembership(Membership membership)
		{
			if (membership == null || membership.Status != MembershipStatus.Suspended || membership.FrozenAt == null)
				throw new InvalidOperationException("Only a frozen membership can be reactivated.");

			// Counts whole calendar days frozen; unfreezing on the day of freezing adds none. Max
			// guards against a freeze date in the future.
			int frozenDays = Math.Max(0, (int)(DateTime.Today - membership.FrozenAt.Value.Date).TotalDays);
			membership.PaidThrough = membership.PaidThrough.AddDays(frozenDays);
			membership.Status = MembershipStatus.Active;
			membership.FrozenAt = null;
			membership.CommitChanges();
		}

		/// <summary>
		/// Builds the invoice of a pass: one qty-1 line of its item at the current list price,
		/// not saved.
		/// </summary>
		public static Sale BuildPassSale(long partnerId, long itemId, long locationId, long userId)
		{
			Item item = Item.GetById(itemId);
			if (item == null)
				throw new InvalidOperationException("The pass no longer exists as an item.");

			Sale sale = new Sale {
				LocationId = locationId,
				PartnerId = partnerId,
				UserId = userId,
				LoggedUserId = userId,
				Date = DateTime.Today,
				TimeStamp = DateTime.Now
			};
			AddSaleLine(sale, itemId, 1, item.RetailPrice, "The pass no longer exists as an item.");
			return sale;
		}

		/// <summary>Builds the invoice of a service item at its list price, not saved.</summary>
		public static Sale BuildItemSale(long partnerId, long itemId, double qty, long locationId, long userId)
		{
			Item item = Item.GetById(itemId);
			if (item == null)
				throw new InvalidOperationException("The service no longer exists as an item.");

			Sale sale = new Sale {
				LocationId = locationId,
				PartnerId = partnerId,
				UserId = userId,
				LoggedUserId = userId,
				Date = DateTime.Today,
				TimeStamp = DateTime.Now
			};
			AddSaleLine(sale, itemId, qty, item.RetailPrice, "The service no longer exists as an item.");
			return sale;
		}

		/// <summary>
		/// Books a session pass; optionally links it to the sale of the item that was sold.
		/// </summary>
		public static SessionPass CreatePass(long partnerId, long itemId, int sessions, DateTime? expiresAt, long? saleId, long userId)
		{
			if (sessions < 1)
				throw new InvalidOperationException("A pass needs at least one session.");

			SessionPass pass = new SessionPass {
				PartnerId = partnerId,
				ItemId = itemId,
				TotalSessions = sessions,
				UsedSessions = 0,
				PurchasedAt = DateTime.Now,
				ExpiresAt = expiresAt,
				SaleId = saleId,
				UserId = userId
			};
			pass.CommitChanges();
			return pass;
		}

		/// <summary>
		/// Sells a pass: invoices it (price rules of the moment) and books the sessions in one
		/// transaction.
		/// </summary>
		public static SessionPass SellPass(long partnerId, long itemId, int sessions, DateTime? expiresAt, long locationId, long userId)
		{
			// Checked before the sale is built, so a bad count never reaches the invoice;
			// CreatePass checks it again.
			if (sessions < 1)
				throw new InvalidOperationException("A pass needs at least one session.");

			Sale sale = BuildPassSale(partnerId, itemId, locationId, userId);

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				IManageableListModel<PriceRule> priceRulesList = PriceRule.GetAll();
				PriceRule.ApplyBeforeOperationSaved(sale, null, false, priceRulesList);
				sale.Commit();
				PriceRule.ApplyAfterOperationSaved(sale, priceRulesList);

				SessionPass pass = CreatePass(partnerId, itemId, sessions, expiresAt, sale.Id, userId);
				transaction.Complete();
				return pass;
			}
		}

		/// <summary>Uses one session; the pass becomes UsedUp when the last one is gone.</summary>
		public static SessionPass UsePassSession(SessionPass pass)
		{
			if (pass == null || !pass.IsUsable(DateTime.Today))
				throw new InvalidOperationException(Translator.GetString("The pass has no sessions left or is expired"));

			pass.UsedSessions += 1;
			if (pass.Remaining <= 0)
				pass.Status = PassStatus.UsedUp;
			pass.CommitChanges();
			return pass;
		}

		/// <summary>
		/// Registers a tip for the booking: a due and a paid payment of a separate tip operation
		/// referencing the booking's invoice (or its code), plus a cash-book entry.
		/// </summary>
		public static void RegisterTip(Booking booking, double amount, long locationId, long userId)
		{
			// A null booking or a non-positive amount is ignored silently, not rejected.
			if (booking == null || amount <= 0)
				return;

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				Payment payment = new Payment {
					Mode = PaymentMode.Due,
					Date = DateTime.Today,
					TimeStamp = DateTime.Now,
					OperationId = BusinessDomain.DataAccessProvider.CreateNewOperationId(OperationType.SaleTip, locationId, OperationState.Default),
					LocationId = locationId,
					PartnerId = booking.PartnerId,
					UserId = userId,
					Sign = +1,
					Quantity = amount,
					OperationType = OperationType.SaleTip,
					TransactionNumber = booking.SaleId?.ToString() ?? booking.Code
				};
				// Saved first as due, then the same object is saved again as paid; resetting Id to
				// -1 makes the second save a new row instead of overwriting the due one.
				payment.CommitChanges();

				payment.Mode = PaymentMode.Paid;
				payment.Id = -1;
				payment.CommitChanges();

				new CashBookEntry {
					Amount = amount,
					OperationNumber = payment.OperationId,
					PartnerName = Partner.Cache.GetById(booking.PartnerId)?.Name,
					TurnoverType = TurnoverType.SaleTip,
					DescriptionTemplate = Translator.GetString("Tip Payment No. {0}, {1}"),
					LocationId = locationId,
					UserId = userId
				}.CommitChanges();

				transaction.Complete();
			}
		}

		public static string CodeFor(long bookingId)
		{
			// Pads to six digits: Id 42 gives RSV-000042; longer Ids keep all digits.
			return string.Format("RSV-{0:000000}", bookingId);
		}

		/// <summary>
		/// Builds the invoice of an active membership's renewal fee at its list price, not saved.
		/// </summary>
		public static Sale BuildRenewalSale(Membership membership, long locationId, long userId)
		{
			if (membership == null)
				throw new InvalidOperationException("Renewal without a membership.");
			if (membership.Status != MembershipStatus.Active)
				throw new InvalidOperationException("Only an active membership can be renewed.");

			Item item = Item.GetById(membership.ItemId);
			if (item == null)
				throw new InvalidOperationException("The membership fee no longer exists as an item.");

			Sale sale = new Sale {
				LocationId = locationId,
				PartnerId = membership.PartnerId,
				UserId = userId,
				LoggedUserId = userId,
				Date = DateTime.Today,
				TimeStamp = DateTime.Now
			};
			AddSaleLine(sale, item.Id, 1, item.RetailPrice, "The membership fee no longer exists as an item.");
			return sale;
		}

		/// <summary>Extends the membership by one period; needs the invoice already done.</summary>
		public static void ApplyRenewal(Membership membership)
		{
			if (membership == null)
				throw new InvalidOperationException("Renewal without a membership.");

			// A membership still running is extended from its end, a lapsed one from today, so
			// lapsed days are not paid for.
			DateTime basis = membership.PaidThrough.Date >= DateTime.Today ? membership.PaidThrough : DateTime.Today;
			membership.PaidThrough = membership.NextPeriodEnd(basis);
			membership.CommitChanges();
		}

		/// <summary>
		/// Invoices a due renewal charge in one transaction and extends the membership by one
		/// period (from its current end if still ahead, otherwise from today).
		/// </summary>
		/// <returns>The Id of the saved invoice.</returns>
		public static long RenewMembership(Membership membership, long locationId, long userId)
		{
			Sale sale = BuildRenewalSale(membership, locationId, userId);

			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				IManageableListModel<PriceRule> priceRulesList = PriceRule.GetAll();
				PriceRule.ApplyBeforeOperationSaved(sale, null, false, priceRulesList);
				sale.Commit();
				PriceRule.ApplyAfterOperationSaved(sale, priceRulesList);

				// Runs after the invoice is saved and inside the same transaction, so the
				// extension is undone if anything fails.
				ApplyRenewal(membership);

				transaction.Complete();
			}
			return sale.Id;
		}

		/// <summary>
		/// Books one person into one class session: a one-person Confirmed booking on the class
		/// area with one line of the schedule's class item at its list price.
		/// </summary>
		public static Booking EnrollInClass(ClassSchedule schedule, DateTime sessionStart, long partnerId, long userId)
		{
			if (schedule == null)
				throw new InvalidOperationException("Enrollment without a schedule.");

			Resource area = Resource.GetAll().FirstOrDefault(r => r.Id == schedule.ResourceId);
			if (area == null)
				throw new InvalidOperationException("The class area no longer exists.");

			Item classItem = Item.GetById(schedule.ItemId);
			if (classItem == null)
				throw new InvalidOperationException("The class no longer exists as an item.");

			// Unlike appointments, no minimum duration is applied; a zero duration gives an empty
			// range that IsSlotFree reports as booked.
			DateTime end = sessionStart.AddMinutes(schedule.DurationMinutes);
			using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				// The class area's Capacity bounds the enrollments per session.
				if (!IsSlotFree(area, sessionStart, end, -1))
					throw new InvalidOperationException(string.Format(Translator.GetString("{0} is fully booked in that time range"), area.Name));

				Booking booking = new Booking {
					PartnerId = partnerId,
					Kind = BookingKind.ClassEnrollment,
					Status = BookingStatus.Confirmed,
					StartDate = sessionStart,
					EndDate = end,
					Persons = 1,
					UserId = userId,
					CreatedAt = DateTime.Now
				};
				booking.CommitChanges();

				booking.Code = CodeFor(booking.Id);
				booking.CommitChanges();

				new BookingLine {
					BookingId = booking.Id,
					ResourceId = area.Id,
					ItemId = classItem.Id,
					StartDate = sessionStart,
					EndDate = end,
					Qty = 1,
					Price = classItem.RetailPrice
				}.CommitChanges();

				transaction.Complete();
				return booking;
			}
		}
	}
}
