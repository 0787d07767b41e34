/*
 * Lays out non-fiscal receipt text through a FiscalPrinterBase4 driver: a header with title, owner
 * header text and date/time, then item and discount lines sized to the fiscal width. After those
 * come the totals, with an optional secondary-currency amount and exchange rate, then a VAT
 * summary and the footer. Create picks a subclass for the Latin or Cyrillic Serbian localization
 * codes and falls back to this class. LoadReceiptTitle has to run before PrintHeader gets a null
 * header, or the title printed is null. Line widths, alignment and text size live in the driver,
 * which these methods set and restore.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	class ReceiptFormatter<T> where T : Warehouse.Business.Devices.DeviceConnector, new()
	{
		protected readonly FiscalPrinterBase4<T> Driver;
		private readonly string checkNumberLabel;
		private readonly string totalLabel;
		/// <summary>
		/// Loaded once in the constructor; GetPaymentTypePairs hands out this same array.
		/// </summary>
		private readonly KeyValuePair<int, string>[] paymentTypePairs;
		private readonly string tradeMarkupLabel;
		private readonly string vatLabel;
		private string receiptTitle;
		protected ReceiptFormatter( FiscalPrinterBase4<T> driver) {
			this.Driver = driver;
			this.checkNumberLabel = Translator.GetString("Check №");
			this.totalLabel = Translator.GetString("TOTAL");
			this.paymentTypePairs = Warehouse.Business.Entities.PaymentType.GetAllBaseTypePairsWithAdvance();
			this.tradeMarkupLabel = Translator.GetString("Trade markup");
			this.vatLabel = Translator.GetString("VAT");
		}
		public KeyValuePair<int, string>[] GetPaymentTypePairs() => this.paymentTypePairs;
		/// <summary>
		/// Exact, case-sensitive string comparisons: any other code, including a different casing,
		/// gets the base formatter.
		/// </summary>
		public static ReceiptFormatter<TConnector> Create<TConnector>(FiscalPrinterBase4<TConnector> driver) where TConnector : Warehouse.Business.Devices.DeviceConnector, new()
		{
			if(BusinessDomain.WorkflowManager.LocalizationCode == "SR-Latn-RS")
				return new ReceiptPrinter<TConnector>(driver);
			if(BusinessDomain.WorkflowManager.LocalizationCode == "SR-Cyrl-RS")
				return new SignatureReceiptDriver<TConnector>(driver);
			return new ReceiptFormatter<TConnector>(driver);
		}
		public virtual void LoadReceiptTitle() {
			this.receiptTitle = DeviceManagerBase.GetReceiptTitleString(ReceiptTitleType.NonFiscal, this.Driver);
		}
		public virtual void PrintHeader(string headerText, Warehouse.Business.Operations.Operation operationType) {
			this.Driver.SetAlignment(DriverBase.TextAlign.Center);
			this.Driver.SetDoubleSize(this.Driver.Owner.DoubleTextWidth, true);
			// The title prints double height at the user's width; a null headerText falls back to
			// the title stored by LoadReceiptTitle.
			this.Driver.PrintFreeText(headerText ?? this.receiptTitle);
			string text = this.Driver.Owner.HeaderText;
			if(!string.IsNullOrEmpty(text))
			{
				this.Driver.PrintMarkupText(text);
			}
			// Restores the user's text size and left alignment before the date line.
			this.Driver.SetDoubleSize(this.Driver.Owner.DoubleTextWidth, this.Driver.Owner.DoubleTextHeight);
			this.Driver.SetAlignment(DriverBase.TextAlign.Left);
			if(this.Driver.Owner.PrintDateAndTime)
			{
				var formattedDate = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
				var formattedTime = BusinessDomain.Now.ToString("HH:mm");
				// The date is padded so the time ends at the right edge: with 32 characters per
				// line and "14:05", the date is padded to 27 and the 5-character time follows.
				this.Driver.PrintFreeText(formattedDate.PadRight((this.Driver.NonFiscalTextCharsPerLine - formattedTime.Length)) + formattedTime);
			}
		}
		public virtual void PrintAlignedText(string text, DriverBase.TextAlign alignment) {
			this.Driver.PrintFreeText(DriverBase.GetAlignedString(text, this.Driver.FiscalTextCharsPerLine, alignment));
		}
		public virtual string BuildLine(string itemName, string itemCode, string count, string price, string itemTotal) {
			// Tries shorter layouts until one fits the fiscal width, and the newline counts toward
			// Length. First comes code, newline, name, count x price: "A1", "Milk", "2", "1.50"
			// gives 15 characters. Next is code with count x price, then code, newline, name x
			// price, and finally the price alone.
			string str = itemCode + '\n' + itemName + "  " + count + 'x' + price;
			if(str.Length > this.Driver.FiscalTextCharsPerLine)
			{
				str = itemCode + "  " + count + 'x' + price;
				if(str.Length > this.Driver.FiscalTextCharsPerLine)
				{
					str = itemCode + '\n' + itemName + 'x' + price;
					if(str.Length > this.Driver.FiscalTextCharsPerLine)
					{
						str = price;
					}
				}
			}
			return str;
		}
		public virtual string FormatDiscountLine(double discount, double total) {
			// A positive discount prints with the VAT label; a negative or zero one prints its
			// absolute value with the trade markup label. PadLeft right-aligns to the fiscal width
			// and leaves longer lines as they are.
			var totalFormated = Currency.ToString(Currency.Round(total, PriceType.Wholesale), PriceType.Wholesale);
			return (discount > 0
				? Percent.ToString(discount) + "  " + this.vatLabel + "  " + totalFormated
				: Percent.ToString(-discount) + "  " + this.tradeMarkupLabel + "  " + totalFormated)
			.PadLeft(this.Driver.FiscalTextCharsPerLine);
		}
		public virtual void PrintTotals(double total, double globalDiscount, Dictionary<long, double> taxGroups) {
			this.Driver.SetDoubleSize(this.Driver.Owner.DoubleTextWidth, true);
			// The total is printed double height next to the total label, then the user's
			// text size is restored.
			this.Driver.PrintPaddedLine(this.totalLabel, Currency.ToString(total, PriceType.Discount), '.');
			this.Driver.SetDoubleSize(this.Driver.Owner.DoubleTextWidth, this.Driver.Owner.DoubleTextHeight);

			var cur = Currency.Secondary;
			// Secondary amount and rate print only when a secondary currency exists and differs
			// from the default; both are right-aligned to TextCharsPerLine.
			if(cur != null && cur.Id != Currency.Default.Id)
			{
				string formatedTotal = ReceiptFormatter<T>.FormatSecondaryTotal(cur, total);
				string ratio = ReceiptFormatter<T>.FormatExchangeRate(cur);
				this.Driver.PrintFreeText(formatedTotal.PadLeft(this.Driver.TextCharsPerLine));
				this.Driver.PrintFreeText(ratio.PadLeft(this.Driver.TextCharsPerLine));
			}
			this.PrintVatSummary(taxGroups);
		}
		/// <summary>
		/// Divides by the rate: a total of 234 at rate 117 prints as 2, without symbols, followed
		/// by the currency name.
		/// </summary>
		private static string FormatSecondaryTotal(Currency currency, double total) => Currency.ToStringNoSymbols(total / currency.ExchangeRate, PriceType.Discount) + "  " + currency.Name;
		/// <summary>
		/// The invariant culture keeps the rate's decimal separator a dot whatever the locale.
		/// </summary>
		private static string FormatExchangeRate(Currency currency) => string.Format("{0} = {1} {2}", new object[]
		{
			currency.Name,
			currency.ExchangeRate.ToString(CultureInfo.InvariantCulture),
			Currency.Default.Name
		});
		protected void PrintVatSummary(Dictionary<long, double> taxGroups)
		{
			// Each tax-group id is resolved through VATGroup.Cache, and the pairs are ordered by
			// group code.
			List<KeyValuePair<VATGroup, double>> vatGroups = (from tGroup in taxGroups
														select new KeyValuePair<VATGroup, double>(VATGroup.Cache.GetById(tGroup.Key), tGroup.Value) into kvpVAT
														orderby kvpVAT.Key.Code
														select kvpVAT).ToList<KeyValuePair<VATGroup, double>>();
			// No tax groups means no summary and no paper feeds.
			if(vatGroups.Count == 0)
			{
				return;
			}
			this.Driver.PaperFeed();
			foreach(string text in this.BuildVatLines(vatGroups))
			{
				this.Driver.PrintFreeText(text);
			}
			this.Driver.PaperFeed();
		}
		protected virtual List<string> BuildVatLines(List<KeyValuePair<VATGroup, double>> kvpVATes)
		{
			List<string> list = new List<string>();
			double total = 0.0;
			foreach(KeyValuePair<VATGroup, double> keyValuePair in kvpVATes)
			{
				var groupLabel = keyValuePair.Key.Name + "  " + Percent.ToString(keyValuePair.Key.VatValue);
				var amountText = Currency.ToString(keyValuePair.Value, PriceType.Wholesale);
				// Name and rate are dot-padded so the amount ends at the non-fiscal width: with 32
				// characters and "12.00", the label is padded to 27.
				list.Add(groupLabel.PadRight(this.Driver.NonFiscalTextCharsPerLine - amountText.Length, '.') + amountText);
				total += keyValuePair.Value;
			}
			// The grand total line is added only for two or more groups; with one it would repeat
			// that group's amount.
			if(kvpVATes.Count > 1)
			{
				var text = Currency.ToString(total, PriceType.Wholesale);
				list.Add(totalLabel.PadRight(this.Driver.NonFiscalTextCharsPerLine - text.Length, '.') + text);
			}
			return list;
		}
		public virtual void PrintFooter(Warehouse.Business.Operations.Operation operationType) {
			string text = this.Driver.Owner.FooterText;
			// The footer prints centred only when set, and alignment stays centred afterwards.
			if(!string.IsNullOrEmpty(text))
			{
				this.Driver.SetAlignment(DriverBase.TextAlign.Center);
				this.Driver.PrintMarkupText(text);
			}
		}
		/// <summary>
		/// Always false here; subclasses can override.
		/// </summary>
		public virtual bool CanPrintDocument(Warehouse.Business.Documenting.DocumentBase financialEvent, int level) {
			return false;
		}
	}
}
