/*
 * Shows a touch-screen kitchen display of recent restaurant orders, and optionally finished sales,
 * as tickets in a DetailListWidget. Initialize builds the UI and, when the license check passes,
 * does a full LoadOrders and starts a background RefreshLoop. Once a second that loop asks the
 * database for the last-update markers of orders and order properties and calls Reload when either
 * has moved. Reload rebuilds the tickets, plays a sound when a newer change appears and prunes the
 * pending-property and recent-change lists. Those lists, together with the undo stack, are filled
 * by the tickets through AddPendingProperties, RecordChange and PushUndo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.TouchScreen;
using Glade;
using Gtk;
using Warehouse.Business.Licensing;

internal sealed partial class KitchenDisplayPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	[Widget]
	private HBox hboKDSRoot;

	[Widget]
	private ScrolledWindow scwMain;

	[Widget]
	private Button btnUndo;

	[Widget]
	private Button btnLogout;

	[Widget]
	private Button btnSettings;

	/// <summary>
	/// Properties changed from this page that are not yet confirmed; their ids are polled in
	/// RefreshLoop and feed each ticket's latest timestamp.
	/// </summary>
	private readonly List<OperationProperty>	pendingProperties	=new List<OperationProperty>();

	/// <summary>
	/// Pairs of changed operation id and local time of the change, added by RecordChange and pruned
	/// in Reload.
	/// </summary>
	private readonly List<ObjectsContainer<long, DateTime>>	recentChanges	=new List<ObjectsContainer<long, DateTime>>();

	private readonly List<OrderTicket>									tickets	=new List<OrderTicket>();

	/// <summary>
	/// Each entry is one batch of properties changed together; undo reverts a whole batch.
	/// </summary>
	private readonly Stack<List<OperationProperty>>			undoStack	=new Stack<List<OperationProperty>>();

	private string	pageTitle;

	private DetailListWidget	detailList;

	private Thread	refreshThread;

	/// <summary>
	/// Set on page close; RefreshLoop checks it once per iteration.
	/// </summary>
	private bool	stopRefresh;

	/// <summary>
	/// Guards the order list during a full database load; also exposed through GetOrdersLock.
	/// </summary>
	private readonly object																ordersLock	=new object();

	/// <summary>
	/// Serializes Reload so the polling thread and UI actions never rebuild tickets at the same
	/// time.
	/// </summary>
	private readonly object																reloadLock	=new object();

	private List<RestaurantOrder>														orders;

	/// <summary>
	/// Markers from the last full load or last detected change, compared against fresh markers in
	/// RefreshLoop.
	/// </summary>
	private ObjectsContainer<DateTime, long>											lastOrderUpdate;

	private ObjectsContainer<DateTime, long>											lastPropertyUpdate;

	/// <summary>
	/// Static and starts signaled, so across all pages only one notification sound plays at a time.
	/// </summary>
	private static readonly AutoResetEvent	soundEvent	=new AutoResetEvent(true);

	public KitchenDisplayPage()
		: base()
	{
		Initialize();
	}

	public object GetOrdersLock()
	{
		return ordersLock;
	}

	public override string PageDescription
	{
		get
		{
			return StringDecoder.Decode(-56690046);
		}
	}

	public bool AlwaysAllowAdd
	{
		get
		{
			return false;
		}
	}

	private void Initialize()
	{
		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-56689934), StringDecoder.Decode(-56689955));
		Add(hboKDSRoot);
		InitializeImages();
		InitializeStrings();
		UpdateUndoButton();
		btnUndo.Visible	=BusinessDomain.LoggedInUser.HasAccess(StringDecoder.Decode(-56689876));
		btnSettings.Visible	=BusinessDomain.LoggedInUser.HasAccess(StringDecoder.Decode(-56689908));
		btnUndo.Clicked	+=OnUndoClicked;
		btnLogout.Clicked	+=OnLogoutClicked;
		btnSettings.Clicked	+=OnSettingsClicked;
		base.OuterKeyPressed	+=OnKeyPressed;
		hboKDSRoot.KeyPressEvent	+=OnKeyPressed;
		detailList					=new DetailListWidget(this);
		detailList.Show();
		scwMain.Add(detailList);
		// With a limited license the page keeps its buttons but loads no orders and starts no
		// refresh thread.
		if (IsLicenseLimited())
		{
			return;
		}
		OrderDisplaySettings settings	=OrderDisplaySettings.GetCurrentProfileSettings();
		LoadOrders(settings, true);
		refreshThread						=new Thread(RefreshLoop)
		{
			Name	=StringDecoder.Decode(-56689808)
		};
		refreshThread.Start();
	}

	private static ObjectsContainer<DateTime, long> GetOrdersLastUpdate(DateTime? since, long[] ids)
	{
		// Sales are polled only when finished orders are shown, matching what LoadOrders loads.
		return Operation.GetLastUpdate(OrderDisplaySettings.GetCurrentProfileSettings().ShowFinishedOrdersToo
			? new[] { OperationType.RestaurantOrder, OperationType.Sale }
			: new[] { OperationType.RestaurantOrder }, ids, since);
	}

	/// <summary>
	/// Same as GetOrdersLastUpdate but for operation properties, limited to three property keys.
	/// </summary>
	private static ObjectsContainer<DateTime, long> GetPropertiesLastUpdate(DateTime? since, long[] ids)
	{
		return OperationProperty.GetLastUpdate((OrderDisplaySettings.GetCurrentProfileSettings().ShowFinishedOrdersToo ? new OperationType[2]
		{
                    OperationType.RestaurantOrder,
                    OperationType.Sale
		} : new OperationType[1]
		{
                OperationType.RestaurantOrder
		}), ids, since, new string[]
		{
			StringDecoder.Decode(-56702909),
			StringDecoder.Decode(-56702866),
			StringDecoder.Decode(-56702877)
		});
	}

	/// <summary>
	/// Pops the newest batch and sets every property that still exists back to Pending, then
	/// reloads without the new-order sound check.
	/// </summary>
	private void OnUndoClicked(object sender, EventArgs args)
	{
		foreach (OperationProperty undone in undoStack.Pop())
		{
			OperationProperty property = OperationProperty.GetById(undone.Id);
			if (property != null)
			{
				property.Status = OperationProperty.StatusType.Pending;
				property.CommitChanges();
			}
		}
		Reload(true, false);
		UpdateUndoButton();
	}

	private void OnLogoutClicked(object sender, EventArgs args)
	{
		// Closing pages and switching user is scheduled through SafeTimeout with zero delay rather
		// than done inside the click handler; the user changes only if every page agreed to close.
		ComponentHelper.SafeTimeout(delegate
		{
			if (PresentationDomain.MainForm.CloseAllPages(false))
			{
				PresentationDomain.ChangeUser();
			}
		}, 0u);
	}

	private void OnSettingsClicked(object sender, EventArgs args)
	{
		using (SettingsDialog dialog = new SettingsDialog())
		{
			// The handler is attached only while the dialog runs so live changes redraw the list
			// during editing.
			KitchenDisplayConfig.Addin.PropertyChanged	+=OnSettingsPropertyChanged;
			ResponseType response	=dialog.Run();
			KitchenDisplayConfig.Addin.PropertyChanged	-=OnSettingsPropertyChanged;
			if (response != ResponseType.Ok)
			{
				return;
			}
		}
		if (IsLicenseLimited())
		{
			return;
		}
		// After an accepted dialog the layout is marked dirty and tickets are rebuilt from the
		// database with the new settings.
		detailList.SetLayoutDirty(true);
		Reload(true, false);
	}

	private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
	{
		string propertyName	=args.PropertyName;
		// One property only needs a redraw, a second also needs a layout pass, and any other
		// property is ignored.
		if (!(propertyName == StringDecoder.Decode(-56702973)))
		{
			if (!(propertyName == StringDecoder.Decode(-56702958)))
			{
				return;
			}
		}
		else
		{
			detailList.QueueDrawIdle();
			return;
		}
		detailList.SetLayoutDirty(true);
		detailList.QueueDrawIdle();
	}

	/// <summary>
	/// Treats a missing or inactive license consumer as limited; the error dialog is shown once,
	/// and the config flag then suppresses it on later calls.
	/// </summary>
	private bool IsLicenseLimited()
	{
		ApplicationLicenseConsumer consumer		=ApplicationLicenseConsumer.GetInstance();
		bool isActive;
		if (consumer == null)
		{
			isActive	=false;
		}
		else
		{
			isActive	=consumer.Status == LicenseConsumerStatus.Active;
		}
		if (isActive)
		{
			return false;
		}
		if (KitchenDisplayConfig.LicenseLimitationWarningDisplayed)
		{
			return true;
		}
		LicenseManager.ShowErrorDialog(Translator.GetString(StringDecoder.Decode(-56702597), (string)null));
		KitchenDisplayConfig.LicenseLimitationWarningDisplayed	=true;
		return true;
	}

	private void InitializeImages()
	{
		btnUndo.SetChildImage(FormHelper.LoadLocalImage(StringDecoder.Decode(-56689850)), (string)null);
		btnLogout.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56689743)), (string)null);
		btnSettings.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56689784)), (string)null);
	}

	private void InitializeStrings()
	{
		pageTitle		=Translator.GetString(StringDecoder.Decode(-56690046), (string)null);
		btnUndo.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56689691), (string)null), false);
		btnLogout.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56689678), (string)null), false);
		btnSettings.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56691282), (string)null), false);
	}

	/// <summary>
	/// With reloadFromDb false, the cached orders are only filtered again into tickets, for example
	/// after a settings change that needs no new data.
	/// </summary>
	private void LoadOrders(OrderDisplaySettings settings, bool reloadFromDb)
	{
		bool lockTaken	=false;
		try
		{
		if (reloadFromDb)
		{
			lastOrderUpdate						=GetOrdersLastUpdate(null, Array.Empty<long>());
			lastPropertyUpdate					=GetPropertiesLastUpdate(null, Array.Empty<long>());
			// ordersLock is held across the database load and ticket rebuild and released at the
			// end of this method only when reloadFromDb is true; callers outside the page can take
			// the same lock through GetOrdersLock. An exception also releases the lock.
			Monitor.Enter(ordersLock, ref lockTaken);
			// Only orders whose timestamp is within the last 60 minutes are kept.
			orders						=Enumerable.ToList(Enumerable.Where(RestaurantOrder.Get(), (RestaurantOrder order)=>order.TimeStamp>=BusinessDomain.Now.AddMinutes(-60.0)));
			if (settings.ShowFinishedOrdersToo)
			{
				// With FinishedOrdersMaxAge set to 30, sales created in the last 30 minutes are
				// loaded with details and cloned into restaurant orders.
				DateTime minCreatedAt	=BusinessDomain.Now.AddMinutes(-settings.FinishedOrdersMaxAge);
				DataFilter filter	=new DataFilter()
				{
					Values					=new object [2]
										{
						minCreatedAt,
						null
					},
					FilteredFields			=new DbField [1]
										{
                                            DataField.CreatedAt
					},
					Logic	=DataFilterLogic.GreaterEqual
				};
				List<Sale>			sales	=Sale.GetAll(new DataQuery(filter), OperationType.Any, OperationDocumentState.Any);
				foreach (Sale sale in sales)
				{
					sale.LoadDetails(false, null);
				}
				orders.AddRange(Enumerable.Select(sales, (Sale sale)=>sale.Clone<RestaurantOrder, RestaurantOrderDetail>()));
			}
			// Splits later additions into their own ticket: for details at 12:00:00, 12:00:20 and
			// 12:01:00, the first gap is 20 seconds and is kept, but 12:01:00 is more than 30
			// seconds after 12:00:20, so the split happens at k = 2.
			if (settings.SplitOrderAdditions)
			{
				for (int i	=0; i<orders.Count; i++)
				{
					RestaurantOrder order	=orders[i];
					if (order.Details.Count != 0)
					{
						List<RestaurantOrderDetail> details	=Enumerable.ToList(Enumerable.OrderBy(order.Details, (RestaurantOrderDetail detail)=>detail.TimeStamp));
						DateTime previousCreatedAt	=details[0].TimeStamp;
						for (int k	=1; k<details.Count; k++)
						{
							if (details[k].TimeStamp>previousCreatedAt.AddSeconds(30.0))
							{
								// The clone keeps the order header and receives the details moved
								// from index k onward.
								RestaurantOrder addition	=(RestaurantOrder)order.Clone();
								addition.Details.Clear();
								for (int j	=k; j<details.Count; j++)
								{
									RestaurantOrderDetail detail	=details[j];
									OperationProperty matchedProperty	=Enumerable.FirstOrDefault(detail.Properties, (OperationProperty property)=>property.Key == StringDecoder.Decode(-56690717));
									bool hasParent;
									if (matchedProperty == null)
									{
										hasParent	=false;
									}
									else
									{
										long? parentId	=matchedProperty.IntValue;
										long zero	=(long)0;
										// A detail has a parent only when the property value is
										// present and greater than zero.
										hasParent	=parentId.GetValueOrDefault()>zero & parentId.HasValue;
									}
									// A child whose parent sits before index k stays with the
									// original order, so modifiers are not separated from their
									// item.
									if (!hasParent || details.IndexOf((RestaurantOrderDetail other)=>other.DetailId == matchedProperty.IntValue)>=k)
									{
										order.Details.Remove(detail);
										addition.Details.Add(detail);
									}
								}
								if (addition.Details.Count>0)
								{
									// The addition is inserted right after the original, so the
									// outer loop visits it next and a later gap inside it splits
									// again.
									orders.Insert(i+1, addition);
								}
								// Only the first gap is handled per order; remaining gaps are
								// handled when the inserted addition is visited.
								break;
							}
							else
							{
								previousCreatedAt	=details[k].TimeStamp;
							}
						}
					}
				}
			}
		}
		List<OrderTicket> newTickets	=new List<OrderTicket>();
		// Orders without details are dropped, and tickets are ordered by their earliest detail
		// time.
		foreach (RestaurantOrder order in Enumerable.OrderBy(Enumerable.Where(orders, (RestaurantOrder o)=>o.Details.Count>0), (RestaurantOrder o)=>o.Details.Min((RestaurantOrderDetail detail)=>detail.TimeStamp)))
		{
			// An order must pass every enabled filter: own user only, user tag, selected location
			// groups (a location missing from the cache is excluded) and location tag.
			if (!settings.LoggedInUserOnly || BusinessDomain.LoggedInUser.Id == order.UserId)
			{
				long? tagId	=settings.SelectedUserTagId;
				if ((tagId!=null) && !UsersTag.ConnectionCache.CheckIfAssigned(order.UserId, tagId.Value))

				{
					continue;
				}
				if (!settings.IncludeAllLocationGroups)
				{
					Location cachedLocation	=Location.Cache.GetById(order.LocationId);
					Location location	=cachedLocation;
					if (cachedLocation == null || !Enumerable.Contains(settings.SelectedLocationGroups, location.GroupId))
					{
						continue;
					}
				}
				tagId	=settings.SelectedLocationTagId;
				if ((tagId!=null) && !LocationsTag.ConnectionCache.CheckIfAssigned(order.LocationId, tagId.Value, TagConnectionType.Assigned))
				{
					continue;
				}
				// Create may return null, and such orders get no ticket.
				OrderTicket ticket	=OrderTicket.Create(order, settings, this);
				if (ticket != null)
				{
					newTickets.Add(ticket);
				}
			}
		}
		// The widget's item list is locked before the ticket list, the same order used wherever
		// both are taken here.
		lock (detailList.GetItems())
		{
			detailList.GetItems().Clear();
			lock (tickets)
			{
				tickets.Clear();
				tickets.AddRange(newTickets);
				detailList.GetItems().AddRange(newTickets);
			}
		}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(ordersLock);
			}
		}
	}

	/// <summary>
	/// Called from the UI and from RefreshLoop; only the polling path passes checkForNewOrders =
	/// true, which enables the sound and the pruning.
	/// </summary>
	public void Reload(bool reloadFromDb, bool checkForNewOrders)
	{
		lock (reloadLock)
		{
			// Latest ticket timestamp before the rebuild, including pending properties and recent
			// changes; stays null when there are no tickets.
			DateTime? latestChange				=null;
			lock (tickets)
			{
				foreach (OrderTicket ticket in tickets)
				{
					DateTime timeStamp	=ticket.GetLatestTimeStamp(pendingProperties, recentChanges);
					if (latestChange.HasValue && !(timeStamp>latestChange.Value))
					{
						continue;
					}
					latestChange	=timeStamp;
				}
			}
			OrderDisplaySettings settings	=OrderDisplaySettings.GetCurrentProfileSettings();
			LoadOrders(settings, reloadFromDb);
			DateTime? newLatestChange	=null;
			if (checkForNewOrders)
			{
				lock (tickets)
				{
					foreach (OrderTicket ticket in tickets)
					{
						DateTime timeStamp = ticket.GetLatestTimeStamp(pendingProperties, recentChanges);
						if (newLatestChange.HasValue && !(timeStamp>newLatestChange.Value))
						{
							continue;
						}
						newLatestChange		=timeStamp;
					}
				}
			}
			if (reloadFromDb & checkForNewOrders)
			{
				// The sound plays when the newest timestamp advanced, for example from 12:00:05 to
				// 12:00:40, or when tickets appear where there were none.
				if ((newLatestChange.HasValue && latestChange.HasValue && newLatestChange.Value>latestChange.Value) || (newLatestChange.HasValue && !latestChange.HasValue))
				{
					PlayNotificationSound(settings);
				}
				if (latestChange.HasValue)
				{
					// Entries more than a minute older than the previous latest change are
					// dropped: with latest 12:10:00, one at 12:08:30 is removed and one at
					// 12:09:30 is kept.
					pendingProperties.RemoveAll((OperationProperty property)=>property.Timestamp.AddMinutes(1.0)<latestChange.Value);
					recentChanges.RemoveAll((ObjectsContainer<long, DateTime> change)=>change.Value2.AddMinutes(1.0)<latestChange.Value);
				}
			}
		}
	}

	public void AddPendingProperties(OperationPropertiesEventArgs args)
	{
		pendingProperties.AddRange(args.GetOperationProperties());
	}

	/// <summary>
	/// Each push is one undoable batch; the button becomes enabled as soon as the stack is
	/// non-empty.
	/// </summary>
	public void PushUndo(OperationPropertiesEventArgs args)
	{
		undoStack.Push(args.GetOperationProperties());
		UpdateUndoButton();
	}

	/// <summary>
	/// Stamped with the local clock; the id is polled by RefreshLoop until Reload prunes it.
	/// </summary>
	public void RecordChange(long id)
	{
		recentChanges.Add(new ObjectsContainer<long, DateTime>(id, DateTime.Now));
	}

	private void UpdateUndoButton()
	{
		btnUndo.Sensitive	=undoStack.Count>0;
	}

	[GLib.ConnectBefore]
	private void OnKeyPressed(object sender, KeyPressEventArgs args)
	{
		// Escape closes the page; ConnectBefore lets this run before the default key handling.
		if (args.Event.Key == Gdk.Key.Escape)
		{
			RequestClose();
		}
	}

	public override void OnPageAdding()
	{
		// Opening the page needs a specific permission; otherwise adding fails with a translated
		// message.
		if (!BusinessDomain.LoggedInUser.HasAccess(StringDecoder.Decode(-56689667)))
		{
			throw new WorkPageAddException(Translator.GetString(StringDecoder.Decode(-56689703), (string)null));
		}
		OnPageAddingFinish();
		TouchScreenDialogHooks.EnterTouchScreenPage(hboKDSRoot, scwMain);
	}

	protected override void OnPageCloseRequested(object sender, Warehouse.Component.WorkBook.WorkBookPageCloseArgs args)
	{
		if (refreshThread != null)
		{
			// The thread is not joined; it exits after finishing its current iteration and sleeps.
			stopRefresh		=true;
			refreshThread		=null;
		}
		OrderDisplaySettings.FlushEntityCache();
		TouchScreenDialogHooks.LeaveTouchScreenPage();
	}

	public override ViewProfile	ViewProfile
	{
		get
		{
			// A missing profile is created in memory with toolbar, tabs and status bar hidden,
			// giving the full-screen kiosk look.
			ViewProfile profile	=ViewProfile.GetByName(StringDecoder.Decode(-56690673));
			if (profile == null)
			{
				profile					=new ViewProfile();
				profile.Name		=StringDecoder.Decode(-56690673);
				profile.ShowToolbar	=false;
				profile.ShowTabs	=false;
				profile.ShowStatusBar	=false;
			}
			return profile;
		}
	}

	public override string PageTitle
	{
		get
		{
			return pageTitle;
		}
	}

	private void RefreshLoop()
	{
		while (!stopRefresh)
		{
			// Polling waits while the logged-in user is not saved yet.
			if (!BusinessDomain.LoggedInUser.IsSaved)
			{
				Thread.Sleep(100);
			}
			else
			{
				DateTime startTime	=DateTime.Now;
				try
				{
					// Changes to orders are checked first, passing the ids of recent changes; the
					// property check runs only when no order change was found.
					bool changed	=Operation.CheckChangeOccurred(GetOrdersLastUpdate(lastOrderUpdate?.Value1, Enumerable.ToArray(Enumerable.Select(recentChanges, (ObjectsContainer<long, DateTime> change)=>change.Value1))), lastOrderUpdate);
					if (!changed && Operation.CheckChangeOccurred(GetPropertiesLastUpdate(lastPropertyUpdate?.Value1, Enumerable.ToArray(Enumerable.Select(pendingProperties, (OperationProperty property)=>property.Id))), lastPropertyUpdate))
					{
						changed	=true;
					}
					if (changed)
					{
						Reload(true, true);
					}
					// The thread waits up to one second for the UI to finish drawing so redraws do
					// not pile up.
					detailList.GetDrawCompleted().Reset();
					detailList.QueueDrawIdle();
					detailList.GetDrawCompleted().WaitOne(1000, false);
				}
				catch (DbConnectionLostException)
				{
				}
				finally
				{
					Thread.Sleep(100);
					TimeSpan elapsed	=DateTime.Now-startTime;
					// Keeps roughly one iteration per second: if the work plus the 100 ms pause
					// took 300 ms, the thread sleeps another 700 ms.
					if (elapsed.TotalSeconds<1.0)
					{
						Thread.Sleep(1000-(int)elapsed.TotalMilliseconds);
					}
				}
			}
		}
	}

	private void PlayNotificationSound(OrderDisplaySettings settings)
	{
		if (!settings.PlaySoundNotifications)
		{
			return;
		}
		// If a sound is already playing the new notification is skipped, not queued.
		if (!soundEvent.WaitOne(0, false))
		{
			return;
		}
		DataHelper.FireAndForget(delegate
		{
			try
			{
				System.Type pageType	=typeof(KitchenDisplayPage);
				using (Stream stream	=pageType.Assembly.GetManifestResourceStream(pageType.Namespace + StringDecoder.Decode(-56690006)))
				{
					using (SoundPlayer player	=new SoundPlayer(stream))
					{
						player.PlaySync();
					}
				}
			}
			finally
			{
				// Releasing the event in finally lets the next notification play even if playback
				// throws.
				soundEvent.Set();
			}
		});
	}

	/// <summary>
	/// Only the class name is saved, so a restored page starts fresh from the current settings.
	/// </summary>
	public AutoSavePageState GetCurrentState()
	{
		return new AutoSavePageState
		{
			ClassName	=StringDecoder.Decode(-56690590)
		};
	}

	/// <summary>
	/// Nothing is restored; all state is reloaded from the database when the page is created.
	/// </summary>
	public void SetCurrentState(AutoSavePageState state)
	{
	}
}
