namespace Warehouse.Business.Payments
{
	/// <summary>
	/// What a kind of payment processor is and which settings it uses: the processor settings
	/// panel shows a setting's row only when its type uses it, with the type's label and default.
	/// </summary>
	public abstract class PaymentProcessorInfo
	{
		/// <summary>The name the type is kept under in a PaymentProcessor record.</summary>
		public abstract string TypeName { get; }

		public virtual string DisplayTypeName => TypeName;

		/// <summary>Whether the user may choose this type for a processor.</summary>
		public virtual bool IsSelectable => false;

		public virtual bool UsesPaymentType => false;
		public virtual bool UsesSerialPort => false;
		public virtual bool UsesBaudRate => false;
		public virtual int? DefaultBaudRate => null;

		public virtual bool UsesEndpointUrl => false;
		public virtual string EndpointUrlLabel => Translator.GetString ("Endpoint URL");
		public virtual string DefaultEndpointUrl => null;

		public virtual bool UsesMerchantId => false;
		public virtual string MerchantIdLabel => Translator.GetString ("Merchant ID");

		public virtual bool UsesMerchantKey => false;
		public virtual string MerchantKeyLabel => Translator.GetString ("Merchant key");

		public virtual bool UsesLocationId => false;
		public virtual string LocationIdLabel => Translator.GetString ("Location ID");
		public virtual string DefaultLocationId => null;

		public virtual bool UsesCommunicationKey => false;
		public virtual string CommunicationKeyLabel => Translator.GetString ("Communication key");
		public virtual string DefaultCommunicationKey => null;
		public virtual bool CommunicationKeyIsMandatory => true;

		public virtual bool UsesCommunicationSecret => false;
		public virtual string CommunicationSecretLabel => Translator.GetString ("Communication secret");
		public virtual string DefaultCommunicationSecret => null;
		public virtual bool CommunicationSecretIsMandatory => true;

		public virtual bool UsesTerminalId => false;
		public virtual string TerminalIdLabel => Translator.GetString ("Terminal ID");
		public virtual string DefaultTerminalId => null;
		public virtual bool TerminalIdIsMandatory => true;

		public virtual bool UsesPrintReceiptTypes => false;
		public virtual PaymentProcessorPrintReceipts DefaultPrintReceiptType => PaymentProcessorPrintReceipts.All;

		public virtual bool UsesPrintReceiptsOnTerminal => false;
		public virtual bool DefaultPrintReceiptsOnTerminal => false;

		public virtual bool UsesShowPhoneNumber => false;
		public virtual bool UsesShowConfirmation => false;
		public virtual bool UsesShowClientName => false;

		/// <summary>The text the settings panel shows under the settings of this type.</summary>
		public virtual bool UsesDescription => false;
		public virtual string Description => null;

		public virtual bool UsesLink => false;
		public virtual string LinkText => null;
		public virtual string LinkUrl => null;
	}
}
