/*
 * Lets a setup-assistant page describe accommodation locations in one of two ways: as one flat
 * numbered set under a single group name, or as several groups, each with its own name, count and
 * adult capacity. GetPageWidget builds the widgets once and caches them. Every edit goes through
 * RefreshPreview, which rebuilds a LocationNode tree with BuildLocations and lays the names out in
 * a grid. Validate and CommitChanges rebuild the same tree from the current widget values, so the
 * preview, validation and saving agree. Saving commits a root location and its children, tags the
 * children by group, rewrites the booking profile's location type settings and regenerates the
 * table plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;

/// <summary>
/// Widget fields are filled lazily in GetPageWidget. The typeRows list outlives each rebuild of the
/// groups box, so names and counts the user typed survive a change of group count.
/// </summary>
internal sealed class AdvancedOperationsLocationsSetupPage : LocationsSetup
{
	private Gtk.Table pageTable;
	private Gtk.RadioButton singleGroupRadio;
	private Gtk.Label numberLabel;
	private Gtk.SpinButton numberSpin;
	private Gtk.Label groupNameLabel;
	private Gtk.Entry groupNameEntry;
	private Gtk.Label adultsLabel;
	private Gtk.SpinButton adultsSpin;
	private Gtk.RadioButton multiGroupRadio;
	private Gtk.Label groupCountLabel;
	private Gtk.SpinButton groupCountSpin;
	private Gtk.Table groupsTable;
	private Gtk.VBox groupsBox;
	private Gtk.ScrolledWindow previewScroll;
	private Gtk.Table previewTable;
	/// <summary>
	/// One entry per group row. Each entry's stored name, count and adults are snapshots, while its
	/// widget references point at the controls currently shown. When the group count shrinks,
	/// entries are dropped from the end.
	/// </summary>
	private readonly List<LocationTypeRow> typeRows = new List<LocationTypeRow>();

	/// <summary>
	/// Seed names and adult capacities for the first ten group rows. GetDefaultAdults also uses
	/// this table as a lookup, matching names case-insensitively.
	/// </summary>
	private readonly (string Name, int Adults)[] defaultTypes =
	{
		(Translator.GetString("Guest house"), 1),
		(Translator.GetString("Building"), 2),
		(Translator.GetString("Apartment"), 4),
		(Translator.GetString("Room A"), 2),
		(Translator.GetString("Room B"), 4),
		(Translator.GetString("Room C"), 4),
		(Translator.GetString("Room D"), 2),
		(Translator.GetString("Tent"), 1),
		(Translator.GetString("Camping pitch"), 2),
		(Translator.GetString("Parking lot"), 2)
	};

	public AdvancedOperationsLocationsSetupPage()
	{
	}

	public override int Ordinal
	{
		get { return 20; }
	}

	public override string Label
	{
		get { return Translator.GetString("Locations"); }
	}

	/// <summary>
	/// Builds the page only on the first call and returns the cached table afterwards, so handlers
	/// are wired only once. Row 0 holds the flat-mode controls, row 1 the grouped-mode controls,
	/// row 2 the per-group rows, and rows 3 and 4 the preview.
	/// </summary>
	public override Gtk.Widget GetPageWidget()
	{
		if (pageTable != null)
			return pageTable;

		singleGroupRadio = new Gtk.RadioButton(Translator.GetString("Location without subgroups"));
		numberLabel = new Gtk.Label(Translator.GetString("Number"))
		{
			Xalign = 1.0f
		};
		numberSpin = new Gtk.SpinButton(1.0D, 100.0D, 1.0D)
		{
			Value = 20.0D,
			Alignment = 1.0f
		};
		numberSpin.ValueChanged += this.OnNumberChanged;
		groupNameLabel = new Gtk.Label(Translator.GetString("Located in")) {Xalign = 1.0f};
		groupNameEntry = new Gtk.Entry(Translator.GetString("Buildings"))
		{
			WidthChars = 10
		};
		groupNameEntry.Changed += this.OnGroupNameChanged;
		adultsLabel = new Gtk.Label(Translator.GetString("Adults"))
		{
			Xalign = 1.0f
		};
		adultsSpin = new Gtk.SpinButton(1.0D, 20.0D, 1.0D)
		{
			Value = 2.0D,
			Alignment = 1.0f
		};
		// Sharing singleGroupRadio's group makes the two radios exclusive, and the single-group
		// radio starts active because it was created first. Only this radio has a Toggled handler,
		// but GTK toggles both buttons of a group, so the handler fires on a switch in either
		// direction.
		multiGroupRadio = new Gtk.RadioButton(singleGroupRadio, Translator.GetString("Location with subgroups"));
		multiGroupRadio.Toggled += this.OnModeToggled;
		groupCountLabel = new Gtk.Label(Translator.GetString("Number of groups"))
		{
			Xalign = 1.0f
		};
		groupCountSpin = new Gtk.SpinButton(1.0D, 10.0D, 1.0D)
		{
			Value = 3.0D,
			Alignment = 1.0f
		};
		groupCountSpin.ValueChanged += this.OnGroupCountChanged;
		groupsBox = new Gtk.VBox(false, 4);
		var previewLabel = new Gtk.Label(Translator.GetString("Preview"))
		{
			Xalign = 0.0f
		};
		previewScroll = new Gtk.ScrolledWindow
		{
			HeightRequest = 150,
			ShadowType = Gtk.ShadowType.EtchedIn
		};
		previewScroll.SetPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
		previewTable = new Gtk.Table(1U, 1U, false)
		{
			RowSpacing = 2,
			ColumnSpacing = 4
		};
		var viewport = new Gtk.Viewport
		{
			ShadowType = Gtk.ShadowType.None
		};
		viewport.Add(previewTable);
		previewScroll.Add(viewport);
		pageTable = new Gtk.Table(7U, 7U, false)
		{
			RowSpacing = 4
		};
		pageTable.Attach(singleGroupRadio, 0U, 1U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0U, 2U);
		pageTable.Attach(numberLabel, 1U, 2U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 4U, 0U);
		pageTable.Attach(numberSpin, 2U, 3U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0U, 0U);
		pageTable.Attach(groupNameLabel, 3U, 4U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 4U, 0U);
		pageTable.Attach(groupNameEntry, 4U, 5U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0U, 0U);
		pageTable.Attach(adultsLabel, 5U, 6U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 4U, 0U);
		pageTable.Attach(adultsSpin, 6U, 7U, 0U, 1U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0U, 0U);
		pageTable.Attach(multiGroupRadio, 0U, 1U, 1U, 2U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0U, 2U);
		pageTable.Attach(groupCountLabel, 1U, 2U, 1U, 2U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 4U, 0U);
		pageTable.Attach(groupCountSpin, 2U, 3U, 1U, 2U, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0U, 0U);
		pageTable.Attach(groupsBox, 0U, 7U, 2U, 3U, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 10U, 4U);
		pageTable.Attach(previewLabel, 0U, 7U, 3U, 4U, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 10U, 2U);
		pageTable.Attach(previewScroll, 0U, 7U, 4U, 5U, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 10U, 0U);
		groupsTable = new Gtk.Table(1U, 1U, false)
		{
			RowSpacing = 2
		};
		pageTable.ShowAll();
		// Called directly to apply the initial sensitivity and fill the preview, because no toggle
		// happens while the single-group radio starts active.
		this.OnModeToggled(multiGroupRadio, EventArgs.Empty);

		return pageTable;
	}

	/// <summary>
	/// Creates a fresh tree from the current widget values on every call and persists nothing.
	/// Index 0 is always the root node, followed by the children in the order they are added to it.
	/// The list and root.GetChildren() hold the same children, so callers may use either.
	/// </summary>
	private IList<LocationNode> BuildLocations()
	{
		var root = new LocationNode(new Location {Name = Translator.GetString("Locations")});
		var nodes = new List<LocationNode> {root};

		if (singleGroupRadio.Active)
		{
			string groupName = groupNameEntry.Text.Trim();
			// Flat mode: the name "Buildings" with number 3 yields "Buildings 1", "Buildings 2"
			// and "Buildings 3", all without a tag.
			for (int i = 0; i < numberSpin.ValueAsInt; i++)
			{
				var node = new LocationNode(new Location {Name = FormatLocationName(groupName, i)});
				root.GetChildren().Add(node);
				nodes.Add(node);
			}
		}
		else
		{
			foreach (LocationTypeRow row in typeRows)
			{
				// A shown entry wins over the stored snapshot. A row whose name is empty or only
				// whitespace adds no locations.
				string rowName = row.GetNameEntry()?.Text?.Trim() ?? row.GetRowName();
				if (!string.IsNullOrEmpty(rowName))
				{
					var count = row.GetCountSpin()?.ValueAsInt ?? row.GetDefaultCount();
					for (int i = 0; i < count; i++)
					{
						var node = new LocationNode(new Location {Name = FormatLocationName(rowName, i)});
						// The trimmed group name is kept on each node; SaveGroups uses it to find
						// the tag and the row's adult count.
						node.SetTagName(rowName);
						var child = node;
						root.GetChildren().Add(child);
						nodes.Add(child);
					}
				}
			}
		}
		return nodes;
	}

	/// <summary>
	/// Numbering starts at 1. With an empty prefix, index 0 gives "1"; with "Room A" and index 0 it
	/// gives "Room A 1".
	/// </summary>
	private static string FormatLocationName(string prefix, int index)
	{
		if (string.IsNullOrEmpty(prefix))
			return (index + 1).ToString();

		return string.Format("{0} {1}", prefix, index + 1);
	}

	/// <summary>
	/// Compares every pair of generated names. Each duplicate pair asks the user, and only Yes lets
	/// checking continue, so three equal names raise three prompts. After that, every node, root
	/// included, must pass the location's own validation, and the first failure stops the page.
	/// </summary>
	public override bool Validate()
	{
		var nodes = BuildLocations();
		for (int i = 0; i < nodes.Count - 1; i++)
		{
			for (int j = i + 1; j < nodes.Count; j++)
			{
				if (nodes[i].GetLocation().Name != nodes[j].GetLocation().Name)
					continue;

				if (MessageError.ShowDialog(string.Format(Translator.GetString("Location {0} is already present in the table")
					, nodes[i].GetLocation().Name)
					, ErrorSeverity.Warning, null, MessageButtons.Yes | MessageButtons.No) != ResponseType.Yes)
				{
					return false;
				}
			}
		}

		foreach (var node in nodes)
		{
			if (!node.ValidateLocation(new ValidateCallback(FormHelper.SimpleValidationCallback), null))
				return false;
		}

		return true;
	}

	public override void CommitChanges()
	{
		this.SaveLocations();
	}

	/// <summary>
	/// The root is given Id 1 and marked as the main location before it is committed. SaveGroups
	/// then uses that Id as every child's ParentId.
	/// </summary>
	private void SaveLocations()
	{
		var nodes = this.BuildLocations();
		if (nodes.Count <= 0)
			return;

		// root is the "locations" node
		var root = nodes[0];
		root.GetLocation().Id = 1L;
		root.GetLocation().IsMainLocation = true;
		root.CommitLocation();
		this.SaveGroups(root);
	}

	/// <summary>
	/// Works in four phases. First it collects one tag per group name, with a location list and an
	/// adult limit. Then it commits each child and attaches it to its tag. Next it replaces the
	/// booking profile's location type settings. Finally it deletes existing table, market and
	/// campground plans and arranges all children into a new "PlanTables" plan.
	/// </summary>
	private void SaveGroups(LocationNode root)
	{
		var tags = new Dictionary<string, LocationsTag>();
		var tagLocations = new Dictionary<string, List<long>>();
		var tagAdults = new Dictionary<string, int>();
		if (multiGroupRadio.Active)
		{
			foreach (var node in root.GetChildren())
			{
				if (!string.IsNullOrEmpty(node.GetTagName())
					&& !tags.ContainsKey(node.GetTagName()))
				{
					tags[node.GetTagName()] = GetOrCreateTag(node.GetTagName());
					tagLocations[node.GetTagName()] = new List<long>();
					var row = typeRows.FirstOrDefault(r => r.GetRowName() == node.GetTagName()
						|| r.GetNameEntry() != null && r.GetNameEntry().Text == node.GetTagName());
					// The adult limit comes from the matching row's spin, else the row's stored
					// value, else the defaults table by name, else 2. A row matches on its stored
					// name or on its entry's current text.
					tagAdults[node.GetTagName()] = row?.GetAdultsSpin()?.ValueAsInt ?? row?.GetAdults() ?? this.GetDefaultAdults(node.GetTagName());
				}
			}
		}
		else
		{
			// An empty group name falls back to "Buildings". The child loop repeats the same
			// fallback, so its key matches the one stored here.
			string groupName = groupNameEntry.Text.Trim();
			if (string.IsNullOrEmpty(groupName))
				groupName = Translator.GetString("Buildings");

			tags[groupName] = GetOrCreateTag(groupName);
			tagLocations[groupName] = new List<long>();
			tagAdults[groupName] = adultsSpin.ValueAsInt;
		}

		foreach (var child in root.GetChildren())
		{
			// Every child goes under the root whose Id SaveLocations set to 1.
			child.GetLocation().ParentId = 1L;
			child.CommitLocation();
			if (multiGroupRadio.Active)
			{
				if (!string.IsNullOrEmpty(child.GetTagName()) && tags.TryGetValue(child.GetTagName(), out var childTag))
				{
					LocationsTag.AttachToLocation(child.GetLocation().Id, childTag.Id, TagConnectionType.Default);
					tagLocations[child.GetTagName()].Add(child.GetLocation().Id);
				}
			}
			else
			{
				string groupName = groupNameEntry.Text.Trim();
				if (string.IsNullOrEmpty(groupName))
					groupName = Translator.GetString("Buildings");

				if (tags.TryGetValue(groupName, out var groupTag))
				{
					LocationsTag.AttachToLocation(child.GetLocation().Id, groupTag.Id, TagConnectionType.Default);
					tagLocations[groupName].Add(child.GetLocation().Id);
				}
			}
		}

		var profile = BookingProfile.GetCurrent();
		// The settings are cleared and rebuilt from scratch, so groups removed on this page leave
		// no stale entries in the profile.
		profile.LocationTypesSettings.Clear();
		foreach (var kvp in tags)
		{
			string tagName = kvp.Key;
			var tag = kvp.Value;
			long[] locationIds = tagLocations.TryGetValue(tagName, out var ids) ? ids.ToArray() : new long[0];
			int maxAdults = tagAdults.TryGetValue(tagName, out var adults) ? adults : this.GetDefaultAdults(tagName);
			profile.LocationTypesSettings.Add(new LocationTypeSettings
			{
				TagId = tag.Id,
				MaxAdults = maxAdults,
				LocationIds = locationIds
			});
		}

		profile.CommitChanges();

		var configuration = BookingConfiguration.Addin;
		// The configuration is written only when the profile id changed.
		if (configuration.BookingProfileId != profile.Id)
		{
			configuration.BookingProfileId = profile.Id;
			AppConfiguration.Save(configuration, true, null);
		}

		var plans = BookingPlanEntity.Get();
		// The matching plans are copied to an array before any of them is deleted.
		foreach (var existingPlan in plans.Where(plan => plan.Type == "PlanTables" || plan.Type == "PlanMarket" || plan.Type == "PlanCampground").ToArray())
			BookingPlanEntity.Delete(existingPlan.Id);

		// The arranger receives Location objects read back from Location.Cache by id, not the node
		// objects.
		var arranger = new LocationArranger(LocationArranger.GetOrCreatePlan(null), default(DateTime?), null);
		var list = new List<Location>();
		foreach (var node in root.GetChildren())
			list.Add(Location.Cache.GetById(node.GetLocation().Id));

		arranger.ArrangeLocations(list, null, 20, 20, "PlanTables");
	}

	/// <summary>
	/// Reuses a tag with the same name, so running the page again does not add a second tag of that
	/// name. A new tag is a General group and is committed before it is returned, because its Id is
	/// used right away.
	/// </summary>
	private static LocationsTag GetOrCreateTag(string name)
	{
		var existing = LocationsTag.GetByName(name);
		if (existing != null)
			return existing;

		var tag = new LocationsTag {Name = name, Type = GroupType.General};
		tag.CommitChanges(true);
		return tag;
	}

	private void OnNumberChanged(object sender, EventArgs e) => this.RefreshPreview();

	private void OnGroupNameChanged(object sender, EventArgs e) => this.RefreshPreview();

	/// <summary>
	/// The rows must be rebuilt before the preview, because the preview reads the row widgets.
	/// </summary>
	private void OnGroupCountChanged(object sender, EventArgs e)
	{
		this.RebuildTypeRows();
		this.RefreshPreview();
	}

	/// <summary>
	/// Enables only one mode's controls. Entering grouped mode rebuilds the rows so they match the
	/// current group count.
	/// </summary>
	private void OnModeToggled(object sender, EventArgs e)
	{
		if (multiGroupRadio.Active)
		{
			numberLabel.Sensitive = false;
			numberSpin.Sensitive = false;
			groupNameLabel.Sensitive = false;
			groupNameEntry.Sensitive = false;
			adultsLabel.Sensitive = false;
			adultsSpin.Sensitive = false;
			groupCountLabel.Sensitive = true;
			groupCountSpin.Sensitive = true;
			groupsBox.Sensitive = true;
			this.RebuildTypeRows();
		}
		else
		{
			numberLabel.Sensitive = true;
			numberSpin.Sensitive = true;
			groupNameLabel.Sensitive = true;
			groupNameEntry.Sensitive = true;
			adultsLabel.Sensitive = true;
			adultsSpin.Sensitive = true;
			groupCountLabel.Sensitive = false;
			groupCountSpin.Sensitive = false;
			groupsBox.Sensitive = false;
		}
		this.RefreshPreview();
	}

	/// <summary>
	/// First copies each shown widget's value into its row, because those widgets are about to be
	/// removed. Then it trims or extends typeRows to the group count and creates one HBox per row.
	/// For example, going from 3 to 5 groups keeps the first three rows' edits and adds "Room A" (2
	/// adults) and "Room B" (4 adults), each with count 5.
	/// </summary>
	private void RebuildTypeRows()
	{
		foreach (var row in typeRows)
		{
			if (row.GetNameEntry() != null)
				row.SetRowName(row.GetNameEntry().Text);

			if (row.GetCountSpin() != null)
				row.SetDefaultCount(row.GetCountSpin().ValueAsInt);

			if (row.GetAdultsSpin() != null)
				row.SetAdults(row.GetAdultsSpin().ValueAsInt);
		}

		foreach (var widget in groupsBox.Children.ToArray())
			groupsBox.Remove(widget);

		var groupCount = groupCountSpin.ValueAsInt;
		while (typeRows.Count > groupCount)
			typeRows.RemoveAt(typeRows.Count - 1);

		// Rows beyond the ten defaults get a generated name built from index + 1, and 2 adults.
		for (int index = typeRows.Count; index < groupCount; index++)
		{
			string typeName;
			int adults;
			if (index < defaultTypes.Length)
			{
				typeName = defaultTypes[index].Name;
				adults = defaultTypes[index].Adults;
			}
			else
			{
				typeName = string.Format(Translator.GetString("Room {0}", StringResolver.ResolveString(-1290941646)), index + 1);
				adults = 2;
			}

			var newRow = new LocationTypeRow();
			newRow.SetRowName(typeName);
			newRow.SetDefaultCount(5);
			newRow.SetAdults(adults);
			typeRows.Add(newRow);
		}

		for (int index = 0; index < groupCount; index++)
		{
			var row = typeRows[index];
			// For a row with no positive adult count stored, falls back to the defaults table or
			// to 2.
			if (row.GetAdults() <= 0)
				row.SetAdults(this.GetDefaultAdults(row.GetRowName()));

			var rowBox = new Gtk.HBox(false, 4);
			var nameLabel = new Gtk.Label(Translator.GetString("Group name"))
			{
				Xalign = 1.0f
			};
			var nameEntry = new Gtk.Entry(row.GetRowName())
			{
				WidthChars = 12
			};
			// The entry only refreshes the preview; the row's stored name is updated at the next
			// rebuild.
			nameEntry.Changed += (sender, e) =>
			{
				this.RefreshPreview();
			};
			row.SetNameEntry(nameEntry);
			var countLabel = new Gtk.Label(Translator.GetString("Number"))
			{
				Xalign = 1.0f
			};
			var countSpin = new Gtk.SpinButton(1.0D, 50.0D, 1.0D)
			{
				Value = row.GetDefaultCount(),
				Alignment = 1.0f
			};
			// Count edits refresh the preview. The adults spin has no handler, because adults are
			// not shown in the preview.
			countSpin.ValueChanged += this.OnTypeCountChanged;
			row.SetCountSpin(countSpin);
			var rowAdultsLabel = new Gtk.Label(Translator.GetString("Adults"))
			{
				Xalign = 1.0f
			};
			var rowAdultsSpin = new Gtk.SpinButton(1.0D, 20.0D, 1.0D)
			{
				Value = row.GetAdults(),
				Alignment = 1.0f
			};
			row.SetAdultsSpin(rowAdultsSpin);

			rowBox.PackStart(nameLabel, false, false, 4);
			rowBox.PackStart(nameEntry, false, false, 0);
			rowBox.PackStart(countLabel, false, false, 4);
			rowBox.PackStart(countSpin, false, false, 0);
			rowBox.PackStart(rowAdultsLabel, false, false, 4);
			rowBox.PackStart(rowAdultsSpin, false, false, 0);
			groupsBox.PackStart(rowBox, false, false, 0);
		}

		groupsBox.ShowAll();
	}

	/// <summary>
	/// An unmatched name yields the default tuple, whose Adults is 0, and that maps to 2. So
	/// "apartment" gives 4, while "Villa" gives 2.
	/// </summary>
	private int GetDefaultAdults(string typeName)
	{
		var match = defaultTypes.FirstOrDefault(type => string.Equals(type.Name, typeName, StringComparison.OrdinalIgnoreCase));
		if (match.Adults <= 0)
			return 2;

		return match.Adults;
	}

	/// <summary>
	/// Hides and empties the grid, rebuilds the tree and skips the root at index 0. Locations fill
	/// five columns: the seventh location (index 7, cell 6) lands in column 1, row 1.
	/// </summary>
	private void RefreshPreview()
	{
		previewTable.Hide();
		foreach (var widget in previewTable.Children.ToArray())
			previewTable.Remove(widget);

		var nodes = BuildLocations();
		uint columns = 5;
		for (int index = 1; index < nodes.Count; index++)
		{
			var node = nodes[index];
			var nodeLabel = new Gtk.Label(node.GetLocation().Name)
			{
				Xalign = 0.0f
			};
			if (!string.IsNullOrEmpty(node.GetTagName()))
				nodeLabel.TooltipText = string.Format(Translator.GetString("Group: {0}", StringResolver.ResolveString(-1290941646)), node.GetTagName());

			uint cell = (uint)index - 1;
			previewTable.Attach(nodeLabel, cell % columns, cell % columns + 1U, cell / columns, cell / columns + 1U, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 4U, 2U);
		}

		previewTable.ShowAll();
	}

	private void OnTypeCountChanged(object sender, EventArgs e) => this.RefreshPreview();

	/// <summary>
	/// Wraps a Location with its child nodes and an optional tag name. The tag name is held only on
	/// the node and is never written to the Location.
	/// </summary>
	private sealed class LocationNode
	{
		private readonly Location location;
		private readonly List<LocationNode> children;
		private string tagName;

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

		public string GetTagName()
		{
			return tagName;
		}

		public void SetTagName(string value)
		{
			tagName = value;
		}

		public Location CommitLocation()
		{
			return location.CommitChanges();
		}

		public bool ValidateLocation(ValidateCallback callback, StateHolder state)
		{
			return location.Validate(callback, state);
		}
	}

	/// <summary>
	/// Pairs stored snapshot values with the widgets currently showing them. The widget references
	/// stay null until the row is first displayed, which is why readers fall back to the snapshot.
	/// </summary>
	private sealed class LocationTypeRow
	{
		public string GetRowName() => rowName;
		public void SetRowName(string value) => rowName = value;
		public int GetDefaultCount() => defaultCount;
		public void SetDefaultCount(int value) => defaultCount = value;
		public int GetAdults() => adults;
		public void SetAdults(int value) => adults = value;
		public Gtk.Entry GetNameEntry() => nameEntry;
		public void SetNameEntry(Gtk.Entry value) => nameEntry = value;
		public Gtk.SpinButton GetCountSpin() => countSpin;
		public void SetCountSpin(Gtk.SpinButton value) => countSpin = value;
		public Gtk.SpinButton GetAdultsSpin() => adultsSpin;
		public void SetAdultsSpin(Gtk.SpinButton value) => adultsSpin = value;

		private string rowName;
		private int defaultCount;
		private int adults;
		private Gtk.Entry nameEntry;
		private Gtk.SpinButton countSpin;
		private Gtk.SpinButton adultsSpin;
	}
}
