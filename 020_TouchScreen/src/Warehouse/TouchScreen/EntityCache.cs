/*
 * Looks up locations, customers and items from their caches. When a lookup misses, it deletes an
 * entity record whose DatabaseName equals the requested id and whose Type matches the kind asked
 * for. Each getter returns the cached object or null, and cleanup runs only on a miss. A location
 * miss matches both Location and LocationGroup records.
 */
namespace Warehouse.TouchScreen
{
	using System;
	using System.Collections.Generic;
	using Warehouse;
	using Warehouse.Business.Entities;

	public class EntityCache
	{
		public EntityCache ()
		{
		}

		public static Location GetLocation (long locationId)
		{
			Location location = Location.Cache.GetById (locationId);

			if (location == null) {
				RemoveInvalidCacheEntities (locationId, delegate (Entity item) {
					return item.Type == "Location" || item.Type == "LocationGroup";
				});
			}

			return location;
		}

		public static Partner GetCustomer (long partnerId)
		{
			Partner customer = Partner.Cache.GetById (partnerId);

			if (customer == null) {
				RemoveInvalidCacheEntities (partnerId, delegate (Entity item) {
					return item.Type == "Customer";
				});
			}

			return customer;
		}

		public static Item GetItem (long itemId)
		{
			// Negative ids return null at once, so neither the cache nor the cleanup is touched.
			if (itemId < 0) {
				return null;
			}

			Item item = Item.Cache.GetById (itemId);

			if (item == null) {
				RemoveInvalidCacheEntities (itemId, delegate (Entity entity) {
					return entity.Type == "Item";
				});
			}

			return item;
		}

		private static void RemoveInvalidCacheEntities (long id, Predicate<Entity> validator)
		{
			Dictionary<string, object> criteria = new Dictionary<string, object> ();
			criteria.Add ("DatabaseName", id);

			List<Entity> results = new List<Entity> (Entity.StaticEntity.GetEntities (criteria));
			// Only the first record passing the predicate is deleted; other records with the same
			// id stay.
			Entity entity = results.Find (validator);

			if (entity != null) {
				Entity.Delete (entity.Id);
			}
		}
	}
}
