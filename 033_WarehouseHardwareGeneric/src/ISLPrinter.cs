using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.IO.Ports;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;
using System.Globalization;

namespace Warehouse.Hardware.Generic
{
    /// <summary>
    /// Дарйвер за принтер свързан с кутия с протокол ISL (FP-650 кутия и всичко съвместимо с нея)
    /// </summary>
    public abstract class ISLPrinter : CashReceiptPrinterBase<SerialDeviceConnector>
    {
        private HashSet<DeviceCommands> supportedCommands;
        private bool receiptOpened;
        //Адрес на устройството
        protected string logicalAddress;

        //Последен полученени команда и аргументи
        //Използват се когато е нужно да се приеме някакъв отговор от 
        //принтера (т.е. например GetDateTime
        protected byte[] receivedMessage;
        protected CommandCodes receivedCommand;
        protected byte[] receivedArguments;

        #region Constructors

        public ISLPrinter()
        {
            //За разлика от стандартните команди напр. Z отчет, AddItem и т.н.
            //изпълняваните команди през ISL трябва да се изпращат без дълго закъснение.
            //На компютъра с 3.5 Ghz ако зададем време от миллисекунда
            //връщаният отговор успява да дойде преди изтичането на това време
            Connector.ReadTimeout = 1;
            Connector.WriteTimeout = 10000;
            Connector.MaxReceiveRetries = 50;
            Connector.ReceiveRetryWait = 50;

            this.nonFiscalTextCharsPerLine = 31;
            this.fiscalTextCharsPerLine = 32;
        }

        #endregion

        #region Overrides

        public override HashSet<DeviceCommands> SupportedCommands
        {
            get
            {
                if (this.supportedCommands == null)
                {
                    this.supportedCommands = new HashSet<DeviceCommands>();

                    #region Non Fiscal Commands

                    this.supportedCommands.Add(DeviceCommands.OpenNonFiscal);
                    this.supportedCommands.Add(DeviceCommands.CloseNonFiscal);
                    this.supportedCommands.Add(DeviceCommands.PrintNonFiscalText);

                    #endregion

                    #region Fiscal Commands

                    this.supportedCommands.Add(DeviceCommands.OpenFiscal);
                    this.supportedCommands.Add(DeviceCommands.CloseFiscal);
                    this.supportedCommands.Add(DeviceCommands.Payment);
                    this.supportedCommands.Add(DeviceCommands.RegisterCash);

                    #endregion

                    #region Receipt Commands

                    this.supportedCommands.Add(DeviceCommands.AddItem);

                    #endregion

                    #region Reports

                    this.supportedCommands.Add(DeviceCommands.DailyEJReport);
                    this.supportedCommands.Add(DeviceCommands.DailyXReport);
                    this.supportedCommands.Add(DeviceCommands.DailyZReport);
                    this.supportedCommands.Add(DeviceCommands.DetailFMReportByNumbers);
                    this.supportedCommands.Add(DeviceCommands.ShortFMReportByNumbers);

                    #endregion

                    #region Device Info Commands

                    this.supportedCommands.Add(DeviceCommands.GetDateTime);

                    #endregion
                }

                return this.supportedCommands;
            }
        }

        protected void SetLogicalAddress(ConnectParametersCollection parameters)
        {
            this.logicalAddress = (string)parameters[ConnectParameters.DeviceLogicalAddress];
        }

        public override void SetDateTime(DateTime date)
        {
            //Формат yymmddwwhhMMss
            this.SendCommand(CommandCodes.SetDateTime, this.defaultEnc.GetBytes(date.ToString("yyMMdd'0'HHmmss")));
        }

        public override void SetVATRates(double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF)
        {
            //Form format for 3 rates

            StringBuilder dataSb = new StringBuilder();

            if (vatA.HasValue)
            {
                // Rates are sent in hundredths of a percent with four digits, so 20 gives "2000".
                // Only A to C are sent, and a missing rate shifts the later ones forward.
                dataSb.Append((vatA.Value * 100).ToString("0000"));
            }

            if (vatB.HasValue)
            {
                dataSb.Append((vatB.Value * 100).ToString("0000"));
            }

            if (vatC.HasValue)
            {
                dataSb.Append((vatC.Value * 100).ToString("0000"));
            }

            this.SendCommand(CommandCodes.SetVATRates, this.defaultEnc.GetBytes(dataSb.ToString()));
        }

