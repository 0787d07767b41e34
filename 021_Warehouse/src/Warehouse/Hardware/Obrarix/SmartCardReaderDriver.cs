/*
 * Finds a smart card reader through WinSCard and polls it on a background thread for card
 * identifiers. Initialize opens a context, lists the readers and keeps the first one whose name
 * the subclass accepts. The polling loop then connects to that reader, sends a get-data command
 * and raises cardRecognized when a new identifier arrives. _context, the card handle, _cardId and
 * the failure flags are shared between these steps. Until Initialize has set a reader path, the
 * loop only retries.
 */
using System;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware.Obrarix
{
	/// <summary>
	/// Базовый драйвер картридера, выполнен на базе вызова WinSCard.dll
	/// </summary>
	internal abstract class SmartCardReaderDriver : CardReaderBase<EmptyDeviceConnector>
	{
		private Thread _threadRead;
		private int _context;
		private int _hscardMark;
		private int _iap;
		private string _targetDevicePath;
		private Exception _errorException;
		private bool _cardReaderBusy;
		private bool _failedReading;
		private string _cardId;

		/// <summary>
		/// Стандартная проверка карт-ридер или нет.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		protected abstract bool MatchesReaderName(string path);

		#region Подключение и отключение

		public override void Connect(ConnectParametersCollection additionalParameters)
		{
			try
			{
				Initialize();
			}
			catch (Exception ex)
			{
				throw new HardwareErrorException(new ErrorState("Не удается подключиться к считывателю карт", HardwareErrorSeverity.Error), ex);
			}
		}

		public override void Initialize()
		{
			// Создать контекст WinSCard
			int status = ModWinsCard.SCardEstablishContext(ModWinsCard.SCARD_SCOPE_USER, 0, 0, ref _context);
			if (status != ModWinsCard.SCARD_S_SUCCESS)
			{
				throw new Exception("Ошибка соединения с контекстом WinSCard, код ошибки=" + ModWinsCard.GetScardErrMsg(status));
			}

			// подготовить список всех доступных устройств
			int len = 0;
			// запрос в нуле
			status = ModWinsCard.SCardListReaders(_context, null, null, ref len);
			if (status != ModWinsCard.SCARD_S_SUCCESS)
			{
				throw new Exception("Не удалось прочитать список карт считывателей, код ошибки=" + ModWinsCard.GetScardErrMsg(status));
			}

			// The first call, with a null buffer, only returns the needed length in len. The
			// second call fills a buffer of that size.
			var readers = new byte[len];
			status = ModWinsCard.SCardListReaders(_context, null, readers, ref len);
			if (status != ModWinsCard.SCARD_S_SUCCESS)
			{
				throw new Exception("Не удалось прочитать список карт считывателей, код ошибки=" + ModWinsCard.GetScardErrMsg(status));
			}

			// получить нужный ридер
			_targetDevicePath = null;
			string item = string.Empty;
			int index = 0;
			// The list is a run of zero-terminated names closed by an extra zero, as in
			// "A\0B\0\0". The inner loop collects one name, and the outer loop stops when it
			// reaches an empty name.
			while (readers[index] != 0x0)
			{
				while (readers[index] != 0x0)
					item = item + (char)readers[index++];

				if (MatchesReaderName(item))
				{
					_targetDevicePath = item;
					break;
				}

				item = string.Empty;
				index++;
			}

			if (_targetDevicePath == null)
			{
				throw new Exception("Не обнаружено устройство чтения карт");
			}
		}

		public override void Disconnect()
		{
			if (Connector != null && Connector.IsConnected)
			{
				Connector.Disconnect();
			}
		}
		#endregion

		#region Чтение карт

        public override void EnableCardReading()
        {
            // At most one polling thread is started. Calling this again does nothing while a
            // thread exists.
            if (_threadRead != null)
            {
                return;
            }

            _threadRead = new Thread(ReadNFCCard);
            _threadRead.Start();
        }

        public override void ReEnableCardReading()
        {
        }

		public override void DisableCardReading()
		{
			if (_threadRead == null)
			{
				return;
			}

			_threadRead.Abort();
			_threadRead = null;
		}

		private void ReadNFCCard()
		{
			while (true)
			{
				try
				{
					// After a failure the loop waits 1000 ms before trying again, instead of the
					// usual 300 ms.
					if (_errorException != null || _failedReading)
					{
						Thread.Sleep(1000);
					}
					else
					{
						Thread.Sleep(300);
					}

					_errorException = null;

					if (_cardReaderBusy)
					{
						// The card connection from the last pass is released, so every pass
						// connects afresh.
						ModWinsCard.SCardDisconnect(_hscardMark, ModWinsCard.SCARD_UNPOWER_CARD);
						_cardReaderBusy = false;
					}

					if (_targetDevicePath == null)
					{
						_failedReading = true;
						continue;
					}
					// подключение к устройству
					if (ModWinsCard.SCardConnect(_context, _targetDevicePath, ModWinsCard.SCARD_SHARE_SHARED, ModWinsCard.SCARD_PROTOCOL_T0 | ModWinsCard.SCARD_PROTOCOL_T1, ref _hscardMark, ref _iap) != ModWinsCard.SCARD_S_SUCCESS)
					{
						_failedReading = true;
						// Clearing _cardId lets the same card be reported again after a failed
						// connect.
						_cardId = null;
						continue;
					}

					_cardReaderBusy = true;

					var scardIoR = new ModWinsCard.SCARD_IO_REQUEST();
					scardIoR.dwProtocol = ModWinsCard.SCARD_PROTOCOL_T1;
					scardIoR.cbPciLength = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ModWinsCard.SCARD_IO_REQUEST));
					var bsend = new byte[5];
					bsend[0] = 0xFF; // CLA
					bsend[1] = 0xCA; // INS
					bsend[2] = 0x00; // P1
					bsend[3] = 0x00; // P2
					bsend[4] = 0x00; // Le

					var sale = new byte[10];
					int num2 = sale.Length;
					if (ModWinsCard.SCardTransmit(_hscardMark, ref scardIoR, ref bsend[0], bsend.Length, ref scardIoR, ref sale[0], ref num2) != ModWinsCard.SCARD_S_SUCCESS || num2 < 2)
					{
						_failedReading = true;
						continue;
					}

					// The success status 90 00 is removed; any other status is a failed read.
					// For example, 04 A1 B2 C3 90 00 gives "04A1B2C3".
					if (sale[num2 - 2] == 0x90 && sale[num2 - 1] == 0x0)
					{
						// окончание без ошибок
						num2 -= 2;
					}
					else
					{
						_failedReading = true;
						continue;
					}

					string newCardId = BitConverter.ToString(sale, 0, num2).Replace("-", string.Empty);
					// The same identifier read on consecutive passes is reported only once.
					if (newCardId == _cardId)
						continue;
					_cardId = newCardId;
					cardRecognized?.Invoke(this, new IdentificationReadArgs(newCardId));
				}
				catch (Exception ex)
				{
					_errorException = ex;
				}
			}
		}

		#endregion
	}
}
