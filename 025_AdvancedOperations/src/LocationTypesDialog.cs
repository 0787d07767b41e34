/*
 * Edits a booking profile's list of location tags together with the maximum number of adults
 * (seats) allowed for each. The constructor stores the profile and calls Initialize, which builds
 * the form: the profile's LocationTypesSettings become rows in a bindable list, shown in a
 * two-column grid whose seats column is editable. The tag chooser button replaces the rows with
 * the newly enabled tags and keeps earlier seat counts. Nothing is written back to the profile
 * until OK, which commits any open cell edit and then rebuilds the settings from the rows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class LocationTypesDialog : DialogBase
{
    private ListView grid;
    private GridNavigator nav;
    /// <summary>
    /// Rows behind the grid. The chooser refills this same instance instead of assigning a new
    /// list, so the model bound in InitializeLocationTypesTags stays attached to it.
    /// </summary>
    private BindList<LocationTypeRow> tags;

    private readonly BookingProfile bookingProfile;
    private Column seatsColumn;

    [Glade.Widget] Gtk.Dialog dlgEditLocationTypes;
    [Glade.Widget] Gtk.Button btnSelectLocationTypeTags;
    [Glade.Widget] Gtk.Label lblSelectLocationTypeTags;
    [Glade.Widget] Gtk.Alignment algSelectLocationTypeTags;
    [Glade.Widget] Gtk.ScrolledWindow scwGrid;
    [Glade.Widget] Gtk.Button btnOK;
    [Glade.Widget] Gtk.Button btnCancel;

    public LocationTypesDialog(BookingProfile bookingProfile)
    {
        this.bookingProfile = bookingProfile;
        Initialize();
    }

    public override string HelpFile => "/boo/minimumprice.html";

    public override Gtk.Dialog DialogControl => dlgEditLocationTypes;

    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, "EditLocationTypesTags.glade");
        dlgEditLocationTypes.Icon = FormHelper.LoadImage("Icons.LocationTypes16.png").Pixbuf;

        btnOK.SetChildImage(FormHelper.LoadImage(Gtk.Stock.Apply), null);
        btnCancel.SetChildImage(FormHelper.LoadImage(Gtk.Stock.Cancel), null);

        btnOK.Clicked += btnOK_Clicked;
        btnCancel.Clicked += (o, e) =>
        {
            dlgEditLocationTypes.Respond(Gtk.ResponseType.Cancel);
        };
        btnSelectLocationTypeTags.Clicked += (o, e) =>
        {
            using (var dlg = new ChooseEditLocationsTag(null, true, true, false))
            {
                // Pre-checks the tags already listed, so the chooser opens showing the current
                // selection.
                dlg.EnableGroups(tags.Select(x => x.Tag.Id).ToArray());
                if (dlg.Run() != Gtk.ResponseType.Ok)
                {
                    return;
                }

                var ids = dlg.GetEnabledGroupIds();

                // ToList materializes the new rows before tags.Clear runs. AddTagControl reads the
                // existing rows to carry over seat counts, and it would find nothing if it ran
                // after the clear.
                var selectedTags = ids.Select(x => LocationsTag.Cache.GetById(x))
                    .OrderBy(x => x.Code)
                    .Select(AddTagControl)
                    .ToList();

                tags.Clear();
                tags.AddRange(selectedTags);
            }
        };

        // Settings whose tag id no longer resolves in the cache are dropped by the Where, so they
        // are gone from the profile after OK. The list has to exist before
        // InitializeLocationTypesTags binds the grid model to it.
        tags = new BindList<LocationTypeRow>(bookingProfile.LocationTypesSettings
            .Select(x =>
            {
                var tag = LocationsTag.Cache.GetById(x.TagId);
                return new LocationTypeRow
                {
                    Tag = tag,
                    MaxAdults = x.MaxAdults
                };
            })
            .Where(t => t.Tag != null)
            .OrderBy(t => t.Tag.Code));

        InitializeLocationTypesTags();

        base.InitializeForm();
        InitializeFormStrings();
    }

    private void InitializeLocationTypesTags()
    {
        grid = new ListView
        {
            Name = "grid"
        };
        nav = new GridNavigator(grid, EditCell, null, null, null, null);

        ColumnController column = new ColumnController();
        column.Add(new Column(Str.ToFirstUpper(bookingProfile.LocationTypeSingleName), new CellText(nameof(LocationTypeRow.Name)), 1, string.Empty));
        seatsColumn = new Column(Translator.GetString(Translator.Seats), new CellText(nameof(LocationTypeRow.MaxAdults)) { IsEditable = true }, 0.4, string.Empty);
        // A click on a seats cell first commits or cancels any edit still open, then starts
        // editing the clicked cell.
        seatsColumn.ButtonPressEvent += (o, args) =>
        {
            EndCellEdit();
            EditCell(args.Cell.Row, args.Cell.Column);
        };
        seatsColumn.KeyPressEvent += SeatsColumn_KeyPress;
        column.Add(seatsColumn);
        grid.ColumnController = column;

        // LocationTypeRow raises PropertyChanged when MaxAdults changes, which lets this binding
        // model refresh the edited row.
        grid.Model = new BindingListModel<LocationTypeRow>(tags, true);
        grid.AllowSelect = false;
        grid.CellsFucusable = true;
        grid.ManualFocusChange = true;
        grid.RulesHint = true;

        scwGrid.Add(grid);
        grid.Show();
    }

    protected override void InitializeFormStrings()
    {
        dlgEditLocationTypes.Title = string.Format(
            Translator.GetString(Translator.EditDocument, Warehouse.Presentation.Properties.Resources.BookingProfile),
            Str.ToFirstUpper(bookingProfile.LocationSingleName));

        lblSelectLocationTypeTags.SetText(string.Format(Translator.GetString(Warehouse.Presentation.Properties.Resources.Add, Warehouse.Presentation.Properties.Resources.BookingProfile), bookingProfile.LocationSingleName));
        var lblInfo = new WrapLabel
        {
            HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center,
            Markup = new PangoStyle
            {
                Size = PangoStyle.TextSize.Small,
                Text = string.Format(Translator.GetString(Warehouse.Presentation.Properties.Resources.BookingsEditLocationTagMaxAdultInfo, Warehouse.Presentation.Properties.Resources.BookingProfile),
            bookingProfile.LocationSingleName)
            }
        };
        lblInfo.Show();
        algSelectLocationTypeTags.Add(lblInfo);

        btnOK.SetChildLabelText(Translator.GetString(Translator.Ok));
        btnCancel.SetChildLabelText(Translator.GetString(Translator.Cancel));

        base.InitializeFormStrings();
    }

    private void SeatsColumn_KeyPress(object sender, CellKeyPressEventArgs args)
    {
        // The navigator handles keys in the seats column and commits typed text through the string
        // overload of EvaluateMaxAdults.
        nav.ColumnKeyPress(args, EvaluateMaxAdults, null);
    }

    private bool EvaluateMaxAdults(CellPosition position, string value)
    {
        // The text is parsed as an expression rather than a plain number, and the result is cast
        // to int before it is stored.
        return EvaluateMaxAdults(position, (int)Number.ParseExpression(value));
    }

    private bool EvaluateMaxAdults(CellPosition position, int value)
    {
        tags[position.Row].MaxAdults = value;
        // Any integer is stored as given and the edit is always accepted.
        return true;
    }

    /// <summary>
    /// Commits the open cell only when its text parses as a plain integer and cancels it otherwise.
    /// For example, "3" commits 3, while "2+1" or an empty value cancels the edit. Without this
    /// step, OK would not pick up a value still being typed.
    /// </summary>
    private void EndCellEdit()
    {
        if (!grid.EditedCell.IsValid)
        {
            return;
        }

        object value = grid.EditedCellValue;
        if (value != null && int.TryParse(value.ToString(), out int maxAdults))
        {
            grid.EndCellEdit(maxAdults);
            return;
        }

        grid.CancelCellEdit();
    }

    private bool EditCell(int row, int column)
    {
        return grid.BeginCellEdit(new CellEventArgs(column, row));
    }

    private void btnOK_Clicked(object sender, EventArgs e)
    {
        EndCellEdit();
        // The settings are replaced as a whole, in grid order, which is sorted by tag Code.
        bookingProfile.LocationTypesSettings = tags.Select(x => new LocationTypeSettings
        {
            TagId = x.Tag.Id,
            MaxAdults = x.MaxAdults
        }).ToList();

        dlgEditLocationTypes.Respond(Gtk.ResponseType.Ok);
    }

    /// <summary>
    /// Builds a row for a chosen tag and keeps its previous seat count. If tag 5 already had
    /// MaxAdults 3, its new row keeps 3; a newly added tag starts at 1.
    /// </summary>
    private LocationTypeRow AddTagControl(LocationsTag tag)
    {
        return new LocationTypeRow
        {
            Tag = tag,
            MaxAdults = tags.FirstOrDefault(x => x.Tag.Id == tag.Id)?.MaxAdults ?? 1,
        };
    }

    sealed class LocationTypeRow : INotifyPropertyChanged
    {
        private int maxAdults;

        public LocationsTag Tag { get; set; }
        public string Name => Tag?.Name ?? string.Empty;
        public int MaxAdults
        {
            get => maxAdults;
            set
            {
                // Skipping equal values means no change notification is raised when the seat count
                // does not actually change.
                if (maxAdults == value)
                {
                    return;
                }
                maxAdults = value;
                NotifyChanged(nameof(MaxAdults));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
