/*
 * Lets the user map each FiskalSer export field to one of the distinct CRM activity field labels,
 * using one combo box per field. BuildAvailableLabels must run before BuildDialog, because every
 * combo is loaded from availableLabels. Load must run after the rows exist, so it can preselect
 * the saved mapping. OK rejects any required field left unmapped, then builds a new mapping from
 * the combos and saves it. Default only clears the selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using WarehouseDialog = Gtk.Dialog;

namespace Warehouse.Exchange.Dialogs
{
    internal class FiskalSerExportMappingDialog : DialogBase
    {
        /// <summary>
        /// Links an export field key to its combo box. Required is checked when OK is clicked.
        /// </summary>
        private sealed class MappingRow
        {
            public string Key { get; set; }
            public bool Required { get; set; }
            public ComboBox ComboBox { get; set; }
        }

        private WarehouseDialog dialog;

        /// <summary>
        /// Filled by CreateFieldRow, in the same order in which the fields are laid out.
        /// </summary>
        private readonly List<MappingRow> rows = new List<MappingRow>();

        /// <summary>
        /// Id -1 is the empty "not mapped" entry, and ids 0..n-1 are positions in the sorted label
        /// list. Ids can shift when CRM fields change, but saved mappings store the label text, not
        /// the id.
        /// </summary>
        private Dictionary<int, string> availableLabels;

        private HBox mainHBox;

        public FiskalSerExportMappingDialog()
            : base()
        {
            this.Initialize();
        }

        public override Dialog DialogControl
        {
            get { return this.dialog; }
        }

        protected override void InitializeForm()
        {
            this.BuildAvailableLabels();
            this.BuildDialog();

            base.InitializeForm();

            InitializeFormStrings();
            Load();
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();
            this.dialog.Title = Translator.GetString("Export to FiskalSer");
        }

        private void BuildAvailableLabels()
        {
            this.availableLabels = new Dictionary<int, string>();
            // Entry -1 gives every combo an empty choice that means "no mapping".
            this.availableLabels.Add(-1, string.Empty);

            var crmTypes = CrmActivityTypeManager.GetAll();

            // Duplicates are detected case-insensitively and the first spelling seen is kept. For
            // example, with "Amount" and then "amount", only "Amount" is listed.
            var allLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var labels = new List<string>();
            foreach (CrmActivityTypeDefinition tmpField in crmTypes)
            {
                var fields = tmpField.Fields;
                // A type whose Fields is null adds no labels.
                for (int idx = 0; fields != null && idx < fields.Count; idx++)
                {
                    var tmpCrmField = fields[idx];
                    if (string.IsNullOrEmpty(tmpCrmField.Label) || !allLabels.Add(tmpCrmField.Label))
                        continue;

                    labels.Add(tmpCrmField.Label);
                }
            }

            // Ids are assigned after sorting, so the combo order is alphabetical regardless of
            // label case.
            labels.Sort(StringComparer.OrdinalIgnoreCase);

            for (int idx = 0; idx < labels.Count; idx++)
            {
                this.availableLabels.Add(idx, labels[idx]);
            }
        }

        private void BuildDialog()
        {
            this.dialog = new WarehouseDialog();
            // This title is replaced by the translated title set in InitializeFormStrings.
            this.dialog.Title = "Metadata potraživanja";
            this.dialog.WindowPosition = WindowPosition.Center;
            this.dialog.HasSeparator = false;

            HBox hBox = new HBox { Spacing = 8 };

            VBox middleBox = new VBox { Spacing = 4 };

            this.mainHBox = new HBox { Spacing = 10 };
            this.BuildTwoColumns();
            middleBox.PackStart(this.mainHBox);

            HSeparator hSeparator;
            middleBox.PackStart(hSeparator = new HSeparator(), false, false, 4);

            Label explanationLabel = new Label
            {
                Markup = string.Format(
                                       Translator.GetString("Odaberi te dodijeli FiskalSer metapodatke: proizvoljni stupac iz klasične prodaje, aktivnosti ili {0} nazivu"),
                                       new PangoStyle { Bold = true, Text = Translator.GetString("Dodatno polje") }),
                Xalign = 0
            };
            middleBox.PackStart(explanationLabel, false, false, 2);

            hBox.PackStart(middleBox, true, true, 4);

            VBox actionButtonBox = new VBox { Spacing = 4 };

            var btnConfirm = new PictureButton(Translator.GetString("OK"), "OK.png");
            btnConfirm.Clicked += delegate
            {
                foreach (var row in this.rows)
                {
                    // Stops at the first required field left on -1, shows its display name, and
                    // saves nothing.
                    if (row.Required && (int)row.ComboBox.GetSelectedValue() < 0)
                    {
                        var reqField = FiskalSerExportMapping.GetFieldDefinitions().First(fis => fis.Key == row.Key);
                        MessageError.ShowDialog(string.Format(Translator.GetString("Field is required: {0}"), reqField.DisplayName));
                        return;
                    }
                }

                // A new mapping is built each time, so fields left unmapped are simply absent
                // rather than stored as empty.
                var mapping = new FiskalSerExportMapping();
                
                foreach (var row in this.rows)
                {
                    var selectedFieldId = (int)row.ComboBox.GetSelectedValue();
                    if (selectedFieldId < 0)
                        continue;

                    string value;
                    if (!this.availableLabels.TryGetValue(selectedFieldId, out value))
                        continue;

                    // Stores the label text rather than the id, so Load can find the label again
                    // after ids change.
                    mapping.FieldLabelMappings[row.Key] = value;
                }

                // Saved before the dialog responds, so the caller sees Ok only after the mapping
                // has been persisted.
                FiskalSerExportMappingManager.Save(mapping);

                this.dialog.Respond(ResponseType.Ok);
            };


            var btnCancel = new PictureButton(Translator.GetString("Cancel"), "Cancel.png");
            btnCancel.Clicked += delegate
            {
                this.dialog.Respond(ResponseType.Cancel);
            };

            var btnDefault = new PictureButton(Translator.GetString("Default"), "Reset.png");
            btnDefault.Clicked += this.btnDefault_Clicked;

            actionButtonBox.PackStart(btnConfirm, false, false, 0);
            actionButtonBox.PackStart(btnCancel, false, false, 0);
            actionButtonBox.PackStart(btnDefault, false, false, 0);

            hBox.PackStart(actionButtonBox, false, false, 4);

            Alignment container = new Alignment(0, 0, 1, 1) { TopPadding = 4, BottomPadding = 4, LeftPadding = 4, RightPadding = 4 };
            container.Add(hBox);

            this.dialog.VBox.PackStart(container);
            this.dialog.VBox.ShowAll();
            // Hidden because the dialog's own buttons live in actionButtonBox.
            this.dialog.ActionArea.HeightRequest = 1;
            this.dialog.ActionArea.Visible = false;
        }

        private void BuildTwoColumns()
        {
            var fieldsList = FiskalSerExportMapping.GetFieldDefinitions()
                .OrderBy(p => p.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Computes ceil(count / 9), capped at 2 and at least 1. For example, 5 fields give 1
            // column, 12 give 2, 30 still give 2, and 0 give 1.
            int numColumns = Math.Min(2, (fieldsList.Count + 9 - 1) / 9);
            if (numColumns < 1)
                numColumns = 1;

            // With 11 fields in 2 columns this gives 5 per column plus 1 extra, so column 0 gets 6
            // rows and column 1 gets 5.
            int itemsPerColumn = fieldsList.Count / numColumns;
            int extraItems = fieldsList.Count % numColumns;
            int itemIndex = 0;

            for (int colIdx = 0; colIdx < numColumns; colIdx++)
            {
                if (colIdx > 0)
                {
                    this.mainHBox.PackStart(new VSeparator(), false, false, 4);
                }

                int rowsInColumn = itemsPerColumn + (colIdx < extraItems ? 1 : 0);
                Table table = new Table((uint)rowsInColumn, 2, false) { ColumnSpacing = 8, RowSpacing = 4 };

                // itemIndex carries over between columns, so each field is placed exactly once.
                for (int rowIdx = 0; rowIdx < rowsInColumn && itemIndex < fieldsList.Count; rowIdx++, itemIndex++)
                {
                    CreateFieldRow(fieldsList[itemIndex], table, (uint)rowIdx);
                }

                this.mainHBox.PackStart(table, true, true, 0);
            }
        }

        private void CreateFieldRow(FiskalSerFieldInfo field, Table table, uint row)
        {
            var label = new Label
            {
                Markup = field.IsRequired ? new PangoStyle { Bold = true, Text = field.DisplayName } : field.DisplayName,
                Xalign = 0
            };
            table.Attach(label, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            var comboBox = new ComboBox { WidthRequest = 200 };
            // Every combo starts on the empty -1 entry. Load then overrides it with any saved
            // mapping.
            comboBox.Load(this.availableLabels, "Key", "Value", -1);
            table.Attach(comboBox, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            this.rows.Add(new MappingRow
            {
                Key = field.Key,
                Required = field.IsRequired,
                ComboBox = comboBox
            });
        }

        private void Load()
        {
            var mapping = FiskalSerExportMappingManager.Get();
            // Without a saved mapping, every combo stays empty.
            if (mapping == null)
                return;

            foreach (var row in this.rows)
            {
                var mappedLabel = mapping.GetMappedLabel(row.Key);
                if (string.IsNullOrEmpty(mappedLabel))
                    continue;

                // The match here is exact and case-sensitive. When nothing matches, the default
                // pair has a null Value, so a saved label that no longer exists is skipped.
                var tmpSelected = this.availableLabels.FirstOrDefault(p => p.Value == mappedLabel);
                if (tmpSelected.Value != mappedLabel)
                    continue;

                row.ComboBox.SetSelection(tmpSelected.Key);
            }
        }

        private void btnDefault_Clicked(object sender, EventArgs e)
        {
            foreach (var row in this.rows)
            {
                // Only resets the combos. Nothing is saved until OK is clicked.
                row.ComboBox.SetSelection(-1);
            }
        }
    }
}
