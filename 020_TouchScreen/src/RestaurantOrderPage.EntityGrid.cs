/*
 * Builds and edits the touch-screen grids of category and item buttons on the restaurant order
 * page, and keeps the stored button entities in line with what a grid actually accepts.
 * BuildEntityGrid reads stored entities under a location, places non-item buttons, bulk-loads
 * caches for the item buttons, places those, then deletes every stored entity that did not end up
 * in the grid. BuildGroupGrid instead lays out unsaved buttons from supplied groups and items.
 * Presses are routed by CurrentAction. LoadGroupItems turns an items group, recursively, into
 * saved category buttons with their own enlarged grids.
 */
using System;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Business.Operations;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;
using System.Text;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	#region private methods
	private CustomDrawGridLayout<TouchScreenEntityButton, Entity> BuildEntityGrid(CustomDrawableContainer container, long? parentLocationId, Entity entity)
	{
		// IsDirty is reset before SaveGridSettings is attached, so this initial reset cannot
		// trigger a save.
		var grid = new CustomDrawGridLayout<TouchScreenEntityButton, Entity>(container, buttonTheme, entity, (int) entity.Height, 
			(int) entity.Width) { IsDirty = false };
		grid.EntityButtonPressed += this.OnEntityButtonPressed;
		grid.EntityButtonReleased += this.OnEntityButtonReleased;
		grid.IsDirtyChanged += this.SaveGridSettings;
		var priceGroup = currentOrder2.GetPriceGroup();
		// Item buttons are held back so their items and images can be loaded into the caches in
		// one batch before any of them is constructed.
		var correctedItemButtons = new List<Entity>();
		var itemButtons = Entity.GetAllItemGridEntities(parentLocationId, false);
		foreach (var itemButton in itemButtons)
		{
			if (itemButton.Type == Entity.Types.Item)
			{
				correctedItemButtons.Add(itemButton);
				continue;
			}
			try
			{
				grid.AddEntity(new TouchScreenEntityButton(grid, buttonTheme, DisplayMode, itemButton, priceGroup, currentOrder2), (int) itemButton.X, (int) itemButton.Y);
			}
			catch (ArgumentException ex)
			{
				Entity.Delete(itemButton.Id);
				ErrorHandling.LogException(ex);
				continue;
			}
		}
		Item.Cache.EnsureByIds(correctedItemButtons.Select(button => button.EntityId).ToArray());
		// Each item asks for two image keys, the same id with the flag true and false.
		ItemImage.Cache.EnsureByIds(correctedItemButtons.SelectMany(button => new[] { new ObjectsContainer<long, int, bool>(button.EntityId, 0, true), new ObjectsContainer<long, int, bool>(button.EntityId, 0, false) }).ToArray());
		ItemProperty.Cache.EnsureCompleteLoad();
		PromotionDescription.Cache.EnsureCompleteLoad();
		// -1 stands in when there is no current location.
		long parentLocationNodeId = currentLocation != null ? Entity.GetRootLocation(currentLocation.Id) : -1;
		foreach (var itemButton in correctedItemButtons)
		{
			try
			{
				grid.AddEntity(new TouchScreenEntityButton(grid, buttonTheme, DisplayMode, itemButton, priceGroup, currentOrder2, parentLocationNodeId), (int)itemButton.X, (int)itemButton.Y);
			}
			catch (ArgumentException ex)
			{
				if(itemButton != null)
					Entity.Delete(itemButton.Id);
				ErrorHandling.LogException(ex);
				continue;
			}
		}
		// Ids of the real buttons the grid kept; blank placeholders are excluded so they can't
		// match a stored entity.
		var entityIdsList = new HashSet<long>(grid.Entities
			.OfType<CustomDrawButtonEntity<Entity>>()
			.Where(button => !(button is CustomDrawBlankEntity<Entity>))
			.Select(button => button.ButtonSettings.Id));
		// Any stored entity the grid did not keep is removed; categories go recursively so their
		// child entities don't remain.
		foreach (var itemButton in itemButtons)
		{
			if (!entityIdsList.Contains(itemButton.Id))
			{
				if(itemButton.Type == Entity.Types.Category)
					DeleteEntityRecursive(itemButton);
				else
					Entity.Delete(itemButton.Id);
			}	
		}
		return grid;
	}

	/// <summary>
	/// Groups take the first cells and items continue after them in row-major order. Nothing built
	/// here is committed.
	/// </summary>
	private CustomDrawGridLayout<TouchScreenEntityButton, Entity> BuildGroupGrid(CustomDrawableContainer container, Entity entity, List<ItemsGroup> groups, List<Item> items, ColorSetting? categoryColor)
	{
		var grid = new CustomDrawGridLayout<TouchScreenEntityButton, Entity>(container, buttonTheme, entity, (int)entity.Height, (int)entity.Width)
		{
			IsDirty = false
		};
		grid.EntityButtonPressed += this.OnEntityButtonPressed;
		grid.EntityButtonReleased += this.OnEntityButtonReleased;
		var priceGroup = currentOrder2.GetPriceGroup();
		long parentLocationNodeId = currentLocation != null ? Entity.GetRootLocation(currentLocation.Id) : -1;
		var itemIndex = 0;
		foreach (var group in groups)
		{
			// Index maps to a cell row by row; with width 5, index 7 gives x 2, y 1.
			var itemX = itemIndex % entity.Width.Value;
			var itemY = itemIndex / entity.Width.Value;
			// Stops once the rows run out, so at most width times height buttons are shown; if
			// groups fill the grid, the item loop also breaks at once.
			if (itemY >= entity.Height.Value)
				break;
			var newEntity = new Entity
			{
				Type = Entity.Types.Category,
				EntityId = group.Id,
				Name = group.Name,
				Color = categoryColor
			};
			try
			{
				grid.AddEntity(new TouchScreenEntityButton(grid, buttonTheme, DisplayMode, newEntity, priceGroup, currentOrder2), itemX, itemY);
			}
			catch (ArgumentException ex)
			{
				ErrorHandling.LogException(ex);
			}
			// The index advances even when AddEntity throws, so a rejected button leaves its cell
			// empty.
			itemIndex++;
		}
		foreach (var item in items)
		{
			// Items are put straight into the cache rather than loaded by id, since the caller
			// already holds them.
			Item.Cache.Set(item);
		}
		ItemProperty.Cache.EnsureCompleteLoad();
		PromotionDescription.Cache.EnsureCompleteLoad();
		foreach (var item in items)
		{
			var itemX = itemIndex % entity.Width.Value;
			var itemY = itemIndex / entity.Width.Value;
			if (itemY >= entity.Height.Value)
				break;
			var newEntity = new Entity
			{
				Type = Entity.Types.Item,
				EntityId = item.Id,
				Color = categoryColor
			};
			// The icon is set only when the image cache has an entry for the item.
			if (ItemImage.Cache.Get(item.Id) != null)
				newEntity.Icon = ImageLoader.IssueImageIconName;
			try
			{
				grid.AddEntity(new TouchScreenEntityButton(grid, buttonTheme, DisplayMode, newEntity, priceGroup, currentOrder2, parentLocationNodeId), itemX, itemY);
			}
			catch (ArgumentException ex)
			{
				ErrorHandling.LogException(ex);
			}
			itemIndex++;
		}
		
		return grid;
	}

	/// <summary>
	/// Returns the first ItemsGrid entity under the given parent; otherwise creates and commits a 5
	/// wide by 6 high one.
	/// </summary>
	private static Entity GetOrCreateGridEntity(long? parentLocationId)
	{
		Entity entity = Entity.Get(true).FirstOrDefault(e => e.Type == Entity.Types.ItemsGrid && e.ParentEntityId == parentLocationId);
		if (entity == null)
		{
			entity = new Entity
			{
				Type = Entity.Types.ItemsGrid,
				ParentEntityId = parentLocationId,
				Width = 5,
				Height = 6
			};
			entity.CommitChanges();
		}
		return entity;
	}

	private void OnEntityButtonPressed(object sender, ButtonPressEventArgs e)
	{
		// Any press counts as activity for the auto-logout timer.
		AutoLogoutTimer.Restart();

		var entity = (CustomDrawButtonEntity<Entity>) sender;
		// gentity is null when the sender is another button type, such as a blank cell; in Add
		// mode that case goes to CategoryGroupAdd_Click, and DeleteButton and the action-image
		// methods return on null.
		var gentity = sender as TouchScreenEntityButton;
		switch (CurrentAction)
		{
			case EditMode.Add:
				if (gentity != null)
					ItemOrAddMenuGroupAdd_Click(entity, gentity);
				else
					CategoryGroupAdd_Click(entity);
				break;
			case EditMode.Delete:
				DeleteButton(gentity);
				break;
			case EditMode.AllItemsList:
				SetPrimaryActionImage(gentity, true);
				break;
			case EditMode.OneItemsList:
				SetSecondaryActionImage(gentity, true);
				break;
			case EditMode.Icon:
				SelectButtonIcon(gentity);
				break;
			case EditMode.Color:
				SelectButtonColor(gentity);
				break;
			case EditMode.None:
				if (gentity != null)
					HandleButtonClick(gentity);
				break;
		}
	}

	private void OnEntityButtonReleased(object sender, ButtonReleaseEventArgs e)
	{
		var entity = sender as TouchScreenEntityButton;
		// Releases do nothing until a customer is selected; only the two list modes restore the
		// grid-wide image.
		if (selectedCustomer == null)
			return;
		switch (CurrentAction)
		{
			case EditMode.AllItemsList:
				SetPrimaryActionImage(entity, false);
				break;
			case EditMode.OneItemsList:
				SetSecondaryActionImage(entity, false);
				break;
		}
	}

	/// <summary>
	/// Lists at most 15 items, each as the start label, its ancestors from the top down and the
	/// item name; the message format changes when there are more than 15.
	/// </summary>
	private static void ShowItemPaths(IList<Item> items)
	{
		var message = new StringBuilder();
		for (var n = 0; n < Math.Min(15, items.Count); n++)
		{
			var item = items[n];

			message.Append(Environment.NewLine);

			// Uses the first Item entity pointing at the item; if none exists, the path holds only
			// the start label and the name.
			var entity = Entity.Get(true).FirstOrDefault(e => e.EntityId == item.Id && e.Type == Entity.Types.Item);
			var parentLocations = GetAncestorStack(entity);

			message.Append(
				String.Format(ParentLocationUnitFormat,
					Translator.GetString(MessagesGeneral.StartLocation)));
			while (parentLocations.Count > 0)
			{
				message.Append(String.Format(ParentLocationUnitFormat, parentLocations.Pop().Name));
			}

			message.Append(item.Name);
		}

		MessageError.ShowDialog(String.Format((items.Count > 15) ?
			Translator.GetString(Messages.ItemNotFound3) :
			Translator.GetString(Messages.ItemNotFound2), message));

	}

	/// <summary>
	/// Climbs ParentEntityId links, pushing each parent, until no entity matches; popping then
	/// yields the topmost ancestor first.
	/// </summary>
	private static Stack<Entity> GetAncestorStack(Entity entity)
	{
		var parentLocations = new Stack<Entity>();
		if (entity != null)
			while (true)
			{
				entity = Entity.Get(true).FirstOrDefault(e => e.Id == entity.ParentEntityId);
				if (entity == null) break;
				parentLocations.Push(entity);
			}
		return parentLocations;
	}

	private void AddTypedButton(CustomDrawGridLayout<TouchScreenEntityButton, Entity> grid, long? entityId, int x, int y, string ttype)
	{
		var newEntity = new Entity
		{
			Type = ttype,
			ParentEntityId = entityId
		};
		// The entity is committed only after AddEntity succeeds, so a rejected position stores
		// nothing.
		var itemButton = new TouchScreenEntityButton(grid, buttonTheme, DisplayMode, newEntity, PriceGroup.RetailPrice, currentOrder2);
		grid.AddEntity(itemButton, x, y);
		itemButton.ButtonSettings.CommitChanges();
	}

	/// <summary>
	/// Creates a category button at defaultButton's cell, gets or creates its child grid, grows
	/// that grid to fit, places child groups when cutSubcategorys is set, then places the items.
	/// </summary>
	private List<Item> LoadGroupItems(CustomDrawButtonEntity<Entity> defaultButton, ItemsGroup group, CustomDrawGridLayout<TouchScreenEntityButton, Entity> parentGrid, bool cutSubcategorys, bool strict, long? parentLocationId)
	{
		var grayCategory = CreateGroupButton(defaultButton, group.Name, parentGrid, parentLocationId);
		var parentCategory = GetOrCreateGridEntity(grayCategory.ButtonSettings.Id);
		List<Item> items = Item.GetAll(group.Id, false, false, true, false).ToList();
		int groupCount = items.Count;
		if (cutSubcategorys)
			groupCount += group.Children.Count;

		// The smaller side grows by one, width on a tie, while the count exceeds the area and
		// width is under 20 or height under 15; for 33 entries a 5x6 grid becomes 6x6, area 36,
		// and stops. Each step is committed.
		while (groupCount > parentCategory.Width * parentCategory.Height && (parentCategory.Width < 20 || parentCategory.Height < 15))
		{
			if (parentCategory.Width <= parentCategory.Height)
				parentCategory.Width = (int?) parentCategory.Width + 1;
			else
				parentCategory.Height = (int?)parentCategory.Height + 1;
			parentCategory.CommitChanges();
		}

		var missingItems = new List<Item>();

		if (cutSubcategorys)
		{
			Gdk.Point[] grayCells;
			FindFreeGridCells(group.Children.Count, 0, 0, parentCategory, out grayCells, grayCategory.ButtonSettings.Id);
			int i = 0;
			// The cells pair with the children in order; each recursive call gets a null grid, so
			// its button position is set directly, and strict is false, so only the top call shows
			// dialogs.
			foreach (var cell in grayCells)
			{
				missingItems.AddRange(LoadGroupItems(new CustomDrawBlankEntity<Entity>(parentGrid)
				{
					X = cell.X,
					Y = cell.Y
				}, (ItemsGroup) group.Children[i], null, true, false, grayCategory.ButtonSettings.Id));
				i++;
			}
		}

		var unplacedItems = FilterAndPlaceItems(items, grayCategory.ButtonSettings.Id, null, 0, 0, parentCategory);
		if (unplacedItems != null)
			missingItems.AddRange(unplacedItems);

		if (strict)
		{
			// A null result gets the general missing-items message instead of the item path list.
			if (unplacedItems == null)
			{
				MessageError.ShowDialog(Translator.GetString(Messages.OperationItemWizPageMissingItems));
			}
			else if (missingItems.Count > 0)
			{
				ShowItemPaths(missingItems);
			}
		}

		return missingItems;
	}

	private TouchScreenEntityButton CreateGroupButton(CustomDrawButtonEntity<Entity> buttonEntity, string groupName, CustomDrawGridLayout<TouchScreenEntityButton, Entity> parentGrid, long? parentLocation)
	{
		var groupEntity = new Entity
		{
			Type = Entity.Types.Category,
			Name = groupName,
			ParentEntityId = parentLocation
		};
		var groupBtn = new TouchScreenEntityButton(parentGrid, buttonTheme, DisplayMode, groupEntity, PriceGroup.RetailPrice, currentOrder2);
		// Without a parent grid the button only receives the cell coordinates; it is committed
		// either way.
		if(parentGrid != null)
			parentGrid.AddEntity(groupBtn, buttonEntity.ButtonSettings.X.Value, buttonEntity.ButtonSettings.Y.Value);
		else
		{
			groupBtn.X = buttonEntity.ButtonSettings.X.Value;
			groupBtn.Y = buttonEntity.ButtonSettings.Y.Value;
		}
		groupBtn.ButtonSettings.CommitChanges();
		return groupBtn;
	}

	private void DeleteButton(TouchScreenEntityButton btn)
	{
		if (btn == null)
			return;
		var entityId = btn.ButtonSettings.Id;
		// A category with child entities asks for confirmation and stops unless the dialog returns
		// Yes; children are then deleted before the button leaves its layout.
		if (btn.Type == Entity.Types.Category)
		{
			var entities = Entity.Get(true).Where(e => e.ParentEntityId == entityId).ToList();
			if (entities.Any())
			{
				using (var dialog = new MessageError(
						String.Format(Translator.GetString(MessagesGeneral.GroupCannotBeDeleted), btn.ButtonSettings.Name),
						MessagesGeneral.CannotDeleteGroup,
						ErrorSeverity.Error))
				{
					dialog.Buttons = MessageButtons.Abort | MessageButtons.Ignore;
					if (dialog.Run() != ResponseType.Yes)
						return;
				}
			}
			DeleteEntityRecursive(btn.ButtonSettings);
		}
		Entity.Delete(entityId);
		((CustomDrawGridLayout<TouchScreenEntityButton, Entity>) btn.ParentLayout).RemoveEntity(btn);
	}

	/// <summary>
	/// Depth first, so every descendant is deleted before its parent.
	/// </summary>
	private void DeleteEntityRecursive(Entity entity)
	{
		foreach (var childEntity in Entity.Get(true).Where(e => e.ParentEntityId == entity.Id).ToList())
		{
			DeleteEntityRecursive(childEntity);
		}
		Entity.Delete(entity.Id);
	}

	private void SetPrimaryActionImage(TouchScreenEntityButton btn, bool set)
	{
		if (btn == null)
			return;
		var parentGrid = (CustomDrawGridLayout<TouchScreenEntityButton, Entity>) btn.ParentLayout;
		// Setting clears the grid-wide action image and shows it on the pressed button alone;
		// clearing puts the grid-wide image back from the resources assembly.
		if (set)
		{
			parentGrid.SetActionImage(null, null);
			btn.SetActionImage(FormHelper.LoadImage(Messages.ItemButtonDisplayAll));
		}
		else
		{
			parentGrid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(Messages.ItemButtonDisplayAll));
		}
	}

	private void SetSecondaryActionImage(TouchScreenEntityButton btn, bool set)
	{
		if (btn == null)
			return;
		var parentGrid = (CustomDrawGridLayout<TouchScreenEntityButton, Entity>) btn.ParentLayout;
		if (set)
		{
			parentGrid.SetActionImage(null, null);
			btn.SetActionImage(FormHelper.LoadImage(Messages.ItemButtonDisplayOne));
		}
		else
		{
			parentGrid.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(Messages.ItemButtonDisplayOne));
		}
	}
	#endregion
}
