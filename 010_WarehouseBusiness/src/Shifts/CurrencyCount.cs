using System.Collections.Generic;

namespace Warehouse.Business.Shifts
{
    /// <summary>
    ///     Conteo de una moneda dentro del modal de arqueo (Abrir/Cerrar Turno).
    /// </summary>
    public sealed class CurrencyCount
    {
        /// <summary>
        /// Used as the key in the details JSON. Counts with a blank name are not serialized.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public long CurrencyId { get; set; }

        /// <summary>
        /// Rate to base currency. BaseTotal and DetailsJson treat values of zero or below as 1.
        /// </summary>
        public double Rate { get; set; } = 1;

        /// <summary>Denominacion -> cantidad.</summary>
        public Dictionary<double, double> Denominations { get; set; } = new Dictionary<double, double>();

        /// <summary>Total sin denominaciones.</summary>
        public double Amount { get; set; }
    }
}
