/*
 * Manages the toggle buttons for the selected order detail's combo sets and modifiers, keeping
 * them in step with the order's detail rows and the detail's note. Toggling a combo button adds
 * the matching item as a component row placed among its combo's rows, or takes it out again, and
 * SyncButtonStates sets the buttons from the rows already in the order. RebuildModifierButtons
 * builds one panel per modifier class, or one of saved modifiers, plus a free-text note button,
 * and HandleNoteToggle joins the active buttons' texts into the detail's note. The isSyncing and
 * isHandlingNote flags stop handlers from running again when they change other buttons' Active
 * state. While checkToggle is on, pressing a saved modifier deletes it and rebuilds the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	// Metodă care tratează comutarea butoanelor din seturile combo.
	private void HandleButtonToggled(object sender, EventArgs args)
	{
		object senderObject = sender;

		ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> group;

		// Setting Active on other buttons, here or in SyncButtonStates, raises this handler again;
		// the flag makes those nested calls return without adding or removing rows.
		if (isSyncing)
			return;

		try
		{
			isSyncing = true;
			CustomDrawToggleButton button = (CustomDrawToggleButton)senderObject;
			// First throws if the sender is in no combo group, so every combo button must be
			// registered in comboGroups.
			group = comboGroups.First(container => container.Value3.Contains(button));

			#region Cod btn modifier
			if (button.Active)
			{
				int targetIndex;

				int position;

				long comboId = selectedDetail.ComboId;
				// comboIndex is the row of the combo's own detail and is the lower bound of the
				// placement search below.
				int comboIndex = currentOrder2.Details.IndexOf(selectedDetail);
				ItemsTag[] comboSets = selectedDetail.GetAllComboSets();
				double quantity = selectedDetail.Quantity;
				if (group.Value1.MaxSelected.HasValue)
				{
					int activeCount = group.Value3.Count(toggle => toggle.Active);
					double maxSelected = group.Value1.MaxSelected.Value;
					// The count already includes this button. With MaxSelected 1 and two active,
					// the other buttons are switched off and their rows removed. With MaxSelected
					// 3 and four active, a warning is shown and this button is switched back off,
					// so no row is added.
					if (maxSelected < activeCount)
					{
						if (Number.IsEqualTo(maxSelected, 1D))
						{
							foreach (CustomDrawToggleButton other in group.Value3)
							{
								if (other != button)
								{
									other.Active = false;
									RemoveButtonDetails(other);
								}
							}
						}
						else
						{
							MessageError.ShowDialog(string.Format(Translator.GetString(StringDecoder.Decode(-56733563)), maxSelected), ErrorSeverity.Warning, null, MessageButtons.OK);
							button.Active = false;
							return;
						}
					}
					else
					{
						// The view returns to the item list only if every combo group has a limit
						// of 1 and exactly one active button.
						if (comboGroups.All(IsSingleSelectGroup))
						{
							orderList.Selection.Clear();
							SwitchView(OrderStage.Items);
						}
					}
				}

				long setId = group.Value1.Id;

				int buttonIndex;

				buttonIndex = group.Value3.IndexOf(button);
				Item item = group.Value2[buttonIndex];
				RestaurantOrderDetail newDetail = AddItemToOrder(item, quantity, false, false, null, false);
				newDetail.ComboSetId = setId;
				newDetail.ComboId = comboId;
				int addedIndex;
				addedIndex = currentOrder2.Details.IndexOf(newDetail);
				targetIndex = addedIndex;
				// Walks up from the new row to just below the combo's row, stopping at a row of
				// the same combo with no set. Rows of this combo whose set comes no later in
				// comboSets are skipped; any other row moves the target up to it. Example: rows 0
				// combo, 1 set A, 2 set B, new set A row at 3, with sets [A, B]: row 2 sets the
				// target to 2 and row 1 is skipped, so the new row lands before the set B row.
				for (position = addedIndex - 1; position > comboIndex; position--)
				{
					RestaurantOrderDetail current;
					current = currentOrder2.Details[position];
					if (current.ComboSetId == 0 && current.ComboId == comboId)
					{
						break;
					}
					if (current.ComboId == comboId)
					{
						if (ArrayExtensions.IndexOf(comboSets, new Predicate<ItemsTag>(tag => tag.Id == current.ComboSetId)) <= ArrayExtensions.IndexOf(comboSets, new Predicate<ItemsTag>(tag => tag.Id == setId)))
						{
							continue;
						}
					}
					targetIndex = position;
				}
				if (targetIndex != addedIndex)
				{
					// The target is always above the added row, so removing that row first does
					// not shift the target index.
					currentOrder2.Details.RemoveAt(addedIndex);

					currentOrder2.Details.Insert(targetIndex, newDetail);
					orderList.ScrollToRow(comboIndex);
				}
			}
			else
			{
				RemoveButtonDetails(button);
			}
			#endregion
		}
		finally
		{
			isSyncing = false;
		}
	}

	// Metodă care șterge componentele combo din comandă, în funcție de CustomDrawToggleButton.
	private void RemoveButtonDetails(CustomDrawToggleButton button)
	{
		RestaurantOrderDetail detail;

		var group = comboGroups.First(container => container.Value3.Contains(button));

		long setId = group.Value1.Id;
		int buttonIndex = group.Value3.IndexOf(button);
		Item item = group.Value2[buttonIndex];
		// The combo id comes from the button's Tag, not from selectedDetail.
		long comboId = (long)button.Tag;
		// Walks backwards so removing a row does not shift the rows still to be checked.
		for (int index = currentOrder2.Details.Count - 1; index >= 0; index--)
		{

			detail = currentOrder2.Details[index];
			// Rows with a positive quantity need correction authorization first; rows at zero or
			// below are handled without asking.
			if (detail.ComboId == comboId && detail.ComboSetId == setId && detail.ItemId == item.Id && ((detail.Quantity <= 0D || RequestCorrectionAuthorization(detail))))
			{
				ApplyQuantity(0D, detail);

				// Only rows whose DetailId is zero or less leave the list; the others stay with
				// quantity zero.
				if (detail.DetailId <= 0L)
					currentOrder2.RemoveDetail(index, true);

			}

		}
	}

	// Metode care verifică, pentru un item, dacă s-a selectat o singură opțiune. 
	private bool IsSingleSelectGroup(ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> group)
	{

		// True only for a group limited to exactly 1 that has exactly one active button.
		if (!(group.Value1.MaxSelected.HasValue) || group.Value3.Count(toggle => toggle.Active) != 1)
			return false;

		return Number.IsEqualTo(group.Value1.MaxSelected.Value, 1D);
	}

	// Metodă care activează butoanele corespunzătoare componentelor combo existente în comandă.
	private void SyncButtonStates()
	{
		if (isSyncing)
		{
			return;
		}
		try
		{
			isSyncing = true;

			foreach (var group in comboGroups)
			{
				foreach (var toggle in group.Value3)
					toggle.Active = false;
			}
			// Rows with zero quantity are left out, so components zeroed but kept by
			// RemoveButtonDetails leave their buttons off.
			List<RestaurantOrderDetail> comboDetails = (from detail in currentOrder2.Details.AsEnumerable<RestaurantOrderDetail>()
														where detail.ComboId == selectedDetail.ComboId && !Number.IsZero(detail.Quantity)
														select detail).ToList<RestaurantOrderDetail>();

			bool isEmpty = comboDetails.Count == 0;

			if (!isEmpty)
			{
				foreach (ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> group in comboGroups)
				{
					for (int index = 0; index < group.Value2.Count; index++)
					{
						// A button turns on only when a row matches both its item and its group's
						// set, so the same item in two sets lights only the set it was added to.
						if (comboDetails.Any(detail => detail.ItemId == group.Value2[index].Id && detail.ComboSetId == group.Value1.Id))
						{
							group.Value3[index].Active = true;
						}
					}
				}
			}
		}
		finally
		{
			isSyncing = false;
		}
	}

	// Metodă care încarcă toți modificatorii în paginile TouchScreen
	private void RebuildModifierButtons()
	{
		// The maps and old drawables are cleared first, so buttons from an earlier detail do not
		// remain.
		noteByButton.Clear();
		modifierGroups.Clear();
		detailScrollContainer.DisposeDrawables();
		List<List<string>> groupNames;

		int groupIndex;



		// groupNames and modifierGroups are filled in parallel; index i of one is the same panel
		// as index i of the other.
		ItemsTag[] modifierClasses = selectedDetail.GetAllModifierClasses();
		groupNames = new List<List<string>>();
		if (modifierClasses.Length != 0)
		{

			foreach (ItemsTag modifierClass in modifierClasses)
			{
				List<Item> modifiers = selectedDetail.GetModifiers(modifierClass.Id);
				groupNames.Add((from modifier in modifiers
								select modifier.Name).ToList<string>());
				modifierGroups.Add(new ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>(modifierClass, modifiers, new List<CustomDrawToggleButton>()));
			}
		}
		else
		{
			List<ItemModifier> savedModifiers;

			// With no modifier classes, all saved modifiers form one group with no class and no
			// limit, each wrapped as an Item holding only a name.
			savedModifiers = (from modifier in ItemModifier.GetAll().AsEnumerable<ItemModifier>()
							  select modifier).ToList<ItemModifier>();
			groupNames.Add((from modifier in savedModifiers
							select modifier.Name).ToList<string>());
			modifierGroups.Add(new ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>(null, (from modifier in savedModifiers
																												select new Item()
																												{
																													Name = modifier.Name
																												}).ToList<Item>(), new List<CustomDrawToggleButton>()));
		}
		// The last group holds one null name, the free-text note button, and an empty Item list.
		groupNames.Add(new List<string>()
		{
			null
		});
		modifierGroups.Add(new ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>(null, new List<Item>(), new List<CustomDrawToggleButton>()));
		for (groupIndex = 0; groupIndex < groupNames.Count; groupIndex++)
		{
			List<string> names = groupNames[groupIndex];
			// Dividers go between panels, never before the first one.
			if (detailScrollContainer.Drawables.Count > 0)
			{
				CustomDrawDivider divider = new CustomDrawDivider(detailScrollContainer)
				{
					IsHorizontal = true
				};
				divider.Packing.PaddingVertical = 20;
				divider.Theme = buttonTheme;
			}
			CustomDrawOverflowPanel panel = new CustomDrawOverflowPanel(detailScrollContainer, (Action<Warehouse.Business.Geometry.RectangleD, CustomDrawableContainer, CustomDrawContext>)null, (Func<CustomDrawContext, Warehouse.Business.Geometry.SizeI>)null)
			{
				Options = { Spacing = 5 }
			};
			foreach (string name in names)
			{
				CustomDrawToggleButton toggle;

				// Tag holds the name, so the note button has a null Tag, which HandleNoteToggle
				// uses to ask for text.
				toggle = (CustomDrawToggleButton)((CustomDrawButton)new CustomDrawToggleButton(panel, null, 0, 0, null, true)
				{
					Theme = buttonTheme,
					Tag = name,
					Markup = new PangoStyle()
					{
						Bold = name != null,
						Italic = name == null,
						Size = PangoStyle.TextSize.Large,
						Text = name ?? Translator.GetString(StringDecoder.Decode(-56733450))
					}
				}.OnToggled(new Action<CustomDrawToggleButton>(HandleNoteToggle))).OnPressed(new Action<CustomDrawButton>(DeleteModifierOnPress));

				noteByButton.Add(toggle, name);
				modifierGroups[groupIndex].Value3.Add(toggle);
			}
		}
		lastItemId = new long?(selectedDetail.ItemId);
		CustomDrawButton addModifierButton = addButton;

		CustomDrawToggleButton editToggle = checkToggle;
		bool visible;

		// Edit controls show only for saved modifiers and only when the configuration allows UI
		// editing.
		visible = (modifierClasses.Length == 0) ? TouchScreenConfiguration.AllowUIEdit : false;
		detailDivider.Visible = visible;
		editToggle.Visible = visible;
		addModifierButton.Visible = visible;
	}

	// Metodă care marchează produsul de tip modificator selectat
	private void HandleNoteToggle(CustomDrawToggleButton button)
	{
		if (isHandlingNote)
		{
			return;
		}
		try
		{
			isHandlingNote = true;
			// In edit mode, toggling is undone so that the press only serves
			// DeleteModifierOnPress.
			if (checkToggle.Active)
			{

				button.Active = !button.Active;
				return;
			}
			if (button.Active)
			{
				ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> group = modifierGroups.FirstOrDefault(container => container.Value3.Contains(button));
				if (group != null)
				{
					ItemsTag modifierClass = group.Value1;
					bool hasLimit;
					if (modifierClass == null)
					{
						hasLimit = false;
					}
					else
					{
						hasLimit = modifierClass.MaxSelected.HasValue;
					}
					if (hasLimit)
					{
						int activeCount = group.Value3.Count((CustomDrawToggleButton toggle) => toggle.Active);
						double maxSelected = group.Value1.MaxSelected.Value;
						if (maxSelected < activeCount)
						{
							if (Number.IsEqualTo(maxSelected, 1D))
							{
								foreach (CustomDrawToggleButton other in group.Value3)
								{
									if (other != button)
									{
										other.Active = false;
									}
								}
							}
							else
							{
								MessageError.ShowDialog(string.Format(Translator.GetString(StringDecoder.Decode(-56746034)), maxSelected), ErrorSeverity.Warning, null, MessageButtons.OK);
								button.Active = false;
								return;
							}
						}
						else
						{
							// Leaves for the item list only when the limit is 1, it is reached,
							// and exactly one group has a modifier class.
							if (Number.IsEqualTo(maxSelected, activeCount) && Number.IsEqualTo(maxSelected, 1D))
							{
								if (modifierGroups.Count((ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> container) => container.Value1 != null) == 1)
								{
									SwitchView(OrderStage.Items);
								}
							}
						}
					}
				}
				// The note button asks for text, prefilled with the last entry; cancelling
				// switches it back off.
				if (button.Tag == null)
				{

					TextEntryDialog dialog = new TextEntryDialog(noteByButton[button] ?? string.Empty);
					try
					{
						if (dialog.Run() != Gtk.ResponseType.Ok)
						{
							button.Active = false;
							return;
						}
						string text = dialog.Text;

						noteByButton[button] = text;
						button.Markup = new PangoStyle()
						{
							Bold = true,
							Size = PangoStyle.TextSize.Large,
							Text = text
						};
					}
					finally
					{
						if (dialog != null)
						{
							((IDisposable)dialog).Dispose();
						}
					}
				}
			}
			// The note is rebuilt from every active button, joining their texts with a separator
			// and skipping a note button that has no text.
			StringBuilder note = new StringBuilder();
			foreach (CustomDrawToggleButton toggle in noteByButton.Keys)
			{
				if (toggle.Active)
				{
					string value = noteByButton[toggle];
					if (value != null)
					{
						if (note.Length > 0)
						{
							note.Append(StringDecoder.Decode(-56690769));
						}
						note.Append(value);
					}
				}
			}
			// Overwrites the note, leaving an empty string when nothing is active.
			selectedDetail.Note = note.ToString();
		}
		finally
		{
			isHandlingNote = false;
		}
	}

	// Metodă care șterge modificatorul salvat corespunzător butonului apăsat
	private void DeleteModifierOnPress(CustomDrawButton button)
	{

		if (isHandlingNote)
		{
			return;
		}
		try
		{
			isHandlingNote = true;
			// Deletion happens only while the edit toggle is on.
			if (!checkToggle.Active)
			{
				return;
			}
			CustomDrawToggleButton toggle = (CustomDrawToggleButton)button;
			string name = noteByButton[toggle];
			// The note button has no name, so it cannot be deleted.
			if (name == null)
			{
				return;
			}
			ItemModifier modifier = ItemModifier.GetByName(name);
			if (modifier == null)
			{
				return;
			}
			ItemModifier.Delete(modifier.Id);
			// Rebuilding drops the pressed button along with the deleted modifier.
			RebuildModifierButtons();
		}
		finally
		{
			isHandlingNote = false;
		}
	}
}
