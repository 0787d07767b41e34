using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A line of the log of what the users did: a readable message and, for the code that reads
	/// the log back, its details.
	/// </summary>
	public static class ApplicationLogEntry
	{
		/// <summary>Logs the message for the user, or for the logged in user with none.</summary>
		public static void AddNew (string message, long userId = -1, string details = null)
		{
			if (userId < 0)
				userId = BusinessDomain.LoggedUser?.Id ?? User.DefaultId;

			BusinessDomain.DataAccessProvider.ExecuteNonQuery (
				"INSERT INTO applicationlog (UserID, UserRealTime, Message, Details) VALUES (@user, @time, @message, @details)",
				new DbParam ("user", userId), new DbParam ("time", BusinessDomain.Now), new DbParam ("message", message),
				new DbParam ("details", details));
		}

		/// <summary>Logs the message for the logged in user with this computer's workstation as its details (or the details given).</summary>
		public static void AddNewWithWorkstation (string message, string details = null)
		{
			AddNew (message, -1, details ?? BusinessDomain.CurrentWorkstation.Name);
		}

		/// <summary>Logs the message at the given time, with the section of the log it belongs to as its details.</summary>
		public static void AddNew (string message, long userId, System.DateTime logDateTime, string sheetSectionName)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery (
				"INSERT INTO applicationlog (UserID, UserRealTime, Message, Details) VALUES (@user, @time, @message, @details)",
				new DbParam ("user", userId), new DbParam ("time", logDateTime), new DbParam ("message", message),
				new DbParam ("details", sheetSectionName));
		}
	}
}
