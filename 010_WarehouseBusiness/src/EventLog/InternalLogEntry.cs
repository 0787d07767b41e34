using System.Collections.Generic;
using System.Globalization;
using Warehouse.Data;

namespace Warehouse.Business.EventLog
{
	/// <summary>
	/// The kinds of internal log entries; an entry's message starts with its kind's two-digit code
	/// and a '|' ("04|...").
	/// </summary>
	public enum LogLevel
	{
		PaymentCreate = 2,
		OperationEdit = 4,
		OperationAnnul = 5
	}

	/// <summary>
	/// A line the program keeps for itself in the database (not for the user), such as the requests
	/// to edit or annul an operation that another site manages, until they are handed on.
	/// </summary>
	public class InternalLogEntry
	{
		public long Id { get; set; }

		public string Message { get; set; }

		public static void AddNew (string message)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery (
				"INSERT INTO internallog (Message, CreatedAt) VALUES (@message, @time)",
				new DbParam ("message", message), new DbParam ("time", BusinessDomain.Now));
		}

		/// <summary>The entries of the kind, oldest first.</summary>
		public static List<InternalLogEntry> GetAll (LogLevel level)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<InternalLogEntry> (
				"SELECT ID, Message FROM internallog WHERE Message LIKE @prefix ORDER BY ID",
				new DbParam ("prefix", ((int) level).ToString ("00", CultureInfo.InvariantCulture) + "|%"));
		}
	}
}
