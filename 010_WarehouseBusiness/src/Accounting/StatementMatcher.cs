using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
    /// <summary>Opciones del casado automático.</summary>
    public class MatchOptions
    {
        /// <summary>Diferencia máxima aceptada en importe: céntimo a céntimo por defecto.</summary>
        public double AmountTolerance { get; set; } = 0.01;

        /// <summary>Días de separación máximos entre fecha del extracto y fecha del apunte.</summary>
        public int DateToleranceDays { get; set; } = 5;
    }

    /// <summary>
    /// Propuesta de casado entre una línea del extracto y un movimiento del libro.
    /// No ejecuta nada: el cliente decide qué acepta.
    /// </summary>
    public class MatchSuggestion
    {
        public long StatementLineId { get; set; }
        public long JournalLineId { get; set; }

        /// <summary>Confianza de 0 a 1, según proximidad de fecha y referencia compartida.</summary>
        public double Confidence { get; set; }

        /// <summary>Texto explicativo: qué coincide y cuánto se ha desviado.</summary>
        public string Reason { get; set; } = string.Empty;
    }

    /// <summary>
    /// Casado automático de extractos y libro. Lógica pura: no toca la base ni la UI.
    /// El importe debe coincidir dentro de la tolerancia; desde ahí puntúan la fecha
    /// y la referencia.
    /// </summary>
    public static class StatementMatcher
    {
        /// <summary>
        /// Propone casados entre los movimientos del libro y las líneas del extracto.
        /// Solo considera líneas aún sin casar; cada línea y cada movimiento reciben a
        /// lo sumo un casado y el resultado va ordenado por confianza descendente.
        /// </summary>
        public static List<MatchSuggestion> Suggest(
            IEnumerable<BookMovement> bookMovements,
            IEnumerable<StatementLine> statementLines,
            MatchOptions? options = null)
        {
            options = options ?? new MatchOptions();
            var book = (bookMovements ?? Enumerable.Empty<BookMovement>()).ToList();
            // Lines already matched are excluded. Book movements are not filtered, so callers pass
            // only the candidates they want matched.
            var lines = (statementLines ?? Enumerable.Empty<StatementLine>())
                .Where(l => l.MatchedJournalLineId == null)
                .ToList();

            // Todos los pares que pasan filtro de importe y ventana de fechas.
            var pairs = new List<ScoredPair>();
            foreach (var line in lines)
            {
                foreach (var movement in book)
                {
                    // The amount comparison is signed, so a statement charge only matches a book
                    // movement of the same sign within the tolerance.
                    if (Math.Abs(movement.Amount - line.Amount) > options.AmountTolerance)
                        continue;

                    // Only the date parts are compared, so the time of day never widens the gap.
                    var dayGap = Math.Abs((movement.Date.Date - line.Date.Date).Days);
                    if (dayGap > options.DateToleranceDays)
                        continue;

                    var sameReference = HasSharedReference(line, movement);
                    pairs.Add(new ScoredPair
                    {
                        Line = line,
                        Book = movement,
                        DayGap = dayGap,
                        SameReference = sameReference,
                        Confidence = Score(dayGap, options.DateToleranceDays, sameReference)
                    });
                }
            }

            // Asignación voraz: los pares más confiados se quedan primero; cada línea y
            // cada movimiento reciben a lo sumo un casado.
            pairs.Sort((a, b) =>
            {
                // Ties are broken by smaller gap, then shared reference, then ids. This keeps the
                // greedy result deterministic for equal scores.
                var compare = b.Confidence.CompareTo(a.Confidence);
                if (compare != 0) return compare;
                compare = a.DayGap.CompareTo(b.DayGap);
                if (compare != 0) return compare;
                compare = b.SameReference.CompareTo(a.SameReference);
                if (compare != 0) return compare;
                compare = a.Line.Id.CompareTo(b.Line.Id);
                if (compare != 0) return compare;
                return a.Book.JournalLineId.CompareTo(b.Book.JournalLineId);
            });

            var usedLines = new HashSet<long>();
            var usedBook = new HashSet<long>();
            var suggestions = new List<MatchSuggestion>();
            foreach (var pair in pairs)
            {
                // This is first-come greedy assignment, not a global optimum. A high-scoring pair
                // can block two moderately good pairs elsewhere.
                if (usedLines.Contains(pair.Line.Id) || usedBook.Contains(pair.Book.JournalLineId))
                    continue;

                usedLines.Add(pair.Line.Id);
                usedBook.Add(pair.Book.JournalLineId);
                suggestions.Add(new MatchSuggestion
                {
                    StatementLineId = pair.Line.Id,
                    JournalLineId = pair.Book.JournalLineId,
                    Confidence = pair.Confidence,
                    Reason = BuildReason(pair)
                });
            }

            return suggestions;
        }

        /// <summary>
        /// Confianza: la referencia compartida vale 0,3; el resto, hasta 0,7 por
        /// proximidad de fecha (día exacto = 0,7, decreciendo hacia el límite de la ventana).
        /// </summary>
        private static double Score(int dayGap, int maxDays, bool sameReference)
        {
            // Dividing by maxDays + 1 keeps even the window edge above zero. Example: with 5 days,
            // a gap of 5 gives 0.7 × (1 − 5/6) ≈ 0.1167.
            var dateScore = maxDays <= 0 ? 0.7 : 0.7 * (1 - (double)dayGap / (maxDays + 1));
            var refScore = sameReference ? 0.3 : 0.0;
            return Math.Round(dateScore + refScore, 4);
        }

        /// <summary>Explica el casado para el cliente: importe, proximidad y si hay coincidencia de texto.</summary>
        private static string BuildReason(ScoredPair pair)
        {
            var parts = new List<string> { "importe" };
            parts.Add(pair.DayGap == 0 ? "misma fecha" : "fecha ±" + pair.DayGap + "d");
            if (pair.SameReference)
                parts.Add("referencia");
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Hay coincidencia de referencia si algún token (palabra de 4 o más caracteres)
        /// de la referencia o la descripción de la línea coincide con un token del
        /// movimiento, ignorando mayúsculas y separadores.
        /// </summary>
        private static bool HasSharedReference(StatementLine line, BookMovement book)
        {
            var lineTokens = Tokens(line.Reference);
            lineTokens.UnionWith(Tokens(line.Description));
            if (lineTokens.Count == 0)
                return false;

            // Only the book description is tokenised. The line's reference and description are
            // both compared against it.
            var bookTokens = Tokens(book.Description);
            return lineTokens.Overlaps(bookTokens);
        }

        /// <summary>Tokens de texto libre: minúsculas en comparación, separados por espacios y signos, de 4+ caracteres.</summary>
        private static HashSet<string> Tokens(string? text)
        {
            // Tokens are compared case-insensitively. Pieces shorter than 4 characters are dropped
            // so short words and numbers do not count as a match.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(text))
                return set;

            foreach (var piece in text.Split(new[] { ' ', ',', ';', ':', '/', '\\', '-', '.', '#', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var clean = piece.Trim();
                if (clean.Length >= 4)
                    set.Add(clean);
            }
            return set;
        }

        /// <summary>Par evaluado en la pasada de puntuación.</summary>
        private class ScoredPair
        {
            public StatementLine Line { get; set; } = null!;
            public BookMovement Book { get; set; } = null!;
            public int DayGap { get; set; }
            public bool SameReference { get; set; }
            public double Confidence { get; set; }
        }
    }
}
