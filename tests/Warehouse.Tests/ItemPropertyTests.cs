using System.Linq;
using Warehouse.Business.Entities;
using Xunit;

namespace Warehouse.Tests
{
	public class ItemPropertyTests
	{
		[Theory, MemberData (nameof (BusinessTests.Providers), MemberType = typeof (BusinessTests))]
		public void ItemPropertiesAreSavedAndReadBackByTheClassOfTheirType (string kind)
		{
			using (new BusinessTests ()) {
				if (!BusinessTests.ConnectNewDatabase (kind))
					return;

				ItemProperty.Cache.ClearRequest (true);
				Item item = new Item { Name = "Apples" }.CommitChanges ();
				new ItemWeightProperty { ItemId = item.Id, Weight = 0.25, Tolerance = 5 }.CommitChanges ();
				new ItemEslTagProperty { ItemId = item.Id, StringValue = "AA:BB:CC" }.CommitChanges ();
				new ItemProperty { ItemId = item.Id + 1, TypeId = Guid.NewGuid (), IntValue = 3 }.CommitChanges ();

				ItemWeightProperty weight = item.Properties.OfType<ItemWeightProperty> ().Single ();
				Assert.Equal (0.25, weight.Weight);
				Assert.Equal (5, weight.Tolerance);
				Assert.Equal ("AA:BB:CC", ItemProperty.GetAll (null, ItemEslTagProperty.StaticTypeId, null, null).Single ().StringValue);

				// a type no class is registered for is read as a plain property
				ItemProperty.Cache.EnsureCompleteLoad ();
				Assert.Equal (typeof (ItemProperty), ItemProperty.Cache.Get (item.Id + 1).Single ().GetType ());

				// a change is saved over the stored value, and the cache reads it again
				weight.Weight = 0.3;
				weight.CommitChanges ();
				Assert.Equal (0.3, ItemProperty.Cache.Get (item.Id).OfType<ItemWeightProperty> ().Single ().Weight);
				Assert.Equal (2, ItemProperty.GetAll (item.Id).Count);
			}
		}
	}
}
