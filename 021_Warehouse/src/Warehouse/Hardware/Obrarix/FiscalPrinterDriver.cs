/*
 * Drives a fiscal printer through the base printer class, adding its own receipt-opening commands,
 * payment handling, status decoding and a licence check. Each Open method resets balance and the
 * item counter, starts connector data logging and sends one command. AddItem and Payment then work
 * on the receipt that command opened. The _isUsnReturnActive flag set by the opening call decides
 * whether Payment passes a normal payment on or closes an annul or return receipt. Initialize
 * loads the licence; while none is found, AddItem enforces item, price and quantity limits.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using System.Text;

namespace Warehouse.Hardware.Obrarix
{
	internal class FiscalPrinterDriver<T>
		: ICLPrinter<T>, ILicenseConsumer
		where T : DeviceConnector, new()
	{
		private HashSet<DeviceCommands> _supportedCommands;
		private License _license;
		private int _itemCounter;

		public override HashSet<DeviceCommands> SupportedCommands
		{
			get
			{
				// The set is built once, on first read, and cached. Later reads return the same
				// instance, so a caller that edits it changes what this driver reports.
				if (_supportedCommands == null)
				{
					// The base set is copied, so the edits below leave the base class's set as it
					// is.
					_supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
					_supportedCommands.Remove(DeviceCommands.AbortWithAnnul);

					// AbortWithAnnul is dropped above, and the driver's own opening commands are
					// added here, including the AbortAnnul and AbortRefund commands sent by the
					// annul and return openings below.
					_supportedCommands.Add(DeviceCommands.OpenFiscalOutcome);
					_supportedCommands.Add(DeviceCommands.AbortAnnul);
					_supportedCommands.Add(DeviceCommands.AbortRefund);
					_supportedCommands.Add(DeviceCommands.PrintInscription);
					_supportedCommands.Add(DeviceCommands.CommentGoods);
					_supportedCommands.Add(DeviceCommands.CloseFiscalUSN);
				}

				return _supportedCommands;
			}
		}

		public override void GetLastDocumentNumber(out string documentNumber)
		{
			// Command 0x25 with the argument "z" asks for data on the last closed document. The
			// reply is then read from receivedArguments.
			SendMessage(commandType: 0x25, deviceCommand: DeviceCommands.LastClosedFisсal, arguments: defaultEnc.GetBytes("z"));

			var receivedArgs = defaultEnc.GetString(receivedArguments).Split(',');
			
			// The number is the fourth comma-separated field: a reply "a,b,c,123" gives "123". A
			// reply with fewer than four fields gives an empty string rather than an index error.
			documentNumber = receivedArgs.Length > 3 ? receivedArgs[3] : string.Empty;
		}

        private bool _isUsnReturnActive;

        public override void OpenFiscal()
        {
            // Resetting balance and _itemCounter makes payment capping and the item limit start
            // over for this receipt.
            balance = 0.0;
            _itemCounter = 0;
            Connector.StartDataLogging();
            // The argument is a decoded prefix, then the operator password and ",0".
            base.SendMessage(0x30, DeviceCommands.OpenFiscalIncome, defaultEnc.GetBytes(StringDecoder.GetString(442650742) + operatorPassword + "," + 0));
            // A cleared flag makes Payment treat this receipt as a normal sale.
            _isUsnReturnActive = false;
        }

        public override void OpenFiscalUSNSale(string clientId)
        {
            balance = 0.0;
            _itemCounter = 0;
            Connector.StartDataLogging();
            // This is the same as OpenFiscal, except that it sends OpenFiscalOutcome and appends
            // ",СНО=" with clientId to the argument.
            base.SendMessage(0x30, DeviceCommands.OpenFiscalOutcome, defaultEnc.GetBytes(StringDecoder.GetString(442650742) + operatorPassword + "," + 0 + (",СНО=" + clientId)));
            _isUsnReturnActive = false;
        }

        public override void OpenFiscalUSNAnnul(string typeRef, string documentNumber, DateTime documentDateTime, string snoRef)
        {
            balance = 0.0;
            _itemCounter = 0;
            Connector.StartDataLogging();
            // Command 0x2e opens an annulment. The argument is the comma-separated field list
            // noted inline, with the date written as day, month and two-digit year, then a space,
            // then hours and minutes.
            SendMessage(0x2e,DeviceCommands.AbortAnnul,
                defaultEnc.GetBytes(
                    string.Format(
                        "{0}" + ","                      // пароль оператора
                            + 0 + ","                    // без признака печати
                            + "1" + ","                  // операция аннулирования документа
                            + "{1}" + ","                // ТЕГ1031 тип документа, 40 символов
                            + "{2}" + ","                // ТЕГ1032 номер документа, 40 символов
                            + "{3:ddMMyy}" + " "         // ТЕГ1033 ДАта документа, 6 символов
                            + "{3:HHmm}" + ","           // Время 4 символа
                            + "{4:0.00}" + ","           // сумма аннулируемого документа
                            + "{5:CНО=%d}",        // ТЕГ 1055 значение СНО, 80 символов	                            
                        operatorPassword,
                        typeRef,
                        documentNumber,
                        documentDateTime,
                        documentDateTime,
                        snoRef
                        )));
            // Setting the flag makes later Payment calls close this receipt instead of sending a
            // payment.
            _isUsnReturnActive = true;
        }

        public override void OpenFiscalUSNReturn(string typeRef, string documentNumber, DateTime documentDateTime, string snoRef)
        {
            balance = 0.0;
            _itemCounter = 0;
            Connector.StartDataLogging();
            // This opens a return with the same command and field layout as the annulment above,
            // but sends AbortRefund.
            SendMessage(0x2e, DeviceCommands.AbortRefund,
                defaultEnc.GetBytes(
                    string.Format(
                        "{0}" + ","                  // пароль оператора
                            + 0 + ","                // без признака печати
                            + "1" + ","              // операция аннулирования документа
                            + "{1}" + ","            // ТЕГ1031 тип документа, 40 символов
                            + "{2}" + ","            // ТЕГ1031 тип документа, 40 символов
                            + "{3:ddMMyy}" + " "     // Дата 6 символов
                            + "{3:HHmm}" + ","       // Время 4 символа
                            + "{4:0.00}" + ","       // сумма аннулируемого документа
                            + "{5:CНО=%d}",    // ТЕГ 1055 значение СНО, 80 символов
                        operatorPassword,
                        typeRef,
                        documentNumber,
                        documentDateTime,
                        documentDateTime,
                        snoRef
                        )));
            // As with an annulment, the flag routes the following Payment calls to closing the
            // receipt.
            _isUsnReturnActive = true;
        }


        public override void AddItem(
            string name,
            string commentText,
            double quantity,
            string units,
            double price,
            double discountSum,
            double surchargeSum,
            FiscalPrinterTaxGroup taxGroup,
            long planPositionNumber = 0)
		{
			// A null _license means Reinit found no active licence. The limits below apply only in
			// that case.
			if (_license == null)
			{
				// The checks run in order, so an item that breaks several limits reports the
				// item-count error first. Because _itemCounter counts items since the last Open
				// call, the sixth item is rejected.
				if (_itemCounter >= 5)
				{
					throw new HardwareErrorException(new ErrorState("Ошибка! Можно ввести только 5 наименований товаров", HardwareErrorSeverity.Error));
				}
				else if (price >= 10.0)
				{
					throw new HardwareErrorException(new ErrorState("Ошибка! Цена единицы товара должна быть меньше 10", HardwareErrorSeverity.Error));
				}
				else if (quantity >= 3)
				{
					throw new HardwareErrorException(new ErrorState("Ошибка! Количество товара должно быть меньше 3", HardwareErrorSeverity.Error));
				}
			}

			// The counter goes up before the base call, so an item that the base call rejects
			// still counts toward the five-item limit.
			_itemCounter++;
            base.AddItem(name, commentText, quantity, units, price, discountSum, surchargeSum, taxGroup);
		}

		public override void Payment(double amount, BasePaymentType type, long paymentNumber = 0)
		{
			// On an annul or return receipt, no payment reaches the device. If balance is zero the
			// call returns at once. Otherwise command 0x35 closes the receipt and balance is set
			// to 0, so any further payments return early.
			if (_isUsnReturnActive)
			{
				if (Number.IsZero(balance))
				{
					return; // если аанулирование прошло упешно то последующие платежи следует пропуститиь
				};

				base.SendMessage(0x35, DeviceCommands.CancelCheckFiscal, defaultEnc.GetBytes("")); // закрытие чека возврата
				balance = 0;
				return;
			}

			// A non-cashless payment above the balance is cut down to the balance, so no change is
			// given: with a balance of 95.50, a cash payment of 100 sends 95.50. Cashless amounts
			// pass unchanged.
			if (balance < amount && type != BasePaymentType.Cashless) // когда оплата картой, внесение равное итогу необходимо
			{
				amount = balance; // отмена сдачи
			}
			base.Payment(amount, type, paymentNumber);
		}


        protected override string PaymentTypeToString(BasePaymentType pType)
        {
            // The payment type's integer value is mapped to the device's payment code. Several
            // types share a code, and any value not listed, such as 1, falls back to "1".
            switch ((int)pType)
            {
                case -2: // Электронными
                case 4:  // Предоплатой
                    return StringDecoder.GetString(442655117);
                case 0: return "1";   // Наличными
                case 2: return "8";   // НаличнымиБезналичными
                case 3: return "8";   // Безналичными2
                case 5:
                    return "3";   // Кредитом
                case 6: return "1"; // Денежнымисертификатами
                case 7: return "5"; // Сберкнижками
                case 8: return "6"; // Кредитнымикартами
                case 9: return "7"; // Векселями
                case 10: return "7"; // Векселями
                case 11: return "4"; // Бартерными
                case 12:
                    return "4";  // Бартерными
                case 13: return "8"; // ФинансовыеКредиты
                case 14:
                    return "8"; // ФинансовыеКредиты
                case 15:
                    return "8"; // ФинансовыеКредиты
                case 16:
                    return "1"; // Подарочнымисертификатами
                case 17:
                    return "1";
                default: return "1";
            }
        }

		public override void CancelFiscalOperation(out bool isFiscal)
		{
			// Every cancellation goes through the base annul variant, and its isFiscal result is
			// passed straight back.
			CancelFiscalOperationWithAnnul(out isFiscal);
		}

		public override void GetSerialNumbers(out string summarySerialNumber, out string memorySerialNumber)
		{
            // Command 0x5A with no arguments requests the fiscal information text, which is parsed
            // in one of two formats below.
            base.SendMessage(
                commandType: 0x5A,
                deviceCommand: DeviceCommands.FiscalInfo,
                arguments: new byte[0]);

			string resultArgs = defaultEnc.GetString(receivedArguments);
            // The newer reply format is tried first. If the pattern doesn't match, the text is
            // parsed as the older comma-separated format.
            System.Text.RegularExpressions.Match tempMatch = System.Text.RegularExpressions.Regex.Match(resultArgs, @"Зав. № (\d+).*?Модель: (.*)");
			if (tempMatch.Success)
			{
				summarySerialNumber = tempMatch.Groups[5].Value;
				memorySerialNumber = tempMatch.Groups[6].Value;
			}
			else
			{ // старый формат вывода    				
				// Everything up to and including the first space is dropped, so "ABC x,y" becomes
				// "x,y". If there is no space, or the text starts with one, the text is kept
				// whole.
				int firstblank = resultArgs.IndexOf(' ');
				if (firstblank > 0)
				{
					resultArgs = resultArgs.Substring(Math.Min(firstblank + 1, resultArgs.Length));
				}

				// вывод зависит от модели ФР, поэтому выдергиваем всё после запятой
				string[] summaryData = resultArgs.Split(',');              

				// Fewer than six fields can't supply both numbers, so a hardware error is thrown
				// here instead of an index error below.
				if (summaryData.Length < 6)
				{
					throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Error));
				}

				// спарсить серину и рег номер
				summarySerialNumber = summaryData[4];
				// The fifth and sixth comma-separated fields become the two serial numbers.
				memorySerialNumber = summaryData[5];
			}
		}

        #region Parse Status

        ///<summary> Анализ ошибки </summary>
        ///<param name="status"> Cостояние ФР </param>
        protected override void ParseStatus(byte[] status)
		{
			// The earlier state is cleared first, so each call reports only this status. A status
			// that is null or not exactly six bytes long gives a single warning.
			lastErrorState.Clear();
			// сброс 
			if (status == null || status.Length != 6)
			{
				lastErrorState.SetWarning("Состояние ФР не определено");
				return;
			}
			#region I Byte
			// Each byte is a bit set, and every set bit adds its own message, so several errors,
			// warnings and notes can come from one status. For example, a first byte of 0x05 gives
			// both the printer error and the paper warning. Bits that aren't tested add nothing.
			byte unitCode = status[0];
			if ((unitCode & 0x1) != 0)
				lastErrorState.SetError("Неисправен принтер");
			if ((unitCode & 0x2) != 0)
				lastErrorState.SetError("Неисправны часы");
			if ((unitCode & 0x4) != 0)
				lastErrorState.SetWarning("Нет чековой ленты");
			if ((unitCode & 0x10) != 0)
				lastErrorState.SetError("Промах ножа отрезчика");
			if ((unitCode & 0x20) != 0)
				lastErrorState.SetError(StringDecoder.GetString(442652688));
			#endregion
			// II байт
			byte mode = status[1];
			if ((mode & 0x1) != 0)
				lastErrorState.SetError("ФР заблокирован – ждет ввода пароля доступа к налоговым");
			if ((mode & 0x2) != 0)
				lastErrorState.SetError("Подрежим приема");
			if ((mode & 0x4) != 0)
				lastErrorState.SetError("Необходимо проведение X отчета");
			if ((mode & 0x10) != 0)
				lastErrorState.SetInformation("Открыт чек");
			if ((mode & 0x20) != 0)
				lastErrorState.SetInformation("Открыт нефискальный документ");
			// III байт
			byte subMode = status[2];
			if ((subMode & 0x1) != 0)
				lastErrorState.SetInformation("Передача данных в ОФД");
			if ((subMode & 0x2) != 0)
				lastErrorState.SetInformation("Режим регистрации (перерегистрации)");
			if ((subMode & 0x4) != 0)
				lastErrorState.SetInformation("Принтер занят");
			if ((subMode & 0x8) != 0)
				lastErrorState.SetInformation("Закрывается стандартный документ");
			if ((subMode & 0x10) != 0)
				lastErrorState.SetInformation(StringDecoder.GetString(442656338));
			if ((subMode & 0x20) != 0)
				lastErrorState.SetInformation("Готов повтор документа");
			if ((subMode & 0x40) != 0)
				lastErrorState.SetInformation(StringDecoder.GetString(442656338));
			// IV байт
			byte flags = status[3];
			if ((flags & 0x1) != 0)
				lastErrorState.SetInformation("Из-за позднего получения ответа в буфер ОФД был записан запрос на отсутствующий документ.");
			if ((flags & 0x2) != 0)
				lastErrorState.SetInformation("Фискальный режим (ФП-режим)");
			if ((flags & 0x4) != 0)
				lastErrorState.SetInformation("Режим демонстрации работы ФР");
			if ((flags & 0x8) != 0)
				lastErrorState.SetInformation("Отсутствует адрес сервера ОФД");
			// V байт
			byte subModeFlags = status[4];
			if ((subModeFlags & 0x1) != 0)
				lastErrorState.SetError("Открыт денежный ящик");
			if ((subModeFlags & 0x8) != 0)
				lastErrorState.SetInformation("Денежный имеет негативный баланс");
			if ((subModeFlags & 0x10) != 0)
				lastErrorState.SetError("Требуется провести суточный отчет с гашением(конец 24 часов)");
			if ((subModeFlags & 0x20) != 0)
				lastErrorState.SetError("Исчерпан ресурс ФП");
			// VI байт
			byte errorCode = status[5];
			if ((errorCode & 0x1) != 0)
				lastErrorState.SetError("Ошибка ФП");
			if ((errorCode & 0x2) != 0)
				lastErrorState.SetInformation("ФН перевведен в режим передачи данных(заполнен 1 фискальный отчет)");
			if ((errorCode & 0x8) != 0)
				lastErrorState.SetInformation("Требуется срочная замена ФН, он заполнен"); // (осталось менее 30 суток)
			if ((errorCode & 0x10) != 0)
				lastErrorState.SetInformation("Память ФН переполнена");
			if ((errorCode & 0x20) != 0)
				lastErrorState.SetInformation("Дисплей пассажира отключен или неисправен");
		}

		#endregion

		#region Licensing

		public string Name
		{
			get { return StringDecoder.GetString(442655066); }
		}

		public string Description
		{
			get { return Translator.GetString(StringDecoder.GetString(442655102), null); }
		}

		public string LicenseType
		{
			get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
		}

		public LicenseConsumerStatus Status
		{
			get
			{
				// The status shows only whether the last Reinit found a licence. It is not checked
				// again here.
				if (_license != null)
				{
					return LicenseConsumerStatus.Valid;
				}

				return LicenseConsumerStatus.Invalid;
			}
		}

		public void Reinit()
		{
			// Reinit replaces _license, which both the AddItem limits and Status depend on.
			_license = new LicenseManager ().FindActiveLicense (true);
		}

		public override void Initialize()
		{
			// The base is initialized first, then the licence is loaded, then the driver registers
			// with BusinessDomain as a licence consumer.
			base.Initialize();
			Reinit();
			BusinessDomain.RegisterLicenseConsumer(this);
		}

		public override void Dispose()
		{
			// Disposal reverses Initialize's order: the driver unregisters before the base is
			// disposed.
			BusinessDomain.UnregisterLicenseConsumer(this);
			base.Dispose();
		}

		#endregion
	}
}
