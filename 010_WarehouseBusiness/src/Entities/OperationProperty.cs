using System.Globalization;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A value kept beside an operation under a key (an invoice number, an export that waits for
	/// its upload), with the state of the work it stands for.
	/// </summary>
	public class OperationProperty : IIdentifiableEntity
	{
		public enum StatusType
		{
			Pending,
			Active = Pending,
			/// <summary>The value as the touch screen's kitchen lines name it when it is set (served, ready ...).</summary>
			Added = Pending,
			/// <summary>The work is still to do (the loyalty sync's name of a pending value).</summary>
			Processing = Pending,
			Completed,
			Deleted,
			/// <summary>The work cannot be done (its operation is gone).</summary>
			Error
		}

		/// <summary>What a sale made by a booking stands for under it (kept as its parent's property): its lines, a payment, a deposit.</summary>
		public enum ChildOperationType
		{
			None,
			DetailsForParent,
			BookingPayment,
			BookingFirstDeposit,
			BookingDepositsAfterFirst
		}

		private static readonly EntityTable<OperationProperty> table = new EntityTable<OperationProperty> ("operationproperties",
			"OperType=OperationType", "OperationNumber", "PropertyKey=Key", "StringValue", "Status", "Timestamp");

		/// <summary>The keys a note keeps the number and date of the document it refers to under.</summary>
		public const string PropertyReferenceNumber = "ReferenceNumber";
		/// <summary>The key of an outside service's invoice (a METRO invoice) that the operation was imported from.</summary>
		public const string CONNECTOR_INVOICE_ID = "ConnectorInvoiceId";
		public const string PropertyReferenceDate = "ReferenceDate";

		/// <summary>The keys a sale to be sent to an outside system is marked under: pending (its value the
		/// workstation that sends it), and sent to Navision.</summary>
		public const string SectionNameSync = "Sync";
		public const string SectionNameNav = "Sync.Nav";

		public long Id { get; set; } = -1;
		public OperationType? OperationType { get; set; }

		/// <summary>A copy of the value (with the same Id, until the caller gives it another).</summary>
		public OperationProperty Clone () => (OperationProperty) MemberwiseClone ();

		public long? OperationNumber { get; set; }
		/// <summary>The line the value is kept for, where it is kept for one of the operation's lines; not stored with operation values.</summary>
		public long? OperationDetailId { get; set; }
		public string Key { get; set; } = string.Empty;
		public string StringValue { get; set; }
		public StatusType Status { get; set; }
		/// <summary>When the value was last saved.</summary>
		public DateTime Timestamp { get; set; }

		/// <summary>The value as a whole number, or null when it holds none.</summary>
		public long? IntValue
		{
			get { return long.TryParse (StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : (long?) null; }
			set { StringValue = ToStringValue (value); }
		}

		private double? numberValue;

		/// <summary>The value as a number: the one a line's column set to show beside its text (not saved), else the one the text holds, or null.</summary>
		public double? NumberValue
		{
			get { return numberValue ?? (double.TryParse (StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : (double?) null); }
			set { numberValue = value; }
		}

		/// <summary>The value as a moment, or null when it holds none.</summary>
		public DateTime? DateValue
		{
			get { return DateTime.TryParse (StringValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value) ? value : (DateTime?) null; }
			set { StringValue = ToStringValue (value); }
		}

		/// <summary>The item property that added this one to a detail, and fills it when the operation is saved.</summary>
		public ItemProperty SourceProperty { get; set; }

		/// <summary>How a value is kept as text: numbers and moments in the invariant culture, null as null.</summary>
		public static string ToStringValue (object value)
		{
			switch (value) {
			case DateTime moment: return moment.ToString ("o", CultureInfo.InvariantCulture);
			case double number: return number.ToString ("R", CultureInfo.InvariantCulture);
			case IFormattable formattable: return formattable.ToString (null, CultureInfo.InvariantCulture);
			default: return value?.ToString ();
			}
		}

		public OperationProperty CommitChanges ()
		{
			Timestamp = BusinessDomain.Now;
			table.Save (this);
			return this;
		}

		/// <summary>The texts kept under a key by operations of a type, each once, for an entry to suggest (those holding <paramref name="contains"/> when it is given).</summary>
		public static IEnumerable<string> GetStringSuggestions (OperationType operationType, string key, string contains = null)
		{
			return GetAll (operationType, key: key, stringValueContains: contains).Select (p => p.StringValue).Where (v => !string.IsNullOrEmpty (v)).Distinct ().ToList ();
		}

		/// <summary>
		/// The properties that match every filter given, in the order they were stored: the value
		/// equal to <paramref name="stringValueExact"/>, or holding <paramref name="stringValueContains"/>.
		/// </summary>
		public static List<OperationProperty> GetAll (OperationType? operationType = null, long? operationNumber = null, long? id = null, string key = null,
			long [] operationNumbers = null, string stringValueExact = null, string stringValueContains = null, StatusType? status = null, long [] intValues = null)
		{
			var filters = new List<string> ();
			var parameters = new List<DbParam> ();
			foreach (var filter in new (string column, string op, object value) [] {
				("OperType", "=", (int?) operationType), ("OperationNumber", "=", operationNumber), ("ID", "=", id), ("PropertyKey", "=", key),
				("StringValue", "=", stringValueExact), ("StringValue", "LIKE", stringValueContains == null ? null : "%" + stringValueContains + "%"), ("Status", "=", (int?) status) }) {
				if (filter.value == null)
					continue;
				filters.Add ($"{filter.column} {filter.op} @p{parameters.Count}");
				parameters.Add (new DbParam ("p" + parameters.Count, filter.value));
			}
			if (intValues != null) {
				filters.Add (intValues.Length == 0 ? "1 = 0" : $"StringValue IN ({string.Join (", ", intValues.Select ((v, i) => "@v" + i))})");
				parameters.AddRange (intValues.Select ((v, i) => new DbParam ("v" + i, v.ToString (CultureInfo.InvariantCulture))));
			}
			if (operationNumbers != null)
				filters.Add (operationNumbers.Length == 0 ? "1 = 0" : $"OperationNumber IN ({string.Join (", ", operationNumbers.Select (n => (long?) n))})");
			return table.GetAll (filters.Count == 0 ? null : string.Join (" AND ", filters), parameters.ToArray ());
		}

		/// <summary>The keys of the properties set for the operation type itself (no operation number), the active ones only when asked.</summary>
		public static List<string> GetAddonProperties (OperationType operationType, bool activeOnly = false)
		{
			return GetAll (operationType, 0, status: activeOnly ? StatusType.Active : (StatusType?) null).Select (p => p.Key).ToList ();
		}

		public static void Delete (long id)
		{
			table.Delete (id);
		}

		public static OperationProperty GetById (long id)
		{
			return GetAll (id: id).FirstOrDefault ();
		}

		/// <summary>
		/// When a value of the keys was last saved for operations of the types, and how many such
		/// values there are, counting those saved after <paramref name="since"/> (all of them without
		/// it) and those of <paramref name="ids"/>: what a poll compares to see that values changed.
		/// </summary>
		public static ObjectsContainer<DateTime, long> GetLastUpdate (OperationType [] types, long [] ids, DateTime? since, string [] keys)
		{
			var parameters = new List<DbParam> { new DbParam ("since", since) };
			string typeList = Operations.Operation.GetParameterList ("type", types.Cast<object> (), parameters);
			string keyList = Operations.Operation.GetParameterList ("key", keys, parameters);
			string idList = Operations.Operation.GetParameterList ("id", ids.Cast<object> (), parameters);
			ObjectsContainer<DateTime?, long> last = BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<DateTime?, long>> (
				$"SELECT MAX(Timestamp), COUNT(*) FROM operationproperties WHERE OperType IN ({typeList}) AND PropertyKey IN ({keyList}) AND (@since IS NULL OR Timestamp > @since OR ID IN ({idList}))",
				parameters.ToArray ()).FirstOrDefault ();
			return new ObjectsContainer<DateTime, long> (last?.Value1 ?? DateTime.MinValue, last?.Value2 ?? 0);
		}
	}
}
