using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Exchange.Exchangers
{
	/// <summary>The import's half of the model: the operation a group of rows makes, from its first row.</summary>
	public partial class OperationExchangeDataModel
	{
		/// <summary>
		/// A new operation of the type Validate took (the import's), with this row's date, partner
		/// (found by code, then name, else made from the row), location (by code, then name),
		/// invoice values and cash receipt; its note names the file it came from. Its lines are
		/// added by CreateOperationDetail.
		/// </summary>
		public Operation CreateOperation (string fileName)
		{
			Operation operation = NewOperation (_operationType);
			operation.Date = OperationDate;
			operation.Note = fileName;
			operation.UserId = operation.LoggedUserId = BusinessDomain.LoggedUser?.Id ?? User.DefaultId;

			if (!string.IsNullOrWhiteSpace (PartnerName) || !string.IsNullOrWhiteSpace (PartnerCode)) {
				Partner partner = (string.IsNullOrWhiteSpace (PartnerCode) ? null : Partner.GetByCode (PartnerCode)) ?? Partner.GetByName (PartnerName) ??
					new Partner {
						Code = PartnerCode ?? string.Empty, Name = PartnerName, LiablePerson = PartnerLiablePerson ?? string.Empty,
						City = PartnerCity ?? string.Empty, Address = PartnerAddress ?? string.Empty, Bulstat = PartnerBulstat ?? string.Empty,
						TaxNumber = PartnerTaxNumber ?? string.Empty, Telephone = PartnerPhone ?? string.Empty, Email = PartnerEmail ?? string.Empty,
						CardNumber = PartnerCardNumber ?? string.Empty
					}.CommitChanges ();
				operation.PartnerId = partner.Id;
			}

			Location location = Location.Cache.GetByCode (LocationCode) ?? Location.Cache.GetByName (LocationName);
			if (location != null)
				operation.LocationId = location.Id;

			SetProperty (operation, Consts.InvoiceNumberPropertyKey, InvoiceNumber);
			SetProperty (operation, Consts.InvoiceDatePropertyKey, InvoiceDate);
			SetProperty (operation, Consts.InvoiceTaxDatePropertyKey, InvoiceTaxDate);
			SetProperty (operation, Consts.InvoiceRecipientPropertyKey, InvoiceRecipient);
			SetProperty (operation, Consts.InvoiceRecipientIdPropertyKey, InvoiceRecipientId);
			SetProperty (operation, Consts.InvoiceProviderPropertyKey, InvoiceProvider);
			SetProperty (operation, Consts.InvoiceReasonPropertyKey, InvoiceReason);
			SetProperty (operation, Consts.InvoiceDescriptionPropertyKey, InvoiceDescription);
			SetProperty (operation, Consts.InvoiceLocationPropertyKey, InvoiceLocation);

			if (operation is IReceiptOperation receiptOperation && (!string.IsNullOrWhiteSpace (ECRID) || !string.IsNullOrWhiteSpace (ECRReceiptID)))
				receiptOperation.Receipt = new ECRReceipt {
					Description = ECRReceiptDescription ?? string.Empty, ECRID = ECRID ?? string.Empty, ECRFMemoryID = ECRFMemoryID ?? string.Empty,
					ECRReceiptID = ECRReceiptID ?? string.Empty, ReceiptDate = ECRReceiptDate ?? OperationDate
				};

			return operation;
		}

		static void SetProperty (Operation operation, string key, string value)
		{
			if (!string.IsNullOrWhiteSpace (value))
				operation.SetPropertyValue (key, value);
		}

		/// <summary>A new operation of the type: of the kind an add-in registers for it at /Warehouse/Business/Operations, else of the core's own; a type neither makes is refused.</summary>
		static Operation NewOperation (Warehouse.Data.OperationType type)
		{
			IAdditionalOperation additional = AddinManager.IsInitialized ? AddinManager
				.GetExtensionObjects<IAdditionalOperation> ("/Warehouse/Business/Operations", false).FirstOrDefault (o => o.Type == type) : null;
			if (additional != null)
				return (Operation) Activator.CreateInstance (additional.GetType ());

			switch (type) {
			case Warehouse.Data.OperationType.Sale: return new Sale ();
			case Warehouse.Data.OperationType.Purchase: return new Purchase ();
			case Warehouse.Data.OperationType.Waste: return new Waste ();
			case Warehouse.Data.OperationType.Transfer: return new Transfer ();
			case Warehouse.Data.OperationType.Return: return new RetSale ();
			case Warehouse.Data.OperationType.PurchaseReturn: return new RetPurchase ();
			case Warehouse.Data.OperationType.ComplexRecipe: return new ComplexRecipe ();
			case Warehouse.Data.OperationType.ComplexProduction: return new ComplexProduction ();
			default:
				throw new ArgumentException ("No operation of the type " + type + " is made here.", nameof (type));
			}
		}
	}
}