        #endregion

        #region DeviceBase Members

        public override void Connect(ConnectParametersCollection parameters)
        {
            try
            {
                if (!this.Connector.IsConnected)
                {
                    this.Connector.Connect();
                }

                this.Initialize();

            }
            catch (IOException ioex)
            {
                throw new HardwareErrorException(new ErrorState(ERR_IS_OFFLINE, HardwareErrorSeverity.Fatal), ioex);
            }
            catch (UnauthorizedAccessException uaex)
            {
                throw new HardwareErrorException(new ErrorState(ERR_IS_OFFLINE, HardwareErrorSeverity.Fatal), uaex);
            }

            base.Connect(parameters);
        }

        public override void Disconnect()
        {
            if (this.Connector != null
                && this.Connector.IsConnected)
            {
                this.Connector.Disconnect();
            }
        }

#endregion

        #region CashReceiptPrinterBase Members

        public override void OpenNonFiscal(bool isKitchenReceipt)
        {
            //през ISL протокола няма нефискален бон
            receiptOpened = false;
        }

        public override void PrintTextNonFiscal(string text)
        {
            this.PrintText(text);
        }

        /// <summary>
        /// No explicit close is sent when a total has already been sent, because the total is what
        /// closes the receipt under this protocol.
        /// </summary>
        public override void CloseNonFiscal()
        {
            if (!receiptOpened)
            {
                this.SendZeroCommand();
            }
        }

        public override void OpenFiscal()
        {
            //през ISL протокола няма нужда от отваряне на бон
            receiptOpened = false;
        }

