namespace Warehouse.Business.Labels
{
    /// <summary>
    /// How labels are arranged on a page. Every length is in millimetres.
    /// </summary>
    public sealed class LabelSheetOptions
    {
        /// <summary>
        /// Layout defaults: label paper, 10 mm margins and 2 mm gaps between labels.
        /// </summary>
        public PaperSize Paper { get; set; } = PaperSize.Label;
        public PaperOrientation Orientation { get; set; }

        public double MarginTop { get; set; } = 10;
        public double MarginBottom { get; set; } = 10;
        public double MarginLeft { get; set; } = 10;
        public double MarginRight { get; set; } = 10;
        public double GapX { get; set; } = 2;
        public double GapY { get; set; } = 2;

        /// <summary>
        /// Labels to print per data row.
        /// </summary>
        public int Copies { get; set; } = 1;

        /// <summary>The field a row's own number of copies is read from.</summary>
        public string CopiesField { get; set; }
    }
}
