namespace Warehouse.Business
{
	/// <summary>
	/// What a payment processor did with a payment. The parts name the same outcome in several
	/// ways; those names share the value.
	/// </summary>
	public enum PaymentProcessorResult
	{
		/// <summary>The processor did not handle the payment; the others may.</summary>
		NotProcessed,
		Success,
		Failed,
		Cancelled,
		NotSupported,
		/// <summary>Handled, and the processor asks to go on with the next one.</summary>
		Continue,
		/// <summary>Accepted for now; the final answer comes later.</summary>
		Temporary,
		Asynchronous,
		RecommittedPayment,
		OKPrintReceipt,
		ProcessDialogShown,

		None = NotProcessed,
		UNPROCESSED = NotProcessed,
		Ignore = NotProcessed,
		Skipped = NotProcessed,
		NotHandled = NotProcessed,
		NotApplicable = NotProcessed,
		Successful = Success,
		Succeed = Success,
		OK = Success,
		Ok = Success,
		Processed = Success,
		PROCESSED = Success,
		Approved = Success,
		Handled = Success,
		FAILED = Failed,
		Error = Failed,
		No = Failed,
		Canceled = Cancelled,
		Cancel = Cancelled,
		Unsupported = NotSupported,
		ContinueProcessing = Continue
	}
}
