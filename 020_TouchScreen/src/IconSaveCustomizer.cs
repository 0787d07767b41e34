/*
 * During import, moves an attachment-type entity's icon from a file on disk into stored item image
 * data, then replaces the path with the attachment marker.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.TouchScreen;
using Warehouse.Component;
using System.IO;
using System;

[Extension ("/Warehouse/Business/DBCustomizer")]
internal sealed class IconSaveCustomizer : DatabaseSeeder, IDBCustomizer
{
	public IconSaveCustomizer ()
	{
	}

	protected override void OnEntityImported (Warehouse.TouchScreen.Entity entity)
	{
		if (entity.Type == AttachmentTypeCode && !string.IsNullOrEmpty (entity.Icon) && File.Exists (entity.Icon)) {
			try {
				entity.Icon.LoadGtkImage ().SaveForItem (entity.EntityId, data: entity.Icon);
				// The marker is set only after the save succeeds, so any load or save exception
				// leaves the original path in place.
				entity.Icon = AttachmentMarker;
			} catch (Exception) {
			}
		}
	}
}
