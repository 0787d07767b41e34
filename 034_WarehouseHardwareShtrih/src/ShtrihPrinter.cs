/*
 * Drives a fiscal receipt printer over a serial connector by turning each public operation into
 * one or more command frames. Operations build argument bytes, mostly as little-endian pairs of
 * decimal digits from From0toN, and pass them to _Func_c_Send_Mes. That method frames them with
 * _Func_c_ConstructMessage, runs the ENQ/NAK/ACK exchange and leaves the printer's answer frame in
 * receivedMessage. Func_Get_Status parses that frame into StatuSH, which ExecutePreCommand checks
 * before receipts, cash movements and non-fiscal documents start. Payment totals accumulate in
 * pSettings between OpenFiscal and CloseFiscal, and Connect resets pSettings before its first
 * query because every frame carries the operator number stored there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;

namespace Warehouse.Hardware.Shtrih
{
    // Base class for all cash-register devices - contains only the main operations
    public abstract partial class ShtrihPrinter : CashReceiptPrinterBase<SerialDeviceConnector>, ILicenseConsumer
    {
        /// <summary>
        /// Holds a command byte together with its argument bytes, the same two values
        /// _Func_c_ConstructMessage turns into a frame.
        /// </summary>
        protected class ShtrihMessage
        {
            public ShtrihMessage(byte command, IEnumerable<byte> commandArgs)
            {
                CommandArgs = commandArgs;
                Command = command;
            }

            public byte Command { get; set; }
            public IEnumerable<byte> CommandArgs { get; set; }
        }
        
        #region Data structures

        /// <summary>
        /// Per-receipt state. NumOp is converted to a number and encoded into every outgoing frame.
        /// The Top fields are running payment totals that Payment adds to and CloseFiscal sends.
        /// Func_e_InitPrinterSettings replaces the whole struct, which zeroes the totals.
        /// </summary>
        private struct PrinterSettings
        {
            public string NumOp;
            public char NumTab;
            public bool[] sNumNal;
            public double TopCash;
            public double TopByCart;
            public double TopByClient;
            public double TopByCredit;

            public bool ProcNal;
        }

        /// <summary>
        /// Flags decoded from bits 0 to 11 of the two-byte option word in the status reply;
        /// ExecutePreCommand requires fOptPrintLogo to be set.
        /// </summary>
        private struct OptionsStatusSH
        {
            public bool fOptWorkClose;
            public bool fOptWorkClosePast24;
            public bool fOptWorkCloseMore24;
            public bool fOptKKM_Open24;
            public bool fOptKKM_Protect;
            public bool fOptKKM_NotClean;
            public bool fOptKKM_TabKlishe;
            public bool fOptPrintLogo;
            public bool fOptPrintNote;
            public bool fOptPrintDepartCant;
            public bool fOptPrintClishe;
            public bool fOptPrintAssortment;
        }
        private struct DopOptionsStatusSH
        {
            public bool fDopOptionVMODE;
            public bool fDopOptionLANGU;
            public bool fDopOptionNULIS;
            public bool fDopOptionECRBY;
            public bool fDopOptionECRBFD;
            public bool fDopOptionECRNoPrintBFD;
            public bool fDopOptionOpenRCPFD;
            public bool fDopOptionCutRCPFD;
        }
        /// <summary>
        /// Decoded status reply, refreshed by every Func_Get_Status call; ExecutePreCommand reads
        /// Mode, SubMode and Opt, and other methods read NumReceipt and NumDoc.
        /// </summary>
        private struct StateStatusSH
        {
            public byte comByte; // Код команды
            public int Error; // Код ошибки
            public string NumZav; // Зав. № ККМ
            public string NumZavDigits;
            public string Ver; // Версия ПО
            public short NumZ;
            public int NumDoc; // № документа
            public OptionsStatusSH Opt; // Перечень флагов Option
            public ShtrihPrinter.PrinterMode Mode; //  Режим ККТ
            public ShtrihPrinter.SubMode SubMode; // Подрежим ККТ
            public int OpDoc;
            public string VerFP;
            public string BuildFP;
            public string DateVer;
            public string Sdate; // Дата
            public string Dtime; // Время
            public DopOptionsStatusSH DopOpt; // Перечень флагов DopOption
            public string NumReceipt;  // Номер текущего чека
            public int FreeRecords;
            public int NumRereg;
            public int NumReregLeft;
            public int NumFiscalLeft;
            public string fNumData;
        }

        #endregion

        #region Class variables
        /// <summary>
        /// Set by _Func_c_Get_AnsMes from the command byte of the answer frame.
        /// </summary>
        protected CommandCodes receivedCommand; // Код команды, полученной от ККМД
        /// <summary>
        /// Last frame returned by a successful _Func_c_Send_Mes; Func_Get_Status parses it right
        /// after sending, so any send in between would replace it.
        /// </summary>
        protected byte[] receivedMessage; // Сообщение, полученное от ККМД
        /// <summary>
        /// Holds a whole copy of the answer frame for commands other than GetStatus, and is left
        /// empty after a status answer.
        /// </summary>
        protected byte[] receivedArguments; // Аргументы сообщения, полученного от ККМД
        private PrinterSettings pSettings; // Параметры ККТ
        private string currentNumber; // Номер текущего чека
        private StateStatusSH StatuSH; // Структура - состояние УПТК
        /// <summary>
        /// Built on the first read of SupportedCommands and reused afterwards.
        /// </summary>
        private List<DeviceCommands> _supportedCommands;
        /// <summary>
        /// Taken from the connect parameters; while it is false, OpenCashDrawer does nothing.
        /// </summary>
        private bool _hasDrawer;
        /// <summary>
        /// Counts items added since the last OpenFiscal; AddItem compares it with 5 when no trial
        /// license is found and the trial period has expired.
        /// </summary>
        private int _itemsRegistered;
        /// <summary>
        /// Found by Reinit; null means no stored license passed CheckTrialLicenseIsValid.
        /// </summary>
        private License trialLicense;
        #endregion

        #region Class constructors

        // Constructor with default settings
        protected ShtrihPrinter()
        {
            // Timeouts are in milliseconds. A read that waits longer ends _Func_message_Get_RecMes
            // with whatever bytes have arrived, and the retry loop swallows send timeouts.
            Connector.ReadTimeout = PORT_READ_TIMEOUT;
            Connector.WriteTimeout = PORT_WRITE_TIMEOUT;
        }
        #endregion

        public override List<DeviceCommands> SupportedCommands
        {
            get
            {
                // The list is created once and the same instance is returned on later reads, so
                // any change a caller makes to it is seen by every later caller.
                if (_supportedCommands == null)
                {
                    _supportedCommands = new List<DeviceCommands>();
                    _supportedCommands.Add(DeviceCommands.OpenCashDrawer);
                    _supportedCommands.Add(DeviceCommands.GetLastDocumentNumber);
                    _supportedCommands.Add(DeviceCommands.OpenFiscal);
                    _supportedCommands.Add(DeviceCommands.AddItem);
                    _supportedCommands.Add(DeviceCommands.PrintTextFiscal);
                    _supportedCommands.Add(DeviceCommands.Payment);
                    _supportedCommands.Add(DeviceCommands.CloseFiscal);
                    _supportedCommands.Add(DeviceCommands.OpenNonFiscal);
                    _supportedCommands.Add(DeviceCommands.PrintTextNonFiscal);
                    _supportedCommands.Add(DeviceCommands.CloseNonFiscal);
                    _supportedCommands.Add(DeviceCommands.PaperFeed);
                    _supportedCommands.Add(DeviceCommands.PaperCut);
                    _supportedCommands.Add(DeviceCommands.RegisterCash);
                    _supportedCommands.Add(DeviceCommands.DailyXReport);
                    _supportedCommands.Add(DeviceCommands.DailyZReport);
                    _supportedCommands.Add(DeviceCommands.DetailFMReportByNumbers);
                    _supportedCommands.Add(DeviceCommands.ShortFMReportByNumbers);
                    _supportedCommands.Add(DeviceCommands.DetailFMReportByDates);
                    _supportedCommands.Add(DeviceCommands.ShortFMReportByDates);
                    _supportedCommands.Add(DeviceCommands.VoidFiscal);
                }
                return _supportedCommands;
            }
        }

        #region General block of functions

        //Функция преобразовывает число в массив из ProbelParamSht
        //элементов по ProbelParamInt десятичных знаков
        private byte[] From0toN(double X, short ProbelParamInt, short ProbelParamSht)
        {
            byte[] Result = new byte[ProbelParamSht];
            // Builds a format such as {0:d10} for five bytes, so the scaled value is written as
            // exactly 2×N zero-padded decimal digits; the value must be non-negative and fit in
            // that many digits for the pairs below to line up.
            string Str = "{0:" + "d" + (ProbelParamSht * 2) + "}";
            // Scales by 10 to the power ProbelParamInt and rounds half away from zero, e.g. 0.125
            // with two decimals gives 12.5, which rounds to 13.
            Str = string.Format(Str, (long)Math.Round(X * Math.Pow(10, ProbelParamInt), MidpointRounding.AwayFromZero));
            for (int i = 0; i < ProbelParamSht; i++)
            {
                // Takes digit pairs from the right end and parses each pair as hex, so each byte
                // holds two decimal digits, lowest pair first: 12.34 with two decimals and five
                // bytes becomes 0000001234, then 0x34, 0x12, 0x00, 0x00, 0x00.
                Result[i] = Convert.ToByte(Str.Substring((ProbelParamSht - i - 1) * 2, 2), 16);
            }
            return Result;
        }

        private byte[] From0to5(double X, short Razmer)
        {
            // Encodes whole numbers the same way with no decimal shift, e.g. 120 in two bytes
            // gives 0x20, 0x01.
            return From0toN(X, 0, Razmer);
        }

        private long From5Bytes(byte[] aMessage)
        {
            IEnumerator iEnumerator = aMessage.GetEnumerator();
            String S = String.Empty;
            while (iEnumerator.MoveNext())
            {
                // Each byte is prepended as two hex digits, so the last byte ends up most
                // significant.
                S = String.Format("{0:X2}", iEnumerator.Current) + S;
            }
            // Parses the result as a plain binary little-endian number, unlike the decimal pairs
            // From0toN writes: 0x34, 0x12 reads back as 0x1234, which is 4660.
            return Convert.ToInt64(S.Trim(), 16);
        }
        private BitArray From1To8Bits(byte[] X)
        {
            //строку из байтов превращаем в строку из бит, потом эту строку превратим в массив бит
            String Str = String.Empty;
            for (int i = 0; i < X.Length; i++)
            {
                // Later bytes are placed to the left, and each byte is written most significant
                // bit first.
                Str = Convert.ToString(X[i], 2).PadLeft(8, '0') + Str;
            }
            char[] Charr = Str.ToCharArray(); // строка бит в массив бит
            BitArray XBits = new BitArray(Charr.Length); // сами биты, логические
            for (Int32 k = 0; k <= (Charr.Length - 1); k++)
            {
                // Reads the string from its right end, so bit k is bit k mod 8 of byte k / 8: the
                // bytes 0x01, 0x80 set bits 0 and 15.
                XBits[k] = Convert.ToBoolean((byte)Charr[Charr.Length - k - 1] - '0');
            }
            return XBits;
        }

        private short From1To8BitsHalf(byte X)
        {
            String Str = string.Empty;
            Str = Convert.ToString(X, 2).PadLeft(8, '0');
            // Keeps the last four characters of the 8-digit binary form, which are the low four
            // bits: 0x38 gives 1000, which is 8.
            Str = Str.Substring(4, 4);
            return Convert.ToInt16(Str, 2);
        }

        #endregion

        #region Efficient blocks of functions

        /// <summary>
        /// Maps bits 0 to 11 of the two option bytes to the flags in order; bits 12 to 15 are
        /// ignored.
        /// </summary>
        private OptionsStatusSH Func_0_17(byte[] X)
        {
            //W1Option
            BitArray OptSH = From1To8Bits(X);
            //формирование структуры OptionsStatusSH
            return new OptionsStatusSH
            {
                fOptWorkClose = OptSH[0],
                fOptWorkClosePast24 = OptSH[1],
                fOptWorkCloseMore24 = OptSH[2],
                fOptKKM_Open24 = OptSH[3],
                fOptKKM_Protect = OptSH[4],
                fOptKKM_NotClean = OptSH[5],
                fOptKKM_TabKlishe = OptSH[6],
                fOptPrintLogo = OptSH[7],
                fOptPrintNote = OptSH[8],
                fOptPrintDepartCant = OptSH[9],
                fOptPrintClishe = OptSH[10],
                fOptPrintAssortment = OptSH[11]
            };
        }

        /// <summary>
        /// Applies the same mapping to the single extra-option byte, using bits 0 to 7.
        /// </summary>
        private DopOptionsStatusSH Func_0_18(byte[] X)
        {
            //W1DopOption
            BitArray OptDopSH = From1To8Bits(X);
            //формирование структуры DopOptionsStatusSH
            return new DopOptionsStatusSH
            {
                fDopOptionVMODE = OptDopSH[0],
                fDopOptionLANGU = OptDopSH[1],
                fDopOptionNULIS = OptDopSH[2],
                fDopOptionECRBY = OptDopSH[3],
                fDopOptionECRBFD = OptDopSH[4],
                fDopOptionECRNoPrintBFD = OptDopSH[5],
                fDopOptionOpenRCPFD = OptDopSH[6],
                fDopOptionCutRCPFD = OptDopSH[7]
            };
        }

        private void Func_Get_Status(byte[] Mes)
        {
            // Drops the first three bytes of the answer frame and reads every field at a fixed
            // offset from there, so the frame needs at least 50 bytes or an index error is thrown.
            byte[] MesImmedStatus = new byte[Mes.Length - 3];
            for (int i = 3; i < Mes.Length; i++)
            {
                MesImmedStatus[i - 3] = Mes[i];
            }
            StatuSH.comByte = MesImmedStatus[0];
            StatuSH.Error = MesImmedStatus[1];
            // Two bytes are taken as characters and joined with a hyphen.
            StatuSH.NumZav = (char)MesImmedStatus[2] + "-" + (char)MesImmedStatus[3];
            // Two-byte little-endian values go through From5Bytes, which reads them as binary
            // rather than decimal pairs.
            StatuSH.NumZavDigits = From5Bytes(new byte[] { MesImmedStatus[4], MesImmedStatus[5] }).ToString();
            StatuSH.Ver = String.Format("{0}-{1}-{2}", MesImmedStatus[6], MesImmedStatus[7], MesImmedStatus[8]);
            StatuSH.NumZ = MesImmedStatus[9];
            StatuSH.NumDoc = (int)From5Bytes(new byte[] { MesImmedStatus[10], MesImmedStatus[11] });
            StatuSH.Opt = Func_0_17(new byte[] { MesImmedStatus[12], MesImmedStatus[13] });
            // Only the low nibble of the mode byte selects the mode.
            StatuSH.Mode = (ShtrihPrinter.PrinterMode)From1To8BitsHalf(MesImmedStatus[14]);
            StatuSH.SubMode = (SubMode)MesImmedStatus[15];
            StatuSH.OpDoc = MesImmedStatus[16];
            StatuSH.VerFP = (char)MesImmedStatus[17] + "-" + (char)MesImmedStatus[18];
            StatuSH.BuildFP = From5Bytes(new byte[] { MesImmedStatus[19], MesImmedStatus[20] }).ToString();
            StatuSH.DateVer = String.Format("{0}-{1}-{2}", MesImmedStatus[21], MesImmedStatus[22], MesImmedStatus[23]);
            StatuSH.Sdate = String.Format("{0}-{1}-{2}", MesImmedStatus[24], MesImmedStatus[25], MesImmedStatus[26]);
            StatuSH.Dtime = String.Format("{0}-{1}-{2}", MesImmedStatus[27], MesImmedStatus[28], MesImmedStatus[29]);
            StatuSH.DopOpt = Func_0_18(new byte[] { MesImmedStatus[30] });
            StatuSH.NumReceipt = From5Bytes(new byte[] { MesImmedStatus[31], MesImmedStatus[32], MesImmedStatus[33], MesImmedStatus[34] }).ToString();
            StatuSH.FreeRecords = (int)From5Bytes(new byte[] { MesImmedStatus[35], MesImmedStatus[36] });
            StatuSH.NumRereg = (int)From5Bytes(new byte[] { MesImmedStatus[37], MesImmedStatus[38] });
            StatuSH.NumReregLeft = MesImmedStatus[39];
            StatuSH.NumFiscalLeft = MesImmedStatus[40];
            // The six-byte value is left-padded with zeros to twelve digits.
            StatuSH.fNumData = From5Bytes(new byte[] { MesImmedStatus[41], MesImmedStatus[42], MesImmedStatus[43], MesImmedStatus[44], MesImmedStatus[45], MesImmedStatus[46] }).ToString().PadLeft(12, '0');
        }

        private int Func_Get_LineLength(CommandCodes Com)
        {
            // Gives the LEN byte for each command, which counts the command byte, the four
            // operator bytes and the argument bytes; _Func_c_ConstructMessage pads the frame with
            // zeros up to this count. ItemSale sends 51 argument bytes, so 1+4+51 = 56 is padded
            // to 60. Payment sends 66, which gives exactly 71. Commands not listed get 5.
            switch (Com)
            {
                case CommandCodes.PrintText: 
                    return LINELENGTH + 10;

                case CommandCodes.ItemSale:
                    return 60;

                case CommandCodes.ItemRefund:
                    return 60;

                case CommandCodes.Payment:
                    return 71;

                case CommandCodes.OpenDay:
                    return 5;

                case CommandCodes.OpenFiscalDocument:
                    return 6;

                case CommandCodes.PeriodReport:
                    return 12;

                case CommandCodes.NumberReport:
                    return 10;

                case CommandCodes.LineOut:
                    return 7;

                case CommandCodes.PrintBarcode:
                    return 10;

                case CommandCodes.CutPaper:
                    return 6;

                case CommandCodes.PrinterXReport:
                    return 5;

                case CommandCodes.PrinterZReport:
                    return 5;

                case CommandCodes.GetRegisterByID:
                    return 6;

                case CommandCodes.OpenCashDrawer:
                    return 6;

                case CommandCodes.Increase:
                    return 54;

                case CommandCodes.Discount:
                    return 54;

                case CommandCodes.GetStatus:
                    return 5;

                case CommandCodes.Annulment:
                    return 5;

                case CommandCodes.CopyLastReceipt:
                    return 5;

                case CommandCodes.PrintHeader:
                    return 37;

                case CommandCodes.PayIn:
                    return 10;

                case CommandCodes.PayOut:
                    return 10;
                
                default:
                    return 5;
            }
        }
        #endregion

        #region Interface implementation

        /// <summary>
        /// Initializes the device driver.
        /// </summary>
        public override void Initialize()
        {
            // Sends a status query, so the connector must already be open; the receipt number
            // comes from offsets 31 to 34 of the status data.
            currentNumber = Func_spc_Get_CurrentNum().Trim();
            // Loads the licenses first, so trialLicense is set before this object is registered as
            // a license consumer.
            Reinit();
            BusinessDomain.RegisterLicenseConsumer(this);
        }

        public override void Connect(ConnectParametersCollection parameters)
        {
            // Resets pSettings before Initialize sends its first frame, since every frame encodes
            // the operator number NumOp held there.
            Func_e_InitPrinterSettings();
            try
            {
                if (!Connector.IsConnected)
                    Connector.Connect();
                Initialize();
                _hasDrawer = (bool)parameters[ConnectParameters.HasDrawer];
            }
            catch (System.IO.IOException exc) {
                // Port I/O errors and access errors are both reported as the same connect error,
                // with the original exception kept as the inner one.
                throw new HardwareErrorException(new ErrorState(Resources.ErrorUnableToConnectToDevice, HardwareErrorSeverity.Error), exc);
            }
            catch (UnauthorizedAccessException exc) {
                throw new HardwareErrorException(new ErrorState(Resources.ErrorUnableToConnectToDevice, HardwareErrorSeverity.Error), exc);
            }

            // Reached only after the device has answered the status query in Initialize.
            base.Connect(parameters);
        }

        public override void Disconnect()
        {
            if(Connector != null && Connector.IsConnected)
                Connector.Disconnect();
        }

        public override void OpenCashDrawer() {
            // Without a configured drawer the call returns silently instead of raising an error.
            if (_hasDrawer) 
                _Func_c_Send_Mes(CommandCodes.OpenCashDrawer, new byte[] { });
        }

        #endregion

        #region Additional functions

        private void Func_e_InitPrinterSettings()
        {
            // Operator number 0001 becomes 1 and is encoded as 0x01, 0x00, 0x00, 0x00 in every
            // frame; the new struct also zeroes all payment totals.
            pSettings = new PrinterSettings { NumOp = "0001", NumTab = '\0', sNumNal = new bool[5] };
        }

        private bool ExecutePreCommand()
        {
            // Refreshes StatuSH first, so every check below uses the printer's current state.
            Func_Get_Status();

            bool flagKKMP = true;
            bool flagKKMO = true;
            bool flagKKMZ = true;
            // Returns true only when the mode is ReportRejecting, ReportGeneration or
            // HalfStatusSaving, the logo option bit is set and the sub-mode is RecievePayments.
            // DataReady or a cleared option bit throws. Other cases just return false, which
            // callers treat as a silent skip.
            switch (StatuSH.Mode)
            {
                // 08h : Отчет без гашения
                case ShtrihPrinter.PrinterMode.ReportRejecting: {
                        // In this mode an annulment is sent and the check can still pass.
                        Annulment();
                        break;
                    }
                // 03h : Режим заблокирован, ожидается код подтверждения
                // продолжения эксплуатации от сервера
                case ShtrihPrinter.PrinterMode.DataReady: {
                        flagKKMP = false;
                        throw new Warehouse.Business.Devices.HardwareErrorException(new Business.Devices.ErrorState(ErrorCodeDescription(HardwareErrors.StateBlocked), HardwareErrorSeverity.Error), null);
                    }
                // 02h : Выдача данных
                case ShtrihPrinter.PrinterMode.ReportGeneration: { } break;
                // 04h : Открытая смена > 24 ч
                case ShtrihPrinter.PrinterMode.HalfStatusSaving: { } break;
                default:
                    {
                        flagKKMP = false;
                        break;
                    }
            }

            // This check runs whatever the mode result was, so a cleared bit throws even when the
            // mode check has already failed.
            if (!StatuSH.Opt.fOptPrintLogo)
            {
                flagKKMZ = false;
                throw new Warehouse.Business.Devices.HardwareErrorException(new Business.Devices.ErrorState(ErrorCodeDescription(HardwareErrors.ZBitEventPError), HardwareErrorSeverity.Error), null);
            }

            SubMode subMode = StatuSH.SubMode;
            // Only the RecievePayments sub-mode lets the check pass.
            if (subMode != ShtrihPrinter.SubMode.RecievePayments) { 
                flagKKMO = false;
            } 

            return (flagKKMP & flagKKMO & flagKKMZ);
        }

        private void OpenDay()
        {
            // Sends the open-day command and then refreshes StatuSH with a status query.
            _Func_c_Send_Mes(CommandCodes.OpenDay, new byte[] { });
            Func_Get_Status();
        }

        private void OpenFiscalDocument(DocType docType)
        {
            // A failed pre-check opens nothing and raises no error.
            if (!ExecutePreCommand()) return;

            // Resets pSettings so payment totals from an earlier receipt don't carry into this
            // one.
            Func_e_InitPrinterSettings();
            CommandCodes com = CommandCodes.OpenFiscalDocument;
            // The enum value of the document type, 0 for a sale, is the only argument byte.
            byte[] messageBody = new byte[] { Convert.ToByte(docType) };

            _Func_c_Send_Mes(com, messageBody);
        }

        public override void OpenFiscal()
        {
            OpenFiscalDocument(DocType.ECRSale);
            // The counter is reset even when the pre-check stopped the document from opening.
            _itemsRegistered = 0;
        }

        public override void AddItem(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup)
        {
            // Limits apply only when no trial license was found and IsTrialPeriodExpired() returns
            // true. In that case a sixth item, a price of 10 or more, or a quantity of 3 or more
            // is rejected before anything is sent.
            var trialLicense = CheckIfTrialLicenseActive();
            if (trialLicense == null && ShtrihLicenseProvider.IsTrialPeriodExpired())
            {
                if (_itemsRegistered >= 5)
                    throw new HardwareErrorException(new ErrorState(ErrorCodeDescription(HardwareErrors.RecordsLimit), HardwareErrorSeverity.Error), null);
                if (price >= 10.0)
                    throw new HardwareErrorException(new ErrorState(ErrorCodeDescription(HardwareErrors.PriceLimit), HardwareErrorSeverity.Error), null);
                if (quantity >= 3.0)
                    throw new HardwareErrorException(new ErrorState(ErrorCodeDescription(HardwareErrors.MeasUnitLimit), HardwareErrorSeverity.Error), null);
            }

            // Counted before sending, so an item whose send fails still counts toward the limit.
            _itemsRegistered++;

            byte vatNum;
            // Tax groups 1 to 5 map to tax numbers 1 to 5, and any other group falls back to 1.
            switch (taxGroup) {
                case FiscalPrinterTaxGroup.Group1: vatNum = 1;
                    break;
                case FiscalPrinterTaxGroup.Group2: vatNum = 2;
                    break;
                case FiscalPrinterTaxGroup.Group3: vatNum = 3;
                    break;
                case FiscalPrinterTaxGroup.Group4: vatNum = 4;
                    break;
                case FiscalPrinterTaxGroup.Group5: vatNum = 5;
                    break;
                default: vatNum = 1;
                    break;
            }

            List<byte> messageBody = new List<byte>();
            // Quantity uses three decimals and price two. Quantity 1.5 becomes 1500, sent as 0x00,
            // 0x15, 0x00, 0x00, 0x00. Price 9.99 becomes 999, sent as 0x99, 0x09, 0x00, 0x00,
            // 0x00.
            messageBody.AddRange(From0toN(quantity, 3, 5));
            messageBody.AddRange(From0toN(price, 2, 5));
            // Five tax bytes, with the tax number in the second position.
            messageBody.AddRange(new byte[] { 0, vatNum, 0, 0, 0 });
            // The name is padded with NUL characters and cut to exactly 36 characters before
            // encoding.
            messageBody.AddRange(defaultEnc.GetBytes(itemName.PadRight(LINELENGTH, '\0').Substring(0, LINELENGTH)));

            CommandCodes com = CommandCodes.ItemSale;
            _Func_c_Send_Mes(com, messageBody);

            // A zero extraPercent sends only the sale line.
            if (extraPercent == 0) return;
            // The amount is price × quantity × extraPercent, rounded to a whole number and made
            // positive, e.g. price 10, quantity 2 and extraPercent -0.1 give 2; the sign only
            // chooses the command below.
            double amount = Math.Abs(Math.Round(price * quantity * extraPercent, 0, MidpointRounding.AwayFromZero));

            messageBody.Clear();
            // The amount is encoded with no decimal shift and followed by the tax number and three
            // zero bytes; the frame is padded to 54, the length of both commands.
            messageBody.AddRange(From0to5(amount, 5));
            messageBody.AddRange(new byte[] { vatNum, 0, 0, 0 });

            if (extraPercent < 0)
                _Func_c_Send_Mes(CommandCodes.Discount, messageBody);
            else
                _Func_c_Send_Mes(CommandCodes.Increase, messageBody);
        }

        /// <summary>
        /// Payment(I5sum(2.2), ST1type)
        /// </summary>
        /// <param name="amountPaid"></param>
        /// <param name="paymentMethod"></param>
        public override void Payment(double amountPaid, BasePaymentType paymentMethod)
        {
            // Adds the amount to a total chosen by payment type: bank transfer to TopByCart, card
            // to TopByClient, coupon to TopByCredit, and anything else to TopCash, which also sets
            // ProcNal.
            switch (paymentMethod)
            {
                case BasePaymentType.BankTransfer: pSettings.TopByCart += amountPaid; break;
                case BasePaymentType.Card: pSettings.TopByClient += amountPaid; break;
                case BasePaymentType.Coupon: pSettings.TopByCredit = amountPaid; break;
                default: { pSettings.TopCash += amountPaid; pSettings.ProcNal = true; }; break;
            }
            // Moves the coupon amount into TopByClient and zeroes TopByCredit, so coupon payments
            // are merged with card payments and the fourth amount CloseFiscal sends stays zero;
            // card 5 and then coupon 3 leave TopByClient at 8.
            pSettings.TopByClient += pSettings.TopByCredit;
            pSettings.TopByCredit = 0;
        }

        public override void CloseFiscal()
        {
            // Builds the payment arguments: TopCash, TopByClient, TopByCart and TopByCredit as
            // 5-byte amounts with two decimals, then two zero bytes, the bytes 1, 2, 3, 4 and 40
            // zero bytes. These 66 argument bytes, plus the command and operator bytes, fill the
            // length of 71 exactly. Totals are not cleared here; the next OpenFiscal clears them.
            List<byte> messageBody = new List<byte>();
            messageBody.AddRange(From0toN(pSettings.TopCash, 2, 5));
            messageBody.AddRange(From0toN(pSettings.TopByClient, 2, 5));
            messageBody.AddRange(From0toN(pSettings.TopByCart, 2, 5));
            messageBody.AddRange(From0toN(pSettings.TopByCredit, 2, 5));
            messageBody.AddRange(From0to5(0, 2));
            messageBody.AddRange(new byte[] { 1, 2, 3, 4 });
            messageBody.AddRange(From0to5(0, 40));
            _Func_c_Send_Mes(CommandCodes.Payment, messageBody);
        }

        public override void PrintTextFiscal(string text, Warehouse.Business.Devices.DriverBase.TextAlign align)
        {
            text = Warehouse.Business.Devices.DriverBase.GetAlignedString(text, LINELENGTH, align);
            // A leading 0x03 byte comes before the 36-character line, which is NUL-padded or cut;
            // the 37 argument bytes are padded to the frame length of 46.
            _Func_c_Send_Mes(CommandCodes.PrintText, defaultEnc.GetBytes('\x3' + text.PadRight(LINELENGTH, '\0').Substring(0, LINELENGTH)));
        }

        public override void RegisterCash(double amount, string cashDescription, string reason)
        {
            // The non-short-circuit | runs the status pre-check, with any annulment or exception
            // it causes, even when the amount is zero; a zero amount or a failed check then sends
            // nothing.
            if ((!ExecutePreCommand())|amount==0) 
                return;

            // Positive amounts go in and negative ones out, both as absolute values with two
            // decimals: -12.5 sends PayOut with 1250, encoded as 0x50, 0x12, 0x00, 0x00, 0x00.
            if (amount > 0) 
                _Func_c_Send_Mes(CommandCodes.PayIn, From0toN(Math.Abs(amount), 2, 5));
            if (amount < 0) 
                _Func_c_Send_Mes(CommandCodes.PayOut, From0toN(Math.Abs(amount), 2, 5));
        }

        public void Annulment()
        {
            // Sends the annulment command with no arguments; ExecutePreCommand also calls it when
            // the printer is in ReportRejecting mode.
            _Func_c_Send_Mes(CommandCodes.Annulment, new byte[] { });
        }

        public override void PaperFeed(int lines)
        {
            // A request for zero lines is sent as one line.
            if (lines == 0)
                lines = 1;
            // The first argument byte is 3. The line count is cast to a byte, so only its low
            // eight bits are sent, e.g. 260 becomes 4.
            _Func_c_Send_Mes(CommandCodes.LineOut, new byte[] { 3, (byte)lines});
        }

        public override void PaperCut()
        {
            // The command has no arguments, so its frame is padded with one zero byte to reach the
            // length of 6.
            _Func_c_Send_Mes(CommandCodes.CutPaper, new byte[] { });
        }

        public override void OpenNonFiscal(bool isKitchenReceipt)
        {
            // Returns silently when the status pre-check fails.
            if (!ExecutePreCommand())
                return;
            
            // The arguments are 30 NULs followed by 0x01 and 0x00; these 32 bytes, with the
            // command and operator bytes, match the length of 37.
            _Func_c_Send_Mes(CommandCodes.PrintHeader, defaultEnc.GetBytes("".PadRight(30, '\0') + '\x1' + '\x0'));

            // Pauses 200 ms after the header before any further command is sent.
            Thread.Sleep(200);
        }

        public override void PrintTextNonFiscal(string text)
        {
            // Non-fiscal lines use the same print-text command as fiscal lines, left-aligned.
            PrintTextFiscal(text, Business.Devices.DriverBase.TextAlign.Left);
        }

        public override void CloseNonFiscal()
        {
            // Finishes by feeding four lines and cutting the paper; no separate close command is
            // sent.
            PaperFeed(4);
            PaperCut();
        }
        #endregion

        #region
        private string Func_spc_Get_CurrentNum()
        {
            // Runs a status query and its parsing, and returns only the receipt number taken from
            // offsets 31 to 34 of the status data.
            Func_Get_Status();
            return StatuSH.NumReceipt;
        }

        private void Func_Get_Status()
        {
            // The send must finish first, because it leaves the answer frame in receivedMessage,
            // which is then parsed into StatuSH.
            _Func_c_Send_Mes(CommandCodes.GetStatus, new byte[] { });
            _Func_c_Get_AnsMes(receivedMessage);
        }
        #endregion

        public override void GetLastDocumentNumber(out string docNumber)
        {
            // The document number comes from the two-byte field at offsets 10 and 11 of the status
            // data.
            Func_Get_Status();
            docNumber = StatuSH.NumDoc.ToString();
        }

        public override void DailyZReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            // Only the report command is sent. closure stays empty and amounts has no entries, and
            // resetOperations does not change the command.
            _Func_c_Send_Mes(CommandCodes.PrinterZReport, new byte[] { });
            closure = String.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        public override void DailyXReport(bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts)
        {
            // Works like DailyZReport, but sends the X-report command.
            _Func_c_Send_Mes(CommandCodes.PrinterXReport, new byte[] { });
            closure = String.Empty;
            amounts = new Dictionary<FiscalPrinterTaxGroup, double>();
        }

        public override void DetailFMReportByNumbers(int start, int end)
        {
            List<byte> messageBody = new List<byte>();
            // Both numbers are clamped to 0 to 9999 so each fits in two decimal-pair bytes, then
            // sent smallest first: start 120 and end 15 send 0x15, 0x00 and then 0x20, 0x01.
            start = Math.Min(start, 9999);
            start = Math.Max(start, 0);
            end = Math.Min(end, 9999);
            end = Math.Max(end, 0);
            int smallVal = Math.Min(end, start), bigVal = Math.Max(end, start);
            // 0x01 asks for the detailed report; ShortFMReportByNumbers sends 0x00 here and an
            // otherwise identical body.
            messageBody.Add(0x01);
            messageBody.AddRange(From0to5(smallVal, 2));
            messageBody.AddRange(From0to5(bigVal, 2));

            _Func_c_Send_Mes(CommandCodes.NumberReport, messageBody);
        }

        public override void ShortFMReportByNumbers(int start, int end)
        {
            List<byte> messageBody = new List<byte>();
            start = Math.Min(start, 9999);
            start = Math.Max(start, 0);
            end = Math.Min(end, 9999);
            end = Math.Max(end, 0);
            int smallVal = Math.Min(end, start), bigVal = Math.Max(end, start);
            // 0x00 selects the short report.
            messageBody.Add(0x0);
            messageBody.AddRange(From0to5(smallVal, 2));
            messageBody.AddRange(From0to5(bigVal, 2));

            _Func_c_Send_Mes(CommandCodes.NumberReport, messageBody);
        }

        public override void DetailFMReportByDates(DateTime start, DateTime end)
        {
            List<byte> messageBody = new List<byte>();
            // 0x01 asks for the detailed report. Day, month and year minus 2000 each go into one
            // decimal-pair byte, so day 15 is 0x15. The year must be between 2000 and 2099 to fit.
            // Unlike the number reports, the dates are not reordered.
            messageBody.Add(0x01);
            messageBody.AddRange(From0to5(start.Day, 1));
            messageBody.AddRange(From0to5(start.Month, 1));
            messageBody.AddRange(From0to5(start.Year-2000, 1));
            messageBody.AddRange(From0to5(end.Day, 1));
            messageBody.AddRange(From0to5(end.Month, 1));
            messageBody.AddRange(From0to5(end.Year - 2000, 1));

            _Func_c_Send_Mes(CommandCodes.PeriodReport, messageBody);
        }

        public override void ShortFMReportByDates(DateTime start, DateTime end)
        {
            List<byte> messageBody = new List<byte>();
            // Same body as the detailed version, with flag 0x00 for the short report.
            messageBody.Add(0x00);
            messageBody.AddRange(From0to5(start.Day, 1));
            messageBody.AddRange(From0to5(start.Month, 1));
            messageBody.AddRange(From0to5(start.Year - 2000, 1));
            messageBody.AddRange(From0to5(end.Day, 1));
            messageBody.AddRange(From0to5(end.Month, 1));
            messageBody.AddRange(From0to5(end.Year - 2000, 1));

            _Func_c_Send_Mes(CommandCodes.PeriodReport, messageBody);
        }

        private byte[] _Func_c_ConstructMessage(byte Command, IEnumerable<byte> CommandArgs)
        {
            List<byte> Message = new List<byte>();
            List<byte> previous = new List<byte>();

            // The length byte comes from Func_Get_LineLength; the frame before the checksum is
            // padded to this count plus the STX and LEN bytes.
            byte dLen = (byte)Func_Get_LineLength((CommandCodes)Command);

            // Сохраняем параметры, чтобы потом дополнить ими сообщение нужной длины
            previous.AddRange(CommandArgs);

            Message.Add(STX); // STX
            Message.Add(dLen); // LEN
            Message.Add((byte)Command);
            // Operator number from pSettings, 1 by default, encoded as four decimal-pair bytes.
            Message.AddRange(From0to5(Convert.ToDouble(pSettings.NumOp), 4));
            
            // CommandArgs is enumerated a second time here, so it must yield the same bytes on
            // each pass, as the arrays and lists passed in do.
            if (previous.Count != 0) 
                Message.AddRange(CommandArgs);

            // Zero bytes fill the frame up to STX, LEN and dLen more bytes; nothing is removed
            // when the arguments are longer.
            while (Message.Count < (dLen + 2)) 
                Message.Add(0);

            int CRC = 0;
            // XOR of every byte after STX, including LEN. Any byte 44, such as a comma in text, is
            // first replaced by 46, so the checksum matches what is sent. A status query gives
            // STX, 0x05, 0x11, 0x01, 0x00, 0x00, 0x00 and checksum 0x05 ^ 0x11 ^ 0x01 = 0x15.
            for (int i = 1; i < Message.Count; i++)
            {
                if (Message[i] == 44) 
                    Message[i] = 46;
                CRC ^= Message[i];
            }
            Message.Add((byte)CRC);
            return Message.ToArray();
        }

        private void _Func_c_Send_Mes(CommandCodes Command, IEnumerable<byte> CommandArgs)
        {
            _Func_c_Send_Mes((byte)Command, CommandArgs);
        }
        private void _Func_c_Send_Mes(byte Command, IEnumerable<byte> CommandArgs)
        {
            bool errorCommunication = false;
            byte[] read = new byte[1];
            byte[] messageBytes = _Func_c_ConstructMessage(Command, CommandArgs);

            // Each attempt sends ENQ and reads the reply. A NAK means the frame can be sent; an
            // ACK followed by an answer frame then ends the call, with that frame in
            // receivedMessage and an ACK sent back. An ACK reply to ENQ is answered with ACK, and
            // the attempt is repeated. Timeouts and empty replies are swallowed, so up to 10
            // attempts with 50 ms pauses are made before an error is recorded and thrown.
            for (int i = 0; i < MSG_SEND_RETRIES; i++)
            {
                // Посылка ENQ
                try {
                    read[0] = ENQ;
                    Connector.SendMessage(read);
                }
                catch (TimeoutException txc) { /*Pass*/ }

                // Пытаемся отправить запрос ККМ и получить ответ
                try {
                    // Reads a single ACK or NAK, or a whole frame.
                    receivedMessage = _Func_message_Get_RecMes();

                    if (receivedMessage[0] == NAK) {
                        try {
                            Connector.SendMessage(messageBytes);
                        }
                        catch (TimeoutException txc) { /*Pass*/ }

                        try {
                            receivedMessage = _Func_message_Get_RecMes();
                            if (receivedMessage[0] == ACK) {
                                // After the ACK, the printer's answer frame follows; any reply
                                // other than ACK falls through to the next attempt.
                                receivedMessage = _Func_message_Get_RecMes();

                                try {
                                    read[0] = ACK;
                                    Connector.SendMessage(read);
                                }
                                catch (TimeoutException txc) { /*Pass*/ }

                                return;
                            }
                        }
                        catch (TimeoutException txc) { /*Pass*/ }
                    }
                    else if (receivedMessage[0] == ACK) {
                        try {
                            read[0] = ACK;
                            Connector.SendMessage(read);
                        }
                        catch (TimeoutException txc) { /*Pass*/ }
                    }
                }
                // Принтер не понял, чего мы от него хотим (игнорим ошибку и пытаемся еще раз)
                catch (Drivers.CommandNotAcknowledgedException cnaex) { /*Pass*/ }

                System.Threading.Thread.Sleep(MSG_SEND_RETRY_WAIT);
            }
            if (errorCommunication) {
                lastErrorState.SetError(ErrorCodeDescription(HardwareErrors.ErrorCommunication));
            }
            else {
                lastErrorState.SetError(ErrorCodeDescription(HardwareErrors.NoAnswer));
            }
            // Reached only after every attempt has failed; the recorded error state is thrown to
            // the caller.
            throw new HardwareErrorException(lastErrorState, null);
        }

        
        private byte[] _Func_message_Get_RecMes()
        {
            List<byte> FullICRAnswer = new List<byte>(); // Полный принятый ответ от ККМД
            int Len = 0; // Длина ответа от ККМД

            // The counter is reset after every received byte, so 10 bounds only consecutive access
            // failures, each followed by a 500 ms wait; a read timeout ends the loop.
            for (int i = 0; i < 10; i++)
            {
                try {
                    byte Symbol = Connector.ReceiveByte();
                    i = 0;

                    // Добавление принятого байта к полному ответу
                    if (FullICRAnswer.Count != 0 || Symbol == STX || Symbol == ACK || Symbol == NAK) {
                        FullICRAnswer.Add(Symbol);
                    }
                    
                    // Получение длины ответа от ККМД
                    if (FullICRAnswer.Count == 2) {
                        // The total frame size is LEN plus the STX, LEN and checksum bytes, e.g.
                        // LEN 5 gives 8 bytes.
                        Len = Convert.ToInt16(FullICRAnswer[1]) + 3;
                    }

                    // Проверка на случай: ккмд обиделся
                    if (Symbol == NAK & Len == 0)
                        break;
                    if (Symbol == ACK & Len == 0)
                        break;

                    // Ответ от ККМД: STX + LEN + PAYLOAD + CRC
                    if (FullICRAnswer.Count == Len) break;
                }
                catch (TimeoutException tx) {
                    // A timeout can return a partial frame; callers receive whatever bytes
                    // arrived.
                    break;
                }
                catch (UnauthorizedAccessException usl) {
                    System.Threading.Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                }
            }

            if (FullICRAnswer.Count == 0) // Ответ не получен, хотя ожидался: выбрасываем соответствующее исключение
            {
                throw new Drivers.CommandNotAcknowledgedException(ErrorCodeDescription(HardwareErrors.NoAnswerFromPrinter));
            }

            return (FullICRAnswer.ToArray());
        }

        /// <summary>
        /// Функция возврата состояния ККТ
        /// </summary>
        /// <param name="readMessageBytes"></param>
        private void _Func_c_Get_AnsMes(byte[] readMessageBytes)
        {
            List<byte> fullAnswer = new List<byte>();

            // Непосредственно код команды из принятого сообщения
            receivedCommand = (ShtrihPrinter.CommandCodes)defaultEnc.GetChars(readMessageBytes, 2, 1)[0];

            switch (receivedCommand)
            {
                // A status answer is parsed into StatuSH and leaves receivedArguments empty; any
                // other answer is copied whole into it.
                case CommandCodes.GetStatus: Func_Get_Status(readMessageBytes); break;
                default: {
                        for (int i = 0; i < readMessageBytes.Length; i++) { fullAnswer.Add(readMessageBytes[i]); }
                        break;
                    }
            }
            // Сформировали массив байт ответа
            receivedArguments = fullAnswer.ToArray();
        }
    }
}
