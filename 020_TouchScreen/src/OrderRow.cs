/*
 * Wraps a customer partner, its touch screen layout entity and an optional restaurant order as one
 * displayable row, turning missing data into empty text or zero. OperationPropertiesEventArgs
 * hands out its own list so handlers can add operation properties to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

sealed class OperationPropertiesEventArgs : EventArgs
{
    readonly List<OperationProperty> operationPropertyList = new List<OperationProperty>();
    public OperationPropertiesEventArgs()
    {
    }

    /// <summary>
    /// Returns the same list instance each time, so items added by one handler are seen by whoever
    /// raised the event.
    /// </summary>
    public List<OperationProperty> GetOperationProperties()
    {
        return operationPropertyList;
    }
}

sealed class OrderRow
{
    readonly Warehouse.TouchScreen.Entity entityTouchscreen;
    readonly Partner entityCustomer;
    RestaurantOrder entityOrder;
    /// <summary>
    /// A new layout entity is created and given the customer's id; with a null customer the entity
    /// id is left unset.
    /// </summary>
    public OrderRow(Partner customer)
    {
        entityCustomer = customer;
        entityTouchscreen = new Warehouse.TouchScreen.Entity();
        if (customer != null)
        {
            entityTouchscreen.EntityId = customer.Id;
        }
    }

    /// <summary>
    /// Uses the given entity as it is, without syncing its id to the customer.
    /// </summary>
    public OrderRow(Partner customer, Warehouse.TouchScreen.Entity entity)
    {
        entityCustomer = customer;
        entityTouchscreen = entity;
    }

    public OrderRow(Partner customer, RestaurantOrder order)
    {
        entityCustomer = customer;
        entityTouchscreen = new Warehouse.TouchScreen.Entity();
        if (customer != null)
        {
            entityTouchscreen.EntityId = customer.Id;
        }
        entityOrder = order;
    }

    /// <summary>The row of a customer button of the layout: the partner it names.</summary>
    public OrderRow(Warehouse.TouchScreen.Entity entity) : this(Partner.Cache.GetById(entity.EntityId), entity)
    {
    }

    /// <summary>The customer's id.</summary>
    public long Id => entityCustomer.Id;

    public Warehouse.TouchScreen.Entity GetEntity()
    {
        return entityTouchscreen;
    }

    public Partner GetPartner()
    {
        return entityCustomer;
    }

    public RestaurantOrder GetOrder ()
    {
        return entityOrder;
    }

    public void SetOrder(RestaurantOrder value)
    {
        entityOrder = value;
    }

    /// <summary>
    /// A missing Order reads as 0; setting stores the value, so 0 becomes an explicit order.
    /// </summary>
    public int SortOrder
    {
        get { return entityTouchscreen.Order.GetValueOrDefault(); }
        set { entityTouchscreen.Order = value; }
    }

    public string SortOrderText
    {
        get
        {
            // Both a missing order and an explicit 0 show the translated "no sort order" text,
            // while 3 shows "3".
            int i = entityTouchscreen.Order.GetValueOrDefault();
            if (i != 0)
            {
                return i.ToString(CultureInfo.InvariantCulture);
            }
            return Translator.GetString("noSortOrder");
        }
    }

    public string CustomerText
    {
        get
        {
            if (entityCustomer == null)
            {
                return string.Empty;
            }
            return entityCustomer.Name;
        }
    }

    public string OperatorText
    {
        get
        {
            if (entityOrder == null)
            {
                return string.Empty;
            }
            return entityOrder.UserName;
        }
    }

    public long OperationNumber
    {
        get
        {
            // Only an order in the Opened state has a number; a closed or absent order gives 0,
            // and OperationNumberText gives empty text in the same cases.
            if (entityOrder == null || entityOrder.State != OperationState.Opened)
            {
                return 0;
            }
            return entityOrder.Id;
        }
    }

    public string OperationNumberText
    {
        get
        {
            if (entityOrder == null || entityOrder.State != OperationState.Opened)
            {
                return string.Empty;
            }
            return entityOrder.Id.ToString(CultureInfo.InvariantCulture);
        }
    }

    public int NumberOfPeople
    {
        get
        {
            var operation = (Operation)entityOrder;
            // Looks up the first order property with the matching key; no order, no such property
            // or a null IntValue all fall back to the add-in's default number of people, cast to
            // int.
            long? numberOfPeople = operation?.Properties.FirstOrDefault(c => c.Key == StringDecoder.Decode(-56720189))?.IntValue;
            return (int)(numberOfPeople ?? TouchScreenConfig.Addin.DefaultNumberOfPeople);
        }
    }

    public double OperationTotalPlusVAT
    {
        get
        {
            // 0 when no order is attached.
            return ((Operation)entityOrder)?.TotalPlusVAT ?? 0;
        }
    }
}
