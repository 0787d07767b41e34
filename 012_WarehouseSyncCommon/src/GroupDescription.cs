/*
 * Defines data carriers for a replica group, its licensing and its locations, plus static helpers
 * that map UI locales and queue change requests for a parent group. Each Request method turns a
 * request into a pipe-separated message whose two-digit prefix marks its kind (02 or 03 payment,
 * 04 operation edit, 05 annulment, 08 document number, 09 transformation number) and stores it
 * with InternalLogEntry.AddNew. For edits, annulments and payments, GetAll methods read those
 * entries back by log level and parse the same layouts, so writer and reader formats must change
 * together. The helpers share no state except that internal log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Cultural;

namespace Warehouse.Sync.Common
{
	public class GroupDescription
	{
		private Guid _replicaId;
		private string _name;
		private GroupAccessLevel _access;
		private AccessDescription[] _accesses;
		private ReplicaDescription[] _replicas;
		private LocationDescription[] _locations;
		private ServiceDescription[] _services;
		private LicensingStatus _licensingStatus;
		private SupportInfo _supportInfo;
		private DateTime? _initializationTimestamp;

		public Guid Id
		{
			get => _replicaId;
			set => _replicaId = value;
		}

		public string Name
		{
			get => _name;
			set => _name = value;
		}

		public GroupAccessLevel Access
		{
			get => _access;
			set => _access = value;
		}

		public AccessDescription[] Accesses
		{
			get => _accesses;
			set => _accesses = value;
		}

		public ReplicaDescription[] Replicas
		{
			get => _replicas;
			set => _replicas = value;
		}

		public LocationDescription[] Locations
		{
			get => _locations;
			set => _locations = value;
		}

		public ServiceDescription[] Services
		{
			get => _services;
			set => _services = value;
		}

		public LicensingStatus LicensingStatus
		{
			get => _licensingStatus;
			set => _licensingStatus = value;
		}

		public SupportInfo SupportInfo
		{
			get => _supportInfo;
			set => _supportInfo = value;
		}

		public DateTime? InitializationTimestamp
		{
			get => _initializationTimestamp;
			set => _initializationTimestamp = value;
		}
	}

	public static class Helper
	{
		/// <summary>
		/// Only the Russian case changes the url, turning each "/en/" into "/ru/", so "/en/help"
		/// becomes "/ru/help"; the other listed cultures keep "/en/", and unlisted ones get the url
		/// back as given. Without a locale, the current thread culture's two-letter language name
		/// is used in lower case. A null url throws in Replace for listed cultures but comes back
		/// as null otherwise.
		/// </summary>
		public static string GetLocalizedSeldaNexUrl(this string url, string locale = null)
		{
			var localeToUse = locale ?? Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
			switch (localeToUse)
			{
				case SyderiaCultures.Russian:
					return url.Replace("/en/", "/ru/");
				case SyderiaCultures.English:
				case SyderiaCultures.Turkish:
				case SyderiaCultures.Romanian:
				case SyderiaCultures.German:
					return url.Replace("/en/", "/en/");
				default:
					return url;
			}
		}

		/// <summary>
		/// Maps any locale onto Russian, English or Bulgarian: those three pass through, Turkish,
		/// Romanian and German fall back to English, and every other value, null included, falls
		/// back to Bulgarian.
		/// </summary>
		public static string GetSeldaNexUILocale(this string locale)
		{
			switch (locale)
			{
				case SyderiaCultures.Russian:
				case SyderiaCultures.English:
				case SyderiaCultures.Bulgarian:
					return locale;
				case SyderiaCultures.Turkish:
				case SyderiaCultures.Romanian:
				case SyderiaCultures.German:
					return SyderiaCultures.English;
				default:
					return SyderiaCultures.Bulgarian;
			}
		}

		/// <summary>
		/// Same mapping as GetSeldaNexUILocale, except that Romanian passes through instead of
		/// falling back to English.
		/// </summary>
		public static string GetSeldaNexDistributorUILocale(this string locale)
		{
			switch (locale)
			{
				case SyderiaCultures.Russian:
				case SyderiaCultures.English:
				case SyderiaCultures.Bulgarian:
				case SyderiaCultures.Romanian:
					return locale;
				case SyderiaCultures.Turkish:
				case SyderiaCultures.German:
					return SyderiaCultures.English;
				default:
					return SyderiaCultures.Bulgarian;
			}
		}

		/// <summary>
		/// Builds a new array on each call, so callers may change it; German is not among the five
		/// entries.
		/// </summary>
		public static string[] GetSeldaNexEmailLocales()
			=> new[]
			{
				SyderiaCultures.Bulgarian,
				SyderiaCultures.Russian,
				SyderiaCultures.English,
				SyderiaCultures.Turkish,
				SyderiaCultures.Romanian
			};

		/// <summary>
		/// Requests an operation edit on a parent group
		/// </summary>
		public static bool RequestOperationEdit(Operation operation)
		{
			// Payments is set only when the operation has any; otherwise it keeps the default of
			// OperationEditRequest.
			var editRequest = new OperationEditRequest {Operation = operation};
			if (operation.Payments.Count > 0)
			{
				editRequest.Payments = operation.Payments.ToArray();
			}

			// TypeNameHandling.All writes type names into the JSON so the reader can rebuild
			// concrete subtypes. The JSON is taken before LoadDetails runs below, so it reflects
			// the operation as passed in.
			var operationChangesAsJson = JsonConvert.SerializeObject(editRequest,
				new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.All
				});
			var jsonBits = new List<string>();
			// Cuts the JSON into pieces of at most 2800 characters, one per log entry; 6000
			// characters give pieces of 2800, 2800 and 400.
			while (operationChangesAsJson.Length > 0)
			{
				var bitLength = Math.Min(operationChangesAsJson.Length, 2800);
				jsonBits.Add(operationChangesAsJson.Substring(0, bitLength));
				operationChangesAsJson = operationChangesAsJson.Substring(bitLength);
			}

			var transfer = operation as Transfer;
			long finalTargetLocationId;
			if (transfer != null)
			{
				try
				{
					// An ArgumentException while loading transfer details returns false before any
					// entry is written or AfterOperationSaved is called.
					transfer.LoadDetails();
				}
				catch (ArgumentException)
				{
					return false;
				}

				finalTargetLocationId = transfer.TargetLocationId;
			}
			else
			{
				finalTargetLocationId = operation.LocationId;
			}

			// Each 04 entry is type|operation id|target location|piece count|piece index|piece, so
			// a reader can tell when all pieces have arrived and join them in index order.
			for (var i = 0; i < jsonBits.Count; i++)
			{
				InternalLogEntry.AddNew($"04|{((int) operation.OperationType).ToString(CultureInfo.InvariantCulture)}|{operation.Id.ToString(CultureInfo.InvariantCulture)}|{finalTargetLocationId.ToString(CultureInfo.InvariantCulture)}|{jsonBits.Count.ToString(CultureInfo.InvariantCulture)}|{i.ToString(CultureInfo.InvariantCulture)}|{jsonBits[i]}");
			}

			operation.AfterOperationSaved(true);
			return true;
		}

		/// <summary>
		/// Requests the annulment of the given operation
		/// </summary>
		public static void RequestOperationAnnul(Operation operation)
		{
			// Nothing is logged for a null operation, when DatabaseRegistry reports pending
			// creation unavailable for its type and location, or when transfer details fail with
			// ArgumentException.
			if (operation == null)
			{
				return;
			}

			if (!DatabaseRegistry.IsPendingCreationAvailable(operation.OperationType, operation.LocationId))
			{
				return;
			}

			var transfer = operation as Transfer;
			long finalTargetLocationId;
			if (transfer != null)
			{
				try
				{
					transfer.LoadDetails();
				}
				catch (ArgumentException)
				{
					return;
				}

				finalTargetLocationId = transfer.TargetLocationId;
			}
			else
			{
				finalTargetLocationId = operation.LocationId;
			}

			// Uses the first detail with a positive id, or an empty field if none; the 05 entry is
			// type|operation id|target location|logged-in user id|detail id.
			var detailId = operation.DetailsBase.FirstOrDefault(a => a.DetailId > 0)?.DetailId.ToString(CultureInfo.InvariantCulture) ?? "";
			InternalLogEntry.AddNew($"05|{((int) operation.OperationType).ToString(CultureInfo.InvariantCulture)}|{operation.Id.ToString(CultureInfo.InvariantCulture)}|{finalTargetLocationId.ToString(CultureInfo.InvariantCulture)}|{BusinessDomain.LoggedInUser.Id.ToString(CultureInfo.InvariantCulture)}|{detailId}");
		}

		public static HashSet<long> GetAllOperationAnnulmentRequests(OperationType operationType)
		{
			var retVal = new HashSet<long>();
			foreach (var logEntry in InternalLogEntry.GetAll(level: LogLevel.OperationAnnul))
			{
				// Skips the first three characters (the code prefix and separator) before
				// splitting, so index 0 is the operation type.
				var logNew = logEntry.Message.Substring(3).Split('|');
				// Entries with fewer than three fields or a non-numeric third field are skipped.
				if (logNew.Length < 3)
				{
					continue;
				}
				if (!long.TryParse(logNew[2], out var groupOperationId))
				{
					continue;
				}
				// Convert.ToInt32 throws on a non-numeric type field rather than skipping the
				// entry. Asking for Sale also accepts SalesReturn.
				var ot = (OperationType) Convert.ToInt32(logNew[0]);
				if (ot != operationType && !(operationType == OperationType.Sale && ot == OperationType.SalesReturn))
				{
					continue;
				}

				if (!long.TryParse(logNew[1], out var replicaOperationId))
				{
					continue;
				}
				// An operation id of -3 with a detail id in the fifth field is resolved through
				// that detail: "05|1|-3|12|7|845" looks up detail 845. If the lookup gives no id
				// above zero, -3 itself is added.
				if (replicaOperationId == -3 && logNew.Length > 4 && long.TryParse(logNew[4], out var replicaOperationDetailId))
				{
					var tmpOpId = Operation.GetIdByDetailId(replicaOperationDetailId);
					if (tmpOpId > 0)
					{
						replicaOperationId = tmpOpId.Value;
					}
				}

				retVal.Add(replicaOperationId);
			}
			return retVal;
		}

		public static HashSet<long> GetAllOperationEditRequests(OperationType operationType)
		{
			var retVal = new HashSet<long>();
			foreach (var logEntry in InternalLogEntry.GetAll(level: LogLevel.OperationEdit))
			{
				// Matches the 04 header anywhere in the message, with group 1 the type and group 2
				// the operation id. Every piece of a split edit carries the same header, so the
				// set collapses them to one id.
				var logNew = Regex.Match(logEntry.Message, @"04\|(-?\d+)\|(-?\d+)\|(-?\d+)\|(-?\d+)\|(\d+)");
				if (logNew.Success)
				{
					var ot = (OperationType) Convert.ToInt32(logNew.Groups[1].Value);
					if (ot != operationType && !(operationType == OperationType.Sale && ot == OperationType.SalesReturn))
					{
						continue;
					}
					if (long.TryParse(logNew.Groups[2].Value, out var operationId))
					{
						retVal.Add(operationId);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Requests a payment edit on a parent group
		/// </summary>
		public static bool RequestPaymentEdit(Payment payment)
		{
			// Cash receipts return false unlogged; an unsaved payment whose Mode is -1 returns
			// true without logging anything.
			if (payment.OperationType == OperationType.CashReceipt)
			{
				return false;
			}
			if (payment.Id < 0 && (int) payment.Mode == -1)
			{
				return true;
			}

			string operationRelation;
			// Ids above zero or below -10 are written as they are; ids from -10 to 0 go through
			// the parent's first detail as "/detail<id>", and a missing parent or detail or a
			// negative detail id returns false. A detail id of 0 passes.
			if (payment.OperationId > 0 || payment.OperationId < -10)
			{
				operationRelation = payment.OperationId.ToString(CultureInfo.InvariantCulture);
			}
			else if (payment.ParentOperation != null)
			{
				var detail = payment.ParentOperation.DetailsBase.FirstOrDefault();
				if (detail == null || detail.DetailId < 0)
				{
					return false;
				}

				operationRelation = $"/detail{detail.DetailId.ToString(CultureInfo.InvariantCulture)}";
			}
			else
			{
				return false;
			}

			var paymentAsJson = JsonConvert.SerializeObject(payment, new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.All});
			// Payments with a positive id write 02|payment id|location|relation|type|json; others,
			// id 0 included, write 03 without the payment id.
			if (payment.Id > 0)
			{
				InternalLogEntry.AddNew($"02|{payment.Id.ToString(CultureInfo.InvariantCulture)}|{payment.LocationId.ToString(CultureInfo.InvariantCulture)}|{operationRelation}|{((int) payment.OperationType).ToString(CultureInfo.InvariantCulture)}|{paymentAsJson}");
			}
			else
			{
				InternalLogEntry.AddNew($"03|{payment.LocationId.ToString(CultureInfo.InvariantCulture)}|{operationRelation}|{((int) payment.OperationType).ToString(CultureInfo.InvariantCulture)}|{paymentAsJson}");
			}

			return true;
		}

		public static HashSet<string> GetAllPaymentEditRequests()
		{
			var retVal = new HashSet<string>();
			foreach (var logEntry in InternalLogEntry.GetAll(level: LogLevel.PaymentCreate))
			{
				var message = logEntry.Message;
				// Groups are location, relation, detail number (only for the /detail form) and
				// type. "02|15|3|/detail77|9|{...}" gives the key "9|77", while a plain relation
				// such as 120 gives "9|".
				var logNew = Regex.Match(message, @"02\|-?\d+\|(-?\d+)\|(\d+|/detail(\d+))?\|(\d+)\|");
				if (logNew.Success)
				{
					retVal.Add(logNew.Groups[4].Value + "|" + logNew.Groups[3].Value);
				}
				else
				{
					// Fallback pattern for messages starting with 03, whose groups are numbered
					// one lower.
					logNew = Regex.Match(message, @"03\|-?\d+\|(\d+|/detail(\d+))?\|(\d+)\|");
					if (logNew.Success)
					{
						retVal.Add(logNew.Groups[3].Value + "|" + logNew.Groups[2].Value);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Requests a document number refresh on the parent group
		/// </summary>
		public static void RequestDocumentNumberRefresh(Invoice document, Operation operation)
		{
			// Only a document with a non-negative id and a saved operation whose first detail id
			// is non-negative produce the 08 entry document id|operation location|detail id.
			if (document == null || document.Id < 0)
			{
				return;
			}
			if (operation == null || operation.State != SaveState.Saved)
			{
				return;
			}
			var operationDetail = operation.DetailsBase.FirstOrDefault();
			if (operationDetail == null || operationDetail.DetailId < 0)
			{
				return;
			}

			InternalLogEntry.AddNew($"08|{document.Id.ToString(CultureInfo.InvariantCulture)}|{operation.LocationId.ToString(CultureInfo.InvariantCulture)}|{operationDetail.DetailId.ToString(CultureInfo.InvariantCulture)}");
		}

		/// <summary>
		/// Requests a transformation number refresh on the parent group
		/// </summary>
		public static void RequestTransformationNumberRefresh(Transformation transformation, Operation sourceOperation, Operation targetOperation)
		{
			if (transformation == null || transformation.Id < 0 || sourceOperation == null || targetOperation == null)
			{
				return;
			}
			// Returns only when both operations are unsaved, so one saved operation is enough.
			if (sourceOperation.State != SaveState.Saved && targetOperation.State != SaveState.Saved)
			{
				return;
			}
			var sourceOperationDetail = sourceOperation.DetailsBase.FirstOrDefault();
			if (sourceOperationDetail == null || sourceOperationDetail.DetailId < 0)
			{
				return;
			}
			var targetOperationDetail = targetOperation.DetailsBase.FirstOrDefault();
			if (targetOperationDetail == null || targetOperationDetail.DetailId < 0)
			{
				return;
			}

			// The 09 entry holds the transformation id, the target's location and the first detail
			// id of source and target.
			InternalLogEntry.AddNew($"09|{transformation.Id.ToString(CultureInfo.InvariantCulture)}|{targetOperation.LocationId.ToString(CultureInfo.InvariantCulture)}|{sourceOperationDetail.DetailId.ToString(CultureInfo.InvariantCulture)}|{targetOperationDetail.DetailId.ToString(CultureInfo.InvariantCulture)}");
		}
	}

	public class LicensingStatus
	{
		private string _owner;
		private string _plan;
		private DateTime? _validFrom;
		private DateTime? _validUntil;
		private int _emptyGroups;
		private int _currentReplicas;
		private int _maxReplicas;
		private bool _allowRemoteWipe;
		private bool _trialUsed;
		private WarehouseLicenseInfo[] _warehouseLicenses;
		private bool _mineLorProTrialUsed;

		public string Owner
		{
			get => _owner;
			set => _owner = value;
		}

		public string Plan
		{
			get => _plan;
			set => _plan = value;
		}

		public DateTime? ValidFrom
		{
			get => _validFrom;
			set => _validFrom = value;
		}

		public DateTime? ValidUntil
		{
			get => _validUntil;
			set => _validUntil = value;
		}

		public int EmptyGroups
		{
			get => _emptyGroups;
			set => _emptyGroups = value;
		}

		public int CurrentReplicas
		{
			get => _currentReplicas;
			set => _currentReplicas = value;
		}

		public int MaxReplicas
		{
			get => _maxReplicas;
			set => _maxReplicas = value;
		}

		public bool AllowRemoteWipe
		{
			get => _allowRemoteWipe;
			set => _allowRemoteWipe = value;
		}

		public bool TrialUsed
		{
			get => _trialUsed;
			set => _trialUsed = value;
		}

		public WarehouseLicenseInfo[] WarehouseLicenses
		{
			get => _warehouseLicenses;
			set => _warehouseLicenses = value;
		}

		public bool MineLorProTrialUsed
		{
			get => _mineLorProTrialUsed;
			set => _mineLorProTrialUsed = value;
		}

		/// <summary>
		/// Uses ordinal, case-sensitive string equality with LicensingPlans.Free.
		/// </summary>
		public bool CheckIsFree()
		{
			return Plan == LicensingPlans.Free;
		}
	}

	public class LocationDescription
	{
		private long _id;
		private string _name;
		private Guid? _managedReplicaId;
		private bool _isDeleted;

		public long Id
		{
			get => _id;
			set => _id = value;
		}

		public string Name
		{
			get => _name;
			set => _name = value;
		}

		public Guid? ManagedByReplicaId
		{
			get => _managedReplicaId;
			set => _managedReplicaId = value;
		}

		public bool IsDeleted
		{
			get => _isDeleted;
			set => _isDeleted = value;
		}
	}
}
