using System;
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.RsGe
{
	/// <summary>
	/// The status of a row in register's table - up to ten attempts of sending a waybill are made before a row is considered failed.
	/// </summary>
	public class RsGeWaybill
	{
		/// <summary>
		/// Ten attempts with the capped pause span roughly five and a half hours before a row
		/// counts as failed.
		/// </summary>
		public const int MaxAttempts = 10;

		/// <summary>
		/// A lock that is not released, for example after a crash, expires after five minutes and
		/// the row becomes due again.
		/// </summary>
		private static readonly TimeSpan LockTime = TimeSpan.FromMinutes(5);

		[DbColumn("ID")]
		public long Id { get; set; }

		[DbColumn("OperType")]
		public int OperType { get; set; }

		[DbColumn("Acct")]
		public long Acct { get; set; }

		[DbColumn("LocationID")]
		public long LocationId { get; set; }

		[DbColumn("State")]
		public int StateValue { get; set; }

		[DbColumn("Action")]
		public int ActionValue { get; set; }

		[DbColumn("Attempts")]
		public int Attempts { get; set; }

		[DbColumn("NextAttempt")]
		public DateTime? NextAttempt { get; set; }

		[DbColumn("LockedBy")]
		public string LockedBy { get; set; } = string.Empty;

		[DbColumn("LockedUntil")]
		public DateTime? LockedUntil { get; set; }

		[DbColumn("WaybillID")]
		public long WaybillId { get; set; }

		[DbColumn("WaybillNumber")]
		public string WaybillNumber { get; set; } = string.Empty;

		[DbColumn("LastError")]
		public string LastError { get; set; } = string.Empty;

		[DbColumn("CreatedAt")]
		public DateTime? CreatedAt { get; set; }

		[DbColumn("UpdatedAt")]
		public DateTime? UpdatedAt { get; set; }

		public RsGeState State
		{
			get { return (RsGeState)StateValue; }
			set { StateValue = (int)value; }
		}

		public RsGeAction Action
		{
			get { return (RsGeAction)ActionValue; }
			set { ActionValue = (int)value; }
		}

		public OperationType OperationType
		{
			get { return (OperationType)OperType; }
		}

		public bool Failed
		{
			// Failed and Pending are exclusive; with the action Nothing a row is neither.
			get { return Action != RsGeAction.Nothing && Attempts >= MaxAttempts; }
		}

		public bool Pending
		{
			get { return Action != RsGeAction.Nothing && Attempts < MaxAttempts; }
		}

		private static DataProvider Db
		{
			get { return BusinessDomain.DataAccessProvider; }
		}

		public static string Station
		{
			// Machine and process together, so two instances on one machine do not take each
			// other's rows.
			get { return Environment.MachineName + "/" + Environment.ProcessId; }
		}

		private const string Columns = "ID, OperType, Acct, LocationID, State, Action, Attempts, NextAttempt, LockedBy, LockedUntil, WaybillID, WaybillNumber, LastError, CreatedAt, UpdatedAt";

		public static RsGeWaybill Get(OperationType operationType, long acct)
		{
			List<RsGeWaybill> result = Db.ExecuteList<RsGeWaybill>(
				"SELECT " + Columns + " FROM rsge_waybills WHERE OperType = @type AND Acct = @acct",
				new DbParam("type", (int)operationType), new DbParam("acct", acct));

			return result.Count > 0 ? result[0] : null;
		}

		public static RsGeWaybill GetById(long id)
		{
			List<RsGeWaybill> result = Db.ExecuteList<RsGeWaybill>(
				"SELECT " + Columns + " FROM rsge_waybills WHERE ID = @id",
				new DbParam("id", id));

			return result.Count > 0 ? result[0] : null;
		}

		/// <summary>
		/// The rows waiting to be processed - only the ones whose turn came.
		/// </summary>
		public static List<RsGeWaybill> GetDue(DateTime now)
		{
			return Db.ExecuteList<RsGeWaybill>(
				@"SELECT " + Columns + @" FROM rsge_waybills
				WHERE Action <> 0 AND Attempts < @max
				  AND (NextAttempt IS NULL OR NextAttempt <= @now)
				  AND (LockedUntil IS NULL OR LockedUntil < @now)
				ORDER BY ID",
				new DbParam("max", MaxAttempts), new DbParam("now", now));
		}

		/// <summary>
		/// The rows of register, newest first - only the ones with a problem, or everything.
		/// </summary>
		public static List<RsGeWaybill> GetList(DateTime from, DateTime to, bool onlyProblems)
		{
			return Db.ExecuteList<RsGeWaybill>(
				"SELECT " + Columns + @" FROM rsge_waybills WHERE CreatedAt >= @from AND CreatedAt < @to"
				+ (onlyProblems ? " AND Action <> 0" : string.Empty) + " ORDER BY ID DESC",
				new DbParam("from", from), new DbParam("to", to));
		}

		/// <summary>
		/// The number of rows with a problem - a resend or a cancellation that failed too many times.
		/// </summary>
		public static int CountFailed()
		{
			return Convert.ToInt32(Db.ExecuteScalar(
				"SELECT COUNT(*) FROM rsge_waybills WHERE Action <> 0 AND Attempts >= @max",
				new DbParam("max", MaxAttempts)));
		}

		/// <summary>
		/// Asks to send, cancel or resend a document - the request is going to be sent to RS.GE by the background task.
		/// </summary>
		public static void Request(OperationType operationType, long acct, long locationId, RsGeAction action)
		{
			DateTime now = DateTime.Now;

			// Update first and insert only when no row matched, so one document keeps a single
			// row; a new request always resets the attempts and is due at once.
			if (Db.ExecuteNonQuery(
				@"UPDATE rsge_waybills
				SET Action = @action, Attempts = 0, NextAttempt = @now, LastError = '', LocationID = @location, UpdatedAt = @now
				WHERE OperType = @type AND Acct = @acct",
				new DbParam("action", (int)action), new DbParam("now", now), new DbParam("location", locationId),
				new DbParam("type", (int)operationType), new DbParam("acct", acct)) > 0)
				return;

			Db.ExecuteNonQuery(
				@"INSERT INTO rsge_waybills
				(OperType, Acct, LocationID, State, Action, Attempts, NextAttempt, LockedBy, WaybillID, WaybillNumber, LastError, CreatedAt, UpdatedAt)
				VALUES (@type, @acct, @location, 0, @action, 0, @now, '', 0, '', '', @now, @now)",
				new DbParam("type", (int)operationType), new DbParam("acct", acct), new DbParam("location", locationId),
				new DbParam("action", (int)action), new DbParam("now", now));
		}

		/// <summary>
		/// Records a waybill that was (re)imported from RS.GE - the background task keeps it in sync with the service.
		/// </summary>
		public static void RecordImport(long acct, long locationId, long waybillId, string waybillNumber)
		{
			DateTime now = DateTime.Now;

			Db.ExecuteNonQuery(
				@"INSERT INTO rsge_waybills
				(OperType, Acct, LocationID, State, Action, Attempts, NextAttempt, LockedBy, WaybillID, WaybillNumber, LastError, CreatedAt, UpdatedAt)
				VALUES (@type, @acct, @location, @state, @action, 0, @now, '', @waybillId, @number, '', @now, @now)",
				new DbParam("type", (int)OperationType.Purchase), new DbParam("acct", acct), new DbParam("location", locationId),
				new DbParam("state", (int)RsGeState.Active), new DbParam("action", (int)RsGeAction.Confirm), new DbParam("now", now),
				new DbParam("waybillId", waybillId), new DbParam("number", waybillNumber ?? string.Empty));
		}

		/// <summary>
		/// The documents of register that were downloaded from RS.GE already, keyed by their waybill id.
		/// </summary>
		public static Dictionary<long, long> GetImported()
		{
			var result = new Dictionary<long, long>();

			foreach (RsGeWaybill row in Db.ExecuteList<RsGeWaybill>(
				"SELECT " + Columns + " FROM rsge_waybills WHERE OperType = @type AND WaybillID > 0",
				new DbParam("type", (int)OperationType.Purchase)))
				result[row.WaybillId] = row.Acct;

			return result;
		}

		public void Delete()
		{
			Db.ExecuteNonQuery("DELETE FROM rsge_waybills WHERE ID = @id", new DbParam("id", Id));
		}

		/// <summary>
		/// Takes the row up for this station - a row that another station took up already is left alone.
		/// </summary>
		public bool TryLock(DateTime now)
		{
			// The lock is only taken when exactly one row matched, so two stations racing for the
			// row cannot both win; a row whose action was cleared meanwhile is refused.
			if (Db.ExecuteNonQuery(
				@"UPDATE rsge_waybills SET LockedBy = @me, LockedUntil = @until
				WHERE ID = @id AND Action <> 0 AND (LockedUntil IS NULL OR LockedUntil < @now)",
				new DbParam("me", Station), new DbParam("until", now + LockTime), new DbParam("id", Id), new DbParam("now", now)) != 1)
				return false;

			LockedBy = Station;
			LockedUntil = now + LockTime;
			return true;
		}

		/// <summary>
		/// Stores the row - its lock is released unless it is asked to be kept.
		/// </summary>
		public void Save(bool keepLock = false)
		{
			UpdatedAt = DateTime.Now;

			Db.ExecuteNonQuery(
				@"UPDATE rsge_waybills
				SET State = @state, Action = @action, Attempts = @attempts, NextAttempt = @next" + (keepLock ? string.Empty : ", LockedBy = '', LockedUntil = NULL") + @",
					WaybillID = @waybillId, WaybillNumber = @number, LastError = @error, UpdatedAt = @updated
				WHERE ID = @id",
				new DbParam("state", StateValue), new DbParam("action", ActionValue), new DbParam("attempts", Attempts),
				new DbParam("next", NextAttempt ?? (object)DBNull.Value), new DbParam("waybillId", WaybillId),
				new DbParam("number", WaybillNumber ?? string.Empty), new DbParam("error", Truncate(LastError, 500)),
				new DbParam("updated", UpdatedAt), new DbParam("id", Id));

			if (keepLock) return; // the caller keeps working on the row - the lock is released once the whole request passes

			LockedBy = string.Empty;
			LockedUntil = null;
		}

		/// <summary>
		/// Remember the number of a waybill right after it was saved - the waybill is registered on RS.GE already,
		/// so a retry after a failure of the second call does not save it again.
		/// </summary>
		public void SaveWaybillId()
		{
			Db.ExecuteNonQuery(
				"UPDATE rsge_waybills SET WaybillID = @waybillId, State = @state, UpdatedAt = @now WHERE ID = @id",
				new DbParam("waybillId", WaybillId), new DbParam("state", StateValue), new DbParam("now", DateTime.Now), new DbParam("id", Id));
		}

		private static string Truncate(string text, int length)
		{
			if (text == null) text = string.Empty;
			return text.Length <= length ? text : text.Substring(0, length);
		}
	}
}
