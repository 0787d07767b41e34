/*
 * Online-order customers are matched to partners by phone number first. When a partner is found,
 * its blank or outdated fields are filled in; otherwise a new partner is created from the customer
 * data. FindByPhone scans every partner that has a phone and compares digit-only forms through
 * SamePhone, and Complete reuses the same comparison so it does not add a number already on file.
 * DeliveryItem is separate: it finds or creates the service item that a delivery fee is booked on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>Matches the customer of an online order to a partner, creating one when none is known.</summary>
    public static class OnlineCustomers
    {
        /// <summary>
        /// Numbers with fewer than seven digits take no part in matching or completion.
        /// </summary>
        const int MinDigits = 7;
        public const string DeliveryItemCode = "ENVIO-ONLINE";

        public static Partner FindOrCreate(OnlineOrderCustomer customer, bool delivery)
        {
            if (customer == null)
                return null;

            // For example, "+34 600-12-34-56" becomes "34600123456". Short numbers are dropped and
            // duplicates removed; if nothing is left, FindByPhone returns null and a new partner
            // is considered.
            Partner partner = FindByPhone(new[] { customer.Phone, customer.Whatsapp }
                .Select(Digits)
                .Where(d => d.Length >= MinDigits)
                .Distinct()
                .ToList());
            if (partner != null)
            {
                Complete(partner, customer, delivery);
                return partner;
            }

            // The name falls back through Name, BuyerName, Phone and Whatsapp; if all are blank,
            // no partner is created and null is returned.
            string name = FirstOf(customer.Name, customer.BuyerName, customer.Phone, customer.Whatsapp);
            if (string.IsNullOrWhiteSpace(name))
                return null;

            partner = new Partner
            {
                Name = Trim(name),
                Name2 = Trim(name),
                Telephone = Trim(FirstOf(customer.Phone, customer.Whatsapp)),
                Email = Trim(customer.Email),
                Address = Trim(customer.FullAddress()),
                Address2 = Trim(customer.FullAddress()),
                Note = "SelveTor",
            };

            string whatsapp = Trim(customer.Whatsapp);
            // Whatsapp becomes the second phone only when its digits differ from Telephone. When
            // Phone was blank, Telephone already holds the Whatsapp number, so Telephone2 stays
            // empty.
            if (whatsapp.Length > 0 && Digits(whatsapp) != Digits(partner.Telephone))
                partner.Telephone2 = whatsapp;

            return partner.CommitChanges();
        }

        public static Partner FindByPhone(IList<string> phoneDigits)
        {
            if (phoneDigits == null || phoneDigits.Count == 0)
                return null;

            // Rows come in ID order, so among several matching partners the lowest ID is returned.
            const string sql = "SELECT ID, Phone, Phone2 FROM partners WHERE Deleted <> -1 AND (COALESCE(Phone, '') <> '' OR COALESCE(Phone2, '') <> '') ORDER BY ID";
            using (IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    long id = GuestDb.Long(reader, "ID");
                    // The partner with ID 1 is never matched.
                    if (id == 1)
                        continue;

                    foreach (string column in new[] { "Phone", "Phone2" })
                    {
                        string digits = Digits(GuestDb.Text(reader, column));
                        if (digits.Length >= MinDigits && phoneDigits.Any(p => SamePhone(p, digits)))
                            return Partner.GetById(id);
                    }
                }
            }

            return null;
        }

        /// <summary>Equal numbers, or one ends with the other (a number with and without its country prefix).</summary>
        public static bool SamePhone(string first, string second)
        {
            // An empty digit string never matches anything, not even another empty one.
            if (first.Length == 0 || second.Length == 0)
                return false;

            if (first == second)
                return true;

            string shorter = first.Length < second.Length ? first : second;
            string longer = first.Length < second.Length ? second : first;
            // A suffix match needs the shorter number to have at least 8 digits. For example,
            // "600123456" matches "34600123456", but a 7-digit number only matches exactly.
            return shorter.Length >= 8 && longer.EndsWith(shorter, StringComparison.Ordinal);
        }

        public static string Digits(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return string.Empty;

            var digits = new System.Text.StringBuilder(phone.Length);
            foreach (char c in phone)
            {
                // Only ASCII 0-9 is kept, so separators, "+" and letters all vanish.
                if (c >= '0' && c <= '9')
                    digits.Append(c);
            }
            return digits.ToString();
        }

        static void Complete(Partner partner, OnlineOrderCustomer customer, bool delivery)
        {
            bool changed = false;

            string address = Trim(customer.FullAddress());
            // The address is overwritten on a delivery order, or filled when the partner has none,
            // and only when it differs from either stored address line.
            if (address.Length > 0 && (delivery || string.IsNullOrWhiteSpace(partner.Address)) &&
                (partner.Address != address || partner.Address2 != address))
            {
                partner.Address = address;
                partner.Address2 = address;
                changed = true;
            }

            // An email already on the partner is never replaced.
            if (string.IsNullOrWhiteSpace(partner.Email) && !string.IsNullOrWhiteSpace(customer.Email))
            {
                partner.Email = Trim(customer.Email);
                changed = true;
            }

            List<string> known = new[] { partner.Telephone, partner.Telephone2 }.Select(Digits).ToList();
            foreach (string phone in new[] { customer.Phone, customer.Whatsapp })
            {
                string digits = Digits(phone);
                if (digits.Length < MinDigits || known.Any(k => SamePhone(k, digits)))
                    continue;

                // A new number fills Telephone if blank, else Telephone2 if blank or a copy of
                // Telephone. A distinct second number already on file is never overwritten, and
                // then the new number is skipped.
                if (string.IsNullOrWhiteSpace(partner.Telephone))
                    partner.Telephone = Trim(phone);
                else if (string.IsNullOrWhiteSpace(partner.Telephone2) || Digits(partner.Telephone2) == Digits(partner.Telephone))
                    partner.Telephone2 = Trim(phone);
                else
                    continue;

                // Recording the digits stops Phone and Whatsapp from both being added when they
                // are the same number.
                known.Add(digits);
                changed = true;
            }

            // The partner is saved only when some field actually changed.
            if (changed)
                partner.CommitChanges();
        }

        /// <summary>The item a delivery fee is booked on, created the first time it is needed.</summary>
        public static Item DeliveryItem()
        {
            Item item = Item.GetByCode(DeliveryItemCode, false);
            if (item != null)
                return item;

            string name = Translator.GetString("Home delivery");
            // The first call creates the item as a service under the fixed code; later calls find
            // it by that code.
            item = new Item { Code = DeliveryItemCode, Name = name, Name2 = name, Type = ItemType.Service };
            return item.CommitChanges();
        }

        static string FirstOf(params string[] values)
        {
            return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? string.Empty;
        }

        static string Trim(string value)
        {
            string text = (value ?? string.Empty).Trim();
            // Values are trimmed and then cut to 255 characters.
            return text.Length <= 255 ? text : text.Substring(0, 255);
        }
    }
}
