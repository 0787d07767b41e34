/*
 * Flattens a completed sale into a receipt object whose properties Newtonsoft.Json serializes
 * under the camel-case names in their JsonProperty attributes. The sale constructor fills every
 * field from the sale, its details, its paid payments, and the location and currency caches. The
 * parameterless constructor leaves every field except the item and action lists null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

internal sealed class SaleReceipt3
{
    private string receiptId;

    private string location;

    private string country;

    private string transactionTime;

    private double amount;

    private string currency;

    private string paymentMethod;

    private string storeType;

    private List<CartItem> items;

    /// <summary>
    /// Initialized here rather than in a constructor, so both constructors start with an empty
    /// list, and neither adds to it.
    /// </summary>
    private List<string> actions = new List<string>();
    public SaleReceipt3()
    {
        Items = new List<CartItem>();
    }

    public SaleReceipt3(Sale sale)
    {
        // Invariant culture keeps the id's text the same whatever the machine's culture.
        ReceiptId = sale.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Location byId = Warehouse.Business.Entities.Location.Cache.GetById(sale.LocationId);
        // A location missing from the cache gives an empty name instead of null.
        Location = byId?.Name ?? string.Empty;

        Country = StringDecoder.Decode(-56740969);
        // The receipt time is the latest timestamp among the sale's details, formatted with a
        // decoded pattern and followed by a decoded suffix.
        TransactionTime = sale.Details.Max((SaleDetail detail) => detail.TimeStamp).ToString(StringDecoder.Decode(-56751013)) + StringDecoder.Decode(-56750941);
        Amount = sale.TotalPlusVAT;
        Currency = Warehouse.Business.Entities.Currency.Default.Name;
        if (string.IsNullOrWhiteSpace(Currency))
        {
            Currency = StringDecoder.Decode(-56741712);
        }


        // Of the payments marked Paid, the one with the largest Quantity is taken. On a tie, the
        // first of them in the original order wins, because the descending sort is stable.
        Payment payment = (from p in Payment.GetForOperation(sale, PaymentMode.Paid)
                           orderby p.Quantity descending
                           select p).FirstOrDefault();

        // If there is no paid payment or the payment has no type, the payment method falls back to
        // the Cash base type name.
        BasePaymentType? basePaymentType = payment?.Type?.BaseType;
        PaymentMethod = PaymentType.GetBasePaymentTypeName(basePaymentType ?? BasePaymentType.Cash);
        StoreType = StringDecoder.Decode(-56750454);
        // Builds one CartItem per sale detail, in detail order, using the VAT-inclusive unit price
        // and line total.
        Items = sale.Details.Select((detail) => new CartItem()
        {
            ItemId = detail.ItemId.ToString(),
            ItemName = detail.ItemName,
            Price = detail.PriceOutPlusVAT,
            Quantity = detail.Quantity,
            PriceTotal = detail.TotalPlusVAT
        }).ToList();
    }

    [JsonProperty("receiptId")]
    public string ReceiptId
    {
        get
        {
            return receiptId;
        }
        set
        {
            receiptId = value;
        }
    }

    [JsonProperty("location")]
    public string Location
    {
        get
        {
            return location;
        }
        set
        {
            location = value;
        }
    }

    [JsonProperty("country")]
    public string Country
    {
        get
        {
            return country;
        }
        set
        {
            country = value;
        }
    }

    [JsonProperty("transactionTime")]
    public string TransactionTime
    {
        get
        {
            return transactionTime;
        }
        set
        {
            transactionTime = value;
        }
    }

    [JsonProperty("amount")]
    public double Amount
    {
        get
        {
            return amount;
        }
        set
        {
            amount = value;
        }
    }

    [JsonProperty("currency")]
    public string Currency
    {
        get
        {
            return currency;
        }
        set
        {
            currency = value;
        }
    }

    [JsonProperty("paymentMethod")]
    public string PaymentMethod
    {
        get
        {
            return paymentMethod;
        }
        set
        {
            paymentMethod = value;
        }
    }

    [JsonProperty("actions")]
    public List<string> Actions
    {
        get
        {
            return actions;
        }
        set
        {
            actions = value;
        }
    }

    [JsonProperty("storeType")]
    public string StoreType
    {
        get
        {
            return storeType;
        }
        set
        {
            storeType = value;
        }
    }

    [JsonProperty("items")]
    public List<CartItem> Items
    {
        get
        {
            return items;
        }
        set
        {
            items = value;
        }
    }
}
