namespace Warehouse.Business.Devices
{
	/// <summary>A device error the device manager asks about; the handler sets the user's answer in Response.</summary>
	public class HandleHardwareErrorArgs : EventArgs
	{
		public HardwareErrorException Exception { get; }

		public Func<string> Message { get; }

		public MessageButtons Buttons { get; }

		public HardwareErrorResponse Response { get; set; }

		public HandleHardwareErrorArgs (HardwareErrorException exception, MessageButtons buttons)
		{
			Exception = exception;
			Buttons = buttons;
			Message = () => exception.Message;
		}
	}
}
