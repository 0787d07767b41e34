/*
 * Shows restaurant order numbers on a full-screen board in two rounded panels, one for orders
 * being prepared and one for orders that are ready, over a configurable background and optional
 * decorative images. The constructor reads every setting from the client screen add-in, builds the
 * themed child widgets, loads the orders once and starts a background thread. That thread compares
 * fresh last-update markers with stored snapshots about once a second. When they differ, it
 * rebuilds the number lists under locks and asks the GLib main loop to redraw, and OnDraw then
 * releases the thread through a wait handle. Size allocation picks a horizontal or vertical layout
 * from the aspect ratio and skips sizes it has already laid out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cairo;
using Gdk;
using GLib;
using Gtk;
using PointD = Warehouse.Business.Geometry.PointD;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Warehouse.AdvancedOperations.ClientScreen;
using Warehouse.AdvancedOperations.ClientScreen.Themes;
using Color = Cairo.Color;
using Rectangle = Gdk.Rectangle;
using Thread = System.Threading.Thread;

internal sealed partial class OrderStatusBoard : LayoutBase
{
    private readonly Color m_BackColor;
    private readonly Pixbuf m_BackImage;
    private readonly ResizeableImage m_AddImage;
    private readonly ResizeableImage m_CentralImage;
    private readonly ResizeableImage m_BottomImage;
    private readonly RoundedBackground m_PreparingBackground;
    private readonly TextMessage m_PreparingLabel;
    private readonly OrderGridView m_PreparingNumbers;
    private readonly RoundedBackground m_ReadyBackground;
    private readonly TextMessage m_ReadyLabel;
    private readonly OrderGridView m_ReadyNumbers;
    private readonly OrderGridView m_ReadyHighlighted;
    /// <summary>
    /// Top-left position where the background pixbuf is painted, recomputed in OnSizeAllocated.
    /// </summary>
    private PointD m_BackgroundPoint;
    /// <summary>
    /// The m_Has* flags are set by the layout methods and decide what OnDraw paints.
    /// </summary>
    private bool m_HasBackground;
    private bool m_HasBottomImage;
    private bool m_HasCenterImage;
    private bool m_HasTopImage;
    /// <summary>
    /// Last allocation size that was laid out, so a repeated allocation of the same size does no
    /// layout work.
    /// </summary>
    private int m_LastHeight;
    private int m_LastWidth;
    /// <summary>
    /// Preparing order numbers, oldest activity first; rebuilt by InitializeFilters while locked on
    /// the list itself.
    /// </summary>
    private readonly List<long> m_PreparingList = new List<long>();
    /// <summary>
    /// Ready order numbers, newest activity first. The first entry goes to the enlarged highlighted
    /// grid and the rest go to m_ReadyNumbers.
    /// </summary>
    private readonly List<long> m_ReadyList = new List<long>();
    /// <summary>
    /// A tag id above zero keeps only orders whose partner, user or location has that tag; zero or
    /// below turns that filter off.
    /// </summary>
    private readonly long m_TagFilterPartnerId;
    private readonly long m_TagFilterUserId;
    private readonly long m_TagFilterLocationId;
    private readonly bool m_ShowFinishedOrdersToo;
    /// <summary>
    /// How many minutes back from now finished sales are loaded; used only when
    /// m_ShowFinishedOrdersToo is set.
    /// </summary>
    private readonly int m_FinishedOrdersMaxAge;
    private Thread m_ChangeCheckThread;
    private List<RestaurantOrder> m_OrderList;
    /// <summary>
    /// Held by the polling thread while it reloads.
    /// </summary>
    private readonly object m_SyncObject = new object();
    /// <summary>
    /// Shared by OnDraw and InitializeFilters so the grids are never painted while their numbers
    /// are being reloaded.
    /// </summary>
    private readonly object m_DrawSyncObject = new object();
    /// <summary>
    /// Reset by the poller before it queues a redraw and set at the end of OnDraw, so the poller
    /// waits for the paint for up to a second.
    /// </summary>
    private readonly ManualResetEvent m_WaitHandle = new ManualResetEvent(false);
    /// <summary>
    /// Exit flag for the polling loop, set by Dispose.
    /// </summary>
    private bool m_BreakThread;
    /// <summary>
    /// Raised when a redraw is queued and cleared by each paint, so a pending idle callback skips
    /// QueueDraw when a paint has already happened.
    /// </summary>
    private bool m_DoRedraw;
    /// <summary>
    /// Markers captured at the last reload; the poller compares fresh markers against these to
    /// decide whether to reload.
    /// </summary>
    private ObjectsContainer<DateTime, long> m_Filter1;
    private ObjectsContainer<DateTime, long> m_Filter2;

    public OrderStatusBoard() : base(false)
    {
        // Every visual and filter setting is read once here, mostly into readonly fields.
        var agent = ClientScreenConfig.Addin;
        m_BackColor = agent.GetBackgroundColor();
        m_BackImage = agent.GetBackgroundImage();
        m_AddImage = agent.GetUpperImage(this);
        m_CentralImage = agent.GetCentralImage(this);
        m_BottomImage = agent.GetLowerImage(this);

        // The cast gives both branches of the conditional a common type; the preparing and ready
        // panels use separate theme families.
        var pTheme = agent.LightMode == ClientScreenLightMode.Light ? (OrderGridTheme) OrderGridPreparingLightTheme.Instance : OrderGridPreparingDarkTheme.Instance;
        m_PreparingBackground = new RoundedBackground(this) {Color = pTheme.BackgroundBorderColor};
        // The label uses the custom text unless that text is null, empty or whitespace, in which
        // case it falls back to the translated default.
        m_PreparingLabel = new TextMessage(this) 
        {
            Foreground = pTheme.BackgroundTextColor, 
            HorizontalAlignment = HorizontalAlignment.Center, 
            Text = string.IsNullOrWhiteSpace(agent.CustomPreparingLabel) ? Translator.GetString("Preparing", StringResolver.ResolveString(-1290928453)) : agent.CustomPreparingLabel,
            Markup = { Bold = true }
        };
        m_PreparingNumbers = new OrderGridView(this, agent.FontSize) {Theme = pTheme};

        var rTheme = agent.LightMode == ClientScreenLightMode.Light ? (OrderGridTheme) OrderGridReadyLightTheme.Instance : OrderGridReadyDarkTheme.Instance;
        m_ReadyBackground = new RoundedBackground(this) {Color = rTheme.BackgroundBorderColor};
        m_ReadyLabel = new TextMessage(this)
        {
            Foreground = rTheme.BackgroundTextColor, 
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = string.IsNullOrWhiteSpace(agent.CustomReadyLabel) ? Translator.GetString("Ready", StringResolver.ResolveString(-1290928453)) : agent.CustomReadyLabel,
            Markup = { Bold = true }
        };
        m_ReadyNumbers = new OrderGridView(this, agent.FontSize) {Theme = rTheme};
        // Shows only the most recent ready order, at twice the font size.
        m_ReadyHighlighted = new OrderGridView(this, agent.FontSize * 2) {Theme = rTheme, ItemHeightSnap = true};

        m_TagFilterPartnerId = agent.SelectedPartnerTagId;
        m_TagFilterUserId = agent.SelectedUserTagId;
        m_TagFilterLocationId = agent.SelectedLocationTagId;
        m_ShowFinishedOrdersToo = agent.ShowFinishedOrdersToo;
        m_FinishedOrdersMaxAge = agent.FinishedOrdersMaxAge;

        // Runs before the thread starts, so the poller has baseline markers and the lists are
        // filled before the first paint.
        InitializeFilters();
        m_ChangeCheckThread = new Thread(ChangesCheckMethod) {Name = nameof(OrderStatusBoard) + " changes"};
        m_ChangeCheckThread.Start();

        // Records usage events once per board: the theme, and each image slot that differs from
        // its default.
        BusinessDomain.FeedbackProvider.TrackEvent("OrderGrid", agent.LightMode == ClientScreenLightMode.Light ? "LightThemeUsed" : "DarkThemeUsed");
        if (agent.BackgroundColor != CustomizableImageState.Default || agent.BackgroundImage != CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("OrderGrid", "BackgroundImageUsed");
        }
        if (agent.UpperImage != CustomizableImageState.None)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("OrderGrid", agent.UpperImage == CustomizableImageState.Custom ? "UpperImageUsed" : "UpperTextUsed");
        }
        if (agent.CentralImage != CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("OrderGrid", agent.CentralImage == CustomizableImageState.Custom ? "CentralImageUsed" : "CentralTextUsed");
        }
        if (agent.LowerImage != CustomizableImageState.Default)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("OrderGrid", agent.LowerImage == CustomizableImageState.Custom ? "LowerImageUsed" : "LowerTextUsed");
        }
    }

    protected override void OnSizeRequested(ref Requisition requisition)
    {
        base.OnSizeRequested(ref requisition);
        // Both rounded backgrounds see the requisition after the base request.
        m_PreparingBackground.OnSizeRequested(ref requisition);
        m_ReadyBackground.OnSizeRequested(ref requisition);
    }

    protected override void OnSizeAllocated(Rectangle allocation)
    {
        base.OnSizeAllocated(allocation);
        
        // Allocations smaller than 200x100 are ignored and the previous layout is kept, because
        // the layouts subtract fixed pixel paddings such as 60 and 92.
        if (allocation.Width < 200 || allocation.Height < 100)
            return;
        if (allocation.Width == m_LastWidth && allocation.Height == m_LastHeight)
            return;
        m_LastWidth = allocation.Width;
        m_LastHeight = allocation.Height;

        if (m_BackImage != null)
        {
            // When the widget is smaller than the image in both dimensions, the image is centred
            // with negative offsets. For example, an 800x600 allocation with a 1024x768 image
            // gives (-112, -84). Otherwise the image is pinned to the left, with its bottom edge
            // on the widget's bottom.
            if (allocation.Width < m_BackImage.Width && allocation.Height < m_BackImage.Height)
            {
                m_BackgroundPoint.X = (allocation.Width - m_BackImage.Width) / 2;
                m_BackgroundPoint.Y = (allocation.Height - m_BackImage.Height) / 2;
            }
            else
            {
                m_BackgroundPoint.X = 0;
                m_BackgroundPoint.Y = allocation.Height - m_BackImage.Height;
            }
            m_HasBackground = true;
        }

        // Portrait allocations stack the panels vertically; square or landscape ones place them
        // side by side.
        if (allocation.Width < allocation.Height)
        {
            OnSizeAllocatedVerticalFormat(allocation);
        }
        else
        {
            OnSizeAllocatedHorizontalFormat(allocation);
        }
    }
    private void OnSizeAllocatedHorizontalFormat(Rectangle allocation)
    {
        //PASO 1: definimos el tamaño de las imagenes
        int eachContentWidth = allocation.Width / 3;
        // Three equal columns: images on the left, preparing in the middle, ready on the right. At
        // width 1200 each column is 400, preparing starts at 400 and ready at 800. An image is
        // shown only if its column minus 60 of padding, and the height minus two 92-pixel strips,
        // leave more than 10.
        var readyAreaX = 2 * eachContentWidth;
        var labelAreaX = eachContentWidth;
        m_HasCenterImage = m_CentralImage != null && (eachContentWidth - 60 > 10 && allocation.Height - 92 - 92 > 10);
        m_HasBottomImage = m_BottomImage != null && (eachContentWidth - 60 > 10 && allocation.Height > 184);
        m_HasTopImage = m_AddImage != null && (eachContentWidth - 60 > 10 && allocation.Height > 184);

        // With no image to show, the board splits into two halves, with preparing at 0 and ready
        // at half the width.
        if (!m_HasBottomImage && !m_HasCenterImage && !m_HasTopImage)
        {
            eachContentWidth = allocation.Width/2;
            readyAreaX = eachContentWidth;
            labelAreaX = 0;
        }

        // The horizontal margin scales at 5 per 1024 pixels of width, capped at 5. The vertical
        // margin scales at 5 per 768 pixels of height, uncapped.
        int marginX = Math.Min(5, allocation.Width * 5 / 1024);
        int marginY = allocation.Height * 5 / 768;

        //PASO 2: definimos los límites de las cajas
    	var area = new RectangleD(allocation.X + marginX + readyAreaX, allocation.Y + marginY, eachContentWidth - 2 * marginX, allocation.Height - 2 * marginY);
    	m_ReadyBackground.Allocation = area;
        
        // At a height of 768 this gives an inner vertical margin of 10 and a header 60 high.
        int innerMarginX = Math.Min(20, allocation.Width * 20 / 1024);
        int innerMarginY = allocation.Height * 10 / 768;
        int headerHeight = allocation.Height * 60 / 768;
        area.Inflate(-innerMarginX, -innerMarginY);
    	// As used here, each CutFromTop takes a strip off the top of area. The order stacks the
    	// label, a gap, a highlighted strip a quarter of the remaining height, another gap, then
    	// the rest for the numbers.
    	m_ReadyLabel.Allocation = area.CutFromTop(headerHeight);
        area.CutFromTop(innerMarginY);
    	m_ReadyHighlighted.Allocation = area.CutFromTop(area.Height/4d);
        area.CutFromTop(innerMarginY);
        m_ReadyNumbers.Allocation = area;

    	area = new RectangleD(allocation.X + marginX + labelAreaX, allocation.Y + marginY, eachContentWidth - 2 * marginX, allocation.Height - 2 * marginY);
    	m_PreparingBackground.Allocation = area;
        
    	area.Inflate(-innerMarginX, -innerMarginY);
    	m_PreparingLabel.Allocation = area.CutFromTop(headerHeight);
        area.CutFromTop(innerMarginY);
    	m_PreparingNumbers.Allocation = area;

        // Offset of the preparing panel's inner left edge from the widget's left edge. The images
        // span from 30 to barX - 30.
        int barX = (int)area.X - allocation.X;
        if (m_HasCenterImage)
        {
            // The central image fills the height between the 92-pixel top and bottom strips. At
            // height 768 it is 584 high and starts at y 92.
            int height = allocation.Height - 92 - 92;
            m_CentralImage.Allocation = new RectangleD(30, (allocation.Height - height) / 2, barX - 60, height);
        }

        if (m_HasBottomImage)
        {
            m_BottomImage.Allocation = new RectangleD(30, allocation.Height - 92, barX - 60, 92);
        }

        if (m_HasTopImage)
        {
            m_AddImage.Allocation = new RectangleD(30, 0, barX - 60, 92);
        }
    }
    private void OnSizeAllocatedVerticalFormat(Rectangle allocation)
    {
        //PASO 1: definimos el tamaño de las imagenes
        int marginX = allocation.Width * 15 / 768;
        // Heights are proportions per 1024: a top band of 213 for the central image and a bottom
        // band of 137 for the lower and upper images, with the ready and preparing panels between
        // them. At 768x1024 the central image is 127 high and sits at y 43.
        int readyAreaY = allocation.Height * 213 / 1024;
        int contentHeight = allocation.Height * 137 / 1024;
        int width = allocation.Width - 60;
        int height = allocation.Height * 127 / 1024;
        if (m_CentralImage != null)
        {
            if (width > 10 && height > 10)
            {
                m_CentralImage.Allocation = new RectangleD(30, (readyAreaY - height) / 2, width, height);
                m_HasCenterImage = true;
            }
            else
            {
                m_HasCenterImage = false;
            }
        }

        // Bottom-band images are 87 per 1024 high and centred in the band. When both are present,
        // each takes half the width, lower on the left and upper on the right.
        height = allocation.Height * 87 / 1024;
        if (width > 10 && height > 10)
        {
            if (m_BottomImage != null && m_AddImage != null)
            {
                width = (allocation.Width / 2) - 60;
                m_BottomImage.Allocation = new RectangleD(30, allocation.Height - contentHeight + (contentHeight - height) / 2, width, height);
                m_HasBottomImage = true;
                m_AddImage.Allocation = new RectangleD(allocation.Width / 2 + 30, allocation.Height - contentHeight + (contentHeight - height) / 2, width, height);
                m_HasTopImage = true;
            }
            else if (m_BottomImage != null)
            {
                m_BottomImage.Allocation = new RectangleD(30, allocation.Height - contentHeight + (contentHeight - height) / 2, width, height);
                m_HasBottomImage = true;
            }
            else if (m_AddImage != null)
            {
                m_AddImage.Allocation = new RectangleD(30, allocation.Height - contentHeight + (contentHeight - height) / 2, width, height);
                m_HasTopImage = true;
            }
        }
        else
        {
            if (m_BottomImage != null)
            {
                m_HasBottomImage = false;
            }
            if (m_AddImage != null)
            {
                m_HasTopImage = false;
            }
        }

        //PASO 2: definimos los límites de las cajas
        int marginY = allocation.Height * 5 / 768;
        // The space between the bands is split in half. At height 1024 each half is (1024 - 213 -
        // 137) / 2 = 337, and the ready panel loses 2 * 6 of it to margins, giving 325.
        var area = new RectangleD(allocation.X + marginX, allocation.Y + readyAreaY + marginY, allocation.Width - 2 * marginX,
                                  (allocation.Height - readyAreaY - contentHeight)/2 - 2*marginY);
        m_ReadyBackground.Allocation = area;

        int innerMarginX = Math.Min(20, allocation.Width * 20 / 1024);
        int innerMarginY = allocation.Height * 10 / 768;
        // The header here is 40 per 768 of height, compared with 60 in the horizontal layout.
        int headerHeight = allocation.Height * 40 / 768;
        area.Inflate(-innerMarginX, -innerMarginY);
        m_ReadyLabel.Allocation = area.CutFromTop(headerHeight);
        area.CutFromTop(innerMarginY);
        m_ReadyHighlighted.Allocation = area.CutFromTop(area.Height / 4d);
        area.CutFromTop(innerMarginY);
        m_ReadyNumbers.Allocation = area;

        // The preparing panel starts one vertical margin below the ready panel and takes the full
        // half height.
        area = new RectangleD(allocation.X + marginX, m_ReadyBackground.Allocation.Bottom + marginY, allocation.Width - 2*marginX, (allocation.Height - readyAreaY - contentHeight) / 2);
    	m_PreparingBackground.Allocation = area;
        
    	area.Inflate(-innerMarginX, -innerMarginY);
    	m_PreparingLabel.Allocation = area.CutFromTop(headerHeight);
        area.CutFromTop(innerMarginY);
    	m_PreparingNumbers.Allocation = area;
    }

    protected override void OnDraw(CustomDrawContext ctx)
    {
        // Painted back to front: the fill colour, the optional background image, the decorative
        // images, then the panels.
        ctx.SetColor(m_BackColor);
        Rectangle allocation = Allocation;
        allocation.Inflate(allocation.X, allocation.Y);
        ctx.Rectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height);
        ctx.Fill();

        if (m_HasBackground)
        {
            ctx.SetSourcePixbuf(m_BackImage, m_BackgroundPoint.X, m_BackgroundPoint.Y);
            ctx.Paint();
        }

        if (m_HasTopImage)
            m_AddImage.OnDraw(ctx);
        if (m_HasCenterImage)
            m_CentralImage.OnDraw(ctx);
        if (m_HasBottomImage)
            m_BottomImage.OnDraw(ctx);
        // The panels are drawn under the same lock that InitializeFilters holds while it reloads
        // their numbers.
        lock (m_DrawSyncObject)
        {
            m_PreparingBackground.OnDraw(ctx);
            m_PreparingLabel.OnDraw(ctx);
            m_PreparingNumbers.OnDraw(ctx);
            m_ReadyBackground.OnDraw(ctx);
            m_ReadyLabel.OnDraw(ctx);
            m_ReadyHighlighted.OnDraw(ctx);
            m_ReadyNumbers.OnDraw(ctx);
        }

        // Marks the redraw as done and wakes the polling thread waiting in ChangesCheckMethod.
        m_DoRedraw = false;
        m_WaitHandle.Set();
    }

    private void InitializeFilters()
    {
        // The markers are captured before the orders are queried, so a change landing between the
        // two still differs from the snapshot and causes another reload.
        m_Filter1 = GetFilter1(Array.Empty<long>());
        m_Filter2 = GetFilter2(Array.Empty<long>());

        lock (m_DrawSyncObject)
        {
            m_OrderList = RestaurantOrder.Get().ToList();

            // Sales from the last m_FinishedOrdersMaxAge minutes (for 30, since now minus 30
            // minutes) have their details loaded. They are then cloned into restaurant orders so
            // they go through the same classification.
            if (m_ShowFinishedOrdersToo)
            {
                //Finished orders
                var date = BusinessDomain.Now.AddMinutes(-m_FinishedOrdersMaxAge);
                var filter = 
                    new DataFilter
                    {
                        Values = new object[] {date, null, Warehouse.Business.Reporting.FilterDateRange.DateRanges.None}, 
                        FilteredFields = new DbField[] { DataField.OperationTimeStamp }, 
                        Logic = DataFilterLogic.Between
                    };
                var finishedOrders = Sale.GetAll(new DataQuery(filter),
                                                                 OperationType.Any, OperationDocumentState.Any);
                foreach (Sale sale in finishedOrders)
                    sale.LoadDetails(false);

                m_OrderList.AddRange(finishedOrders.Select(o => o.Clone<RestaurantOrder, RestaurantOrderDetail>()));
            }
            var preparingOrders = new List<ObjectsContainer<long, DateTime>>();
            var readyOrders = new List<ObjectsContainer<long, DateTime>>();
            // Orders without details are skipped. The ordering by earliest detail creation only
            // breaks ties, because the final lists are re-sorted by CalcDate with LINQ's stable
            // sort.
            foreach (var order in m_OrderList.Where(o => o.Details.Count > 0).OrderBy(o => o.Details.Min(d => d.CreatedAt)))
            {
                // Each tag filter that is active drops orders whose entity lacks the tag.
                if (m_TagFilterPartnerId > 0 && !PartnersTag.ConnectionCache.CheckIfAssigned(order.PartnerId, m_TagFilterPartnerId))
                    continue;
                if (m_TagFilterUserId > 0 && !UsersTag.ConnectionCache.CheckIfAssigned(order.UserId, m_TagFilterUserId))
                    continue;
                if (m_TagFilterLocationId > 0 && !LocationsTag.ConnectionCache.CheckIfAssigned(order.LocationId, m_TagFilterLocationId, TagConnectionType.Assigned))
                    continue;

                order.LoadAllProperties();
                // Sales show their restaurant order number property when it has a value;
                // otherwise, and for every other type, the order id is shown.
                long id = order.Id;
                if (order.OperationType == OperationType.Sale)
                {
                    var orderNumber = order.GetIntPropertyValue(PropertyKeys.RestaurantOrderNumber);
                    id = orderNumber ?? id;
                }

                // Details are scanned in order and the first match ends the scan. An added deliver
                // time hides the order, an added prepare time makes it ready, and an order with
                // neither stays in preparing.
                var prepared = false;
                var partiallyDelivered = false;
                foreach (var orderDetail in order.Details)
                {
                    if (orderDetail.Properties.Any(p => p.Key == PropertyKeys.RestaurantOrderDeliverTime && p.Status == OperationProperty.StatusType.Added))
                    {
                        prepared = true;
                        break;
                    }
                    if (orderDetail.Properties.FirstOrDefault(p => p.Key == PropertyKeys.RestaurantOrderPrepareTime && p.Status == OperationProperty.StatusType.Added) != null)
                    {
                        partiallyDelivered = true;
                        break;
                    }
                }

                if (prepared)
                    continue;
                if (partiallyDelivered)
                    readyOrders.Add(new ObjectsContainer<long, DateTime>(id, CalcDate(order)));
                else
                    preparingOrders.Add(new ObjectsContainer<long, DateTime>(id, CalcDate(order)));
            }

            // Preparing is sorted ascending by latest activity, so the oldest comes first.
            lock (m_PreparingList)
            {
                m_PreparingList.Clear();
                m_PreparingList.AddRange(preparingOrders.OrderBy(o => o.Value2).Select(o => o.Value1));
                m_PreparingNumbers.LoadNumbers(m_PreparingList);
            }

            lock (m_ReadyList)
            {
                // The previous top ready number is -1 when the list is empty. If the top changes,
                // for example from [15] to [17, 15], then 17 is highlighted and 15 moves to the
                // ready grid.
                var previousRecentOrder = m_ReadyList.Count > 0 ? m_ReadyList[0] : -1;
                m_ReadyList.Clear();
                m_ReadyList.AddRange(readyOrders.OrderByDescending(o => o.Value2).Select(o => o.Value1));
                m_ReadyHighlighted.LoadNumbers(m_ReadyList.Take(1));
                if (m_ReadyList.Count > 0 && previousRecentOrder != m_ReadyList[0])
                {
                    m_ReadyHighlighted.Items[0].Highlight(true);
                }
                m_ReadyNumbers.LoadNumbers(m_ReadyList.Skip(1));
            }
        }
    }
    /// <summary>
    /// Returns the latest of the order timestamp, each detail timestamp and each detail property
    /// timestamp.
    /// </summary>
    static DateTime CalcDate(RestaurantOrder order)
    {
        var latestDate = order.TimeStamp;
        foreach (RestaurantOrderDetail detail in order.Details)
        {
            foreach (var property in detail.Properties)
            {
                if (latestDate < property.Timestamp)
                    latestDate = property.Timestamp;
            }

            if (latestDate < detail.TimeStamp)
            {
                latestDate = detail.TimeStamp;
            }
        }
        return latestDate;
    }

    private void ChangesCheckMethod()
    {
        while (!m_BreakThread)
        {
            // Until a saved user is logged in, the loop only waits in 100 ms steps.
            if (BusinessDomain.LoggedInUser?.IsSaved != true)
            {
                Thread.Sleep(100);
                continue;
            }

            var start = DateTime.Now;
            try
            {
                // The property markers are checked only when the operation markers have not
                // changed.
                bool doRefresh = Operation.CheckChangeOccurred(GetFilter1(Array.Empty<long>()), m_Filter1);
                if (!doRefresh && Operation.CheckChangeOccurred(GetFilter2(Array.Empty<long>()), m_Filter2))
                {
                    doRefresh = true;
                }

                if (doRefresh)
                {
                    lock (m_SyncObject)
                        InitializeFilters();
                }

                // The handle is reset before the redraw is queued, so the WaitOne below waits for
                // the paint this iteration asked for, for up to one second.
                m_WaitHandle.Reset();
                SendQueueDraw();
                m_WaitHandle.WaitOne(1000);
            }
            catch (DbConnectionLostException)
            {
                // A lost database connection skips to the next iteration; the finally block still
                // runs its waits first.
                continue;
            }
            finally
            {
                // Each iteration sleeps at least 100 ms and is padded to about one second. For
                // example, if 300 ms have elapsed after the sleep, it sleeps 700 ms more.
                Thread.Sleep(100);
                TimeSpan elapsed = DateTime.Now - start;
                if (elapsed.TotalSeconds < 1)
                    Thread.Sleep(1000 - (int)elapsed.TotalMilliseconds);
            }
        }
    }
    /// <summary>
    /// Called from the polling thread; Idle.Add runs Redraw on the GLib main loop, where QueueDraw
    /// is issued.
    /// </summary>
    private void SendQueueDraw()
    {
        m_DoRedraw = true;
        Idle.Add(Redraw);
    }
    /// <summary>
    /// Only sets the exit flag: the thread is not joined and leaves the loop after its current
    /// waits.
    /// </summary>
    public override void Dispose()
    {
        if (m_ChangeCheckThread != null)
        {
            m_BreakThread = true;
            m_ChangeCheckThread = null;
        }
        base.Dispose();
    }

    /// <summary>
    /// Last-update marker for restaurant order operations, and for sales too when finished orders
    /// are shown; an empty id array is always passed here.
    /// </summary>
    private ObjectsContainer<DateTime, long> GetFilter1(long[] ids)
    {
        return Operation.GetLastUpdate(
            m_ShowFinishedOrdersToo
                ? new [] {OperationType.RestaurantOrder, OperationType.Sale}
                : new [] {OperationType.RestaurantOrder}, ids, null);
    }
    /// <summary>
    /// The same marker for operation properties, limited to the three keys that drive numbering and
    /// classification.
    /// </summary>
    private ObjectsContainer<DateTime, long> GetFilter2(long[] ids)
    {
        return OperationProperty.GetLastUpdate(
            m_ShowFinishedOrdersToo 
                ? new [] {OperationType.RestaurantOrder, OperationType.Sale}
                : new [] {OperationType.RestaurantOrder}, ids, null,
            new[] {PropertyKeys.RestaurantOrderNumber, PropertyKeys.RestaurantOrderPrepareTime, PropertyKeys.RestaurantOrderDeliverTime});
    }
    /// <summary>
    /// Returning false removes the idle source after one run.
    /// </summary>
    private bool Redraw()
    {
        if (m_DoRedraw)
            QueueDraw();
        return false;
    }
}
