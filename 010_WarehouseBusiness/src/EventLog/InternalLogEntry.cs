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

		/// <summary>At most count entries (all by default) whose message starts with the prefix, oldest first.</summary>
		public static List<InternalLogEntry> GetAll (string prefix, int count = int.MaxValue)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<InternalLogEntry> (
				"SELECT ID, Message FROM internallog WHERE Message LIKE @prefix ORDER BY ID LIMIT @count",
				new DbParam ("prefix", prefix + "%"), new DbParam ("count", count));
		}

		public static void Delete (params long [] ids)
		{
			if (ids.Length == 0)
				return;
			BusinessDomain.DataAccessProvider.ExecuteNonQuery (
				$"DELETE FROM internallog WHERE ID IN ({string.Join (", ", ids.Select ((id, i) => "@id" + i))})",
				ids.Select ((id, i) => new DbParam ("id" + i, id)).ToArray ());
		}
	}
}
