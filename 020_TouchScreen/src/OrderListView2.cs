/*
 * Builds a scrollable touch panel of restaurant order buttons plus a checkout button, all laid out
 * once in the constructor, and re-raises button presses as two events. With grouping on, each user
 * who owns orders gets a table row: name and order total on the left, that user's order buttons on
 * the right, and horizontal dividers between rows. The checkout button goes in the logged-in
 * user's row, or in an extra row for that user if they own no orders. Without grouping, all orders
 * and the checkout button share one wrapping panel. Subscribers attach through the Add and Remove
 * methods, and the private press handlers invoke whatever handlers are attached at press time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;

internal sealed class OrderListView2 : CustomDrawScrollView
{
    /// <summary>
    /// Multicast handler list changed only through AddOrderSelected and RemoveOrderSelected; it is
    /// null while nobody is subscribed.
    /// </summary>
    private EventHandler<RestaurantOrderEventArgs> orderSelected;

    private EventHandler checkoutRequested;

    public OrderListView2(object parent, List<RestaurantOrder> orders, bool groupByUser, ButtonTheme theme)
        : base(parent)
    {
        CustomDrawTable customDrawTable = new CustomDrawTable(this);
        if (groupByUser)
        {
            int row = 0;
            bool newOrderButtonAdded = false;
            // Groups orders by UserId and resolves each key through the user cache. Groups whose
            // user is not found are dropped, so those orders get no buttons. The remaining groups
            // are sorted by user name.
            foreach (var userOrders in from order in orders
                                 group order by order.UserId into userGroup
                                 select new Warehouse.Data.ObjectsContainer<User, IEnumerable<RestaurantOrder>>(User.Cache.GetById(userGroup.Key), userGroup) into container
                                 where container.Value1 != null
                                 orderby container.Value1.Name
                                 select container)
            {
                // A divider takes a table row of its own, and then the user takes the next row.
                // For two users, the first uses row 0, the divider row 1 and the second user row
                // 2, which leaves row at 3.
                if (row > 0)
                {
                    CustomDrawDivider customDrawDivider = new CustomDrawDivider(customDrawTable)
                    {
                        Packing = 
                        {
                            X = 0,
                            Width = 2
                        }
                    };
                    customDrawDivider.Packing.Y = row++;
                    customDrawDivider.Packing.Height = 1;
                    customDrawDivider.Packing.ExpandWidth = true;
                    customDrawDivider.Packing.PaddingVertical = 10;
                    customDrawDivider.IsHorizontal = true;
                }
                // Column 0 stacks the user's name and order total vertically. It shares its row
                // number with the panel in column 1, and only that panel advances row.
                CustomDrawableContainer customDrawableContainer = new CustomDrawableContainer(customDrawTable)
                {
                    Packing = 
                    {
                        X = 0,
                        Width = 1,
                        Y = row,
                        Height = 1
                    },
                    Options = 
                    {
                        IsVertical = true
                    }
                };
                CustomDrawLabel customDrawLabel = new CustomDrawLabel(customDrawableContainer)
                {
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                customDrawLabel.Markup = new PangoStyle
                {
                    Bold = true,
                    Size = PangoStyle.TextSize.Huge,
                    Text = userOrders.Value1.Name
                };
                customDrawLabel.FitTextSize = false;
                CustomDrawLabel ordersTotalLabel = new CustomDrawLabel(customDrawableContainer)
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    FitTextSize = false
                };
                CustomDrawOverflowPanel customDrawOverflowPanel = new CustomDrawOverflowPanel(customDrawTable)
                {
                    Options = 
                    {
                        Spacing = 10.0
                    },
                    Packing = 
                    {
                        X = 1,
                        Width = 1,
                        Y = row++,
                        Height = 1,
                        ExpandWidth = true,
                        PaddingVertical = 10,
                        PaddingLeft = 10
                    }
                };
                // Summed while the buttons are created and written into the total label after the
                // loop, because the label exists before its value is known.
                double ordersTotal = 0.0;
                foreach (RestaurantOrder order in userOrders.Value2)
                {
                    RestaurantOrderButton orderButton = new RestaurantOrderButton(customDrawOverflowPanel, order);
                    orderButton.Theme = theme;
                    orderButton.OnPressed(OnOrderButtonPressed);
                    ordersTotal += order.TotalPlusVAT;
                }
                // The translated format string receives the total, formatted as a sale price in
                // the current currency, as its only argument.
                ordersTotalLabel.Markup = new PangoStyle
                {
                    Text = string.Format(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56736052)), Currency.ToString(ordersTotal, PriceType.Sale))
                };
                // The logged-in user's group is matched by user id, and the checkout button is
                // added once, after that user's own order buttons.
                if (!newOrderButtonAdded && BusinessDomain.LoggedInUser.Id == userOrders.Value1.Id)
                {
                    new PaddedImageButton(customDrawOverflowPanel)
                    {
                        Theme = theme
                    }.OnPressed(OnCheckoutButtonPressed);
                    newOrderButtonAdded = true;
                }
            }
            // When the logged-in user had orders, the layout is complete. Otherwise the code below
            // adds a row for that user holding only the checkout button, so checkout stays
            // reachable even when the user has no orders.
            if (newOrderButtonAdded)
            {
                return;
            }
            // A divider separates this extra row only from earlier rows; with no grouped users,
            // the extra row starts at row 0 with no divider.
            if (row > 0)
            {
                CustomDrawDivider ownRowDivider = new CustomDrawDivider(customDrawTable)
                {
                    Packing = 
                    {
                        X = 0,
                        Width = 2
                    }
                };
                ownRowDivider.Packing.Y = row++;
                ownRowDivider.Packing.Height = 1;
                ownRowDivider.Packing.ExpandWidth = true;
                ownRowDivider.Packing.PaddingVertical = 10;
                ownRowDivider.IsHorizontal = true;
            }
            CustomDrawLabel ownNameLabel = new CustomDrawLabel(customDrawTable)
            {
                Packing = 
                {
                    X = 0,
                    Width = 1,
                    Y = row,
                    Height = 1,
                    PaddingVertical = 10
                },
                HorizontalAlignment = HorizontalAlignment.Left
            };
            ownNameLabel.Markup = new PangoStyle
            {
                Bold = true,
                Size = PangoStyle.TextSize.Huge,
                Text = BusinessDomain.LoggedInUser.Name
            };
            ownNameLabel.FitTextSize = false;
            // The panel is created inline only to parent the button, and it uses the same column 1
            // packing as the per-user order panels.
            PaddedImageButton newOrderButton = new PaddedImageButton(new CustomDrawOverflowPanel(customDrawTable)
            {
                Options = 
                {
                    Spacing = 10.0
                },
                Packing = 
                {
                    X = 1,
                    Width = 1,
                    Y = row,
                    Height = 1,
                    ExpandWidth = true,
                    PaddingVertical = 10,
                    PaddingLeft = 10
                }
            });
            newOrderButton.Theme = theme;
            newOrderButton.OnPressed(OnCheckoutButtonPressed);
        }
        else
        {
            // In the ungrouped layout, one panel at column 0 of row 0 wraps the buttons in the
            // order of the input list.
            CustomDrawOverflowPanel ordersPanel = new CustomDrawOverflowPanel(customDrawTable)
            {
                Options = 
                {
                    Spacing = 10.0
                },
                Packing = 
                {
                    X = 0,
                    Width = 1,
                    Y = 0,
                    Height = 1,
                    ExpandWidth = true,
                    PaddingVertical = 10,
                    PaddingLeft = 10
                }
            };
            foreach (RestaurantOrder order in orders)
            {
                RestaurantOrderButton orderButton = new RestaurantOrderButton(ordersPanel, order);
                orderButton.Theme = theme;
                orderButton.OnPressed(OnOrderButtonPressed);
            }
            // The checkout button is always last, after every order button.
            new PaddedImageButton(ordersPanel)
            {
                Theme = theme
            }.OnPressed(OnCheckoutButtonPressed);
        }
    }

    /// <summary>
    /// Lock-free subscribe: the current handler list is combined with the new handler and published
    /// only if the field still holds the value that was read. If another thread changed the field
    /// meanwhile, the loop retries with the newer value, so neither change is lost.
    /// </summary>
    public void AddOrderSelected(EventHandler<RestaurantOrderEventArgs> handler)
    {
        EventHandler<RestaurantOrderEventArgs> eventHandler = orderSelected;
        EventHandler<RestaurantOrderEventArgs> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler<RestaurantOrderEventArgs> value = (EventHandler<RestaurantOrderEventArgs>)System.Delegate.Combine(eventHandler2, handler);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref orderSelected, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Uses the same retry loop as AddOrderSelected, but removes the handler instead. Removing the
    /// last handler leaves the field null, and removing a handler that was never added leaves the
    /// list unchanged.
    /// </summary>
    public void RemoveOrderSelected(EventHandler<RestaurantOrderEventArgs> handler)
    {
        EventHandler<RestaurantOrderEventArgs> eventHandler = orderSelected;
        EventHandler<RestaurantOrderEventArgs> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler<RestaurantOrderEventArgs> value = (EventHandler<RestaurantOrderEventArgs>)System.Delegate.Remove(eventHandler2, handler);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref orderSelected, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same compare-and-swap subscription as AddOrderSelected, applied to the checkout event.
    /// </summary>
    public void AddCheckoutRequested(EventHandler handler)
    {
        EventHandler eventHandler = checkoutRequested;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)System.Delegate.Combine(eventHandler2, handler);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref checkoutRequested, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void RemoveCheckoutRequested(EventHandler handler)
    {
        EventHandler eventHandler = checkoutRequested;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)System.Delegate.Remove(eventHandler2, handler);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref checkoutRequested, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// This handler is registered only on RestaurantOrderButton instances, which makes the cast
    /// hold. It raises the pressed button's order to subscribers, and nothing happens when none are
    /// attached.
    /// </summary>
    private void OnOrderButtonPressed(CustomDrawButton button)
    {
        RestaurantOrderButton orderButton = (RestaurantOrderButton)button;
        orderSelected?.Invoke(this, new RestaurantOrderEventArgs(orderButton.GetOrder()));
    }

    /// <summary>
    /// Shared by every checkout button; the event carries no data, so subscribers learn only that
    /// checkout was requested.
    /// </summary>
    private void OnCheckoutButtonPressed(CustomDrawButton button)
    {
        checkoutRequested?.Invoke(this, EventArgs.Empty);
    }
}
