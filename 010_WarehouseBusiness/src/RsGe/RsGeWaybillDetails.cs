/*
 * Keeps the extra waybill fields of one document as JSON in a custom config, addressed by a fixed
 * category, the numeric operation type as profile and the acct as key. Load gives null when
 * nothing is stored or the stored data cannot be read, Save creates the record on its first call
 * and overwrites it later, and Delete removes it. Every lookup first asks for a refresh of the
 * category.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.RsGe
{
	/// <summary>
	/// The per-document details of an RS.GE waybill that are not part of the document object itself -
	/// stored as a custom config, like payment details or shop details of operations.
	/// </summary>
	public class RsGeWaybillDetails
	{
		private const string Category = "rsge-doc";

		public string FromName { get; set; } = string.Empty;
		public string FromTin { get; set; } = string.Empty;
		public string FromAddress { get; set; } = string.Empty;

		public string ToName { get; set; } = string.Empty;
		public string ToTin { get; set; } = string.Empty;
		public string ToAddress { get; set; } = string.Empty;

		public int TransportTypeId { get; set; }
		public string CarNumber { get; set; } = string.Empty;
		public string DriverName { get; set; } = string.Empty;
		public string DriverTin { get; set; } = string.Empty;
		public DateTime? TransportDate { get; set; }

		public int WaybillType { get; set; }
		/// <summary>
		/// A stored JSON without this flag keeps true, so such a waybill is sent; only an explicit
		/// false leaves it as a draft.
		/// </summary>
		public bool Activate { get; set; } = true;
		public string Note { get; set; } = string.Empty;

		public static RsGeWaybillDetails Load(OperationType operationType, long acct)
		{
			try
			{
				CustomConfig config = Find(operationType, acct);

				// Null makes the sender fall back to the partner's tax number and the configured
				// waybill type.
				if (config?.Data == null || config.Data.Length == 0) return null;

				return JsonSerializer.Deserialize<RsGeWaybillDetails>(Encoding.UTF8.GetString(config.Data));
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, ErrorSeverity.Error);
				return null;
			}
		}

		public void Save(OperationType operationType, long acct)
		{
			CustomConfig config = Find(operationType, acct);

			if (config == null)
			{
				config = new CustomConfig();
				config.Id = -1;
				config.Category = Category;
				// Profile and key must be built exactly as in Find and Delete, or the three would
				// address different records.
				config.Profile = ((int)operationType).ToString();
				config.Key = acct.ToString();
				config.SubKey = string.Empty;
				config.Format = "json";
			}

			config.Data = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(this));
			config.CommitChanges();
			CustomConfig.EnqueueRefreshRequest(Category); // let the other stations pick it up at once
		}

		public static void Delete(OperationType operationType, long acct)
		{
			try
			{
				// Failures are only logged, so a commit handler calling this still goes on.
				CustomConfig.Delete(Category, ((int)operationType).ToString(), acct.ToString(), null);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, ErrorSeverity.Error);
			}
		}

		private static CustomConfig Find(OperationType operationType, long acct)
		{
			CustomConfig.EnqueueRefreshRequest(Category); // freshest details - another station may have changed them
			return CustomConfig.Get(Category, ((int)operationType).ToString(), acct.ToString(), string.Empty, null, false).FirstOrDefault();
		}
	}
}
