// The name other parts give a user's rights level.
global using BaseUserLevel = Warehouse.Business.UserLevel;

namespace Warehouse.Business
{
	/// <summary>
	/// A user's rights level, stored as a number with the user; a higher level has more rights.
	/// </summary>
	public enum UserLevel
	{
		Operator = 0,
		Manager = 1,
		Administrator = 2,
		Owner = 3
	}

	public static class UserLevelExtensions
	{
		extension (UserLevel level)
		{
			public bool IsOwner => level == UserLevel.Owner;
		}

		extension (UserLevel)
		{
			/// <summary>The rights levels, for a report's filter, after the entry (-1) that lets every level through.</summary>
			public static KeyValuePair<long, string> [] GetAllFilters () =>
				new [] { new KeyValuePair<long, string> (-1, Translator.GetString ("All")) }
					.Concat (Enum.GetValues (typeof (UserLevel)).Cast<UserLevel> ().Select (level => new KeyValuePair<long, string> ((long) level, Translator.GetString (level.ToString ())))).ToArray ();
		}
	}
}
