using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A user of the program: logs in with a password and gets the rights of a level.
	/// </summary>
	public partial class User : ICacheableEntity<User>, IPersistableEntity<User>
	{
		public const long DefaultId = 1;

		/// <summary>Whether the user is stored in the database (it has an id there).</summary>
		public bool IsSaved => Id > 0;

		/// <summary>Raised with each of its values read from (written to) the database; a handler may change it (the GDPR field encryption).</summary>
		public static event EventHandler<DbFieldEventArgs> PropertyDeserialized
		{
			add => EntityTable<User>.PropertyDeserialized += value;
			remove => EntityTable<User>.PropertyDeserialized -= value;
		}

		public static event EventHandler<DbFieldEventArgs> PropertySerialized
		{
			add => EntityTable<User>.PropertySerialized += value;
			remove => EntityTable<User>.PropertySerialized -= value;
		}


		private static readonly EntityTable<User> table = new EntityTable<User> ("users",
			"Code", "Name", "Password", "UserLevel", "GroupID=GroupId", "Deleted", "Name2", "CardNo",
			"LockedPartnerID=LockedPartnerId", "DefaultPartnerID=DefaultPartnerId", "DefaultLocationID=DefaultLocationId", "MaxAllowedDiscount", "AllowZeroPrices");

		public long Id { get; set; } = -1;
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;
		public UserLevel UserLevel { get; set; } = UserLevel.Operator;
		public long GroupId { get; set; } = 1;
		public bool Deleted { get; set; }
		public bool HideItemsPurchasePrice { get; set; }
		/// <summary>Whether the user is not shown how much of an item a location holds.</summary>
		public bool HideItemsAvailability { get; set; }
		/// <summary>The only location the user works in, or -1 for any.</summary>
		public long LockedLocationId { get; set; } = -1;
		/// <summary>The group of locations the user works in, or 0 for any.</summary>
		public long LockedLocationGroupId { get; set; }

		public static CacheEntityCollection<User> Cache { get; } = new CacheEntityCollection<User> ();

		/// <summary>
		/// A user without a password logs in with an empty one.
		/// </summary>
		/// <summary>Whether the user may use the named resource of the restriction tree.</summary>
		public bool HasAccess (string name)
		{
			return BusinessDomain.RestrictionTree.HasAccess (name, this);
		}

		public bool CheckPassword (string password)
		{
			return (Password ?? string.Empty) == (password ?? string.Empty);
		}

		public User CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		/// <summary>The users that are not deleted.</summary>
		public static List<User> GetAll ()
		{
			return table.GetAll ("Deleted = 0");
		}

		/// <summary>The users that are not deleted, of the group where it is given, marked with any of the tags.</summary>
		public static List<User> GetAll (long? groupId, long [] tagIds)
		{
			return GetAll ().Where (user => (groupId == null || user.GroupId == groupId) &&
				tagIds.Any (tag => UsersTag.ConnectionCache.CheckIfAssigned (user.Id, tag))).ToList ();
		}

		public static User GetById (long id)
		{
			return table.GetById (id);
		}

		public static User GetByName (string name)
		{
			return table.GetFirst ("Name = @name AND Deleted = 0", new Warehouse.Data.DbParam ("name", name));
		}

		/// <summary>The user whose card has the number, in any letter case.</summary>
		public static User GetByCard (string cardNumber)
		{
			return table.GetFirst ("LOWER(CardNo) = LOWER(@card) AND Deleted = 0", new Warehouse.Data.DbParam ("card", cardNumber));
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>The name as documents print it.</summary>
		public string Name2 { get; set; } = string.Empty;
		/// <summary>The number of the card the user identifies with.</summary>
		public string CardNo { get; set; } = string.Empty;
		/// <summary>The only customer the user sells to on the touch screen, or 0 for any.</summary>
		public long LockedPartnerId { get; set; }
		/// <summary>The customer a new touch-screen order starts with, or 0 for none.</summary>
		public long DefaultPartnerId { get; set; }
		/// <summary>The location the user's end-of-day report is for when the user is locked to none, or 0.</summary>
		public long DefaultLocationId { get; set; }
		/// <summary>The largest discount, in percent, the user may give without another user's consent.</summary>
		public double MaxAllowedDiscount { get; set; } = 100;
		/// <summary>Whether the user may sell at a price of zero.</summary>
		public bool AllowZeroPrices { get; set; } = true;
		/// <summary>The search source the CRM activities list was last narrowed to.</summary>
		public string LastCrmActivityFilterType { get; set; }
	}
}
