using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A workstation (a computer the program runs on) whose settings a settings page shows: the
	/// settings dialog passes none, and the pages then show the settings this one uses.
	/// </summary>
	public class Workstation : ICacheableEntity<Workstation>
	{
		private static readonly EntityTable<Workstation> table = new EntityTable<Workstation> ("workstations", "Name");

		public static CacheEntityCollection<Workstation> Cache { get; } = new CacheEntityCollection<Workstation> ();

		public long Id { get; set; } = -1;

		/// <summary>Whether the workstation is stored in the database (it has an id there).</summary>
		public bool IsSaved => Id > 0;
		/// <summary>The computer's name.</summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>The workstations stored, in the order they were added.</summary>
		public static List<Workstation> GetAll ()
		{
			return table.GetAll ();
		}

		/// <summary>The workstations by their ids for a report's filter, after the entry (-1) that lets every workstation through.</summary>
		public static KeyValuePair<long, string> [] GetAllFilters ()
		{
			return new [] { new KeyValuePair<long, string> (-1, Translator.GetString ("All")) }
				.Concat (GetAll ().Select (workstation => new KeyValuePair<long, string> (workstation.Id, workstation.Name))).ToArray ();
		}

		/// <summary>Stores this workstation under its id in the database of <paramref name="provider"/> (the local replica) when it is not there, so it is the current one there too.</summary>
		public void SetAsCurrent (DataProvider provider)
		{
			if (provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM workstations WHERE ID = @id", new DbParam ("id", Id)) == 0)
				provider.ExecuteNonQuery ("INSERT INTO workstations (ID, Name) VALUES (@id, @name)", new DbParam ("id", Id), new DbParam ("name", Name));
		}

		/// <summary>The workstation named <paramref name="name"/>; a new one is stored.</summary>
		internal static Workstation GetOrAdd (string name)
		{
			Workstation workstation = table.GetFirst ("Name = @name", new DbParam ("name", name));
			if (workstation == null)
				table.Save (workstation = new Workstation { Name = name });
			return workstation;
		}
	}
}