        public override void AddItem(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
        {
            // Quantities or prices under 0.01 are silently skipped, so nothing reaches the printer
            // and no error is raised.
            if (price < 0.01 || quantity < 0.01)
            {
                return;
            }

            // Groups A, C and D map to 1, 3 and 4. Every other group, including B, is sent as 2.
            int taxGroupId;
            switch (taxGroup)
            {
                case FiscalPrinterTaxGroup.A: taxGroupId = 1; break;
                case FiscalPrinterTaxGroup.C: taxGroupId = 3; break;
                case FiscalPrinterTaxGroup.D: taxGroupId = 4; break;
                default: taxGroupId = 2; break;
            }

            //Съгласно документацията името на артиукла може да е максимум 20 символа
            if (String.IsNullOrEmpty(itemName))
            {
                itemName = " ";
            }
            else if (itemName.Length > 20)
            {
                itemName = itemName.Substring(0, 20);
            }

            if (extraPercent > 0)
            {
                // The extra percent is folded into the unit price. For 10.00 with 20 percent,
                // 12.00 is sent.
                price = price + price * extraPercent / 100.0;
            }

            //Форматираме цената да се представя като цяло число
            price = Math.Round(price * 100.0, MidpointRounding.AwayFromZero);
            if (price > 99999999.0)
            {
                price = 99999999.0;
            }

            //Форматираме количеството да се представя като цяло число
            quantity = Math.Round(quantity * 1000.0, MidpointRounding.AwayFromZero);
            if (quantity > 99999999.0)
            {
                quantity = 99999999.0;
            }

            StringBuilder sb = new StringBuilder();

            //Количеството с три цифри след десетичната запетая
            //Наименованието на артикула с точно 20 символа
            //Цената с 2 цифри след десетичната запетая
            //Данъчната група
            //Режим на превишаване на данъчния оборот, по документация стойността е константа
            //Сторно операция 0 - добавяне
            //Признак за низ след артикула, задължително трябва да е 0
            sb.Append(((int)quantity).ToString("00000000"));
            // Four spaces follow the quantity as part of the fixed-width layout. The field order
            // must not change, because the printer reads by position.
            sb.Append("    ");
            // The name is padded to exactly 20 characters so the price that follows always starts
            // at the same offset.
            sb.Append(itemName.PadRight(20));
            sb.Append(((int)price).ToString("00000000"));
            // The field after the price is a constant '1', followed by the tax group, then '1' and
            // '0' as fixed flags.
            sb.Append('1');
            sb.Append(taxGroupId.ToString("0"));
            sb.Append('1');
            sb.Append('0');

            SendCommand(CommandCodes.AddItem, GetTextBytes(sb.ToString()));
        }

        public void AddItemLong(string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup)
        {
            if (price < 0.01 || quantity < 0.01)
            {
                return;
            }

            int taxGroupId;
            switch (taxGroup)
            {
                case FiscalPrinterTaxGroup.A: taxGroupId = 1; break;
                case FiscalPrinterTaxGroup.C: taxGroupId = 3; break;
                case FiscalPrinterTaxGroup.D: taxGroupId = 4; break;
                default: taxGroupId = 2; break;
            }

            //Съгласно документацията името на артиукла може да е максимум 40 символа
            if (String.IsNullOrEmpty(itemName))
            {
                itemName = " ";
            }
            else if (itemName.Length > 40)
            {
                itemName = itemName.Substring(0, 40);
            }
            else
            {
                // Here the name is padded only when it is 1 to 40 characters long. An empty name
                // is sent as a single space, which is allowed because the name is the last field.
                itemName = itemName.PadRight(40);
            }

            if (extraPercent > 0)
            {
                price = price + price * extraPercent / 100.0;
            }

            //Форматираме цената да се представя като цяло число
            price = Math.Round(price * 100.0, MidpointRounding.AwayFromZero);
            if (price > 99999999.0)
            {
                price = 99999999.0;
            }

            //Форматираме количеството да се представя като цяло число
            quantity = Math.Round(quantity * 1000.0, MidpointRounding.AwayFromZero);
            if (quantity > 99999999.0)
            {
                quantity = 99999999.0;
            }

            var sb = new StringBuilder();

            //Количеството с три цифри след десетичната запетая
            //Цената с 2 цифри след десетичната запетая
            //Данъчната група
            //Режим на превишаване на данъчния оборот, по документация стойността е константа
            //Сторно операция 0 - добавяне
            //Признак за низ след артиикула, задължително трябва да е 0
            //Наименованието на артикула с точно 40 символа
            sb.Append(((int)quantity).ToString("00000000"));
            sb.Append("    ");
            sb.Append(((int)price).ToString("00000000"));
            sb.Append('1');
            sb.Append(taxGroupId.ToString("0"));
            sb.Append('1');
            sb.Append('0');
            // In this long form the name comes last, after the fixed flags, unlike AddItem, where
            // it comes before the price.
            sb.Append(itemName);

            SendCommand(CommandCodes.AddItemLong, GetTextBytes(sb.ToString()));
        }

        public override void Payment(double amountPaid, BasePaymentType paymentMethod, long paymentId = 0)
        {
            ISLPaymentMethod islPaymentMethod;
            switch (paymentMethod)
            {
                case BasePaymentType.Payment1:
                    islPaymentMethod = ISLPaymentMethod.Payment1;
                    break;
                case BasePaymentType.Payment2:
                    islPaymentMethod = ISLPaymentMethod.Payment2;
                    break;
                default:
                    islPaymentMethod = ISLPaymentMethod.Cash;
                    break;
            }

            this.SendTotal(amountPaid, islPaymentMethod);
        }

        public void SendTotal(double amountPaid, ISLPaymentMethod paymentMethod)
        {
            if (amountPaid < 0.0)
            {
                amountPaid = 0;
            }

            // Only cash carries an amount. Other payment types send just the type digit, so the
            // payment is taken for the full balance.
            if (paymentMethod != ISLPaymentMethod.Cash)
            {
                amountPaid = 0;
            }

            //Форматираме цената да се представя като цяло число
            amountPaid = Math.Round(amountPaid * 100.0, MidpointRounding.AwayFromZero);

            List<byte> args = new List<byte>();
            // The payment type is sent as a single digit, '0' for Cash up to '3' for Payment3.
            args.Add((byte)((ushort)paymentMethod + (ushort)'0'));

            // A zero amount sends only the type digit. SendZeroCommand relies on this to close
            // with a cash total.
            if (amountPaid > 0.0)
            {
                args.AddRange(defaultEnc.GetBytes(((int)amountPaid).ToString("0")));
            }

            // The flag is set before sending, so it stays true even when the total command throws.
            // CloseFiscal and CloseNonFiscal then send no closing total.
            this.receiptOpened = true;
            this.SendCommand(CommandCodes.Total, args.ToArray());
        }

        public override void CloseFiscal(out string message)
        {
            message = string.Empty;
            if (!receiptOpened)
            {
                this.SendZeroCommand();
            }
        }

        public override void PrintTextFiscal(string text, TextAlign align)
        {
            text = GetAlignedString(text, fiscalTextCharsPerLine, align);
            PrintText(text);
        }

        public void SendVoid(VoidType type)
        {
            this.SendVoid(type, 0);
        }

        public void SendVoid(VoidType type, double quantity)
        {
            // Voiding all never carries a quantity, and a negative quantity is treated as zero.
            if (type == VoidType.All || quantity < 0)
            {
                quantity = 0;
            }
            else
            {
                quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
            }

            List<byte> args = new List<byte>();
            args.Add((byte)((ushort)type + (ushort)'0'));

            // A zero quantity sends only the void type digit.
            if (type != VoidType.All && quantity != 0.0)
            {
                //Форматираме количеството като цяло число
                args.AddRange(defaultEnc.GetBytes(((int)(quantity * 1000)).ToString("00000000")));
            }

            SendCommand(CommandCodes.Void, args.ToArray());
        }

        public void AddPercentDiscount(double discount)
        {
            //Огърничаваме максимумите и минимумите за отстъпка/надбавка
            //Огограничаваме до 2 цифри след десетичната запетая
            discount = Math.Min(discount, 99.99);
            discount = Math.Max(discount, -99.99);
            // After this step the value is in hundredths, for example 12.5 becomes 1250. That
            // value is sent as four digits, so 1250 is sent as "1250".
            discount = Math.Round(discount * 100.0, MidpointRounding.AwayFromZero);

            List<byte> args = new List<byte>();
            // The leading digit carries the sign: '0' for a discount of zero or more, '1' for a
            // negative one, and the value after it is always positive.
            if (discount >= 0.0)
            {
                args.Add((byte)'0');
            }
            else
            {
                args.Add((byte)'1');
                discount = -discount;
            }

            args.AddRange(defaultEnc.GetBytes(discount.ToString("0000")));
            SendCommand(CommandCodes.AddPercentDiscount, args.ToArray());
        }

        public void SendSubTotal()
        {
            SendCommand(CommandCodes.Subtotal, new byte[0]);
        }

        #endregion

        #region Protected Members

        private void SendZeroCommand()
        {
            this.SendTotal(0, ISLPaymentMethod.Cash);
        }

        private void PrintText(string text)
        {
            //Изравняваме текста, правим го да заема цялото пространство
            //на печатната линия, за да се отпечата докрай
            text = GetAlignedString(text, nonFiscalTextCharsPerLine, TextAlign.Left);
            // Padding to the full line width makes the printer print the whole line.
            text = text.PadRight(nonFiscalTextCharsPerLine);

            SendCommand(CommandCodes.FreeText, GetTextBytes(text));
        }

        public void SendInvoicePartner(string partnerName)
        {
            //ANSI
            //Съгласно документацията името на артиукла може да е максимум 35 символа
            if (string.IsNullOrEmpty(partnerName))
            {
                partnerName = " ";
            }
            else if (partnerName.Length > 35)
            {
                partnerName = partnerName.Substring(0, 35);
            }

            List<byte> args = new List<byte>();
            // Invoice commands start with '0' followed by a sub-code: 1 for the buyer name, 2 for
            // the address, 3 for the tax numbers and 4 for the liable person.
            args.Add((byte)'0');
            args.Add((byte)'1');
            args.AddRange(GetTextBytes(partnerName));
            SendCommand(CommandCodes.Invoice, args.ToArray());
        }

        public void SendInvoiceAddress(string address)
        {
            //ANSI
            //Съгласно документацията името на артиукла може да е максимум 35 символа
            if (string.IsNullOrEmpty(address))
            {
                address = " ";
            }
            else if (address.Length > 35)
            {
                address = address.Substring(0, 35);
            }

            List<byte> args = new List<byte>();
            args.Add((byte)'0');
            args.Add((byte)'2');
            args.AddRange(GetTextBytes(address));
            SendCommand(CommandCodes.Invoice, args.ToArray());
        }

        public void SendInvoiceTax(string taxNo, string bulstat)
        {
            //ANSI
            if (string.IsNullOrEmpty(taxNo))
            {
                taxNo = " ";
            }
            else if (taxNo.Length > 13)
            {
                taxNo = taxNo.Substring(0, 13);
            }
            if (string.IsNullOrEmpty(bulstat))
            {
                bulstat = " ";
            }
            else if (bulstat.Length > 12)
            {
                bulstat = bulstat.Substring(0, 12);
            }

            List<byte> args = new List<byte>();
            args.Add((byte)'0');
            args.Add((byte)'3');
            // Both tax fields are padded to fixed widths of 13 and 12 characters so the second
            // field starts at a known offset.
            args.AddRange(GetTextBytes(taxNo.PadRight(13)));
            args.AddRange(GetTextBytes(bulstat.PadRight(12)));
            SendCommand(CommandCodes.Invoice, args.ToArray());
        }

        public void SendInvoiceLiablePerson(string liablePerson)
        {
            //ANSI
            if (string.IsNullOrEmpty(liablePerson))
            {
                liablePerson = " ";
            }
            else if (liablePerson.Length > 35)
            {
                liablePerson = liablePerson.Substring(0, 35);
            }

            List<byte> args = new List<byte>();
            args.Add((byte)'0');
            args.Add((byte)'4');
            args.AddRange(GetTextBytes(liablePerson));
            SendCommand(CommandCodes.Invoice, args.ToArray());
        }

        public override void RegisterCash(double amount)
        {
            //DLE SOH ‘2’ LA1 LA2 O1 N10 N9 N8 N7 N6 N5 N4 N3 N2 N1 N0 CRC1 CRC2 ETX 
            StringBuilder args = new StringBuilder();
            // The sign digit is taken from the unrounded amount. The cap is applied before Abs, so
            // it limits only positive amounts.
            args.Append(amount < 0 ? '1' : '0');
            args.Append('0');
            amount = Math.Round(amount * 100, MidpointRounding.AwayFromZero);
            amount = Math.Min(amount, 999999999999.0);
            amount = Math.Abs(amount);

            // An empty group separator keeps large amounts as plain digits before they are padded
            // to twelve.
            NumberFormatInfo format = new NumberFormatInfo
            {
                NumberGroupSeparator = string.Empty
            };

            // The amount is in hundredths, so 12.34 is sent as "000000001234".
            args.Append(amount.ToString(format).PadLeft(12, '0'));
            this.SendCommand(CommandCodes.RegisterCash, GetTextBytes(args.ToString()));
        }
        #endregion

        #region IPaperFeed members

        //Отстъп хартия в брой линии
        public override void PaperFeed(int lines)
        {
            // The number of lines is clamped to 1 to 99 so it fits the two-digit field.
            lines = Math.Max(lines, 1);
            lines = Math.Min(lines, 99);

            SendCommand(CommandCodes.LineFeed, this.defaultEnc.GetBytes(lines.ToString("00")));
        }

        #endregion

        #region IFiscalPrinter members

        //Работна дата и час в принтера
        public override void GetDateTime(out DateTime printerDateTime)
        {
            this.SendCommand(CommandCodes.GetDateTime, new byte[0]);
            // This reads what the last exchange stored. If no frame came back, receivedArguments
            // may hold an earlier reply or be null.
            string dateTime = this.defaultEnc.GetString(this.receivedArguments);
            if (!string.IsNullOrEmpty(this.logicalAddress) && dateTime.StartsWith(this.logicalAddress, StringComparison.Ordinal))
            {
                dateTime = dateTime.Substring(this.logicalAddress.Length);
            }

            // Only minutes are parsed. If the text does not match, an error is raised.
            string dateTimeFormat = "yyMMddHHmm";
            if (!DateTime.TryParseExact(dateTime, dateTimeFormat, null, DateTimeStyles.None, out printerDateTime))
            {
                throw new HardwareErrorException(new ErrorState(ERR_CONTROL_RESULT, HardwareErrorSeverity.Fatal));
            }
        }

        //Връща статус на принтера
        public override void GetStatus()
        {
            this.SendCommand(CommandCodes.GetStatus, new byte[0]);
        }

        /// <summary>
        /// Дневен фискален отчет без нулиране на оборотите
        /// </summary>
        public override void DailyXReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            // X and Z reports differ only in this argument string. Closure and the amounts are
            // always returned empty.
            this.SendCommand(CommandCodes.DailyReport, this.defaultEnc.GetBytes("0001"));
            //Задачата е успешно изпълнена
            closure = string.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        public override void DailyZReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            this.SendCommand(CommandCodes.DailyReport, this.defaultEnc.GetBytes("2020"));
            //Задачата е успешно изпълнена
            closure = string.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        /// <summary>
        /// Дневен финасов отчет на КЛЕН
        /// </summary>
        public override void DailyEJReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            this.SendCommand(CommandCodes.DailyEJReport, new byte[0]);
            //Задачата е успешно изпълнена
            closure = string.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        /// <summary>
        /// Подробен фискален отчет по номер на Z отчет
        /// </summary>
        public override void DetailFMReportByNumbers(int start, int end)
        {
            start = Math.Min(start, 9999);
            start = Math.Max(start, 0);
            end = Math.Min(end, 9999);
            end = Math.Max(end, 0);

            // The numbers are clamped to 0 to 9999 and then ordered, so a reversed range is
            // swapped rather than rejected.
            int firstNumber = Math.Min(end, start);
            int lastNumber = Math.Max(end, start);

            // The leading "00" selects the detailed report and "01" the short one. Both use the
            // same command code.
            StringBuilder args = new StringBuilder("00");
            args.Append(firstNumber.ToString("0000"));
            args.Append(lastNumber.ToString("0000"));
            SendCommand(CommandCodes.FMReportByNumbers, this.defaultEnc.GetBytes(args.ToString()));
        }

        /// <summary>
        /// Кратък фискален отчет по номер на Z отчет
        /// </summary>
        public override void ShortFMReportByNumbers(int start, int end)
        {
            start = Math.Min(start, 9999);
            start = Math.Max(start, 0);
            end = Math.Min(end, 9999);
            end = Math.Max(end, 0);

            int firstNumber = Math.Min(end, start);
            int lastNumber = Math.Max(end, start);

            StringBuilder args = new StringBuilder("01");
            args.Append(firstNumber.ToString("0000"));
            args.Append(lastNumber.ToString("0000"));
            SendCommand(CommandCodes.FMReportByNumbers, this.defaultEnc.GetBytes(args.ToString()));
        }

        /// <summary>
        /// Подробен фискален отчет по дата на Z отчет
        /// </summary>
        public override void DetailFMReportByDates(DateTime start, DateTime end)
        {
            // "02" and "03" choose the detailed and short report by dates. Each date is written as
            // dd-MM-yy with the dashes included.
            StringBuilder args = new StringBuilder("02");
            args.Append(start.ToString("dd-MM-yy"));
            args.Append(end.ToString("dd-MM-yy"));
            SendCommand(CommandCodes.FMReportByDates, this.defaultEnc.GetBytes(args.ToString()));
        }

        /// <summary>
        /// Кратък фискален отчет по дата на Z отчет
        /// </summary>
        public override void ShortFMReportByDates(DateTime start, DateTime end)
        {
            StringBuilder args = new StringBuilder("03");
            args.Append(start.ToString("dd-MM-yy"));
            args.Append(end.ToString("dd-MM-yy"));
            SendCommand(CommandCodes.FMReportByDates, this.defaultEnc.GetBytes(args.ToString()));
        }

        #endregion

        #region Send/Receive Message Members

        /// <summary>
        /// Създава данните подавани към принтера съгласно протокола ISL.
        /// </summary>
        /// <param name="cmdID">Идентификатор на командата</param>
        /// <param name="data">Данни - аргументи</param>
        /// <returns>Данните във вид на масив от байтове</returns>
        private byte[] SetupMessage(byte cmdID, IEnumerable<byte> data)
        {
            // The frame is built in ASCII while the arguments arrive already encoded, so only the
            // address and command id pass through this encoding.
            Encoding encoding = Encoding.ASCII;
            List<byte> result = new List<byte>();

            // Пишем STX
            result.Add((byte)CommandSymbol.STX);

            // Пишем адреса на устройството
            result.AddRange(encoding.GetBytes(this.logicalAddress));

            // Пишем идентификатор на командата
            if (cmdID != 0)
            {
                // A command id of 0 writes no id at all, so the data must then carry the whole
                // command text.
                result.AddRange(encoding.GetBytes(cmdID.ToString("X2")));
            }

            // Пишем данните - аргументите
            result.AddRange(data);

            // The length counts the bytes so far plus five more: the two length digits, the two
            // checksum digits and ETX. With 20 bytes before this point the length is 25, sent as
            // the nibbles 1 and 9 offset from '0'.
            int numBytes = result.Count + 5;
            // Each nibble is added to '0', so values 10 to 15 come out as the characters after
            // '9', not as hex letters. Lengths above 255 lose their high bits.
            result.Add((byte)(((numBytes >> 4) & 0xF) + (byte)'0'));
            result.Add((byte)(((numBytes >> 0) & 0xF) + (byte)'0'));

            // Изчисляваме контролната сума
            // Обхваща накрая за начало и край
            // Съгласно документацията контролната сума обхваща
            // всички данни от решетката до ETX
            int textSum = 0;
            // The checksum is summed after the length digits are appended, so it covers STX,
            // address, command, data and length.
            for (int i = 0; i < result.Count; i++)
            {
                textSum += result[i];
            }

            // Only the low byte of the sum is kept and sent as two '0'-offset nibbles. A sum of
            // 0x1A3 is sent as the nibbles 0xA and 0x3.
            textSum = textSum & 0xFF;
            result.Add((byte)(((textSum >> 4) & 0xF) + (byte)'0'));
            result.Add((byte)((textSum & 0xF) + (byte)'0'));

            result.Add((byte)CommandSymbol.ETX);
            return result.ToArray();
        }

        /// <summary>
        /// Изпраща данни по протоокол ISL.
        /// </summary>
        /// <param name="cmdID">Идентификатор на командата, която принтера да изпълни</param>
        /// <param name="data">Данни - аргументи акоето се изисква</param>
        private void SendCommand(CommandCodes cmdID, byte[] data)
        {
            this.SendCommand((byte)cmdID, data);
        }

        /// <summary>
        /// Изпраща данни по протокола ISL, пригответи предварително.
        /// </summary>
        /// <param name="data">Данни във вид на масив от байтове</param>
        private void SendCommand(byte cmdID, byte[] data)
        {
            byte[] msg = this.SetupMessage(cmdID, data);
            byte result;
            lock (this.syncRoot)
            {
                // Опитваме съгласно предварително дефинирания брой опити
                // Обикновенно "MaxSendRetries" е 1 при ISL,
                for (result = 0; result < this.Connector.MaxSendRetries; result++)
                {
                    // A disconnected connector raises an offline error, so the caller knows the
                    // command was not sent.
                    if (!this.Connector.IsConnected)
                    {
                        throw new HardwareErrorException(new ErrorState(ERR_IS_OFFLINE, HardwareErrorSeverity.Fatal));
                    }

                    #region Send

                    try
                    {
                        this.Connector.SendMessage(msg);
                        // The error state is cleared once the send succeeds, before the reply is
                        // read, so a later failure in the reply leaves it empty unless it sets its
                        // own state.
                        lastErrorState.Clear();

                        #region Recieve

                        this.receivedMessage = this.GetResponse();

                        //Ако принтера е върнал отговор
                        //извличаме върнатите аргументи
                        if (this.receivedMessage.Length > 0)
                        {
                            this.SetReceivedMessageArgument(this.receivedMessage);
                        }

                        #endregion

                        return;
                    }
                    //Ако принтера не е приел команадата
                    //очакваме paper out или battery low съобщение
                    catch (CommandNotAcknowledgedException)
                    {
                        Thread.Sleep(this.Connector.SendRetryWait);
                    }

                    #endregion
                }
            }

            //Не е изпълнена командата
            lastErrorState.SetError(ERR_CONTROL_NOT_EXECUTED);
            throw new HardwareErrorException(lastErrorState);
        }

        //Запаметява в полето receivedArguments аргументите
        private void SetReceivedMessageArgument(byte[] messageResult)
        {
            if (messageResult == null)
            {
                throw new ArgumentNullException(ERR_CONTROL_RESULT);
            }

            // Проверяваме за грешки в управляващите байтове 
            // в началото и в края, след което запаметяваме резултата
            if (messageResult.Length < 6 ||
                messageResult[0] != (byte)CommandSymbol.STX ||
                messageResult[messageResult.Length - 1] != (byte)CommandSymbol.ETX)
            {
                throw new ArgumentException(ERR_CONTROL_RESULT);
            }

            //Изваждаме аргументите подадени от контролера
            //Това са всички освен управляващите байтове
            List<byte> command = new List<byte>();
            // Argument extraction drops STX and the last five bytes (length, checksum and ETX), so
            // the address and any command echo stay in receivedArguments.
            for (int i = 1; i < messageResult.Length - 5; i++)
            {
                command.Add(messageResult[i]);
            }

            this.receivedArguments = command.ToArray();
        }

        //Чете върнатите от свързанио устройство данни
        private byte[] GetResponse()
        {
            List<byte> receivedBytes = new List<byte>();
            byte read = (byte)ReplyCodes.Wait;
            // The counter only advances on a failed read, so a device that keeps sending bytes
            // without a stop byte keeps this loop running. With a 1 ms read timeout, 50 retries
            // and 50 ms waits, a silent device gives up after roughly 2.5 seconds.
            for (int i = 0; i < this.Connector.MaxReceiveRetries; )
            {
                try
                {
                    read = this.Connector.ReceiveByte();

                    // първо чакаме за символ за начало - STX (0x02)
                    if (receivedBytes.Count != 0 ||
                        (read == (byte)CommandSymbol.STX))
                    {
                        receivedBytes.Add(read);
                    }

                    // Ако получим Оповестително съобщение или Отговор за
                    // успешна операция или край на отговор ETX то спираме. 
                    // Ако няма повече отговори ще се получат команди
                    if (read == (byte)ReplyCodes.NotAcknoledged ||
                        read == (byte)ReplyCodes.Acknoledged ||
                        read == (byte)CommandSymbol.ETX)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Drop exception, continue with retries, don't terminate message processing.
                    // Този Read timeout е подразбиращо, а не е определен от драйвера!
                    // A Read timeout is the standard, it's not owned by the driver!
                    Thread.Sleep(this.Connector.ReceiveRetryWait);
                    i++;
                }
            }

            // read keeps the last byte seen. If nothing arrived it is still Wait, which becomes
            // the retryable CommandNotAcknowledgedException, while NAK is fatal.
            if (read == (byte)ReplyCodes.NotAcknoledged)
            {
                throw new HardwareErrorException(new ErrorState(ERR_NOT_ACKNOWLEDGED, HardwareErrorSeverity.Fatal));
            }
            else if (read == (byte)ReplyCodes.Wait)
            {
                throw new CommandNotAcknowledgedException(ERR_CONTROL_NOT_EXECUTED);
            }

            return receivedBytes.ToArray();
        }

        #endregion

        #region Enums

        //Кодове за получаваните от принтера управляващи символи
        public enum ReplyCodes
        {
            //Изпълнение на задачата не е завършено. Трябва да се изпрати команда за проверка на състоянието. Това съобщение не се поддържа от някои модели фискални принтери.
            Wait = 5,

            //Получен е правилен отговор. Задачата е успешно изпълнена. Не трябва да се изпраща нова команда преди този отговор. 
            Acknoledged = 6,

            //Получен е неправилен отговор (ню Ack). Съобщава за грешка. 
            NotAcknoledged = 21 // 0x15 
        }

        protected enum CommandCodes
        {
            AddPercentDiscount = 0x47,
            AddItem = 0x43,
            /// <summary>
            /// Some codes are given as characters. 'D' is 0x44, right after AddItem's 0x43.
            /// </summary>
            AddItemLong = (int)'D',
            DailyReport = (int)'Q',
            DailyEJReport = (int)'W',
            FreeText = 0x81,
            FMReportByDates = (int)'U',
            FMReportByNumbers = (int)'V',
            GetStatus = 0xF8,
            GetDateTime = 0xF3,
            SetDateTime = 0x73,
            Invoice = 0x50,
            LineFeed = 0x60,
            RegisterCash = 0x61,
            Subtotal = (int)'H',
            Total = (int)'I',
            SetVATRates = 0x74,
            /// <summary>
            /// Passing this code makes SetupMessage leave out the command id.
            /// </summary>
            UserDefined = 0,
            Void = (int)'E'
        }

        //Payment Mode - Начин на плащане
        public enum ISLPaymentMethod
        {
            Cash,    //В брой
            Payment1,  //Чек
            Payment2,  //Кредит
            Payment3,  //Суичове
        }

        public enum VoidType
        {
            All,    //Сторно на всички операции
            Last    //Сторно на последната операция
        }
        #endregion
    }
}
