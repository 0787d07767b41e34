/*
 * This is the stored shape of an order from an online store, round-tripped through
 * System.Text.Json. FromJson returns null for blank input or for any exception while parsing.
 * DeliveryText builds the one-line summary, in order: pickup or delivery, the address (delivery
 * only), the customer name, the phone, and the foreign-currency note from CustomerPaysText.
 * FullAddress joins the customer's address parts without repeating text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>An order received from an online store, kept as JSON.</summary>
    public sealed class OnlineOrderPayload
    {
        public string Source { get; set; } = string.Empty;
        public string Store { get; set; } = string.Empty;
        public string ExternalId { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public string Status { get; set; } = string.Empty;
        public bool Paid { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public bool Delivery { get; set; }
        public OnlineOrderCustomer Customer { get; set; } = new OnlineOrderCustomer();
        public string Note { get; set; } = string.Empty;
        public string Currency { get; set; } = string.Empty;
        /// <summary>
        /// CustomerPaysText multiplies Total by this rate to get the amount in the order's
        /// Currency.
        /// </summary>
        public double ExchangeRate { get; set; }
        public double DeliveryPrice { get; set; }
        public double Total { get; set; }
        public List<OnlineOrderLine> Lines { get; set; } = new List<OnlineOrderLine>();
        public long PartnerId { get; set; }
        public DateTime? AcceptedAt { get; set; }
        public string PushedStatus { get; set; } = string.Empty;

        public string ToJson()
        {
            return System.Text.Json.JsonSerializer.Serialize(this);
        }

        public static OnlineOrderPayload FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                // Deserialize can still return null, for example for the JSON literal null, so
                // callers must check the result either way.
                return System.Text.Json.JsonSerializer.Deserialize<OnlineOrderPayload>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>What the customer pays in a foreign currency; empty when the order is in the default one.</summary>
        public string CustomerPaysText()
        {
            string local = Warehouse.Business.Entities.Currency.Default?.Name ?? string.Empty;
            // The note is empty when the currency is blank, the rate is zero or negative, the rate
            // is within 1e-7 of 1, or the currency equals the default currency's name, ignoring
            // case.
            if (string.IsNullOrWhiteSpace(Currency) || ExchangeRate <= 0 || Math.Abs(ExchangeRate - 1) < 1e-7 ||
                string.Equals(Currency.Trim(), local, StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            string foreign = Currency.Trim();
            // For example, Total 100 at rate 0.5 shows 50.00 in the foreign currency and a reverse
            // rate of 2.00 local per unit. "N2" formats with the current culture.
            return string.Format(Translator.GetString("Pays in {0}: {1} (1 {0} = {2} {3})"),
                foreign, (Total * ExchangeRate).ToString("N2"), (1 / ExchangeRate).ToString("N2"), local);
        }

        public string DeliveryText()
        {
            // Customer can be null after deserialization, so an empty customer stands in and every
            // later read stays non-null.
            OnlineOrderCustomer customer = Customer ?? new OnlineOrderCustomer();
            var parts = new List<string>();
            parts.Add(Delivery ? Translator.GetString("Delivery") : Translator.GetString("Pickup"));

            string address = customer.FullAddress();
            if (Delivery && address.Length > 0)
                parts.Add(address);

            if (!string.IsNullOrWhiteSpace(customer.Name))
                parts.Add(customer.Name.Trim());

            // Phone is preferred, and Whatsapp is used only when Phone is blank.
            string phone = !string.IsNullOrWhiteSpace(customer.Phone) ? customer.Phone : customer.Whatsapp;
            if (!string.IsNullOrWhiteSpace(phone))
                parts.Add(phone.Trim());

            string pays = CustomerPaysText();
            if (pays.Length > 0)
                parts.Add(pays);

            return string.Join(" · ", parts.Where(p => p.Length > 0));
        }
    }

    public sealed class OnlineOrderCustomer
    {
        public string Name { get; set; } = string.Empty;
        public string BuyerName { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Whatsapp { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Zone { get; set; } = string.Empty;
        public string Municipality { get; set; } = string.Empty;
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        /// <summary>Address, zone and municipality, skipping any part already contained in an earlier one.</summary>
        public string FullAddress()
        {
            var parts = new List<string>();
            foreach (string part in new[] { Address, Zone, Municipality })
            {
                string text = (part ?? string.Empty).Trim();
                // A part is skipped when an earlier part already contains it, ignoring case. For
                // example, Address "5 Main St, Centro" with Zone "centro" yields just the address.
                if (text.Length == 0 || parts.Any(p => p.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;

                parts.Add(text);
            }
            return string.Join(", ", parts);
        }
    }

    public sealed class OnlineOrderLine
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public double Quantity { get; set; }
        public double Price { get; set; }
    }
}
