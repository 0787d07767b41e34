/*
 * Exports the accounting documents selected by the filters as two semicolon-separated text files,
 * one for received and one for issued documents. Both files go in the folder of the chosen file
 * name. Export loads the data set, then streams each document group through Write (received) or
 * WriteIssued (issued). Each row gets a partner, amounts formatted with a comma decimal separator,
 * and a payment label. One row counter is shared across all groups and enforces the trial-license
 * row limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Exchange.Exchangers;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// Registers the class with Mono.Addins under the accounting export extension path.
	/// </summary>
	[Extension( "/Warehouse/Business/AccountingExport" )]
	class AccountingExporterBusinessNavigator : ExchangerBase, IAccountingExporter
	{
		/// <summary>
		/// Formats amounts with "N2" using a comma decimal separator and no grouping, so 1234.5
		/// becomes "1234,50" and its negation "-1234,50".
		/// </summary>
		private readonly NumberFormatInfo numberFormatProvider = new NumberFormatInfo
		{
			NumberDecimalSeparator = ",",
			NumberGroupSeparator = String.Empty
		};

		#region IDataExchanger members

		public override string ExchangeId
		{
			get { return "BIRT"; }
		}

		public override string ExchangeType
		{
			get { return "BIRT"; }
		}

		public override string[] FileMasks
		{
			get { return new[] { "*.tmp*" }; }
		}

		public override string DefaultFileExtension
		{
			// Reuses the single file mask, so the default extension is the literal "*.tmp*".
			get { return FileMasks[0]; }
		}

		public bool CanExportReceivedInvoices
		{
			get { return true; }
		}

		public bool CanExportReceivedCreditNotes
		{
			get { return true; }
		}

		public bool CanExportReceivedDebitNotes
		{
			get { return false; }
		}

		public bool CanExportCashFlowStatement
		{
			get { return false; }
		}

		public bool CanExportPayments
		{
			get { return false; }
		}

		public bool CanExportUninvoicedSales
		{
			get { return false; }
		}

		public bool UsesItemsGroupMapping
		{
			get { return false; }
		}

		public bool UsesAccountNumbers
		{
			get { return false; }
		}

		public string DefaultFileFormat
		{
			get { return "BIRT"; }
		}

		public IList<string> Versions
		{
			// Returns a new, empty list on every call.
			get { return new List<string>(); }
		}

		public override bool AllowExportedFileOpen
		{
			get { return false; }
		}

		/// <summary>
		/// Only the folder of settings.FileName is used; the two output names are fixed, and an
		/// existing file with either name is overwritten.
		/// </summary>
		public void Export( ExportSettings settings, AccountingFilters filters )
		{
			var set = new AccountingDataSet( filters );
			set.Load( true );

			DisplayLicenseLimitationWarning();

			bool itemLimitationExceeded = false;

			int itemCount = 0;

			// With no current consumer, or a consumer that is not Valid, the export runs under the
			// trial row limit.
			var currentConsumer = LicenseConsumer.Current;
			var trialLicense = currentConsumer == null || currentConsumer.Status != LicenseConsumerStatus.Valid;
			// Writes both files in the Windows-1251 Cyrillic code page.
			var encoding = Encoding.GetEncoding( 1251 );
			var directory = Path.GetDirectoryName( settings.FileName );
			var receivedFileName = Path.Combine( directory, "invoices_received.csv" );
			var issuedFileName = Path.Combine( directory, "invoices_issued.csv" );
			// Each flag turns true once its writer emits a row; it controls line breaks between
			// rows and whether the empty file is deleted afterwards.
			bool receivedResult = false, issuedResult = false;
			using ( var receivedInvoicesWriter = new StreamWriter( receivedFileName, false, encoding ) )
			{
				if ( filters.ExportReceivedInvoices )
				{
					foreach ( Invoice purchaseInvoice in set.ReceivedInvoices )
					{
						if ( trialLicense )
						{
							// The counter is shared by all four loops and increments before the
							// row is written. Ten rows pass in total, and the eleventh document
							// stops the export. Documents that Write later skips still use up a
							// slot.
							if ( itemCount++ >= 10 )
							{
								itemLimitationExceeded = true;
								break;
							}
						}

						var op = purchaseInvoice.GetOperation<Purchase, PurchaseDetail>();
						this.Write( purchaseInvoice, op, receivedInvoicesWriter, "Приход фактура", ref receivedResult );
					}
				}

				if ( filters.ExportReceivedCreditNotes && !itemLimitationExceeded )
				{
					foreach ( CreditNoteDocument purchaseCreditNote in set.ReceivedCreditNotes )
					{
						if ( trialLicense )
						{
							if ( itemCount++ >= 10 )
							{
								itemLimitationExceeded = true;
								break;
							}
						}

						var op = PurchaseReturn.GetById( purchaseCreditNote.OperationNumber );
						this.Write( purchaseCreditNote, op, receivedInvoicesWriter, "Приходно известие", ref receivedResult );
					}
				}
			}
			// Removes the file when no row was written, so an empty export leaves no file behind.
			if ( !receivedResult && File.Exists( receivedFileName ) )
			{
				File.Delete( receivedFileName );
			}
			using ( var issuedInvoicesWriter = new StreamWriter( issuedFileName, false, encoding ) )
			{
				// Each later group is skipped once the limit is hit, so the issued file may be
				// created and then deleted with no rows.
				if ( filters.ExportIssuedInvoices && !itemLimitationExceeded )
				{
					foreach ( Invoice saleInvoice in set.IssuedInvoices )
					{
						if ( trialLicense )
						{
							if ( itemCount++ >= 10 )
							{
								itemLimitationExceeded = true;
								break;
							}
						}

						var op = saleInvoice.GetOperation<Sale, SaleDetail>();
						this.WriteIssued( saleInvoice, op, issuedInvoicesWriter, "Приход фактура", ref issuedResult );
					}
				}

				if ( filters.ExportDebitNotes && !itemLimitationExceeded )
				{
					foreach ( DebitNoteDocument saleDebitNote in set.DebitNotes )
					{
						if ( trialLicense )
						{
							if ( itemCount++ >= 10 )
							{
								itemLimitationExceeded = true;
								break;
							}
						}

						var op = DebitNote.GetById( saleDebitNote.OperationNumber );
						this.WriteIssued( saleDebitNote, op, issuedInvoicesWriter, "Дебитно известие", ref issuedResult );
					}
				}

				if ( filters.ExportCreditNotes && !itemLimitationExceeded )
				{
					foreach ( CreditNoteDocument saleCreditNote in set.CreditNotes )
					{
						if ( trialLicense )
						{
							if ( itemCount++ >= 10 )
							{
								itemLimitationExceeded = true;
								break;
							}
						}

						var op = CreditNote.GetById( saleCreditNote.OperationNumber );
						this.WriteIssued( saleCreditNote, op, issuedInvoicesWriter, "Приходно известие", ref issuedResult );
					}
				}
			}
			if ( !issuedResult && File.Exists( issuedFileName ) )
			{
				File.Delete( issuedFileName );
			}
			// The exception is raised only after both files are closed, so the rows written so far
			// stay on disk.
			if ( itemLimitationExceeded )
			{
				throw new LicenseLimitationException( String.Format( Translator.GetString( "Вашата лицензия за ползване на {0} не дава възможност за големи масиви с данни. " +
																			 "Изнасянето на файл е ограничено до 10 обработени реда.", null ), DataHelper.ProductName ) + LicenseHelper.GetLicenseLimitationWarningAddon() );
			}
		}

		/// <summary>
		/// Builds one ten-field row: label, formatted number, date, Bulstat, name, tax number, net
		/// total, VAT, gross total and payment label. Rows are joined with ';' and do not escape a
		/// semicolon inside a field.
		/// </summary>
		private void Write( InvoiceBase invoice, Operation operation, StreamWriter sw, string type, ref bool hasItems )
		{
			// Documents whose operation could not be loaded are skipped without writing a row.
			if ( operation == null )
			{
				return;
			}

			var partners = Partner.Cache;
			// The invoice's own partner id takes precedence; the operation's partner is the
			// fallback.
			var partner = partners.GetById( invoice.PartnerId ?? operation.PartnerId );

			if ( partner == null )
			{
				return;
			}

			var items = new string[10];
			items[0] = type;
			items[1] = Operation.GetFormattedOperationNumber(invoice.Number);
			items[2] = invoice.Date.ToString( "dd.MM.yyyy" );
			items[3] = partner.Bulstat ?? string.Empty;
			items[4] = partner.Name ?? string.Empty;
			items[5] = PrepareTaxNumber( partner.TaxNumber );
			// Amounts are negated only for this label, so a credit note with Total 100 is written
			// as "-100,00".
			if ( type == "Приходно известие" )
			{
				items[6] = ( -1 * invoice.Total ).ToString( "N2", this.numberFormatProvider );
				items[7] = ( -1 * invoice.Vat ).ToString( "N2", this.numberFormatProvider );
				items[8] = ( -1 * invoice.TotalPlusVat ).ToString( "N2", this.numberFormatProvider );
			}
			else
			{
				items[6] = invoice.Total.ToString( "N2", this.numberFormatProvider );
				items[7] = invoice.Vat.ToString( "N2", this.numberFormatProvider );
				items[8] = invoice.TotalPlusVat.ToString( "N2", this.numberFormatProvider );
			}
			var paymentType = PaymentType.Cache.GetById( invoice.PaymentMethod );
			items[9] = PaymentMethod( paymentType );
			// The line break goes before every row except the first, so the file never ends with a
			// newline.
			if ( hasItems )
			{
				sw.WriteLine();
			}
			sw.Write( String.Join( ";", items ) );
			hasItems = true;
		}

		/// <summary>
		/// Same as Write except that the payment label comes from PaymentMethod2, which
		/// distinguishes direct debit.
		/// </summary>
		private void WriteIssued( InvoiceBase invoice, Operation operation, StreamWriter sw, string type, ref bool hasItems )
		{
			if ( operation == null )
			{
				return;
			}

			var partners = Partner.Cache;
			var partner = partners.GetById( invoice.PartnerId ?? operation.PartnerId );

			if ( partner == null )
			{
				return;
			}

			var items = new string[10];
			items[0] = type;
			items[1] = Operation.GetFormattedOperationNumber(invoice.Number);
			items[2] = invoice.Date.ToString( "dd.MM.yyyy" );
			items[3] = partner.Bulstat ?? string.Empty;
			items[4] = partner.Name ?? string.Empty;
			items[5] = PrepareTaxNumber( partner.TaxNumber );
			if ( type == "Приходно известие" )
			{
				items[6] = ( -1 * invoice.Total ).ToString( "N2", this.numberFormatProvider );
				items[7] = ( -1 * invoice.Vat ).ToString( "N2", this.numberFormatProvider );
				items[8] = ( -1 * invoice.TotalPlusVat ).ToString( "N2", this.numberFormatProvider );
			}
			else
			{
				items[6] = invoice.Total.ToString( "N2", this.numberFormatProvider );
				items[7] = invoice.Vat.ToString( "N2", this.numberFormatProvider );
				items[8] = invoice.TotalPlusVat.ToString( "N2", this.numberFormatProvider );
			}
			var paymentType = PaymentType.Cache.GetById( invoice.PaymentMethod );
			items[9] = PaymentMethod2( paymentType );
			if ( hasItems )
			{
				sw.WriteLine();
			}
			sw.Write( String.Join( ";", items ) );
			hasItems = true;
		}

		/// <summary>
		/// Returns empty for null, empty or whitespace-only input. Otherwise it filters the number
		/// with a predicate that rejects whitespace characters.
		/// </summary>
		private static string PrepareTaxNumber( string number )
		{
			if ( string.IsNullOrWhiteSpace( number ) )
			{
				return string.Empty;
			}
			string normalizeNumber = Str.Filter( number, c => !char.IsWhiteSpace( c ) );
			return normalizeNumber;
		}

		/// <summary>
		/// A missing payment type and a Cash base type share one label; every other base type gets
		/// the bank-transfer label.
		/// </summary>
		private static string PaymentMethod( PaymentType type )
		{
			if ( type == null )
			{
				return "В брой";
			}

			if ( type.BaseType == BasePaymentType.Cash )
			{
				return "В брой";
			}
			return "По банков път";
		}

		/// <summary>
		/// Maps Cash, WireTransfer and DirectDebit to their own labels. A missing type or any other
		/// base type falls back to the cash label.
		/// </summary>
		private static string PaymentMethod2( PaymentType type )
		{
			if ( type == null )
			{
				return "В брой";
			}

			switch ( type.BaseType )
			{
				case BasePaymentType.Cash:
					return "В брой";
				case BasePaymentType.WireTransfer:
					return "По банков път";
				case BasePaymentType.DirectDebit:
					return "По сметка клиент";
				default:
					return "В брой";
			}
		}
		#endregion
	}
}
