/*
 * Builds a panel that shows each sync group of a user profile as a notebook page, followed by a
 * licensing page, and runs the group actions offered there. The constructor fills groupsNotebook,
 * groupTabLabels and groupRouters in the same order, so a page index below groupRouters.Count
 * selects its router. Later pages have no router: a hint page when there are no groups, and the
 * licensing page, which is always appended last. With more than five groups the tabs are hidden
 * and a combo box, whose entries line up with the pages, drives the selection. A five-second timer
 * runs only while the panel is mapped and fetches the selected group's profile at most every
 * thirty seconds, handing the result to the GTK main loop. Added replicas, left groups and changes
 * reported by child widgets are announced to subscribers through groupChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using GLib;
using Gtk;
using MessageError = Warehouse.Presentation.Dialogs.MessageError;
using MessageProgress = Warehouse.Presentation.Dialogs.MessageProgress;
using Button = Gtk.Button;
using Image = Gtk.Image;
using Label = Gtk.Label;
using VBox = Gtk.VBox;
using HBox = Gtk.HBox;
using Warehouse.Sync.Common;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using DialogBase = Warehouse.Presentation.Dialogs.DialogBase;
using Viewport = Gtk.Viewport;
using Warehouse.Licensing;
using Timer = System.Timers.Timer;

internal sealed class SyncGroupsPanel : VBox
{
	/// <summary>
	/// Tab label of each group page, in the same order as groupRouters and the first notebook
	/// pages.
	/// </summary>
	private readonly List<Container> groupTabLabels = new List<Container>();
	private readonly Dialog parentDialog;
	/// <summary>
	/// Created only in the more-than-five-groups layout; stays null otherwise, and every use below
	/// checks for that.
	/// </summary>
	private readonly ComboBox groupCombo;
	private readonly Button addReplicaButton;
	private readonly Button leaveGroupButton;
	private readonly Notebook groupsNotebook = new Notebook
	{
		Scrollable = true
	};
	/// <summary>
	/// One router per group page; index i belongs to notebook page i, which is what
	/// GetSelectedRouter relies on.
	/// </summary>
	private readonly List<EntityBookRouter> groupRouters = new List<EntityBookRouter>();
	/// <summary>
	/// Ticks every five seconds while enabled; OnMapped and OnUnmapped switch it on and off with
	/// the panel's visibility.
	/// </summary>
	private readonly Timer refreshTimer = new Timer(5000d)
	{
		AutoReset = true
	};
	/// <summary>
	/// Set once the server answers "Logged Out"; from then on the timer no longer fetches profiles.
	/// </summary>
	private bool loggedOut;
	/// <summary>
	/// Subscribers get a FlagEventArgs that is true after added replicas, licensing changes and
	/// group panel changes, and false after leaving a group or access table changes.
	/// </summary>
	private EventHandler<FlagEventArgs> groupChanged;
	/// <summary>
	/// Starts at construction time, so the first profile fetch waits until a tick more than 30
	/// seconds later.
	/// </summary>
	private DateTime lastRefresh = DateTime.Now;
	/// <summary>
	/// A null profile or null group list is replaced by an empty one, so the loop below simply adds
	/// no group pages. The page that opens first is the group holding this computer's replica, or
	/// the licensing page when showLicensing is set, else page 0.
	/// </summary>
	public SyncGroupsPanel(UserProfileDescription profile, Dialog dialog, bool showLicensing)
	{
		parentDialog = dialog;
		if (profile == null)
		{
			profile = new UserProfileDescription();
		}
		if (profile.Groups == null)
		{
			profile.Groups = Array.Empty<GroupDescription>();
		}
		int initialPage = 0;
		Guid? replicaId = SyncManager.GetReplicaId2();
		for (int i = 0; i < profile.Groups.Length; i++)
		{
			GroupDescription groupDescription = profile.Groups[i];
			// Never true when showLicensing is set, because the licensing page wins the initial
			// selection in that case anyway.
			bool isCurrentGroup = !showLicensing && replicaId.HasValue && groupDescription.Replicas.Any(replica => replica.Id == replicaId);
			if (isCurrentGroup)
			{
				initialPage = i;
			}
			Container item = CreateGroupTabLabel(groupDescription);
			EntityBookRouter groupRouter = CreateGroupBook(groupDescription, isCurrentGroup);
			groupsNotebook.AppendPage(groupRouter.GetEntityBook(), item);
			groupTabLabels.Add(item);
			groupRouters.Add(groupRouter);
		}
		// With no groups, a single hint page takes index 0, ahead of the licensing page.
		if (groupsNotebook.NPages == 0)
		{
			WrapLabel child = new WrapLabel
			{
				Markup = new PangoStyle
				{
					Size = PangoStyle.TextSize.Medium,
					Italic = true,
					Text = Translator.GetString("Use the buttons below to create or connect to a group:")
				},
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Middle
			};
			child.Show();
			Label hintTabLabel = new Label(Translator.GetString("Log Out"));
			Alignment hintTab = new Alignment(1f, 1f, 1f, 1f)
			{
				TopPadding = 3u,
				BottomPadding = 3u,
				LeftPadding = 1u,
				RightPadding = 0u
			};
			hintTab.Add(hintTabLabel);
			hintTab.ShowAll();
			groupsNotebook.AppendPage(child, hintTab);
		}
		else if (groupsNotebook.NPages > 5)
		{
			// More than five group pages switch to a toolbar of combo box, add, leave and
			// licensing buttons, and the notebook tabs are hidden further down.
			HBox hBox = new HBox
			{
				Spacing = 0
			};
			hBox.PackStart(new Label
			{
				Text = Translator.GetString("Choose a group by clicking its menu button")
			}, expand: false, fill: true, 0u);
			List<GroupDescription> list = profile.Groups.ToList();
			// One extra entry is appended so that combo index n matches notebook page n; with 6
			// groups, entry 6 selects page 6, the licensing page. Its NoAccess level keeps the add
			// and leave buttons insensitive.
			list.Add(new GroupDescription
			{
				Name = Translator.GetString("Log Out"),
				Access = GroupAccessLevel.NoAccess
			});
			groupCombo = new ComboBox();
			groupCombo.Load(list, null, "Log Out", true);
			groupCombo.Changed += OnGroupComboChanged;
			hBox.PackStart(groupCombo, expand: true, fill: true, 4u);
			Image buttonImage = FormHelper.LoadImage("addgreen.png");
			addReplicaButton = new Button(buttonImage)
			{
				Relief = ReliefStyle.None
			};
			addReplicaButton.Clicked += OnAddReplicaClicked;
			hBox.PackStart(addReplicaButton, expand: false, fill: true, 0u);
			buttonImage = FormHelper.LoadImage("delete.png");
			leaveGroupButton = new Button(buttonImage)
			{
				Relief = ReliefStyle.None
			};
			leaveGroupButton.Clicked += OnLeaveGroupClicked;
			hBox.PackStart(leaveGroupButton, expand: false, fill: true, 0u);
			hBox.PackStart(new Label
			{
				WidthRequest = 40
			}, expand: false, fill: true, 0u);
			Label licensingLabel = new Label(Translator.GetString("Log Out"));
			Alignment alignment = new Alignment(1f, 1f, 1f, 1f)
			{
				TopPadding = 3u,
				BottomPadding = 3u,
				LeftPadding = 1u,
				RightPadding = 0u
			};
			alignment.Add(licensingLabel);
			Button licensingButton = new Button(alignment);
			licensingButton.Clicked += OnLicensingClicked;
			hBox.PackStart(licensingButton, expand: false, fill: true, 0u);
			hBox.ShowAll();
			PackStart(hBox, expand: false, fill: false, 0u);
			// From here on the combo box and the licensing button are the only ways to change
			// pages.
			groupsNotebook.ShowTabs = false;
			base.Spacing = 4;
		}
		Label licensingTabLabel = new Label(Translator.GetString("Log Out"));
		Alignment licensingTab = new Alignment(1f, 1f, 1f, 1f)
		{
			TopPadding = 3u,
			BottomPadding = 3u,
			LeftPadding = 1u,
			RightPadding = 0u
		};
		licensingTab.Add(licensingTabLabel);
		licensingTab.ShowAll();
		// The licensing page is appended after all group and hint pages, so its index is always
		// NPages - 1.
		groupsNotebook.AppendPage(CreateLicensingPage(profile.LicensingStatus), licensingTab);
		if (showLicensing)
		{
			initialPage = groupsNotebook.NPages - 1;
		}
		// The handler is attached before CurrentPage is set, so a change to a non-zero initial
		// page already updates the tab buttons and combo.
		groupsNotebook.SwitchPage += OnNotebookSwitchPage;
		groupsNotebook.CurrentPage = initialPage;
		// The notebook already shows page 0, so assigning 0 raises no SwitchPage; the tab buttons
		// and the combo state are synced here by hand instead.
		if (initialPage == 0)
		{
			ShowTabButtons(0u);
			if (groupCombo != null)
			{
				OnGroupComboChanged(null, null);
			}
		}
		groupsNotebook.Show();
		PackStart(groupsNotebook, expand: true, fill: true, 0u);
		refreshTimer.Elapsed += OnRefreshTimerElapsed;
	}

	/// <summary>
	/// Lock-free subscribe: it reads the delegate, builds the combined one, and swaps it in only if
	/// no other thread changed the field meanwhile, retrying otherwise.
	/// </summary>
	public void AddGroupChangedHandler(EventHandler<FlagEventArgs> handler)
	{
		EventHandler<FlagEventArgs> eventHandler = groupChanged;
		EventHandler<FlagEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<FlagEventArgs> value = (EventHandler<FlagEventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref groupChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Same retry loop as AddGroupChangedHandler, removing the handler instead of adding it.
	/// </summary>
	public void RemoveGroupChangedHandler(EventHandler<FlagEventArgs> handler)
	{
		EventHandler<FlagEventArgs> eventHandler = groupChanged;
		EventHandler<FlagEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<FlagEventArgs> value = (EventHandler<FlagEventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref groupChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Returns null for pages that have no router; with 3 groups, pages 0 to 2 give a router and
	/// page 3, the licensing page, gives null.
	/// </summary>
	private EntityBookRouter GetSelectedRouter()
	{
		int currentPage = groupsNotebook.CurrentPage;
		if (currentPage < 0 || currentPage > groupRouters.Count - 1)
		{
			return null;
		}
		return groupRouters[currentPage];
	}

	public int GetPageCount()
	{
		return groupsNotebook.NPages;
	}

	public int GetCurrentPageIndex()
	{
		return groupsNotebook.CurrentPage;
	}

	public void SetCurrentPageIndex(int index)
	{
		groupsNotebook.CurrentPage = index;
	}

	protected override void OnMapped()
	{
		base.OnMapped();
		refreshTimer.Enabled = true;
	}

	protected override void OnUnmapped()
	{
		base.OnUnmapped();
		refreshTimer.Enabled = false;
	}

	/// <summary>
	/// Runs on a timer thread, not the GTK main loop, so every widget update is posted back through
	/// GLib.Timeout.Add with a zero delay.
	/// </summary>
	private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
	{
		Widget toplevel = null;
		try
		{
			// Reading the toplevel from this thread may throw; the exception is logged and treated
			// as not mapped, which stops the timer.
			toplevel = base.Toplevel;
		}
		catch (Exception value)
		{
			ErrorHandling.LogException(value, null, ErrorSeverity.Handled);
		}
		if (toplevel?.IsMapped != true)
		{
			refreshTimer.Enabled = false;
			return;
		}
		EntityBookRouter selectedGroupStatus = GetSelectedRouter();
		if (selectedGroupStatus == null)
		{
			return;
		}
		// A fetch happens only when not logged out and more than 30 seconds have passed; with
		// 5-second ticks that is usually the seventh tick after the last refresh.
		if (!loggedOut && lastRefresh.AddSeconds(30.0) < DateTime.Now)
		{
			// The timer is paused during the blocking call so ticks do not pile up; the finally
			// block re-enables it on every path, including the "Logged Out" return.
			refreshTimer.Enabled = false;
			lastRefresh = DateTime.Now;
			UserProfileDescription userProfileDescription;
			try
			{
				// Asks for the profile of the selected group only, so the result is used only when
				// exactly one group comes back.
				userProfileDescription = ClientSessionHelper.GetUserProfile(selectedGroupStatus.GetBookId(), false, false, false);
			}
			catch (ApplicationException ex)
			{
				// Only this exact message stops future fetches; any other ApplicationException
				// just skips this refresh.
				if (ex.Message == "Logged Out")
				{
					loggedOut = true;
					return;
				}
				userProfileDescription = null;
			}
			finally
			{
				refreshTimer.Enabled = true;
			}
			if (userProfileDescription?.Groups != null && userProfileDescription.Groups.Length == 1)
			{
				GroupDescription group = userProfileDescription.Groups[0];
				// Returning false from the callback makes it run once; lastRefresh is stamped
				// again after the update, so the next fetch is 30 seconds after it finished.
				GLib.Timeout.Add(0u, delegate
				{
					try
					{
						selectedGroupStatus.ApplyGroup(group);
					}
					catch (Exception value2)
					{
						ErrorHandling.LogException(value2, null, ErrorSeverity.Handled);
					}
					lastRefresh = DateTime.Now;
					return false;
				});
			}
		}
		else
		{
			GLib.Timeout.Add(0u, delegate
			{
				try
				{
					selectedGroupStatus.ClearGroup();
				}
				catch (Exception value3)
				{
					ErrorHandling.LogException(value3, null, ErrorSeverity.Handled);
				}
				return false;
			});
		}
	}

	/// <summary>
	/// Combo entries line up with notebook pages, so Active is used as the page index directly. Add
	/// and leave are enabled only for groups the user manages, and the extra logged-out entry
	/// always disables them.
	/// </summary>
	private void OnGroupComboChanged(object sender, EventArgs e)
	{
		groupsNotebook.CurrentPage = groupCombo.Active;
		GroupDescription groupDescription = (GroupDescription)GtkExtensions.GetSelectedValue(groupCombo);
		addReplicaButton.Sensitive = groupDescription.Access == GroupAccessLevel.Manager;
		leaveGroupButton.Sensitive = groupDescription.Access == GroupAccessLevel.Manager;
	}

	/// <summary>
	/// Direct Button children of each stored tab label are made visible only for the page at
	/// pageIndex; a page past the group tabs, such as licensing, hides them on every tab.
	/// </summary>
	private void ShowTabButtons(uint pageIndex)
	{
		for (int i = 0; i < groupTabLabels.Count; i++)
		{
			foreach (Button childWidgetsByType in groupTabLabels[i].Children.OfType<Button>())
			{
				childWidgetsByType.Visible = (uint)i == pageIndex;
			}
		}
		if (groupCombo != null)
		{
			groupCombo.SetSelection((int)pageIndex);
		}
	}

	/// <summary>
	/// Managers get add-replica and leave buttons on the tab; the handlers capture this group, so
	/// they act on it whatever page is selected.
	/// </summary>
	private Alignment CreateGroupTabLabel(GroupDescription group)
	{
		HBox hBox = new HBox
		{
			Spacing = 0
		};
		Label child = new Label(group.Name);
		hBox.PackStart(child, expand: false, fill: true, 3u);
		if (group.Access == GroupAccessLevel.Manager)
		{
			Button button = new Button(FormHelper.LoadImage("addgreen.png"))
			{
				Relief = ReliefStyle.None
			};
			button.Clicked += delegate
			{
				AddReplica(group);
			};
			hBox.PackStart(button, expand: false, fill: true, 0u);
			Button leaveButton = new Button(FormHelper.LoadImage("delete.png"))
			{
				Relief = ReliefStyle.None
			};
			leaveButton.Clicked += delegate
			{
				LeaveGroup(group);
			};
			hBox.PackStart(leaveButton, expand: false, fill: true, 0u);
		}
		Alignment alignment = new Alignment(1f, 1f, 1f, 1f)
		{
			TopPadding = 3u,
			BottomPadding = 3u,
			LeftPadding = 1u,
			RightPadding = 0u
		};
		alignment.Add(hBox);
		alignment.ShowAll();
		return alignment;
	}

	/// <summary>
	/// Asks for a replica name prefilled with the group name and sends an add-replica request for
	/// this group; only a success raises groupChanged with true.
	/// </summary>
	private void AddReplica(GroupDescription group)
	{
		string text;
		using (MessageEntry messageEntry = new MessageEntry(Translator.GetString("Add Replica"), null, Translator.GetString("Please provide a friendly name for the replica you are adding:"), null))
		{
			messageEntry.DialogControl.Icon = FormHelper.LoadLocalImage("logo_x16.png").Pixbuf;
			messageEntry.Text = group.Name;
			messageEntry.Buttons = MessageButtons.OkCancel;
			// -5 is the GTK Ok response; any other answer, including closing the dialog, cancels
			// without a request.
			if ((int)messageEntry.Run() != -5)
			{
				return;
			}
			text = messageEntry.Text;
		}
		// Whitespace-only names are rejected before anything is sent.
		if (string.IsNullOrWhiteSpace(text))
		{
			MessageError.ShowDialog(Translator.GetString("Sorry, you must supply a name for the replica"));
			return;
		}
		ServiceResponse response = new ServiceResponse();
		response.Execute(response.CreateClient().AddReplica, new Dictionary<string, string>
		{
			{
				"group",
				group.Id.ToString()
			},
			{
				"replica",
				text
			}
		}, true);
		string errorMessage = response.ExtractErrorMessage();
		// When this helper reports true for the error text, the method returns without any further
		// message.
		if (ClientSessionHelper.IsUserRegistered(errorMessage))
		{
			return;
		}
		// A request counts as failed when it reports failure or carries any error text.
		if (errorMessage != null || response.HasFailed())
		{
			MessageError.ShowDialog(Translator.GetString("Sorry, there was a problem adding the replica"));
			return;
		}
		groupChanged?.Invoke(this, new FlagEventArgs(true));
	}

	/// <summary>
	/// Leaves a group after a Yes/No confirmation. When this computer's database is a replica of
	/// the group, sync is paused around the request and the database is deprovisioned after it
	/// succeeds.
	/// </summary>
	private void LeaveGroup(GroupDescription group)
	{
		using (Message message = new Message(Translator.GetString("Leave Group"), null, string.Format(Translator.GetString("Do you really want to leave the '{0}' group?\n\nYou will be logged out of your account on this computer and you will no longer see any information from this cloud-based group."), group.Name), "warning.png"))
		{
			message.DialogControl.Icon = FormHelper.LoadImage("delete.png").Pixbuf;
			message.Buttons = MessageButtons.NoYes;
			// -8 is the GTK Yes response; No or closing the dialog aborts.
			if ((int)message.Run() != -8)
			{
				return;
			}
		}
		IClientManagingAdapter clientManagingAdapter = ClientSessionHelper.GetClientAdapter(null);
		Guid? currentDatabaseId = clientManagingAdapter?.GetReplicaId(false);
		// Can be true only when the adapter exists, since the replica id has no value otherwise;
		// the Deprovision call below relies on that.
		bool needsDeprovision = currentDatabaseId.HasValue && group.Replicas.Any(r => r.Id == currentDatabaseId);
		using (MessageProgress mp = new MessageProgress(Translator.GetString("Leaving Group"), Translator.GetString("Processing..."), "logo_x16.png", cancellable: true))
		{
			mp.Show();
			if (needsDeprovision)
			{
				// Sync is stopped before the server request and started again below if the request
				// fails.
				SyncManager.StopSync();
			}
			ServiceResponse response = new ServiceResponse();
			// Pulses the progress dialog while the request runs.
			response.AddProgressHandler(delegate
			{
				mp.PulseCallback();
			});
			response.Execute(response.CreateClient().DeleteGroupUser, new Dictionary<string, string>
			{
				{
					"group",
					group.Id.ToString()
				}
			}, true);
			bool failed = response.HasFailed();
			string text = response.ExtractErrorMessage();
			// The computer stays in the group when the leave fails, so its sync runs again.
			if (needsDeprovision && (text != null || failed))
			{
				SyncManager.StartSync();
			}
			if (ClientSessionHelper.IsUserRegistered(text))
			{
				return;
			}
			if (text != null || failed)
			{
				MessageError.ShowDialog(Translator.GetString("Sorry, there was a problem leaving the group"));
				return;
			}
			// Deprovisioning only happens after the server confirmed the leave, and sync is not
			// started again afterwards.
			if (needsDeprovision)
			{
				mp.Message = Translator.GetString("Running Setup...");
				clientManagingAdapter.Deprovision(mp.ProgressCallback);
			}
		}
		// Early returns above skip both this confirmation and the groupChanged event.
		using (MessageError messageError = new MessageError(Translator.GetString("The group has been successfully left."), ErrorSeverity.None, null))
		{
			messageError.DialogControl.Icon = FormHelper.LoadLocalImage("logo_x16.png").Pixbuf;
			messageError.Run();
		}
		groupChanged?.Invoke(this, new FlagEventArgs(false));
	}

	/// <summary>
	/// Builds the page book for one group. Each page wraps its widget in the same chain of padded
	/// Alignment, shadowless Viewport and ScrolledWindow with horizontal scrolling turned off. The
	/// widgets are handed to the router so later refreshes can reach them.
	/// </summary>
	private EntityBookRouter CreateGroupBook(GroupDescription group, bool isCurrentGroup)
	{
		CustomEntityBook customEntityBook;
		Warehouse.Presentation.Widgets.EntityBookPage page;
		LocationReplicaTable replicaTable;
		LicensingWidget licensingWidget;
		SupportInfoPanel supportInfo;
		CustomEntityBook groupBook = new CustomEntityBook()
		{
			TabsPosition = PositionType.Bottom
		};
		groupBook.Show();
		ReplicaGroupPanel groupPanel = new ReplicaGroupPanel(group, this);
		groupPanel.AddChanged(delegate(object sender, EventArgs e)
		{
			groupChanged?.Invoke(sender, new FlagEventArgs(true));
		});
		groupPanel.Show();
		Alignment alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 4u,
			TopPadding = 4u,
			RightPadding = 4u,
			BottomPadding = 4u
		};
		alignment.Add(groupPanel);
		alignment.Show();
		Viewport child = new Viewport
		{
			ShadowType = ShadowType.None
		};
		child.Add(alignment);
		child.Show();
		ScrolledWindow scrolledWindow = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Never,
			VscrollbarPolicy = PolicyType.Automatic
		};
		scrolledWindow.Add(child);
		scrolledWindow.Show();
		Warehouse.Presentation.Widgets.EntityBookPage generalPage = new Warehouse.Presentation.Widgets.EntityBookPage
		{
			TabButton = CreateTabButton(Translator.GetString("General"), FormHelper.LoadImage("gohome.png"))
		};
		generalPage.Add(scrolledWindow);
		groupBook.AddPage(generalPage, false);
		AccessListTable accessTable = new AccessListTable(group);
		accessTable.AddChangedHandler(delegate(object sender, EventArgs e)
		{
			groupChanged?.Invoke(sender, new FlagEventArgs(false));
		});
		accessTable.Show();
		alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 4u,
			TopPadding = 4u,
			RightPadding = 4u,
			BottomPadding = 4u
		};
		alignment.Add(accessTable);
		alignment.Show();
		child = new Viewport
		{
			ShadowType = ShadowType.None
		};
		child.Add(alignment);
		child.Show();
		scrolledWindow = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Never,
			VscrollbarPolicy = PolicyType.Automatic
		};
		scrolledWindow.Add(child);
		scrolledWindow.Show();
		page = new Warehouse.Presentation.Widgets.EntityBookPage
		{
			TabButton = CreateTabButton(Translator.GetString("Services"), FormHelper.LoadImage("network-server.png"))
		};
		page.Add(scrolledWindow);
		groupBook.AddPage(page, false);
		alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 4u,
			TopPadding = 4u,
			RightPadding = 4u,
			BottomPadding = 4u
		};
		alignment.Show();
		// The replication table is shown only when this computer's replica belongs to the group;
		// otherwise a hint is shown and the router gets a null replicaTable.
		Guid? one_of_my_replica_ids = null;
		IClientManagingAdapter clientManagingAdapter = ClientSessionHelper.GetClientAdapter(null);
		one_of_my_replica_ids = clientManagingAdapter?.GetReplicaId(false);
		if (clientManagingAdapter != null && group.Replicas.Any(re => re.Id == one_of_my_replica_ids))
		{
			replicaTable = new LocationReplicaTable(group);
			replicaTable.Show();
			alignment.Add(replicaTable);
		}
		else
		{
			WrapLabel hintLabel = new WrapLabel
			{
				Markup = new PangoStyle
				{
					Italic = true,
					Size = PangoStyle.TextSize.Medium,
					Text = Translator.GetString("Please connect to this group to view its replication details here.")
				},
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Middle
			};
			hintLabel.Show();
			alignment.Add(hintLabel);
			replicaTable = null;
		}
		child = new Viewport
		{
			ShadowType = ShadowType.None
		};
		child.Add(alignment);
		child.Show();
		scrolledWindow = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Never,
			VscrollbarPolicy = PolicyType.Automatic
		};
		scrolledWindow.Add(child);
		scrolledWindow.Show();
		page = new Warehouse.Presentation.Widgets.EntityBookPage
		{
			TabButton = CreateTabButton(Translator.GetString("Replication"), FormHelper.LoadImage("network-transmit-receive.png"))
		};
		page.Add(scrolledWindow);
		groupBook.AddPage(page, false);
		licensingWidget = new LicensingWidget(group);
		ServiceGroupTable accessesWidget = new ServiceGroupTable(group, parentDialog);
		accessesWidget.Show();
		alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 4u,
			TopPadding = 4u,
			RightPadding = 4u,
			BottomPadding = 4u
		};
		alignment.Add(accessesWidget);
		alignment.Show();
		child = new Viewport
		{
			ShadowType = ShadowType.None
		};
		child.Add(alignment);
		child.Show();
		scrolledWindow = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Never,
			VscrollbarPolicy = PolicyType.Automatic
		};
		scrolledWindow.Add(child);
		scrolledWindow.Show();
		page = new Warehouse.Presentation.Widgets.EntityBookPage
		{
			TabButton = CreateTabButton(Translator.GetString("Access"), FormHelper.LoadLocalImage("ghost16.png"))
		};
		page.Add(scrolledWindow);
		groupBook.AddPage(page, false);
		licensingWidget.AddLicensesChanged(delegate(object sender, EventArgs e)
		{
			groupChanged?.Invoke(sender, new FlagEventArgs(true));
		});
		licensingWidget.Show();
		alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 4u,
			TopPadding = 4u,
			RightPadding = 4u,
			BottomPadding = 4u
		};
		alignment.Add(licensingWidget);
		alignment.Show();
		child = new Viewport
		{
			ShadowType = ShadowType.None
		};
		child.Add(alignment);
		child.Show();
		scrolledWindow = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Never,
			VscrollbarPolicy = PolicyType.Automatic
		};
		scrolledWindow.Add(child);
		scrolledWindow.Show();
		page = new Warehouse.Presentation.Widgets.EntityBookPage
		{
			TabButton = CreateTabButton(Translator.GetString("IP"), FormHelper.LoadLocalImage("an5.ico"))
		};
		page.Add(scrolledWindow);
		groupBook.AddPage(page, false);
		customEntityBook = groupBook;
		// This runs before the optional compliance page is added, so PagesCount - 1 is the fifth
		// page, the one holding the licensing widget.
		if (isCurrentGroup && SyncManager.GetState() == SyncState.CreateGroup)
		{
			customEntityBook.CurrentPageIndex = customEntityBook.PagesCount - 1;
		}
		else
		{
			customEntityBook.CurrentPageIndex = 0;
		}
		// The compliance page is added only for groups that carry support information, after the
		// initial page has been chosen.
		if (group.SupportInfo != null)
		{
			supportInfo = new SupportInfoPanel(group.SupportInfo);
			supportInfo.Show();
			Alignment supportAlignment = new Alignment(0f, 0f, 1f, 1f)
			{
				LeftPadding = 4u,
				TopPadding = 4u,
				RightPadding = 4u,
				BottomPadding = 4u
			};
			supportAlignment.Add(supportInfo);
			supportAlignment.Show();
			child = new Viewport
			{
				ShadowType = ShadowType.None
			};
			child.Add(supportAlignment);
			child.Show();
			scrolledWindow = new ScrolledWindow
			{
				HscrollbarPolicy = PolicyType.Never,
				VscrollbarPolicy = PolicyType.Automatic
			};
			scrolledWindow.Add(child);
			scrolledWindow.Show();
			page = new Warehouse.Presentation.Widgets.EntityBookPage
			{
				TabButton = CreateTabButton(Translator.GetString("PA-DSS Compliance"), FormHelper.LoadLocalImage("paymentcard.png"))
			};
			page.Add(scrolledWindow);
			customEntityBook.AddPage(page, false);
		}
		return new EntityBookRouter(group.Id, customEntityBook, groupPanel, accessTable, replicaTable, accessesWidget, licensingWidget);
	}

	/// <summary>
	/// Shows licensing for the whole account by giving a LicensingWidget a stand-alone
	/// GroupDescription with empty access, replica and service lists; a null status becomes an
	/// empty one.
	/// </summary>
	private Widget CreateLicensingPage(LicensingStatus status)
	{
		if (status == null)
		{
			status = new LicensingStatus();
		}
		LicensingWidget widget = new LicensingWidget(new GroupDescription
		{
			Id = Guid.Empty,
			LicensingStatus = status,
			Accesses = new AccessDescription[0],
			Replicas = new ReplicaDescription[0],
			Services = new ServiceDescription[0]
		});
		widget.AddLicensesChanged(OnLicensingChanged);
		widget.Show();
		Alignment alignment = new Alignment(0f, 0f, 1f, 1f)
		{
			LeftPadding = 4u,
			TopPadding = 4u,
			RightPadding = 4u,
			BottomPadding = 4u
		};
		alignment.Add(widget);
		alignment.Show();
		Viewport viewport = new Viewport
		{
			ShadowType = ShadowType.None
		};
		viewport.Add(alignment);
		viewport.Show();
		ScrolledWindow scrolledWindow = new ScrolledWindow
		{
			HscrollbarPolicy = PolicyType.Never,
			VscrollbarPolicy = PolicyType.Automatic
		};
		scrolledWindow.Add(viewport);
		scrolledWindow.Show();
		return scrolledWindow;
	}

	/// <summary>
	/// The image is optional; a null image leaves a text-only tab button.
	/// </summary>
	private static Button CreateTabButton(string text, Image image)
	{
		Label child = new Label(text);
		HBox hBox = new HBox
		{
			Spacing = 2
		};
		if (image != null)
		{
			hBox.PackStart(image, expand: false, fill: true, 0u);
		}
		hBox.PackStart(child, expand: false, fill: true, 0u);
		Alignment buttonAlignment = new Alignment(1f, 1f, 1f, 1f)
		{
			TopPadding = 3u,
			BottomPadding = 3u,
			LeftPadding = 3u,
			RightPadding = 3u
		};
		buttonAlignment.Add(hBox);
		Button button = new Button(buttonAlignment);
		button.ShowAll();
		return button;
	}

	/// <summary>
	/// First value is the notebook page; second is the inner page of that group's book, or 0 when
	/// the current page is not a CustomEntityBook, such as the licensing page.
	/// </summary>
	public ValuePair SaveViewState()
	{
		Warehouse.Presentation.Widgets.CustomEntityBook customEntityBook = groupsNotebook.GetNthPage(groupsNotebook.CurrentPage) as Warehouse.Presentation.Widgets.CustomEntityBook;
		ValuePair viewState = new ValuePair();
		viewState.SetFirstValue(groupsNotebook.CurrentPage);
		viewState.SetSecondValue(customEntityBook?.CurrentPageIndex ?? 0);
		return viewState;
	}

	/// <summary>
	/// A saved page past the last page is ignored; with 4 pages, a saved 3 is restored and a saved
	/// 4 is not. The inner page is restored only when the outer page is a CustomEntityBook.
	/// </summary>
	public void RestoreViewState(ValuePair state)
	{
		if (state != null && groupsNotebook.NPages - 1 >= state.GetFirstValue())
		{
			groupsNotebook.CurrentPage = state.GetFirstValue();
			Warehouse.Presentation.Widgets.CustomEntityBook customEntityBook = groupsNotebook.GetNthPage(groupsNotebook.CurrentPage) as Warehouse.Presentation.Widgets.CustomEntityBook;
			if (customEntityBook != null)
			{
				customEntityBook.CurrentPageIndex = state.GetSecondValue();
			}
		}
	}

	/// <summary>
	/// These toolbar handlers exist only in the combo layout and act on the group selected in the
	/// combo.
	/// </summary>
	private void OnAddReplicaClicked(object sender, EventArgs e)
	{
		AddReplica((GroupDescription)GtkExtensions.GetSelectedValue(groupCombo));
	}

	private void OnLeaveGroupClicked(object sender, EventArgs e)
	{
		LeaveGroup((GroupDescription)GtkExtensions.GetSelectedValue(groupCombo));
	}

	/// <summary>
	/// The licensing page is always the last one.
	/// </summary>
	private void OnLicensingClicked(object sender, EventArgs e)
	{
		groupsNotebook.CurrentPage = groupsNotebook.NPages - 1;
	}

	/// <summary>
	/// Keeps the tab buttons and combo selection in step with whatever changed the page.
	/// </summary>
	private void OnNotebookSwitchPage(object sender, SwitchPageArgs e)
	{
		ShowTabButtons(e.PageNum);
	}

	/// <summary>
	/// Licensing changes on the account-wide licensing page are reported as group changes with the
	/// flag set to true.
	/// </summary>
	private void OnLicensingChanged(object sender, EventArgs e)
	{
		groupChanged?.Invoke(sender, new FlagEventArgs(true));
	}
}
