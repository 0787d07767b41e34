using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>A value kept for a user under a property type. Only its cache is kept here, emptied when the sync brings changes of its table.</summary>
	public class UserProperty : ICacheableEntity<UserProperty>
	{
		public static CacheEntityCollection<UserProperty> Cache { get; } = new CacheEntityCollection<UserProperty> ();

		/// <summary>Raised with each of its values read from (written to) the database; a handler may change it (the GDPR field encryption).</summary>
		public static event EventHandler<DbFieldEventArgs> PropertyDeserialized
		{
			add => EntityTable<UserProperty>.PropertyDeserialized += value;
			remove => EntityTable<UserProperty>.PropertyDeserialized -= value;
		}

		public static event EventHandler<DbFieldEventArgs> PropertySerialized
		{
			add => EntityTable<UserProperty>.PropertySerialized += value;
			remove => EntityTable<UserProperty>.PropertySerialized -= value;
		}


		public long Id { get; set; } = -1;
	}
}
