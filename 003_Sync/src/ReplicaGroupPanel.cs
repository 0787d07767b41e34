/*
 * Shows the replicas of one sync group as rows in a Gtk table and lets the user edit or remove
 * them. The constructor and SetGroup store the group in m_desc and call Populate, which destroys
 * every child widget and rebuilds one row per replica through AddReplica. Each row's last-sync
 * label is kept in m_labelLastSyncPair under a lock, so RefreshLastSyncMarkup can update captions
 * without a rebuild. The edit and remove buttons carry their replica in their Data, and the
 * handlers raise the delegate registered through AddChanged once a replica has been wiped or
 * deleted on the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Gtk;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;
using Alignment = Gtk.Alignment;
using Button = Gtk.Button;
using ErrorSeverity = Warehouse.Data.ErrorSeverity;
using HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment;
using Image = Gtk.Image;
using Label = Gtk.Label;
using MessageButtons = Warehouse.Business.MessageButtons;
using Table = Gtk.Table;
using Translator = Warehouse.Business.Translator;
using VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment;

/// <summary>
/// Children are laid out in three columns: the replica block in column 0, its remove button in
/// column 1, and a hint label that spans all three when the group has exactly one replica.
/// </summary>
internal sealed class ReplicaGroupPanel : Table
{
    /// <summary>
    /// The group being shown; SetGroup replaces it and button_Clicked writes edited replicas back
    /// into its Replicas array.
    /// </summary>
    private GroupDescription m_desc;

    /// <summary>
    /// Pairs each shown replica with its last-sync label, in row order; Populate clears and refills
    /// it and RefreshLastSyncMarkup reads it, both under a lock on this list.
    /// </summary>
    private readonly List<KeyValuePair<ReplicaDescription, Label>> m_labelLastSyncPair =
        new List<KeyValuePair<ReplicaDescription, Label>>();

    /// <summary>
    /// Multicast handler invoked with this panel as sender after a replica's wipe completes or
    /// after a removal succeeds.
    /// </summary>
    private EventHandler m_remove;

    /// <summary>
    /// The table starts with one row and three non-homogeneous columns; rows are added as widgets
    /// are attached below the last one.
    /// </summary>
    public ReplicaGroupPanel(GroupDescription desc, SyncGroupsPanel parent) : base(1, 3, false)
    {
        m_desc = desc;
        Populate();
    }

    public void AddChanged(EventHandler removal)
    {
        // Lock-free subscribe: combine with a snapshot and store only if the field still holds
        // that snapshot; if another thread changed it, CompareExchange returns the newer delegate,
        // which differs from comparand, so the loop retries with it.
        EventHandler handler = m_remove;
        EventHandler comparand;

        do
        {
            comparand = handler;
            EventHandler exchange = (EventHandler) Delegate.Combine(comparand, removal);
            handler = Interlocked.CompareExchange (ref m_remove, exchange, comparand);
        } while (handler != comparand);
    }

    /// <summary>
    /// Same retry pattern as AddChanged; removing a handler that was never added leaves the
    /// delegate unchanged, and removing the last one leaves null.
    /// </summary>
    public void RemoveChanged(EventHandler removal)
    {
        EventHandler handler = m_remove;
        EventHandler comparand;

        do
        {
            comparand = handler;
            EventHandler exchange = (EventHandler) Delegate.Remove(comparand, removal);
            handler = Interlocked.CompareExchange (ref m_remove, exchange, comparand);
        } while (handler != comparand);
    }

    public void SetGroup(GroupDescription desc)
    {
        m_desc = desc;
        Populate();
    }

    /// <summary>
    /// Rebuilds the whole table from m_desc, so earlier widgets, their handlers and the label pairs
    /// are all discarded first.
    /// </summary>
    void Populate()
    {
        // Walking from the last index down keeps each index valid while children are removed,
        // since Children is read again on every pass.
        for (int i = Children.Length - 1; i >= 0; --i)
        {
            Widget child = Children[i];

            // Both handlers are detached because a button may carry either one; detaching one that
            // is not attached has no effect.
            if (child is Button button)
            {
                button.Clicked -= button_Clicked;
                button.Clicked -= button_ClickedRemove;
            }

            Remove(child);
            child.Destroy();
        }

        // AddReplica uses NRows as the row for the next replica, so with NRows reset to 1 the
        // first replica lands on row 1, and attaching there grows the table so the second lands on
        // row 2.
        NRows = 1;

        // Held for the whole rebuild so RefreshLastSyncMarkup never walks the list while it is
        // half refilled.
        lock (m_labelLastSyncPair)
        {
            m_labelLastSyncPair.Clear();

            if (m_desc.Replicas.Length > 0)
            {
                foreach (ReplicaDescription replica in m_desc.Replicas)
                    AddReplica(replica);

                // Two or more replicas need no hint; with exactly one, a centred italic hint is
                // added below it.
                if (m_desc.Replicas.Length >= 2) return;

                WrapLabel label = new WrapLabel
                                  {
                                      Markup = new PangoStyle
                                               {
                                                   Italic = true,
                                                   Size = PangoStyle.TextSize.Medium,
                                                   Text = string.Format(Translator
                                                              .GetString(StringResources.GetString(-1678082208), null),
                                                                        Translator.GetString(StringResources.GetString(-1678082049), null),
                                                                        Translator.GetString(StringResources.GetString(-1678082080), null),
                                                                        Translator.GetString(StringResources.GetString(-1678077378), null))
                                               },
                                      HorizontalAlignment = HorizontalAlignment.Center,
                                      VerticalAlignment = VerticalAlignment.Middle
                                  };

                label.Show();

                // After one replica NRows is 2, so the hint takes row 2 across all three columns.
                Attach(label, 0, 3, NRows, NRows + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
            }
            else
            {
                // With no replicas the table holds only this label, placed in row 0, column 0.
                WrapLabel label = new WrapLabel
                                  {
                                      Markup = new PangoStyle
                                               {
                                                   Italic = true,
                                                   Size = PangoStyle.TextSize.Medium,
                                                   Text = Translator.GetString(StringResources.GetString(-1678082085), null)
                                               },
                                      HorizontalAlignment = HorizontalAlignment.Center,
                                      VerticalAlignment = VerticalAlignment.Middle
                                  };

                label.Show();

                Attach(label, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
            }
        }
    }

    /// <summary>
    /// Only the last-sync caption depends on the current time, so only those labels are rewritten,
    /// in place.
    /// </summary>
    public void RefreshLastSyncMarkup()
    {
        lock (m_labelLastSyncPair)
        {
            foreach (KeyValuePair<ReplicaDescription, Label> pair in m_labelLastSyncPair)
                pair.Value.Markup = GetLastSyncCaption(pair.Key);
        }
    }

    /// <summary>
    /// Builds one row: an icon plus three caption lines, wrapped in an edit button when access
    /// allows, followed by a remove button.
    /// </summary>
    private void AddReplica(ReplicaDescription desc)
    {
        // A null entry adds no row and no label pair.
        if (desc == null) return;

        Label label_last_synchronization;
        // The row is read before any Attach, so the replica block and its remove button share it.
        uint new_row = NRows;

        // Replica icon

        Image image = FormHelper.LoadImage(StringResources.GetString(-1678082135));
        // The 40 by 40 request keeps the icon area a fixed size whatever the image size.
        Alignment alignment_to_keep_image_size = new Alignment(.5f, .5f, 1f, 1f)
                                                 {
                                                     WidthRequest = 40,
                                                     HeightRequest = 40
                                                 };
        alignment_to_keep_image_size.Add(image);

        // Replica description

        Table table = new Table(2, 2, false) {RowSpacing = 0, ColumnSpacing = 2};
        // The icon spans rows 0 to 3 of the inner table so it sits beside all three caption lines.
        table.Attach(alignment_to_keep_image_size, 0, 1, 0, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        table.Attach(new Label
                     {
                         Xalign = 0.0f,
                         Markup = GetDescCaption(desc),
                         Ellipsize = Pango.EllipsizeMode.End
                     }, 1, 2, 0, 1,
                     AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        table.Attach(new Label
                     {
                         Xalign = 0.0f,
                         Markup = GetSyncModeCaption(desc),
                         Ellipsize = Pango.EllipsizeMode.End
                     }, 1, 2, 1, 2,
                     AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        label_last_synchronization = new Label
                                     {
                                         Xalign = 0.0f,
                                         Markup = GetLastSyncCaption(desc),
                                         Ellipsize = Pango.EllipsizeMode.End
                                     };

        // Runs inside the lock taken by Populate; this pair is what RefreshLastSyncMarkup later
        // updates.
        m_labelLastSyncPair.Add(new KeyValuePair<ReplicaDescription, Label>(desc, label_last_synchronization));

        table.Attach(label_last_synchronization, 1, 2, 2, 3,
                     AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        // Which access levels get an editable row depends on the declared order of
        // GroupAccessLevel; other levels get the plain table with extra vertical padding.
        if (m_desc.Access <= GroupAccessLevel.ReadWrite)
        {
            Button replica_button = new Button(table) {Relief = ReliefStyle.None};

            // The replica is stored on the button so button_Clicked can recover it from the
            // sender.
            replica_button.Data[StringResources.GetString(-1678082174)] = desc;
            replica_button.Clicked += button_Clicked;
            replica_button.ShowAll();

            Attach(replica_button, 0, 1, new_row, new_row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
        }
        else
        {
            table.ShowAll();
            Attach(table, 0, 1, new_row, new_row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 6);
        }

        // Button to remove the replica

        Button remove_button = new Button {Label = Translator.GetString(StringResources.GetString(-1678082447), null)};

        remove_button.Data[StringResources.GetString(-1678082174)] = desc;
        remove_button.Clicked += button_ClickedRemove;
        Attach(remove_button, 1, 2, new_row, new_row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
        remove_button.Show();

        // The remove button is shown for every level but can only be clicked by an Administrator.
        if (m_desc.Access != GroupAccessLevel.Administrator)
            remove_button.Sensitive = false;
    }

    /// <summary>
    /// Bold replica name, followed by a green marker when the replica's Id equals the Id the client
    /// adapter reports as its own.
    /// </summary>
    private static string GetDescCaption(ReplicaDescription desc)
    {
        StringBuilder builder = new StringBuilder(new PangoStyle {Text = desc.Name, Bold = true});

        // With no client adapter the marker is left out.
        IClientManagingAdapter adapter = ClientSessionHelper.GetClientAdapter(null);

        if (adapter != null && adapter.GetReplicaId(false) == desc.Id)
            builder.AppendFormat(StringResources.GetString(-1678082460),
                                 new PangoStyle
                                 {
                                     Text = Translator.GetString(StringResources.GetString(-1678082455), null),
                                     Bold = true,
                                     Color = Colors.Green
                                 });

        return builder.ToString();
    }

    /// <summary>
    /// A pending wipe replaces the sync mode text with red italic text; support replicas also get a
    /// bold blue marker after it.
    /// </summary>
    private static string GetSyncModeCaption(ReplicaDescription desc)
    {
        PangoStyle msg =
            desc.IsWipePending
                ? new PangoStyle
                  {
                      Text = Translator.GetString(StringResources.GetString(-1678082496), null),
                      Italic = true,
                      Color = Colors.Red
                  }
                : new PangoStyle {Text = desc.GetSyncMode(), Italic = true};

        StringBuilder builder = new StringBuilder(msg);

        if (desc.IsSupport)
        {
            builder.AppendFormat(StringResources.GetString(-1678082460),
                                 new PangoStyle
                                 {
                                     Text = Translator.GetString(StringResources.GetString(-1678082499), null),
                                     Bold = true,
                                     Color = Colors.Blue
                                 });
        }

        return builder.ToString();
    }

    /// <summary>
    /// Colours the time-ago text by age: under 5 minutes green, over 7 days red, over 1 day dark
    /// orange, anything else plain. For example, 3 minutes gives green, 12 hours plain, 2 days
    /// orange, 10 days red.
    /// </summary>
    private static string GetLastSyncCaption(ReplicaDescription desc)
    {
        string syncCaption;

        if (desc.LastSyncTimestamp != null)
        {
            // The stored timestamp is converted to local time and compared with the server time
            // from SyncManager rather than the local clock.
            DateTime lastSyncTime = desc.LastSyncTimestamp.Value.ToLocalTime();
            DateTime currentTime = SyncManager.GetServerTime();
            TimeSpan interval = currentTime - lastSyncTime;

            string timeAgo = Translator.ToFriendlyTimeAgoString(lastSyncTime, currentTime);

            if (interval.TotalMinutes < 5)
                timeAgo = new PangoStyle
                       {
                           Text = timeAgo,
                           Color = Colors.Green
                       };
            else if (interval.TotalDays > 7)
                timeAgo = new PangoStyle
                       {
                           Text = timeAgo,
                           Color = Colors.Red
                       };
            else if (interval.TotalDays > 1)
                timeAgo = new PangoStyle
                       {
                           Text = timeAgo,
                           Color = Colors.DarkOrange
                       };

            syncCaption = string.Format(StringResources.GetString(-1678082540), Translator.GetString(StringResources.GetString(-1678082534), null),
                                 timeAgo);
        }
        else
        {
            // A replica that has never synced gets a red caption instead of a time.
            syncCaption = new PangoStyle {Text = Translator.GetString(StringResources.GetString(-1678082315), StringResources.GetString(-1678082324)),
                                   Color = Colors.Red};
        }

        return new PangoStyle
               {
                   Size = PangoStyle.TextSize.Small,
                   Italic = true
               }.SetText(syncCaption, false);
    }

    /// <summary>
    /// Opens the edit dialog for the clicked replica and then applies its outcome.
    /// </summary>
    private void button_Clicked(object sender, EventArgs e)
    {
        if (!(sender is Button button)) return;

        ReplicaDescription replica = (ReplicaDescription) button.Data[StringResources.GetString(-1678082174)];
        ReplicaEditDialog replica_form = new ReplicaEditDialog(replica, m_desc);

        bool wipeScheduled;
        bool wipeCompleted;

        // The results are read before the dialog is disposed, and the finally disposes it even if
        // Run or a getter throws.
        try
        {
            replica_form.Run();
            replica = replica_form.CollectEditedReplica();
            wipeScheduled = replica_form.GetWipeScheduled();
            wipeCompleted = replica_form.GetWipeCompleted();
        }
        finally
        {
            replica_form.Dispose();
        }

        // A completed wipe is only reported to the handler; the panel itself is not changed here.
        if (wipeCompleted)
        {
            m_remove?.Invoke(this, e);

            return;
        }

        // Only a scheduled wipe writes the edited replica back and rebuilds; other outcomes leave
        // the panel as it is.
        if (!wipeScheduled) return;

        // The edited replica replaces the entry with the same Id; if none matches, nothing
        // changes.
        for (var index = 0; index < m_desc.Replicas.Length; ++index)
        {
            if (m_desc.Replicas[index].Id != replica.Id) continue;

            m_desc.Replicas[index] = replica;
            Populate();
            return;
        }
    }

    /// <summary>
    /// Asks for confirmation, deletes the replica on the server, deprovisions this client when it
    /// was its own replica, then raises the handler.
    /// </summary>
    private void button_ClickedRemove(object sender, EventArgs e)
    {
        if (!(sender is Button button)) return;

        ReplicaDescription replica = (ReplicaDescription) button.Data[StringResources.GetString(-1678082174)];

        using (Message message =
            new Message(Translator.GetString(StringResources.GetString(-1678082339), null), null,
                        string.Format(Translator.GetString(StringResources.GetString(-1678082379), null), replica.Name),
                        StringResources.GetString(-1678077371)) {Buttons = MessageButtons.YesNo})
        {
            message.DialogControl.Icon = FormHelper.LoadImage(StringResources.GetString(-1678070362)).Pixbuf;

            // Any answer other than Yes cancels; the using block disposes the dialog on both
            // paths.
            if (message.Run() != ResponseType.Yes) return;
        }

        IClientManagingAdapter adapter = ClientSessionHelper.GetClientAdapter(null);
        // True when the replica being removed is the one this client reports as its own; this
        // drives stopping sync and deprovisioning.
        bool is_distr_replica = adapter != null && adapter.GetReplicaId(false) == replica.Id;

        MessageProgress remove_progress = new MessageProgress(Translator.GetString(StringResources.GetString(-1678082802), null),
                                                              Translator.GetString(StringResources.GetString(-1678082589), null),
                                                              StringResources.GetString(-1678076915), true);

        try
        {
            remove_progress.Show();

            // Sync for this client's own replica is stopped before the remote removal, so it does
            // not run against a replica that is being deleted, and started again below if the
            // removal fails.
            if (is_distr_replica) SyncManager.StopSync();

            ServiceResponse operation = new ServiceResponse();

            // Uses the configured long timeout and pulses the progress dialog while the call runs.
            operation.SetTimeout(SyncConfiguration.GetInstance().ICManagingDefaultLongTimeout);
            operation.AddProgressHandler((o, args) => remove_progress.PulseCallback());
            // The replica Id is sent as a string in the call's single parameter.
            operation.Execute(operation.CreateClient().DeleteReplica,
                              new Dictionary<string, string> {{StringResources.GetString(-1678061497), replica.Id.ToString()}},
                              true);

            // Either a failure flag or any extracted error message counts as failure.
            if (operation.HasFailed() || operation.ExtractErrorMessage() != null)
            {
                // The replica stays when the removal fails, so its sync runs again.
                if (is_distr_replica) SyncManager.StartSync();

                remove_progress.Hide();

                // A timeout selects a different error text from other failures.
                int error_text = operation.IsTimedOut() ? -1678077523 : -1678077504;

                using (MessageError error = new MessageError(Translator.GetString(StringResources.GetString(error_text), null),
                                                             ErrorSeverity.Error, null))
                {
                    error.DialogControl.Icon = FormHelper.LoadLocalImage(StringResources.GetString(-1678076915)).Pixbuf;
                    error.Run();
                }

                return;
            }

            // Only after a successful deletion of this client's own replica is the local side
            // deprovisioned; the adapter must implement ISyncProvisioner here, and sync is not
            // restarted afterwards.
            if (is_distr_replica)
            {
                remove_progress.Message = Translator.GetString(StringResources.GetString(-1678070610), null);
                ((ISyncProvisioner) adapter).Deprovision(remove_progress.ProgressCallback);
            }
        }
        finally
        {
            // Disposes the progress dialog on every path, including the error return and any
            // exception.
            remove_progress.Dispose();
        }

        // Reached only when the deletion succeeded; the error path returns before this.
        m_remove?.Invoke(this, e);
    }
}
