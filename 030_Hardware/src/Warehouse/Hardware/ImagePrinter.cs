using System.Collections.Generic;
using Cairo;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware
{
    /// <summary>
    /// A receipt printer that prints each receipt as a picture: the receipt's lines are kept until
    /// it closes, then drawn in a monospaced font on a page as wide as the image connector's dots
    /// and handed to that connector (the printer's port, a network port, a file). Fiscal receipts
    /// are simulated: the total and the change are counted here.
    /// </summary>
    public abstract class ImagePrinter<T> : CashReceiptPrinterBase<T>, IAddinDriver where T : DeviceConnector, new ()
    {
        private readonly ImageConnector imageConnector;
        private readonly List<string> lines = new List<string> ();
        private HashSet<DeviceCommands> supportedCommands;
        private double total;
        private double paid;

        protected ImagePrinter (ImageConnector connector)
        {
            imageConnector = connector;
            imageConnector.Device = Connector;
        }

        public ImageConnector GetConnector () => imageConnector;

        public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ??= new HashSet<DeviceCommands>
        {
            DeviceCommands.ReceiptOpenNonFiscal,
            DeviceCommands.ReceiptPrintTextNonFiscal,
            DeviceCommands.ReceiptCloseNonFiscal,
            DeviceCommands.ReceiptOpenFiscal,
            DeviceCommands.ReceiptAddItemFiscal,
            DeviceCommands.ReceiptPaymentFiscal,
            DeviceCommands.ReceiptCloseFiscal,
            DeviceCommands.ReceiptCancelFiscal,
            DeviceCommands.ReceiptPrintTextFiscal
        };

        /// <summary>
        /// A 20-dot monospaced letter is 12 dots wide, so a line holds the connector's dots
        /// divided by 12 letters.
        /// </summary>
        public override void Connect (ConnectParametersCollection parameters)
        {
            base.Connect (parameters);
            fiscalTextCharsPerLine = nonFiscalTextCharsPerLine = imageConnector.DotsPerLine / 12;
        }

        public override void OpenNonFiscal (bool isKitchenReceipt) => lines.Clear ();

        public override void PrintTextNonFiscal (string text) => lines.Add (text);

        public override void CloseNonFiscal () => PrintLines ();

        public override void OpenFiscal ()
        {
            lines.Clear ();
            total = paid = 0;
            if (!string.IsNullOrEmpty (Owner?.HeaderText))
                lines.Add (Owner.HeaderText);
        }

        public override void AddItem (string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent,
            double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
        {
            double amount = quantity * price * (100 + extraPercent) / 100;
            total += amount;
            lines.Add (itemName);
            lines.Add (GetAlignedString (string.Format ("{0} {1} x {2} = {3}", quantity, measUnit, Currency.ToString (price, PriceType.Sale),
                Currency.ToString (amount, PriceType.Sale)), fiscalTextCharsPerLine, TextAlign.Right));
        }

        public override void Payment (double amount, BasePaymentType paymentMethod, long paymentId = 0)
        {
            paid += amount;
            lines.Add (KeyValueLine (Translator.GetString (paymentMethod.ToString ()), amount));
        }

        public override void PrintTextFiscal (string text, TextAlign align) => lines.Add (GetAlignedString (text, fiscalTextCharsPerLine, align));

        public override void CloseFiscal (out string message)
        {
            lines.Add (GetSeparatorLine (fiscalTextCharsPerLine));
            lines.Add (KeyValueLine (Translator.GetString ("Total"), total));
            if (paid > total)
                lines.Add (KeyValueLine (Translator.GetString ("Change"), paid - total));
            if (!string.IsNullOrEmpty (Owner?.FooterText))
                lines.Add (Owner.FooterText);
            PrintLines ();
            message = null;
        }

        public override void CancelFiscalOperation (out bool annulled)
        {
            lines.Clear ();
            annulled = true;
        }

        private string KeyValueLine (string key, double amount)
        {
            string value = Currency.ToString (amount, PriceType.Sale);
            return GetAlignedString (key, fiscalTextCharsPerLine - value.Length - 1) + " " + value;
        }

        private void PrintLines ()
        {
            string text = string.Join ("\n", lines);
            lines.Clear ();
            int width = imageConnector.DotsPerLine;
            using (var font = Pango.FontDescription.FromString ("Monospace 15"))
            using (var measure = new ImageSurface (Format.RGB24, 1, 1))
            using (var measureContext = new Context (measure)) {
                Pango.Layout layout = Pango.CairoHelper.CreateLayout (measureContext);
                layout.FontDescription = font;
                layout.Width = Pango.Units.FromPixels (width);
                layout.Wrap = Pango.WrapMode.Char;
                layout.SetText (text);
                layout.GetPixelSize (out _, out int height);
                using (var page = new ImageSurface (Format.RGB24, width, System.Math.Max (height, 1)))
                using (var context = new Context (page)) {
                    context.SetSourceRGB (1, 1, 1);
                    context.Paint ();
                    context.SetSourceRGB (0, 0, 0);
                    Pango.CairoHelper.UpdateLayout (context, layout);
                    Pango.CairoHelper.ShowLayout (context, layout);
                    imageConnector.Print (page);
                }
                layout.Dispose ();
            }
        }
    }
}
