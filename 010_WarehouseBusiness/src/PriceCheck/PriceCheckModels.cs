using System.Collections.Generic;

namespace Warehouse.Business.PriceCheck
{
    /// <summary>What the customer screen shows besides prices: the company, the theme, the slides and the links.</summary>
    public sealed class PriceCheckBootstrap
    {
        public string Company { get; set; } = string.Empty;
        public bool Dark { get; set; }
        public int SlideSeconds { get; set; }
        /// <summary>How long a looked-up price stays on screen.</summary>
        public int ShowSeconds { get; set; }
        public bool SecondUnit { get; set; }
        public bool HasLogo { get; set; }
        public string Welcome { get; set; } = string.Empty;
        public string Facebook { get; set; } = string.Empty;
        public string Instagram { get; set; } = string.Empty;
        public string WhatsApp { get; set; } = string.Empty;
        /// <summary>File names of the promotion images.</summary>
        public List<string> Ads { get; set; } = new List<string>();
    }

    /// <summary>A packing unit of the item, priced gross of VAT.</summary>
    public sealed class PriceCheckPresentation
    {
        public string Name { get; set; } = string.Empty;
        public string MUnit { get; set; } = string.Empty;
        public double Ratio { get; set; }
        public double Price { get; set; }
        public string PriceText { get; set; } = string.Empty;
    }
}
