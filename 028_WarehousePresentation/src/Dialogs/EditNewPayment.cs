using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The payment window of an operation: its total, an amount for each payment type (the total
	/// at first in the type given, cash by default), the amount received and the change. On OK the
	/// amounts are the operation's paid payments, the change taken off them when it is returned,
	/// and what is not paid stays due. The payment widgets registered at
	/// /Warehouse/Presentation/PaymentWidget show their options below; GetSettings hands the
	/// payments and their choices to the page that saves the operation.
	/// </summary>
	public class EditNewPayment : EditNewPaymentBase
	{
		readonly Dialog dlgEditNewPayment = new Dialog { Name = "dlgEditNewPayment" };
		readonly Operation operation;
		readonly List<(PaymentType type, Entry amount)> amounts = new List<(PaymentType, Entry)> ();
		readonly List<IPaymentWidget> widgets = new List<IPaymentWidget> ();
		readonly Label lblTotalValue = new Label { Name = "lblTotalValue", Xalign = 1 };
		readonly Label lblReceivedValue = new Label { Name = "lblReceivedValue", Xalign = 1 };
		readonly Label lblChangeValue = new Label { Name = "lblChangeValue", Xalign = 1 };
		readonly CheckButton chkChangeIsReturned = new CheckButton (Translator.GetString ("Return the change")) { Name = "chkChangeIsReturned", Active = true };
		readonly CheckButton chkPrintCashReceipt = new CheckButton (Translator.GetString ("Print cash receipt")) { Name = "chkPrintCashReceipt", NoShowAll = true };
		long partnerId;

		public override Dialog DialogControl => dlgEditNewPayment;

		public bool ChangeIsReturned
		{
			get { return chkChangeIsReturned.Active; }
			set { chkChangeIsReturned.Active = value; }
		}

		public bool ChangeIsReturnedSensitive
		{
			set { chkChangeIsReturned.Sensitive = value; }
		}

		/// <summary>Offered when the operation allows a cash receipt and a cash receipt printer is connected.</summary>
		public bool PrintCashReceipt => chkPrintCashReceipt.Visible && chkPrintCashReceipt.Active;

		/// <summary>The payments entered, as the last OK made them.</summary>
		public BindList<Payment> OriginalPayments { get; } = new BindList<Payment> ();

		/// <summary>The type of the largest amount entered.</summary>
		public long PrimaryPaymentTypeId { get; private set; }

		public double Total => operation.TotalPlusVAT;

		public double TotalReceived => amounts.Sum (a => Amount (a.amount));

		/// <summary>Raised when a payment widget gave the operation another partner: its id and the partner.</summary>
		public event Action<long, Partner> PartnerChangedByPaymentWidget;

		public EditNewPayment (Operation operation, long? paymentTypeId = null)
		{
			this.operation = operation;
			partnerId = operation.PartnerId;
			PrimaryPaymentTypeId = paymentTypeId ?? 1;

			dlgEditNewPayment.Title = Translator.GetString ("Payment");
			var table = new Table (1, 2, false) { RowSpacing = 4, ColumnSpacing = 8, BorderWidth = 6 };
			AddRow (table, Translator.GetString ("Total:"), lblTotalValue);
			foreach (PaymentType type in PaymentType.GetAll ()) {
				var entry = new Entry { Name = "txtAmount" + type.Id, ActivatesDefault = true, Text = type.Id == PrimaryPaymentTypeId ? Currency.ToEditString (Total, PriceType.SaleTotal) : string.Empty };
				entry.Changed += (sender, e) => RefreshTotals ();
				amounts.Add ((type, entry));
				AddRow (table, type.Name, entry);
			}
			AddRow (table, Translator.GetString ("Received:"), lblReceivedValue);
			AddRow (table, Translator.GetString ("Change:"), lblChangeValue);
			dlgEditNewPayment.VBox.PackStart (table, false, true, 0);
			dlgEditNewPayment.VBox.PackStart (chkChangeIsReturned, false, true, 0);
			dlgEditNewPayment.VBox.PackStart (chkPrintCashReceipt, false, true, 0);
			dlgEditNewPayment.VBox.ShowAll ();
			chkPrintCashReceipt.Visible = operation.AllowCashReceipt && BusinessDomain.DeviceManager.CashReceiptPrinterConnected;

			// The add-ins' widgets are asked for only when the add-in engine runs, as the item editor does.
			foreach (IPaymentWidget widget in (AddinManager.IsInitialized ? AddinManager.GetExtensionObjects<IPaymentWidget> ("/Warehouse/Presentation/PaymentWidget") : new IPaymentWidget [0]).OrderBy (w => w.Order))
				try {
					widget.Initialize (operation);
					widget.OperationTotalChanged += Widget_OperationTotalChanged;
					dlgEditNewPayment.VBox.PackStart (widget.MainWidget, false, true, 0);
					dlgEditNewPayment.VBox.PackStart (widget.VisibilityWidget, false, true, 0);
					widgets.Add (widget);
				} catch (Exception ex) {
					ErrorHandling.LogException (ex);
				}

			dlgEditNewPayment.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel);
			dlgEditNewPayment.AddButton (Translator.GetString ("OK"), ResponseType.Ok);
			dlgEditNewPayment.DefaultResponse = ResponseType.Ok;
			RefreshTotals ();
			Initialize ();
		}

		static void AddRow (Table table, string caption, Widget value)
		{
			uint row = table.NRows++;
			table.Attach (new Label (caption) { Xalign = 0 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (value, 1, 2, row, row + 1);
		}

		static double Amount (Entry entry)
		{
			return Currency.TryParseExpression (entry.Text, out double value, PriceType.SaleTotal) ? value : 0;
		}

		void RefreshTotals ()
		{
			lblTotalValue.Text = Currency.ToString (Total, PriceType.SaleTotal);
			lblReceivedValue.Text = Currency.ToString (TotalReceived, PriceType.SaleTotal);
			lblChangeValue.Text = Currency.ToString (Math.Max (0, TotalReceived - Total), PriceType.SaleTotal);
		}

		void Widget_OperationTotalChanged ()
		{
			RefreshTotals ();
			if (operation.PartnerId == partnerId)
				return;

			partnerId = operation.PartnerId;
			PartnerChangedByPaymentWidget?.Invoke (partnerId, Partner.Cache.GetById (partnerId));
		}

		/// <summary>Asks again while an amount is no number or below zero, or too little is paid where a payment widget allows no part payment.</summary>
		public override ResponseType Run ()
		{
			while (true) {
				ResponseType response = base.Run ();
				if (response != ResponseType.Ok)
					return response;

				Entry wrong = amounts.Select (a => a.amount).FirstOrDefault (e => e.Text.Trim ().Length > 0 && (!Currency.TryParseExpression (e.Text, out double value, PriceType.SaleTotal) || value < 0));
				if (wrong != null)
					MessageError.ShowDialog (string.Format (Translator.GetString ("\"{0}\" is not a valid amount!"), wrong.Text), ErrorSeverity.Warning);
				else if (TotalReceived < Total && widgets.Any (w => !w.AllowPartiallyPaidSalesToBeSaved))
					MessageError.ShowDialog (Translator.GetString ("The whole amount must be paid!"), ErrorSeverity.Warning);
				else {
					MakePayments ();
					return response;
				}
			}
		}

		void MakePayments ()
		{
			OriginalPayments.Clear ();
			double change = ChangeIsReturned ? Math.Max (0, TotalReceived - Total) : 0;
			foreach (var (type, entry) in amounts.OrderBy (a => a.type.BaseType == BasePaymentType.Cash ? 0 : 1)) {
				double amount = Amount (entry), returned = Math.Min (amount, change);
				change -= returned;
				if (amount - returned > 0)
					OriginalPayments.Add (new Payment (operation, PaymentMode.Paid) { TypeId = (int) type.Id, Quantity = Currency.Round (amount - returned, PriceType.SaleTotal) });
			}
			if (OriginalPayments.Count > 0)
				PrimaryPaymentTypeId = OriginalPayments.OrderByDescending (p => p.Quantity).First ().TypeId;
		}

		/// <summary>The payments entered and the payment widgets' choices, for the page that saves the operation.</summary>
		public PaymentSettings GetSettings (WbpOperationBase page = null)
		{
			var settings = new PaymentSettings { Page = page };
			settings.Payments.AddRange (OriginalPayments);
			double due = Currency.Round (Total - TotalReceived, PriceType.SaleTotal);
			if (due > 0)
				settings.Payments.Add (new Payment (operation, PaymentMode.Due) { TypeId = (int) PrimaryPaymentTypeId, Quantity = due });
			foreach (IPaymentWidget widget in widgets)
				widget.PrepareSettings (settings);
			return settings;
		}
	}
}
