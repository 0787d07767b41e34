using System;

namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// A licence file that is not one: unknown key, too short, a bad signature or no issue date.
	/// </summary>
	public class InvalidLicenseException : Exception
	{
	}
}
