using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A typed value attached to an entity (a partner, a location, an item): its type says what it
	/// means, and the subclass of a known type reads it. Each kind of entity keeps its properties
	/// in a table of its own.
	/// </summary>
	public abstract class EntityProperty : IIdentifiableEntity
	{
		public long Id { get; set; } = -1;
		public long OwnerId { get; set; }
		public long TypeId { get; set; }
		public long? IntValue { get; set; }
		public string StringValue { get; set; }
		public DateTime? DateValue { get; set; }

		protected static List<T> Load<T> (string table, Func<long, T> create, long ownerId, long? typeId) where T : EntityProperty
		{
			var parameters = new List<DbParam> { new DbParam ("owner", ownerId) };
			string where = "OwnerID = @owner";
			if (typeId != null) {
				where += " AND TypeID = @type";
				parameters.Add (new DbParam ("type", typeId.Value));
			}
			return BusinessDomain.DataAccessProvider.ExecuteList<RawProperty> (
				$"SELECT ID AS Id, OwnerID AS OwnerId, TypeID AS TypeId, IntValue, StringValue, DateValue FROM {table} WHERE {where} ORDER BY ID", parameters.ToArray ())
				.Select (raw => {
					T property = create (raw.TypeId);
					property.Id = raw.Id;
					property.OwnerId = raw.OwnerId;
					property.TypeId = raw.TypeId;
					property.IntValue = raw.IntValue;
					property.StringValue = raw.StringValue;
					property.DateValue = raw.DateValue;
					return property;
				}).ToList ();
		}

		protected void Save (string table)
		{
			DataProvider provider = BusinessDomain.DataAccessProvider;
			var values = new [] { new DbParam ("owner", OwnerId), new DbParam ("type", TypeId), new DbParam ("int", IntValue),
				new DbParam ("string", StringValue), new DbParam ("date", DateValue), new DbParam ("id", Id) };
			if (Id >= 0) {
				provider.ExecuteNonQuery ($"UPDATE {table} SET OwnerID = @owner, TypeID = @type, IntValue = @int, StringValue = @string, DateValue = @date WHERE ID = @id", values);
				return;
			}
			using (var transaction = new DbTransaction (provider)) {
				provider.ExecuteNonQuery ($"INSERT INTO {table} (OwnerID, TypeID, IntValue, StringValue, DateValue) VALUES (@owner, @type, @int, @string, @date)", values);
				Id = provider.GetLastAutoId ();
				transaction.Complete ();
			}
		}

		private sealed class RawProperty
		{
			public long Id { get; set; }
			public long OwnerId { get; set; }
			public long TypeId { get; set; }
			public long? IntValue { get; set; }
			public string StringValue { get; set; }
			public DateTime? DateValue { get; set; }
		}
	}
}
