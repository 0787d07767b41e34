using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Makes or edits a partner: its code, name, liable person, tax ids, city, address, phone and
	/// e-mail on the first tab, and one more tab a page registered at
	/// /Warehouse/Presentation/EditNewPartnerPage, in the order of their priority. OK refuses an
	/// empty name or a page that does not validate, else stores the partner and then the pages.
	/// </summary>
	public class EditNewPartner : DialogBase
	{
		/// <summary>Raised when the editor shows a saved partner's details.</summary>
		public static event EventHandler<EntityActionEventArgs<Partner>> Displayed;

		Partner partner;
		readonly long? defaultGroupId;
		List<IEditNewPartnerPage> pages;

		[Builder.Object] protected Dialog dlgEditNewPartner;
		[Builder.Object] protected Notebook nbkMain;
		[Builder.Object] protected VBox vbxPagesVisibility;
		[Builder.Object] protected Table tblFields;
		[Builder.Object] protected Label lblGeneral;
		[Builder.Object] protected Button btnOK;
		[Builder.Object] protected Button btnCancel;
		[Builder.Object] protected Label lblCode;
		[Builder.Object] protected Entry txtCode;
		[Builder.Object] protected Label lblName;
		[Builder.Object] protected Entry txtName;
		[Builder.Object] protected Label lblLiablePerson;
		[Builder.Object] protected Entry txtLiablePerson;
		[Builder.Object] protected Label lblTaxNumber;
		[Builder.Object] protected Entry txtTaxNumber;
		[Builder.Object] protected Label lblBulstat;
		[Builder.Object] protected Entry txtBulstat;
		[Builder.Object] protected Label lblCity;
		[Builder.Object] protected Entry txtCity;
		[Builder.Object] protected Label lblAddress;
		[Builder.Object] protected Entry txtAddress;
		[Builder.Object] protected Label lblTelephone;
		[Builder.Object] protected Entry txtTelephone;
		[Builder.Object] protected Label lblEmail;
		[Builder.Object] protected Entry txtEmail;

		public override Dialog DialogControl
		{
			get { return dlgEditNewPartner; }
		}

		/// <param name="partner">The partner to edit, or null for a new one.</param>
		/// <param name="defaultGroupId">The group a new partner goes into, or null for the default group.</param>
		/// <param name="groupType">The kind of group list the caller shows; this editor has no group picker, so it changes nothing.</param>
		/// <param name="allGroups">Passed by the callers beside the group kind; it changes nothing either.</param>
		public EditNewPartner (Partner partner, long? defaultGroupId, GroupType groupType, bool allGroups)
		{
			this.partner = partner;
			this.defaultGroupId = defaultGroupId;
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			FormHelper.LoadGlade (this, "Dialogs.EditNewPartner.ui", "dlgEditNewPartner");
			btnOK.SetChildImage (FormHelper.LoadImage ("Ok.png", 24, 24));
			btnCancel.SetChildImage (FormHelper.LoadImage ("Cancel.png", 24, 24));
			dlgEditNewPartner.Default = btnOK;

			base.InitializeForm ();
			InitializeFormStrings ();
			InitializeEntries ();
			InitializePages ();
			dlgEditNewPartner.Shown += (sender, e) => txtName.GrabFocus ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			lblGeneral.SetText (Translator.GetString ("General"));
			lblCode.SetText (Translator.GetString ("Code:"));
			lblName.SetText (Translator.GetString ("Name:"));
			lblLiablePerson.SetText (Translator.GetString ("Contact name:"));
			lblTaxNumber.SetText (Translator.GetString ("Tax number:"));
			lblBulstat.SetText (Translator.GetString ("UIC:"));
			lblCity.SetText (Translator.GetString ("City:"));
			lblAddress.SetText (Translator.GetString ("Address:"));
			lblTelephone.SetText (Translator.GetString ("Phone:"));
			lblEmail.SetText (Translator.GetString ("e-mail:"));
			btnOK.SetChildLabelText (Translator.GetString ("Save"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		}

		void InitializeEntries ()
		{
			if (partner == null) {
				partner = new Partner ();
				if (defaultGroupId.HasValue)
					partner.GroupId = defaultGroupId.Value;
				dlgEditNewPartner.Title = Translator.GetString ("New partner");
				return;
			}

			dlgEditNewPartner.Title = Translator.GetString ("Edit partner");
			txtCode.Text = partner.Code;
			txtName.Text = partner.Name;
			txtLiablePerson.Text = partner.LiablePerson;
			txtTaxNumber.Text = partner.TaxNumber;
			txtBulstat.Text = partner.Bulstat;
			txtCity.Text = partner.City;
			txtAddress.Text = partner.Address;
			txtTelephone.Text = partner.Telephone;
			txtEmail.Text = partner.Email;
			Displayed?.Invoke (this, new EntityActionEventArgs<Partner> (partner));
		}

		/// <summary>The pages' check boxes go on the first tab, so that a hidden page can be shown again.</summary>
		void InitializePages ()
		{
			pages = PresentationDomain.GetAddins<IEditNewPartnerPage> ("/Warehouse/Presentation/EditNewPartnerPage").OrderBy (page => page.Priority).ToList ();
			foreach (IEditNewPartnerPage page in pages) {
				// A page makes a new label each time it is asked.
				Widget label = page.PageLabel;
				label.Show ();
				page.Index = nbkMain.AppendPage ((Widget) page, label);
				page.Load (partner);
				if (page.VisibilityWidget != null)
					vbxPagesVisibility.PackStart (page.VisibilityWidget, false, false, 0);
			}
			// The add-ins' widgets (at /Warehouse/Presentation/EditNewPartnerMainWidget) each take a column beside the fields; one that fails is logged and left out.
			foreach (EditNewPartnerMainWidget widget in PresentationDomain.GetAddins<EditNewPartnerMainWidget> ("/Warehouse/Presentation/EditNewPartnerMainWidget"))
				PresentationDomain.RunAddin (() => {
					widget.LoadSettings (partner, nbkMain, pages);
					tblFields.Attach (widget, tblFields.NColumns, tblFields.NColumns + 1, 0, tblFields.NRows, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				});
		}

		/// <summary>The partner with the entries' values, trimmed; stored once OK was answered.</summary>
		public Partner GetPartner ()
		{
			partner.Code = txtCode.Text.Trim ();
			partner.Name = txtName.Text.Trim ();
			partner.LiablePerson = txtLiablePerson.Text.Trim ();
			partner.TaxNumber = txtTaxNumber.Text.Trim ();
			partner.Bulstat = txtBulstat.Text.Trim ();
			partner.City = txtCity.Text.Trim ();
			partner.Address = txtAddress.Text.Trim ();
			partner.Telephone = txtTelephone.Text.Trim ();
			partner.Email = txtEmail.Text.Trim ();
			return partner;
		}

		bool Validate ()
		{
			if (txtName.Text.Trim ().Length == 0) {
				MessageError.ShowDialog (Translator.GetString ("Partner name cannot be empty!"), ErrorSeverity.Warning);
				nbkMain.CurrentPage = 0;
				txtName.GrabFocus ();
				return false;
			}

			IEditNewPartnerPage refused = pages.FirstOrDefault (page => !page.Validate ());
			if (refused == null)
				return true;
			nbkMain.CurrentPage = refused.Index;
			return false;
		}

		protected void btnOK_Clicked (object o, EventArgs args)
		{
			if (!Validate ())
				return;

			GetPartner ().CommitChanges ();
			foreach (IEditNewPartnerPage page in pages)
				page.CommitChanges (partner);
			dlgEditNewPartner.Respond (ResponseType.Ok);
		}

		protected void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgEditNewPartner.Respond (ResponseType.Cancel);
		}
	}
}
