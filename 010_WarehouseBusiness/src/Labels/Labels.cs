/*
 * Enumerations for labels: what they are printed from, paper orientation and size, and barcode
 * symbology.
 */
namespace Warehouse.Business.Labels
{
    public enum LabelSource
    {
        Items = 0,
        OperationLines = 1,
        Partners = 2,
        Orders = 3,
        WorkOrders = 4,
        Packages = 5,
        InboundUnits = 6
    }

    public enum PaperOrientation
    {
        Portrait = 0,
        Landscape = 1
    }

    public enum PaperSize
    {
        A4 = 0,
        A5 = 1,
        Letter = 2,
        Legal = 3,
        Label = 4
    }

    /// <summary>
    /// Code128 is 0, so a default symbology is Code128.
    /// </summary>
    public enum Symbology
    {
        Code128 = 0,
        Code39 = 1,
        Ean13 = 2,
        Ean8 = 3,
        UpcA = 4,
        UpcE = 5,
        Itf = 6,
        QrCode = 7,
        DataMatrix = 8
    }
}
