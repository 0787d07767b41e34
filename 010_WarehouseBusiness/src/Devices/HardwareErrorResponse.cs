namespace Warehouse.Business.Devices
{
	/// <summary>What the user answered to a device error: whether to try the command again.</summary>
	public partial struct HardwareErrorResponse
	{
		public bool Retry { get; set; }

		/// <summary>Whether the payment dialog is shown again on the next try (the touch order page's finishing loop).</summary>
		public bool AskForPayment { get; set; }

		/// <summary>Whether the next try saves the operation without printing on the device again.</summary>
		public bool RetryWithoutPrint { get; set; }
	}
}
