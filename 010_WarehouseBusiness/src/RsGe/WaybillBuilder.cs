using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.RsGe
{
	/// <summary>
	/// Turns a packing slip or a transfer into the waybill the service keeps for it.
	/// </summary>
	public static class WaybillBuilder
	{
		/// <summary>An operation of any type read with its lines, as a waybill needs it.</summary>
		private sealed class WaybillDocument : Operation<OperationDetail>
		{
			public static WaybillDocument Load(OperationType type, long acct) => GetById<WaybillDocument>(type, acct);
		}

		/// <summary>How the logs name the document, such as "Packing slip 0000000012".</summary>
		public static string DocumentName(OperationType operationType, long acct)
		{
			return Translator.GetOperationTypeGlobalName(operationType) + " " + Operation.GetFormattedOperationNumber(acct);
		}

		public static Operation LoadOperation(RsGeWaybill row)
		{
			return WaybillDocument.Load(row.OperationType, row.Acct);
		}

		/// <summary>A Georgian tax number: 9 digits for a company, 11 for a person.</summary>
		public static bool IsValidTin(string tin)
		{
			tin = (tin ?? string.Empty).Trim();
			return (tin.Length == 9 || tin.Length == 11) && tin.All(char.IsDigit);
		}

		/// <summary>The waybill type the settings give the kind of document.</summary>
		public static int GetWaybillType(OperationType operationType, RsGeConfig config)
		{
			return operationType == OperationType.Transfer ? config.TransferWaybillType : config.SaleWaybillType;
		}

		/// <summary>
		/// The waybill of the document: the details stored for it where there are any, else the
		/// partner, the location's address and the transport of the settings; one line a good.
		/// </summary>
		public static XElement Build(Operation document, RsGeWaybill row, RsGeConfig config)
		{
			RsGeWaybillDetails details = RsGeWaybillDetails.Load(row.OperationType, row.Acct);
			Partner partner = Partner.GetById(document.PartnerId);
			var goods = new XElement("GOODS_LIST");
			foreach (OperationDetail detail in document.DetailsBase.Where(d => !Number.IsZero(d.Quantity))) {
				Item item = detail.Item;
				double price = Currency.Round(detail.PriceOut + detail.VATOut, PriceType.Sale);
				goods.Add(new XElement("GOODS",
					new XElement("W_NAME", item?.Name ?? detail.ItemName),
					new XElement("UNIT_ID", config.ResolveUnit(item?.MUnit)),
					new XElement("UNIT_TXT", item?.MUnit ?? string.Empty),
					new XElement("QUANTITY", Text(detail.Quantity)),
					new XElement("PRICE", Text(price)),
					new XElement("AMOUNT", Text(Currency.Round(price * detail.Quantity, PriceType.SaleTotal))),
					new XElement("BAR_CODE", item?.BarCode ?? string.Empty)));
			}

			return new XElement("WAYBILL",
				new XElement("ID", row.WaybillId),
				new XElement("TYPE", details?.WaybillType ?? GetWaybillType(row.OperationType, config)),
				new XElement("SELER_UN_ID", config.SellerUnId),
				new XElement("BUYER_TIN", details?.ToTin ?? partner?.Bulstat ?? string.Empty),
				new XElement("BUYER_NAME", details?.ToName ?? partner?.Name ?? string.Empty),
				new XElement("START_ADDRESS", details?.FromAddress ?? config.GetLocationAddress(row.LocationId)),
				new XElement("END_ADDRESS", details?.ToAddress ?? partner?.Address ?? string.Empty),
				new XElement("TRANSPORT_TYPE_ID", details?.TransportTypeId ?? config.TransportTypeId),
				new XElement("CAR_NUMBER", details?.CarNumber ?? config.CarNumber),
				new XElement("DRIVER_TIN", details?.DriverTin ?? config.DriverTin),
				new XElement("DRIVER_NAME", details?.DriverName ?? string.Empty),
				new XElement("COMMENT", details?.Note ?? document.Note ?? string.Empty),
				goods);
		}

		private static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);
	}
}
