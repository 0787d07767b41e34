namespace Warehouse.Business.Payments
{
	/// <summary>
	/// The settings a payment processor is connected with (from its PaymentProcessor record). The
	/// processors name the same setting in several ways; those names share the value.
	/// </summary>
	public enum PaymentProcessorParameters
	{
		/// <summary>The ids of the payment types (long[]) the processor handles.</summary>
		PaymentTypes,
		SerialPort,
		BaudRate,
		EndpointUrl,
		MerchantId,
		MerchantKey,
		LocationId,
		CommunicationKey,
		CommunicationSecret,
		TerminalId,
		PrintReceiptTypes,
		PrintReceiptsOnTerminal,
		ShowPhoneNumber,
		ShowConfirmation,
		ShowClientName,

		AcceptedPaymentTypes = PaymentTypes,
		AllowedPaymentTypes = PaymentTypes,
		AllowedTypeIds = PaymentTypes,
		ApplicableToPaymentTypes = PaymentTypes,
		BankPaymentTypeIds = PaymentTypes,
		CompatiblePaymentTypes = PaymentTypes,
		PaymentTypeIds = PaymentTypes,
		ResponsibleTypes = PaymentTypes,
		SupportedTypeIdsCsv = PaymentTypes,
		TypeId = PaymentTypes,
		TypesIDs = PaymentTypes,
		ComPort = SerialPort,
		Port = SerialPort,
		PortName = SerialPort,
		Connection = SerialPort,
		EndpointURL = EndpointUrl,
		IpAddress = EndpointUrl,
		KeyToken = CommunicationKey,
		Token = CommunicationKey,
		GuidPairKey = CommunicationSecret,
		SystemId = LocationId,
		PRINT = PrintReceiptTypes,
		TERMINAL_PRINT_ENABLED = PrintReceiptsOnTerminal,
		DisplayTel = ShowPhoneNumber,
		DisplayNumber = ShowConfirmation,
		DisplayId = ShowClientName
	}
}
