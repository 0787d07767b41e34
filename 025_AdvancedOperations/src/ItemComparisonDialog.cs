/*
 * Shows two items side by side, the kept item on the left (green) and the replaced item on the
 * right (pink), and merges the right one into the left. UpdateTable builds the comparison grid.
 * Per-field arrow buttons copy right values onto the left item, and the swap button exchanges the
 * sides; both then rebuild the grid. Operation counts load in the background after the form is
 * built. On confirm, CanReplaceItems rejects recipe or production conflicts, and
 * ReplaceItemInternal rewrites every operation of the right item to use the left item on a worker
 * thread while the UI thread pumps events. The user may then delete or hide the right item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gdk;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Action = System.Action;
using Object = System.Object;
using Item = Warehouse.Business.Entities.Item;

// ReSharper disable UnusedAnonymousMethodSignature

internal sealed partial class ItemComparisonDialog : DialogBase
{
    /// <summary>
    /// The right-hand item. Its operations are moved to _oldItem on confirm, and it is the one
    /// offered for deletion.
    /// </summary>
    private Item                                 _newItem;
    /// <summary>
    /// The left-hand item, which is kept. Field merges are written into it.
    /// </summary>
    private Item                                 _oldItem;
    private Dialog                               _replaceItemsDialog;
    private Table                                _replaceItemsTable;
    private Label                                _newOperationCountLabel;
    private Label                                _oldOperationCountLabel;
    private PictureButton                        _replaceCancelButton;
    private PictureButton                        _replaceConfirmButton;
    /// <summary>
    /// Set once any field has been copied onto _oldItem, so that the confirm handler commits those
    /// changes.
    /// </summary>
    private Boolean                              _replacedWithNew;

    /// <summary>Shown for a count not read yet.</summary>
    private const String                         EMPTY_VALUE = "-";

    public ItemComparisonDialog(Item oldItem, Item newItem)
    {
        _oldItem = oldItem;
        _newItem = newItem;

        Initialize();
    }

    public override Dialog DialogControl
    {
        get { return _replaceItemsDialog; }
    }

    /// <summary>
    /// Quantity is reused to hold each item's operation count, and -1 marks a count not read yet.
    /// It must be set before UpdateTable so the count labels start with the placeholder.
    /// </summary>
    protected override void InitializeForm()
    {
        _replaceItemsDialog       = new Dialog();
        _replaceItemsDialog.Title = Translator.GetString(TranslationContext.MerchandiseReplacementDialog);
        _replaceItemsDialog.Icon  = FormHelper.LoadImage("Icons.MainForm.StockTakingMenu.png").Pixbuf;
        _replaceItemsDialog.ActionArea.Hide();

        _replaceItemsTable = new Table(1, 1, false)
        {
            ColumnSpacing = 10
        };

        _oldItem.Quantity = -1.0;
        _newItem.Quantity = -1.0;

        UpdateTable();

        Gtk.Alignment tableReplacementAlignment = new Gtk.Alignment(1, 1, 1, 1)
        {
            LeftPadding   = 4,
            RightPadding  = 4,
            BottomPadding = 4
        };

        tableReplacementAlignment.Add(_replaceItemsTable);
        tableReplacementAlignment.Show();

        _replaceItemsDialog.VBox.PackStart(tableReplacementAlignment, true, true, 0);

        HSeparator separator = new HSeparator();
        separator.Show();

        _replaceItemsDialog.VBox.PackStart(separator, false, true, 4);

        HBox buttonArea = new HBox { Spacing = 4 };

        _replaceCancelButton = new PictureButton(Translator.GetString(TranslationContext.Cancel), "Icons.Common.CancelButton.png");

        _replaceCancelButton.Clicked += (o, eventArgs) => _replaceItemsDialog.Respond(ResponseType.Cancel);

        buttonArea.PackEnd(_replaceCancelButton, false, true, 0);

        _replaceConfirmButton = new PictureButton(Translator.GetString(TranslationContext.MerchandiseReplacementSet), "Icons.Common.Accept.png");
        _replaceConfirmButton.Clicked += OnReplaceConfirmButtonClick;

        buttonArea.PackEnd(_replaceConfirmButton, false, true, 0);
        buttonArea.ShowAll();

        _replaceItemsDialog.VBox.PackEnd(buttonArea, false, true, 0);

        // On a conflict the dialog answers Cancel at once and the background count is never
        // started.
        if(CanReplaceItems() == false)
        {
            _replaceItemsDialog.Respond(ResponseType.Cancel);

            return;
        }

        // Runs UpdateOperationCountAndItems, which later overwrites the -1 quantities and
        // refreshes the count labels.
        DataHelper.FireAndForget(UpdateOperationCountAndItems);
    }

    /// <summary>
    /// Rebuilds the whole grid from the current _oldItem and _newItem, so it is called again after
    /// every merge or swap. The five columns are: left caption, left value, middle button, right
    /// caption, right value.
    /// </summary>
    private void UpdateTable()
    {
        GtkExtensions.DestroyChildren(_replaceItemsTable);

        // Every section reads NRows before attaching, so its widgets go on a new row below
        // everything attached so far, and Attach grows the table.
        UInt32 currentTableRow = _replaceItemsTable.NRows;

        // An invisible 1-pixel-high row. Its 200-pixel width requests fix a minimum width for the
        // left half (columns 0–1) and the right half (columns 3–4) around middle column 2.
        _replaceItemsTable.Attach(new Label(String.Empty)
        {
            HeightRequest = 1,
            WidthRequest  = 200
        }, 0, 2, currentTableRow, currentTableRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        _replaceItemsTable.Attach(new Label(String.Empty)
        {
            HeightRequest = 1
        }, 2, 3, currentTableRow, currentTableRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        _replaceItemsTable.Attach(new Label(String.Empty)
        {
            HeightRequest = 1,
            WidthRequest  = 200
        }, 3, 5, currentTableRow, currentTableRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        currentTableRow = _replaceItemsTable.NRows;

        Label  oldItemNameLabel = new Label
        {
            Markup = new PangoStyle
            {
                Text = Translator.GetString(TranslationContext.MerchandiseReplacementOld,
                                            TranslationContext.MerchandiseReplacement)
            }
        };

        EventBox oldItemNameEventBox = new EventBox();
        oldItemNameEventBox.Add(oldItemNameLabel);
        oldItemNameEventBox.ModifyBg(StateType.Normal, Colors.LightGreen.ToGDKColor());

        _replaceItemsTable.Attach(oldItemNameEventBox, 0, 2, currentTableRow, currentTableRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        Label  newItemNameLabel = new Label
        {
            Markup = new PangoStyle
            {
                Text = Translator.GetString(TranslationContext.MerchandiseReplacementNew, TranslationContext.MerchandiseReplacement)
            }
        };

        EventBox newItemNameEventBox = new EventBox();
        newItemNameEventBox.Add(newItemNameLabel);
        newItemNameEventBox.ModifyBg(StateType.Normal, Colors.LightPink.ToGDKColor());

        _replaceItemsTable.Attach(newItemNameEventBox, 3, 5, currentTableRow, currentTableRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        currentTableRow = _replaceItemsTable.NRows;

        Label   oldItemNameLabelLower = new Label
        {
            Markup = new PangoStyle
            {
                Text = _oldItem.Name,
                Size = PangoStyle.TextSize.Normal
            },
        Ellipsize = Pango.EllipsizeMode.End
    };
    oldItemNameLabelLower.Ypad = 4;

    EventBox oldItemNameEventBoxLower = new EventBox();
    oldItemNameEventBoxLower.Add(oldItemNameLabelLower);
    oldItemNameEventBoxLower.ModifyBg(StateType.Normal, Colors.LightGreen.ToGDKColor());

    _replaceItemsTable.Attach(oldItemNameEventBoxLower,
                              0,
                              2,
                              currentTableRow,
                              currentTableRow + 1,
                              AttachOptions.Fill,
                              AttachOptions.Fill,
                              0,
                              0);

    Label newItemNameLabelLower = new Label
    {
        Markup = new PangoStyle
        {
            Text = _newItem.Name,
            Size = PangoStyle.TextSize.Normal
        },
        Ellipsize = Pango.EllipsizeMode.End
    };
    newItemNameLabelLower.Ypad = 4;

    EventBox newItemNameEventBoxLower = new EventBox();
    newItemNameEventBoxLower.Add(newItemNameLabelLower);
    newItemNameEventBoxLower.ModifyBg(StateType.Normal, Colors.LightPink.ToGDKColor());

    _replaceItemsTable.Attach(newItemNameEventBoxLower,
                              3,
                              5,
                              currentTableRow,
                              currentTableRow + 1,
                              AttachOptions.Fill,
                              AttachOptions.Fill,
                              0,
                              0);

    currentTableRow = _replaceItemsTable.NRows;

    // Field references are replaced here. UpdateOperationCountAndItems must write to these fresh
    // labels, not to ones destroyed by an earlier rebuild.
    _oldOperationCountLabel = new Label { Markup = GetOperationCountString(_oldItem.Quantity) };

    EventBox operationCountEventBox = new EventBox();
    operationCountEventBox.Add(_oldOperationCountLabel);

    operationCountEventBox.ModifyBg(StateType.Normal, Colors.LightGreen.ToGDKColor());

    _replaceItemsTable.Attach(operationCountEventBox,
                              0,
                              2,
                              currentTableRow,
                              currentTableRow + 1,
                              AttachOptions.Fill,
                              AttachOptions.Fill,
                              0,
                              0);

    Button replaceArrowButton = new Button(Translator.GetString(TranslationContext.MerchandiseReplacementChange));

        replaceArrowButton.Clicked += OnReplaceArrowButtonClick;

        // The swap button spans three rows up to the count row. With a header row r, the name row
        // is r+1, the count row is r+2, and top = currentTableRow - 2 = r.
        _replaceItemsTable.Attach(replaceArrowButton,
                                  2,
                                  3,
                                  currentTableRow - 2,
                                  currentTableRow + 1,
                                  AttachOptions.Fill,
                                  0,
                                  0,
                                  0);

        _newOperationCountLabel = new Label { Markup = GetOperationCountString(_newItem.Quantity) };

        EventBox opCountEventBox = new EventBox();
        opCountEventBox.Add(_newOperationCountLabel);

        opCountEventBox.ModifyBg(StateType.Normal, Colors.LightPink.ToGDKColor());

        _replaceItemsTable.Attach(opCountEventBox,
                                  3,
                                  5,
                                  currentTableRow,
                                  currentTableRow + 1,
                                  AttachOptions.Fill,
                                  AttachOptions.Fill,
                                  0,
                                  0);

        GenerateItemInfoRow(Translator.GetString(TranslationContext.MerchandiseReplacementCode),
                            _oldItem.Code,
                            _newItem.Code,
                            MergeItemsCode);

        GenerateItemInfoRow(Translator.GetString(TranslationContext.MerchandiseReplacementBarCode),
                            _oldItem.BarCode,
                            _newItem.BarCode,
                            MergeItemsBarCode);

        // Fields without a Merge method get the same one-field copy as an inline lambda.
        GenerateItemInfoRow(Translator.GetString(TranslationContext.MerchandiseReplacementMUnit),
                            _oldItem.MUnit,
                            _newItem.MUnit,
                            () => _oldItem.MUnit = _newItem.MUnit);

        GenerateItemInfoRow(Translator.GetString(TranslationContext.MerchandiseReplacementDescription),
                            _oldItem.Description,
                            _newItem.Description,
                            MergeItemsDescription);

        currentTableRow = _replaceItemsTable.NRows;

        // A full-width separator with 4 pixels of vertical padding divides the descriptive fields
        // from the price rows.
        _replaceItemsTable.Attach(new HSeparator(), 0, 5, currentTableRow, currentTableRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 4);

        // Prices are compared as their edit-formatted text, so two values that format the same
        // count as equal and get no merge button.
        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.RetailPrice),
                            Currency.ToEditString(_oldItem.RetailPrice),
                            Currency.ToEditString(_newItem.RetailPrice),
                            () => _oldItem.RetailPrice = _newItem.RetailPrice);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.WholesalePrice),
                            Currency.ToEditString(_oldItem.WholesalePrice),
                            Currency.ToEditString(_newItem.WholesalePrice),
                            MergeItemsWholesalePrice);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup1),
                            Currency.ToEditString(_oldItem.PriceGroup1),
                            Currency.ToEditString(_newItem.PriceGroup1),
                            MergeItemsPriceGroup1);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup2),
                            Currency.ToEditString(_oldItem.PriceGroup2),
                            Currency.ToEditString(_newItem.PriceGroup2),
                            MergeItemsPriceGroup2);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup3),
                            Currency.ToEditString(_oldItem.PriceGroup3),
                            Currency.ToEditString(_newItem.PriceGroup3),
                            MergeItemsPriceGroup3);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup4),
                            Currency.ToEditString(_oldItem.PriceGroup4),
                            Currency.ToEditString(_newItem.PriceGroup4),
                            MergeItemsPriceGroup4);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup5),
                            Currency.ToEditString(_oldItem.PriceGroup5),
                            Currency.ToEditString(_newItem.PriceGroup5),
                            () => _oldItem.PriceGroup5 = _newItem.PriceGroup5);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup6),
                            Currency.ToEditString(_oldItem.PriceGroup6),
                            Currency.ToEditString(_newItem.PriceGroup6),
                            () => _oldItem.PriceGroup6 = _newItem.PriceGroup6);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup7),
                            Currency.ToEditString(_oldItem.PriceGroup7),
                            Currency.ToEditString(_newItem.PriceGroup7),
                            MergeItemsPriceGroup7);

        GenerateItemInfoRow(Currency.GetPriceGroupName(PriceGroup.PriceGroup8),
                            Currency.ToEditString(_oldItem.PriceGroup8),
                            Currency.ToEditString(_newItem.PriceGroup8),
                            () => _oldItem.PriceGroup8 = _newItem.PriceGroup8);

        _replaceItemsTable.ShowAll();
    }

    /// <summary>
    /// Example: -1 gives the placeholder and not bold, 0 gives "0" not bold, 12 gives "12" in bold.
    /// The invariant culture keeps the number independent of locale settings.
    /// </summary>
    private static String GetOperationCountString(Double count)
    {
        PangoStyle style = new PangoStyle
        {
            Bold = count > 0,
            Text = count < 0 ? EMPTY_VALUE : count.ToString(System.Globalization.CultureInfo.InvariantCulture)
        };

        // The style object itself is the format argument for the translated template.
        return String.Format(Translator.GetString(TranslationContext.MerchandiseReplacementOperationCount, TranslationContext.MerchandiseReplacement),
                             style);
    }

    /// <summary>
    /// Adds one row comparing a field. onClick must copy the new item's value onto _oldItem for
    /// that field.
    /// </summary>
    private void GenerateItemInfoRow(String label, String oldItemValue, String newItemValue, Action onClick)
    {
        UInt32    currentRow   = _replaceItemsTable.NRows;
        // This is an ordinary string comparison, so null against an empty string counts as
        // different.
        Boolean    showReplace = oldItemValue != newItemValue;
        PangoStyle style       = new PangoStyle { Bold = true };

        if(showReplace)
        {
            style.Color = Colors.Red;
        }

        Label leftLabel = new Label(label) { Xalign = 0 };
        Label leftValue = new Label { Markup = style.GetMarkup(oldItemValue), Xalign = 0, Ellipsize = Pango.EllipsizeMode.End };

        _replaceItemsTable.Attach(leftLabel, 0, 1, currentRow, currentRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        _replaceItemsTable.Attach(leftValue, 1, 2, currentRow, currentRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        if(showReplace)
        {
            Button replaceArrowMergeButton = new Button(FormHelper.LoadImage("Icons.MainForm.Arrow.Right.png"));

            // After the copy the rebuilt grid shows equal values, so this row loses its button and
            // red colour.
            replaceArrowMergeButton.Clicked += (o, args) =>
            {
                onClick();

                UpdateTable();

                _replacedWithNew = true;
            };

            _replaceItemsTable.Attach(replaceArrowMergeButton,
                                      2,
                                      3,
                                      currentRow,
                                      currentRow + 1,
                                      0,
                                      AttachOptions.Fill,
                                      10,
                                      0);
        }
        else
        {
            // A 26-pixel placeholder keeps rows without a merge button about as tall as rows with
            // one.
            _replaceItemsTable.Attach(new Label(String.Empty) { HeightRequest = 26 },
                                      2,
                                      3,
                                      currentRow,
                                      currentRow + 1,
                                      0,
                                      AttachOptions.Fill,
                                      10,
                                      0);
        }

        Label rightLabel = new Label(label) { Xalign = 0 };
        Label rightValue = new Label { Markup = style.GetMarkup(newItemValue), Xalign = 0, Ellipsize = Pango.EllipsizeMode.End };

        _replaceItemsTable.Attach(rightLabel, 3, 4, currentRow, currentRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        _replaceItemsTable.Attach(rightValue, 4, 5, currentRow, currentRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
    }

    /// <summary>
    /// Swapping references reverses the whole replacement: the item now on the right is the one
    /// whose operations will move and that may be deleted. Quantity travels with each item, so the
    /// count labels follow.
    /// </summary>
    private void OnReplaceArrowButtonClick(Object sender, EventArgs e)
    {
        Item temp = _oldItem;
        _oldItem  = _newItem;
        _newItem  = temp;

        UpdateTable();
    }

    /// <summary>
    /// Runs on the UI thread. It blocks in a pumped wait until the worker finishes, then commits
    /// merges and offers removal of the replaced item.
    /// </summary>
    private void OnReplaceConfirmButtonClick(Object sender, EventArgs args)
    {
        Hide();

        // The ids are captured before the worker starts so it uses the pair chosen at confirm
        // time.
        Int64 oldItemId = _oldItem.Id;
        Int64 newItemId = _newItem.Id;

        Boolean result = false;

        // Conflicts are checked again because operations may have changed since the dialog opened.
        if(CanReplaceItems() == false)
        {
            _replaceItemsDialog.Respond(ResponseType.Cancel);

            return;
        }

        using(MessageProgress progress = new MessageProgress(Translator.GetString(TranslationContext.MerchandiseReplacementProgressTitle),
                                                             Translator.GetString(TranslationContext.MerchandiseReplacementProgressText),
                                                             "Icons.Common.Information.png",
                                                             false))
        {
            progress.Show();

            // The worker signals this event when ReplaceItemInternal returns. result is only read
            // after the wait loop ends.
            AutoResetEvent progressWaitEvent = new AutoResetEvent(false);

            DataHelper.FireAndForget(() =>
                                     {
                                         // Argument order matters: operations are moved from the
                                         // right item (newItemId) to the left item (oldItemId).
                                         result = ReplaceItemInternal(newItemId, oldItemId, progress);
                                         progressWaitEvent.Set();
                                     });

            // The UI thread waits in 100 ms slices and processes UI events between them, so the
            // progress window repaints and the worker's ComponentHelper.Invoke updates can run.
            while(progressWaitEvent.WaitOne(100) == false)
            {
                ComponentHelper.ProcessUIEvents();
            }
        }

        // Merged field values are saved only after the operations have been rewritten.
        if(_replacedWithNew)
        {
            _oldItem.CommitChanges();
        }

        if(result)
        {
            if(Message.ShowQuestionDialog(Translator.GetString(TranslationContext.MerchandiseReplacementSwitchCompleteTitle),
                                          String.Format(Translator.GetString(TranslationContext.MerchandiseReplacementSwitchCompleteText),
                                              _newItem.Name),
                                          "Icons.Common.Information.png",
                                          TranslationContext.MerchandiseReplacementSwitchCompleteButton,
                                          MessageButtons.Yes | MessageButtons.No) == ResponseType.Yes)
            {
                // Any permission other than Permitted or Restricted leaves the right item
                // untouched.
                switch(Item.RequestDelete(newItemId))
                {
                    case DeletePermission.Permitted:
                        _newItem.Delete();

                        break;

                    // An item that cannot be deleted is instead marked deleted and moved to group
                    // 1 through a freshly cached copy.
                    case DeletePermission.Restricted:
                        Item itemToClear = Item.Cache.GetById(newItemId);
                        itemToClear.Deleted = true;
                        itemToClear.GroupId = 1;
                        itemToClear.CommitChanges();

                        break;
                }
            }
        }
        else
        {
            MessageError.ShowDialog(Translator.GetString(TranslationContext.MerchandiseReplacementFail));
        }

        // Answers Ok whether or not the replacement succeeded; failure has already been reported
        // above.
        _replaceItemsDialog.Respond(ResponseType.Ok);
    }

    /// <summary>
    /// Rejects the pair if either item is the product of a complex recipe or complex production
    /// that uses the other item as a material. Each direction is checked separately so the message
    /// names the conflicting operation and the items in the right order. Returns true only when all
    /// four lookups find nothing.
    /// </summary>
    private Boolean CanReplaceItems()
    {
        Int64 firstItemId  = _oldItem.Id;
        Int64 secondItemId = _newItem.Id;

        ComplexRecipe firstComplexRecipe =
            ComplexRecipe.GetAllByProductId(firstItemId).FirstOrDefault(
                o => o.DetailsMat.Any(p => p.ItemId == secondItemId));

        if(firstComplexRecipe != null)
        {
            MessageError.ShowDialog(String.Format(
                Translator.GetString(TranslationContext.MerchandiseReplacementOperationConflict),
                Operation.GetFormattedOperationNumber(firstComplexRecipe.Id),
                _newItem.Name,
                _oldItem.Name));

            return false;
        }

        ComplexRecipe secondComplexRecipe =
            ComplexRecipe.GetAllByProductId(secondItemId).FirstOrDefault(
                o => o.DetailsMat.Any(p => p.ItemId == firstItemId));

        if(secondComplexRecipe != null)
        {
            MessageError.ShowDialog(String.Format(
                Translator.GetString(TranslationContext.MerchandiseReplacementOperationConflict),
                Operation.GetFormattedOperationNumber(secondComplexRecipe.Id),
                _oldItem.Name,
                _newItem.Name));

            return false;
        }

        // Productions use a different message text from recipes; the argument layout is the same.
        ComplexProduction firstComplexProduction =
            ComplexProduction.GetAllByProductId(firstItemId).FirstOrDefault(
                o => o.DetailsMat.Any(p => p.ItemId == secondItemId));

        if(firstComplexProduction != null)
        {
            MessageError.ShowDialog(String.Format(
                Translator.GetString(TranslationContext.MerchandiseReplacementOperationConflictWitInversion),
                Operation.GetFormattedOperationNumber(firstComplexProduction.Id),
                _newItem.Name,
                _oldItem.Name));

            return false;
        }

        ComplexProduction secondComplexProduction =
            ComplexProduction.GetAllByProductId(secondItemId).FirstOrDefault(
                o => o.DetailsMat.Any(p => p.ItemId == firstItemId));

        if(secondComplexProduction != null)
        {
            MessageError.ShowDialog(String.Format(
                Translator.GetString(TranslationContext.MerchandiseReplacementOperationConflictWitInversion),
                Operation.GetFormattedOperationNumber(secondComplexProduction.Id),
                _oldItem.Name,
                _newItem.Name));

            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves every operation that references firstItemId to secondItemId, then retries commits that
    /// failed and waits for operations sent for editing. Returns true only if no commit is still
    /// failing and the last recount of operations on firstItemId was zero, or no recount was
    /// needed.
    /// </summary>
    private static Boolean ReplaceItemInternal(Int64 firstItemId, Int64 secondItemId, MessageProgress progressDialog)
    {
        String ruleName     = null;
        String errorMessage = null;

        // Each entry pairs an operation type with an operation id, which Operation.GetById needs
        // together.
        List<ObjectsContainer<OperationType, Int64>> operationsByItem = DataProviderExtender.GetAllOperationsByItemId(firstItemId);

        List<Operation> failedOperations        = new List<Operation>();
        Int32           previousOperationCount  = 0;
        Int32           currentOperationCount   = 0;

        ComponentHelper.Invoke(() =>
        {
            progressDialog.Message = Translator.GetString(TranslationContext.MerchandiseReplacementProgressCalculate);

            progressDialog.CustomProgressText = true;
        }, false, true);

        // The list is walked from its last entry back to its first.
        Int32 remainingIndex = operationsByItem.Count - 1;

        while(remainingIndex >= 0)
        {
            Operation operation = Operation.GetById(operationsByItem[remainingIndex].Value1, operationsByItem[remainingIndex].Value2);

            if(operation != null)
            {
                // If a stock-taking already lists both items, changing ItemId would give the kept
                // item two rows. Instead the first item's quantities are added into the existing
                // row. Example: expected 5 and entered 3 on the first item plus 2 and 2 on the
                // second gives 7 and 5 on the second, and 0 and 0 on the first.
                if(operation is StockTakingOperation stockTaking &&
                   stockTaking.Details.Any(o => o.ItemId == firstItemId) &&
                   stockTaking.Details.Any(o => o.ItemId == secondItemId))
                {
                    Double ExpectedQuantity = 0.0;
                    Double EnteredQuantity = 0.0;

                    foreach(StockTakingDetail detail in stockTaking.Details.Where(
                        o => o.ItemId == firstItemId))
                    {
                        ExpectedQuantity += detail.ExpectedQuantity;
                        EnteredQuantity += detail.EnteredQuantity;

                        detail.ExpectedQuantity = 0.0;
                        detail.EnteredQuantity = 0.0;
                    }

                    StockTakingDetail newDetail =
                        stockTaking.Details.FirstOrDefault(o => o.ItemId == secondItemId);

                    // If no row for secondItemId is found, the summed quantities are not carried
                    // over, while the first item's rows are still zeroed.
                    if(newDetail != null)
                    {
                        newDetail.ExpectedQuantity += ExpectedQuantity;
                        newDetail.EnteredQuantity += EnteredQuantity;
                    }
                }
                else
                {
                    // Operations of any other kind, including stock-takings that list only the
                    // first item, simply have their item id rewritten.
                    foreach(OperationDetail detail in operation.DetailsBase.Where(o => o.ItemId == firstItemId))
                    {
                        detail.ItemId = secondItemId;
                    }
                }

                // If the operation's location cannot be used, the operation is handed to
                // RequestOperationEdit instead of being committed, and it is counted so the retry
                // phase waits for it.
                if(BusinessDomain.CanUseLocationInOperation(operation,
                                                            operation.LocationId,
                                                            out ruleName,
                                                            out errorMessage))
                {
                    try
                    {
                        operation.Commit();
                    }
                    catch(Exception)
                    {
                        // Failed commits are kept in memory and retried after the main pass.
                        failedOperations.Add(operation);
                    }
                }
                else
                {
                    BusinessDomain.RequestOperationEdit(operation);

                    currentOperationCount++;
                }

                ComponentHelper.Invoke(() =>
                {
                    // Example: with 4 operations, the first one handled has remainingIndex 3, so
                    // position 1 and 25%. The last one has index 0, so 4 and 100%.
                    Int32 position = (operationsByItem.Count - remainingIndex);

                    progressDialog.ProgressText =
                        String.Format(Translator.GetString(TranslationContext.MerchandiseReplacementProgressOperationsOfCount),
                                      position,
                                      operationsByItem.Count);

                    progressDialog.Progress = position * 100.0 / operationsByItem.Count;
                }, false, true);
            }

            // The index moves on even when GetById returns null; such entries only skip the
            // progress update.
            remainingIndex--;
        }

        Int32 retriedOperationCount = 0;
        previousOperationCount = 0;

        // The loop ends once a pass retries N operations and all N fail again, and, for edit
        // requests, once a waiting round brings no drop in the count of operations still on
        // firstItemId.
        while((failedOperations.Count > 0 && retriedOperationCount != failedOperations.Count) ||
              currentOperationCount > 0 && previousOperationCount != currentOperationCount)
        {
            List<Operation> pendingOperations = failedOperations.ToList();

            retriedOperationCount = pendingOperations.Count;
            failedOperations.Clear();

            // Polls for up to 100 × 100 ms, about ten seconds, pulsing the progress bar, and stops
            // early when fewer operations reference firstItemId than before. From here on
            // currentOperationCount is that total count, not just the operations sent for editing.
            if(currentOperationCount > 0)
            {
                ComponentHelper.Invoke(() =>
                {
                    progressDialog.Message = Translator.GetString(TranslationContext.MerchandiseReplacementProgressRetryTransactions);
                }, false, true);

                // On the first pass previousOperationCount is 0, so any edit request forces at
                // least one waiting round.
                previousOperationCount = currentOperationCount;

                for(Int32 attempt = 0; attempt < 100; attempt++)
                {
                    ComponentHelper.Invoke(() => progressDialog.PulseCallback(), false, true);
                    Thread.Sleep(100);

                    currentOperationCount = DataProviderExtender.GetAllOperationsByItemId(firstItemId).Count;

                    if(currentOperationCount < previousOperationCount)
                    {
                        break;
                    }
                }
            }

            // Each pending operation gets one more commit attempt per pass. Failures go back into
            // failedOperations for the loop condition.
            for(Int32 retryIndex = 0; retryIndex < pendingOperations.Count; retryIndex++)
            {
                Operation op = pendingOperations[retryIndex];

                try
                {
                    op.Commit();
                }
                catch(Exception)
                {
                    failedOperations.Add(op);
                }

                ComponentHelper.Invoke(() =>
                {
                    progressDialog.Message = Translator.GetString(TranslationContext.MerchandiseReplacementProgressRetryTransactionsTwo);

                    progressDialog.CustomProgressText = true;

                    // Example: retrying 3 operations, the second shows "2 of 3" and about 66.7%.
                    Int32 position = retryIndex + 1;

                    progressDialog.ProgressText = String.Format(Translator.GetString(TranslationContext.MerchandiseReplacementProgressOperationsOfCount),
                                                                position,
                                                                pendingOperations.Count);

                    progressDialog.Progress = position * 100.0 / pendingOperations.Count;
                }, true, true);
            }
        }

        return failedOperations.Count == 0 && currentOperationCount == 0;
    }
}
