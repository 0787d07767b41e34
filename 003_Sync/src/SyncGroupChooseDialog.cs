/*
 * Dialog that lets the user pick one of a profile's groups and set replica options for it.
 * InitializeForm loads the Glade layout, hooks the events and places the ReplicaSettingsPanel made
 * in the constructor into the options area. The group combo is filled on the first Mapped event
 * only, and from then on each selection change refreshes the panel. Once the dialog has answered,
 * callers read GetSelectedGroup and GetReplicaSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;

internal sealed class SyncGroupChooseDialog : DialogBase
{
    private readonly UserProfileDescription profile;
    private readonly ReplicaSettingsPanel settingsPanel;

    /// <summary>
    /// Fields marked [Widget] are bound from the loaded Glade layout by name and stay null until
    /// InitializeForm has loaded it.
    /// </summary>
    [Widget]
    private Dialog dlgSyncGroupChoose;
    [Widget]
    private Button btnOK;
    [Widget]
    private Button btnCancel;
    [Widget]
    private Label lblGroup;
    [Widget]
    private ComboBox cboGroup;
    [Widget]
    private Alignment algOptions;

    public SyncGroupChooseDialog(UserProfileDescription profile)
    {
        this.profile = profile;
        settingsPanel = new ReplicaSettingsPanel();
        settingsPanel.Show();
        Initialize();
    }

    public override Dialog DialogControl
    {
        get { return dlgSyncGroupChoose; }
    }

    protected override bool SaveDialogSettings
    {
        get { return false; }
    }

    public GroupDescription GetSelectedGroup()
    {
        return (GroupDescription)GtkExtensions.GetSelectedValue(cboGroup);
    }

    /// <summary>
    /// Each call returns a new object filled from the panel's current values.
    /// </summary>
    public ReplicaDescription GetReplicaSettings()
    {
        ReplicaDescription replica = new ReplicaDescription();
        settingsPanel.ApplyReplicaSettings(replica);
        return replica;
    }

    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, StringResources.GetString(-1678071492), StringResources.GetString(-1678071543));

        dlgSyncGroupChoose.Icon = FormHelper.LoadLocalImage(StringResources.GetString(-1678076915)).Pixbuf;
        GtkExtensions.SetChildImage(btnOK, FormHelper.LoadImage(StringResources.GetString(-1678074506)), null);
        GtkExtensions.SetChildImage(btnCancel, FormHelper.LoadImage(StringResources.GetString(-1678074515)), null);

        // Gives the group combo keyboard focus as soon as the window is realized.
        dlgSyncGroupChoose.Realized += (sender, args) => cboGroup.GrabFocus();
        dlgSyncGroupChoose.Mapped += OnDialogMapped;
        btnOK.Clicked += OnOkClicked;
        btnCancel.Clicked += OnCancelClicked;
        // The panel must already exist here, which is why the constructor creates it before
        // Initialize.
        algOptions.Add(settingsPanel);

        base.InitializeForm();
        InitializeFormStrings();
    }

    private void OnDialogMapped(object sender, EventArgs args)
    {
        // Maps each access level to its display name; a group whose Access has no entry makes the
        // indexer below throw KeyNotFoundException.
        Dictionary<GroupAccessLevel, string> accessLevelNames = AccessDescription.GetAllAccessLevels()
            .ToDictionary(pair => pair.Key, pair => pair.Value);

        // Only groups with an initialization timestamp are offered, each labelled with its name
        // followed by its access level name between two separator strings.
        IEnumerable<KeyValuePair<GroupDescription, string>> groups = profile.Groups
            .Where(group => group.InitializationTimestamp.HasValue)
            .Select(group => new KeyValuePair<GroupDescription, string>(group,
                group.Name + StringResources.GetString(-1678071475) + accessLevelNames[group.Access] + StringResources.GetString(-1678071500)));

        GtkExtensions.Load(cboGroup, groups, StringResources.GetString(-1678073183), StringResources.GetString(-1678073173), true);
        GtkExtensions.SetEllipsize(cboGroup, Pango.EllipsizeMode.End);
        cboGroup.Changed += OnGroupChanged;
        // Called once directly so the panel matches the initial selection before the user changes
        // anything.
        OnGroupChanged(null, EventArgs.Empty);

        // Unhooks itself so a later re-map neither reloads the combo nor attaches OnGroupChanged a
        // second time.
        dlgSyncGroupChoose.Mapped -= OnDialogMapped;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgSyncGroupChoose.Title = Translator.GetString(StringResources.GetString(-1678071328));
        GtkExtensions.SetText(lblGroup, Translator.GetString(StringResources.GetString(-1678071353)));
        GtkExtensions.SetChildLabelText(btnOK, Translator.GetString(StringResources.GetString(-1678057521)), false);
        GtkExtensions.SetChildLabelText(btnCancel, Translator.GetString(StringResources.GetString(-1678074380)), false);
    }

    private void OnGroupChanged(object sender, EventArgs args)
    {
        GroupDescription group = GetSelectedGroup();
        ReplicaDescription replica = new ReplicaDescription();

        // Optimization is offered only if the first DatabaseOptimizer service of the group is
        // enabled; no group, no services or no such service all give false.
        bool optimizeAvailable = false;
        if (group != null)
            optimizeAvailable = group.Services?.FirstOrDefault(service => service.Type == ServiceType.DatabaseOptimizer)?.IsEnabled ?? false;

        replica.OptimizeAvailable = optimizeAvailable;
        settingsPanel.ShowReplicaSettings(group, replica);
    }

    private void OnOkClicked(object sender, EventArgs args)
    {
        dlgSyncGroupChoose.Respond(ResponseType.Ok);
    }

    private void OnCancelClicked(object sender, EventArgs args)
    {
        dlgSyncGroupChoose.Respond(ResponseType.Cancel);
    }
}
