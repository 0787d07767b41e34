using Gtk;
using Warehouse.Business;
using Warehouse.Sync.Common;

/// <summary>
/// The settings of a replica about to be made in a chosen group: its name, whether it keeps
/// local data only, and the optimization the group's service offers.
/// </summary>
internal sealed class ReplicaSettingsPanel : VBox
{
	private readonly Entry txtName = new Entry ();
	private readonly CheckButton chkLocalDataOnly = new CheckButton (Translator.GetString ("Local data only"));
	private readonly CheckButton chkOptimize = new CheckButton (Translator.GetString ("Optimize"));

	public ReplicaSettingsPanel ()
	{
		Spacing = 4;
		PackStart (txtName, false, false, 0);
		PackStart (chkLocalDataOnly, false, false, 0);
		PackStart (chkOptimize, false, false, 0);
		ShowAll ();
	}

	public void ShowReplicaSettings (GroupDescription group, ReplicaDescription replica)
	{
		txtName.Text = replica.Name ?? string.Empty;
		chkLocalDataOnly.Active = replica.LocalDataOnly;
		chkOptimize.Active = replica.Optimize;
		chkOptimize.Sensitive = replica.OptimizeAvailable;
	}

	public void ApplyReplicaSettings (ReplicaDescription replica)
	{
		replica.Name = txtName.Text;
		replica.LocalDataOnly = chkLocalDataOnly.Active;
		replica.OptimizeAvailable = chkOptimize.Sensitive;
		replica.Optimize = chkOptimize.Sensitive && chkOptimize.Active;
	}
}
