/*
 * Event data holding a progress-start message, stored read-only and exposed through the Message
 * getter.
 */
using System;
namespace Warehouse.Business
{
	public class ProgressStartEventArgs : EventArgs
	{
		public string Message
		{
			get { return message; }
		}

		private readonly string message;
		public ProgressStartEventArgs(string message)
		{
			this.message = message;
		}
	}
}
