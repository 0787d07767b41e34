/*
 * Resolves location, partner and item ids through the business caches. When an id is no longer
 * cached, it deletes the stored touch-screen entity that still refers to it. The lookup result,
 * null included, is returned either way.
 */
using System;
using System.Linq;
using Warehouse.Business.Entities;
using Entity = Warehouse.TouchScreen.Entity;

static class EntityLookup {

	public static Location FindLocation(long locationId) {
		var dbLocation = Location.Cache.GetById(locationId);
		if (dbLocation == null) {
			DeleteEntity(locationId, item => item.Type == "SettingsLocationFiscal" || item.Type == "SettingsLocationWarehouse");
		}
		return dbLocation;
	}

	public static Partner FindPartner(long partnerId) {
		var dbPartner = Partner.Cache.GetById(partnerId);
		if (dbPartner == null) {
			DeleteEntity(partnerId, item => item.Type == "SettingsPartner");
		}
		return dbPartner;
	}

	public static Item FindItem(long itemId) {
		// A negative id returns null without a lookup or any deletion.
		if (itemId < 0) return null;
		var dbItem = Item.Cache.GetById(itemId);
		if (dbItem == null) {
			DeleteEntity(itemId, item => item.Type == "SettingsItem");
		}
		return dbItem;
	}

	static void DeleteEntity(long idToDelete, Func<Entity, bool> filterFunc) {
		// Only the first entity matching both the id and the type filter is deleted.
		var entityToDelete = Entity.Get(true).Where(e => e.EntityId == idToDelete).FirstOrDefault(filterFunc);
		if (entityToDelete != null) {
			Entity.Delete(entityToDelete.Id);
		}
	}


}
