/*
 * Represents a CRM activity as an operation whose custom field values live in its property bag and
 * whose per-field rows are CrmActivityDetail items tagged with a field id. The activity type is
 * resolved lazily from ActivityTypeId and decides how GetFieldValue formats each stored value.
 * Commit saves the operation, its details and its properties inside one read-committed
 * transaction. The static lookups fetch every activity through GetAll and filter in memory.
 * GetByLot sorts newest first, and GetLatestFieldValueForLot and GetLotMetadata both depend on
 * that order.
 */
using Warehouse.Data;
using Warehouse.Business.Operations;
using Warehouse.Data.Model;
using Warehouse.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.CRM;

namespace Warehouse.AdvancedOperations.Business.Operations
{
	[Extension("/Warehouse/Business/Operations")]
	public class CrmActivity: OperationWithPropertiesBase
		<CrmActivityDetail>, IAdditionalOperation
	{
		public CrmActivity()
		{
			operationType = (OperationType)108;
		}
		public OperationType Type {
			get {
				return base.OperationType;
			}
		}

		string activityTypeId;
		/// <summary>
		/// Raw database mapping of the same backing field that ActivityTypeId uses, returned as
		/// stored with no fallback to the property bag.
		/// </summary>
		[DbColumn ((DataField)1041, true)]
		public string ActivityTypeIdColumn {
			get { return activityTypeId; }
			set { activityTypeId = value; }
		}

		public string ActivityTypeId {
			get {
				// An empty column falls back to the value kept in the property bag, so a type id
				// stored only as a property is still found.
				if (string.IsNullOrEmpty (activityTypeId))
					return base.GetStringPropertyValue (ResourceStrings.GetString (-936636891));
				return activityTypeId;
			}
			set {
				activityTypeId = value;
				// The setter writes both the field and the property, keeping the two sources in
				// step.
				base.SetPropertyValue (ResourceStrings.GetString (-936636891), value, false);
			}
		}

		string searchableFieldValues;
		[DbColumn ((DataField)1042, true)]
		public string SearchableFieldValues {
			get { return searchableFieldValues; }
			set { searchableFieldValues = value; }
		}

		CrmActivityTypeDefinition activityTypeDefinition;
		public CrmActivityTypeDefinition ActivityTypeDefinition {
			get {
				// The definition is looked up once and then cached. Guid.Parse throws
				// FormatException if the id is not a GUID, and changing ActivityTypeId later does
				// not clear the cached definition.
				if (activityTypeDefinition == null &&
				    !string.IsNullOrEmpty (ActivityTypeId))
					activityTypeDefinition =
						CrmActivityTypeManager.GetById (Guid.Parse (ActivityTypeId));
				return activityTypeDefinition;
			}
			set { activityTypeDefinition = value; }
		}

		public string GetFieldValue (string fieldCode)
		{
			// Field codes are field Guids in string form. An unknown code, a missing definition or
			// missing fields all give a null type and fall through to the plain string read.
			var fieldType = ActivityTypeDefinition?.Fields?.FirstOrDefault (
			    a => a.Id.ToString () == fieldCode)?.FieldType;

			switch (fieldType) {
				case CrmFieldType.Date:
					var dateVal = base.GetDateTimePropertyValue (fieldCode);
					return dateVal.HasValue ? BusinessDomain.GetFormattedDate (dateVal.Value) : null;
				case CrmFieldType.DateTime:
					var dateTimeVal = base.GetDateTimePropertyValue (fieldCode);
					return dateTimeVal.HasValue ? BusinessDomain.GetFormattedDateTime (dateTimeVal.Value) : null;
				case CrmFieldType.Boolean:
					var boolVal = base.GetIntPropertyValue (fieldCode);
					// Booleans are stored as integers. Any non-zero value gives the first
					// translated label, while null or zero gives the second.
					return boolVal.HasValue && boolVal.Value != 0 ? Translator.GetString (ResourceStrings.GetString (-936636860), (string)null) : Translator.GetString (ResourceStrings.GetString (-936636835), (string)null);
				default:
					return base.GetStringPropertyValue (fieldCode);
			}
		}

		public void SetFieldValue (string fieldCode, string value)
		{
			// Only the string overload passes false as the third argument. The other overloads use
			// the two-argument SetPropertyValue.
			base.SetPropertyValue (fieldCode, (object)value, false);
		}

		public void SetFieldValue (string fieldCode, long? value)
		{
			base.SetPropertyValue (fieldCode, (object)value);
		}

		public void SetFieldValue (string fieldCode, double? value)
		{
			base.SetPropertyValue (fieldCode, (object)value);
		}

		public void SetFieldValue (string fieldCode, DateTime? value)
		{
			base.SetPropertyValue (fieldCode, (object)value);
		}

		public CrmActivityDetail GetDetailForField (Guid fieldId)
		{
			var fid = fieldId;
			// Details carry their field id in a property. The first match wins, and null is
			// returned when there is none.
			return details.FirstOrDefault (
				a => a.GetStringPropertyValue (ResourceStrings.GetString (-936636918)) == fid.ToString ());
		}

		public void SetDetailForField (Guid fieldId, CrmActivityDetail detail)
		{
			// Any earlier detail for the same field is removed first, so each field id keeps at
			// most one detail.
			var existing = GetDetailForField (fieldId);
			if (existing != null)
				details.Remove (existing);
			detail.SetPropertyValue (ResourceStrings.GetString (-936636918), fieldId.ToString ());
			details.Add (detail);
		}

		#region IAdditionalOperation
		public Operation GetByOperationId (long operationId)
		{
			return GetById (operationId);
		}

		public Operation GetPendingOperation (long pId, long lId, long? refDocId)
		{
			return GetPending (pId, lId, refDocId);
		}
		#endregion

		public override void Commit ()
		{
			// When an edit is pending and RequestOperationEdit returns true, nothing is saved
			// here.
			if (isPendingEdit && BusinessDomain.RequestOperationEdit (this))
				return;
			var dbTransaction = new DbTransaction (BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted);
			try {
				dbTransaction.SnapshotObject (this, false);
				bool numberOfValuesDifferentFromDefault = true;
				// In these three states the operation is given a fresh id and the flag turns
				// false. Properties are then not preloaded, and the later calls receive false.
				switch (base.State) {
					case (OperationState)(-1):
					case (OperationState)(-10):
					case (OperationState)(-2):
						id = CreateNewId ();
						numberOfValuesDifferentFromDefault = false;
						break;
				}
				if (numberOfValuesDifferentFromDefault)
					LoadAllProperties ();
				// An activity with no details is given one placeholder detail with quantity 1
				// before it is saved.
				if (!details.Any (foundAttr => !string.IsNullOrEmpty (foundAttr.GetStringPropertyValue (ResourceStrings.GetString (-936636918))))
				    && details.Count == 0)
					details.Add (new CrmActivityDetail () { Quantity = 1 });

				BusinessDomain.DataAccessProvider.AddUpdateOperation (this,
				    details,
				false, (ItemsManagementType)0, false, (DataField)795, true);
				base.CommitPropertiesAndFinalize (numberOfValuesDifferentFromDefault, default(OperationType?), true);
				EvaluatePartnerTargetFields ();
				AfterOperationSaved (numberOfValuesDifferentFromDefault);
				// This line is reached only if every step above succeeds. An exception skips it,
				// and the finally block only disposes the transaction.
				dbTransaction.Complete ();

			} finally {
				dbTransaction.Dispose ();
			}
		}

		void EvaluatePartnerTargetFields ()
		{
			if (ActivityTypeDefinition == null || PartnerId <= 0)
				return;
			foreach (var field in ActivityTypeDefinition.Fields) {
				if (field.TargetEntity != CrmTargetEntity.Partner)
					continue;
				if (string.IsNullOrEmpty (field.TargetPropertyKey))
					continue;
				GetFieldValue (field.Id.ToString ());
			}
		}

		public static LazyListModel<CrmActivity> GetAll (DataQuery dataQuery,
		    CrmActivitySearchSources sources = CrmActivitySearchSources.None,
		    string[] customFieldKeys = null)
		{
			return Configuration.DataProviderExtender.GetAllCrmActivities<CrmActivity>
				(dataQuery, sources, customFieldKeys);
		}

		public static CrmActivity GetById (long id)
		{
			// After loading with partner data, the details are loaded and IsDirty is reset, so a
			// freshly loaded activity counts as unchanged.
			var loadedOperation = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById
				<CrmActivity> ((OperationType)108, id);
			if (loadedOperation != null) {
				loadedOperation.LoadDetails (false, null);
				loadedOperation.IsDirty = false;
			}
			return loadedOperation;
		}

		public static CrmActivity GetPending (long pId, long lId, long? refDocId)
		{
			// Same pattern as GetById, but refDocId is passed on to LoadDetails.
			CrmActivity pendingOperationWithPartner = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<CrmActivity> ((OperationType)108, pId, lId);
			if (pendingOperationWithPartner != null) {
				pendingOperationWithPartner.LoadDetails (false, refDocId);
				pendingOperationWithPartner.IsDirty = false;
			}
			return pendingOperationWithPartner;
		}

		public static List<CrmActivity> GetByLot (long lotId)
		{
			// Loads every activity and its details, then filters in memory. The result is sorted
			// by Date, newest first.
			var all = CrmActivity.GetAll (new DataQuery ());
			var result = new List<CrmActivity> ();
			foreach (var act in all) {
				act.LoadDetails (false, null);
				if (act.Details.Any (a => a.LotId == lotId))
					result.Add (act);
			}
			return result.OrderByDescending (a => a.Date).ToList ();
		}

		public static List<CrmActivity> GetByPartner (long partnerId)
		{
			// Also scans all activities, but details are not loaded because only PartnerId is
			// compared.
			var all = CrmActivity.GetAll (new DataQuery ());
			var result = new List<CrmActivity> ();
			foreach (var act in all) {
				if (act.PartnerId == partnerId)
					result.Add (act);
			}
			return result.OrderByDescending (a => a.Date).ToList ();
		}

		public static string GetLatestFieldValueForLot (long lotId, string fieldCode)
		{
			// Because GetByLot returns newest first, this gives the most recent non-empty
			// formatted value, or null when there is none.
			foreach (var act in GetByLot (lotId)) {
				var val = act.GetFieldValue (fieldCode);
				if (!string.IsNullOrEmpty (val))
					return val;
			}
			return null;
		}

		public static Dictionary<string, string> GetLotMetadata (long lotId)
		{
			var activities = GetByLot (lotId);
			var metadata = new Dictionary<string, string> ();
			// Walks from oldest to newest so that newer activities overwrite older values. For
			// example, a field holding 5 in an older activity and 7 in a newer one ends as 7.
			// Empty values never overwrite, and keys are field Guid strings.
			for (int i = activities.Count - 1; i >= 0; i--) {
				var act = activities [i];
				if (act.ActivityTypeDefinition == null)
					continue;
				foreach (var field in act.ActivityTypeDefinition.Fields) {
					var val = act.GetFieldValue (field.Id.ToString ());
					if (!string.IsNullOrEmpty (val))
						metadata [field.Id.ToString ()] = val;
				}
			}
			return metadata;
		}
	}
}
