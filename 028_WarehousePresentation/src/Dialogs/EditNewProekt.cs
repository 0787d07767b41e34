/*
 * Edits one project's code and name in a dialog loaded from a Glade file, or creates a new project
 * when given null. The caller runs the dialog and, on OK, calls GetProekt to copy the trimmed
 * fields into the held Proekt. The OK button responds only after Validate rejects empty and
 * duplicate values.
 */
namespace Warehouse.Presentation.Dialogs
{
	using System;
	using System.Data;	
	using Gtk;
	using Glade;

	using Warehouse.Business;
	using Warehouse.Business.Entities;
	using Warehouse.Data;
	using Warehouse.Component;
	
	public class EditNewProekt : DialogBase
	{
		Proekt proekt;
		
		[Widget] protected Gtk.Dialog dlgEditNewProekt;
		[Widget] protected Gtk.Button btnOK;
		[Widget] protected Gtk.Button btnCancel;
		[Widget] protected Gtk.Entry txtCode;
		[Widget] protected Gtk.Entry txtName;
		
		public override Gtk.Dialog DialogControl
		{
			get { return dlgEditNewProekt;}
		}
		
		public EditNewProekt(Proekt proekt)
		{		
			this.proekt = proekt;		
			Initialize();
		}
		
		protected override void InitializeForm()
		{
			Glade.XML gxml = FormHelper.LoadGladeXML("Dialogs.EditNewProekt.glade","dlgEditNewProekt");					
			// Autoconnect fills the [Widget] fields and binds handlers, so it must come before any
			// use of those fields below.
			gxml.Autoconnect(this);
			dlgEditNewProekt.Icon = FormHelper.LoadImage("Icons.VATGroup16.png").Pixbuf;
			btnOK.SetChildImage(FormHelper.LoadImage("Icons.Ok24.png"));
			btnCancel.SetChildImage(FormHelper.LoadImage("Icons.Cancel24.png"));
			dlgEditNewProekt.Default = btnOK;
			base.InitializeForm();
			InitializeFormStrings();
			InitializeEntries();
			dlgEditNewProekt.Shown += dlgEditNewProekt_Shown;
		}
		
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			btnOK.SetChildLabelText(Translator.GetString("Save"));
			btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
		}
		
		protected virtual void InitializeEntries()
		{
			// For a new project the entries stay empty and a fresh Proekt is held, so GetProekt
			// always has an object to fill.
			if (proekt == null)
			{
				proekt = new Proekt();
				dlgEditNewProekt.Title = Translator.GetString("New project");
			}
			else
			{
				txtCode.Text = proekt.Code;	
				txtName.Text = proekt.Name;
				dlgEditNewProekt.Title = Translator.GetString("Edit project");				
			}	
		}
		
		void dlgEditNewProekt_Shown(object sender, EventArgs e)
		{
			txtCode.GrabFocus();
		}
		
		public Proekt GetProekt()
		{
			// Writes into the held object and returns that same instance, which the chooser then
			// commits.
			proekt.Code= this.txtCode.Text.Trim();
			proekt.Name = this.txtName.Text.Trim();
			return proekt;
		}
		
		bool Validate()
		{
			//code
			if(txtCode.Text.Trim() == string.Empty)
			{
				MessageError.ShowDialog(Translator.GetString("Code project cannot be empty !"), ErrorSeverity.Error, null);
				txtCode.GrabFocus();
				return false;
			}
			//name
			if(txtName.Text.Trim() == string.Empty)
			{
				MessageError.ShowDialog(Translator.GetString("Name project cannot be empty !"), ErrorSeverity.Error, null);
				txtName.GrabFocus();
				return false;
			}

			// Looks up the trimmed code, the same value the empty check and GetProekt use.
			Proekt proekt = Proekt.GetByCode(txtCode.Text.Trim());    
			// A match whose Id equals the edited project's Id is that project itself, so keeping
			// its own code passes.
			if (proekt != null && proekt.Id != this.proekt.Id)
			{
				MessageError.ShowDialog(Translator.GetString("Project with this code already exists !"), ErrorSeverity.Error, null);
				txtCode.GrabFocus();
				return false;
			}

			proekt = Proekt.GetByName(txtName.Text.Trim());    
			if (proekt != null && proekt.Id != this.proekt.Id)
			{
				MessageError.ShowDialog(Translator.GetString("Project with this name already exists !"), ErrorSeverity.Error, null);
				txtName.GrabFocus();
				return false;
			}
			return true;
		}
		
		protected void btnOK_Clicked(object o, EventArgs args)
		{
			// Validation failure keeps the dialog open; Cancel skips validation entirely.
			if (!Validate()) return;	
			OnClosing();
			dlgEditNewProekt.Respond(Gtk.ResponseType.Ok);
		}
		
		protected void btnCancel_Clicked(object o, EventArgs args)
		{
			OnClosing();
			dlgEditNewProekt.Respond(Gtk.ResponseType.Cancel);
		}
	}
}
