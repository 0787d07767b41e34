/*
 * Dialog that creates or edits a POSterm, linking it to a fiscal and a non-fiscal Kassa chosen by
 * name. InitializeEntries shows the current values, two chooser buttons fill the Kassa name
 * entries, and Save runs Validate. Validate resolves each Kassa name or code to an id, using 0 for
 * an empty entry, and stores the ids in fields. GetPOSterm reads those fields, so it is meant to
 * be called after a successful Validate.
 */
using System;

using Glade;
using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs {
	public class EditNewPOSterm : DialogBase {
		private POSterm posterm;
        /// <summary>
        /// fkassa and nfkassa hold the Kassa records looked up for display when editing. idfkassa
        /// and idnfkassa are the ids resolved by Validate and written by GetPOSterm.
        /// </summary>
        private Kassa fkassa;
        private Int32 idfkassa;
        private Kassa nfkassa;
        private Int32 idnfkassa;

		#region Widgets

		[Widget] protected Gtk.Dialog dlgEditNewPOSterm;
		[Widget] protected Gtk.Button btnOK;
		[Widget] protected Gtk.Button btnCancel;

        [Widget] protected Label lblIdPOS;
        [Widget] protected Label lblName;
        [Widget] protected Label lblFisc;
        [Widget] protected Label lblnFisc;
		[Widget] protected Entry IdPOS;
        [Widget] protected Entry txtName;        
        [Widget] protected Entry txtFisc;
        [Widget] protected Entry txtnFisc;
        [Widget] protected Button btnFisc;
        [Widget] protected Button btnnFisc;

		#endregion

		#region Properties

		public override Dialog DialogControl {
			get { return dlgEditNewPOSterm; }
		}

		#endregion

		#region Constructors

		public EditNewPOSterm(POSterm posterm) {
			this.posterm = posterm;

			Initialize();
		}

		#endregion

		#region Overrides

		protected override void InitializeForm() {
            Glade.XML gxml = FormHelper.LoadGladeXML("Dialogs.EditNewPOSterm.glade", "dlgEditNewPOSterm");
			gxml.Autoconnect(this);
			
            dlgEditNewPOSterm.Icon = FormHelper.LoadImage("Icons.VATGroup16.png").Pixbuf;
			ComponentHelper.SetChildImage(btnOK, null, FormHelper.LoadImage("Icons.Ok24.png"));
			ComponentHelper.SetChildImage(btnCancel, null, FormHelper.LoadImage("Icons.Cancel24.png"));
																
			dlgEditNewPOSterm.Default = btnOK;

			base.InitializeForm();
			
			InitializeFormStrings();
			InitializeEntries();
			
            dlgEditNewPOSterm.Shown += new EventHandler(dlgEditNewPOSterm_Shown);
            btnFisc.Clicked += new EventHandler(btnFiscPOS_Clicked);
            btnnFisc.Clicked += new EventHandler(btnnFiscPOS_Clicked);
		}

		protected override void InitializeFormStrings() {
			base.InitializeFormStrings();

            // Reads posterm before InitializeEntries has run, so a null here still means a new
            // terminal.
            if (posterm != null)
                dlgEditNewPOSterm.Title = Translator.GetString("Edit POS terminal");
            else
                dlgEditNewPOSterm.Title = Translator.GetString("New POS terminal");

            ComponentHelper.SetLabelText(lblIdPOS, Translator.GetString("ID POS:"));
            ComponentHelper.SetLabelText(lblName, Translator.GetString("Name:"));
            ComponentHelper.SetLabelText(lblFisc, Translator.GetString("Fiscal:"));
            ComponentHelper.SetLabelText(lblnFisc, Translator.GetString("Nofiscal:"));
            ComponentHelper.SetChildLabelText(btnOK, null, Translator.GetString("Save"));
			ComponentHelper.SetChildLabelText(btnCancel, null, Translator.GetString("Cancel"));
		}

		protected virtual void InitializeEntries() {
			if (posterm == null) {
                posterm = new POSterm();
			} else {                
                IdPOS.Text = posterm.IdPOS;
				txtName.Text = posterm.Name;
                // A Kassa id that no longer resolves leaves its entry empty, which Validate then
                // treats as no Kassa of that kind.
                fkassa = Kassa.GetById(posterm.IdFkassa);
                if (fkassa!=null) txtFisc.Text = fkassa.Name;

                nfkassa = Kassa.GetById(posterm.IdnFkassa);
                if (nfkassa != null) txtnFisc.Text = nfkassa.Name;               
			}
		}
	 
		#endregion

		#region Events

        private void dlgEditNewPOSterm_Shown(object sender, EventArgs e) {
			IdPOS.GrabFocus();
		}

		/// <summary>
		/// The Kassa ids come from Validate, not from the entries, so calling this before Validate
		/// writes 0 for both.
		/// </summary>
		public POSterm GetPOSterm() {
            
			posterm.IdPOS = IdPOS.Text.Trim();            
            posterm.Name = txtName.Text.Trim();
            posterm.IdFkassa = idfkassa;
            posterm.IdnFkassa = idnfkassa;            

			return posterm;
		}

        private void btnFiscPOS_Clicked(object sender, System.EventArgs e) {
            KassafChoose(String.Empty);
        }

        /// <summary>
        /// Without access to mnuEditKassa no chooser opens and the entry is left unchanged. Only
        /// the first selected Kassa is used. KassanfChoose repeats this for the non-fiscal entry.
        /// </summary>
        private void KassafChoose(String filter) {
            Kassa[] ents;

            if (BusinessDomain.RestrictionTree.HasAccess("mnuEditKassa")) {
                using (ChooseEditKassa form = new ChooseEditKassa(true, filter)) {
                    if ((ResponseType)form.Run() != ResponseType.Ok) {
                        txtFisc.GrabFocus();
                        return;
                    }

                    ents = form.SelectedItems;
                }
            } else {
                ents = new Kassa[0];
            }

            if (ents.Length <= 0)
                txtFisc.GrabFocus();
            else {
                txtFisc.Text = ents[0].Name;
                txtFisc.GrabFocus();
            }
        }

        private void btnnFiscPOS_Clicked(object sender, System.EventArgs e) {
            KassanfChoose(String.Empty);
        }

        private void KassanfChoose(String filter) {
            Kassa[] ents;

            if (BusinessDomain.RestrictionTree.HasAccess("mnuEditKassa")) {
                using (ChooseEditKassa form = new ChooseEditKassa(true, filter)) {
                    if ((ResponseType)form.Run() != ResponseType.Ok) {
                        txtnFisc.GrabFocus();
                        return;
                    }

                    ents = form.SelectedItems;
                }
            } else {
                ents = new Kassa[0];
            }

            if (ents.Length <= 0)
                txtnFisc.GrabFocus();
            else {
                txtnFisc.Text = ents[0].Name;
                txtnFisc.GrabFocus();
            }
        }

		/// <summary>
		/// Rules in order: the ID and name must be non-empty, and at least one of the two Kassa
		/// entries must be filled. ID and name must not belong to another terminal, and each filled
		/// Kassa entry must resolve to a Kassa.
		/// </summary>
		private Boolean Validate() {
						
            if (IdPOS.Text.Trim() == String.Empty) {
				MessageError.ShowDialog(Translator.GetString("ID POS cannot be empty !"), ErrorSeverity.Error, null);
				IdPOS.GrabFocus();

				return false;
			}
            if (txtName.Text.Trim() == String.Empty) {
                MessageError.ShowDialog(Translator.GetString("Name POS cannot be empty !"), ErrorSeverity.Error, null);
                txtName.GrabFocus();
				return false;
			}

            if ((txtFisc.Text.Trim() == String.Empty) && (txtnFisc.Text.Trim() == String.Empty)) {
                MessageError.ShowDialog(Translator.GetString("Both cash cannot be empty !"), ErrorSeverity.Error, null);
                txtFisc.GrabFocus();

                return false;
            }

            POSterm currPOSterm = POSterm.GetByCode(IdPOS.Text.Trim());
			
			// The id comparison lets an edited terminal keep its own ID; only a different terminal
			// with the same ID is a duplicate.
			if ((currPOSterm != null) && (currPOSterm.Id != posterm.Id)) {
                MessageError.ShowDialog(Translator.GetString("POS with this ID already exists !"), ErrorSeverity.Error, null);
                IdPOS.GrabFocus();

				return false;
			}

            currPOSterm = POSterm.GetByName(txtName.Text.Trim());

            if ((currPOSterm != null) && (currPOSterm.Id != posterm.Id)) {
                MessageError.ShowDialog(Translator.GetString("POS with this name already exists !"), ErrorSeverity.Error, null);
                txtName.GrabFocus();

                return false;
            }

			Kassa kass;
            // The id is reset first, so an empty entry stores 0 rather than a value left over from
            // an earlier Validate call.
            idfkassa = 0;
            if (txtFisc.Text.Trim() != String.Empty) {
                // Lookup is by name first, then by code, on the untrimmed text; if neither
                // matches, the entry is focused and validation fails without a message.
                if ((kass = Kassa.GetByName(txtFisc.Text)) == null)
                    if ((kass = Kassa.GetByCode(txtFisc.Text)) == null) {
                        txtFisc.GrabFocus();

                        return false;
                    }

                idfkassa = kass.Id;
            }

            idnfkassa = 0;
            if (txtnFisc.Text.Trim() != String.Empty) { 
                if ((kass = Kassa.GetByName(txtnFisc.Text)) == null)
                    if ((kass = Kassa.GetByCode(txtnFisc.Text)) == null) {
                        txtnFisc.GrabFocus();

                        return false;
                    }
                idnfkassa = kass.Id;
            }

            return true;
		}

		/// <summary>
		/// Validate must succeed before the Ok response, because it sets the Kassa ids that
		/// GetPOSterm reads.
		/// </summary>
		protected void btnOK_Clicked(object o, EventArgs args) {
			if (!Validate())
				return;
			
			OnClosing();

			dlgEditNewPOSterm.Respond(ResponseType.Ok);
		}

		protected void btnCancel_Clicked(object o, EventArgs args) {
			OnClosing();

			dlgEditNewPOSterm.Respond(ResponseType.Cancel);
		}

		#endregion
	}

}
