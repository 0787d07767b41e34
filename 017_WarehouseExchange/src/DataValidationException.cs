using System;

namespace Warehouse.Exchange
{
	/// <summary>An imported operation's data that its save refuses; the message says why.</summary>
	public class DataValidationException : Exception
	{
		public DataValidationException (string message) : base (message)
		{
		}
	}
}
