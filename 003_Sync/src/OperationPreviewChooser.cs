/*
 * Shows a list of items to choose from, with an optional preview pane that shows the operation
 * behind the selected row. Loading waits until the grid is realized. GetEntities runs the
 * subclass's LoadEntities under a progress dialog, then either raises selectionChanged and selects
 * the first row on the next main-loop pass, or empties the list and cancels the dialog. The toggle
 * button and the preview are created in InitializeForm and used by InitializeGrid, so the form
 * must be initialized before the grid. The preview reloads the selected item whenever the pane is
 * switched on, a cell gets focus, the first row is selected or the entities are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Widgets;

internal abstract class OperationPreviewChooser<T> : Choose<T>
{
	public OperationPreviewChooser(Operation operation) : base(DocumentChoiceType.TextList)
	{
		// Assigned before base.Initialize, so anything Initialize reaches can already read it.
		this.CurrentOperation = operation;
		base.Initialize();
	}

	public void AddSelectionChanged(EventHandler value)
	{
		// Lock-free add: CompareExchange stores the combined delegate only if the field still
		// holds the snapshot taken. Otherwise the loop retries with the newer value, so a
		// concurrent add or remove is not lost.
		EventHandler eventHandler = this.selectionChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveSelectionChanged(EventHandler value)
	{
		// Same retry loop as the add. Removing a handler that was never added leaves the delegate
		// as it was.
		EventHandler eventHandler = this.selectionChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	protected override void InitializeForm()
	{
		base.InitializeForm();
		this.previewButton = new PictureToggleButton(Translator.GetString(StringResources.GetString(-1678074816), null), StringResources.GetString(-1678074826));
		this.previewButton.Show();
		this.previewButton.Clicked += delegate(object _, EventArgs __)
		{
			// Switching the pane on loads the current selection before showing it. Switching it
			// off only hides the pane, and subclasses are told either way.
			if (this.previewButton.Active)
			{
				this.preview.LoadOperation(base.SelectedItem);
				this.algPreview.Show();
			}
			else
			{
				this.algPreview.Hide();
			}
			this.OnPreviewActiveChanged(this.previewButton.Active);
		};
		this.vbxAdditionalButtons.PackStart(this.previewButton, false, true, 0U);
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();
		this.grid.CellFocusIn += delegate(object _, CellEventArgs __)
		{
			// Focus moves reload the preview only while it is shown, so browsing rows costs no
			// loads when the pane is off.
			if (this.previewButton.Active)
			{
				this.preview.LoadOperation(base.SelectedItem);
			}
		};
		// The grid gets an empty model until it is realized, when GridOnRealized puts in the
		// loaded entities.
		this.grid.Model = new BindingListModel<T>(new T[0]);
		this.RebuildPreview();
		// The initial toggle state comes from IsPreviewActive, which is false unless a subclass
		// overrides it.
		this.previewButton.Active = this.IsPreviewActive();
	}

	protected override void GridOnRealized(object sender, EventArgs e)
	{
		this.GetEntities();
		this.grid.Model = this.entities;
	}

	protected override void GetEntities()
	{
		base.GetEntities();
		bool loaded;
		using (MessageProgress messageProgress = new MessageProgress(StringResources.GetString(-1678076878), Translator.GetString(StringResources.GetString(-1678074833), null), StringResources.GetString(-1678076915), true))
		{
			messageProgress.Show();
			EventHandler pulse = delegate(object _, EventArgs __)
			{
				messageProgress.PulseCallback();
			};
			// The pulse keeps the progress dialog moving during a long load. A false result sends
			// control to the failure branch below.
			loaded = this.LoadEntities(pulse);
		}
		if (loaded)
		{
			EventHandler eventHandler = this.selectionChanged;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
			// A zero timeout defers this to the next main-loop pass, after GridOnRealized has
			// assigned the model. Returning false runs it only once. The disposed check covers a
			// dialog closed in the meantime.
			GLib.Timeout.Add(0U, delegate()
			{
				this.SelectFirstRow();
				if (!this.disposed)
				{
					this.grid.GrabFocus();
				}
				return false;
			});
			return;
		}
		// On failure the list is emptied and the dialog is cancelled from the main loop through
		// CancelDialog.
		this.entities = new BindingListModel<T>(new T[0]);
		GLib.Timeout.Add(0U, new GLib.TimeoutHandler(this.CancelDialog));
	}

	protected override void SelectFirstRow()
	{
		if (this.disposed)
		{
			return;
		}
		base.SelectFirstRow();
		// With no rows, the extra buttons (including the preview toggle) are disabled and the
		// preview pane is hidden.
		bool hasRows = this.grid.Model.Count > 0;
		this.vbxAdditionalButtons.Sensitive = hasRows;
		this.algPreview.Visible = (hasRows && this.previewButton.Active);
		if (hasRows && this.previewButton.Active)
		{
			this.preview.LoadOperation(base.SelectedItem);
		}
	}

	protected override void RefreshEntities()
	{
		base.RefreshEntities();
		// The Count guard avoids loading a preview when nothing can be selected.
		if (this.entities.Count > 0 && this.previewButton.Active)
		{
			this.preview.LoadOperation(base.SelectedItem);
		}
	}

	protected abstract bool LoadEntities(EventHandler progressCallback);

	protected virtual bool IsPreviewActive()
	{
		return false;
	}

	protected virtual void OnPreviewActiveChanged(bool enabled)
	{
	}

	protected void RebuildPreview()
	{
		// The old preview is destroyed before a new one is made. The base CreatePreview returns
		// null, which hides the toggle, so a preview is offered only when a subclass supplies one.
		this.algPreviewWidget.DestroyChild();
		this.preview = this.CreatePreview();
		if (this.preview != null)
		{
			this.preview.Show();
			this.algPreviewWidget.Add(this.preview);
			this.previewButton.Visible = true;
			return;
		}
		this.previewButton.Visible = false;
	}

	protected virtual PreviewOperation CreatePreview()
	{
		return null;
	}

	private bool CancelDialog()
	{
		this.dlgChoose.Respond(ResponseType.Cancel);
		// Returns false so the GLib timeout does not repeat.
		return false;
	}

	/// <summary>
	/// The loop of a chooser's thread that finds, for each row the grid has drawn and queued, the
	/// local operation its document was imported into (the operation property under the key with
	/// the document's id), hands them to <paramref name="found"/> and has the grid drawn again,
	/// until the chooser closes.
	/// </summary>
	protected void LookUpImportedOperations<TEntry>(Queue<TEntry> queue, ManualResetEvent signal, Func<bool> closing,
		Func<TEntry, KeyValuePair<string, string>> keyAndId, System.Action<TEntry, OperationProperty, Operation> found, System.Action shown)
	{
		while (true)
		{
			signal.WaitOne();
			// Closing is checked after every wake, so setting the signal while closing ends the
			// loop.
			if (closing())
				return;

			TEntry entry;
			lock (queue)
			{
				if (queue.Count == 0)
				{
					// An empty queue resets the signal inside the lock, so the thread blocks in
					// WaitOne until the next Set. Closing is checked again so a close just before
					// the reset is not missed.
					signal.Reset();
					if (closing())
						return;
					continue;
				}
				entry = queue.Dequeue();
			}

			KeyValuePair<string, string> lookup = keyAndId(entry);
			// Only the first matching property is used. An entry with no property, or with no
			// operation type or number, is skipped without calling found.
			OperationProperty property = OperationProperty.GetAll(key: lookup.Key, stringValueExact: lookup.Value).FirstOrDefault();
			if (property?.OperationType == null || property.OperationNumber == null)
				continue;

			found(entry, property, Operation.GetById(property.OperationType.Value, property.OperationNumber.Value));
			// The redraw runs through ComponentHelper.Invoke, and closing is checked again there
			// because the chooser may have closed after the lookup.
			ComponentHelper.Invoke(() =>
			{
				if (closing())
					return;
				this.grid.QueueDraw();
				shown();
			}, false, false);
		}
	}

	protected readonly Operation CurrentOperation;

	private EventHandler selectionChanged;

	private PictureToggleButton previewButton;

	private PreviewOperation preview;
}
