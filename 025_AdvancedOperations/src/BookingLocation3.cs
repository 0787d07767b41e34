using System;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using System.Linq;
using Warehouse.Business;

/// <summary>
/// Holds a cached version of the AmountDue property.
/// </summary>
internal sealed class BookingLocation3 : Location
{
    /// <summary>
    /// Filled once by the constructor when an extension is requested; stays zero otherwise.
    /// </summary>
    private double mAmountDue;

    /// <summary>
    /// Copies only private value-type and string fields declared on Location; reference fields
    /// other than strings stay unset on the copy.
    /// </summary>
    public BookingLocation3(Location location)
    {
        //Copy all fields.
        foreach (var field in typeof(Location).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
        {
            //Copy the field.
            if (field.FieldType.IsValueType || field.FieldType == typeof(string))
            {
                var value = field.GetValue(location);
                field.SetValue(this, value);
            }
        }
    }

    /// <summary>
    /// With createExtension false the copy is made but AmountDue stays zero.
    /// </summary>
    public BookingLocation3(Booking booking, Location location, bool createExtension) : this(location)
    {
        //Check if we should create an extension.
        if (createExtension)
        {
            // Sums what is still unpaid across completed sales tied to this location.
            AmountDue = booking.AllSales.Where(IsBooking).Sum(sale =>
            {
                //Check if the sale has payments.
                if (sale.Payments.Count == 0)
                {
                    // Payments are loaded only when none are attached yet, and are then kept on
                    // the sale, so later calls reuse them.
                    var payments = Payment.GetForOperation(sale, PaymentMode.Cash);

                    sale.Payments.AddRange(payments);
                }

                //Calculate amount due: only paid payments lower it, one still owed pays nothing.
                return Math.Max(sale.TotalPlusVAT - sale.Payments.Where(_ => _.Mode == PaymentMode.Paid).Sum(_ => _.Quantity), 0);
            });
        }
    }

    /// <summary>
    /// Gets or sets amount due.
    /// </summary>
    /// <value>The amount due.</value>
    public double AmountDue
    {
        get { return this.mAmountDue; }

        set { this.mAmountDue = value; }
    }

    /// <summary>
    /// Determines whether this instance is for booking the specified sale.
    /// </summary>
    /// <returns><c>true</c>, if booking was ised, <c>false</c> otherwise.</returns>
    /// <param name="sale">SAle.</param>
    private bool IsBooking(Sale sale)
    {
        //Determines whether this instance is booking.
        if (sale.State != OperationState.Complete)
            return false;

        //Check if the locations are different.
        if ((Id != sale.LocationId) && (Id != sale.ChildLocationId))
        {
            //Determines whether this instance is booking id.
            var id = sale.GetStringPropertyValue(SaleProperties.BookingIdPropertyName);

            // A sale at another location still counts when its booking id property parses to this
            // location's id; missing or non-numeric values do not count.
            return (long.TryParse(id, out long bookingId) && (Id == bookingId));
        }

        return true;
    }
}
