/*
 * Lets the user define one to ten rate types, each with a name and a price for every location type
 * of the current booking profile, and on OK stores them as service items, fixed-price rules and
 * profile settings. The constructor loads the profile and its location types, then builds the
 * count spinner and one frame per row. Changing the count rebuilds the frames after copying typed
 * text into each RateTypeRow, so edits survive the rebuild. OK validates the rows, SaveRateTypes
 * creates one item per kept row, and UpdatePriceRules adds or updates rules for prices that differ
 * from that item's retail price.
 */
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Item = Warehouse.Business.Entities.Item;

internal sealed class RateTypesDialog : EditNew {
    private readonly BookingProfile profile;
    /// <summary>
    /// Read once in the constructor. Each row's price entries and values are keyed by LocationsTag
    /// Id, and an empty list blocks OK.
    /// </summary>
    private readonly List<LocationsTag> locationTypes;
    /// <summary>
    /// Holds each row's state across widget rebuilds. Its order is the on-screen order, and the
    /// rows that pass validation keep this order when saving.
    /// </summary>
    private readonly List<RateTypeRow> rows = new List<RateTypeRow>();
    private SpinButton countSpin;
    private VBox rowsBox;
    /// <summary>
    /// Labels for the first eight newly created rows. Row index 8 and above gets a formatted label
    /// with i + 1 instead.
    /// </summary>
    private readonly string[] defaultNames = new[] {
      Translator.GetString(StringResolver.ResolveString(-1290936879), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290937033), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290937083), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290937061), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290936977), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290936961), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290937009), StringResolver.ResolveString(-1290937056)),
      Translator.GetString(StringResolver.ResolveString(-1290936999), StringResolver.ResolveString(-1290937056))
    };

    public RateTypesDialog() {
      profile = BookingProfile.GetCurrent();
      locationTypes = profile.GetAllLocationTypes();

      dlgEditNew.Icon = FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290939671)).Pixbuf;
      dlgEditNew.Title = Translator.GetString(StringResolver.ResolveString(-1290937686), null);

      BuildContents();
      btnOK.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290937676), null), false);
    }
    private void BuildContents() {
      VBox layout = new VBox(false, 6);
      HBox row = new HBox(false, 4);
      Label countLabel = new Label(Translator.GetString(StringResolver.ResolveString(-1290937720), null)) { Xalign = 1 };
      // The range is 1 to 10 and the initial value is 3. Value is set in the initializer before
      // the handler is attached, so the three initial rows come from the RebuildRows call at the
      // end of BuildContents.
      countSpin = new SpinButton(1d, 10d, 1d) { Value = 3, Alignment = 1 };
      countSpin.ValueChanged += CountSpin_ValueChanged;
      row.PackStart(countLabel, false, false, 4);
      row.PackStart(countSpin, false, false, 0);
      layout.PackStart(row, false, false, 0);

      rowsBox = new VBox(false, 6);
      layout.PackStart(rowsBox, false, false, 0);
      layout.ShowAll();

      VBox wrapper = new VBox();
      // An empty 480-pixel-wide, 1-pixel-high label sets a minimum width for the dialog contents.
      wrapper.PackStart(new Label() { WidthRequest = 480, HeightRequest = 1 }, false, false, 0);
      wrapper.PackStart(layout, true, true, 0);
      wrapper.ShowAll();

      algContents.Add(wrapper);
      // Needs countSpin and rowsBox to exist already, so it must come last.
      RebuildRows();
    }
    private void RebuildRows() {
      int count = countSpin.ValueAsInt;
      // Copies the current entry text into the row objects before any frame is discarded,
      // otherwise edits would be lost. Example: going from 3 to 5 keeps rows 0–2 as edited and
      // adds rows with defaultNames[3] and [4]. Going from 5 to 2 drops the last three rows and
      // their values.
      StoreRowValues();
      while (rows.Count > count) {
        rows.RemoveAt(rows.Count - 1);
      }
      for (int i = rows.Count; i < count; i++) {
        RateTypeRow n = new RateTypeRow();
        n.SetLabel(i < defaultNames.Length ? defaultNames[i] : string.Format(Translator.GetString(StringResolver.ResolveString(-1290937705), StringResolver.ResolveString(-1290937056)), i + 1));
        rows.Add(n);
      }
      // ToArray copies the child list so that removing children does not modify the collection
      // being enumerated.
      foreach (Widget s in rowsBox.Children.ToArray()) {
        rowsBox.Remove(s);
      }
      foreach (RateTypeRow n in rows) {
        // CreateRowFrame makes fresh Entry widgets, replacing the row's name entry and price
        // entries.
        rowsBox.PackStart(CreateRowFrame(n), false, false, 0);
      }
      rowsBox.ShowAll();
    }
    private void StoreRowValues() {
      foreach (RateTypeRow n in rows) {
        // A row has no name entry until its first frame is built, so its stored label is kept as
        // is.
        if (n.GetNameEntry() != null) {
          n.SetLabel(n.GetNameEntry().Text);
        }
        foreach (KeyValuePair<long, Entry> kvp in n.GetPriceEntries()) {
          n.GetPriceValues() [kvp.Key] = Currency.ParseExpression(kvp.Value.Text);
        }
      }
    }
    private Frame CreateRowFrame(RateTypeRow row) {
      Frame frame = new Frame { LabelXalign = 0.02f };
      row.SetNameEntry(new Entry(row.GetLabel()) { WidthChars = 16 });
      row.GetNameEntry().Show();
      frame.LabelWidget = row.GetNameEntry();

      HBox ratesRow = new HBox(false, 8) { BorderWidth = 6 };
      // Drops entries belonging to the previous frame, so the dictionary only holds the widgets
      // now on screen.
      row.GetPriceEntries().Clear();
      if (locationTypes.Count > 0) {
        foreach (LocationsTag locationType in locationTypes) {
          Label rateLabel = new Label(string.Format(Translator.GetString(StringResolver.ResolveString(-1290937626), StringResolver.ResolveString(-1290937056)), locationType.Name)) { Xalign = 1 };
          double temp;
          // When no value is stored, temp stays 0, so new rows show a zero price.
          row.GetPriceValues().TryGetValue(locationType.Id, out temp);
          Entry rateEntry = new Entry(Currency.ToEditString(temp)) { WidthChars = 7, Alignment = 1 };
          row.GetPriceEntries() [locationType.Id] = rateEntry;
          ratesRow.PackStart(rateLabel, false, false, 0);
          ratesRow.PackStart(rateEntry, false, false, 0);
        }
      }
      else {
        // With no location types, a message replaces the price entries and the row's price
        // dictionary stays empty.
        Label noTypesLabel = new Label(Translator.GetString(StringResolver.ResolveString(-1290937610), null)) { Xalign = 0 };
        ratesRow.PackStart(noTypesLabel, true, true, 0);
      }

      frame.Add(ratesRow);
      return frame;
    }
    protected override void btnOK_Clicked(object o, System.EventArgs args) {
      if (locationTypes.Count == 0) {
        MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290937610), null), ErrorSeverity.Warning, null, MessageButtons.OK);
        return;
      }
      StoreRowValues();
      List<RateTypeRow> roles = new List<RateTypeRow>();
      HashSet<string> names = new HashSet<string>();
      foreach (RateTypeRow n in rows) {
        // Trimmed, so a name made only of spaces counts as empty.
        string name = n.GetNameEntry()?.Text?.Trim() ?? string.Empty;
        // True if at least one entry parses to a value above zero.
        bool hasAnyRate = n.GetPriceEntries().Values.Any(e => Currency.ParseExpression(e.Text) > 0);

        // A row with neither a name nor a positive rate is blank and is skipped without a message.
        if (string.IsNullOrEmpty(name) && !hasAnyRate) {
          continue;
        }
        if (string.IsNullOrEmpty(name)) {
          MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290937803), null), ErrorSeverity.Warning, null, MessageButtons.OK);
          n.GetNameEntry()?.GrabFocus();
          return;
        }
        // HashSet<string> uses the default case-sensitive comparer, so names that differ only in
        // letter case both pass.
        if (!names.Add(name)) {
          MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290937755), null), ErrorSeverity.Warning, null, MessageButtons.OK);
          n.GetNameEntry()?.GrabFocus();
          return;
        }
        // A named row with no positive rate stops the save.
        if (!hasAnyRate) {
          MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290937428), null), ErrorSeverity.Warning, null, MessageButtons.OK);
          return;
        }
        // Holds only the valid rows, in on-screen order.
        roles.Add(n);
      }
      if (roles.Count == 0) {
        MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290937450), null), ErrorSeverity.Warning, null, MessageButtons.OK);
        return;
      }
      // Saving happens before Respond, so the dialog closes only after the save.
      SaveRateTypes(roles);
      dlgEditNew.Respond(ResponseType.Ok);
    }
    private void SaveRateTypes(List<RateTypeRow> selectedRows) {
      List<RateTypeSettings> settings = new List<RateTypeSettings>();
      foreach (RateTypeRow row in selectedRows) {
        string name = row.GetNameEntry().Text.Trim();
        // Takes the first value above zero in the dictionary's enumeration order, or 0 if there is
        // none. Example: entries of 0, 50 and 70 in that order give a retail price of 50.
        double retail = row.GetPriceEntries().Select(e => Currency.ParseExpression(e.Value.Text)).FirstOrDefault(v => v > 0);
        Item item = new Item {
          Name = name,
          MUnit = Translator.GetString(StringResolver.ResolveString(-1290937398), null),
          Type = ItemType.Service,
          GroupId = (long) 1,
          RetailPrice = retail
        };
        // item.Id is read only after CommitChanges.
        item.CommitChanges();
        settings.Add(new RateTypeSettings {
          Name = name,
          ItemId = item.Id
        });
      }
      // settings was built in the same order as selectedRows, and UpdatePriceRules pairs the two
      // lists by index.
      UpdatePriceRules(selectedRows, settings);
      profile.RateTypesSettings = settings;
      profile.CommitChanges();
    }
    private void UpdatePriceRules(List<RateTypeRow> selectedRows, List<RateTypeSettings> settings) {
      PriceRule template = new PriceRule();
      // Index 0 is the ObjectProperty condition and index 1 the ObjectIsLastOfKind condition.
      // Their values and Actions[0] are accessed by these positions later.
      template.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.ObjectProperty, new object[0], false));
      template.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.ObjectIsLastOfKind, new object[0], false));
      template.Actions.Add(new PriceRuleAction(PriceRuleAction.ActionType.SetFixedPrice));
      template.Operations.Add(OperationType.SaleOrder);

      IManageableListModel<PriceRule> all = PriceRule.Cache.GetAll(false);
      // The highest existing priority, or 0 if there are no rules. Each new rule gets ++priority:
      // a maximum of 7 gives new rules 8, 9 and so on.
      int priority = all.Count > 0 ? all.Max(r => r.Priority) : 0;
      // Finds rules that IsEqual matches to the template with both flags true. They are sorted by
      // descending priority, so the FirstOrDefault search below hits the highest-priority match.
      List<PriceRule> managed = all.Where(it => it.IsEqual(template, true, true)).OrderByDescending(r => r.Priority).ToList();
      for (int i = 0; i < selectedRows.Count; i++) {
        RateTypeRow row = selectedRows[i];
        RateTypeSettings rs = settings[i];
        Item item = Item.Cache.GetById(rs.ItemId);
        if (item == null) {
          continue;
        }
        foreach (LocationsTag locationType in locationTypes) {
          Entry entry;
          if (!row.GetPriceEntries().TryGetValue(locationType.Id, out entry)) {
            continue;
          }
          double price = Currency.ParseExpression(entry.Text);
          // A price of zero or less neither creates nor changes a rule, and any existing rule for
          // that pair is left as it is.
          if (price <= 0) {
            continue;
          }

          // The single template is changed in place for each location type and item pair before it
          // is compared and cloned.
          template.Conditions[0].SetValues(new object[] { locationType.Id });
          template.Conditions[1].SetValues(new object[] { item.Id });
          string name = string.Format(Translator.GetString(StringResolver.ResolveString(-1290937379), StringResolver.ResolveString(-1290941646)), rs.Name, profile.LocationSingleName, locationType.Name);

          // A matching rule is rewritten only when its fixed price differs. Either way, no new
          // rule is added for this pair.
          if (managed.FirstOrDefault(it2 => it2.IsEqual(template, false, true)) is PriceRule existing) {
            if (!Number.IsEqualTo(Convert.ToDouble(existing.Actions[0].Values[0]), price)) {
              existing.Name = name;
              existing.Actions[0].SetValues(new[] { (object) price });
              existing.CommitChanges();
            }
            continue;
          }
          // No new rule is made when the price equals the item's retail price. With a retail price
          // of 50, a location type priced 50 gets no rule, while one priced 70 does.
          if (Number.IsEqualTo(item.RetailPrice, price)) {
            continue;
          }

          // Cloning leaves the template free for the next pair. Adding the clone to managed lets a
          // later pair in the same run match it.
          PriceRule clone = (PriceRule) template.Clone();
          clone.Name = name;
          clone.Actions[0].SetValues(new[] { (object) price });
          clone.Priority = ++priority;
          clone.CommitChanges();
          managed.Add(clone);
        }
      }
    }
    private void CountSpin_ValueChanged(object sender, EventArgs e) {
      RebuildRows();
    }
    /// <summary>
    /// Per-row state that outlives the widgets: the current name and price entries, plus the label
    /// and parsed prices copied from them by StoreRowValues.
    /// </summary>
    private sealed class RateTypeRow {
      private Entry nameEntry;
      private string label;
      private readonly Dictionary<long, Entry> priceEntries = new Dictionary<long, Entry>();
      private readonly Dictionary<long, double> priceValues = new Dictionary<long, double>();
      public Entry GetNameEntry() => nameEntry;
      public void SetNameEntry(Entry entry) => nameEntry = entry;
      public Dictionary<long, Entry> GetPriceEntries() => priceEntries;
      public string GetLabel() => label;
      public void SetLabel(string value) => label = value;
      public Dictionary<long, double> GetPriceValues() => priceValues;
    }
  }
