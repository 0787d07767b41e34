/*
 * Prints receipts as plain text on an ESC/POS printer and runs a fiscal-style receipt flow in
 * software, with no device-side fiscal memory. The constructor loads translated labels and payment
 * names, and Connect stores the cash drawer, header, footer and total-only settings. OpenFiscal
 * clears the running state. Each AddItem prints a line and adds to _fiscalTotal. The first Payment
 * prints the total, and every Payment records an amount. CloseFiscal prints change and the footer,
 * then feeds and cuts. Most configuration, query and memory-report members throw
 * NotSupportedException, while X and Z reports are handed to ZReportPrinter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware.Obrarix
{
	public abstract class EscPOSTextPrinerBase<TCon> : EscPOSPrinter<TCon>, ICashReceiptPrinterController where TCon : DeviceConnector, new()
	{
		/// <summary>
		/// The labels and payment names are read once into readonly fields, so they keep the
		/// language that was active when the printer object was built.
		/// </summary>
		internal EscPOSTextPrinerBase()
		{
			_txtFiscalTitle = Translator.GetString("text date and time align");
			_txtTotals = Translator.GetString("text totals");
			_paymentInfo = Warehouse.Business.Entities.PaymentType.GetAllBaseTypePairsWithAdvance();
			_txtChange = Translator.GetString("text change align");
			_txtDisc = Translator.GetString("text item discount");
			_txtMarkup = Translator.GetString("text item markup");
		}

		#region ICashReceiptPrinterController
		/// <summary>
		/// The set is built on first access and cached in _supportedCommands, so every later call
		/// returns that same instance.
		/// </summary>
		public override HashSet<DeviceCommands> SupportedCommands
		{
			get
			{
				return _supportedCommands ?? (_supportedCommands = new HashSet<DeviceCommands>
				{
                    DeviceCommands.ReceiptOpenNonFiscal,
                    DeviceCommands.ReceiptPrintTextNonFiscal,
                    DeviceCommands.ReceiptAddItemNonFiscal,
                    DeviceCommands.ReceiptCloseNonFiscal,
                    DeviceCommands.ReceiptCashOperNonFiscal,
                    DeviceCommands.ReceiptOpenFiscal,
                    DeviceCommands.ReceiptAddItemFiscal,
                    DeviceCommands.ReceiptPaymentFiscal,
                    DeviceCommands.ReceiptCloseFiscal,
                    DeviceCommands.ReceiptCancelFiscal,
                    DeviceCommands.ReceiptPrintTextFiscal,
                    DeviceCommands.DailyXReportFiscal,
                    DeviceCommands.DailyZReportFiscal,
                    DeviceCommands.PrinterPaperFeed
                });
			}
		}

		/// <summary>
		/// Both widths come from the one value set by SetTextCharsPerLine, so fiscal and non-fiscal
		/// text wrap at the same column.
		/// </summary>
		public int NonFiscalTextCharsPerLine
		{
			get { return textCharsPerLine; }
		}

		public int FiscalTextCharsPerLine 
		{
			get { return textCharsPerLine; }
		}

		public FiscalPrinterTaxGroup DefaultTaxGroup
		{
			get { return FiscalPrinterTaxGroup.None; }
		}

		public bool PrintTotalOnly 
		{
			get { return _hasTotalOnly; }
		}

		/// <summary>
		/// Unboxing a missing parameter to bool throws. When Owner is null, header and footer stay
		/// null, and the printing paths skip them through their IsNullOrEmpty checks. Line width
		/// and blank lines before the cut are not set here; they come from SetTextCharsPerLine and
		/// SetBlankLinesBeforeCut.
		/// </summary>
		public override void Connect(ConnectParametersCollection parameters)
		{
			Initialize();
			_hasCashDrawer = (bool) parameters[ConnectParameters.IsCashBoxConnected];
			_cashDrawerCode = (string) parameters[ConnectParameters.OpenCashDrawerCommand];
			_txtFiscalAlign = Owner?.HeaderText;
			_txtFiscalFooter = Owner?.FooterText;
			_hasTotalOnly = (bool) parameters[ConnectParameters.PrintTotalOnly];
		}

		public override void Disconnect()
		{
		}

		protected void SetTextCharsPerLine(ConnectParametersCollection parameters)
		{
			textCharsPerLine = (int)parameters[ConnectParameters.TextCharsPerLine];
		}

		protected void SetBlankLinesBeforeCut(ConnectParametersCollection parameters)
		{
			_blankLines = (int) parameters[ConnectParameters.LinesToFeedBeforeCut];
		}

        /// <summary>
        /// This member and the similar ones that follow throw NotSupportedException, which matches
        /// their absence from SupportedCommands.
        /// </summary>
        public void SetDateTime(DateTime date)
        {
            throw new NotSupportedException();
        }
		public void SyncDate()
		{
			throw new NotSupportedException();
		}

		public void SyncTime()
		{
			throw new NotSupportedException();
		}

		public void SetVATRates(double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF)
		{
			throw new NotSupportedException();
		}

		public void SetFooterText(int line, string text)
		{
			throw new NotSupportedException();
		}

		public void SetPrintingOptions(bool headerNewLine, bool vatNewLine, bool footerNewLine, bool totalSeparator)
		{
			throw new NotSupportedException();
		}

		public void SetGraphicalLogo(bool enable)
		{
			throw new NotSupportedException();
		}

		public void SetAutoPaperCut(bool enable)
		{
			throw new NotSupportedException();
		}

		public void SetZeroRegisterPrint(bool enable)
		{
			throw new NotSupportedException();
		}

		public void SetJournalPrintSpeed(int eco, int normal)
		{
			throw new NotSupportedException();
		}

		public void SetReceiptEndFeed(int mm)
		{
			throw new NotSupportedException();
		}

		public void SetBufferedPrint(bool enable)
		{
			throw new NotSupportedException();
		}

		public void SetPrintContrast(int contrast)
		{
			throw new NotSupportedException();
		}

		public void SetBarcodeHeight(int height)
		{
			throw new NotSupportedException();
		}

		public void GetHeaderText(int line, out string text)
		{
			throw new NotSupportedException();
		}

		public void GetFooterText(int line, out string text)
		{
			throw new NotSupportedException();
		}

		public void GetPrintingOptions(out bool headerNewLine, out bool vatNewLine, out bool footerNewLine, out bool totalSeparator)
		{
			throw new NotSupportedException();
		}

		public void GetGraphicalLogo(out bool enable)
		{
			throw new NotSupportedException();
		}

		public void GetAutoPaperCut(out bool enable)
		{
			throw new NotSupportedException();
		}

		public void GetZeroRegisterPrint(out bool enable)
		{
			throw new NotSupportedException();
		}

		public void GetJournalPrintSpeed(out int eco, out int normal)
		{
			throw new NotSupportedException();
		}

		public void GetReceiptEndFeed(out int mm)
		{
			throw new NotSupportedException();
		}

		public void GetBufferedPrint(out bool enable)
		{
			throw new NotSupportedException();
		}

		public void GetPrintContrast(out int contrast)
		{
			throw new NotSupportedException();
		}

		public void GetBarcodeHeight(out int height)
		{
			throw new NotSupportedException();
		}

		public void SetGraphicalLogoBitmap(string bitmapFile)
		{
			throw new NotSupportedException();
		}

		public void SetTextField(int field, string value)
		{
			throw new NotSupportedException();
		}

		public void GetTextField(int field, out string value)
		{
			throw new NotSupportedException();
		}

		public void SetPaymentName(BasePaymentType method, string value)
		{
			throw new NotSupportedException();
		}

		public void GetPaymentName(BasePaymentType method, out string value)
		{
			throw new NotSupportedException();
		}

		public void SetReceiptCode(string code)
		{
			throw new NotSupportedException();
		}

		public void SetOperator(string @operator)
		{
			throw new NotSupportedException();
		}

		public void SetPartner(Partner partner)
		{
			throw new NotSupportedException();
		}

		public void SetLocation(string location)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sends a three-byte command whose last byte is 1 for Center and 2 for Right; Left and any
		/// other value send 0.
		/// </summary>
		private void SetAlignment(TextAlign align)
		{
			switch (align)
			{
				case TextAlign.Center:
					SendMessage(new byte[] { 0x1B, 0x61, 1 });
					break;
				case TextAlign.Right:
					SendMessage(new byte[] { 0x1B, 0x61, 2 });
					break;
				default:
					SendMessage(new byte[] { 0x1B, 0x61, 0 });
					break;
			}
		}

		/// <summary>
		/// The mode byte is a sum: big adds 32 and strong adds 16, so both give 48 and neither
		/// gives 0, which clears both styles.
		/// </summary>
		private void SetPrintMode(bool big, bool strong)
		{
			byte mode = 0;
			if (big)
				mode += 32;
			if (strong)
				mode += 16;
			SendMessage(new byte[] {0x1B, 33, mode});
		}

		private void PrintFreeNameAmount(string name, string amount, char pad)
		{
			PrintFreeNameAmount(name, amount, pad, textCharsPerLine);
		}

		/// <summary>
		/// Right-aligns the amount by padding the name up to width minus the amount's length. For
		/// example, width 32, name "Total" and amount "12.50" give "Total" plus 22 pad characters
		/// and the amount, 32 in all. PadRight never truncates, so a longer name overruns the
		/// width, and an amount longer than the width makes PadRight throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void PrintFreeNameAmount(string name, string amount, char pad, int width)
		{
			PrintFreeText(name.PadRight(width - amount.Length, pad) + amount);
		}

		public void OpenNonFiscal(bool isKitchenReceipt)
		{
		}

		/// <summary>
		/// Prints the title bold and centred, then the header if there is one, then the date padded
		/// so that the time ends at the right edge.
		/// </summary>
		public void PrintTitleNonFiscal(string text)
		{
			SetAlignment(TextAlign.Center);
			SetPrintMode(false, true);
			PrintFreeText(text);
			if(!string.IsNullOrEmpty(_txtFiscalAlign))
				PrintTextFreeOrFiscal(_txtFiscalAlign);
			SetPrintMode(false, false);

			SetAlignment(TextAlign.Left);
			string dateText = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
			string timeText = BusinessDomain.Now.ToString("HH:mm:ss");
			PrintFreeText(dateText.PadRight(base.TextCharsPerLine - timeText.Length) + timeText);
		}

		public void PrintTextNonFiscal(string text)
		{
			PrintFreeText(DriverBase.GetAlignedString(text, textCharsPerLine, TextAlign.Left));
		}

		/// <summary>
		/// An empty separator is rejected because appending it would never lengthen the builder,
		/// and the padding loop would not end.
		/// </summary>
		public virtual void PrintKeyValueNonFiscal(string key, string value, string separator)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (value == null)
				throw new ArgumentNullException("value");
			if (separator == null)
				throw new ArgumentNullException("separator");
			if (string.IsNullOrEmpty(separator))
				throw new ArgumentException("separator");

			// A key of "-" prints just the dash and ignores the value.
			if (key == "-")
			{
				PrintTextNonFiscal("-");
				return;
			}

			if (key.Length + value.Length >= textCharsPerLine)
			{
				PrintTextNonFiscal((key + value).Trim(textCharsPerLine));
				return;
			}

			// For example, width 32 and value "3 pcs" give L = 27, so the key is padded with the
			// separator to 27 characters. A multi-character separator can push the text past L, so
			// it goes through Trim(L) before the value is appended.
			var L = textCharsPerLine - value.Length;
			var sb = new StringBuilder(key);
			while (sb.Length < L)
				sb.Append(separator);
			PrintTextNonFiscal(sb.ToString().Trim(L) + value);
		}

		/// <summary>
		/// Only the name, the rounded quantity and the unit are printed; price, VAT and tax group
		/// are ignored. A null name becomes empty, and each modifier prints on its own line
		/// indented two spaces.
		/// </summary>
		public void AddItemNonFiscal(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, long itemGroupId, FiscalPrinterTaxGroup taxGroup, string[] modifiers)
		{
			PrintKeyValueNonFiscal(itemName ?? string.Empty, string.Format("{0} {1}", Quantity.ToString(Quantity.Round(quantity)), measUnit), " ");
			if (modifiers != null)
				foreach (string m in modifiers)
					PrintTextNonFiscal("  " + m);
		}

		public void AddModifiedItemNonFiscal(string itemCode, string itemName, double oldQuantity, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup, string[] oldModifiers, string[] modifiers)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Prints the footer centred, restores plain left-aligned text, feeds _blankLines lines
		/// (none if zero or less) and cuts. OpenNonFiscal prints nothing, so the receipt starts
		/// with whatever the caller sends next.
		/// </summary>
		public void CloseNonFiscal()
		{
			SetAlignment(TextAlign.Center);
			if(!string.IsNullOrEmpty(_txtFiscalFooter))
				PrintTextFreeOrFiscal(_txtFiscalFooter);
			SetPrintMode(false, false);
			SetAlignment(TextAlign.Left);

			if (_blankLines > 0)
				PaperFeed(_blankLines);
			PaperCut();
		}

		public void InitFiscal(int commentsCnt, int itemsCnt, int discountedItemsCnt, int paymentsCnt)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Must run before items are added. It clears the payment list, without which AddItem
		/// refuses to add items, and it zeroes the item count and total left from the previous
		/// receipt.
		/// </summary>
		public void OpenFiscal()
		{
			SetAlignment(TextAlign.Center);
			SetPrintMode(false, true);
			PrintFreeText(_txtFiscalTitle);
			if (!string.IsNullOrEmpty(_txtFiscalAlign))
				PrintTextFreeOrFiscal(_txtFiscalAlign);
			SetPrintMode(false, false);

			SetAlignment(TextAlign.Left);
			string dateText = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
			string timeText = BusinessDomain.Now.ToString("HH:mm:ss");
			PrintFreeText(dateText.PadRight(base.TextCharsPerLine - timeText.Length) + timeText);
			PaperFeed();

			items = 0;
			_fiscalTotal = 0;
			_paymentInfoTaxes.Clear();
		}

		/// <summary>
		/// Splits the text at runs of underscores, and the length of each run styles the text
		/// before it: one underscore means Center, two mean Left, three mean Right. For example,
		/// "AB__CD" yields "AB" as Left and "CD" as None. A run that sits at the very end of the
		/// text is read one underscore at a time as Center markers.
		/// </summary>
		private void PrintTextFreeOrFiscal(string s)
		{
			List<KeyValuePair<AlignType, string>> list = new List<KeyValuePair<AlignType, string>>();

			while (s.Length > 0)
			{
				AlignType alt = AlignType.None;
				int n = s.IndexOf('_');
				if (n >= 0)
				{
					alt = AlignType.Center;
					if (n < s.Length - 2 && s[n + 1] == '_')
					{
						alt = AlignType.Left;

						if (n < s.Length - 3 && s[n + 2] == '_')
							alt = AlignType.Right;
					}
				}
				else
				{
					n = s.Length;
				}

				list.Add(new KeyValuePair<AlignType, string>(alt, s.Substring(0, n)));
				// Skips as many characters as the enum value, which is the length of the marker
				// run; for None, n equals the length and the rest of the text is consumed.
				s = s.Substring(n + (int)alt);
			}

			AlignType prev = AlignType.None;
			foreach (KeyValuePair<AlignType, string> pair in list)
			{
				// If a segment has the same style as the one before it, it falls back to None. For
				// example, in "A_B_C_" the text A is Center, B is plain, and C is Center again.
				AlignType cur = prev == pair.Key ? AlignType.None : pair.Key;
				prev = cur;

				// Center maps to big, Left to strong, Right to big and strong, and None to plain.
				SetPrintMode((cur == AlignType.Right || cur == AlignType.Center), (cur == AlignType.Right || cur == AlignType.Left));

				// Each word separated by spaces or tabs is sent through its own PrintFreeText
				// call.
				string[] ss = pair.Value.Split(new[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string v in ss)
				{
					PrintFreeText(v);
				}
			}
		}

		/// <summary>
		/// Once any payment is recorded, items are refused with a hardware error. That list is
		/// cleared only by OpenFiscal or CancelFiscalOperation.
		/// </summary>
		public virtual void AddItem(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
		{
			if (_paymentInfoTaxes.Count > 0)
			{
				lastErrorState.SetError("All items should be sent before payment.");
				throw new HardwareErrorException(lastErrorState);
			}

			price = Currency.Round(price, PriceType.Sale);
			quantity = Quantity.Round(quantity);
			itemName = itemName.Trim(textCharsPerLine);
			var quantityString = Quantity.ToString(quantity);
			var priceString = Currency.ToString(price, PriceType.Sale);
			var amountString = Currency.ToString(quantity * price, PriceType.Sale);


			// Right-hand text is tried in shrinking forms until it fits the width: quantity, unit
			// and price; then quantity and price; then quantity, unit and amount; then the amount
			// alone.
			string t = string.Format("{0} x {1} x {2}", quantityString, measUnit, priceString, amountString);
			if (t.Length > textCharsPerLine)
			{
				t = string.Format("{0} x {1}", quantityString, priceString, amountString);
				if (t.Length > textCharsPerLine)
				{
					t = string.Format("{0} {1}: {2}", quantityString, measUnit, amountString);
					if (t.Length > textCharsPerLine)
					{
						t = string.Format("{0}", amountString);
					}
				}
			}

			// For example, at width 32 the name "Milk" with "2 x l x 1.50" (12 characters) fits,
			// because 4+12+1 = 17 ≤ 32, so the name is padded to 20 and the text follows. A name
			// that does not fit gets its own line, and the text is right-aligned on the next.
			if (itemName.Length + t.Length + 1 <= textCharsPerLine)
			{
				PrintFreeText(itemName.PadRight(textCharsPerLine - t.Length) + t);
			}
			else
			{
				PrintFreeText(itemName);
				PrintFreeText(t.PadLeft(textCharsPerLine));
			}

			double amt;
			// For example, price 10, quantity 2 and extraPercent -10 give amt = -2, printed as a
			// 10% discount line. The total then grows by 20 - 2 = 18. A positive percentage is
			// labelled as markup.
			if (extraPercent != 0 && price > 0)
			{
				amt = price * extraPercent / 100 * quantity;
				var value = Currency.Round(amt, PriceType.Sale);
				string extraMsg = extraPercent > 0
									  ? string.Format("{0} {1}: {2}", Percent.ToString(extraPercent), _txtMarkup, Currency.ToString(value, PriceType.Sale))
									  : string.Format("{0} {1}: {2}", Percent.ToString(-extraPercent), _txtDisc, Currency.ToString(value, PriceType.Sale));
				PrintFreeText(DriverBase.GetAlignedString(extraMsg, textCharsPerLine, TextAlign.Right));
			} else
			{
				amt = 0;
			}

			// The total is rounded after each item, with the unrounded markup or discount added
			// first.
			_fiscalTotal = Currency.Round(_fiscalTotal + (price * quantity) + amt, PriceType.Sale);
			items++;
		}

		public void SubTotal(bool print, bool display, double discount)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Only the first payment, when the list is still empty, prints the bold totals line dotted
		/// out to the line width. Later payments only add their own lines.
		/// </summary>
		public void Payment(double amountPaid, BasePaymentType paymentMethod, long paymentId = 0)
		{
			if (_paymentInfoTaxes.Count == 0)
			{
				PaperFeed();
				SetPrintMode(false, true);
				PrintFreeNameAmount(_txtTotals, Currency.ToString(_fiscalTotal, PriceType.Sale), '.', textCharsPerLine);
				SetPrintMode(false, false);
			}

			if (items == 0)
			{
				lastErrorState.SetError("All items should be sent before payment.");
				throw new HardwareErrorException(lastErrorState);
			}

			amountPaid = Currency.Round(amountPaid, PriceType.Sale);
			// The payment name is looked up by the payment type's integer value. With no match no
			// line is printed, but the amount is still recorded.
			foreach (KeyValuePair<int, string> p in _paymentInfo)
			{
				if (p.Key == (int)paymentMethod)
				{
					PrintFreeNameAmount(p.Value, Currency.ToString(amountPaid, PriceType.Sale), ' ');
					break;
				}
			}
			_paymentInfoTaxes.Add(new KeyValuePair<BasePaymentType, double>(paymentMethod, amountPaid));
		}

		/// <summary>
		/// For example, a total of 18 paid with 20 prints change of 2. An exact match prints no
		/// change line. The message is always empty, and the payment list is not cleared here, so
		/// OpenFiscal must run before the next receipt.
		/// </summary>
		public void CloseFiscal(out string message)
		{
			message = string.Empty;
			var t = _paymentInfoTaxes.Sum(p => p.Value);
			if (!t.IsEqualTo(_fiscalTotal))
			{
				PrintFreeNameAmount(_txtChange, Currency.ToString(t - _fiscalTotal, PriceType.Sale), ' ');
			}

			if (!string.IsNullOrEmpty(_txtFiscalFooter))
			{
				SetAlignment(TextAlign.Center);
				PrintTextFreeOrFiscal(_txtFiscalFooter);
			}
			SetPrintMode(false, false);
			SetAlignment(TextAlign.Left);

			if (_blankLines > 0)
				PaperFeed(_blankLines);
			PaperCut();
		}

		/// <summary>
		/// Resets the receipt state, restores plain left text, feeds and cuts. It always reports
		/// the receipt as annulled.
		/// </summary>
		public void CancelFiscalOperation(out bool annulled)
		{
			items = 0;
			_fiscalTotal = 0;
			_paymentInfoTaxes.Clear();
			SetPrintMode(false, false);
			SetAlignment(TextAlign.Left);
			if (_blankLines > 0)
				PaperFeed(_blankLines);
			PaperCut();
			annulled = true;
		}

		/// <summary>
		/// Alignment is done by padding the text to the line width, not with the printer's
		/// alignment command.
		/// </summary>
		public void PrintTextFiscal(string text, TextAlign align)
		{
			PrintFreeText(DriverBase.GetAlignedString(text, textCharsPerLine, align));
		}

		public void PrintDuplicate()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Calls the one-line feed once per line, so zero or a negative count feeds nothing.
		/// </summary>
		public void PaperFeed(int lines)
		{
			for (int n = 0; n < lines; n++)
			{
				PaperFeed();
			}
		}

		public void PrintBarcode(BarcodeType type, string data, bool printText)
		{
			throw new NotSupportedException();
		}

		public void PrintSignature(SaleSignature signature)
		{
			PrintTextFiscal(Translator.GetString("Signature by bank:"), TextAlign.Center);
			// The width is rounded down to a multiple of 7, so 32 characters become 28.
			var width = FiscalTextCharsPerLine / 7 * 7;

			var w = signature.InternalInfo.WrapLines(width, 10);
			foreach (string l in w)
			{
				PrintTextFiscal(l, TextAlign.Left);
			}

			PrintTextFiscal(Translator.GetString("Signature by customer:"), TextAlign.Center);
			w = signature.ReceiptInfo.WrapLines(width, 10);
			foreach (string l in w)
			{
				PrintTextFiscal(l, TextAlign.Left);
			}

			PrintTextFiscal(Translator.GetString("Device ID:"), TextAlign.Center);
			w = signature.DeviceId.WrapLines(width, 10);
			foreach (string l in w)
			{
				PrintTextFiscal(l, TextAlign.Left);
			}
		}

		public void SetPrintFonts(bool bigFont, bool economicalMode)
		{
			throw new NotSupportedException();
		}

		public void GetFiscalReceiptStatus(bool includePaid, out bool fiscalOpened, out int lineCount, out double amount, out double paid)
		{
			throw new NotSupportedException();
		}

		public void GetDiagnosticInfo(bool calculateCRC, out string firmwareVer, out DateTime firmwareDate, out string firmwareCRC, out int country, out string fpSerial)
		{
			throw new NotSupportedException();
		}

		public void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> vatRates)
		{
			throw new NotSupportedException();
		}

		public void GetTaxNumber(out string taxNumber)
		{
			throw new NotSupportedException();
		}

		public void GetLastDocumentNumber(out string docNumber)
		{
			throw new NotSupportedException();
		}

		public void GetConstants(out Dictionary<string, string> consts)
		{
			throw new NotSupportedException();
		}

		public void GetDateTime(out DateTime printerDateTime)
		{
			throw new NotSupportedException();
		}

		public void GetMeasuringUnits(out Dictionary<int, string> units)
		{
			throw new NotSupportedException();
		}

		public void GetSerialNumbers(out string fpSerial, out string fiscalMemSerial)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// X and Z differ only in the title and the flag passed to ZReportPrinter, which is false
		/// here and true for Z. resetOperations is ignored, and the outputs are always an empty
		/// closure and an empty dictionary.
		/// </summary>
		public void DailyXReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
		{
			ZReportPrinter.PrintZReport(this, Translator.GetString("X report"), false);
			closure = string.Empty;
			amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
		}

		public void DailyZReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
		{
			ZReportPrinter.PrintZReport(this, Translator.GetString("Z report"), true);
			closure = string.Empty;
			amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
		}

		public void DailyEJReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
		{
			throw new NotSupportedException();
		}

		public void DetailFMReportByNumbers(int start, int end)
		{
			throw new NotSupportedException();
		}

		public void ShortFMReportByNumbers(int start, int end)
		{
			throw new NotSupportedException();
		}

		public void DetailFMReportByDates(DateTime start, DateTime end)
		{
			throw new NotSupportedException();
		}

		public void ShortFMReportByDates(DateTime start, DateTime end)
		{
			throw new NotSupportedException();
		}

		public void OperatorsReport()
		{
			throw new NotSupportedException();
		}

		public void RAMResetsReport()
		{
			throw new NotSupportedException();
		}

		public void VATRateChangesReport()
		{
			throw new NotSupportedException();
		}

		public void RegisterCashExtended(double amount, string cashDescription, string reason)
		{
			throw new NotSupportedException();
		}

		public void OpenCashDrawer()
		{
			// Does nothing without a drawer or a command string.
			if (!_hasCashDrawer || string.IsNullOrWhiteSpace(_cashDrawerCode))
				return;

			var l = new List<byte>();
			// The command is a comma-separated list of decimal bytes. Entries that don't parse as
			// a byte are dropped, so "1, 2,x,300" sends just 1 and 2.
			foreach (string s in _cashDrawerCode.Split(','))
			{
				byte b;
				if (byte.TryParse(s, out b))
					l.Add(b);
			}

			SendMessage(l.ToArray());
		}
		#endregion

		public bool TryPrintFormObject(DocumentBase formObject)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Forwards to RegisterCashExtended, which throws NotSupportedException, so this call
		/// throws too.
		/// </summary>
		public void RegisterCash(double amount) => RegisterCashExtended(amount, null, null);

		public void OpenFiscalUSNSale(string uniqueSaleNumber) => throw new NotSupportedException();

		public void OpenFiscalUSNReturn(string uniqueSaleNumber, string documentNumber, DateTime documentDate, string fiscalMemoryNumber) => throw new NotSupportedException();

		public void OpenFiscalUSNAnnul(string uniqueSaleNumber, string documentNumber, DateTime documentDate, string fiscalMemoryNumber) => throw new NotSupportedException();

		/// <summary>
		/// Each value also counts the marker underscores that PrintTextFreeOrFiscal skips, so the
		/// numbers and their order must stay as they are.
		/// </summary>
		private enum AlignType
		{
			None = 0,
			Center = 1,
			Left = 2,
			Right = 3
		}

		private readonly string _txtFiscalTitle;
		private readonly string _txtTotals;
		private readonly string _txtChange;
		private readonly string _txtDisc;
		private readonly string _txtMarkup;
		/// <summary>
		/// Pairs each base payment type, as an integer, with its display name; Payment searches it.
		/// </summary>
		private readonly KeyValuePair<int, string>[] _paymentInfo;
		/// <summary>
		/// Payments of the current receipt. A non-empty list marks that the payment phase has begun
		/// and that the totals line has been printed.
		/// </summary>
		private readonly List<KeyValuePair<BasePaymentType, double>> _paymentInfoTaxes =
			new List<KeyValuePair<BasePaymentType, double>>();
		protected int items;
		/// <summary>
		/// Running receipt total, rounded after each item, compared with the payment sum in
		/// CloseFiscal.
		/// </summary>
		private double _fiscalTotal;
		private int _blankLines;
		private bool _hasCashDrawer;
		private string _cashDrawerCode;
		private string _txtFiscalAlign;
		private string _txtFiscalFooter;
		private bool _hasTotalOnly;
		private HashSet<DeviceCommands> _supportedCommands;
	}
}
