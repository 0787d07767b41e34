/*
 * Links a cash sale payment to a hotel reservation and, once the payment is saved, confirms it
 * with the hotel and prints customer receipt copies. ProcessPayment runs before saving: for a
 * matching payment it lets the user pick a reservation, copies the reservation's details onto the
 * parent operation and encodes its code and number in the transaction number. PaymentCommitted
 * runs after saving: it decodes that transaction number and passes its parts to the link's
 * ConfirmTransaction. Subclasses supply the search types, the reservation search and the
 * confirmation, and may override the virtual defaults that return null or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;

internal abstract partial class HotelLinkPaymentProcessor : PaymentProcessorBase
{
	// A payment sent to a hotel reservation carries in its transaction number this prefix, the
	// reservation's code, the separator and its number; FeedbackProvider events go under the
	// category, and the customer's receipt copy is titled between two marks.
	protected const string HOTEL_LINK_PREFIX = "HOTEL:";
	protected const string HOTEL_LINK_SEPARATOR = "|";
	protected const string DEVICE_CATEGORY = "HotelLink";
	protected const string HOTEL_PAYMENT_MARK = "***";

	/// <summary>Whether the link's setup asks for the server's port, and the port it offers.</summary>
	public virtual bool UsesEndpointPort => false;

	public virtual int DefaultEndpointPort => 0;

	/// <summary>The label of the button that maps items groups to the hotel's accounting categories, under the names the links give it.</summary>
	public virtual string GetPrepaymentLabel() => null;

	public virtual string GetCostHeader() => null;

	/// <summary>
	/// Falls back to the cost header when a link gives no prepayment label, and yields null when it
	/// gives neither.
	/// </summary>
	public string GetEditItemGroupToAccountingCategoryMapButtonLabel() => GetPrepaymentLabel() ?? GetCostHeader();

	public string GetEditNewItemGroupToAccountingCategoryMapDialogTitle() => GetEditItemGroupToAccountingCategoryMapButtonLabel();

	/// <summary>The hotel program's folders a link names, where it has them.</summary>
	public virtual string GetDefaultApplicationFolder() => null;

	public virtual string GetSettingsFolder() => null;

	public abstract HotelLinkType GetLinkType();

	protected abstract HotelReservationSearchType[] GetSearchTypes();

	protected abstract CustomerRecord[] SearchReservations(string search, HotelReservationSearchType searchType);

	protected abstract bool ConfirmTransaction(Payment payment, string reservationId, string folioId);

	public virtual bool SupportsRefund()
	{
		return false;
	}

	public virtual string GetRefundUrl()
	{
		return null;
	}

	public virtual bool RequiresCardData()
	{
		return false;
	}

	public virtual string GetCardTerminalId()
	{
		return null;
	}

	public virtual bool IsPrepaymentSupported()
	{
		return false;
	}

	public virtual string GetDocumentVatNumberProperty()
	{
		return null;
	}

	public virtual bool IsVoidAllowed()
	{
		return false;
	}

	public virtual string GetVoidReason()
	{
		return null;
	}

	public virtual string GetMerchantId()
	{
		return null;
	}

	public virtual string GetApiKey()
	{
		return null;
	}

	public virtual string GetCurrencyCode()
	{
		return null;
	}

	public override PaymentProcessorResult ProcessPayment(Payment o)
	{
		// Only a new, unsaved, positive, non-zero cash sale paid with one of the add-in's
		// configured payment types goes on; any other payment is passed over with Ignore.
		if (o == null || o.Id > 0 || o.Mode != PaymentMode.Cash || o.Sign <= 0 || o.Quantity.IsZero() || o.OperationType != OperationType.Sale || HotelLinkConfiguration.Addin.PaymentTypeIds.All(i => i != o.TypeId))
		{
			return PaymentProcessorResult.Ignore;
		}

		// While the current provider reports itself active, the payment is ignored and no
		// reservation search starts.
		if (PaymentProcessorProvider.GetCurrent().IsActive())
		{
			return PaymentProcessorResult.Ignore;
		}

		// The provider gets this link's search types and uses SearchReservations as its lookup; a
		// null result means no reservation was picked and ends in Cancel below.
		var hotelReservation = PaymentProcessorProvider.GetCurrent().CreateReservationSources(o, GetSearchTypes(), SearchReservations);
		if (hotelReservation != null)
		{
			var operation = o.ParentOperation;
			// Without a parent operation the reservation details are not stored, but the
			// transaction number is still set.
			if (operation != null)
			{
				operation.SetPropertyValue(Operation.SYNC_ID_COLUMN_NAME, hotelReservation.GetDescription(), true);
				operation.SetPropertyValue(Operation.SYNC_CUSTOM_DATA_COLUMN_NAME, hotelReservation.GetFullName(), true);
				operation.SetPropertyValue(Operation.SYNC_FOLIO_COLUMN_NAME, hotelReservation.GetEmail(), true);
				operation.SetPropertyValue(Operation.SYNC_EXTRA_ID_COLUMN_NAME, hotelReservation.GetPhone(), true);
			}

			// Code "R12" with number 7 gives "HOTEL:R12|7"; the invariant culture keeps the
			// number's text the same under any locale, and PaymentCommitted reads this format
			// back.
			o.TransactionNumber = $"{HOTEL_LINK_PREFIX}{hotelReservation.GetCode()}{HOTEL_LINK_SEPARATOR}{hotelReservation.GetNumber().ToString(CultureInfo.InvariantCulture)}";

			BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "paid.with.card", null);

			return PaymentProcessorResult.Ok;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "payment.cancelled", null);

		return PaymentProcessorResult.Cancel;
	}

	// Print a receipt for customers (NOT for the fiscal printer) after paying.
	public override PaymentProcessorResult PaymentCommitted(Payment o)
	{
		// Validations.
		if (o == null || o.Id <= 0 || o.Mode != PaymentMode.Cash || o.TransactionNumber == null)
		{
			return PaymentProcessorResult.Ignore;
		}

		// A payment whose transaction number lacks the prefix was not linked by ProcessPayment, so
		// it is ignored rather than cancelled.
		if (!o.TransactionNumber.StartsWith(HOTEL_LINK_PREFIX))
		{
			return PaymentProcessorResult.Ignore;
		}

		// "HOTEL:R12|7" becomes ["R12", "7"]; the first part goes on as the reservation id and the
		// second as the folio id.
		var parts = o.TransactionNumber.Substring(HOTEL_LINK_PREFIX.Length).Split('|');

		if (parts.Length < 2)
		{
			return PaymentProcessorResult.Cancel; // invalid reservation
		}

		if (!ConfirmTransaction(o, parts[0], parts.Length > 1 ? parts[1] : string.Empty))
		{
			return PaymentProcessorResult.Cancel;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "reserved", null);

		//If allowed - will print the receipt for hotel on the each sale
		if (BusinessDomain.AppConfiguration.CustomerOrdersPrinterEnabled && HotelLinkConfiguration.Addin.ReceiptCopies > 0)
		{
			// The receipt's title is set on a clone of the parent sale, framed by the marks, and
			// that clone is what FinalizeOperationOptions carries.
			var sale = (Sale)o.ParentOperation.Clone();
			sale.SetPropertyValue(Operation.TITLE_COLUMN_NAME, HOTEL_PAYMENT_MARK + Translator.GetString(39131) + HOTEL_PAYMENT_MARK, true);
			var options = new FinalizeOperationOptions
			{
				CustomerOrderSale = sale,
				CustomerOrderTitle = ReceiptTitleType.CustomerOrder,
				Action = FinalizeAction.TransferToHotel,
				NoLock = true,
			};

			// If the workflow cannot prepare the hotel receipt, the payment is cancelled before
			// any printing is queued.
			if (!BusinessDomain.WorkflowManager.PrepareTransferToHotelReceipt(options))
			{
				return PaymentProcessorResult.Cancel;
			}
			// Printing runs in the background after a one-second delay, so Ok is returned without
			// waiting, and print failures never change the result.
			DataHelper.FireAndForget(() => {
				System.Threading.Thread.Sleep(1000);

				// The lock keeps these prints from overlapping other finalize operations; the
				// finally block releases it even when printing throws.
				BusinessDomain.DeviceManager.FinalizeOperationLock.WaitOne();
				try
				{
					// With ReceiptCopies at 2, the printer command and the printed event each run
					// twice.
					for (var i = 0; i < HotelLinkConfiguration.Addin.ReceiptCopies; i++)
					{
						BusinessDomain.DeviceManager.TryReceiptPrinterCommand(ex =>
						{
							BusinessDomain.DeviceManager.FinalizeOperation(options);
						}, false, true, MessageButtons.All);
						BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "customer.receipt.printed", null);
					}
				}
				catch (Exception ex)
				{
					// An exception ends the loop, so the copies not yet printed are skipped; it is
					// only logged.
					ErrorHandling.LogException(ex);
				}
				finally
				{
					BusinessDomain.DeviceManager.FinalizeOperationLock.Release();
				}
			});
		}
		return PaymentProcessorResult.Ok;
	}

	public virtual Dictionary<string, string> GetExtraParameters()
	{
		return null;
	}

	public virtual Dictionary<string, string> GetResponseFields()
	{
		return null;
	}

	public virtual Dictionary<string, string> GetErrorMappings()
	{
		return null;
	}

	/// <summary>
	/// The default finds no category and sets customConfig to null.
	/// </summary>
	public virtual AccountingCategoryItemMap FindAccountingCategory(out CustomConfig customConfig)
	{
		customConfig = null;
		return null;
	}

	public virtual string GetCustomConfigOtherProperties()
	{
		return null;
	}

	/// <summary>
	/// By default the receipt print is allowed whatever commit is.
	/// </summary>
	public virtual bool ConfirmReceiptPrint(bool commit)
	{
		return true;
	}
}
