/*
 * A setup assistant page that builds, checks and saves a tree of locations under a root named
 * "Locations". When canUseGlobUs is active, the user picks a count of flat locations and names
 * them. In the other mode, each element also gets its own number of levels. locationsList holds
 * the current Location objects, and two dictionaries map each one to its name Entry and level
 * SpinButton. A change of count or mode goes through GeneratePossibleLocations, which trims or
 * extends the list and then rebuilds the widget table. Validate and CommitChanges both start from
 * BuildLocationList, which turns the list and the widget values into a LocationNode tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.Business;
using Gtk;
using Warehouse.TouchScreen;

internal sealed class LocationsSetupPage: LocationsSetup
{
	
	public override int Ordinal
	{ get { return 15; } }
	
	public override string Label
	{ get { return Translator.GetString ("Locations"); } }

	private Widget pageWidget;
	private RadioButton canUseGlobUs, canUseIndividualElements;
	private Label canUseGlobalUsLabel;
	private SpinButton globalUs;
	private Label canUseIndividualElementsLabel;
	private SpinButton individualElements;
	private Gtk.Table locations;

	/// <summary>
	/// Widgets are recreated on every table rebuild, but these dictionaries keep the latest Entry
	/// and SpinButton for each Location, so typed names and level counts survive.
	/// </summary>
	private readonly List<Location> locationsList = new List<Location>();
	private readonly Dictionary<Location, Entry> locationNamesDictionary = new Dictionary<Location, Entry>();
	private readonly Dictionary<Location, SpinButton> locationContentsDictionary = new Dictionary<Location, SpinButton>();

	public LocationsSetupPage()
	{
		
	}
	
	public override Widget GetPageWidget()
	{
		// The widget tree is built once and cached; later calls return the same instance.
		if (pageWidget != null)
			return pageWidget;

		canUseGlobUs = new RadioButton(Translator.GetString("Can use locations separately"));
		canUseGlobalUsLabel = new Label(Translator.GetString("from 1 to"))
		{
			Xalign = 1,
		};
		// Sets the flat location count (1 to 20) and is used only while canUseGlobUs is active;
		// globalUs (1 to 8) sets the element count in the other mode.
		individualElements = new SpinButton(1, 20, 1) { Alignment = 1 };
		individualElements.Show();
		individualElements.ValueChanged += OnChangeFromTo;
		// Joined to canUseGlobUs's group, so exactly one of the pair is active, and this button's
		// Toggled fires whenever the pair changes.
		canUseIndividualElements = new RadioButton(canUseGlobUs, Translator.GetString("Can use global locations hierarchy"));
		canUseIndividualElements.Toggled += IndividualsToggledHandler;
		canUseIndividualElementsLabel = new Label(Translator.GetString("from 1 to"))
		{
			Xalign = 1,
		};
		globalUs = new SpinButton(1, 8, 1) { Alignment = 1 };
		globalUs.ValueChanged += OnChangeFromTo;
		Label locationsTableHead = new Label(Translator.GetString("Locations"))
		{
			Xalign = 0f
		};
		locationsTableHead.Show();
		locations = new Gtk.Table(1, 1, false)
		{
			RowSpacing = 2,
		};
		pageWidget = new Gtk.Table(1, 2, false) { RowSpacing = 4 };
		(pageWidget as Table).Attach(canUseGlobUs, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 2);
		(pageWidget as Table).Attach(canUseGlobalUsLabel, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 4, 0);
		(pageWidget as Table).Attach(individualElements, 2, 3, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		(pageWidget as Table).Attach(canUseIndividualElements, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 2);
		(pageWidget as Table).Attach(canUseIndividualElementsLabel, 1, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 4, 0);
		(pageWidget as Table).Attach(globalUs, 2, 3, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		(pageWidget as Table).Attach(locationsTableHead, 0, 3, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 10, 2);
		(pageWidget as Table).Attach(locations, 0, 3, 3, 4, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
		pageWidget.ShowAll();

		// Called once by hand to set the initial sensitivity and fill the list; its reduceToOne
		// argument empties the list first.
		IndividualsToggledHandler(canUseIndividualElements, EventArgs.Empty);

		return pageWidget;
	}

	/// <summary>
	/// Returns the tree flattened in pre-order with the root first. Along the way it copies each
	/// Entry's text into its Location's Name, so it changes the shared Location objects.
	/// </summary>
	private IList<LocationNode> BuildLocationList()
	{
		LocationNode mainLocation = new LocationNode(new Location
		{
			Name = Translator.GetString("Locations")
		});

		List<LocationNode> result = new List<LocationNode>() { mainLocation };

		if (canUseGlobUs.Active) {
			for (int i = 0; i < locationsList.Count; i++) {
				var location = locationsList [i];
				Entry nameEntry;
				if (locationNamesDictionary.TryGetValue(location, out nameEntry)) {
					location.Name = nameEntry.Text;
				}

				var childWrapper = new LocationNode(location);
				mainLocation.GetChildren().Add(childWrapper);
				result.Add(childWrapper);
			}

		} else {
			for (int i = 0; i < locationsList.Count; i++) {
				var location = locationsList [i];
				Entry nameEntry;
				if (locationNamesDictionary.TryGetValue(location, out nameEntry)) {
					location.Name = nameEntry.Text;
				}

				LocationNode wrappedLocation = new LocationNode(location);
				mainLocation.GetChildren().Add(wrappedLocation);
				result.Add(wrappedLocation);

				double lastUs = 1;
				SpinButton spin;
				if (locationContentsDictionary.TryGetValue(location, out spin)) {
					lastUs = spin.Value;
				}

				// Adds one level child per unit of the spin value, defaulting to 1. A value of 3
				// gives levels 1, 2 and 3, each also carrying the element index i, which keeps
				// them distinct across elements.
				for (int us = 0; us < lastUs; us++) {
					LocationNode usWrappedLocation = new LocationNode(new Location
					{
						Name = GetLevelString(us, i)
					});

					wrappedLocation.GetChildren().Add(usWrappedLocation);
					result.Add(usWrappedLocation);
				}
			}
		}

		return result;
	}

	public override bool Validate()
	{
		var validationLocationList = BuildLocationList();

		// Compares every pair in the flattened list, the root included, so a location named
		// "Locations" also counts as a duplicate. Each duplicate pair shows a Yes/No warning, and
		// any answer but Yes stops validation.
		for (int i = 0; i < validationLocationList.Count - 1; i++) {
			for (int j = i + 1; j < validationLocationList.Count; j++) {
				if (validationLocationList [i].GetLocation().Name == validationLocationList [j].GetLocation().Name) {
					if (MessageError.ShowDialog(string.Format(Translator.GetString(
						"Can not have {0} named differently than another group of locations."),
						validationLocationList [i].GetLocation().Name
					), ErrorSeverity.Warning, null, MessageButtons.YesNo) != ResponseType.Yes) {
						return false;
					}
				}
			}
		}

		// Only after the name checks pass does each Location run its own validation, stopping at
		// the first failure.
		foreach (var loc in validationLocationList) {
			if (!loc.ValidateLocation(FormHelper.SimpleValidationCallback, null)) {
				return false;
			}
		}

		return true;
	}

	public override void CommitChanges()
	{
		StoreLocationsDataToDB();  
	} 

	private void StoreLocationsDataToDB()
	{
		var validationLocationList = BuildLocationList();

		if (validationLocationList.Count <= 0) {
			return;
		}

		// The root is saved with Id 1 and marked main; StoreChildLocations gives each child the id
		// of the node above it.
		LocationNode mainLocation = validationLocationList [0];
		mainLocation.GetLocation().Id = 1;
		mainLocation.GetLocation().IsMainLocation = true;
		mainLocation.SaveLocation();


		// Removes every existing entity of the three location-related types after the root is
		// saved, so committing again replaces the previous floor-plan placement instead of adding
		// to it.
		Entity[] usEntities = Entity.Get(true).Where(x => x.Type == "Tree" || x.Type == "LeafLocation" || x.Type == "Locations").ToArray();

		foreach (Entity t in usEntities) {
			Entity.Delete(t.Id);
		}

		// The root alone is placed in the top-level floor plan entity; its children are placed
		// under it by StoreChildLocations.
		FloorPlanLayout layout = new FloorPlanLayout(FloorPlanLayout.FindOrCreateRootEntity(null), null, null, null);
		layout.PlaceLocations(new Location[] {
			mainLocation.GetLocation(),
		}, null, 20, 20, "LeafLocation");

		StoreChildLocations(mainLocation);

	}

	/// <summary>
	/// Each child gets the parent's Id as ParentId and is saved before the recursion reaches its
	/// own children, so the parent is saved before anything points to it. The children are then
	/// placed in the parent's floor plan entity.
	/// </summary>
	private static void StoreChildLocations(LocationNode parentLocation)
	{
		List<Location> childLocationObjects = new List<Location>();

		foreach (var child in parentLocation.GetChildren()) {
			child.GetLocation().ParentId = parentLocation.GetLocation().Id;
			child.SaveLocation();
			childLocationObjects.Add(child.GetLocation());
		}

		string type = "Tree";
		// Only the first child is checked. In the level mode every element has at least one level,
		// because the spin minimum is 1, so an element parent gets "LeafLocation".
		if (parentLocation.GetChildren().Count > 0 && parentLocation.GetChildren() [0].GetChildren().Count > 0) {
			type = "LeafLocation";
		}

		FloorPlanLayout layout = new FloorPlanLayout(FloorPlanLayout.FindOrCreateRootEntity(parentLocation.GetLocation()), null, null, null);
		layout.PlaceLocations(childLocationObjects, parentLocation.GetLocation(), 20, 20, type);

		foreach (var child in parentLocation.GetChildren()) {
			if (child.GetChildren().Count > 0) {
				StoreChildLocations(child);
			}
		}
	}

	private void OnChangeFromTo(object sender, EventArgs e)
	{
		GeneratePossibleLocations();
	}

	private void IndividualsToggledHandler(object sender, EventArgs e)
	{
		if (canUseIndividualElements.Active) {
			canUseGlobalUsLabel.Sensitive = false;
			individualElements.Sensitive = false;
			canUseIndividualElementsLabel.Sensitive = true;
			globalUs.Sensitive = true;

		} else {
			canUseGlobalUsLabel.Sensitive = true;
			individualElements.Sensitive = true;
			canUseIndividualElementsLabel.Sensitive = false;
			globalUs.Sensitive = false;
		}

		GeneratePossibleLocations(true);
	}

	/// <summary>
	/// Drops entries from the end down to the target count, or all of them when reduceToOne is set,
	/// then appends new names. A mode switch passes true so every name is regenerated with the new
	/// mode's prefix.
	/// </summary>
	private void GeneratePossibleLocations(bool reduceToOne = false)
	{
		if (canUseGlobUs.Active) {
			int minLocationsCount = individualElements.ValueAsInt;
			if (reduceToOne) {
				minLocationsCount = 0;
			}
			for (int i = locationsList.Count - 1; i >= minLocationsCount; i--) {
				var location = locationsList [i];
				locationNamesDictionary.Remove(location);
				locationContentsDictionary.Remove(location);
				locationsList.Remove(location);
			}

			// j starts at the current count and skips names already used. With "Location 1" and
			// "Location 3" present, raising the count to 3 tries "Location 3", finds it taken and
			// adds "Location 4".
			for (int i = locationsList.Count, j = locationsList.Count; i < individualElements.ValueAsInt; i++) {
				string newName = GetLocationName(j++);
				while (!locationsList.TrueForAll(x => x.Name != newName)) {
					newName = GetLocationName(j++);
				}
				locationsList.Add(new Location { Name = newName });
			}
		}else{
			int minLocationsCount = globalUs.ValueAsInt;
			if (reduceToOne) {
				minLocationsCount = 0;
			}
			for (int i = locationsList.Count - 1; i >= minLocationsCount; i--) {
				var location = locationsList [i];
				locationNamesDictionary.Remove(location);
				locationContentsDictionary.Remove(location);
				locationsList.Remove(location);
			}

			for (int i = locationsList.Count, j = locationsList.Count; i < globalUs.ValueAsInt; i++) {
				string newName = GetElementName(j++);
				while (!locationsList.TrueForAll(x => x.Name != newName)) {
					newName = GetElementName(j++);
				}
				locationsList.Add(new Location { Name = newName });
			}
		}


		FillLocationsTable();
	}

	private static string GetLocationName(int index)
	{
		// Index is zero-based while the displayed number starts at 1.
		return string.Format(Translator.GetString("Location {0}"), index + 1);
	}

	private static string GetElementName(int index)
	{
		return string.Format(Translator.GetString("Element {0}"), index + 1);
	}

	private static string GetLevelString(int level, int current)
	{
		return string.Format(Translator.GetString("Level {0} of {1}"), level + 1,
		                     Str.Int32ToString(current, "000"));
	}

	private void FillLocationsTable()
	{
		// Hidden while every child is removed and re-added, then shown again at the end.
		locations.Hide();

		for (int i = locations.Children.Length - 1; i >= 0; i--) {
			locations.Remove(locations.Children [i]);
		}

		uint index = 0;

		if (canUseGlobUs.Active) {
			foreach (Location location in locationsList) {
				string name = location.Name;
				Entry entry;
				if (locationNamesDictionary.TryGetValue(location, out entry)) {
					name = entry.Text;
				}
				Entry nameEntry = new Entry(name)
				{
					WidthChars = 10
				};
				locationNamesDictionary[location] = nameEntry;
				// Two columns in reading order: column index & 1, row index / 2. For example,
				// index 5 goes to column 1, row 2.
				locations.Attach(nameEntry, index & 1, (index & 1) + 1, index / 2, (index / 2) + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 10, 0);

				index++;
			}
		}else{
			foreach (Location location in locationsList) {
				string name = location.Name;
				Entry entry;
				if (locationNamesDictionary.TryGetValue(location, out entry)) {
					name = entry.Text;
				}
				Entry nameEntry = new Entry(name)
				{
					WidthChars = 10
				};

				locationNamesDictionary[location] = nameEntry;
				Label fromLabel = new Label(Translator.GetString("from 1 to"));

				double lastUs = 1;
				SpinButton spin;
				if (locationContentsDictionary.TryGetValue(location, out spin)) {
					lastUs = spin.Value;
				}
				// Range 1 to 100, seeded from the previous spin so a rebuild keeps the chosen
				// level count.
				SpinButton rangeEndSpin = new SpinButton(1, 100, 1) { Alignment = 1, Value = lastUs };

				locationContentsDictionary[location] = rangeEndSpin;
				locations.Attach(nameEntry, 0, 1, index, index + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 10, 0);
				locations.Attach(fromLabel, 1, 2, index, index + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);
				locations.Attach(rangeEndSpin, 2, 3, index, index + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

				index++;
			}
		}

		locations.ShowAll();
	}

	/// <summary>
	/// A tree wrapper whose children list is mutable and filled after construction by
	/// BuildLocationList.
	/// </summary>
	private sealed class LocationNode
	{
		private readonly Location location;
		private readonly List<LocationNode> children;

		public LocationNode(Location location, params LocationNode[] children)
		{
			this.location = location;
			this.children = new List<LocationNode>(children);
		}

		public Location GetLocation()
		{
			return location;
		}

		public List<LocationNode> GetChildren()
		{
			return children;
		}

		/// <summary>
		/// Callers ignore the returned Location and keep using the wrapped object, whose Id
		/// StoreChildLocations reads for the children's ParentId.
		/// </summary>
		public Location SaveLocation()
		{
			return location.CommitChanges();
		}

		public bool ValidateLocation(ValidateCallback e, StateHolder stateHolder)
		{
			return location.Validate(e, stateHolder);
		}
	}
}
