using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Warehouse.Business.Shifts
{
    /// <summary>
    ///     Totales base del modal de conteo (Abrir/Cerrar Turno): suma ponderada por denominaciones. Puro, sin UI ni BD.
    /// </summary>
    public static class ShiftMath
    {
        /// <summary>
        ///     Total de una moneda: suma de denominaciones si existen, si no el importe directo.
        /// </summary>
        public static double Total(CurrencyCount count)
        {
            // A null count counts as zero so list totals never fail on a null entry.
            if (count == null)
                return 0;
            // When any denominations exist, Amount is ignored.
            if (count.Denominations != null && count.Denominations.Count > 0)
                return Math.Round(count.Denominations.Sum(pair => pair.Key * pair.Value), 4);
            return Math.Round(count.Amount, 4);
        }

        /// <summary>
        ///     Total expresado en moneda base: cada moneda se convierte por su tasa.
        /// </summary>
        public static double BaseTotal(IEnumerable<CurrencyCount> counts)
        {
            return Math.Round((counts ?? Enumerable.Empty<CurrencyCount>())
                .Sum(c => Total(c) * (c.Rate > 0 ? c.Rate : 1)), 4);
        }

        /// <summary>
        ///     Esperado usado como base del descuadre: saldo de apertura + movimientos de caja.
        /// </summary>
        public static double Expected(double totalOpen, double movements)
        {
            return Math.Round(totalOpen + movements, 4);
        }

        /// <summary>
        ///     Diferencia entre lo esperado y lo contado (cierre de turno): esperado - final - retiros.
        /// </summary>
        public static double Difference(double expected, double totalFinal, double totalWithdrawal)
        {
            // Withdrawals are subtracted as well as the final count. For example 500 − 420 − 50
            // gives 30.
            return Math.Round(expected - totalFinal - totalWithdrawal, 4);
        }

        /// <summary>
        ///     Convierte la cadena de billetes y monedas (denominaciones separadas por ';' o ',') en una lista de valores.
        /// </summary>
        public static List<double> ParseDenominations(string bankNotesAndCoins)
        {
            var values = new List<double>();
            if (string.IsNullOrWhiteSpace(bankNotesAndCoins))
                return values;

            // Both separators are accepted. Blank, unparsable, zero and negative parts are
            // skipped.
            foreach (var part in bankNotesAndCoins.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (double.TryParse(part.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) && value > 0)
                    values.Add(value);
            }
            // Duplicates are removed and the values sorted highest first, e.g. "5;20,5" gives [20,
            // 5].
            return values.Distinct().OrderByDescending(v => v).ToList();
        }

        /// <summary>
        ///     Serializa los conteos en el formato del ShiftResume.ShiftDetails: OpenDic / FinalDic / WithdrawalDic.
        /// </summary>
        public static string DetailsJson(IEnumerable<CurrencyCount> open, IEnumerable<CurrencyCount> final, IEnumerable<CurrencyCount> withdrawal)
        {
            var dto = new ShiftCountResumen();

            void Fill(IEnumerable<CurrencyCount> counts, Dictionary<string, Dictionary<string, double>> target)
            {
                foreach (var c in counts ?? Enumerable.Empty<CurrencyCount>())
                {
                    // Counts without a name are dropped because the name is the dictionary key.
                    if (c == null || string.IsNullOrWhiteSpace(c.Name))
                        continue;

                    var detail = (c.Denominations != null && c.Denominations.Count > 0)
                        ? c.Denominations.ToDictionary(p => p.Key.ToString(CultureInfo.InvariantCulture), p => p.Value)
                        : new Dictionary<string, double> { { "0", c.Amount } };

                    // If a name repeats, the later count replaces the earlier one.
                    target[c.Name] = detail;
                    // CurrencyRate is shared by all three sections, so the last section that has a
                    // currency sets its rate.
                    dto.CurrencyRate[c.Name] = c.Rate > 0 ? c.Rate : 1;
                }
            }

            Fill(open, dto.OpenDic);
            Fill(final, dto.FinalDic);
            Fill(withdrawal, dto.WithdrawalDic);
            return JsonSerializer.Serialize(dto);
        }

        /// <summary>
        ///     Deserializa el ShiftDetails (para precarga de apertura). Devuelve null si el JSON no es valido.
        /// </summary>
        public static ShiftCountResumen ParseDetails(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                // Invalid JSON returns null. Literal "null" JSON also gives null.
                return JsonSerializer.Deserialize<ShiftCountResumen>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        ///     Convierte el OpenDic en conteos precargados. Cada clave de denominacion se parsea como cultura
        ///     invariante: la clave "0" es el importe directo (sin denominaciones).
        /// </summary>
        public static List<CurrencyCount> OpenCounts(ShiftCountResumen previous)
        {
            var result = new List<CurrencyCount>();
            // Handles both a null resumen and a missing OpenDic, which can be omitted when the
            // JSON is written.
            if (previous?.OpenDic == null)
                return result;

            foreach (var currency in previous.OpenDic)
            {
                var count = new CurrencyCount
                {
                    Name = currency.Key,
                    Rate = previous.CurrencyRate != null && previous.CurrencyRate.TryGetValue(currency.Key, out var r) ? r : 1,
                };
                foreach (var entry in currency.Value)
                {
                    // Keys that cannot be parsed are skipped, not reported.
                    if (!double.TryParse(entry.Key, NumberStyles.Any, CultureInfo.InvariantCulture, out var denomination))
                        continue;
                    // Zero or negative keys go to Amount. If there are several such keys, the last
                    // one wins.
                    if (denomination > 0)
                        count.Denominations[denomination] = entry.Value;
                    else
                        count.Amount = entry.Value;
                }
                result.Add(count);
            }
            return result;
        }
    }

    /// <summary>
    ///     DTO del ShiftResume.ShiftDetails.
    /// </summary>
    public sealed class ShiftCountResumen
    {
        public Dictionary<string, double> CurrencyRate { get; set; } = new Dictionary<string, double>();

        public Dictionary<string, Dictionary<string, double>> FinalDic { get; set; } = new Dictionary<string, Dictionary<string, double>>();

        public Dictionary<string, Dictionary<string, double>> WithdrawalDic { get; set; } = new Dictionary<string, Dictionary<string, double>>();

        /// <summary>
        /// OpenDic is omitted from the JSON only when it is null. The other dictionaries are always
        /// written.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Dictionary<string, Dictionary<string, double>> OpenDic { get; set; } = new Dictionary<string, Dictionary<string, double>>();
    }

    /// <summary>
    ///     Par etiqueta/valor.
    /// </summary>
    public sealed class ReportLine
    {
        public string Key { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;
    }
}
