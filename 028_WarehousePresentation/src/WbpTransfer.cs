using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The transfer page: the goods moved from the location of the header to the target location
	/// chosen above the grid; Save commits the transfer and starts the next one.
	/// </summary>
	public class WbpTransfer : WbpSale<Transfer, TransferDetail>
	{
		ComboBox cboTargetLocation;

		public WbpTransfer () : base (null)
		{
		}

		public override string PageTitle => GetOperationTitle (Translator.GetString ("Transfer"));

		protected override void InitializeForm (long? operationId)
		{
			cboTargetLocation = ComboBox.NewText ();
			cboTargetLocation.Load (Location.GetAll (), "Id", "Name", Location.DefaultId);
			cboTargetLocation.Changed += (sender, e) => operation.TargetLocationId = cboTargetLocation.GetSelectedValue<long> ();
			var hbox = new HBox (false, 6);
			hbox.PackStart (new Label (Translator.GetString ("To location:")), false, false, 0);
			hbox.PackStart (cboTargetLocation, true, true, 0);
			hbox.ShowAll ();
			algTopAddonPanel.Add (hbox);
			algTopAddonPanel.Show ();
			PartnerVisible = false;
			ReInitializeForm (operationId);
		}

		protected override void ReInitializeForm (long? operationId)
		{
			base.ReInitializeForm (operationId);
			cboTargetLocation.SetSelection (operation.TargetLocationId);
		}

		protected override Transfer GetById (long operationId) => Transfer.GetById (operationId);

		/// <summary>The goods must go to another location than the one they leave.</summary>
		protected override bool OperationValidate (bool showWarning = true)
		{
			if (operation.TargetLocationId != operation.LocationId)
				return base.OperationValidate (showWarning);
			if (showWarning)
				MessageError.ShowDialog (Translator.GetString ("Please choose a target location other than the source location."), ErrorSeverity.Warning);
			return false;
		}
	}
}
