using System.Collections.Concurrent;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A typed value kept beside an item (its weight, an ESL tag, a due date rule ...). The type
	/// is a Guid; a type registered in <see cref="AllPropertyTypes"/> is read by its own class,
	/// which may add operation properties to the details of the item and fill them when the
	/// operation is saved.
	/// </summary>
	public class ItemProperty : IIdentifiableEntity
	{
		private const string Table = "goodsproperties";

		/// <summary>The classes that read the properties of each type.</summary>
		public static Dictionary<Guid, Type> AllPropertyTypes { get; } = new Dictionary<Guid, Type> {
			{ ItemWeightProperty.StaticTypeId, typeof (ItemWeightProperty) },
			{ ItemEslTagProperty.StaticTypeId, typeof (ItemEslTagProperty) },
			{ ItemExpirationPeriodProperty.StaticTypeId, typeof (ItemExpirationPeriodProperty) },
			{ ItemLocationPriceProperty.StaticTypeId, typeof (ItemLocationPriceProperty) },
			{ ItemLocationMinimalQuantityProperty.StaticTypeId, typeof (ItemLocationMinimalQuantityProperty) },
			{ ItemLocationNominalQuantityProperty.StaticTypeId, typeof (ItemLocationNominalQuantityProperty) },
			{ ItemPartnerCodeProperty.StaticTypeId, typeof (ItemPartnerCodeProperty) },
			{ ItemPartnerNameProperty.StaticTypeId, typeof (ItemPartnerNameProperty) }
		};

		/// <summary>The properties of the items read so far, by item.</summary>
		public static ItemPropertyCache Cache { get; } = new ItemPropertyCache ();

		public long Id { get; set; } = -1;
		public long ItemId { get; set; }
		public Guid TypeId { get; set; }
		public long? IntValue { get; set; }
		public double? NumberValue { get; set; }
		public string StringValue { get; set; }
		public DateTime? DateValue { get; set; }

		private string TypeKey
		{
			get { return TypeId.ToString (); }
			set { TypeId = new Guid (value); }
		}

		/// <summary>Called when a detail of the item is evaluated in an operation.</summary>
		public virtual void AfterItemEvaluate (OperationDetail detail)
		{
		}

		/// <summary>Fills an operation property this one added when the operation is saved; false when nothing was set.</summary>
		public virtual bool AfterOperationCommit (OperationProperty property, Operation operation, OperationDetail detail)
		{
			return false;
		}

		/// <summary>The properties that match every filter given: of the item, of the type, with the value.</summary>
		public static List<ItemProperty> GetAll (long? itemId, Guid? typeId = null, long? intValue = null, string stringValue = null)
		{
			var filters = new List<string> ();
			var parameters = new List<DbParam> ();
			foreach (var filter in new (string column, object value) [] {
				("ItemID", itemId), ("TypeID", typeId?.ToString ()), ("IntValue", intValue), ("StringValue", stringValue) }) {
				if (filter.value == null)
					continue;
				filters.Add ($"{filter.column} = @p{parameters.Count}");
				parameters.Add (new DbParam ("p" + parameters.Count, filter.value));
			}
			return BusinessDomain.DataAccessProvider.ExecuteList<ItemProperty> (
				$"SELECT ID AS Id, ItemID AS ItemId, TypeID AS TypeKey, IntValue, NumberValue, StringValue, DateValue FROM {Table}" +
				(filters.Count == 0 ? string.Empty : " WHERE " + string.Join (" AND ", filters)) + " ORDER BY ID", parameters.ToArray ())
				.Select (Create).ToList ();
		}

		private static ItemProperty Create (ItemProperty raw)
		{
			if (!AllPropertyTypes.TryGetValue (raw.TypeId, out Type type))
				return raw;

			var property = (ItemProperty) Activator.CreateInstance (type, true);
			property.Id = raw.Id;
			property.ItemId = raw.ItemId;
			property.TypeId = raw.TypeId;
			property.IntValue = raw.IntValue;
			property.NumberValue = raw.NumberValue;
			property.StringValue = raw.StringValue;
			property.DateValue = raw.DateValue;
			return property;
		}

		public void CommitChanges ()
		{
			DataProvider provider = BusinessDomain.DataAccessProvider;
			var values = new [] { new DbParam ("item", ItemId), new DbParam ("type", TypeKey), new DbParam ("int", IntValue),
				new DbParam ("number", NumberValue), new DbParam ("string", StringValue), new DbParam ("date", DateValue), new DbParam ("id", Id) };
			if (Id >= 0)
				provider.ExecuteNonQuery ($"UPDATE {Table} SET ItemID = @item, TypeID = @type, IntValue = @int, NumberValue = @number, StringValue = @string, DateValue = @date WHERE ID = @id", values);
			else
				using (var transaction = new DbTransaction (provider)) {
					provider.ExecuteNonQuery ($"INSERT INTO {Table} (ItemID, TypeID, IntValue, NumberValue, StringValue, DateValue) VALUES (@item, @type, @int, @number, @string, @date)", values);
					Id = provider.GetLastAutoId ();
					transaction.Complete ();
				}
			Cache.Remove (ItemId);
		}

		public static void Delete (long id)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ($"DELETE FROM {Table} WHERE ID = @id", new DbParam ("id", id));
			Cache.ClearRequest (true);
		}
	}

	public class ItemPropertyCache
	{
		private ConcurrentDictionary<long, List<ItemProperty>> properties = new ConcurrentDictionary<long, List<ItemProperty>> ();
		private bool completeLoad;

		public List<ItemProperty> Get (long itemId)
		{
			return completeLoad ? properties.GetOrAdd (itemId, id => new List<ItemProperty> ()) : properties.GetOrAdd (itemId, id => ItemProperty.GetAll (id));
		}

		/// <summary>Reads the properties of all the items at once, so that later reads ask the database nothing.</summary>
		public void EnsureCompleteLoad ()
		{
			if (completeLoad)
				return;

			properties = new ConcurrentDictionary<long, List<ItemProperty>> (ItemProperty.GetAll (null)
				.GroupBy (p => p.ItemId).ToDictionary (g => g.Key, g => g.ToList ()));
			completeLoad = true;
		}

		public void Remove (long itemId)
		{
			properties.TryRemove (itemId, out _);
			completeLoad = false;
		}

		/// <summary>Forgets what was read (the table was changed elsewhere, by a sync).</summary>
		public void ClearRequest (bool clear)
		{
			if (!clear)
				return;

			properties.Clear ();
			completeLoad = false;
		}
	}
}
