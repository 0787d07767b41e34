/*
 * Describes a tax rate. Description gives the name alone unless Value is positive. For example,
 * Name VAT with Value 20 yields "VAT: 20%", while a Value of 0 yields just "VAT".
 */
namespace Warehouse.Sync.Common.Accounting
{
    public class TaxDescription
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public decimal Value { get; set; }

        public string Description
        {
            get
            {
                if (Value > 0)
                    return $"{Name}: {Value}%";

                return Name;
            }
        }
    }
}
