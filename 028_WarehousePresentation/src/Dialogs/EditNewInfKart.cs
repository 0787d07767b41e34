/*
 * Dialog that creates or edits an InfKart record. The constructor takes an existing card or null,
 * InitializeEntries fills the Glade-loaded widgets from it (or makes a blank card), and Save runs
 * Validate before answering Ok. Validate both checks the input and parses it into the idpartner,
 * skid, datefrom and dateto fields, and GetInfKart then copies those fields and the text entries
 * onto the card. GetInfKart therefore gives correct values only after Validate has succeeded. The
 * owner and date buttons open chooser dialogs that write their selection back into the entries.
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
	public class EditNewInfKart : DialogBase {
		/// <summary>
		/// The card being edited; it is replaced by a new InfKart when the constructor gets null,
		/// so it is never null after InitializeEntries.
		/// </summary>
		private InfKart infkart;
		/// <summary>
		/// The next four fields are filled only by a successful Validate and read by GetInfKart;
		/// until then they hold their default values.
		/// </summary>
		private Int32 idpartner;
		private Double skid;
		private DateTime datefrom;
		private DateTime dateto;

		#region Widgets

		[Widget] protected Gtk.Dialog dlgEditNewInfKart;
		[Widget] protected Gtk.Button btnOK;
		[Widget] protected Gtk.Button btnCancel;
		
        [Widget] protected CheckButton active;
		[Widget] protected Entry entcodkart;
		[Widget] protected Label lblcodkart;
		[Widget] protected ComboBox cmbtipk;
		[Widget] protected Label lbltipkart;
		[Widget] protected Entry entskid;
		[Widget] protected Label lblSkid;
		[Widget] protected Entry entdatefrom;
		[Widget] protected Label lbldaten;
		[Widget] protected Button btndatefrom;
		[Widget] protected Entry entname;
		[Widget] protected Label lblname;
		[Widget] protected Entry entvlad;
		[Widget] protected Label lblvlad;
		[Widget] protected Button btnvlad;
		[Widget] protected Label lblsumpok;
		[Widget] protected Entry entsumpok;
		[Widget] protected Entry entdateto;
		[Widget] protected Label lbldatek;
		[Widget] protected Button btndateto;
		[Widget] protected Label lblkoment;
		[Widget] protected Entry entkoment;
		[Widget] protected Entry entbonus;
		[Widget] protected Label lblbonus;
		[Widget] protected Entry enttincheck;
		[Widget] protected Label lbltincheck;

		#endregion

		#region Properties

		public override Dialog DialogControl {
			get { return dlgEditNewInfKart; }
		}

		#endregion

		#region Constructors

		public EditNewInfKart(InfKart infkart) {
			this.infkart = infkart;

			Initialize();
		}

		#endregion

		#region Overrides

		protected override void InitializeForm() {
			// Autoconnect binds the [Widget] fields to the Glade widgets, so it must run before
			// any widget below is touched.
			Glade.XML gxml = FormHelper.LoadGladeXML("Dialogs.EditNewInfKart.glade", "dlgEditNewInfKart");
			gxml.Autoconnect(this);
			
            dlgEditNewInfKart.Icon = FormHelper.LoadImage("Icons.VATGroup16.png").Pixbuf;
			ComponentHelper.SetChildImage(btnOK, null, FormHelper.LoadImage("Icons.Ok24.png"));
			ComponentHelper.SetChildImage(btnCancel, null, FormHelper.LoadImage("Icons.Cancel24.png"));
			ComponentHelper.SetLabelText(lblcodkart, Translator.GetString("Card code"));
			ComponentHelper.SetLabelText(lbltipkart, Translator.GetString("Card type"));
			ComponentHelper.SetLabelText(lblSkid, Translator.GetString("Discount %"));
			ComponentHelper.SetLabelText(lbldaten, Translator.GetString("Opening date"));
			ComponentHelper.SetLabelText(lblkoment, Translator.GetString("Comment"));
			ComponentHelper.SetLabelText(lblSkid, Translator.GetString("Discount %"));
			ComponentHelper.SetChildLabelText(active, null, Translator.GetString("Active"));

			ComponentHelper.SetLabelText(lblname, Translator.GetString("Name"));
			ComponentHelper.SetLabelText(lblvlad, Translator.GetString("Card owner"));
			ComponentHelper.SetLabelText(lblsumpok, Translator.GetString("Amount of purchases"));
			ComponentHelper.SetLabelText(lbldatek, Translator.GetString("Closing date"));
			ComponentHelper.SetLabelText(lbltincheck, Translator.GetString("Text in check"));
									
			dlgEditNewInfKart.Default = btnOK;

			base.InitializeForm();
			
			InitializeFormStrings();
			InitializeEntries();
			
            dlgEditNewInfKart.Shown += new EventHandler(dlgEditNewInfKart_Shown);
            btnvlad.Clicked += new EventHandler(btnVlad_Clicked);
            btndatefrom.Clicked += new EventHandler(btnDatefrom_Clicked);
            btndateto.Clicked += new EventHandler(btnDateto_Clicked);
		}

		protected override void InitializeFormStrings() {
			base.InitializeFormStrings();

			ComponentHelper.SetChildLabelText(btnOK, null, Translator.GetString("Save"));
			ComponentHelper.SetChildLabelText(btnCancel, null, Translator.GetString("Cancel"));
		}

		protected virtual void InitializeEntries() {
			CellRendererText cellText = new CellRendererText();
			// The combo gets a text renderer on column 0 of a one-column string store. The row
			// position becomes the stored card type: 0 Discount, 1 Bonus, 2 Registration.
			cmbtipk.PackStart(cellText, true);
			cmbtipk.AddAttribute(cellText, "text", 0);

			ListStore storetipk = new ListStore(typeof(String));
			cmbtipk.Model = storetipk;
			
			storetipk.AppendValues(Translator.GetString("Discount "));            
            storetipk.AppendValues(Translator.GetString("Bonus"));
			storetipk.AppendValues(Translator.GetString("Registration"));
					
			if (infkart == null) {
				infkart = new InfKart();

				dlgEditNewInfKart.Title = Translator.GetString("New information card");
			} else {
				dlgEditNewInfKart.Title = Translator.GetString("Edit information card");

				entcodkart.Text = infkart.CodKart;
				entname.Text = infkart.Name;
				entvlad.Text = infkart.PartnerName;
				// Skid is kept as hundredths of a percent, e.g. 1250 is shown as 12.5 %, and
				// GetInfKart multiplies back by 100.
				entskid.Text = Percent.ToEditString(infkart.Skid / 100.0);
				entdatefrom.Text = BusinessDomain.GetFormattedDate(infkart.BegDate);
				entdateto.Text = BusinessDomain.GetFormattedDate(infkart.EndDate);
				// SumPokup is kept in hundredths as well, e.g. 12345 shows as 123.45.
				entsumpok.Text = (infkart.SumPokup / 100.0).ToString();
				entkoment.Text = infkart.Koment;
				entbonus.Text = infkart.Bonus.ToString();
				this.active.Active = infkart.Active == (Byte)0 ? false : true;
				enttincheck.Text = infkart.TextInCheck; 

				// Tipk is used directly as the combo row index, matching the order of the values
				// appended above.
				cmbtipk.Active = infkart.Tipk;
				
			}
		}
	 
		#endregion

		#region Events

        private void dlgEditNewInfKart_Shown(object sender, EventArgs e) {
			entcodkart.GrabFocus();
		}

		protected void btnDatefrom_Clicked(object o, EventArgs args) {
			ChooseDate(0);
		}

		protected void btnDateto_Clicked(object o, EventArgs args) {
			ChooseDate(1);
		}

		/// <summary>
		/// vdat 0 works on the opening date entry and any other value on the closing date entry. If
		/// the entry cannot be parsed, the chooser opens on today's date, and the entry changes
		/// only when the chooser returns Ok.
		/// </summary>
		private void ChooseDate(Int32 vdat) {
			DateTime date;

			if (vdat == 0)
				date = BusinessDomain.GetDateValue(entdatefrom.Text.Trim());
			else
				date = BusinessDomain.GetDateValue(entdateto.Text.Trim());

			if (date == DateTime.MinValue)
				date = BusinessDomain.Today;

			using (ChooseDate form = new ChooseDate(date)) {
				if ((ResponseType)form.Run() == ResponseType.Ok)
					if (vdat == 0)
						entdatefrom.Text = BusinessDomain.GetFormattedDate(form.Selection);
					else
						entdateto.Text = BusinessDomain.GetFormattedDate(form.Selection);
			}
		}

		private void btnVlad_Clicked(object sender, System.EventArgs e) {
			PartnerChoose(String.Empty);
		}

		/// <summary>
		/// Without access to mnuEditPartners no chooser is shown and the owner entry keeps its
		/// text. When the chooser returns several partners, only the first one is used.
		/// </summary>
		private void PartnerChoose(String filter) {
			Partner[] ents;

			if (BusinessDomain.RestrictionTree.HasAccess("mnuEditPartners")) {
				using (ChooseEditPartner form = new ChooseEditPartner(true, filter)) {
					if ((ResponseType)form.Run() != ResponseType.Ok) {
						entvlad.GrabFocus();
						return;
					}

					ents = form.SelectedItems;
				}
			} else {
				ents = new Partner[0];
			}

			if (ents.Length <= 0)
				entvlad.GrabFocus();
			else {
				entvlad.Text = ents[0].Name;
				entvlad.GrabFocus();
			}
		}

		/// <summary>
		/// Reads the combo index and the values parsed by Validate, so it must be called after a
		/// successful Validate.
		/// </summary>
		public InfKart GetInfKart() {			
			infkart.CodKart = entcodkart.Text.Trim();
			infkart.Name = entname.Text.Trim();
			infkart.Tipk = (Byte)cmbtipk.Active;
			infkart.IdVlad = idpartner;
			// Going through Decimal keeps a value such as 0.29 at 29 rather than truncating the
			// double product 28.999… to 28. The cast still truncates any further fractional
			// digits, e.g. 12.345 becomes 1234.
			infkart.Skid = (Int32)((Decimal)this.skid * 100);
			infkart.BegDate = this.datefrom;
            infkart.EndDate = this.dateto;
			infkart.Active = active.Active ? (byte)1 : (byte)0;
			infkart.Koment = entkoment.Text.Trim();
			infkart.TextInCheck = enttincheck.Text.Trim();

			return infkart;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, which shows an error and focuses the
		/// offending widget. Passing checks also store the owner id, discount and dates in fields
		/// for GetInfKart.
		/// </summary>
		private Boolean Validate() {
			

			if (entcodkart.Text.Trim() == String.Empty) {
				MessageError.ShowDialog(Translator.GetString("Code card cannot be empty !"), ErrorSeverity.Error, null);
				entcodkart.GrabFocus();

				return false;
			}
            if (entname.Text.Trim() == String.Empty) {
				MessageError.ShowDialog(Translator.GetString("Name card cannot be empty !"), ErrorSeverity.Error, null);
				entname.GrabFocus();

				return false;
			}
			
			if (cmbtipk.Active < 0) {
				MessageError.ShowDialog(Translator.GetString("Select the card type !"), ErrorSeverity.Error, null);
				cmbtipk.GrabFocus();

				return false;
			}

			InfKart currInfKart = InfKart.GetByCode(entcodkart.Text.Trim());
			
			// Comparing ids lets a card keep its own code when edited; only another card with the
			// same code counts as a clash.
			if ((currInfKart != null) && (currInfKart.Id != infkart.Id)) {
				MessageError.ShowDialog(Translator.GetString("Card with this code already exists !"), ErrorSeverity.Error, null);
				entcodkart.GrabFocus();

				return false;
			}

            currInfKart = InfKart.GetByName(entname.Text.Trim());

            if ((currInfKart != null) && (currInfKart.Id != infkart.Id)) {
                MessageError.ShowDialog(Translator.GetString("Card with this name already exists !"), ErrorSeverity.Error, null);
                entname.GrabFocus();

                return false;
            }

			Partner par;

			// The owner entry is matched first by partner name and then by partner code, using the
			// untrimmed text.
			if ((par = Partner.GetByName(entvlad.Text)) == null)
				if ((par = Partner.GetByCode(entvlad.Text)) == null) {
					MessageError.ShowDialog(Translator.GetString("That owner does not exist !"), ErrorSeverity.Error, null);
					entvlad.GrabFocus();

					return false;
				}

			idpartner = (int) par.Id;

			

			if (!Percent.IsValidExpression(entskid.Text)) {
				MessageError.ShowDialog(Translator.GetString("Error input discount !"), ErrorSeverity.Error, null);
				entskid.GrabFocus();

				return false;
			}

			this.skid = Percent.ParseExpression(entskid.Text);

			// The discount must lie in [0, 100); Double.MinValue is treated as a failed parse.
			if ((this.skid == Double.MinValue) || (this.skid < 0.0) || (this.skid >= 100.0)) {
				MessageError.ShowDialog(Translator.GetString("Discount must be >= 0 and < 100 !"), ErrorSeverity.Error, null);
				entskid.GrabFocus();

				return false;
			}           
			
			this.datefrom = BusinessDomain.GetDateValue(entdatefrom.Text.Trim());

			// GetDateValue returning DateTime.MinValue means the text is empty or not a date.
			if (this.datefrom == DateTime.MinValue) {
				MessageError.ShowDialog(Translator.GetString("Select the date of opening !"), ErrorSeverity.Error, null);
				entdatefrom.GrabFocus();

				return false;
			}

			this.dateto = BusinessDomain.GetDateValue(entdateto.Text.Trim());

			if (this.dateto == DateTime.MinValue) {
				MessageError.ShowDialog(Translator.GetString("Select the closing date !"), ErrorSeverity.Error, null);
				entdateto.GrabFocus();

				return false;
			}

			// Equal opening and closing dates pass; only a closing date earlier than the opening
			// date is rejected.
			if (this.datefrom > this.dateto) {
				MessageError.ShowDialog(Translator.GetString("Closing date < date of opening !"), ErrorSeverity.Error, null);
				entdateto.GrabFocus();

				return false;
			}

			return true;
		}

		protected void btnOK_Clicked(object o, EventArgs args) {
			if (!Validate())
				return;
			
			OnClosing();

			dlgEditNewInfKart.Respond(ResponseType.Ok);
		}

		protected void btnCancel_Clicked(object o, EventArgs args) {
			OnClosing();

			dlgEditNewInfKart.Respond(ResponseType.Cancel);
		}

		#endregion
	}

}
