using Warehouse.Business.Payments;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A payment processor set up by the user: its type (one of the processors at
	/// /Warehouse/Business/PaymentProcessor), the payment types it handles and the settings it is
	/// connected with.
	/// </summary>
	public class PaymentProcessor : IIdentifiableEntity
	{
		/// <summary>The type name of the myPOS terminal.</summary>
		public const string PaymentDeviceASM20 = "ASM20";

		public enum ValidationCodes
		{
			NoName,
			InvalidType,
			NoPaymentType,
			NoMerchantId,
			NoMerchantKey,
			NoLocationId,
			NoTerminalId,
			NoEndpointUrl,
			NoCommunicationKey,
			NoCommunicationSecret,
			NoSerialPort
		}

		private static readonly EntityTable<PaymentProcessor> table = new EntityTable<PaymentProcessor> ("paymentprocessors",
			"Name", "Enabled", "TypeName", "DisplayTypeName", "PaymentTypes", "SerialPort", "BaudRate", "EndpointUrl", "MerchantId",
			"MerchantKey", "LocationId", "CommunicationKey", "CommunicationSecret", "TerminalId", "PrintReceipts",
			"PrintReceiptsOnTerminal", "ShowPhoneNumber", "ShowConfirmation", "ShowClientName");

		public long Id { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public bool Enabled { get; set; }
		public string TypeName { get; set; } = string.Empty;
		public string DisplayTypeName { get; set; }
		/// <summary>The ids of the payment types it handles, kept as "1;2".</summary>
		public string PaymentTypes { get; set; } = string.Empty;
		public string SerialPort { get; set; }
		public int BaudRate { get; set; }
		public string EndpointUrl { get; set; }
		public string MerchantId { get; set; }
		public string MerchantKey { get; set; }
		public string LocationId { get; set; }
		public string CommunicationKey { get; set; }
		public string CommunicationSecret { get; set; }
		public string TerminalId { get; set; }
		public PaymentProcessorPrintReceipts PrintReceipts { get; set; }
		public bool PrintReceiptsOnTerminal { get; set; }
		public bool ShowPhoneNumber { get; set; }
		public bool ShowConfirmation { get; set; }
		public bool ShowClientName { get; set; }

		public long [] PaymentTypeIds
		{
			get { return PaymentTypes.Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select (long.Parse).ToArray (); }
			set { PaymentTypes = string.Join (";", value); }
		}

		/// <summary>The processor type it names, among the ones registered.</summary>
		public PaymentProcessorInfo Info => BusinessDomain.AllPaymentProcessors.FirstOrDefault (p => p.TypeName == TypeName);

		private bool hidden;

		/// <summary>A processor of a type the user cannot choose, or one an add-in adds hidden, is not offered for editing.</summary>
		public bool Hidden
		{
			get { return hidden || Info?.IsSelectable != true; }
			set { hidden = value; }
		}

		/// <summary>Raised each time the records are loaded; an add-in may add processors of its own to the loaded ones.</summary>
		public static event EventHandler<CollectionEventArgs<PaymentProcessor>> Load;

		/// <summary>The settings a processor of its type is connected with.</summary>
		public PaymentProcessorParametersCollection GetParameters ()
		{
			return new PaymentProcessorParametersCollection {
				{ PaymentProcessorParameters.PaymentTypes, PaymentTypeIds },
				{ PaymentProcessorParameters.SerialPort, SerialPort },
				{ PaymentProcessorParameters.BaudRate, BaudRate },
				{ PaymentProcessorParameters.EndpointUrl, EndpointUrl },
				{ PaymentProcessorParameters.MerchantId, MerchantId },
				{ PaymentProcessorParameters.MerchantKey, MerchantKey },
				{ PaymentProcessorParameters.LocationId, LocationId },
				{ PaymentProcessorParameters.CommunicationKey, CommunicationKey },
				{ PaymentProcessorParameters.CommunicationSecret, CommunicationSecret },
				{ PaymentProcessorParameters.TerminalId, TerminalId },
				{ PaymentProcessorParameters.PrintReceiptTypes, PrintReceipts },
				{ PaymentProcessorParameters.PrintReceiptsOnTerminal, PrintReceiptsOnTerminal },
				{ PaymentProcessorParameters.ShowPhoneNumber, ShowPhoneNumber },
				{ PaymentProcessorParameters.ShowConfirmation, ShowConfirmation },
				{ PaymentProcessorParameters.ShowClientName, ShowClientName }
			};
		}

		/// <summary>
		/// Checks that it has a name, a registered type, and each setting its type uses and needs;
		/// the callback is told of each problem found, with its ValidationCodes code.
		/// </summary>
		public bool Validate (ValidateCallback callback, StateHolder state)
		{
			PaymentProcessorInfo info = Info;
			var problems = new List<KeyValuePair<ValidationCodes, string>> ();
			if (string.IsNullOrWhiteSpace (Name))
				problems.Add (Problem (ValidationCodes.NoName, "Payment processor name cannot be empty!"));
			if (info == null)
				problems.Add (Problem (ValidationCodes.InvalidType, "Please select a valid payment processor type!"));
			else {
				if (info.UsesPaymentType && PaymentTypeIds.Length == 0)
					problems.Add (Problem (ValidationCodes.NoPaymentType, "Please select a payment type!"));
				if (info.UsesSerialPort && string.IsNullOrWhiteSpace (SerialPort))
					problems.Add (Problem (ValidationCodes.NoSerialPort, "Please select a serial port!"));
				if (info.UsesEndpointUrl && string.IsNullOrWhiteSpace (EndpointUrl))
					problems.Add (Problem (ValidationCodes.NoEndpointUrl, info.EndpointUrlLabel));
				if (info.UsesMerchantId && string.IsNullOrWhiteSpace (MerchantId))
					problems.Add (Problem (ValidationCodes.NoMerchantId, info.MerchantIdLabel));
				if (info.UsesMerchantKey && string.IsNullOrWhiteSpace (MerchantKey))
					problems.Add (Problem (ValidationCodes.NoMerchantKey, info.MerchantKeyLabel));
				if (info.UsesLocationId && string.IsNullOrWhiteSpace (LocationId))
					problems.Add (Problem (ValidationCodes.NoLocationId, info.LocationIdLabel));
				if (info.UsesCommunicationKey && info.CommunicationKeyIsMandatory && string.IsNullOrWhiteSpace (CommunicationKey))
					problems.Add (Problem (ValidationCodes.NoCommunicationKey, info.CommunicationKeyLabel));
				if (info.UsesCommunicationSecret && info.CommunicationSecretIsMandatory && string.IsNullOrWhiteSpace (CommunicationSecret))
					problems.Add (Problem (ValidationCodes.NoCommunicationSecret, info.CommunicationSecretLabel));
				if (info.UsesTerminalId && info.TerminalIdIsMandatory && string.IsNullOrWhiteSpace (TerminalId))
					problems.Add (Problem (ValidationCodes.NoTerminalId, info.TerminalIdLabel));
			}

			foreach (var problem in problems)
				if (!callback (new ValidationErrorArgs (problem.Value, ErrorSeverity.Warning, (int) problem.Key, state) { Code = (int) problem.Key }))
					return false;

			return problems.Count == 0;
		}

		private static KeyValuePair<ValidationCodes, string> Problem (ValidationCodes code, string message)
		{
			return new KeyValuePair<ValidationCodes, string> (code, code <= ValidationCodes.NoPaymentType || code == ValidationCodes.NoSerialPort ? Translator.GetString (message) :
				string.Format (Translator.GetString ("Please enter a value for \"{0}\"!"), message));
		}

		public PaymentProcessor CommitChanges ()
		{
			table.Save (this);
			return this;
		}


		public static PaymentProcessor [] GetAll ()
		{
			var processors = table.GetAll ().ToList ();
			Load?.Invoke (null, new CollectionEventArgs<PaymentProcessor> (processors));
			return processors.ToArray ();
		}

		public static void Delete (long id)
		{
			table.Delete (id);
		}
	}
}
