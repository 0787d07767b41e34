using System;

namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// An operation stopped, or cut short, because no licence allows all of it; the message tells
	/// the user what the limit is.
	/// </summary>
	public class LicenseLimitationException : Exception
	{
		public LicenseLimitationException (string message) : base (message)
		{
		}
	}
}
