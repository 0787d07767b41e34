/*
 * Builds the touch-screen restaurant order page's controls and moves the page between its stages:
 * locations, pending orders, customers, item grid, item search, details and requests. The page
 * book's tab-change handler calls ApplyPageView, which maps the chosen tab to a stage and passes
 * it to SwitchView, then shows or hides tabs according to the resulting editMode. SwitchView hides
 * every view except the target, stores the old stage and sets editMode, then builds or refreshes
 * the target view. Two flags block re-entry: isLoaded for ApplyPageView and isChangingView for
 * SwitchView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;
   internal sealed partial class RestaurantOrderPage: WbpBase,IAutoSaveablePage,IOperationSingletonPage {
		/// <summary>
		/// Builds the sub-views in sequence. BuildEntityButtons must run before the visibility
		/// lines below, because it creates actionButton and autoLogoutButton. The handler
		/// subscribes to pageBook, so pageBook must already exist when this runs.
		/// </summary>
		private void InitializeControls()
		{
			InitializeLocationsView();
			BuildSearchControls();
			InitializeControls2();
			BuildEntityButtons();
			InitializeRequestsView();
			BuildDetailView();
			SetupItemsSearch();
			OnPageShown();
			// Each button is shown only when the restriction tree grants the matching decoded key.
			actionButton.Visible = BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56742915));
			autoLogoutButton.Visible = BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56742950));
			pageBook.CurrentPageChanged += delegate
			{
				var page = (PageIndex)pageBook.CurrentPageIndex;
				// lastPageIndex is updated only at the end of this handler and only outside
				// ApplyPageView, so here it still holds the page being left. Leaving Locations
				// resets the filter mode, and leaving ItemGrid resets the edit mode.
				if(!isLoaded)
				{
					switch(lastPageIndex)
					{
					case PageIndex.Locations:
						SetMode(FilterMode.None);
						break;
					case PageIndex.ItemGrid:
						ChangeMode(EditMode.None);
						break;
					}
				}
				// The Customers and Partners tabs apply their page state before ApplyPageView, so
				// the view switch runs with that state in place.
				switch(page)
				{
				case PageIndex.Customers:
					ApplyState(PageMode.Customers);
					break;
				case PageIndex.Partners:
					ApplyState(PageMode.Partners);
					break;
				}
				ApplyPageView();
				var allowEdit=TouchScreenConfiguration.AllowUIEdit;
				// Tabs are looked up by fixed position (1 to 8). Reordering the book's pages would
				// make these assignments act on the wrong tabs.
				CustomDrawButton ordersTab, customersTab, locationsTab, partnersTab, editTab;
				ordersTab=pageBook.Tabs[1];
				customersTab=pageBook.Tabs[3];
				locationsTab=pageBook.Tabs[2];
				partnersTab=pageBook.Tabs[4];
				var itemGridTab=pageBook.Tabs[5];
				var layoutTab=pageBook.Tabs[6];
				var gridTab=pageBook.Tabs[7];
				editTab=pageBook.Tabs[8];
				// This switches on editMode, which ApplyPageView has just set through SwitchView.
				// The tabs therefore reflect the stage actually reached, which can differ from the
				// tab clicked. For example, clicking Customers with no location chosen leaves the
				// earlier stage in place.
				switch(editMode) {
				case OrderStage.Locations:
					locationsTab.Visible=allowEdit;
					ordersTab.Visible=true;
					partnersTab.Visible=false;
					customersTab.Visible=false;
					itemGridTab.Visible=false;
					layoutTab.Visible=allowEdit;
					detailContainer.Visible=false;
					homeButton.Visible=true;
					gridTab.Visible=false;
					editTab.Visible=false;
					break;
				case OrderStage.Orders:
					locationsTab.Visible=false;
					ordersTab.Visible=true;
					partnersTab.Visible=false;
					customersTab.Visible=false;
					itemGridTab.Visible=false;
					layoutTab.Visible=false;
					detailContainer.Visible=false;
					homeButton.Visible=true;
					gridTab.Visible=false;
					editTab.Visible=false;
					break;
				case OrderStage.Customers:
					locationsTab.Visible=false;
					ordersTab.Visible=false;
					partnersTab.Visible=allowEdit;
					customersTab.Visible=true;
					itemGridTab.Visible=false;
					layoutTab.Visible=false;
					gridTab.Visible=false;
					editTab.Visible=false;
					break;
				// itemGridTab, layoutTab and gridTab are not set in this branch;
				// UpdateTabVisibility2 is called instead.
				case OrderStage.Items:
					locationsTab.Visible=false;
					ordersTab.Visible=false;
					partnersTab.Visible=false;
					customersTab.Visible=false;
					detailContainer.Visible=true;
					homeButton.Visible=false;
					editTab.Visible=allowEdit;
					UpdateTabVisibility2();
					break;
				case OrderStage.Details:
					locationsTab.Visible=false;
					ordersTab.Visible=false;
					partnersTab.Visible=false;
					customersTab.Visible=false;
					itemGridTab.Visible=false;
					layoutTab.Visible=false;
					gridTab.Visible=false;
					editTab.Visible=allowEdit;
					break;
				// This also covers ItemsSearch, Requests, and Start when SwitchView could not
				// resolve it to another stage. detailContainer and homeButton are left unchanged
				// here, as they are in the Customers and Details cases.
				default:
					locationsTab.Visible=false;
					ordersTab.Visible=false;
					partnersTab.Visible=false;
					customersTab.Visible=false;
					itemGridTab.Visible=false;
					layoutTab.Visible=false;
					gridTab.Visible=false;
					editTab.Visible=false;
					break;
				}
				// The Layout page re-attaches its size buttons, and the Grid page refreshes its
				// labels, each time that page is shown.
				if(page==PageIndex.Layout)
				{
					RewireSizeButtons();
				}
				else if(page==PageIndex.Grid)
				{
					UpdateGridLabels();
				}
				if(!isLoaded)
				{
					lastPageIndex=page;
				}
			};
		}
		/// <summary>
		/// Replaces the contents of algActions with a new EmptyLayout that hosts a CustomDrawBook.
		/// pageBook is assigned before the builders that follow run.
		/// </summary>
		private void BuildActionsPanel()
		{
			var layout=new EmptyLayout(null,false);
			// DestroyChild runs before Add, so a repeated call replaces the old layout instead of
			// stacking a second one.
			layout.Name=StringDecoder.Decode(-56743883);layout.Show();algActions.DestroyChild();
			algActions.Add(layout);
			var book=new CustomDrawBook(layout,false);
			book.Theme=all;book.TabButtonMaxWidth=160;
			pageBook=book;
			CreateProcessDefinedButtons();
			InitializeOperationTabs();
			BuildActionButtons();
			InitializeBookPages();
			BuildPageLayout();
			BuildReportButtons();
		}
		/// <summary>
		/// Fills algEntities with a vertical column of toggle buttons: location, customer (field
		/// age), items, requests and operations. An expanding blank spacer sits after them,
		/// followed by the auto-logout and action buttons. It then creates ordersLayout inside
		/// algOrdersView, which SwitchView's Orders stage fills later.
		/// </summary>
		private void BuildEntityButtons()
		{
			var layout=new EmptyLayout(null,false);
			layout.Name=StringDecoder.Decode(-56743932);layout.Options.IsVertical=true;layout.Options.Spacing=5;layout.Show();algEntities.DestroyChild();
			algEntities.Add(layout);
			chooseLocationCheck=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56719534),null),StringDecoder.Decode(-56699244));
			chooseLocationCheck.Theme=all;age=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56720076),null),StringDecoder.Decode(-56713083));
			age.Theme=all;itemsButton=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56738300),null),StringDecoder.Decode(-56699190));
			itemsButton.Theme=all;requestsButton=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56743910),null),FormHelper.LoadLocalImage(StringDecoder.Decode(-56743836)).Pixbuf);
			// The Blank expands in height and pushes the last two buttons to the bottom, and its
			// MinimalWidth of 130 fixes the column width. The auto-logout icon depends on
			// AutoLogoutOnOperationSave. AllowToggle=false makes both buttons act as plain push
			// buttons.
			requestsButton.Theme=all;operationsButton=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56710268),null),StringDecoder.Decode(-56743841)){Theme=all};new Blank(layout,true){Packing={ExpandHeight=true},MinimalWidth=130};autoLogoutButton=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56689678),null),TouchScreenConfig.Addin.AutoLogoutOnOperationSave?StringDecoder.Decode(-56743749):StringDecoder.Decode(-56689743)){Theme=all,AllowToggle=false};actionButton=new ToggleLabelButton(layout,Translator.GetString(StringDecoder.Decode(-56748335),null),default(Pixbuf)){Theme=all,AllowToggle=false};ordersLayout=new EmptyLayout(null,false);ordersLayout.Name=StringDecoder.Decode(-56743786);ordersLayout.Show();algOrdersView.DestroyChild();
			algOrdersView.Add(ordersLayout);
		}
		/// <summary>
		/// Throws WorkPageAddException when the user lacks the decoded access key, so
		/// OnPageAddingFinish and the touch-screen dialog hooks run only for permitted users.
		/// </summary>
		public override void OnPageAdding()
		{
			if(!BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56751326)))
			{
				throw new WorkPageAddException(Translator.GetString(StringDecoder.Decode(-56743702),null));
			}
			OnPageAddingFinish();
			TouchScreenDialogHooks.EnterTouchScreenPage(vbxTouchScreenRoot, itemsScroller);
		}
		/// <summary>
		/// Selection labels refresh on every call. The stage switch runs only when no ApplyPageView
		/// is already in progress, and isLoaded stays true during it so that a nested call returns
		/// early. The finally block clears isLoaded even if SwitchView throws.
		/// </summary>
		private void ApplyPageView()
		{
			UpdateSelectionLabels();
			if(isLoaded)
			{
				return;
			}
			try
			{
				isLoaded=true;
				var hasLocation=currentLocation != null;
				var hasCustomer=selectedCustomer != null;
				switch((PageIndex)pageBook.CurrentPageIndex)
				{
				case PageIndex.Orders:
					SwitchView(OrderStage.Start);
					break;
				case PageIndex.Locations:
					SwitchView(OrderStage.Locations);
					break;
				// The customer and partner tabs switch only once a location is chosen, and both
				// item tabs only once a customer is chosen. Otherwise the current view stays. The
				// Items tab asks for AnyItems, which SwitchView resolves to a grid or a search
				// view.
				case PageIndex.Customers:
				case PageIndex.Partners:
					if(hasLocation)
					{
						SwitchView(OrderStage.Customers);
					}
					break;
				case PageIndex.Items:
					if(hasCustomer)
					{
						SwitchView(OrderStage.AnyItems);
					}
					break;
				case PageIndex.ItemGrid:
					if(hasCustomer)
					{
						SwitchView(OrderStage.Items);
					}
					break;
				}
			}
			finally
			{
				isLoaded=false;
			}
		}
		/// <summary>
		/// The customer button appears only after a location is chosen, and the items and
		/// operations buttons only after a customer is chosen. vbxOperation is visible only while
		/// the operations button is both active and visible.
		/// </summary>
		private void UpdateSelectionLabels()
		{
			var hasLocation=currentLocation != null;
			var hasCustomer=selectedCustomer != null;
			age.Visible=hasLocation;
			itemsButton.Visible=hasCustomer;
			operationsButton.Visible=hasCustomer;
			vbxOperation.Visible=operationsButton.Active && operationsButton.Visible;
			// When nothing is selected, each sub-text shows a translated placeholder in italics in
			// place of the selected name.
			chooseLocationCheck.SetSubTextStyle(new PangoStyle{Italic=currentLocation == null,Text=currentLocation?.Name ?? Translator.GetString(StringDecoder.Decode(-56690857),StringDecoder.Decode(-56719534)),Size=PangoStyle.TextSize.Large});age.SetSubTextStyle(new PangoStyle{Italic=selectedCustomer == null,Text=selectedCustomer?.GetPartner().Name ?? Translator.GetString(StringDecoder.Decode(-56690857),StringDecoder.Decode(-56696553)),Size=PangoStyle.TextSize.Large});
		}
		/// <summary>
		/// Saves whether the operation panel is shown for the current stage. SwitchView reads that
		/// setting back when it enters the stage. Items and ItemsSearch share one setting, while
		/// Orders, Details and Requests save nothing.
		/// </summary>
		private void OnOperationToggled(object sender,EventArgs e)
		{
			var show=operationsButton.Active && operationsButton.Visible;
			vbxOperation.Visible=show;
			switch(editMode)
			{
			case OrderStage.Locations:
				TouchScreenConfig.Addin.ShowOperationInLocations=show;
				break;
			case OrderStage.Customers:
				TouchScreenConfig.Addin.ShowOperationInCustomers=show;
				break;
			case OrderStage.Items:
			case OrderStage.ItemsSearch:
				TouchScreenConfig.Addin.ShowOperationInItems=show;
				break;
			}
		}
		/// <summary>
		/// The auto-logout timer restarts before the re-entry check, so even an ignored nested call
		/// counts as activity.
		/// </summary>
		private void SwitchView(OrderStage stage)
		{
			AutoLogoutTimer.Restart();
			if(isChangingView)
			{
				return;
			}
			try
			{
				isChangingView=true;
				List<RestaurantOrder> orders=null;
				// Start is resolved to a concrete stage. With orders allowed, the list shown by
				// default and 3 pending orders, the result is Orders; with 0 pending orders it is
				// Locations. If neither orders nor requests are allowed, the stage stays Start: no
				// branch below matches and every view ends up hidden.
				if(stage==OrderStage.Start)
				{
					if(TouchScreenConfiguration.AllowOrders||TouchScreenConfig.AllowFinishSale)
					{
						stage=OrderStage.Locations;
						if(TouchScreenConfig.Addin.ShowOrdersListByDefault)
						{
							// The list is kept so that the Orders branch does not query it a
							// second time.
							orders=GetPendingOrders();
							if(orders.Count > 0)
							{
								stage=OrderStage.Orders;
							}
						}
					}
					else if(TouchScreenConfiguration.AllowRequests)
					{
						stage=OrderStage.Locations;
					}
				}
				if(stage==OrderStage.AnyItems)
				{
					// AnyItems becomes Items when any item-grid entity exists, and ItemsSearch
					// otherwise.
					stage=Entity.GetAllItemGridEntities(null,false).Count > 0 ? OrderStage.Items : OrderStage.ItemsSearch;
				}
				// The location toggle stays on for both Locations and Orders, because the orders
				// list is reached from the same button.
				if(stage!=OrderStage.Locations && stage!=OrderStage.Orders)
				{
					chooseLocationCheck.Active=false;
				}
				OrderStage previous;
				// Each view other than the target is hidden and its toggle cleared. Leaving
				// Locations also resets the layout cursor.
				if(stage!=OrderStage.Locations)
				{
					algLocationsView.Visible=false;
					var locationLayout=GetCurrentLocationLayout();
					if(locationLayout!=null)
					{
						locationLayout.RegularCursor=null;
					}
				}
				if(stage!=OrderStage.Orders)
				{
					algOrdersView.Visible=false;
				}
				if(stage!=OrderStage.Customers)
				{
					age.Active=false;
					vboCustomersView.Visible=false;
				}
				if(stage!=OrderStage.Items)
				{
					itemsButton.Active=false;
					algItemsView.Visible=false;
					emptyLayout.OnLayoutHidden();
				}
				if(stage!=OrderStage.Details)
				{
					algDetailView.Visible=false;
				}
				if(stage!=OrderStage.ItemsSearch)
				{
					frmItemsSearchView.Visible=false;
				}
				if(stage!=OrderStage.Requests)
				{
					requestsButton.Active=false;
					algRequestsView.Visible=false;
				}
				// previous is captured before editMode is overwritten. It controls the Locations
				// scope refresh and the item-view refresh below.
				previous=editMode;
				editMode=stage;
				switch(stage)
				{
				case OrderStage.Locations:
					// The location book is built on first entry. After that, the scope is
					// refreshed only when arriving from a different stage.
					if (locationsBook.PagesCount == 0)
					{
						var locationPage=new LocationBookPage(locationsBook,Translator.GetString(StringDecoder.Decode(-56748245),null),null);
						locationPage.SetFlowLayout(CreateLayout(locationPage,null));
						locationsBook.AddPage(locationPage,true,null);
						RefreshScope();
						RefreshBackButton();
					}
					algLocationsView.Visible=true;
					chooseLocationCheck.Active=true;
					operationsButton.Active=TouchScreenConfig.Addin.ShowOperationInLocations;
					if (previous!=stage)
					{
						RefreshScope();
					}
					break;
				case OrderStage.Orders:
					if(orders==null){
						orders=GetPendingOrders();
					}
					// The orders list is rebuilt on every entry, so the old drawables are disposed
					// first.
					ordersLayout.DisposeDrawables();
					var allowManage=TouchScreenConfiguration.AllowOperatorsManage;
					var ordersList=new OrderListView2(ordersLayout,orders,allowManage,buttonTheme2);
					ordersList.AddOrderSelected(OnOrderSelected);
					ordersList.AddCheckoutRequested(OnActivateItemsFilter);
					algOrdersView.Visible=true;
					chooseLocationCheck.Active=true;
					operationsButton.Active=false;
					break;
				case OrderStage.Customers:
					var partnersOnly=false;
					// FinishSale shows a partner search and keeps the operation panel off. A
					// non-default page state shows the customer list. Otherwise the page tries the
					// default customer first.
					if (operationType==OperationType.FinishSale)
					{
						LoadPartners();
						ShowPartnerSearch();
						partnersOnly=true;
					}
					else if(currentState!=PageMode.Default)
					{
						LoadCustomers();
						customersList.Selection.Clear();
						ShowCustomerList();
					}
					else
					{
						if(selectedCustomer==null)
						{
							var defaultCustomer=GetDefaultCustomer();
							if(defaultCustomer != null)
							{
								// The flag is cleared so that a SwitchView call made by
								// TrySelectCustomer is not ignored. If a customer ends up
								// selected, the return still passes through finally. If not, the
								// flag is set again and the list is shown.
								isChangingView=false;
								TrySelectCustomer(defaultCustomer,true,true,true);
								if(selectedCustomer!=null)
								{
									return;
								}
							}
						}
						isChangingView=true;
						customersList.Selection.Clear();
						ShowOrderCustomerList();
					}
					RetryEmptyListLoad();
					vboCustomersView.Visible=true;
					customersList.GrabFocus();
					age.Active=true;
					operationsButton.Active=TouchScreenConfig.Addin.ShowOperationInCustomers && !partnersOnly;
					break;
				case OrderStage.Items:
					CustomDrawFrozenPageDescription<OrderItemsPage> frozenPage;
					// The items book is built on first entry. A frozen grid page is the owner, and
					// the first panel child entity, or failing that the first parentless entity,
					// gets its own page attached as a frozen description. Later entries only push
					// the current order and read-only state to the existing pages.
					if (itemsBook.PagesCount==0)
					{
						var state=new PageState();
						state.Owner=new OrderItemsPage(itemsBook,Translator.GetString(StringDecoder.Decode(-56748245),null),null,true);
						state.Owner.SetItemGrid(CreateFrozenGrid(state.Owner,null));
						frozenPage=null;
						var panelEntity=Entity.Get(false).FirstOrDefault(state.IsPanelChild);
						if(panelEntity==null)
						{
							panelEntity=Entity.Get(false).FirstOrDefault(DelegateCache.Instance.IsParentlessEntity);
						}
						if(panelEntity!=null)
						{
							var panelPage=new OrderItemsPage(itemsBook,Translator.GetString(StringDecoder.Decode(-56748245),null),panelEntity.Id,true);
							panelPage.SetItemGrid(BuildEntityGrid(panelPage,panelEntity.Id,panelEntity));
							frozenPage=new PanelFrozenPageDescription(panelPage,state.Owner);
						}
						itemsBook.AddPage(state.Owner,true,frozenPage);
					}
					else
					{
						itemsBook.SetOrderOnPages(currentOrder2,IsOrderReadOnly());
					}
					algItemsView.Visible=true;
					emptyLayout.OnLayoutShown();
					itemsButton.Active=true;
					operationsButton.Active=TouchScreenConfig.Addin.ShowOperationInItems;
					// With the panel shown and no order loaded, the customer's order is opened
					// unless this is FinishSale. The break skips ShowOrder(null), which otherwise
					// opens an empty order.
					if(operationsButton.Active && currentOrder2==null) {
						if (operationType!=OperationType.FinishSale)
						{
							var customerOrder=selectedCustomer?.GetOrder();
							if(customerOrder!=null)
							{
								ShowOrder(customerOrder);
								break;
							}
						}
						ShowOrder(null);
					}
					break;
				case OrderStage.Details:
					algDetailView.Visible=true;
					operationsButton.Active=true;
					break;
				case OrderStage.ItemsSearch:
					frmItemsSearchView.Visible=true;
					operationsButton.Active=TouchScreenConfig.Addin.ShowOperationInItems;
					// As in Items, a null searchOrder comes from FinishSale or from a customer
					// with no order, and opens an empty order.
					if(operationsButton.Active && currentOrder2==null)
					{
						RestaurantOrder searchOrder=null;
						if (operationType!=OperationType.FinishSale)
						{
							searchOrder=selectedCustomer?.GetOrder();
						}
						ShowOrder(searchOrder);
					}
					// Focus moves to the order list only when the user is not typing in the filter
					// box.
					if(!txtItemsFilter.HasFocus)
					{
						orderList.GrabFocus();
					}
					break;
				case OrderStage.Requests:
					RefreshOrderRequests(true, false);
					algRequestsView.Visible=true;
					algRequestsView.GrabFocus();
					requestsButton.Active=true;
					operationsButton.Active=false;
					break;
				}
				// A refresh is scheduled only when arriving at Items, Details or ItemsSearch from
				// outside that group, not when moving within it.
				var wasItemView=previous==OrderStage.Items||previous==OrderStage.Details||previous==OrderStage.ItemsSearch;
				var isItemView=stage==OrderStage.Items||stage==OrderStage.Details||stage==OrderStage.ItemsSearch;
				if(!wasItemView && isItemView)
				{
					ScheduleRefresh(true);
				}
				itemsButton.SetSubText(stage==OrderStage.ItemsSearch ? Translator.GetString(StringDecoder.Decode(-56743648),null) : Translator.GetString(StringDecoder.Decode(-56743717),null));
				UpdateTabVisibility();
			}
			finally
			{
				// The flag is cleared on every exit, including the early return in the Customers
				// branch and exceptions.
				isChangingView=false;
			}
		}
		/// <summary>
		/// Operators without manage rights get only their own orders, while managers get all of
		/// them. Orders are then kept only when their LocationId belongs to an entity of the
		/// decoded location type. For example, with orders at locations 4 and 7 and only entity 4
		/// of that type, just the order at 4 is returned.
		/// </summary>
		private static List<RestaurantOrder> GetPendingOrders()
		{
			long? userId;
			if(!TouchScreenConfiguration.AllowOperatorsManage)
			{
				userId=BusinessDomain.LoggedInUser.Id;
			}
			else
			{
				userId=null;
			}
			var orders=RestaurantOrder.Get(null,null,userId);
			var locationEntities=Entity.Get(true).Where(entity=>entity.Type==StringDecoder.Decode(-56719534));var locationIds=new HashSet<long>(locationEntities.Select(entity=>entity.Id));
			return orders.Where(order=>locationIds.Contains(order.LocationId)).ToList();
		}
	}
