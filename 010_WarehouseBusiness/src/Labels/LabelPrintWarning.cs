/*
 * Holds one print warning as a code and detail that never change after construction, with value
 * equality, so two warnings with the same code and detail compare equal and hash alike.
 */
namespace Warehouse.Business.Labels
{
    /// <summary>
    /// One thing the last print could not do, as a code and a detail.
    /// </summary>
    public sealed class LabelPrintWarning
    {
        public LabelPrintWarning(string code, string detail)
        {
            // Nulls become empty strings, so ToString, Equals and GetHashCode never meet a null.
            Code = code ?? string.Empty;
            Detail = detail ?? string.Empty;
        }

        public string Code { get; private set; }

        public string Detail { get; private set; }

        public override string ToString()
        {
            // A blank detail leaves the code alone: ("font", "") prints "font", and ("font",
            // "Arial") prints "font: Arial".
            return Detail.Length > 0 ? Code + ": " + Detail : Code;
        }

        public override bool Equals(object obj)
        {
            return obj is LabelPrintWarning other && other.Code == Code && other.Detail == Detail;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode() ^ Detail.GetHashCode();
        }
    }
}
