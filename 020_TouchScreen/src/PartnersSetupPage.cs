/*
 * Setup-assistant page for choosing how many partner records (1 to 20) to create and naming each
 * one. It then saves them along with a list of type "B" entities that records their order. The
 * partners list holds the records in display order, and the entries map links each one to its text
 * box. Changing the spin value grows or shrinks the list and rebuilds the two-column entry grid.
 * Validation and saving both go through GetPartnerRows, which first copies each text box into its
 * partner's Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.TouchScreen;
using Gtk;

sealed class PartnersSetupPage : PartnersSetup
{
    Gtk.Table pageTable;
    Gtk.Label labelPartnerCount;
    Gtk.SpinButton spinPartnerCount;
    Gtk.Table entriesTable;
    /// <summary>
    /// Partners in display order; this order becomes the Order value of the saved entities.
    /// </summary>
    readonly List<Partner> partners = new List<Partner>();
    /// <summary>
    /// Maps each partner to its current text box; BuildInterface replaces the widget on every
    /// rebuild.
    /// </summary>
    readonly Dictionary<Partner, Gtk.Entry> entries = new Dictionary<Partner, Gtk.Entry>();
    readonly Dictionary<Partner, Gtk.SpinButton> spins = new Dictionary<Partner, Gtk.SpinButton>();

    public override int Ordinal
    {
        get
        {
            return 15;
        }
    }

    public override string Label
    {
        get
        {
            return Translator.GetString(TranslatableStrings.KitchenPrinterButtonsOrderSetup);
        }
    }

    public override Gtk.Widget GetPageWidget()
    {
        // The widget tree is built once and cached, so later calls return the same table and keep
        // any typed names.
        if (this.pageTable != null)
        {
            return this.pageTable;
        }

        this.pageTable = new Gtk.Table(1, 2, false)
        {
            RowSpacing = 4,
        };

        this.labelPartnerCount = new Gtk.Label(Translator.GetString(TranslatableStrings.KitchenPrinterButtons)) { Xalign = 0.0f };
        this.pageTable.Attach(this.labelPartnerCount, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 10, 2);

        // The range limits the page to between 1 and 20 partners.
        this.spinPartnerCount = new Gtk.SpinButton(1, 20, 1)
        {
            Alignment = 1.0f,
        };
        this.spinPartnerCount.ValueChanged += this.SpinChanged;
        this.pageTable.Attach(this.spinPartnerCount, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 10, 2);


        Gtk.Label labelPartnersDescription = new Gtk.Label(Translator.GetString(TranslatableStrings.KitchenPrinterButtonNames)) { Xalign = 0.0f };
        this.pageTable.Attach(labelPartnersDescription, 0, 3, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 10, 2);

        this.entriesTable = new Gtk.Table(1, 1, false) { RowSpacing = 2 };
        this.pageTable.Attach(this.entriesTable, 0, 3, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);

        this.pageTable.ShowAll();
        // With init true, the removal pass is skipped; the add pass then creates one partner for
        // each unit of the spin's initial value.
        this.BuildPartnerLists(true);

        return this.pageTable;
    }

    IList<PartnerRow> GetPartnerRows()
    {
        List<PartnerRow> list = new List<PartnerRow>();
        foreach (Partner partner in this.partners)
        {
            // This mutates the partner objects, so even validation leaves the typed names in
            // place.
            if (this.entries.TryGetValue(partner, out Gtk.Entry entry))
            {
                partner.Name = entry.Text;
            }
            list.Add(new PartnerRow(partner));
        }

        return list;
    }

    public override bool Validate()
    {
        // Every pair is compared once, e.g. names A, B, A prompt only for pair (0, 2). Any
        // response other than Yes stops validation.
        IList<PartnerRow> pairs = this.GetPartnerRows();

        for (int i = 0; i < pairs.Count - 1; i++)
        {
            for (int j = i + 1; j < pairs.Count; j++)
            {
                if (pairs[i].GetPartner().Name == pairs[j].GetPartner().Name &&
                   MessageError.ShowDialog(String.Format(Translator.GetString(TranslatableStrings.NamesDuplicate), pairs[i].GetPartner().Name), ErrorSeverity.Warning, null, MessageButtons.IgnoreCancel) != ResponseType.Yes)
                {
                    return false;
                }

            }
        }

        // After the duplicate check, each partner must also pass its own validation.
        return pairs.All(x => x.ValidatePartner(FormHelper.SimpleValidationCallback, null));
    }

    public override void CommitChanges()
    {
        this.SaveButtons();
    }

    void SaveButtons()
    {
        IList<PartnerRow> pairs = this.GetPartnerRows();
        // With no rows, nothing is saved and the existing "B" entities are kept.
        if (pairs.Count <= 0)
        {
            return;
        }

        // The first partner is forced to Id 1 and committed before the others.
        Partner ptp = pairs[0].GetPartner();
        ptp.Id = 1;
        ptp.CommitChanges();

        // ToArray takes a snapshot, so deleting entities does not disturb the enumeration of the
        // query.
        foreach (Entity entity in Entity.Get(true).Where(x => x.Type == "B").ToArray())
        {
            Entity.Delete(entity.Id);
        }
        for (int i = 0; i < pairs.Count; i++)
        {
            PartnerRow view = pairs[i];
            view.CommitPartner();
            // Each entity points at the partner's Id as committed just above, with its list
            // position as Order.
            new Entity()
            {
                Type = "B",
                EntityId = view.GetPartner().Id,
                Order = i,
            }.CommitChanges();
        }
    }

    void SpinChanged(object o, EventArgs e)
    {
        this.BuildPartnerLists(false);
    }

    void BuildPartnerLists(bool init)
    {
        int numberOfPartners = this.spinPartnerCount.ValueAsInt;
        if (init)
        {
            numberOfPartners = 0;
        }

        // Trims from the end down to the spin value and drops each removed partner's dictionary
        // entries; with init the bound is 0, which only matters if partners already exist.
        for (int i = this.partners.Count - 1; i >= numberOfPartners; i--)
        {
            Partner partner = this.partners[i];

            this.entries.Remove(partner);
            this.spins.Remove(partner);
            this.partners.Remove(partner);
        }

        int index = this.partners.Count;
        // New names continue numbering from the current count and skip any name already held by a
        // partner, e.g. going from 2 to 4 tries numbers 3 and 4 first.
        for (int i = this.partners.Count; i < this.spinPartnerCount.ValueAsInt; i++)
        {
            string partnerName = BuildPartnerName(index++);
            while (!this.partners.TrueForAll(x => x.Name != partnerName))
            {
                partnerName = BuildPartnerName(index++);
            }
            this.partners.Add(new Partner() { Name = partnerName });
        }

        this.BuildInterface();
    }

    static string BuildPartnerName(int index)
    {
        return String.Format(Translator.GetString(TranslatableStrings.ButtonNumber), index + 1);
    }

    void BuildInterface()
    {
        // The grid is hidden while its children are rebuilt and shown again at the end.
        this.entriesTable.Hide();

        int i;
        for (i = this.entriesTable.Children.Length - 1; i >= 0; i--)
        {
            this.entriesTable.Remove(this.entriesTable.Children[i]);
        }

        uint row = 0;
        foreach (Partner partner in this.partners)
        {
            string name = partner.Name;
            // Text typed into the previous text box is carried into the new one, so rebuilding
            // after a count change keeps edits.
            if (this.entries.TryGetValue(partner, out Gtk.Entry entr))
            {
                name = entr.Text;
            }

            Gtk.Entry entry = new Gtk.Entry(name) { WidthChars = 10 };
            this.entries[partner] = entry;
            // Partners fill two columns, with the column given by row & 1 and the table row by row
            // / 2, e.g. the fifth partner (row 4) lands at column 0, row 2.
            this.entriesTable.Attach(entry, row & 1, (row & 1) + 1, row / 2, row / 2 + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 10, 0);
            row++;
        }

        this.entriesTable.ShowAll();
    }

    /// <summary>
    /// Thin wrapper that gives validation and saving one handle per partner.
    /// </summary>
    sealed class PartnerRow
    {
        readonly Partner partner;

        public PartnerRow(Partner partner)
        {
            this.partner = partner;
        }

        public Partner GetPartner()
        {
            return this.partner;
        }

        public void CommitPartner()
        {
            this.partner.CommitChanges();
        }

        public bool ValidatePartner(ValidateCallback callback, StateHolder state)
        {
            return this.partner.Validate(callback, state);
        }
    }
}
