/*
 * Holds an object's code, name, type and price type as strings.
 */
using System;

namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class Object1C
    {
        public string Code;

        public string Name;

        public string Type;

        public string PriceType;
    }
}
