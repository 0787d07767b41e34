using System;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation
{
	public static partial class PresentationDomain
	{
		/// <summary>
		/// Tells the user that the database connection was lost when the error, or one it wraps,
		/// is a <see cref="DbConnectionLostException"/>; false, with nothing shown, for any other error.
		/// </summary>
		public static bool ShowDatabaseConnectionLostMessage (Exception ex)
		{
			for (Exception e = ex; e != null; e = e.InnerException) {
				if (!(e is DbConnectionLostException))
					continue;

				MessageError.ShowDialog (Translator.GetString ("The connection to the database was lost."), ErrorSeverity.Error, e);
				return true;
			}
			return false;
		}
	}
}
