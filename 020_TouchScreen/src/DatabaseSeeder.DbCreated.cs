/*
 * After a database is created, this replaces the touch-screen entities stored for that settings
 * database with fresh copies of a predefined set, chosen by database type. All copies are saved
 * first to obtain new ids. A second pass then remaps parent references through an old-to-new id
 * map, so the order of the definition list does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.Data;
using Warehouse.TouchScreen;

partial class DatabaseSeeder
{
	public void DbCreated (string settingsDbName, CreateDatabaseType createdType)
	{
		Entity.StaticEntity.DatabaseProfile = String.Empty;
		var removeable = Entity.Get (true).Where (id => id.DatabaseName == settingsDbName).ToArray ();
		foreach (var entity in removeable)
			Entity.Delete (entity.Id);
		var definition = createdType == CreateDatabaseType.ThinClient ? AlternateEntities : StandardEntities;
		// The entities are cloned so that the Id and DatabaseName changes below do not alter the
		// shared template arrays.
		definition = definition.Select (id => (Entity)id.Clone ()).ToArray ();
		{
			// Correct the Parent references and store new Ids
			var convertDict = new Dictionary<long, long> ();
			foreach (var entity in definition) {
				var oldId = entity.Id;
				entity.Id = -1;
				entity.DatabaseName = settingsDbName;
				entity.CommitChanges ();
				// Duplicate template ids would make Add throw.
				convertDict.Add (oldId, entity.Id);
			}
			foreach (var kitchenEntity in definition)
				if (kitchenEntity.Type == "Box" || kitchenEntity.Type == "MiniButton" || kitchenEntity.Type == "HorizontalBox") {
					if (kitchenEntity.ParentEntityId.HasValue) {
						if (kitchenEntity.Icon != null)
							kitchenEntity.Icon = kitchenEntity.Icon.Replace ('\\', Path.DirectorySeparatorChar);
						OnEntityImported (kitchenEntity);
						// A parent id that is not among the template ids throws
						// KeyNotFoundException here.
						kitchenEntity.ParentEntityId = convertDict [kitchenEntity.ParentEntityId.Value];
						kitchenEntity.CommitChanges ();
					}
				}
		}
	}

	protected virtual void OnEntityImported (Entity quickFoodTouchScreen)
	{
	}
}
