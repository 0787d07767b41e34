using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// What a group of entities and a tag have in common: its Id and the name it is shown by.
	/// </summary>
	public abstract class GroupBase
	{
		public long Id { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
	}

	/// <summary>
	/// A group that items, partners or locations are sorted into. A group knows its parent by
	/// the parent's code, and is known to other databases by its Guid.
	/// </summary>
	public abstract class GroupBase<T> : GroupBase, ICacheableEntity<T> where T : GroupBase<T>, new ()
	{
		private static EntityTable<T> table;

		private static EntityTable<T> Table => table ??= new EntityTable<T> (new T ().TableName, "Code", "Name", "ParentCode", "Guid");

		protected abstract string TableName { get; }

		public string Code { get; set; } = string.Empty;
		public string ParentCode { get; set; } = string.Empty;
		public string Guid { get; set; } = System.Guid.NewGuid ().ToString ();

		/// <summary>Sets the parent group; null makes this a top group.</summary>
		public T Parent
		{
			set { ParentCode = value?.Code ?? string.Empty; }
		}

		public static CacheEntityCollection<T> Cache { get; } = new CacheEntityCollection<T> ();

		/// <summary>The groups right under this one.</summary>
		public List<T> Children => GetAll ().Where (g => g.ParentCode == Code && g.Id != Id).ToList ();

		/// <summary>
		/// Saves the group; a group given the Id of one that is not stored yet is stored under that Id.
		/// </summary>
		public virtual T CommitChanges ()
		{
			var group = (T) this;
			if (Id > 0 && GetById (Id) == null)
				Table.Insert (group, true);
			else
				Table.Save (group);
			Cache.Set (group);
			return group;
		}

		public static List<T> GetAll ()
		{
			return Table.GetAll ();
		}

		public static T GetById (long id)
		{
			return Table.GetById (id);
		}

		public static T GetByCode (string code)
		{
			return Table.GetFirst ("Code = @code", new DbParam ("code", code));
		}

		public static T GetByGuid (string guid)
		{
			return Table.GetFirst ("Guid = @guid", new DbParam ("guid", guid));
		}

		public override string ToString ()
		{
			return Name;
		}
	}

	public partial class ItemsGroup : GroupBase<ItemsGroup>
	{
		protected override string TableName => "goodsgroups";
	}

	public class PartnersGroup : GroupBase<PartnersGroup>
	{
		protected override string TableName => "partnersgroups";
	}

	public class LocationsGroup : GroupBase<LocationsGroup>
	{
		protected override string TableName => "objectsgroups";
	}
}
