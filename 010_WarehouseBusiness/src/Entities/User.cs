using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A user of the program: logs in with a password and gets the rights of a level.
	/// </summary>
	public class User : ICacheableEntity<User>
	{
		public const long DefaultId = 1;

		[DbColumn (DataField.UserId)]
		public long Id { get; set; } = -1;

		[DbColumn (DataField.UserCode, 255)]
		public string Code { get; set; } = string.Empty;

		[DbColumn (DataField.UserName, 255)]
		public string Name { get; set; } = string.Empty;

		[DbColumn (DataField.UserPassword, 255)]
		public string Password { get; set; } = string.Empty;

		[DbColumn (DataField.UserLevel)]
		public UserLevel UserLevel { get; set; } = UserLevel.Operator;

		[DbColumn (DataField.UserDeleted)]
		public bool Deleted { get; set; }

		[DbColumn (DataField.UserHideItemsPurchasePrice)]
		public bool HideItemsPurchasePrice { get; set; }

		[DbColumn (DataField.UserLockedLocationId)]
		public long LockedLocationId { get; set; } = -1;

		private static readonly CacheEntityCollection<User> cache = new CacheEntityCollection<User> ();
		public static CacheEntityCollection<User> Cache => cache;

		/// <summary>
		/// A user without a password logs in with an empty one.
		/// </summary>
		public bool CheckPassword (string password)
		{
			return (Password ?? string.Empty) == (password ?? string.Empty);
		}

		public User CommitChanges ()
		{
			BusinessDomain.DataAccessProvider.AddUpdateUser (this);
			cache.Set (this);
			return this;
		}

		public static LazyListModel<User> GetAll ()
		{
			return BusinessDomain.DataAccessProvider.GetAllUsers<User> ();
		}

		public static User GetById (long id)
		{
			User user = BusinessDomain.DataAccessProvider.GetUserById<User> (id);
			cache.Set (user);
			return user;
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}
