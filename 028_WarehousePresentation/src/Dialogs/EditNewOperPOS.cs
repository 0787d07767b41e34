/*
 * Wraps EditNewOperPOSPanel in the generic EditNew dialog to create or edit one POS operator,
 * titled by whether an operator was passed in. OK runs the panel's validation before the base
 * handler. GetOperatorPOS hands back the object the panel filled from its entries.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Component;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Widgets;
using Warehouse.Presentation;

namespace Warehouse.Presentation.Dialogs
{
	public  class EditNewOperPOS : EditNew
	{
		private readonly EditNewOperPOSPanel panel;
		private readonly OperatorPOS operatorPOS;
		
		public EditNewOperPOS (OperatorPOS operatorPOS)
		{
			//Configure dialog basics
			if (operatorPOS!=null) dlgEditNew.Title = Translator.GetString("Edit operator");
			else dlgEditNew.Title = Translator.GetString("New operator");
			this.operatorPOS = operatorPOS;
			
			//Connect EditNewPanel
			panel = new EditNewOperPOSPanel(operatorPOS);
			panel.ShowAll();
			algContents.Add(panel);
		}
		
		protected override void InitializeForm()
		{
			base.InitializeForm();
			dlgEditNew.Icon = FormHelper.LoadImage("Icons.CompanyRecord16.png").Pixbuf;
		}
			
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
		}		
		
		protected override void btnOK_Clicked(object o, EventArgs args)
		{
			// When validation fails the base OK handling is skipped.
			if(!panel.Validate()) return;
			base.btnOK_Clicked(o, args);
		}
		
		public OperatorPOS GetOperatorPOS()
		{
			// For an edit this is the same instance passed to the constructor, now holding the
			// entered values.
			return panel.GetOperatorPOS();
		}
	}
}
