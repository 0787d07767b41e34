/*
 * Provides a dialog for planning future item prices. It shows each item's current purchase,
 * wholesale and retail prices next to three editable columns: planned wholesale price, planned
 * sale price and plan date. Key and mouse handlers turn grid columns 5 to 7 into a relative index
 * 0 to 2, write the typed text into the item entity, and then reopen the editor on a neighbouring
 * cell. A per-row dirty bit array records which items changed. SaveChanges runs before each grid
 * reload, on OK and on Apply, and commits the changed rows through one shared CenaGoods instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Gdk;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Item = Warehouse.Business.Entities.Item;
using Key = Gdk.Key;

namespace Warehouse.Presentation.Dialogs
{
	public class EditPlanPrices: ChooseEditGoods
	{
		/// <summary>
		/// One flag per entry in entities, set when CellEvaluate or ChooseDate changes a planned
		/// value. It is rebuilt after every grid reload and cleared by SaveChanges.
		/// </summary>
		private BitArray dirty;
		/// <summary>
		/// One flag per grid column, set by CellEdit for each column where an editor was opened,
		/// and read only by RemWidg when the dialog is disposed.
		/// </summary>
		private BitArray bicol;
		/// <summary>
		/// Relative index (0 to 2) of the column last opened by CellEdit. CellButtonPress uses it
		/// to evaluate the open editor before moving away.
		/// </summary>
		private int currentColumn;
        /// <summary>
        /// A single reusable object: SaveChanges overwrites its fields and commits it once for each
        /// saved row.
        /// </summary>
        Warehouse.Business.Entities.CenaGoods cenagoods = new Warehouse.Business.Entities.CenaGoods();

		protected override void InitializeForm ()
		{
			base.InitializeForm ();

			ComponentHelper.SetChildImage (btnNew, null, FormHelper.LoadImage ("Icons.Apply24.png"));
			// The new button is relabeled Apply and only saves; the other toolbar actions are
			// hidden and their handlers below are empty.
			btnLocation.Visible = btnExport.Visible = btnImport.Visible = btnDelete.Visible = btnEdit.Visible = false;			
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			
			dlgChooseEdit.Title = Translator.GetString ("Планирование цен");
			ComponentHelper.SetChildLabelText (btnNew, null, Translator.GetString ("Apply"));
			ComponentHelper.SetLabelText (lblFilter, Translator.GetString ("Filter"));
			ComponentHelper.SetLabelText (lblHelp, Translator.GetString ("OK - Save and exit / Cancel - Exit without save / Apply - Save changes"));			
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();

			// Resulting column indices: 0 Code, 1 Name, 2 Cost, 3 Wholesale, 4 Retail, 5
			// TradeCena, 6 RegularCena, 7 PlanDate. The handlers hard-code 5 as the first editable
			// column, so reordering columns breaks navigation.
			ColumnController columnController = new ColumnController
			{
                new Column(Translator.GetString("Code"), "Code", 0.1, "Code") {  MinWidth = 100 },
				new Column(Translator.GetString("Name"), "Name", 0.1, "Name") { MinWidth = 110 }
			};
			
			CellText cellText;
			cellText = new CellTextCurrency("Cost", PriceType.Purchase);
			columnController.Add(new Column(Translator.GetString("Purchase price"), cellText, 0.1, "Cost") { MinWidth = 100 });
			cellText = new CellTextCurrency("WholesalePrice", PriceType.Sale);
			columnController.Add(new Column(Translator.GetString("Wholesale price"), cellText, 0.1, "WholesalePrice") { MinWidth = 100 });
			cellText = new CellTextCurrency("RetailPrice", PriceType.Sale);
			columnController.Add(new Column(Translator.GetString("Retail price"), cellText, 0.1, "RetailPrice") { MinWidth = 100 });
            cellText = new CellTextCurrency("TradeCena", PriceType.Sale) { IsEditable = true };
            columnController.Add(new Column(Translator.GetString("Оптовая (план)"), cellText, 0.1, "TradeCena") { MinWidth = 100 });
            cellText = new CellTextCurrency("RegularCena", PriceType.Sale) { IsEditable = true };
            columnController.Add(new Column(Translator.GetString("Продажная (план)"), cellText, 0.1, "RegularCena") { MinWidth = 100 });
            cellText = new CellTextDateTime("PlanDate") { IsEditable = true };
            columnController.Add(new Column(Translator.GetString("    Дата    "), cellText, 0.1, "PlanDate") { MinWidth = 100 });
			
			grid.ColumnController = columnController;
			
			grid.AllowSelect = false;
			grid.AllowMultipleSelect = false;
			// Focus moves by hand: the key and button handlers choose the next cell themselves
			// through CellEdit.
			grid.CellsFucusable = true;
			grid.ManualFocusChange = true;
			grid.RowsDraggable = false;
			
			grid.CellKeyPressEvent += new CellKeyPressEventHandler(grid_CellKeyPressEvent);
			grid.CellButtonPressEvent += new CellButtonPressEventHandler(grid_CellButtonPressEvent);
			// Switches row dragging off again each time the groups panel is shown.
			algGridGroups.Shown += ((s,e) => grid.RowsDraggable = false);
			
			// Sized to the 8 columns, so index 5 + otnColumn (at most 7) stays in range.
			bicol = new BitArray(grid.ColumnController.Count);

		}
		
		protected override void ReinitializeGrid(bool reinitGroups, int? selectedGroup)
		{
			// Runs before the base reload replaces entities, so pending edits can still be saved.
			// On the first load dirty is null and SaveChanges returns at once.
			SaveChanges();			

			base.ReinitializeGrid(reinitGroups, selectedGroup);
			// Rebuilt after the reload so each flag lines up with a row of the new entities list.
			dirty = new BitArray(entities.Count);

		}
		
		protected override void GetAllEntities()
		{
			// The filter text is matched against code, name and the three barcode properties.
			entities = Item.GetAllByCena (selectedGroupId, false);
			entities.FilterProperties.Add("Code");
			entities.FilterProperties.Add("Name");
			entities.FilterProperties.Add("BarCode");
			entities.FilterProperties.Add("BarCode2");
			entities.FilterProperties.Add("BarCode3");
			
		}
		
		private void grid_CellKeyPressEvent(object sender, CellKeyPressEventArgs args)
		{
			CellPosition cell = args.Cell;
			
			// Column 5 maps to 0 (planned wholesale), 6 to 1 (planned sale), 7 to 2 (date); key
			// presses on other columns are ignored.
			switch (cell.Column)
			{
				
				case 5:
				CellKeyPress(args, 0);
				break;

				case 6:
				CellKeyPress(args, 1);
				break;
				
				case 7:
				CellKeyPress(args, 2);
				break;
			}
		}
		
		private void grid_CellButtonPressEvent(object sender, CellButtonPressEventArgs args)
		{
			CellPosition cell = args.Cell;
			
			switch (cell.Column)
			{
				
				case 5:
				CellButtonPress(args, 0);
				break;

				case 6:
				CellButtonPress(args, 1);
				break;

				case 7:
				CellButtonPress(args, 2);
				break;
			}
		}
		
		/// <summary>
		/// Moves right across 0, 1, 2 and wraps from the date to column 0 of the next row. For
		/// example, row 3 date goes to row 4 column 0. Nothing happens on the last row.
		/// </summary>
		private void ColumnEditNext (int otnColumn)
		{
			int previuesRow = grid.FocusedCell.Row;
			
			switch (otnColumn)
			{
				case 0:
				CellEdit(previuesRow, 1);
				break;
				
				case 1:
				CellEdit(previuesRow, 2);
				break;
				
				case 2:
				if (previuesRow < entities.Count - 1)
					CellEdit(previuesRow + 1, 0);
				break;
			}
		}
		
		/// <summary>
		/// Mirror of ColumnEditNext: column 0 wraps to the date of the previous row, and row 0
		/// column 0 stays put.
		/// </summary>
		private void ColumnEditPrev (int otnColumn)
		{
			int previuesRow = grid.FocusedCell.Row;
			
			switch (otnColumn)
			{
				case 0:
				if (previuesRow > 0)
					CellEdit(previuesRow - 1, 2);
				break;
				
				case 1:
				CellEdit(previuesRow, 0);
				break;
				
				case 2:
				CellEdit(previuesRow, 1);
				break;
			}
		}
		
		private void ColumnEditBelow (int otnColumn)
		{
			if (!grid.FocusedCell.IsValid)
				return;
	
			// Opens the same column one row down, only when such a row exists.
			if (grid.FocusedCell.Row + 1 < grid.Model.Count)
			{
				CellEdit(grid.FocusedCell.Row + 1, otnColumn);
			}
		}
		
		private void ColumnEditOver (int otnColumn)
		{
			if (!grid.FocusedCell.IsValid)
				return;
	
			if (grid.FocusedCell.Row > 0)
			{
				CellEdit(grid.FocusedCell.Row - 1, otnColumn);
			}
		}
		
		private void CellEdit (int row, int otnColumn)
		{
			// Converts back to an absolute column, for example otnColumn 1 becomes grid column 6.
			// DisableEdit is cleared so BeginCellEdit can open the editor.
			int nyColumn = 5 + otnColumn;
			grid.DisableEdit = false;
			grid.BeginCellEdit (new CellEventArgs (nyColumn,row));
			bicol [nyColumn] = true;
			currentColumn = otnColumn;
		}

		
		/// <summary>
		/// Writes the editor text into the entity at the edited row and returns false when the text
		/// does not parse or the user declines the price warning. A failed parse stores 0 or
		/// MinValue instead of keeping the old value. This method only ever sets a dirty flag and
		/// never clears one.
		/// </summary>
		private bool CellEvaluate (string newValue, int otnColumn)
		{

			bool result;
			int row = grid.EditedCell.Row;
			double newD, oldD;
			string labelTitle, labeLMessage;
			DateTime newDT, oldDT;
			
			if (otnColumn == 2) // если дата
			{

				oldDT = entities[row].PlanDate;
				if (DateTime.TryParse (newValue, out newDT))
				{
					entities [row].PlanDate = newDT;
					result = true;
				}
				else
				{
					// A row left with MinValue fails the PlanDate > Now test in SaveChanges and is
					// never committed.
					entities [row].PlanDate = DateTime.MinValue;
					result = false;
				}
				
				if (!dirty[row])
					dirty [row] = ! (oldDT == entities [row].PlanDate);
				return result;
			}
			else
			{ //режим редактирования
				
				if (otnColumn == 0)
					oldD = entities [row].TradeCena;
				else
					oldD = entities [row].RegularCena;
				if (Currency.TryParseExpression(newValue, out newD, PriceType.Sale))
				{
					// Warns only when the cost is above a positive new price. For example, with
					// cost 10, typing 8 shows the dialog, while typing 0 does not.
					if (BusinessDomain.AppConfiguration.WarnPricesSaleLowerThanPurchase && entities[row].Cost > newD && newD > 0)
					{
						
						labelTitle = Translator.GetString("Sale Price Lower than Purchase Price");
						labeLMessage = String.Format(Translator.GetString("The value you entered for \"{0}\" is lower than the purchase price. Do you want to continue?"), newD);
						
						using (MessageYesNoRemember dlgQuestion = new MessageYesNoRemember(labelTitle, String.Empty, labeLMessage, "Icons.Question32.png")) {
							dlgQuestion.RememberChoiceText = Translator.GetString("Do not warn me anymore");		
							ResponseType result_q = dlgQuestion.Run();					
							// Ticking the remember box switches the warning off in the application
							// configuration for later edits too.
							BusinessDomain.AppConfiguration.WarnPricesSaleLowerThanPurchase = !dlgQuestion.RememberChoice;							
							
							switch (result_q) {
							case ResponseType.Yes:
								if (otnColumn == 0)
									entities[row].TradeCena = newD;
								else
									entities[row].RegularCena = newD;
								result = true;
								break;
							// Any answer other than Yes leaves the entity unchanged and returns
							// false, so the caller reopens the same cell.
							default:
								result = false;
								break;
							}		
						}
					}
					else
					{
						if (otnColumn == 0)
							entities[row].TradeCena = newD;
						else
							entities[row].RegularCena = newD;
						result = true;
					}
				}
				else
				{
					// An unparseable price becomes 0, and SaveChanges skips rows whose planned
					// sale price is 0.
					if (otnColumn == 0)
						entities[row].TradeCena = 0;
					else
						entities[row].RegularCena = 0;
					result = false;
				}
				
				// The else pairs with the otnColumn test, so the old value is compared with
				// whichever price column was edited.
				if (!dirty[row])
					if (otnColumn == 0)
						dirty[row] = !(oldD == entities[row].TradeCena);
				else
						dirty[row] = !(oldD == entities[row].RegularCena);
				return result;
			}
		}
		
		/// <summary>
		/// For each navigation key: if an editor is open and its text fails CellEvaluate, the same
		/// cell is reopened; otherwise focus moves. Keys without a case are left to the grid.
		/// </summary>
		private void CellKeyPress (CellKeyPressEventArgs args, int otnColumn)
		{
			DateTime newDate;

			switch (args.GdkKey)
			{
                // Enter, Tab
				case Key.Return:
				case Key.KP_Enter:
				case Key.Tab:
					if (args.Editing && !CellEvaluate(args.Entry.Text, otnColumn))
					{
						// A bad date opens the date picker, while a bad price just reopens the
						// cell.
						if (otnColumn == 2)
							ChooseDate(args, otnColumn); //если дата но кривая -
						//диалог выбора
							else
								CellEdit(grid.FocusedCell.Row, otnColumn);
					}
					else
					{
						if (otnColumn == 2) //если это дата то ...
						{
							// Tab on a date cell always opens the picker. Enter moves on only when
							// the date parses and is not before now. A past date has already been
							// stored by CellEvaluate, but SaveChanges will not commit it.
							newDate = BusinessDomain.GetDateValue(args.Entry.Text);
							if (newDate == DateTime.MinValue || args.GdkKey == Key.Tab) 
							{
								ChooseDate(args, otnColumn); //если дата
								// кривая - диалог выбора
							}
							else
							{
								if (newDate < BusinessDomain.Now)
								{
									MessageError.ShowDialog("Дата должна быть > " + BusinessDomain.Now.ToString(),
										ErrorSeverity.Normal);
									CellEdit(grid.FocusedCell.Row, otnColumn); // если дата выходит за рамки периода даем
									//возможность исправить
								}
								else
								{
									ColumnEditNext(otnColumn);
								}
								
							}
						}
						else
							ColumnEditNext(otnColumn);
					}					
					break;
				
                // Left shift + tab
				case Key.ISO_Left_Tab:
					// Shift+Tab evaluates the cell and moves one column back.
					if (args.Editing && !CellEvaluate(args.Entry.Text, otnColumn))
						CellEdit(grid.FocusedCell.Row, otnColumn);
					else
						ColumnEditPrev(otnColumn);
					break;
                
                // Arrow right
                case Key.Right:
                    // Right arrow leaves the cell only when the caret is at the end. With text
                    // "12.5" and the caret at 2, it only moves the caret.
                    if (args.Editing && args.Entry.CursorPosition != args.Entry.Text.Length)
                        break;
                    if (args.Editing && args.Entry.CursorPosition == args.Entry.Text.Length && !CellEvaluate(args.Entry.Text, otnColumn))
                        CellEdit(grid.FocusedCell.Row, otnColumn);
                    else
                        ColumnEditNext (otnColumn);
                    break;

                // Arrow left
                case Key.Left:
                    // The left arrow leaves the cell when the cursor is at either end of the text.
                    // Otherwise it only moves the text cursor inside the entry.
                    if (args.Editing && args.Entry.CursorPosition != args.Entry.Text.Length && args.Entry.CursorPosition != 0)
                        break;
                    if (args.Editing && (args.Entry.CursorPosition == args.Entry.Text.Length || args.Entry.CursorPosition == 0) && !CellEvaluate(args.Entry.Text, otnColumn))
                        CellEdit (grid.FocusedCell.Row, otnColumn);
                    else
                        ColumnEditPrev (otnColumn);
                    break;
                
                // Arrow up
                case Key.Up:
                    // Up and Down evaluate the cell and then open the same column one row up or
                    // down.
                    if (args.Editing && !CellEvaluate(args.Entry.Text, otnColumn))
                        CellEdit (grid.FocusedCell.Row, otnColumn);
                    else
                        ColumnEditOver (otnColumn);
                    break;
                
                // Arrow down
                case Key.Down:
                    if (args.Editing && !CellEvaluate(args.Entry.Text, otnColumn))
                        CellEdit (grid.FocusedCell.Row, otnColumn);
                    else
                        ColumnEditBelow (otnColumn);
                    break;
                
                default:
				break;
			}
			
		}
		
		/// <summary>
		/// Evaluates the open editor with currentColumn, the editor's own column, not the clicked
		/// one. The result is ignored, so a failed value stays stored as 0 or MinValue.
		/// </summary>
		private void CellButtonPress (CellEventArgs args, int otnColumn)
		{
			if (grid.EditedCell.IsValid)
				CellEvaluate(grid.EditedCellValue.ToString(), currentColumn);
			CellEdit(args.Cell.Row, otnColumn);
		}

		/// <summary>
		/// The picker starts from the typed date when it parses, and from today otherwise. On OK,
		/// the chosen date is stored and the row marked dirty; either way the editor reopens on the
		/// same cell.
		/// </summary>
		private void ChooseDate (CellKeyPressEventArgs args, int otnColumn)
		{
			int row = args.Cell.Row;
			DateTime date;
            string val = args.Entry.Text;
			if (CellEvaluate(args.Entry.Text, otnColumn))
                date = BusinessDomain.GetDateValue(val);
			else
				date = BusinessDomain.Today;

            if (date == DateTime.MinValue)
                date = BusinessDomain.Today;
			ChooseDate dlgChooseDate = new ChooseDate(date);
			try
			{
				if (dlgChooseDate.Run() == ResponseType.Ok)
				{
					// Runs the selection through the same text helpers used for typed input, so a
					// picked date is stored the same way as a typed one.
					var dateValue = BusinessDomain.GetFormattedDateTime(dlgChooseDate.Selection);
					DateTime picked = BusinessDomain.GetDateValue(dateValue);
					if (entities[row].PlanDate != picked)
						dirty[row] = true;
					entities[row].PlanDate = picked;
				}
			}
			finally
			{
				dlgChooseDate.Dispose();
			}
			CellEdit(row, otnColumn);
		}
		
		/// <summary>
		/// Finds the first dirty row and, if there is one, asks a single question. On Yes it
		/// commits each dirty row whose plan date is after now and whose planned sale price is
		/// above zero. Every dirty flag is then cleared, so declined or skipped edits are not asked
		/// about again, even though they remain in entities.
		/// </summary>
		private void SaveChanges()
		{
			if (dirty == null)
				return;
			
			for (int i=0; i<dirty.Length;i++)
				if (dirty[i])
			{
				string title = Translator.GetString ("Change prices");
				string message = Translator.GetString ("Do you want to save the changes?");
				Message dlgQuestion = new Message(title, "Icons.Goods16.png", message, "Icons.Question32.png")
				{
					Buttons = MessageButtons.Yes | MessageButtons.No
				};
				
				
					bool result;
			using (dlgQuestion)
			{
				result = (dlgQuestion.Run() == ResponseType.Yes);
				for (int j=0; j<dirty.Length;j++)
					if (dirty[j])
				{
						if (result && entities[j].PlanDate > BusinessDomain.Now && entities[j].RegularCena > 0)
					{
							// The shared object is overwritten for each row; the entity Id is
							// narrowed to int.
							cenagoods.Id = (int) entities [j].Id;
							cenagoods.TradePrice = entities[j].TradeCena;
							cenagoods.RegularPrice = entities[j].RegularCena;
							cenagoods.PlanDate = entities[j].PlanDate;
							cenagoods.CommitChanges();

						}
					dirty[j] = false;
				}
			}
			return;
			}
		}
		
		protected override void btnOK_Clicked (object o, EventArgs args)
		{
			// Saves before the base handler closes the dialog.
			SaveChanges();
			base.btnOK_Clicked (o, args);
		}
		
		protected override void btnCancel_Clicked (object o, EventArgs args)
		{
			base.btnCancel_Clicked (o, args);
		}
		
		public override void Dispose()
		{
			// Detaches the editor widgets before the base class disposes the grid.
			RemWidg();
			
			base.Dispose ();
		}
		
		private void RemWidg()
		{
			// Walks every column. Only columns that CellEdit flagged in bicol have a child removed
			// from their list view.
			for (int i=0; i < grid.ColumnController.Count; i++)
			{
				if (bicol[i])
				{
					Column column = grid.ColumnController [i];
					Widget[] widChildren = column.ParentListView.Children;
					// Removes the first child of the list view once per column that hosted an
					// editor, if the list view has not released it already. This relies on
					// CellEdit having set the flags in bicol.
					if (widChildren.Length > 0)
						column.ParentListView.Remove (widChildren[0]);
				}
			}
		}
		
		protected override void btnNew_Clicked (object o, EventArgs args)
		{
			// Apply saves without closing. Because the dirty flags are cleared, pressing OK later
			// does not ask about the same rows again.
			SaveChanges ();
		}
		
		protected override void btnEdit_Clicked (object o, EventArgs args)
		{
		}
		
		protected override void btnDelete_Clicked (object o, EventArgs args)
		{
		}
	}
}
