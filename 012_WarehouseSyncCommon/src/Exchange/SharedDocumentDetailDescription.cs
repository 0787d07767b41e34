/*
 * Plain data holder for one document line: item identity, unit, prices with and without tax,
 * quantity, discount, currency, lot number and optional expiry date. Tax, TaxRate and
 * ExpirationDate are nullable, so a missing value can be told apart from zero, unlike the other
 * numeric fields.
 */
using System;

namespace Warehouse.Sync.Common.Exchange;

public class SharedDocumentDetailDescription
{
    private string _itemCode;
    private string _itemName;
    private string _itemBarcode;
    private string _mUnit;
    private double _priceWithoutTax;
    private double _priceWithTax;
    private double? _tax;
    private double? _taxRate;
    private string _taxCode;
    private double _quantity;
    private double _discount;
    private string _currency;
    private string _lotNumber;
    private DateTime? _expirationDate;

    public SharedDocumentDetailDescription()
    {
    }

    public string ItemCode
    {
        get => _itemCode;
        set => _itemCode = value;
    }

    public string ItemName
    {
        get => _itemName;
        set => _itemName = value;
    }

    public string ItemBarcode
    {
        get => _itemBarcode;
        set => _itemBarcode = value;
    }

    public string MUnit
    {
        get => _mUnit;
        set => _mUnit = value;
    }

    public double PriceWithoutTax
    {
        get => _priceWithoutTax;
        set => _priceWithoutTax = value;
    }

    public double PriceWithTax
    {
        get => _priceWithTax;
        set => _priceWithTax = value;
    }

    public double? Tax
    {
        get => _tax;
        set => _tax = value;
    }

    public double? TaxRate
    {
        get => _taxRate;
        set => _taxRate = value;
    }

    public string TaxCode
    {
        get => _taxCode;
        set => _taxCode = value;
    }

    public double Quantity
    {
        get => _quantity;
        set => _quantity = value;
    }

    public double Discount
    {
        get => _discount;
        set => _discount = value;
    }

    public string Currency
    {
        get => _currency;
        set => _currency = value;
    }

    public string LotNumber
    {
        get => _lotNumber;
        set => _lotNumber = value;
    }

    public DateTime? ExpirationDate
    {
        get => _expirationDate;
        set => _expirationDate = value;
    }

    /// <summary>
    /// Copies every field into a new instance; since all the fields are strings or value types,
    /// changing the copy never affects the original line.
    /// </summary>
    public SharedDocumentDetailDescription Clone()
    {
        return new SharedDocumentDetailDescription()
        {
            ItemCode = this.ItemCode,
            ItemName = this.ItemName,
            ItemBarcode = this.ItemBarcode,
            MUnit = this.MUnit,
            PriceWithoutTax = this.PriceWithoutTax,
            PriceWithTax = this.PriceWithTax,
            Tax = this.Tax,
            TaxRate = this.TaxRate,
            TaxCode = this.TaxCode,
            Quantity = this.Quantity,
            Discount = this.Discount,
            Currency = this.Currency,
            LotNumber = this.LotNumber,
            ExpirationDate = this.ExpirationDate
        };
    }
}
