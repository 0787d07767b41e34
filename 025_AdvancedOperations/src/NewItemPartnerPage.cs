/*
 * Shows an item's partner-specific codes, names and prices as editable rows in a Gtk table, one
 * row per ItemPartnerCodeProperty. Load stores the item and calls LoadRows, which rebuilds the
 * whole table each time and first copies the typed text back into the property objects so that a
 * rebuild keeps edits. Adding, toggling remove mode and removing a row each change the in-memory
 * lists or removed-id sets and then force a rebuild. Validate checks that every row names a
 * resolved partner, and CommitChanges writes codes, prices and per-partner names into the item and
 * queues removed ids for deletion. Validate and CommitChanges read the rows that Load builds, so
 * Load must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

/// <summary>
/// The Mono.Addins extension attribute registers the page under the item editor's new-item page
/// path, which is how the editor finds it.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Presentation/EditNewItemPage")]
internal sealed class NewItemPartnerPage : Gtk.EventBox, IEditNewItemPage {
    [Glade.Widget]
    private Alignment algRoot;

    [Glade.Widget]
    private Alignment algMessage;

    [Glade.Widget]
    private Table tblAddonProperties;

    [Glade.Widget]
    private Button btnAdd;

    [Glade.Widget]
    private ToggleButton btnRemove;
    /// <summary>
    /// Returned as VisibilityWidget; its state is kept in the application configuration, so it
    /// carries over between editor sessions.
    /// </summary>
    private readonly CheckButton visibilityCheck;
    /// <summary>
    /// Ids of saved code properties (Id &gt; 0) the user removed. These properties stay in
    /// codeProperties and are only skipped when rows are built; CommitChanges passes the ids to
    /// PropertyIdsToRemove.
    /// </summary>
    private readonly HashSet<long> removedCodeIds = new HashSet<long>();
    /// <summary>
    /// Ids of saved name properties removed along with their code row or cleared during commit;
    /// they are also passed to PropertyIdsToRemove.
    /// </summary>
    private readonly HashSet<long> removedNameIds = new HashSet<long>();
    /// <summary>
    /// Name-entry text captured before a rebuild, keyed by the row's code property. It takes
    /// precedence over the stored name property, so uncommitted typing survives add and remove
    /// actions.
    /// </summary>
    private readonly Dictionary<ItemPartnerCodeProperty, string> typedNames = new Dictionary<ItemPartnerCodeProperty, string>();
    private Warehouse.Business.Entities.Item item;
    /// <summary>
    /// Read from the item once, sorted by PartnerName; later rebuilds reuse this list, so newly
    /// added rows show at the bottom.
    /// </summary>
    private List<ItemPartnerCodeProperty> codeProperties;
    private List<ItemPartnerNameProperty> nameProperties;
    /// <summary>
    /// Row slots: Value1 property, Value2 partner entry, Value3 choose button, Value4 code entry,
    /// Value5 price entry, Value6 price hint label, Value7 partner item name entry.
    /// </summary>
    private List<ObjectsContainer<ItemPartnerCodeProperty, Gtk.Entry, Gtk.Button, Gtk.Entry, Gtk.Entry, Gtk.Label, Gtk.Entry>> rows;
    /// <summary>
    /// Loaded on first request by GetPartnersModel and then shared by every row's autocomplete.
    /// </summary>
    private IManageableListModel<Partner> partnersModel;
    private int index;
    /// <summary>
    /// Lets repeated Load calls skip rebuilding; internal actions pass force to rebuild anyway.
    /// </summary>
    private bool loaded;

    public NewItemPartnerPage() {
        // Fills the [Glade.Widget] fields, so it must come before any use of algRoot, btnAdd or
        // the other bound widgets.
        ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290961899), StringResolver.ResolveString(-1290964136));
        this.Add(this.algRoot);

        var label = new WrapLabel {
            Markup = (string) new PangoStyle {
                Text = Translator.GetString(StringResolver.ResolveString(-1290961494)),
                Size = PangoStyle.TextSize.Large,
            },
            HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left,
            VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Top,
        };

        label.Show();

        this.algMessage.Add(label);
        this.btnAdd.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290932406)), null);
        this.btnAdd.TooltipText = Translator.GetString(StringResolver.ResolveString(-1290961661));
        this.btnAdd.Clicked += this.OnAddClicked;
        this.btnRemove.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290961566)), null);
        this.btnRemove.TooltipText = Translator.GetString(StringResolver.ResolveString(-1290961589));
        this.btnRemove.Toggled += this.OnRemoveToggled;

        // The checkbox and the page's own visibility both start from the same configuration flag.
        this.visibilityCheck = new Gtk.CheckButton(Translator.GetString(StringResolver.ResolveString(-1290962263))) {
            Visible = true,
            Active = BusinessDomain.AppConfiguration.ShowInItemPartnerSettings,
        };

        this.visibilityCheck.Toggled += this.OnVisibilityToggled;

        this.Visible = BusinessDomain.AppConfiguration.ShowInItemPartnerSettings;
    }

    public Widget PageLabel => new Gtk.Label(Translator.GetString(StringResolver.ResolveString(-1290962291)));

    public Widget VisibilityWidget => this.visibilityCheck;

    public int Priority => 8;

    public int Index {
        get => this.index;
        set => this.index = value;
    }

    public bool HandlesEnterKeyPress => false;

    public bool SupportsMultiple => false;

    /// <summary>
    /// Saves the choice in configuration and shows or hides the page at once.
    /// </summary>
    private void OnVisibilityToggled(object sender, EventArgs e) {
        BusinessDomain.AppConfiguration.ShowInItemPartnerSettings = this.visibilityCheck.Active;
        this.Visible = this.visibilityCheck.Active;
    }

    /// <summary>
    /// The page is offered for every group type except account groups.
    /// </summary>
    public bool SupportsGroupType(GroupType groupType) {
        return groupType != GroupType.GroupAccount;
    }

    public void Load(Warehouse.Business.Entities.Item o) {
        item = o;
        this.LoadRows(false);
    }

    /// <summary>
    /// Throws because SupportsMultiple is false, so this page has no bulk editing.
    /// </summary>
    public void LoadMultiple(Warehouse.Business.Entities.Item[] o) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Does nothing when the rows are already built and not forced, or when no item has been
    /// loaded.
    /// </summary>
    private void LoadRows(bool force) {
        if (this.loaded && !force) {
            return;
        }

        if (item == null) {
            return;
        }

        // Writes the current entry text back into each property before the widgets are destroyed;
        // otherwise a rebuild would reset rows to their last stored values. The price uses
        // double.TryParse with the current culture, so text that does not parse, such as an empty
        // entry, becomes null.
        if (this.rows != null) {
            foreach (var row in this.rows) {
                row.Value1.PartnerName = row.Value2.Text;
                row.Value1.Code = row.Value4.Text;
                this.typedNames[row.Value1] = row.Value7.Text;
                row.Value1.Price = double.TryParse(row.Value5.Text, out var price) ? price : (double?) null;
            }
        }

        // Removes every widget in the table, including labels, spacers and remove buttons, so
        // AttachRow can lay out each row again from column 0.
        this.tblAddonProperties.DestroyChildren();

        // The ?? keeps the edited lists after the first load instead of re-reading the item, which
        // would bring back rows that were removed or drop rows that were added.
        this.codeProperties = this.codeProperties ?? item.Properties.OfType<ItemPartnerCodeProperty>().OrderBy(p => p.PartnerName).ToList();
        this.nameProperties = this.nameProperties ?? item.Properties.OfType<ItemPartnerNameProperty>().ToList();
        rows = new List<ObjectsContainer<ItemPartnerCodeProperty, Gtk.Entry, Gtk.Button, Gtk.Entry, Gtk.Entry, Gtk.Label, Gtk.Entry>>();
        var rowIndex = 0;

        foreach (var property in this.codeProperties) {
            if (removedCodeIds.Contains(property.Id)) {
                continue;
            }

            // Chooses the name text in order: text captured before the last rebuild, then the
            // first name property with the same PartnerId, then an empty string.
            var partnerItemName = this.typedNames.TryGetValue(property, out var typedName) ? typedName : this.nameProperties.FirstOrDefault(p => p.PartnerId == property.PartnerId)?.Name ?? string.Empty;

            var partnerEntry = new Gtk.Entry {
                Text = property.PartnerName,
            };

            // If partnersModel is still null here, the autocomplete can load it through
            // OnModelRequested, which also caches it for later rows.
            var autoComplete = new EntryAutoComplete<Partner>(StringResolver.ResolveString(-1290938453)) {
                Entry = partnerEntry,
                SourceModel = partnersModel,
                OnModelRequested = GetPartnersModel,
            };

            var chooseButton = new Gtk.Button {
                Label = StringResolver.ResolveString(-1290962284),
            };

            var codeEntry = new Gtk.Entry {
                Text = property.Code ?? string.Empty,
            };

            var nameEntry = new Gtk.Entry {
                Text = partnerItemName,
            };

            var priceEntry = new Gtk.Entry {
                Text = property.Price.HasValue ? Currency.ToString(property.Price.Value, PriceType.Reference) : string.Empty,
                Alignment = 1f,
                WidthRequest = 60,
            };

            var hintLabel = new Gtk.Label {
                Visible = false,
            };

            var row = new ObjectsContainer<ItemPartnerCodeProperty, Gtk.Entry, Gtk.Button, Gtk.Entry, Gtk.Entry, Gtk.Label, Gtk.Entry>(property, partnerEntry, chooseButton, codeEntry, priceEntry, hintLabel, nameEntry);

            // Picking a partner from the suggestions sets the property's Partner and refreshes the
            // price hint for that partner.
            autoComplete.Selected += (sender, e) => {
                property.Partner = e.SelectedEntity;
                this.ShowPriceHint(e.SelectedEntity, priceEntry, hintLabel);
            };

            // The choose button offers a second way to pick a partner, with the same effect as an
            // autocomplete selection.
            ChooseFieldHelper.AttachHandlers(partnerEntry, chooseButton, DataField.TransactionPartnerNameAlias, (selected, text) => {
                property.Partner = (Partner) selected;
                this.ShowPriceHint((Partner) selected, priceEntry, hintLabel);
            }, null);

            this.rows.Add(row);
            // rowIndex only grows for rows that are shown, so skipped removed rows leave no empty
            // table lines.
            this.AttachRow((uint) rowIndex++, row);

            // Existing rows that already have a partner show their hint straight away.
            if (property.Partner != null) {
                this.ShowPriceHint(property.Partner, priceEntry, hintLabel);
            }
        }

        this.tblAddonProperties.ShowAll();
        // Remove mode makes no sense with no rows, so the toggle is disabled when the list is
        // empty.
        this.btnRemove.Sensitive = this.rows.Count > 0;
        this.loaded = true;
    }

    private IManageableListModel<Partner> GetPartnersModel() {
        return this.partnersModel = this.partnersModel ?? Partner.GetForAutoComplete();
    }

    /// <summary>
    /// Hides the hint when there is no partner or item, or when the item's price for the partner's
    /// group is zero or less.
    /// </summary>
    private void ShowPriceHint(Partner partner, Gtk.Entry priceEntry, Gtk.Label hintLabel) {
        if (partner == null || item == null) {
            hintLabel.Visible = false;
            return;
        }

        // A partner group of zero or less falls back to Group1, so a partner with no group sees
        // the Group1 price.
        var priceGroup = partner.PriceGroup > 0 ? partner.PriceGroup : PriceGroup.Group1;
        PromotionDescription promotion = default;
        var price = item.GetPriceGroupPrice(priceGroup, false, 0L, 0L, ref promotion);

        if (price > 0) {
            var style = new PangoStyle {
                Bold = true,
            };
            hintLabel.Markup = string.Format(Translator.GetString(StringResolver.ResolveString(-1290962200)), style.GetMarkup(Currency.ToString(price, PriceType.Reference)));
            hintLabel.Visible = true;
            var priceGroupName = Currency.GetPriceGroupName(priceGroup);
            hintLabel.TooltipMarkup = style.GetMarkup(priceGroupName);
        } else {
            hintLabel.Visible = false;
        }
    }

    /// <summary>
    /// Column layout per row: 0 label, 1 partner entry, 2 choose button, 3 spacer, 4 label, 5 code
    /// entry, 6 spacer, 7 label, 8 name entry, 9 spacer, 10 label, 11 price entry, 12 hint label,
    /// and 13 the remove button, present only in remove mode.
    /// </summary>
    private void AttachRow(uint row, ObjectsContainer<ItemPartnerCodeProperty, Gtk.Entry, Gtk.Button, Gtk.Entry, Gtk.Entry, Gtk.Label, Gtk.Entry> container) {
        const uint first = 0;
        this.tblAddonProperties.Attach(new Gtk.Label {
            Text = Translator.GetString(StringResolver.ResolveString(-1290975029)),
        }, first, first + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);

        var column = first + 1;
        this.tblAddonProperties.Attach(container.Value2, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(container.Value3, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(new Gtk.Label {WidthRequest = 4}, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(new Gtk.Label {
            Text = Translator.GetString(StringResolver.ResolveString(-1290967895)),
        }, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);

        column++;
        this.tblAddonProperties.Attach(container.Value4, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(new Gtk.Label {WidthRequest = 4}, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(new Gtk.Label {
            Text = Translator.GetString(StringResolver.ResolveString(-1290941105)),
        }, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);

        column++;
        this.tblAddonProperties.Attach(container.Value7, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(new Gtk.Label {WidthRequest = 4}, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(new Gtk.Label {
            Text = Translator.GetString(StringResolver.ResolveString(-1290962191)),
        }, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);

        column++;
        this.tblAddonProperties.Attach(container.Value5, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        column++;
        this.tblAddonProperties.Attach(container.Value6, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 8, 0);

        column++;
        // The remove button is added only while btnRemove is pressed; toggling it rebuilds the
        // table to show or hide these buttons.
        if (!this.btnRemove.Active) {
            return;
        }

        var removeButton = new Gtk.Button(FormHelper.LoadImage(StringResolver.ResolveString(-1290961566)));
        // The row's property is stored on the button so OnRemoveRowClicked can find which row was
        // clicked.
        removeButton.Data[StringResolver.ResolveString(-1290962234)] = container.Value1;

        removeButton.Clicked += this.OnRemoveRowClicked;
        removeButton.ShowAll();
        this.tblAddonProperties.Attach(removeButton, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);
    }

    private void OnRemoveRowClicked(object sender, EventArgs e) {
        var property = (ItemPartnerCodeProperty) ((Gtk.Button) sender).Data[StringResolver.ResolveString(-1290962234)];

        // A saved property is only marked for deletion; an unsaved one is dropped from the list,
        // since there is nothing stored to delete.
        if (property.Id > 0) {
            this.removedCodeIds.Add(property.Id);
        } else {
            this.codeProperties.Remove(property);
        }

        // The partner's name property, matched by PartnerId, is removed the same way, so the item
        // name does not outlive its code row.
        if (property.PartnerId.HasValue) {
            var nameProperty = this.nameProperties.FirstOrDefault(p => p.PartnerId == property.PartnerId);

            if (nameProperty != null) {
                if (nameProperty.Id > 0) {
                    this.removedNameIds.Add(nameProperty.Id);
                } else {
                    this.nameProperties.Remove(nameProperty);
                }
            }
        }

        // The forced rebuild also captures the typed text of the remaining rows before it redraws
        // them.
        this.LoadRows(true);
    }

    /// <summary>
    /// The new row starts with no partner, code or price.
    /// </summary>
    private void OnAddClicked(object sender, EventArgs e) {
        this.codeProperties.Add(new ItemPartnerCodeProperty {TypeId = ItemPartnerCodeProperty.StaticTypeId});

        // Switching remove mode off raises Toggled, which already rebuilds, so returning here
        // avoids a second rebuild.
        if (this.btnRemove.Active) {
            this.btnRemove.Active = false;
            return;
        }

        this.LoadRows(true);
    }

    private void OnRemoveToggled(object sender, EventArgs e) {
        this.LoadRows(true);
    }

    /// <summary>
    /// A license check is needed only when something changed: a removal, or any row whose property
    /// reports itself dirty.
    /// </summary>
    public bool Validate() {
        if (this.removedCodeIds.Count > 0 || this.removedNameIds.Count > 0 || this.rows.Any(r => r.Value1.IsDirty)) {
            if (!LicensedItemTypeManager.CheckNonStandardLicense(true)) {
                return false;
            }
        }

        // Stops at the first row with a blank partner name or a name that was never resolved to a
        // partner, shows an error and focuses that row's partner entry.
        foreach (var row in this.rows) {
            if (string.IsNullOrWhiteSpace(row.Value2.Text)) {
                MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290962215)), ErrorSeverity.Error);
                row.Value2.GrabFocus();
                return false;
            }

            var property = row.Value1;
            property.PartnerName = row.Value2.Text;

            if (!property.PartnerId.HasValue) {
                MessageError.ShowDialog(string.Format(Translator.GetString(StringResolver.ResolveString(-1290962379)), row.Value2.Text), ErrorSeverity.Error);
                row.Value2.GrabFocus();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Copies each row's code and price into its property and adds properties the item does not yet
    /// hold, so new rows are added once.
    /// </summary>
    public void CommitChanges(Warehouse.Business.Entities.Item o) {
        foreach (var row in this.rows) {
            var property = row.Value1;
            property.Code = row.Value4.Text;

            if (double.TryParse(row.Value5.Text, out var price)) {
                property.Price = price;
            } else {
                property.Price = null;
            }

            if (!o.Properties.Contains(property)) {
                o.Properties.Add(property);
            }

            var name = row.Value7.Text;

            // A non-blank name for a known partner creates or updates that partner's name
            // property; a blank name removes any existing one, recording its id if it was saved.
            if (!string.IsNullOrWhiteSpace(name) && property.PartnerId.HasValue) {
                var nameProperty = this.nameProperties.FirstOrDefault(p => p.PartnerId == property.PartnerId);

                if (nameProperty == null) {
                    nameProperty = new ItemPartnerNameProperty {
                        TypeId = ItemPartnerNameProperty.StaticTypeId,
                        PartnerId = property.PartnerId,
                    };

                    this.nameProperties.Add(nameProperty);
                }

                nameProperty.Name = name;

                if (!o.Properties.Contains(nameProperty)) {
                    o.Properties.Add(nameProperty);
                }
            } else if (property.PartnerId.HasValue) {
                var removedName = this.nameProperties.FirstOrDefault(p => p.PartnerId == property.PartnerId);

                if (removedName != null) {
                    if (removedName.Id > 0) {
                        this.removedNameIds.Add(removedName.Id);
                    }

                    this.nameProperties.Remove(removedName);
                    o.Properties.Remove(removedName);
                }
            }
        }

        // The ids gathered from row removals and cleared names are handed to the item for
        // deletion.
        o.PropertyIdsToRemove.AddRange(this.removedCodeIds);
        o.PropertyIdsToRemove.AddRange(this.removedNameIds);
    }

    /// <summary>
    /// Throws, like LoadMultiple, because multi-item editing is not supported.
    /// </summary>
    public void CommitMultiple(Warehouse.Business.Entities.Item[] o) {
        throw new NotSupportedException();
    }
}
