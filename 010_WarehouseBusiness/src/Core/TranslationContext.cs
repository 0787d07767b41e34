using System;
using System.Globalization;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// While it lives, <see cref="Translator"/> translates the texts asked for on this thread into
	/// the language it was made with (a kiosk guest's or a kitchen display's language, a document's
	/// localization); disposing it goes back to the language before it. Its constants are texts that
	/// several dialogs translate.
	/// </summary>
	public class TranslationContext : IDisposable
	{
		public const string Cancel = "Cancel";
		public const string AmountToPay = "Amount to pay";
		public const string PaymentCardSecure = "CardSecure payment";
		public const string CardSecurePaymentPromptTitle = "CardSecure card payment";
		public const string PDITimeoutExpired = "The payment terminal did not answer in time.";
		public const string PDIPaymentUnsuccessful = "The payment was not successful.";
		public const string ExternalPaymentHelp = "Card payments go through an external payment processor.";
		public const string ExternalPaymentGuide = "Install and set up {0} to take card payments.";
		public const string SeparateDownload = "(separate download)";
		public const string MerchandiseReplacement = "Merchandise replacement";
		public const string MerchandiseReplacementDialog = "Replace item";
		public const string MerchandiseReplacementSet = "Replace";
		public const string MerchandiseReplacementOld = "Item to replace";
		public const string MerchandiseReplacementNew = "Replacement item";
		public const string MerchandiseReplacementChange = "<->";
		public const string MerchandiseReplacementCode = "Code";
		public const string MerchandiseReplacementBarCode = "Barcode";
		public const string MerchandiseReplacementMUnit = "Measure";
		public const string MerchandiseReplacementDescription = "Description";
		public const string MerchandiseReplacementOperationCount = "Operations: {0}";
		public const string MerchandiseReplacementProgressTitle = "Replacing item";
		public const string MerchandiseReplacementProgressText = "Replacing the item in the operations...";
		public const string MerchandiseReplacementProgressCalculate = "Finding the operations with the item...";
		public const string MerchandiseReplacementProgressOperationsOfCount = "{0} of {1}";
		public const string MerchandiseReplacementProgressRetryTransactions = "Waiting for the running transactions...";
		public const string MerchandiseReplacementProgressRetryTransactionsTwo = "Replacing the item in the operations left...";
		public const string MerchandiseReplacementSwitchCompleteTitle = "Item replaced";
		public const string MerchandiseReplacementSwitchCompleteText = "The item was replaced. Delete item \"{0}\"?";
		public const string MerchandiseReplacementSwitchCompleteButton = "Delete";
		public const string MerchandiseReplacementFail = "The item could not be replaced.";
		public const string MerchandiseReplacementOperationConflict = "Recipe \"{0}\" makes \"{1}\" from \"{2}\": the items cannot be replaced.";
		public const string MerchandiseReplacementOperationConflictWitInversion = "Production {0} makes \"{1}\" from \"{2}\": the items cannot be replaced.";

		[ThreadStatic]
		private static ITranslationProvider current;
		private readonly ITranslationProvider previous;

		/// <summary>The provider of the innermost context living on this thread, if any.</summary>
		internal static ITranslationProvider Current => current;

		/// <param name="language">A culture name such as "de" or "pt_BR"; an empty or unknown one
		/// keeps the language in use.</param>
		public TranslationContext (string language)
		{
			previous = current;
			ITranslationProvider helper = Translator.GetHelper ();
			if (helper == null || string.IsNullOrEmpty (language))
				return;

			CultureInfo culture;
			try {
				culture = CultureInfo.GetCultureInfo (language.Replace ('_', '-'));
			} catch (CultureNotFoundException) {
				return;
			}

			var provider = (ITranslationProvider) Activator.CreateInstance (helper.GetType ());
			provider.Init (BusinessDomain.AppConfiguration?.LocalePackageFileName ?? DataHelper.ProductName, null, culture);
			current = provider;
		}

		public void Dispose ()
		{
			current = previous;
		}
	}
}
