/*
 * Maps warehouse operations to flat exchange records and back, one record per operation detail.
 * For export, Create turns an operation into a list of records. Each record is built by the data
 * constructor, which copies operation, partner, location, item, invoice and receipt values from
 * caches and operation properties. For import, each record is first checked with Validate, which
 * stores the operation type from the supplied state in a field. CreateOperationDetail then
 * resolves or creates the item and appends a detail to a given operation using that stored type,
 * so Validate has to run first on the same instance.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Exchange.Exchangers
{
    public partial class OperationExchangeDataModel : IStrongEntity, IPersistableEntity<OperationExchangeDataModel>
	{
		/// <summary>
		/// Copied from the import state by Validate and read by CreateOperationDetail for the item
		/// lookups; until Validate runs it holds the enum's default value.
		/// </summary>
		private OperationType _operationType;
		/// <summary>
		/// Recomputed from _operationType on every Validate call and used only inside Validate.
		/// </summary>
		private bool _partnerRequired;
		private bool _locationRequired;

		public OperationExchangeDataModel()
		{
			
		}

		/// <summary>
		/// Builds one export record from an operation and one of its details, pulling related
		/// partner, location and item data from the caches and invoice data from the operation's
		/// properties.
		/// </summary>
		public OperationExchangeDataModel(Operation operation, OperationDetail detail)
		{
			OperationType = operation.OperationType.ToString();
			OperationNumber = operation.Id;
			OperationDate = operation.Date;

			// A cache miss leaves all partner fields at their defaults (null strings, PartnerId 0)
			// rather than failing; location and item below behave the same way.
			Partner partner = Partner.Cache.GetById(operation.PartnerId);
			if (partner != null)
			{
				PartnerId = partner.Id;
				PartnerCode = partner.Code;
				PartnerName = partner.Name;
				PartnerLiablePerson = partner.LiablePerson;
				PartnerCity = partner.City;
				PartnerAddress = partner.Address;
				PartnerBulstat = partner.Bulstat;
				PartnerTaxNumber = partner.TaxNumber;
				PartnerPhone = partner.Telephone;
				PartnerEmail = partner.Email;
				PartnerCardNumber = partner.CardNumber;
			}

			Location location = Location.Cache.GetById(operation.LocationId);
			if (location != null)
			{
				LocationCode = location.Code;
				LocationName = location.Name;
			}

			Item item = Item.Cache.GetById(detail.ItemId);
			if (item != null)
			{
				ItemId = item.Id;
				ItemCode = item.Code;
				ItemName = item.Name;
				ItemBarcode = item.BarCode;
			}

			MUnitName = detail.MUnitName;
			Quantity = detail.Quantity;
			// Mirrors the GetUsePriceIn test that CreateOperationDetail makes on import, so one
			// Price column carries either the in or the out price.
			Price = detail.GetUsePriceIn() ? detail.OriginalPriceIn : detail.OriginalPriceOut;
			Discount = detail.Discount;

			// The number comes from an integer property; when it is absent the ?. gives null and
			// the child-document fallback below applies. Dates are written with the invariant
			// culture so the text does not depend on the machine's locale.
			InvoiceNumber = operation.GetIntPropertyValue(Consts.InvoiceNumberPropertyKey)?.ToString();
			InvoiceDate = operation.GetDateTimePropertyValue(Consts.InvoiceDatePropertyKey)?.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (string.IsNullOrEmpty(InvoiceNumber))
			{
				// Only the first child document is used, and its date fills InvoiceDate only when
				// the date property was also empty, so a stored date can sit next to a child's
				// number.
				var childInvoices = operation.GetAllChildDocuments(true);
				if (childInvoices.Count > 0)
				{
					InvoiceNumber = childInvoices[0].Number;
					if (string.IsNullOrEmpty(InvoiceDate))
					{
						InvoiceDate = childInvoices[0].Date.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
				}
			}
			InvoiceTaxDate = operation.GetDateTimePropertyValue(Consts.InvoiceTaxDatePropertyKey)?.ToString(System.Globalization.CultureInfo.InvariantCulture);
			InvoiceRecipient = operation.GetStringPropertyValue(Consts.InvoiceRecipientPropertyKey);
			InvoiceRecipientId = operation.GetStringPropertyValue(Consts.InvoiceRecipientIdPropertyKey);
			InvoiceProvider = operation.GetStringPropertyValue(Consts.InvoiceProviderPropertyKey);
			InvoiceReason = operation.GetStringPropertyValue(Consts.InvoiceReasonPropertyKey);
			InvoiceDescription = operation.GetStringPropertyValue(Consts.InvoiceDescriptionPropertyKey);
			InvoiceLocation = operation.GetStringPropertyValue(Consts.InvoiceLocationPropertyKey);

			// Receipt fields are filled only for operations that implement IReceiptOperation and
			// have a receipt attached; otherwise they stay null.
			var receiptOperation = operation as IReceiptOperation;
			if (receiptOperation != null && receiptOperation.Receipt != null)
			{
				ECRReceiptDescription = receiptOperation.Receipt.Description;
				ECRID = receiptOperation.Receipt.ECRID;
				ECRFMemoryID = receiptOperation.Receipt.ECRFMemoryID;
				ECRReceiptID = receiptOperation.Receipt.ECRReceiptID;
				ECRReceiptDate = receiptOperation.Receipt.ReceiptDate;
			}
		}

		#region Operation
		[ExchangeProperty("Operation Type", false, DataField.OperationType)]
		public string OperationType { get; set; }

		[ExchangeProperty("Operation Number", true, DataField.OperationNumber)]
		public long OperationNumber { get; set; }

		[ExchangeProperty("Operation Date", true, DataField.OperationDate)]
		public DateTime OperationDate { get; set; }
		#endregion

		#region Partner
		/// <summary>
		/// Unlike its neighbours it carries no ExchangeProperty attribute and is set only by the
		/// data constructor; ItemId below is the same.
		/// </summary>
		public long PartnerId { get; set; }

		[ExchangeProperty("Partner Code", false, DataField.PartnerCode)]
		public string PartnerCode { get; set; }

		[ExchangeProperty("Partner Name", false, DataField.PartnerName)]
		public string PartnerName { get; set; }

		[ExchangeProperty("Partner Liable Person", true, DataField.PartnerLiablePerson)]
		public string PartnerLiablePerson { get; set; }

		[ExchangeProperty("Partner City", false, DataField.PartnerCity)]
		public string PartnerCity { get; set; }

		[ExchangeProperty("Partner Address", false, DataField.PartnerAddress)]
		public string PartnerAddress { get; set; }

		[ExchangeProperty("Partner Bulstat", false, DataField.PartnerBulstat)]
		public string PartnerBulstat { get; set; }

		[ExchangeProperty("Partner Tax Number", false, DataField.PartnerTaxNumber)]
		public string PartnerTaxNumber { get; set; }

		[ExchangeProperty("Partner Phone", false, DataField.PartnerPhone)]
		public string PartnerPhone { get; set; }

		[ExchangeProperty("Partner Email", false, DataField.PartnerEmail)]
		public string PartnerEmail { get; set; }

		[ExchangeProperty("Partner Card Number", false, DataField.PartnerCardNumber)]
		public string PartnerCardNumber { get; set; }
		#endregion

		#region Location
		[ExchangeProperty("Location Code", false, DataField.LocationCode)]
		public string LocationCode { get; set; }

		[ExchangeProperty("Location Name", false, DataField.LocationName)]
		public string LocationName { get; set; }
		#endregion

		#region Items
		public long ItemId { get; set; }

		[ExchangeProperty("Item Code", false, DataField.ItemCode)]
		public string ItemCode { get; set; }

		[ExchangeProperty("Item Name", true, DataField.ItemName)]
		public string ItemName { get; set; }

		[ExchangeProperty("Item Barcode", false, DataField.ItemBarcode)]
		public string ItemBarcode { get; set; }

		/// <summary>
		/// Measure unit and quantity start at Consts.DefaultItemMUName and 1 when nothing assigns
		/// them; the data constructor always overwrites both from the detail.
		/// </summary>
		[ExchangeProperty("Measure Unit", false, DataField.OperationDetailMUnit)]
		public string MUnitName { get; set; } = Consts.DefaultItemMUName;

		[ExchangeProperty("Quantity", false, DataField.OperationDetailQuantity)]
		public double Quantity { get; set; } = 1;

		/// <summary>
		/// Nullable so that a record without a price leaves the detail's price alone in
		/// CreateOperationDetail; the data constructor always sets it.
		/// </summary>
		[ExchangeProperty("Price", true, DataField.OperationDetailPrice)]
		public double? Price { get; set; }

		[ExchangeProperty("Discount", false, DataField.OperationDetailDiscount)]
		public double Discount { get; set; }
		#endregion

		#region Invoice
		[ExchangeProperty("Invoice Number", false, DataField.DocumentNumber)]
		public string InvoiceNumber { get; set; }

		[ExchangeProperty("Invoice Date", false, DataField.DocumentDate)]
		public string InvoiceDate { get; set; }

		[ExchangeProperty("Invoice Tax Date", false, DataField.DocumentTaxDate)]
		public string InvoiceTaxDate { get; set; }

		[ExchangeProperty("Invoice Recipient", false, DataField.DocumentRecipient)]
		public string InvoiceRecipient { get; set; }

		[ExchangeProperty("Invoice Recipient ID", false, DataField.DocumentRecipientId)]
		public string InvoiceRecipientId { get; set; }

		[ExchangeProperty("Invoice Provider", false, DataField.DocumentProvider)]
		public string InvoiceProvider { get; set; }

		[ExchangeProperty("Invoice Reason", false, DataField.DocumentReason)]
		public string InvoiceReason { get; set; }

		[ExchangeProperty("Invoice Description", false, DataField.DocumentDescription)]
		public string InvoiceDescription { get; set; }

		[ExchangeProperty("Invoice Location", false, DataField.DocumentLocation)]
		public string InvoiceLocation { get; set; }
		#endregion

		#region ECR Receipt
		[ExchangeProperty("ECR Receipt Description", false, DataField.ReceiptDescription)]
		public string ECRReceiptDescription { get; set; }

		[ExchangeProperty("ECR Receipt ECR ID", false, DataField.ReceiptECRID)]
		public string ECRID { get; set; }

		[ExchangeProperty("ECR Receipt Fiscal Memory ID", false, DataField.ReceiptFiscalMemoryID)]
		public string ECRFMemoryID { get; set; }

		[ExchangeProperty("ECR Receipt ID", false, DataField.ReceiptId)]
		public string ECRReceiptID { get; set; }

		[ExchangeProperty("ECR Receipt Date", false, DataField.ReceiptDate)]
		public DateTime? ECRReceiptDate { get; set; }

		#endregion

		/// <summary>
		/// Runs its checks in a fixed order and reports each failure through callback with codes 0
		/// to 5. If the callback returns false, the method stops and returns false; otherwise it
		/// moves on to the next check. A true result therefore means each problem was either absent
		/// or accepted by the callback, not that the record is free of errors.
		/// </summary>
		public bool Validate(ValidateCallback callback, StateHolder state)
		{
			_operationType = state.OperationType;

			_partnerRequired = true;
			_locationRequired = true;
			// Scrap, Receipt, Consumption and Recipe records need neither partner nor location;
			// every other type, Unknown included, needs both.
			if (_operationType == Warehouse.Data.OperationType.Scrap || _operationType == Warehouse.Data.OperationType.Receipt || 
				_operationType == Warehouse.Data.OperationType.Consumption || _operationType == Warehouse.Data.OperationType.Recipe)
			{
				_partnerRequired = false;
				_locationRequired = false;
			}

			if (_partnerRequired && string.IsNullOrWhiteSpace(PartnerName))
			{
				if (!callback(new ValidationErrorArgs(Translator.GetString("Partner name is undefined!"), ErrorSeverity.Important, 0, state)))
				{
					return false;
				}
			}

			if (_locationRequired)
			{
				if (string.IsNullOrWhiteSpace(LocationName))
				{
					if (!callback(new ValidationErrorArgs(Translator.GetString("Location name is undefined!"), ErrorSeverity.Important, 1, state)))
					{
						return false;
					}
				}
				// Code is tried before name. The lookup still runs after an accepted empty-name
				// error, so a record with no name but a known code passes. A missing location is
				// only reported and never created here.
				var location = Location.Cache.GetByCode(LocationCode) ?? Location.Cache.GetByName(LocationName);
				if (location is null)
				{
					if (!callback(new ValidationErrorArgs(string.Format(Translator.GetString("There is no location with name or code '{0} ({1})'. Creation is not allowed by the import is not allowed while we are importing operations.\nAll other data TO THIS DOCUMENT LINE IS SCIPPED."), LocationName, LocationCode),ErrorSeverity.Important, 2, state)))
					{
						return false;
					}
				}
			}

			if (string.IsNullOrWhiteSpace(ItemName))
			{
				if (!callback(new ValidationErrorArgs(Translator.GetString("Item name is undefined!"), ErrorSeverity.Important, 3, state)))
				{
					return false;
				}
			}

			// Zero, the default of an unset long, counts as a missing number, just as
			// DateTime.MinValue counts as a missing date below.
			if (OperationNumber <= 0)
			{
				if (!callback(new ValidationErrorArgs(Translator.GetString("Operation number is undefined!"), ErrorSeverity.Important, 4, state)))
				{
					return false;
				}
			}

			if (OperationDate == DateTime.MinValue)
			{
				if (!callback(new ValidationErrorArgs(Translator.GetString("Operation date is undefined!"), ErrorSeverity.Important, 5, state)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the same instance and stores nothing itself.
		/// </summary>
		public OperationExchangeDataModel CommitChanges()
		{
			return this;
		}

		/// <summary>
		/// Resolves the record's item, appends a new detail to the operation and fills in quantity,
		/// price and discount.
		/// </summary>
		public void CreateOperationDetail(Operation operation)
		{
			// Lookup order is barcode (adjusted to the stored operation type), then code, catalog
			// by code, name, and finally a newly committed item. For example, a record with an
			// unknown barcode but a known code resolves by code and creates nothing. On a new
			// item, a null code or barcode becomes an empty string.
			Item item = Item.GetByBarCode(ItemBarcode)?.GetForOperationType(_operationType);
			if (item == null)
			{
				item = Item.Cache.GetByCode(ItemCode, _operationType) ??
						Item.Cache.GetByCatalog(ItemCode, _operationType) ??
						Item.Cache.GetByName(ItemName, _operationType) ??
							new Item
							{
								Code = ItemCode ?? string.Empty,
								Name = ItemName,
								BarCode = ItemBarcode ?? string.Empty,
								MUnit = MUnitName
							}.CommitChanges();			
			}

			// An empty type gives Unknown. Unparsable text leaves the value TryParse assigns on
			// failure, since its result is ignored. Case is ignored, so "recipe" matches Recipe.
			OperationType operationType;
			if (string.IsNullOrWhiteSpace(OperationType))
			{
				operationType = Warehouse.Data.OperationType.Unknown;
			}
			else
			{
				Enum.TryParse(OperationType, true, out operationType);
			}

			// A Recipe record names the complex recipe after its item; with several product
			// records, the last one processed sets the name.
			if (operationType == Warehouse.Data.OperationType.Recipe &&
				operation is ComplexRecipe complexRecipe)
			{
				complexRecipe.Name = item.Name;
			}

			// ProductionProduct and Recipe records go to the additional details and all others to
			// the main details. This matches Create, which labels recipe products as Recipe and
			// ingredients as Consumption on export.
			OperationDetail detail = operationType == Warehouse.Data.OperationType.ProductionProduct || operationType == Warehouse.Data.OperationType.Recipe ? operation.AddNewAdditionalGenericDetail() : operation.AddNewGenericDetail();

			// Quantity and price are set only when ItemEvaluate accepts the item; the detail stays
			// added to the operation either way.
			if (detail.ItemEvaluate(new ItemEvaluateArgs { Item = item }))
			{
				detail.Quantity = Quantity;

				// With no Price the detail keeps whatever price it has after ItemEvaluate.
				if (Price.HasValue)
				{
					if (detail.GetUsePriceIn())
					{
						// The incoming price is stored as it was read, the same value that export
						// writes.
						detail.OriginalPriceInEvaluate(Price.Value);
					}
					else
					{
						// The out price is assigned directly and followed by TotalEvaluate,
						// whereas the in price goes through its own evaluate method.
						detail.OriginalPriceOut = Price.Value;
						detail.TotalEvaluate();
					}
				}
			}

			// Runs whatever ItemEvaluate returned; a discount that Number.IsZero treats as zero
			// leaves the detail's discount untouched.
			if (!Number.IsZero(Discount))
			{				
				detail.SetDiscount(Discount);				
			}
		}

		/// <summary>
		/// For a ComplexRecipe, ingredient records come first and are relabelled Consumption,
		/// followed by product records relabelled Recipe. Other operations give main-detail records
		/// and then additional-detail records, each keeping the operation's own type. Each detail
		/// yields exactly one record, so an operation with no details gives an empty list.
		/// </summary>
		public static List<OperationExchangeDataModel> Create(Operation operation)
		{
			if (operation is ComplexRecipe complexRecipe)
			{
				var l = complexRecipe.Ingredients.Select(x =>
					new OperationExchangeDataModel(operation, x)
					{
						OperationType = Warehouse.Data.OperationType.Consumption.ToString()
					}).ToList();

				l.AddRange(complexRecipe.Products.Select(x =>
				new OperationExchangeDataModel(operation, x)
				{
					OperationType = Warehouse.Data.OperationType.Recipe.ToString()
				}));

				return l;
			}
			else
			{
				var l = operation.DetailsBase.Select(x =>
					new OperationExchangeDataModel(operation, x)).ToList();

				l.AddRange(operation.AdditionalDetailsBase.Select(x =>
					new OperationExchangeDataModel(operation, x)));

				return l;
			}			
		}
    }
}
