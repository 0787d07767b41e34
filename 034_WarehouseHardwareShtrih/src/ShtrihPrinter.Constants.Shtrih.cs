/*
 * Declares the two protected enums shared by the printer partial class. Receipt document kinds are
 * sent as a single byte holding their ordinal value when a fiscal document is opened. Each command
 * code is cast to the command byte of an outgoing frame and also selects that frame's length byte.
 */
namespace Warehouse.Hardware.Shtrih
{
    public abstract partial class ShtrihPrinter
    {
        /// <summary>
        ///  Тип документа фискального чека
        /// </summary>
        protected enum DocType
        {
            /// <summary>
            /// Members take the default values 0 to 3 in this order, so reordering them changes the
            /// byte the device receives.
            /// </summary>
            ECRSale,// Продажа
            ECRBuy,// Покупка
            ECRRefund,// Возврат продажи
            ECRRefundBay // Возврат покупки
        }
        
        // Константы с десятичными значениями кода команды
        protected enum CommandCodes
        {
            PrintText = 0x17, // 23
            PrintHeader = 0x18, // 24
            LineOut = 0x29, // 41

            GetStatus = 0x11, // 17
            GetRegisterByID = 0x1A, // 26

            OpenCashDrawer = 0x28, // 40

            PayIn = 0x50, // 80
            PayOut = 0x51, // 81

            ItemSale = 0x80, // 128
            ItemRefund = 0x82, // 130

            Discount = 0x86, // 134
            Increase = 0x87, // 135

            Payment = 0x85, // 133

            Annulment = 0x88, // 136

            PrinterZReport = 0x41, // 65
            PrinterXReport = 0x40, // 64

            PeriodReport = 0xA2, // 162
            NumberReport = 0xA3, // 163
            
            OpenDay = 0xE0, // 224
            CopyLastReceipt = 0x8C, // 140
            OpenFiscalDocument = 0x8D, // 141

            CutPaper = 0x25, // 37
            
            PrintCliche = 0x52, // 82
            OpenNonFiscalDocument = 0xE2, // 226
            CloseNonFiscalDocument = 0xE3, // 227
            PrintBarcode = 0xC2, // 194

        }
    }
}
