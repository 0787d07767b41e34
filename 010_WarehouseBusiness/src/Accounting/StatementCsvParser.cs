using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Warehouse.Business.Accounting
{
    /// <summary>Resultado de parsear un extracto CSV, junto con los errores por fila.</summary>
    public class CsvParseResult
    {
        public List<StatementLine> Lines { get; set; } = new List<StatementLine>();
        public List<string> Errors { get; set; } = new List<string>();
    }

    /// <summary>
    /// Parser de extractos bancarios en CSV.
    ///
    /// Columnas: las cabeceras se reconocen en castellano e inglés, normalizadas
    /// (minúsculas, sin tildes). Separador: detección automática entre punto y coma,
    /// tabulador y coma; con comillas. Importes: formato español (1.234,56) o inglés
    /// (1234.56), con paréntesis como negativo. Fechas: varios formatos habituales
    /// (yyyy-MM-dd, dd/MM/yyyy, d/M/yyyy, ...).
    /// </summary>
    public static class StatementCsvParser
    {
        private static readonly string[] DateHeaders = { "date", "fecha", "fecha operacion", "fecha valor", "f. operacion" };
        private static readonly string[] DescriptionHeaders = { "description", "descripcion", "concepto", "detalle", "glosa", "observacion", "observaciones" };
        private static readonly string[] ReferenceHeaders = { "reference", "referencia", "ref", "documento", "num", "numero", "no. documento", "comprobante" };
        private static readonly string[] AmountHeaders = { "amount", "importe", "monto", "valor" };
        private static readonly string[] DebitHeaders = { "debit", "debito", "débito", "cargo", "salida", "retiro" };
        private static readonly string[] CreditHeaders = { "credit", "credito", "crédito", "abono", "entrada", "deposito", "ingreso" };

        /// <summary>Parsea el CSV completo. Las filas inválidas van a Errors; las buenas a Lines.</summary>
        public static CsvParseResult Parse(string content)
        {
            var result = new CsvParseResult();
            if (string.IsNullOrWhiteSpace(content))
            {
                result.Errors.Add("El archivo está vacío.");
                return result;
            }

            // Normalizar finales de línea y quedarse con filas no en blanco.
            var lines = content
                .Replace("\r\n", "\n")
                .Replace('\r', '\n')
                .Split('\n')
                .Where(r => r.Trim().Length > 0)
                .ToList();
            // At least one header and one data row are needed. Blank lines were already dropped,
            // so they do not count.
            if (lines.Count < 2)
            {
                result.Errors.Add("El archivo no tiene filas de datos bajo la cabecera.");
                return result;
            }

            // The separator is decided from the header alone and then applied to every row, so a
            // file whose rows use a different separator will fail cell lookups.
            var sep = DetectSeparator(lines[0]);
            var header = SplitLine(lines[0], sep).Select(Normalize).ToList();

            // Headers are normalised, so accented and unaccented aliases both match. Each lookup
            // can land on the same column as another if titles overlap.
            var dateCol = IndexOf(header, DateHeaders);
            var descCol = IndexOf(header, DescriptionHeaders);
            var refCol = IndexOf(header, ReferenceHeaders);
            // Una columna cuyo título es de fecha (p. ej. "fecha valor") no es de importe.
            var amountCol = IndexOf(header.Select(h => DateHeaders.Any(h.Contains) ? string.Empty : h).ToList(), AmountHeaders);
            var debitCol = IndexOf(header, DebitHeaders);
            var creditCol = IndexOf(header, CreditHeaders);

            if (dateCol < 0)
            {
                result.Errors.Add("No se encontró una columna de fecha en la cabecera.");
                return result;
            }
            if (amountCol < 0 && debitCol < 0 && creditCol < 0)
            {
                result.Errors.Add("No se encontró una columna de importe (ni Débito/Crédito) en la cabecera.");
                return result;
            }

            for (var i = 1; i < lines.Count; i++)
            {
                var cells = SplitLine(lines[i], sep);
                // The row number matches the file only when there are no blank lines, because they
                // were filtered out before indexing.
                var rowNumber = i + 1; // número visible del fichero (la cabecera es la 1)

                var date = ParseDate(Get(cells, dateCol));
                if (date == null)
                {
                    result.Errors.Add($"Fila {rowNumber}: fecha no reconocida (\"{Get(cells, dateCol)}\").");
                    continue;
                }

                // A row with an unparseable amount is reported and skipped. It is never added with
                // a zero amount.
                var amount = ResolveAmount(cells, amountCol, debitCol, creditCol);
                if (amount == null)
                {
                    result.Errors.Add($"Fila {rowNumber}: importe no reconocido.");
                    continue;
                }

                result.Lines.Add(new StatementLine
                {
                    Date = date.Value,
                    Description = Get(cells, descCol),
                    Reference = refCol >= 0 ? Get(cells, refCol) : null,
                    Amount = amount.Value
                });
            }

            if (result.Lines.Count == 0 && result.Errors.Count == 0)
                result.Errors.Add("No se reconoció ninguna línea del extracto.");

            return result;
        }

        private static double? ResolveAmount(List<string> cells, int amountCol, int debitCol, int creditCol)
        {
            // A single amount column takes precedence. Debit and credit columns are then ignored,
            // even if present.
            if (amountCol >= 0)
                return ParseNumber(Get(cells, amountCol));

            // A missing or unparseable debit or credit cell counts as zero, so one-sided rows
            // still parse.
            var debit = debitCol < 0 ? 0.0 : (ParseNumber(Get(cells, debitCol)) ?? 0.0);
            var credit = creditCol < 0 ? 0.0 : (ParseNumber(Get(cells, creditCol)) ?? 0.0);

            // Un abono entra siempre positivo y un cargo negativo: se toman los valores absolutos.
            if (debit == 0 && credit == 0)
                return null;
            // Example: a debit of 50 and a credit of 0 gives -50, and a credit of 200 gives +200.
            // The sign is taken from the column, not from the text.
            return Math.Abs(credit) - Math.Abs(debit);
        }

        /// <summary>Detecta el separador por la cabecera: el más frecuente entre ; , y tab.</summary>
        internal static char DetectSeparator(string headerLine)
        {
            int Count(char c) => headerLine.Count(ch => ch == c);

            var semicolons = Count(';');
            var tabs = Count('\t');
            var commas = Count(',');

            // On ties, semicolon wins, then tab. A header with none of the three defaults to
            // comma.
            if (semicolons >= commas && semicolons >= tabs && semicolons > 0) return ';';
            if (tabs >= commas && tabs > 0) return '\t';
            return ',';
        }

        /// <summary>Divide una línea respetando comillas y comillas escapadas ("").</summary>
        internal static List<string> SplitLine(string line, char separator)
        {
            var cells = new List<string>();
            var current = new StringBuilder();
            var inQuotes = false;

            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"')
                {
                    // A doubled quote inside a quoted cell is a literal quote. Outside quotes, a
                    // quote just toggles quoting mode.
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++; // consumir la comilla escapada
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == separator && !inQuotes)
                {
                    cells.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            // The last cell is always added, so a trailing separator yields an empty final cell,
            // and an empty line yields one empty cell.
            cells.Add(current.ToString().Trim());
            return cells;
        }

        /// <summary>Parsea una fecha en los formatos que aceptamos; null si no encaja.</summary>
        internal static DateTime? ParseDate(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            raw = raw.Trim();
            // Exact formats are tried in their listed order. An ambiguous value such as 03/04/2024
            // matches dd/MM/yyyy before MM/dd/yyyy, so it is read day-first.
            string[] formats =
            {
                "yyyy-MM-dd", "yyyy/MM/dd",
                "dd/MM/yyyy", "d/M/yyyy",
                "dd-MM-yyyy", "d-M-yyyy",
                "MM/dd/yyyy",
                "dd.MM.yyyy", "d.M.yyyy",
                "yyyyMMdd", "dd/MM/yy", "d/M/yy"
            };

            if (DateTime.TryParseExact(raw, formats, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var exact))
                return exact;

            // The invariant loose parse is a fallback for layouts not listed, and it may read
            // ambiguous dates month-first.
            if (DateTime.TryParse(raw, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var loose))
                return loose;

            return null;
        }

        /// <summary>
        /// Parsea un importe detectando el decimal por el ÚLTIMO separador de los dos
        /// posibles: "1.234,56" (decimal coma), "1,234.56" (decimal punto), "1234,56",
        /// "1234.56". Los paréntesis indican negativo: "(1.234,56)" → -1234.56. Si tras
        /// los símbolos no queda nada numérico, devuelve null.
        /// </summary>
        internal static double? ParseNumber(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            raw = raw.Trim();
            var negative = false;

            // Parentheses mark a negative amount. A minus sign inside the parentheses flips the
            // sign back to positive.
            if (raw.StartsWith("(") && raw.EndsWith(")"))
            {
                negative = true;
                raw = raw.Substring(1, raw.Length - 2).Trim();
            }

            // Quitar todo lo que no es dígito, coma, punto o signo (símbolos de moneda, espacios).
            var sb = new StringBuilder();
            foreach (var c in raw)
            {
                // Letters, currency symbols and spaces are dropped. Signs are kept anywhere, so a
                // stray sign in the middle makes TryParse fail and the method returns null.
                if (char.IsDigit(c) || c == ',' || c == '.' || c == '-' || c == '+')
                    sb.Append(c);
            }
            var cleaned = sb.ToString();
            if (cleaned.Length == 0 || cleaned == "-" || cleaned == "+")
                return null;

            if (cleaned.StartsWith("-"))
            {
                negative = !negative;
                cleaned = cleaned.Substring(1);
            }
            else if (cleaned.StartsWith("+"))
            {
                cleaned = cleaned.Substring(1);
            }

            // Coma y punto: el que aparece último es el separador decimal.
            var lastComma = cleaned.LastIndexOf(',');
            var lastDot = cleaned.LastIndexOf('.');
            // With only one separator type present, it is a thousands mark when it repeats or is
            // followed by exactly three digits after a non-zero integer part; otherwise it is the
            // decimal. So "1.234" and "1,234" parse as 1234, and "0.125" as 0.125.
            var decimalSep = lastComma > lastDot ? ',' : '.';
            var thousandSep = decimalSep == ',' ? '.' : ',';
            if (lastComma < 0 || lastDot < 0)
            {
                var only = lastComma >= 0 ? ',' : '.';
                var pos = Math.Max(lastComma, lastDot);
                if (pos >= 0 && (cleaned.IndexOf(only) != pos
                    || (cleaned.Length - pos - 1 == 3 && pos > 0 && cleaned.Substring(0, pos) != "0")))
                {
                    thousandSep = only;
                    decimalSep = only == ',' ? '.' : ',';
                }
            }

            // Every occurrence of the other separator is removed as a thousands mark. Example:
            // "1.234,56" becomes "1234.56".
            cleaned = cleaned.Replace(thousandSep.ToString(), string.Empty);
            cleaned = cleaned.Replace(decimalSep, '.');

            if (double.TryParse(cleaned, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return negative ? -value : value;

            return null;
        }

        /// <summary>Índice de la primera columna cuyo título está en la lista de alias.</summary>
        private static int IndexOf(List<string> header, string[] aliases)
        {
            // Exact matches across all columns are tried first, so an exact title anywhere beats a
            // partial match in an earlier column.
            for (var i = 0; i < header.Count; i++)
            {
                if (aliases.Contains(header[i]))
                    return i;
            }
            // Segundo intento: el título contiene el alias (p. ej. "fecha de operacion" contra "fecha").
            for (var i = 0; i < header.Count; i++)
            {
                foreach (var alias in aliases)
                {
                    // Substring matching follows alias order within each column. Short aliases
                    // like "ref" or "num" can match unrelated titles that contain them.
                    if (header[i].Contains(alias))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>Normaliza un título de cabecera: minúsculas, trim y sin tildes.</summary>
        private static string Normalize(string s)
        {
            if (s == null)
                return string.Empty;
            s = s.Trim().ToLowerInvariant();
            var formD = s.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var c in formD)
            {
                // Decomposing to FormD and dropping the combining marks strips accents. For
                // example, "débito" becomes "debito".
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Valor de una celda; vacío si el índice no existe o la celda está corta.</summary>
        private static string Get(List<string> cells, int index)
        {
            if (index < 0 || index >= cells.Count)
                return string.Empty;
            return cells[index].Trim();
        }
    }
}
