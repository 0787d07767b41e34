/*
 * Edits a cash register record in a Glade dialog, starting from the given Kassa, or from a new one
 * when null is passed, and listing the projects linked to it. The picker buttons copy only a name
 * into the company and store entries; Validate later turns that text back into ids by looking it
 * up by name or code. Projects are kept as a fixed array of byte ids that the tree, the project
 * picker, Validate and GetKassa all share. GetKassa writes the entries back into the record and
 * uses ids that only a successful Validate sets.
 */
using System;
using Gtk;
using Gdk;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation.Dialogs
{
	public class EditNewKassa : DialogBase
	{
		/// <summary>
		/// The record being edited. It is replaced by a new Kassa when the constructor got null,
		/// and GetKassa fills it in and returns it.
		/// </summary>
		private Kassa kassa;
		/// <summary>
		/// Loaded only to show the current company's name in edit mode; the saved id comes from
		/// idcomprec.
		/// </summary>
		private CompanyRecord companyrecord;
		/// <summary>
		/// Set only by a successful Validate. Until then it is zero, and GetKassa writes it into
		/// the record as it stands.
		/// </summary>
		private int idcomprec;
		private Location pointofsale;
		/// <summary>
		/// Like idcomprec, this is zero until Validate resolves the store entry's text.
		/// </summary>
		private int idskl;
		private ListStore proektsListStore;
		
		[Widget] protected Dialog dlgEditNewKassa = null;
		[Widget] protected Button btnOK = null;
		[Widget] protected Button btnCancel = null;
		[Widget] protected Label lblCode = null;
		[Widget] protected Entry txtCode = null;
		[Widget] protected Label lblName = null;
		[Widget] protected Entry txtName = null;
		[Widget] protected Label lblCompany = null;
		[Widget] protected Entry txtCompRec = null;
		[Widget] protected Button btnCompRec = null;
		[Widget] protected Label lblskl = null;
		[Widget] protected Entry txtSkl = null;
		[Widget] protected Button btnSkl = null;
		[Widget] protected Label lblSumma = null;
		[Widget] protected Entry txtSumma = null;
		[Widget] protected CheckButton chkFisc = null;
		[Widget] protected Label lblvib = null;
		[Widget] protected Button btnvib = null;
		[Widget] protected Gtk.TreeView treeview = null;
		
		public override Dialog DialogControl
		{
			get { return dlgEditNewKassa; }
		}
		
		#region Serviced vars
		/// <summary>
		/// Each byte is one project id, and zero marks an empty slot. InitializeEntries replaces
		/// this array with kassa.Proekts, so the dialog works on the record's own array until
		/// VibChoose creates a new one.
		/// </summary>
		private byte[] proektsid = new byte[20];
		#endregion

		public EditNewKassa(Kassa kassa)
		{
			this.kassa = kassa;
			
			Initialize();
		}
		
		protected override void InitializeForm()
		{
			XML gxml = FormHelper.LoadGladeXML("Dialogs.EditNewKassa.glade", "dlgEditNewKassa");
			gxml.Autoconnect(this);
			
			dlgEditNewKassa.Icon = FormHelper.LoadImage("Icons.VATGroup16.png").Pixbuf;
			
			ComponentHelper.SetChildImage(btnOK, null, FormHelper.LoadImage("Icons.Ok24.png"));
			ComponentHelper.SetChildImage(btnCancel, null, FormHelper.LoadImage("Icons.Cancel24.png"));
			ComponentHelper.SetChildLabelText(chkFisc, null, Translator.GetString("Fiscal"));
			
			ComponentHelper.SetLabelText(lblCode, Translator.GetString("Code"));
			ComponentHelper.SetLabelText(lblName, Translator.GetString("Name"));
			ComponentHelper.SetLabelText(lblCompany, Translator.GetString("Company"));
			ComponentHelper.SetLabelText(lblskl, Translator.GetString("Store"));		
			ComponentHelper.SetLabelText(lblSumma, Translator.GetString("Amount"));
			ComponentHelper.SetLabelText(lblvib, Translator.GetString("Select projects :"));
			
			
			dlgEditNewKassa.Default = btnOK;
			
			base.InitializeForm();
			
			InitializeFormStrings();
			// InitializeEntries must run before InitializeTree, because the tree is filled from
			// the proektsid that InitializeEntries takes from the record.
			InitializeEntries();
			
			InitializeTree();
			
			dlgEditNewKassa.Shown += new EventHandler(dlgEditNewKassa_Shown);
			btnCompRec.Clicked += new EventHandler(btnCompRec_Clicked);
			btnSkl.Clicked += new EventHandler(btnPickPOS_Clicked);
			btnvib.Clicked += new EventHandler(btnvib_Clicked);
		}
		
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			
			ComponentHelper.SetChildLabelText(btnOK, null, Translator.GetString("Save"));
			ComponentHelper.SetChildLabelText(btnCancel, null, Translator.GetString("Cancel"));
		}
		
		protected virtual void InitializeEntries()
        {
			if (kassa == null)
			{
				kassa = new Kassa();
				
				dlgEditNewKassa.Title = Translator.GetString("New cash");
			}
			else
			{
				dlgEditNewKassa.Title = Translator.GetString("Edit cash");
				
				txtCode.Text = kassa.Code;
				txtName.Text = kassa.Name;
				companyrecord = CompanyRecord.GetById(kassa.IdRegistr);
				if (companyrecord != null) txtCompRec.Text = companyrecord.Name;
				pointofsale = Location.GetById(kassa.IdSklad);
				if (pointofsale != null) txtSkl.Text = pointofsale.Name;
				// Summa is kept in hundredths, so a stored 1234 shows as 12.34.
				txtSumma.Text = (kassa.Summa / 100.0).ToString();
				// Any nonzero Fiscal value checks the box.
				chkFisc.Active = ((kassa.Fiscal == 0) ? false : true);
				
			}
			proektsid = kassa.Proekts;
		}
		
		private void InitializeTree()
		{
			TreeViewColumn code = new TreeViewColumn();
			
			CellRendererText cell = new CellRendererText ();
			
			code.PackStart (cell, true);
			
			treeview.AppendColumn (code);
			
			code.AddAttribute (cell, "text", 0);
			
			/* create list store */
			proektsListStore = new ListStore (
				typeof (string)
			);

			/* add the list store to the tree view */
			treeview.Model = proektsListStore;

			/* fill tree from database */
			
			for (int i=0;i<proektsid.Length;i++)
			{
				// Empty slots are skipped, and an id with no matching project adds no row.
				if (proektsid[i] > 0)
				{
					Proekt proekt = Proekt.GetById((int)proektsid[i]);
					if (proekt != null) proektsListStore.AppendValues(proekt.Name);
				}
			}
		}
		
		private void dlgEditNewKassa_Shown(object sender, EventArgs e)
		{
			txtCode.GrabFocus();
		}
		
		public Kassa GetKassa()
		{
			kassa.Code = txtCode.Text.Trim();
			kassa.Name = txtName.Text.Trim();
			// These two ids come from Validate, so calling GetKassa before a successful Validate
			// writes zeros here.
			kassa.IdRegistr = idcomprec;
			kassa.IdSklad = idskl;
			kassa.Fiscal = (chkFisc.Active) ? (byte)1 : (byte)0;
			double summa;
			// If the text does not parse, Summa keeps its previous value. Otherwise it is scaled
			// to hundredths, so "12.34" becomes 1234.
			if (double.TryParse(txtSumma.Text.Trim(), out summa))
				kassa.Summa = (int)Math.Round(summa * 100.0);
			// The record receives the dialog's array itself.
			kassa.Proekts = proektsid;
			
			return kassa;
		}
		
		private void btnCompRec_Clicked(object sender, EventArgs e)
		{
			CompRecChoose(string.Empty);
		}
		
		/// <summary>
		/// Pick Company, filtered
		/// </summary>
		/// <param name="filter">
		/// A <see cref="System.String"/>
		/// </param>
		private void CompRecChoose(string filter)
		{	
			// Without access to the company editor no chooser opens, and the field only regains
			// focus. Only the first selected company is used, and only its name is written.
			CompanyRecord[] items;
                        if (BusinessDomain.RestrictionTree.HasAccess("mnuEditRegObjects"))
			{
				using (ChooseEditCompanyRecord frmChooseEditCompanyRecord = new ChooseEditCompanyRecord(true))
				{
					if (frmChooseEditCompanyRecord.Run() != ResponseType.Ok)
					{
						txtCompRec.GrabFocus();
						return;
					}
					items = frmChooseEditCompanyRecord.SelectedItems;
				}
			}
			else
			{
				items = new CompanyRecord[0];
			}

			if (items.Length <= 0)
			{
				txtCompRec.GrabFocus();
				return;
			}
				
			txtCompRec.Text = items[0].Name;
			txtCompRec.GrabFocus();	
		}
		
		/// <summary>
		/// Pick POS
		/// </summary>
		private void btnPickPOS_Clicked(object sender, EventArgs e)
		{
			PointOfSaleChoose(string.Empty);
		}
		
		private void PointOfSaleChoose(string filter)
		{	
			// Works like CompRecChoose but for stores, and passes the filter on to the chooser.
			Location[] items;
			if (BusinessDomain.RestrictionTree.HasAccess("mnuEditObjects"))
			{
				using (ChooseEditPOS frmChooseEditPOS = new ChooseEditPOS(true, filter))
				{
					if (frmChooseEditPOS.Run() != ResponseType.Ok)
					{
						txtSkl.GrabFocus();
						return;
					}
					items = frmChooseEditPOS.SelectedItems;
				}
			}
			else
			{
				items = new Location[0];
			}

			if (items.Length <= 0)
			{
				txtSkl.GrabFocus();
				return;
			}
				
			txtSkl.Text = items[0].Name;
			txtSkl.GrabFocus();
		}
		
		private void btnvib_Clicked(object sender, EventArgs e)
		{
			VibChoose(string.Empty);
		}
		
		private void VibChoose(string filter)
		{	
			// Replaces the whole project list with the chooser's selection. An empty selection, or
			// missing access, clears every slot, and Validate then rejects the record.
			Proekt[] vibs;
                        if (BusinessDomain.RestrictionTree.HasAccess("mnuEditProekt"))
			{
				using (ChooseEditProekt frmChooseEditProekt = new ChooseEditProekt())
				{
					if (frmChooseEditProekt.Run() != ResponseType.Ok)
					{
						treeview.GrabFocus();
						return;
					}
					vibs = frmChooseEditProekt.SelectedItems;
				}
			}
			else
			{
				vibs = new Proekt[0];
			}

			if (vibs.Length <= 0)
			{
				proektsListStore.Clear();
				proektsid = new byte[20];
				treeview.GrabFocus();
				return;
			}
			
			/* clear the existing rows */
			proektsListStore.Clear();
			proektsid = new byte[20];
			
			// A slot holds a project id as one byte, so a project whose id does not fit is left
			// out rather than linked as another project.
			vibs = Array.FindAll(vibs, vib => vib.Id <= byte.MaxValue);
			
			/* create the new rows */
			int maxi = vibs.Length;
			// Only 20 slots exist, so 25 eligible projects keep just the first 20.
			if (maxi > 20) maxi = 20;
			
			for( int i = 0; i < maxi; i++)
			{
				// Each slot holds one project id cast to a byte, and zero marks an empty slot.
				proektsid[i] = (byte)vibs[i].Id;
				proektsListStore.AppendValues(vibs[i].Name);
			}
			
			treeview.GrabFocus();
		}

		private bool Validate()
		{
			// Checks run in order and stop at the first failure, focusing the entry at fault.
			if (txtCode.Text.Trim() == string.Empty)
			{
				MessageError.ShowDialog(Translator.GetString("Cash code cannot be empty !"), ErrorSeverity.Error, null);
				txtCode.GrabFocus();
				return false;
			} 
			if (txtName.Text.Trim() == string.Empty)
			{
				MessageError.ShowDialog(Translator.GetString("Cash name cannot be empty !"), ErrorSeverity.Error, null);
				txtName.GrabFocus();
				return false;
			}
			if (txtCompRec.Text.Trim() == string.Empty)
			{
				MessageError.ShowDialog(Translator.GetString("Company name cannot be empty!"), ErrorSeverity.Error, null);
				txtCompRec.GrabFocus();
				return false;
			}
			if (txtSkl.Text.Trim() == string.Empty)
			{
				MessageError.ShowDialog(Translator.GetString("Store name cannot be empty !"), ErrorSeverity.Error, null);
				txtSkl.GrabFocus();
				return false;
			}
			
			Kassa checkKassa = Kassa.GetByCode(txtCode.Text.Trim());
			if (checkKassa != null)
			{
				// A code already used by another Kassa is rejected. A match on this record's own
				// Id passes, so an unchanged code is allowed when editing.
				if (checkKassa.Id != kassa.Id)
				{
					MessageError.ShowDialog(Translator.GetString("Cash with this code already exists !"), ErrorSeverity.Error, null);
					txtCode.GrabFocus();
					return false;
				}
			}
			
			checkKassa = Kassa.GetByName(txtName.Text.Trim());
			if (checkKassa != null)
			{
				if (checkKassa.Id != kassa.Id)
				{
					MessageError.ShowDialog(Translator.GetString("Cash with this name already exists !"), ErrorSeverity.Error, null);
					txtName.GrabFocus();
					return false;
				}
			}
			
			// The untrimmed store text is looked up by name first and then by code. If neither
			// matches, validation fails and moves focus with no message shown.
			Location item = Location.GetByName(txtSkl.Text);
			if (item == null)
			{
				item = Location.GetByCode(txtSkl.Text);
				if (item == null)
				{
					txtSkl.GrabFocus();
					return false;
				}
			}
			
			// idskl is set here even if a later check fails.
			idskl = (int) item.Id;
			
			CompanyRecord companyRecord = CompanyRecord.GetByName(txtCompRec.Text);
			if (companyRecord == null)
			{
				companyRecord = CompanyRecord.GetByCode(txtCompRec.Text);
				if (companyRecord == null)
				{
					txtCompRec.GrabFocus();
					return false;
				}
			}
			
			bool prov = false;
			// At least one nonzero project slot is required.
			for( int i =0;i<20;i++)
			{
				if (proektsid[i] > 0)
				{
					prov = true;
					break;
				}
			}
			
			if (prov == false)
			{
				MessageError.ShowDialog(Translator.GetString("There are no projects !"), ErrorSeverity.Error, null);
				return false;
			}
			
			// idcomprec is assigned only after every check has passed.
			idcomprec = (int) companyRecord.Id;
			
			return true;
		}
		
		protected void btnOK_Clicked(object o, EventArgs args)
		{
			// A failed validation leaves the dialog open so the user can correct the entries.
			if (!Validate()) return;
			OnClosing();
			dlgEditNewKassa.Respond(ResponseType.Ok);
		}
		
		protected void btnCancel_Clicked(object o, EventArgs args)
		{
			OnClosing();
			dlgEditNewKassa.Respond(ResponseType.Cancel);
		}
	}
}
