using System.Collections.Generic;

namespace Warehouse.Business.Capture
{
    public sealed class CaptureKindInfo
    {
        public string Kind { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        // The menu restriction this kind of document is gated behind.
        public string Restriction { get; set; } = string.Empty;
        /// <summary>
        /// Set only for stock-taking, where lines carry a counted quantity rather than a moved one.
        /// </summary>
        public bool Counted { get; set; }
        public bool UsesPartner { get; set; }
        public bool EditablePrice { get; set; }
        /// <summary>
        /// Kinds that take stock are checked against availability on save when negative stock is
        /// not allowed.
        /// </summary>
        public bool TakesStock { get; set; }
    }

    public sealed class CaptureLocation
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public sealed class CapturePartner
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public sealed class CaptureSettings
    {
        public bool VatIncluded { get; set; }
        public bool LotsEnabled { get; set; }
        public bool HideCost { get; set; }
        /// <summary>
        /// These defaults repeat CaptureService's constants; a change there must be made here too.
        /// </summary>
        public int MaxLines { get; set; } = 200;
        public double MaxQuantity { get; set; } = 1000000;
        public int MaxNoteLength { get; set; } = 255;
    }

    public sealed class CaptureBootstrap
    {
        public long UserId { get; set; }
        public string UserName { get; set; } = string.Empty;
        public List<CaptureKindInfo> Kinds { get; set; } = new List<CaptureKindInfo>();
        public List<CaptureLocation> Locations { get; set; } = new List<CaptureLocation>();
        public long DefaultLocationId { get; set; }
        // Null when the database holds no default partner.
        public CapturePartner DefaultPartner { get; set; }
        public CaptureSettings Settings { get; set; } = new CaptureSettings();
    }

    // One item with the unit price the location and partner earn it.
    public sealed class CaptureItem
    {
        public long Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Barcode { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string MUnit { get; set; } = string.Empty;
        public double PriceIn { get; set; }
        public double PriceOut { get; set; }
        // The quantity the barcode carried.
        public double Quantity { get; set; }
        // Null for services and when the location is not known.
        public double? Stock { get; set; }
    }

    public sealed class CaptureLineInput
    {
        public long ItemId { get; set; }
        /// <summary>
        /// Must be above 0, or 0 or above for stock-taking, and no more than
        /// CaptureService.MaxQuantity.
        /// </summary>
        public double Quantity { get; set; }
        // Unit price the document is charged at. Null or a negative value keeps the item's
        // price for the location.
        public double? Price { get; set; }
    }

    public sealed class CaptureSaveRequest
    {
        // The kind is one of CaptureKind's values.
        public string Kind { get; set; }
        public long LocationId { get; set; }
        public long PartnerId { get; set; }
        /// <summary>
        /// Trimmed and cut to MaxNoteLength on save; a blank note sets nothing.
        /// </summary>
        public string Note { get; set; }
        // Client-generated id, so a retried submission after a dropped response returns the
        // document that was already made instead of a second identical one.
        public string RequestId { get; set; }
        /// <summary>
        /// Must hold one to MaxLines entries; a null entry refuses the whole document.
        /// </summary>
        public List<CaptureLineInput> Lines { get; set; } = new List<CaptureLineInput>();
    }

    public sealed class CaptureSaveResult
    {
        public long Id { get; set; }
        public string Number { get; set; } = string.Empty;
        /// <summary>
        /// The number of request lines, not of distinct items.
        /// </summary>
        public int Lines { get; set; }
        /// <summary>
        /// The document's total including VAT, rounded to two places.
        /// </summary>
        public double Total { get; set; }
    }

    // A rejected document: the message is shown to the operator as it stands.
    public sealed class CaptureException : System.Exception
    {
        public CaptureException(string message) : base(message) { }
    }
}
