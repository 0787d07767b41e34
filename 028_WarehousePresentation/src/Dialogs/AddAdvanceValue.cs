/*
 * Reuses the AddDiscount dialog to enter an advance amount, passing true and the amount to its
 * constructor and changing only the title and value label.
 */
using System;
using Gtk;
using Warehouse.Component;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Dialogs
{
    public class AddAdvanceValue : AddDiscount
    {
		public AddAdvanceValue (Double amount) : base (true, amount)
		{ 
		}

        protected override void InitializeForm()
        {
            base.InitializeForm();
            // Asking for 1×1 shrinks the window to the smallest size its content allows.
            dlgAddDiscount.Resize (1, 1);
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();
			dlgAddDiscount.Title = Translator.GetString("Advance Value");
            lblValue.SetText(Translator.GetString("Advance:"));
        }
    }
}
