/*
 * Builds and runs a dashboard work page: a tabbed book of panel pages, each a grid of report
 * panels, driven by a notebook of action tabs for refreshing, editing panels and resizing the
 * grid. Initialize loads the Glade layout and then sets up images, texts, messages, pages and
 * handlers in that order, because the handlers already read the current page through pagesBook.
 * User clicks on grid cells go to OnGridButtonPressed and OnGridButtonReleased, which pick an
 * action from the editMode chosen on the edit tab. Report and visualizer dialogs return their
 * results, which are saved through the panel's ButtonSettings.CommitChanges. A System.Timers timer
 * queues auto refreshes onto the GLib main loop, and license status limits unlicensed use to two
 * panels and to manual refresh only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Glade;
using GLib;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Reporting;
using Warehouse.Component;

using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;
using Timer = System.Timers.Timer;

using static Warehouse.Presentation.PresentationDomain;

using Label = Gtk.Label;
using Widget = Gtk.Widget;
// ReSharper disable UnusedMember.Local

namespace Warehouse.Dashboard
{
    internal sealed partial class DashboardPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
    {
        #region Защищенные поля

        /// <summary>
        /// The last action tab shown. OnActionsPageSwitched reads it to tell when the user leaves
        /// the panel edit tab, and only writes it after the new tab is set up.
        /// </summary>
        private PageTab currentTab = PageTab.GeneralView;

        [Widget] private VBox vbxDashboardRoot;
        [Widget] protected VBox vbxOperation;
        [Widget] private Alignment algPanelsView;
        [Widget] private Notebook nbkActions;

        /// <summary>
        /// Maps each visualizer settings page to the refresh panel added to it.
        /// RunVisualizerSettings clears and refills it each time the dialog opens, and
        /// OnSavingSettings reads it when a page saves.
        /// </summary>
        private readonly Dictionary<VisualizerSettingsPageBase, AutoRefreshPanel> autoRefreshPanels =
            new Dictionary<VisualizerSettingsPageBase, AutoRefreshPanel>();

        private string pageTitle;
        /// <summary>
        /// The pages shown in the panels view. GetCurrentGrid and GetCurrentPage both go through
        /// it, so any handler that runs before InitializePages assigns it would fail.
        /// </summary>
        private EntityBook<PanelPage> pagesBook;

        #endregion

        #region Вкладка отображения панелей инструментов

        #region Защищенные поля

        [Widget] private Label lblGridEdit;
        [Widget] private Button btnGridWidthDown;
        [Widget] private Button btnGridWidthUp;
        [Widget] private Button btnGridWidth;
        [Widget] private Label lblGridWidth;

        [Widget] private Button btnGridHeightDown;
        [Widget] private Button btnGridHeightUp;
        [Widget] private Button btnGridHeight;
        [Widget] private Label lblGridHeight;

        [Widget] private Button btnGridHelp;

        [Widget] private Label lblPanels;
        [Widget] private Button btnRefresh;
        [Widget] private ToggleButton btnAutoRefresh;
        [Widget] private Label lblAutoRefreshInterval;
        [Widget] private ComboBox cboAutoRefresh;
        [Widget] private Alignment algPanelsPanel;
        [Widget] private Button btnPanelsHelp;
        private EventBox panelsPlaceholder;
        private PanelMessage panelsMessage;
        /// <summary>
        /// Null whenever auto refresh is off. UpdateAutoRefreshTimer creates it on demand, and it
        /// is dropped again when auto refresh is turned off or the page close is requested.
        /// </summary>
        private Timer refreshTimer;

        #endregion

        #region Защищенные методы

        /// <summary>
        /// Returns the grid of whichever page tab is selected, so size and edit actions always
        /// apply to the visible page only.
        /// </summary>
        private GridLayout<EntityPanel, Entity> GetCurrentGrid()
        {
            return pagesBook.CurrentPage.GetGridLayout();
        }

        private PanelPage GetCurrentPage()
        {
            return pagesBook.CurrentPage;
        }

        #endregion
        #endregion

        #region Вкладка редактирования панелей инструментов

        #region Защищенные поля

        [Widget] private Label lblPanelsEdit;
        [Widget] private ToggleButton btnPanelAdd;
        [Widget] private ToggleButton btnPanelRemove;
        [Widget] private ToggleButton btnPanelMove;
        [Widget] private ToggleButton btnPanelResize;
        [Widget] private ToggleButton btnPanelFilter;
        [Widget] private ToggleButton btnPanelView;
        [Widget] private Alignment algPanelsEditPanel;
        [Widget] private Button btnPanelEditHelp;
        private EventBox editPlaceholder;
        private PanelMessage editMessage;
        /// <summary>
        /// The active edit action. The grid button handlers branch on it, and only SetEditMode
        /// writes it.
        /// </summary>
        private EditMode editMode;
        /// <summary>
        /// Re-entrancy guard for SetEditMode. Clearing the other toggle buttons fires their Toggled
        /// handlers, which would call SetEditMode again.
        /// </summary>
        private bool isSwitchingMode;

        #endregion

        #region Защищенные методы

        /// <summary>
        /// Builds a grid for the panels whose ParentEntityId equals parentId. A null parentId
        /// selects the top-level panels. It also wires the grid events that drive editing and
        /// saving.
        /// </summary>
        private GridLayout<EntityPanel, Entity> CreatePanelsGrid(int? parentId)
        {
            // The stored grid entity supplies the saved dimensions. The constructor receives
            // height before width.
            var gridEntity = Entity.EnsurePanelsGrid();
            // IsDirty is reset in the initializer, before IsDirtyChanged is subscribed, so
            // building the grid does not trigger SaveSettings.
            var grid = new GridLayout<EntityPanel, Entity>(gridEntity, gridEntity.Height.Value, gridEntity.Width.Value) { IsDirty = false };
            grid.ButtonPressed += OnGridButtonPressed;
            grid.ButtonReleased += OnGridButtonReleased;
            grid.IsDirtyChanged += OnGridIsDirtyChanged;

            var freePanels = int.MaxValue;
            // Without a valid license only two panels across all pages get live content, and pages
            // that already exist use up that allowance. With a valid license, int.MaxValue means
            // no limit.
            if (DashboardConfig.Consumer?.Status != LicenseConsumerStatus.Valid)
            {
                freePanels = 2;
                // pagesBook is still null while InitializePages builds the main page, so the first
                // grid starts from the full allowance of 2.
                if (pagesBook != null)
                {
                    for (var i = 0; i < pagesBook.PagesCount; i++)
                    {
                        var page = pagesBook.GetPageAt(i);
                        freePanels -= page.GetGridLayout().Entities.OfType<EntityPanel>().Count();
                    }
                }
            }

            // Filtering on the type name keeps other entity kinds out of the grid, even when they
            // share the parent.
            var entities = from a in Entity.GetAll()
                           where a.Type == typeof(EntityPanel).Name &&
                                 a.ParentEntityId == parentId
                           select a;
            foreach (var a in entities)
            {
                try
                {
                    // While allowance remains the panel gets no tip. Once freePanels reaches zero
                    // it gets the formatted upgrade tip instead. Example: with no other pages and
                    // three stored panels, the first two see 2 and 1 and get null, and the third
                    // sees 0 and gets the tip.
                    var panel = new EntityPanel(a, freePanels <= 0 ? string.Format(Translator.GetString("Dashboard_UpgradeRequired_Tip"), DataHelper.ProductName) : null);
                    grid.AddEntity(panel, a.X.Value, a.Y.Value);

                    // The allowance is only used up once AddEntity succeeds. A panel rejected with
                    // ArgumentException is skipped and costs nothing.
                    freePanels--;
                }
                catch (ArgumentException)
                {
                    // ignored
                }
            }

            return grid;
        }

        #endregion
        #endregion

        #region Общие методы

        public DashboardPage()
        {
            Initialize();
        }

        public string GetHelpTopic()
        {
            return Translator.GetString("Dashboard_Help_TopicId");
        }

        protected override bool PersistGridsState => false;

        public bool AlwaysAllowAdd => false;

        /// <summary>
        /// Uses the stored profile when one exists. Otherwise it builds a fresh unsaved profile
        /// under the same name with tabs hidden, so every read returns a new object until a stored
        /// one exists.
        /// </summary>
        public override ViewProfile ViewProfile
        {
            get
            {
                var profile = ViewProfile.GetByName("UI_Dashboard_Page_Name");
                if (profile == null)
                {
                    profile = new ViewProfile
                    {
                        Name = "UI_Dashboard_Page_Name",
                        ShowTabs = false
                    };
                }
                return profile;
            }
        }

        public override string PageDescription => "UI_Dashboard_Page_Name";

        public override string PageTitle => pageTitle;

        /// <summary>
        /// Setup order matters. Texts and messages create the message widgets before any handler
        /// shows them, and InitializePages must assign pagesBook before InitializeHandlers, because
        /// InitializePanelsHandlers can already reach GetCurrentPage through
        /// UpdateAutoRefreshTimer.
        /// </summary>
        private void Initialize()
        {
            // Binds the [Widget] fields from the named root in Dashboard.glade. Every widget field
            // used below is null until this call.
            ComponentHelper.LoadLocalGlade(this, "Dashboard.glade", "vbxDashboardRoot");
            Add(vbxDashboardRoot);
            vbxDashboardRoot.KeyPressEvent += OnKeyPressed;
            // Keys are handled both inside the page root and when forwarded from outside through
            // OuterKeyPressed, so Escape and help keys work wherever focus is.
            this.OuterKeyPressed += OnKeyPressed;

            InitializeImages();
            InitializeTexts();
            InitializeMessages();

            InitializePages();
            InitializeHandlers();

            // Notebook page 1 holds the refresh controls and pages 2 and 3 hold editing. Each is
            // shown only when the configuration allows it.
            var allowRefresh = DashboardConfig.AllowRefresh;
            nbkActions.GetNthPage(1).Visible = allowRefresh;
            var allowEdit = DashboardConfig.AllowUIEdit;
            nbkActions.GetNthPage(2).Visible = allowEdit;
            nbkActions.GetNthPage(3).Visible = allowEdit;
            // Selected after InitializeHandlers has attached OnActionsPageSwitched, so a page
            // change reported by GTK runs the same setup as a user click on the refresh tab.
            nbkActions.CurrentPage = 1;
            // With neither refresh nor editing allowed, no useful tab is left, so the whole action
            // notebook is hidden.
            if (!allowRefresh && !allowEdit)
            {
                nbkActions.Hide();
            }

            //Если требуется то выведем дроп бокс о ограниченной лицензии
            ShowLicenseLimitationWarning();
        }

        private void InitializeImages()
        {
            InitializeEditImages();
            InitializePanelsImages();

            InitializeGridImages();
        }

        private void InitializeTexts()
        {
            pageTitle = Translator.GetString("UI_Dashboard_Page_Name");

            InitializeEditTexts();
            InitializePanelsTexts();

            InitializeGridTexts();
        }

        private void InitializeMessages()
        {
            InitializeEditMessages();
            InitializePanelsMessages();
        }

        /// <summary>
        /// Panel handlers are attached before edit and grid handlers. The notebook's page 0 is
        /// hidden last, so that tab is never offered.
        /// </summary>
        private void InitializeHandlers()
        {
            InitializePanelsHandlers();
            InitializeEditHandlers();

            InitializeGridHandlers();

            nbkActions.SwitchPage += OnActionsPageSwitched;
            nbkActions.GetNthPage(0).Visible = false;
        }

        /// <summary>
        /// Only the main page, holding the top-level panels, is created here. The book is added to
        /// algPanelsView and made visible before focus is requested.
        /// </summary>
        private void InitializePages()
        {
            //Создадим страницу с основной группировкой
            var mainPage = new PanelPage(CreatePanelsGrid(null), Translator.GetString("Dashboard_MainPage_TabTitle"));

            // Set before any page is added, so the book has this setting from the first page
            // onward.
            pagesBook = new EntityBook<PanelPage>();
            pagesBook.AutoRemovePages = false;
            pagesBook.AddPage(mainPage, true);
            pagesBook.CurrentPageChanged += OnCurrentPageChanged;
            pagesBook.Show();

            algPanelsView.Add(pagesBook);
            algPanelsView.Visible = true;
            mainPage.RefreshEntities();
            // RefreshEntities is called before focusing, while the main page is current.
            GetCurrentGrid().GrabFocus();
        }

        /// <summary>
        /// Shows the warning at most once, tracked by the config flag, and only when the license
        /// status is not Valid. A null consumer counts as not valid.
        /// </summary>
        private static void ShowLicenseLimitationWarning()
        {
            if (DashboardConfig.LicenseLimitationWarningDisplayed)
            {
                return;
            }
            if (DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid)
            {
                return;
            }
            // The flag is set only after the dialog call returns, so if the dialog throws, the
            // warning will be shown again on a later visit.
            LicenseManager.ShowErrorDialog(Translator.GetString("Dashboard_LicenseLimitationWarning") + LicenseManager.GetExpirationNotice(BusinessLicenseConsumer.GetCutoffDate()));
            DashboardConfig.LicenseLimitationWarningDisplayed = true;
        }

        /// <summary>
        /// Throwing WorkPageAddException refuses to open the page when the user lacks access to the
        /// dashboard tab. OnPageAddingFinish runs only when access is granted.
        /// </summary>
        public override void OnPageAdding()
        {
            if (!BusinessDomain.RestrictionTree.HasAccess("Tab_Dashboard"))
            {
                throw new WorkPageAddException(Translator.GetString("UI_Dashboard_Tab_Dashboard_NotAvailable"));
            }
            OnPageAddingFinish();
        }

        /// <summary>
        /// Moves keyboard focus to the action notebook each time the page is shown, after the base
        /// class has done its own work.
        /// </summary>
        public override void OnPageShown()
        {
            base.OnPageShown();
            nbkActions.GrabFocus();
        }

        /// <summary>
        /// Walks the pages from last to first. Removing page i shifts the later pages down, so
        /// counting up would skip pages. Each grid is disposed before its page is removed.
        /// </summary>
        protected override void OnPageClose()
        {
            base.OnPageClose();
            for (var i = pagesBook.PagesCount - 1; i >= 0; i--)
            {
                pagesBook.GetPageAt(i).GetGridLayout().Dispose();
                pagesBook.RemovePage(i);
            }
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        /// Runs on every action tab change. It first undoes panel edit mode when leaving the edit
        /// tab, then prepares the tab being entered.
        /// </summary>
        private void OnActionsPageSwitched(object sender, SwitchPageArgs args)
        {
            // Assumes the PageTab values match the notebook page indices, so a page reordered in
            // the Glade file would select the wrong case.
            var tab = (PageTab)(int)args.PageNum;
            // Leaving the edit tab resets every edit toggle and the grid's drag and press modes,
            // so clicks on the grid stop acting as edits.
            if (currentTab == PageTab.PanelsEdit)
            {
                SetEditMode(EditMode.None);
            }

            var allowEdit = DashboardConfig.AllowUIEdit;
            nbkActions.GetNthPage(3).Visible = allowEdit;
            // Lets GTK process pending events from the visibility and mode changes before the new
            // tab's widgets are set up.
            ComponentHelper.ProcessUIEvents();

            switch (tab)
            {
                case PageTab.PanelsView:
                    // A valid license enables manual and automatic refresh. Otherwise both buttons
                    // are disabled and the message joins the upgrade tip, the expiration notice
                    // and the contact info, with newlines turned into spaces so the message stays
                    // on one line.
                    if (DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid)
                    {
                        btnRefresh.Sensitive = true;
                        btnAutoRefresh.Sensitive = true;
                        panelsMessage.Text = Translator.GetString("Dashboard_PanelsDisplay_Tip");
                    }
                    else
                    {
                        btnRefresh.Sensitive = false;
                        // Making the button inactive fires Toggled, and OnAutoRefreshToggled then
                        // stores AutoRefresh as false and stops the timer. The order matters: the
                        // button is made inactive while still sensitive, and then disabled.
                        btnAutoRefresh.Active = false;
                        btnAutoRefresh.Sensitive = false;
                        panelsMessage.Text = string.Format(Translator.GetString("Dashboard_PanelsDisplay_UpgradeRequired_Tip"), DataHelper.ProductName) +
                                             LicenseManager.GetExpirationNotice(BusinessLicenseConsumer.GetCutoffDate()).Replace("\n", " ") +
                                             LicenseManager.GetContactInfo().Replace("\n", " ");
                    }
                    SetPanelsMessage(panelsMessage);
                    break;

                case PageTab.PanelsEdit:
                    SetEditMode(EditMode.None);
                    break;

                case PageTab.GridEdit:
                    UpdateGridSizeLabels();
                    break;
            }

            currentTab = tab;
        }

        /// <summary>
        /// Escape asks the work book to close the page and stops there. Any other key goes to the
        /// shared form helper along with this page's help topic.
        /// </summary>
        private void OnKeyPressed(object sender, KeyPressEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Escape)
            {
                RequestClose();
                return;
            }

            FormHelper.TryHandleKeyPress(sender, args, GetHelpTopic());
        }

        /// <summary>
        /// Before close the pending entity changes are flushed. The timer is stopped and dropped so
        /// no refresh fires after the page is gone.
        /// </summary>
        protected override void OnPageCloseRequested(object sender, Component.WorkBook.WorkBookPageCloseArgs args)
        {
            // На любой случай - сохранимся, если есть несохраненные изменения.
            Entity.Flush();

            if (refreshTimer != null && refreshTimer.Enabled)
            {
                refreshTimer.Stop();
            }

            refreshTimer = null;
        }

        #region Вкладка отображения панелей инструментов

        #region Блок управления размером панелей аналитики

        private void InitializeGridImages()
        {
            btnGridHeightUp.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.arrow16.gif"));
            btnGridHeightDown.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.arrow16d.gif"));

            btnGridWidthUp.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.arrow16.gif"));
            btnGridWidthDown.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.arrow16d.gif"));

            btnGridHelp.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.help16.gif"));
        }

        private void InitializeGridTexts()
        {
            lblGridEdit.SetText(Translator.GetString("Dashboard_Grid_Title"));

            lblGridWidth.SetText(Translator.GetString("Dashboard_GridWidth_Title"));

            lblGridHeight.SetText(Translator.GetString("Dashboard_GridHeight_Title"));

            btnGridHelp.SetChildLabelText(Translator.GetString("OpenHelp"));
        }

        /// <summary>
        /// Height up and width down are inline delegates, the other buttons use named methods. All
        /// of them keep each dimension between 1 and 10 and refresh the matching label from the
        /// grid after the change.
        /// </summary>
        private void InitializeGridHandlers()
        {
            btnGridHeightDown.Clicked += OnGridHeightDownClicked;
            btnGridHeightUp.Clicked += delegate
            {
                // Example: height 10 plus 1 gives 11, which Math.Min holds at 10, so the grid
                // stays at 10.
                GetCurrentGrid().SetSize(GetCurrentGrid().Width, Math.Min(10, GetCurrentGrid().Height + 1));
                btnGridHeight.SetChildLabelText(GetCurrentGrid().PanelSettings.Height.ToString());
            };
            btnGridHeight.Clicked += OnGridHeightClicked;

            btnGridWidthDown.Clicked += delegate
            {
                // Example: width 1 minus 1 gives 0, which Math.Max raises back to 1, so a grid
                // never loses its last column.
                GetCurrentGrid().SetSize(Math.Max(1, GetCurrentGrid().Width - 1), GetCurrentGrid().Height);
                btnGridWidth.SetChildLabelText(GetCurrentGrid().PanelSettings.Width.ToString());
            };
            btnGridWidthUp.Clicked += OnGridWidthUpClicked;
            btnGridWidth.Clicked += OnGridWidthClicked;

            btnGridHelp.Clicked += OnHelpClicked;
        }

        /// <summary>
        /// Called when entering the grid tab, because the current page may have changed since the
        /// labels were last set.
        /// </summary>
        private void UpdateGridSizeLabels()
        {
            btnGridHeight.SetChildLabelText(GetCurrentGrid().PanelSettings.Height.ToString());
            btnGridWidth.SetChildLabelText(GetCurrentGrid().PanelSettings.Width.ToString());
        }

        /// <summary>
        /// Lowers the height by one, with a floor of 1, and shows the height the grid reports back.
        /// </summary>
        private void OnGridHeightDownClicked(object sender, EventArgs args)
        {
            GetCurrentGrid().SetSize(GetCurrentGrid().Width, Math.Max(1, GetCurrentGrid().Height - 1));
            btnGridHeight.SetChildLabelText(GetCurrentGrid().PanelSettings.Height.ToString());
        }

        /// <summary>
        /// Lets the user type a height. Cancel leaves the grid unchanged, and the chosen value is
        /// capped at 10, so for example 15 becomes 10.
        /// </summary>
        private void OnGridHeightClicked(object sender, EventArgs args)
        {
            using (var dialog = new ChooseNumber())
            {
                var response = dialog.Run();
                // Any response other than OK, including closing the window, counts as cancel.
                if ((int)response != (int)ResponseType.Ok)
                {
                    return;
                }
                GetCurrentGrid().SetSize(GetCurrentGrid().Width, Math.Min(10, dialog.GetInteger()));
                btnGridHeight.SetChildLabelText(GetCurrentGrid().Height.ToString());
            }
        }

        /// <summary>
        /// Raises the width by one, with a ceiling of 10, and then shows the width the grid reports
        /// back.
        /// </summary>
        private void OnGridWidthUpClicked(object sender, EventArgs args)
        {
            GetCurrentGrid().SetSize(Math.Min(10, GetCurrentGrid().Width + 1), GetCurrentGrid().Height);
            btnGridWidth.SetChildLabelText(GetCurrentGrid().PanelSettings.Width.ToString());
        }

        /// <summary>
        /// Lets the user type a width. Cancel leaves the grid unchanged, and values above 10 are
        /// cut to 10, for example 12 becomes 10.
        /// </summary>
        private void OnGridWidthClicked(object sender, EventArgs args)
        {
            using (var dialog = new ChooseNumber())
            {
                var response = dialog.Run();
                if ((int)response != (int)ResponseType.Ok)
                {
                    return;
                }
                GetCurrentGrid().SetSize(Math.Min(10, dialog.GetInteger()), GetCurrentGrid().Height);
                btnGridWidth.SetChildLabelText(GetCurrentGrid().Width.ToString());
            }
        }
        #endregion

        #region Блок управления отображением панелей инструментов

        private void InitializePanelsImages()
        {
            btnRefresh.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.refresh.gif"));

            btnAutoRefresh.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.refresh-green.gif"));

            btnPanelsHelp.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.help16.gif"));
        }

        private void InitializePanelsTexts()
        {
            lblPanels.SetText(Translator.GetString("Dashboard_PanelsDisplay_ViewMode"));
            btnRefresh.SetChildLabelText(Translator.GetString("Dashboard_Refresh_Button"));
            btnAutoRefresh.SetChildLabelText(Translator.GetString("Dashboard_AutoRefresh_Button"));

            lblAutoRefreshInterval.SetText(Translator.GetString("Dashboard_RefreshInterval_Label"));

            // Fills the interval choices and preselects the stored AutoRefreshInterval, keyed by
            // option key with the value shown.
            cboAutoRefresh.Load(AutoRefreshPanel.ReloadIntervalOptions(), "Key", "Value", DashboardConfig.Addin.AutoRefreshInterval);

            btnPanelsHelp.SetChildLabelText(Translator.GetString("OpenHelp"));
        }

        /// <summary>
        /// The refresh button reloads the current page and restarts the timer, so the next
        /// automatic refresh counts from this manual one. A change of interval is stored at once
        /// and rescheduled.
        /// </summary>
        private void InitializePanelsHandlers()
        {
            btnRefresh.Clicked += delegate
            {
                GetCurrentPage().RefreshEntities(true);
                UpdateAutoRefreshTimer();
            };

            btnAutoRefresh.Toggled += OnAutoRefreshToggled;

            cboAutoRefresh.Changed += delegate
            {
                // The selected value is the interval in milliseconds, which UpdateAutoRefreshTimer
                // gives straight to the timer.
                DashboardConfig.Addin.AutoRefreshInterval = (int)cboAutoRefresh.GetSelectedValue();
                UpdateAutoRefreshTimer();
            };

            btnPanelsHelp.Clicked += OnHelpClicked;

            // Auto refresh starts on only when the license is valid and the stored setting asks
            // for it.
            btnAutoRefresh.Active = DashboardConfig.Consumer?.Status == LicenseConsumerStatus.Valid && DashboardConfig.Addin.AutoRefresh;
            // Called directly because setting Active may not fire Toggled when the value is
            // unchanged. This makes sure the interval widgets' sensitivity and the timer match the
            // starting state.
            OnAutoRefreshToggled(null, EventArgs.Empty);
        }

        private void InitializePanelsMessages()
        {
            panelsPlaceholder = new EventBox();
            panelsMessage = new PanelMessage();
        }

        private void OnRefreshClicked(object sender, EventArgs args)
        {
            GetCurrentPage().RefreshEntities(true);
            UpdateAutoRefreshTimer();
        }

        /// <summary>
        /// The interval combo and its label are usable only while auto refresh is on. The state is
        /// saved to config before the timer is updated, because UpdateAutoRefreshTimer reads it
        /// from config.
        /// </summary>
        private void OnAutoRefreshToggled(object sender, EventArgs args)
        {
            if (btnAutoRefresh.Active)
            {
                cboAutoRefresh.Sensitive = true;
                lblAutoRefreshInterval.Sensitive = true;
            }
            else
            {
                cboAutoRefresh.Sensitive = false;
                lblAutoRefreshInterval.Sensitive = false;
            }

            DashboardConfig.Addin.AutoRefresh = btnAutoRefresh.Active;

            UpdateAutoRefreshTimer();
        }

        private void OnAutoRefreshIntervalChanged(object sender, EventArgs args)
        {
            DashboardConfig.Addin.AutoRefreshInterval = (int)cboAutoRefresh.GetSelectedValue();
            UpdateAutoRefreshTimer();
        }

        /// <summary>
        /// Reads AutoRefresh and AutoRefreshInterval from config. When auto refresh is off it stops
        /// and drops the timer. Otherwise it refreshes at once if the current page is overdue, then
        /// restarts a repeating timer with the stored interval.
        /// </summary>
        private void UpdateAutoRefreshTimer()
        {
            // Turning auto refresh off always leaves refreshTimer null, and the next
            // UpdateAutoRefreshTimer call creates a new timer.
            if (!DashboardConfig.Addin.AutoRefresh)
            {
                if (refreshTimer != null && refreshTimer.Enabled)
                {
                    refreshTimer.Stop();
                }

                refreshTimer = null;
                return;
            }

            // GetLastUpdated is compared as the last refresh time. For example, last refresh at 10:00 with a
            // 60000 ms interval counts as overdue after 10:01.
            if (GetCurrentPage().GetLastUpdated().AddMilliseconds(DashboardConfig.Addin.AutoRefreshInterval) < BusinessDomain.Now)
            {
                OnRefreshTimerElapsed(null, null);
            }

            // The timer and its Elapsed subscription are created only once, so repeated updates
            // never attach the handler twice.
            if (refreshTimer == null)
            {
                refreshTimer = new Timer { AutoReset = true };
                refreshTimer.Elapsed += OnRefreshTimerElapsed;
            }

            // System.Timers.Timer takes its Interval in milliseconds. Stop followed by Start
            // restarts the countdown from now. Example: with a 30000 ms interval set at 10:00:20,
            // the next tick is due at 10:00:50.
            refreshTimer.Interval = DashboardConfig.Addin.AutoRefreshInterval;
            refreshTimer.Stop();
            refreshTimer.Start();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread. GLib.Timeout.Add with a 0 ms delay queues the
        /// refresh onto the GTK main loop, where widgets may be touched.
        /// </summary>
        private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs args)
        {
            GLib.Timeout.Add(0, RefreshCurrentPage);
        }

        private bool RefreshCurrentPage()
        {
            GetCurrentPage().RefreshEntities(true, true);
            // Returning false removes the GLib timeout after its first run, so each tick refreshes
            // exactly once.
            return false;
        }

        private void OnHelpClicked(object sender, EventArgs args)
        {
            FormHelper.ShowWindowHelp(GetHelpTopic());
        }

        /// <summary>
        /// Swaps the panels tab's message area: the old child is destroyed, then the given widget,
        /// or the empty placeholder when null, is added and shown.
        /// </summary>
        private void SetPanelsMessage(Widget message)
        {
            algPanelsPanel.DestroyChild();

            if (message != null)
            {
                algPanelsPanel.Add(message);
                message.Show();
                return;
            }

            algPanelsPanel.Add(panelsPlaceholder);
            panelsPlaceholder.Show();
        }
        #endregion
        #endregion

        #region Вкладка редактирования панелей инструментов

        #region Блок управления редактированием панелей инструментов

        private void InitializeEditImages()
        {
            btnPanelAdd.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.add32.gif"));
            btnPanelRemove.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.remove32.gif"));
            btnPanelMove.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.move32.gif"));
            btnPanelResize.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.resize32.gif"));
            btnPanelFilter.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.filter32.gif"));
            btnPanelView.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.view32.gif"));

            btnPanelEditHelp.SetChildImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.help16.gif"));
        }

        private void InitializeEditTexts()
        {
            lblPanelsEdit.SetText(Translator.GetString("Dashboard_PanelsEdit_EditMode"));

            btnPanelAdd.SetChildLabelText(Translator.GetString("Dashboard_PanelAdd_Button"));

            btnPanelRemove.SetChildLabelText(Translator.GetString("Dashboard_PanelRemove_Button"));

            btnPanelMove.SetChildLabelText(Translator.GetString("Dashboard_PanelMove_Button"));

            btnPanelResize.SetChildLabelText(Translator.GetString("Dashboard_PanelResize_Button"));

            btnPanelFilter.SetChildLabelText(Translator.GetString("Dashboard_PanelFilter_Button"));

            btnPanelView.SetChildLabelText(Translator.GetString("Dashboard_PanelView_Button"));

            btnPanelEditHelp.SetChildLabelText(Translator.GetString("OpenHelp"));
        }

        /// <summary>
        /// Every edit toggle maps to SetEditMode. Turning a button on selects its mode, and turning
        /// it off selects None.
        /// </summary>
        private void InitializeEditHandlers()
        {
            btnPanelAdd.Toggled += OnPanelAddToggled;
            btnPanelRemove.Toggled += delegate { SetEditMode(btnPanelRemove.Active ? EditMode.RemovePanel : EditMode.None); };
            btnPanelMove.Toggled += OnPanelMoveToggled;
            btnPanelResize.Toggled += OnPanelResizeToggled;
            btnPanelFilter.Toggled += OnPanelFilterToggled;
            btnPanelView.Toggled += OnPanelViewToggled;
            btnPanelEditHelp.Clicked += OnHelpClicked;
        }

        private void InitializeEditMessages()
        {
            editPlaceholder = new EventBox();
            editMessage = new PanelMessage();
        }

        private void OnPanelAddToggled(object sender, EventArgs args)
        {
            SetEditMode(btnPanelAdd.Active ? EditMode.AddPanel : EditMode.None);
        }

        #pragma warning disable IDE0060 // Un-used parameter.
        private void OnPanelMoveToggled(object sender, EventArgs args)
        {
            SetEditMode(btnPanelMove.Active ? EditMode.MovePanel : EditMode.None);
        }

        private void OnPanelResizeToggled(object sender, EventArgs args)
        {
            SetEditMode(btnPanelResize.Active ? EditMode.ResizePanel : EditMode.None);
        }

        private void OnPanelFilterToggled(object sender, EventArgs args)
        {
            SetEditMode(btnPanelFilter.Active ? EditMode.EditPanel : EditMode.None);
        }

        private void OnPanelViewToggled(object sender, EventArgs args)
        {
            SetEditMode(btnPanelView.Active ? EditMode.ViewPanel : EditMode.None);
        }

        /// <summary>
        /// Switching to another page tab resets edit mode, so the new page's grid starts in plain
        /// panel mode.
        /// </summary>
        private void OnCurrentPageChanged(object sender, EventArgs args)
        {
            SetEditMode(EditMode.None);
        }
        #pragma warning restore IDE0060 // Un-used parameter.

        #endregion

        #region Методы событий

        /// <summary>
        /// Only move and resize react to the press, by putting the action image on the pressed
        /// panel. Every other mode acts on release.
        /// </summary>
        private void OnGridButtonPressed(object sender, ButtonPressEventArgs args)
        {
            var panel = sender as EntityPanel;
            switch (editMode)
            {
                case EditMode.MovePanel:
                    MovePanel(panel, true);
                    break;
                case EditMode.ResizePanel:
                    ResizePanel(panel, true);
                    break;
            }
        }

        /// <summary>
        /// Dispatches a release on a grid cell according to editMode. sender is the grid entity
        /// under the pointer: either an EntityPanel, or in add mode an empty cell, which the
        /// as-cast turns into a null panel.
        /// </summary>
        private void OnGridButtonReleased(object sender, ButtonReleaseEventArgs args)
        {
            // The hard cast requires every sender to be a layout entity. Add mode needs it for the
            // cell's position when no panel is there.
            var entity = (ILayoutEntity<Entity>)sender;
            var panel = sender as EntityPanel;
            switch (editMode)
            {
                case EditMode.AddPanel:
                    AddPanel(panel, entity);
                    break;
                case EditMode.RemovePanel:
                    RemovePanel(panel);
                    break;
                case EditMode.MovePanel:
                    MovePanel(panel, false);
                    break;
                case EditMode.ResizePanel:
                    ResizePanel(panel, false);
                    break;
                case EditMode.EditPanel:
                    EditPanelFilter(panel);
                    break;
                case EditMode.ViewPanel:
                    EditPanelView(panel);
                    break;
            }
        }

        /// <summary>
        /// A release on an existing panel renames it. A release on an empty cell adds a new panel
        /// at that cell, after the license check, the report chooser and the report filter, any of
        /// which can cancel.
        /// </summary>
        private void AddPanel(EntityPanel panel, ILayoutEntity<Entity> target)
        {
            if (panel != null)
            {
                RenamePanel(panel);
                return;
            }

            // Unlicensed use allows at most two panels across all pages. Example: one panel on the
            // main page and one on another page gives a count of 2, so the add is refused with the
            // upgrade tip.
            if (DashboardConfig.Consumer?.Status != LicenseConsumerStatus.Valid)
            {
                var panelsCount = 0;
                for (var i = 0; i < pagesBook.PagesCount; i++)
                {
                    var page = pagesBook.GetPageAt(i);
                    panelsCount += page.GetGridLayout().Entities.OfType<EntityPanel>().Count();
                }
                if (panelsCount >= 2)
                {
                    LicenseManager.ShowErrorDialog(string.Format(Translator.GetString("Dashboard_UpgradeRequired_Tip"), DataHelper.ProductName));
                    return;
                }
            }

            // Key is the report type and Value holds the arguments that RunReportFilter passes to
            // its constructor.
            KeyValuePair<Type, object> report;
            using (var dialog = new ReportChooserDialog())
            {
                var response = dialog.Run();
                if ((int)response != (int)ResponseType.Ok)
                {
                    return;
                }
                report = dialog.GetSelectedNode();
            }

            var query = default(DataQuery);
            var title = string.Empty;

            // query starts as null, so the filter opens with its default query. On cancel nothing
            // is created.
            if (!RunReportFilter(report.Key, report.Value, ref query, out title))
            {
                return;
            }

            // The new panel goes straight into the grid at the clicked cell, with an empty
            // visualizer set and the filter's title.
            var newPanel = CreatePanel(report, query, new VisualizerSettingsCollection(), title, true, target.ButtonSettings.X.Value, target.ButtonSettings.Y.Value);
            newPanel.Update(false, false, true);
            // Сохраним сущность в БД.
            newPanel.ButtonSettings.CommitChanges();
        }

        /// <summary>
        /// Asks for confirmation only when the entity's Type names EntityPanel. It deletes the
        /// stored entity by Id before taking the panel off the current grid.
        /// </summary>
        private void RemovePanel(ILayoutEntity<Entity> panel)
        {
            if (panel == null)
            {
                return;
            }

            // Спросим пользователя о построенных визуализаторах.
            if (panel.Type == typeof(EntityPanel).Name)
            {
                using (var dialog = new MessageOkCancel(Translator.GetString("Question"), "Dashboard_QuestionRemovePanel_Content", string.Format(Translator.GetString("Dashboard_QuestionIfOnlyOnePopupInContainer_Content"), panel.ButtonSettings.Name), "Ok"))
                {
                    var response = dialog.Run();
                    if ((int)response != (int)ResponseType.Ok)
                    {
                        return;
                    }
                }
            }

            // Удалим панель аналитики данных.
            Entity.Delete(panel.ButtonSettings.Id);
            // Removed from the grid after the database delete. If the confirmation is cancelled,
            // neither step runs.
            GetCurrentGrid().RemoveEntity(panel);
        }

        /// <summary>
        /// On press the grid's shared action image is cleared and the move image is set on the
        /// panel being dragged. On release the grid-wide move image is restored. A null panel is
        /// ignored.
        /// </summary>
        private void MovePanel(ILayoutEntity<Entity> panel, bool pressed)
        {
            if (panel == null)
            {
                return;
            }

            if (pressed)
            {
                GetCurrentGrid().SetActionImage(null, null);
                panel.SetActionImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.vertical.gif"));
            }
            else
            {
                // The grid takes the image as an assembly plus a resource name, while a single
                // panel takes a loaded image.
                GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.vertical.gif"));
            }
        }

        /// <summary>
        /// Does the same as MovePanel, using the resize image. Press marks the panel being resized
        /// and release restores the grid-wide image.
        /// </summary>
        private void ResizePanel(ILayoutEntity<Entity> panel, bool pressed)
        {
            if (panel == null)
            {
                return;
            }

            if (pressed)
            {
                GetCurrentGrid().SetActionImage(null, null);
                panel.SetActionImage(FormHelper.LoadImage(DataHelper.ProductNameAlternative + ".Images.horizontal.gif"));
            }
            else
            {
                GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.horizontal.gif"));
            }
        }

        /// <summary>
        /// Reopens the report filter for an existing panel. It needs the panel's stored report type
        /// name and returns early at each missing piece: no panel, no type name, or an unresolved
        /// type with no report key or no matching tree node.
        /// </summary>
        private void EditPanelFilter(EntityPanel panel)
        {
            var settings = panel?.ButtonSettings;

            var typeName = settings?.ReportTypeName;
            if (string.IsNullOrEmpty(typeName))
            {
                return;
            }

            // Type.GetType returns null for a name it cannot resolve, and then the report key
            // lookup in the reports tree is tried.
            var reportType = Type.GetType(typeName);
            if (reportType == null)
            {
                if (string.IsNullOrWhiteSpace(settings.ReportKey))
                {
                    return;
                }
                var node = PresentationDomain.ReportsTree.FindNode(n => n.Name == settings.ReportKey);
                if (node == null)
                {
                    return;
                }
                reportType = node.Value;
            }

            // The panel's current query prefills the filter. RunReportFilter replaces it only on
            // OK.
            var query = panel.ButtonSettings.DataQuery;
            var title = string.Empty;

            if (!RunReportFilter(reportType, panel.ButtonSettings.ReportArguments, ref query, out title))
            {
                return;
            }

            // The new query is assigned before Update, so if a required column is missing the
            // panel keeps the new query and the user is sent to the view settings to adjust the
            // visualizers.
            try
            {
                // Установим новый запрос.
                panel.ButtonSettings.DataQuery = query;
                panel.Update(true);
                panel.ButtonSettings.CommitChanges();
            }
            catch (RequiredColumnMissingException)
            {
                EditPanelView(panel);
            }
        }

        /// <summary>
        /// Opens the visualizer settings for a panel whose query result can be ensured. Only on OK
        /// are the edited settings stored, the panel redrawn and the changes saved.
        /// </summary>
        private void EditPanelView(EntityPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            // Does nothing when EnsureDataQueryResult(false) returns false.
            if (!panel.EnsureDataQueryResult(false))
            {
                return;
            }

            // A panel without visualizer settings gets a new empty collection for the dialog to
            // fill.
            var settings = panel.ButtonSettings.VisualizerSettings ?? new VisualizerSettingsCollection();
            if (!RunVisualizerSettings(panel.ButtonSettings.DataQueryResult, settings))
            {
                return;
            }

            // Установим новые визуализаторы.
            panel.ButtonSettings.VisualizerSettings = settings;
            panel.Update(false, false, true);

            // Сохраним изменения в БД.
            panel.ButtonSettings.CommitChanges();
        }

        /// <summary>
        /// Any grid change that marks it dirty is saved at once. The event also fires when the grid
        /// turns clean again, and that is skipped.
        /// </summary>
        private void OnGridIsDirtyChanged(object sender, EventArgs args)
        {
            var grid = (GridLayout<EntityPanel, Entity>)sender;

            if (grid.IsDirty)
            {
                grid.SaveSettings();
            }
        }

        /// <summary>
        /// Switches panel edit mode. It clears every toggle except the one for the chosen mode,
        /// sets the current grid's drag mode, press mode and action images, and shows the matching
        /// tip. editMode is written last.
        /// </summary>
        private void SetEditMode(EditMode mode)
        {
            // Example: in move mode the user presses Remove. SetEditMode(RemovePanel) sets the
            // guard, and clearing Move fires a nested SetEditMode(None), which returns here, so
            // the request for RemovePanel is not overwritten.
            if (isSwitchingMode)
            {
                return;
            }

            try
            {
                isSwitchingMode = true;

                // Each button except the one for mode is switched off. The button for mode keeps
                // whatever state the user gave it.
                if (mode != EditMode.AddPanel)
                {
                    btnPanelAdd.Active = false;
                }

                if (mode != EditMode.RemovePanel)
                {
                    btnPanelRemove.Active = false;
                }

                if (mode != EditMode.MovePanel)
                {
                    btnPanelMove.Active = false;
                }

                if (mode != EditMode.ResizePanel)
                {
                    btnPanelResize.Active = false;
                }

                if (mode != EditMode.EditPanel)
                {
                    btnPanelFilter.Active = false;
                }

                if (mode != EditMode.ViewPanel)
                {
                    btnPanelView.Active = false;
                }

                // Only add mode uses panel press mode and also sets a blank image for empty cells,
                // so clicks land on free cells too. Move and resize turn on drag, and all other
                // modes use button press without dragging.
                switch (mode)
                {
                    case EditMode.AddPanel:
                        GetCurrentGrid().SetEntityDragMode(DragMode.None);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Panel);
                        GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.add32.gif"));
                        GetCurrentGrid().SetBlankActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.addblank32.gif"));
                        editMessage.Text = Translator.GetString("Dashboard_PanelAdd_Tip");
                        SetEditMessage(editMessage);
                        break;

                    case EditMode.RemovePanel:
                        GetCurrentGrid().SetEntityDragMode(DragMode.None);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Button);
                        GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.remove32.gif"));
                        GetCurrentGrid().SetBlankActionImage(null, null);
                        editMessage.Text = Translator.GetString("Dashboard_PanelRemove_Tip");
                        SetEditMessage(editMessage);
                        break;

                    case EditMode.MovePanel:
                        GetCurrentGrid().SetEntityDragMode(DragMode.Move);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Button);
                        GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.vertical.gif"));
                        GetCurrentGrid().SetBlankActionImage(null, null);
                        editMessage.Text = Translator.GetString("Dashboard_PanelMove_Tip");
                        SetEditMessage(editMessage);
                        break;

                    case EditMode.ResizePanel:
                        GetCurrentGrid().SetEntityDragMode(DragMode.Resize);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Button);
                        GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.horizontal.gif"));
                        GetCurrentGrid().SetBlankActionImage(null, null);
                        editMessage.Text = Translator.GetString("Dashboard_PanelResize_Tip");
                        SetEditMessage(editMessage);
                        break;

                    case EditMode.EditPanel:
                        GetCurrentGrid().SetEntityDragMode(DragMode.None);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Button);
                        GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.filter32.gif"));
                        GetCurrentGrid().SetBlankActionImage(null, null);
                        editMessage.Text = Translator.GetString("Dashboard_PanelFilter_Tip");
                        SetEditMessage(editMessage);
                        break;

                    case EditMode.ViewPanel:
                        GetCurrentGrid().SetEntityDragMode(DragMode.None);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Button);
                        GetCurrentGrid().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(DataHelper.ProductNameAlternative + ".Images.view32.gif"));
                        GetCurrentGrid().SetBlankActionImage(null, null);
                        editMessage.Text = Translator.GetString("Dashboard_PanelView_Tip");
                        SetEditMessage(editMessage);
                        break;

                    // None restores plain panel behaviour with no action images, and shows the
                    // general edit tip.
                    case EditMode.None:
                        GetCurrentGrid().SetEntityDragMode(DragMode.None);
                        GetCurrentGrid().SetEntityPressMode(PressMode.Panel);
                        GetCurrentGrid().SetActionImage(null, null);
                        GetCurrentGrid().SetBlankActionImage(null, null);
                        editMessage.Text = Translator.GetString("Dashboard_EditMode_Tip");
                        SetEditMessage(editMessage);
                        break;
                }

                editMode = mode;
            }
            finally
            {
                // Cleared in finally, so an exception from a grid call cannot leave the guard set
                // and block all later mode changes.
                isSwitchingMode = false;
            }
        }

        /// <summary>
        /// Swaps the edit tab's message area the same way SetPanelsMessage does, destroying the old
        /// child first and falling back to the placeholder on null.
        /// </summary>
        private void SetEditMessage(Widget message)
        {
            algPanelsEditPanel.DestroyChild();

            if (message != null)
            {
                algPanelsEditPanel.Add(message);
                message.Show();
                return;
            }

            algPanelsEditPanel.Add(editPlaceholder);
            editPlaceholder.Show();
        }
        #endregion

        #endregion

        #endregion

        #region IAutoSaveablePage Members

        /// <summary>
        /// Only a class name is saved. No grid or page state goes into the auto-save record.
        /// </summary>
        public AutoSavePageState GetCurrentState()
        {
            return new AutoSavePageState
            {
                ClassName = DataHelper.ProductName + ".Dashboard.DashboardManager",
            };
        }

        public void SetCurrentState(AutoSavePageState state)
        {
        }
        #endregion

        #region Защищенные методы

        #region Методы управления панелями аналитики

        /// <summary>
        /// Asks for a new panel name, prefilled with the current one. Only OK stores the name and
        /// saves it, and any other response leaves the panel unchanged.
        /// </summary>
        private void RenamePanel(EntityPanel panel)
        {
            // Создадим диалог для редактирования параметров визуализатора.
            using (var dialog = new MessageEntry(Translator.GetString("Dashboard_PanelRename_Content"), null, Translator.GetString("Dashboard_PanelRename_Title"), null))
            {
                dialog.DialogControl.Icon = FormHelper.LoadLocalImage(DataHelper.ProductNameAlternative + @".Images.mini_chart_chart.gif").Pixbuf;

                // Установим имя визуализатора в качестве значения по умолчанию.
                dialog.Text = panel.ButtonSettings.Name;

                // Отобразим диалог редактирования атрибутов визуализатора.
                dialog.Buttons = MessageButtons.OkCancel;
                var response = dialog.Run();

                // Если пользователь нажал кнопку "ОК".
                if ((int)response != (int)ResponseType.Ok)
                {
                    return;
                }

                panel.ButtonSettings.Name = dialog.Text;
                panel.ButtonSettings.CommitChanges();
            }
        }

        /// <summary>
        /// Builds a panel for a report and query. It clamps the position into the current grid and
        /// either places the panel in the grid or only records the position in its settings.
        /// </summary>
        private EntityPanel CreatePanel(
          KeyValuePair<Type, object> report,
          DataQuery query,
          VisualizerSettingsCollection visualizerSettings,
          string title,
          bool addToGrid,
          int x,
          int y)
        {
            // Нормализуем позицию панели аналитики в пределах панели.
            x = Math.Max(x, 0);
            // Keeps x within 0 to Width - 1. Example: with a width of 5, x = 7 becomes 4 and x =
            // -2 becomes 0.
            x = Math.Min(x, GetCurrentGrid().Width - 1);

            // Нормализуем позицию панели аналитики в пределах панели.
            y = Math.Max(y, 0);
            // Keeps y within 0 to Height - 1. Example: with a height of 3, y = 9 becomes 2.
            y = Math.Min(y, GetCurrentGrid().Height - 1);

            // Добавим панель на панель.
            var panel = new EntityPanel(report.Key, report.Value, query, visualizerSettings, title)
            {
                Type = typeof(EntityPanel).Name,
            };

            // Устанавливаем позицию панели на панели.
            if (addToGrid)
            {
                GetCurrentGrid().AddEntity(panel, x, y);
            }
            else
            {
                // When not added to the grid, the clamped position is still stored, so the panel
                // can be placed later.
                panel.ButtonSettings.X = x;
                panel.ButtonSettings.Y = y;
            }
            return panel;
        }

        /// <summary>
        /// Creates the report, with the arguments passed as constructor parameters when they are an
        /// object array, and runs its filter dialog. It returns true only on OK. title is always
        /// assigned and query is replaced only on OK.
        /// </summary>
        private static bool RunReportFilter(Type reportType, object arguments, ref DataQuery query, out string title)
        {
            ReportQueryBase report;
            try
            {
                // Any arguments that are not an object array, including null, lead to the
                // parameterless constructor.
                report = arguments is object[]
                        ? (ReportQueryBase)Activator.CreateInstance(reportType, (object[])arguments)
                        : (ReportQueryBase)Activator.CreateInstance(reportType);
            }
            catch (System.Reflection.TargetInvocationException)
            {
                // TargetInvocationException means the report constructor itself threw. That is
                // treated like a cancel with an empty title, while other activation errors
                // propagate.
                title = string.Empty;
                return false;
            }

            // Запускаем фильтр запросов.
            using (var filter = new ReportFilter(report))
            {
                // An existing query prefills the filter for editing. A null query makes the filter
                // start from its own default.
                if (query != null)
                {
                    filter.SetDataQuery(query);
                }
                else
                {
                    filter.SetDataQuery();
                }

                var response = filter.Run();

                // Если пользователь нажал кнопку "ОК".
                var accepted = (int)response == (int)ResponseType.Ok;
                if (accepted)
                {
                    query = filter.GetDataQuery(false);
                }

                // The title is read even after cancel. Callers look at the return value before
                // using it.
                title = filter.Title;

                return accepted;
            }
        }

        /// <summary>
        /// Runs the visualizer dialog on the given settings and adds a refresh tab to each settings
        /// page that has a notebook. It returns true only when the dialog ends with OK.
        /// </summary>
        private bool RunVisualizerSettings(DataQueryResult queryResult, VisualizerSettingsCollection settings)
        {
            using (var dialog = new VisualizerSettingsDialog(queryResult, settings))
            {
                // Добавляем страницу для управления сквозной обновляемостью талбицы.
                autoRefreshPanels.Clear();
                // Pages without a notebook widget get no refresh tab and no entry in
                // autoRefreshPanels.
                foreach (var settingsPage in dialog.SettingsPages)
                {
                    var notebook = settingsPage.NotebookWidget;

                    // Страница ещё готова к отображению на таб-панели.
                    if (notebook != null)
                    {
                        // Страница настроек сквозной обновляемости.
                        var autoRefreshPanel = new AutoRefreshPanel();
                        // The refresh panel starts from the page's current custom refresh flag and
                        // interval, so reopening the dialog shows the saved values.
                        autoRefreshPanel.SetAutoRefreshState(settingsPage.CurrentSettings.UseCustomAutoRefresh);
                        autoRefreshPanel.SelectInterval(settingsPage.CurrentSettings.CustomAutoRefreshInterval);
                        autoRefreshPanel.Show();

                        // Eventbox для отключения чувствительности элементов.
                        var eventBox = new EventBox();
                        // The panel is wrapped in an EventBox, and that box is what gets appended
                        // to the notebook.
                        eventBox.Add(autoRefreshPanel);
                        eventBox.Show();

                        // Dictionary.Add throws on a duplicate key, which is why the map is
                        // cleared before each dialog run.
                        autoRefreshPanels.Add(settingsPage, autoRefreshPanel);

                        // Добавляем страницу в нотебук.
                        notebook.AppendPage(eventBox, VisualizerSettingsPageBase.CreateNewTabLabel(Translator.GetString("Dashboard_Refresh_Button")));
                        // The subscription lets the page's own save step pull the refresh values
                        // from the matching panel.
                        settingsPage.SavingSettings += OnSavingSettings;
                    }
                }

                // Запускаем диалог.
                var response = dialog.Run();

                // Any response other than OK, including closing the window, returns false, and
                // callers then keep the old settings.
                return (int)response == (int)ResponseType.Ok;
            }
        }

        /// <summary>
        /// Runs when a settings page saves. It copies the refresh panel's enabled flag and selected
        /// interval into that page's current settings, looking the panel up in autoRefreshPanels.
        /// </summary>
        private void OnSavingSettings(object sender, EventArgs args)
        {
            var settingsPage = (VisualizerSettingsPageBase)sender;

            // Установка власных значений сквозной обновляемости.
            if (autoRefreshPanels[settingsPage] == null)
            {
                return;
            }
            settingsPage.CurrentSettings.UseCustomAutoRefresh = autoRefreshPanels[settingsPage].IsAutoRefreshEnabled();
            settingsPage.CurrentSettings.CustomAutoRefreshInterval = autoRefreshPanels[settingsPage].GetSelectedInterval();
        }
        #endregion
        #endregion
    }
}
