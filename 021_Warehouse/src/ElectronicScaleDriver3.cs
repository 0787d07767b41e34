/*
 * Reads weight, price and amount from a serial electronic scale. Each getter sends a single 'P'
 * request, reads a fixed 29-byte reply, cuts it into three fixed-width fields, strips framing and
 * unit bytes, and parses the remaining ASCII digits. The values are cached in fields that keep
 * their last good result if a poll fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Warehouse.Business.Operations;
using System.IO.Ports;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;

/// <summary>
/// Виртуальный драйвер
/// </summary>
abstract class ElectronicScaleDriver3 : ElectronicScaleBase<SerialDeviceConnector>
{
    protected ElectronicScaleDriver3()
    {
    }

	public override void Initialize()
	{
	}

	static readonly byte SPACE = Convert.ToByte(' ');
	static readonly byte KILO = Convert.ToByte('K');
	static readonly byte GR = Convert.ToByte('G');
	static readonly byte POINT = Convert.ToByte('.');

	public override void GetWeight(out double weight)
	{
		UpdateWeightPricePaid();
		weight = this.weight;
	}

	public override void GetPrice(out double price)
	{
		UpdateWeightPricePaid();
		price = this.price;
	}

	public override void GetAmount(out double amount)
	{
		UpdateWeightPricePaid();
		amount = this.amount;
	}

	private double weight;
	private double price;
	private double amount;

	private static byte[] GetCommand()
	{
		var command = new byte[] { Convert.ToByte('P') };
		return command;
	}

	private List<byte> bWires;
	private List<byte> bPrices;
	private List<byte> bPaid;

	private void UpdateWeightPricePaid()    //запросить вес, цену и сумму
	{
		byte[] command = GetCommand();       //Команда на взвешивание
		// Polling is serialized on the shared lock and tried at most twice. A timeout waits 100 ms
		// before the retry, and a short reply retries at once. An IOException becomes a hardware
		// error. If both attempts fail, the getters return the previous values.
		lock (syncRoot)
		{
			for (int i = 0; i < 2; i++)
			{
				try
				{
					if (!Connector.IsConnected)
					{
						return;
					}
					Connector.SendMessage(command);   //передаем команду
						byte[] rec = ReceiveData();        //читаем ответ
					ParceData(rec);           //сортируем 

					// The decimal point is removed before parsing, so the scale is fixed by the
					// divisor. For example, a weight field of " 1.250 KG" leaves "1250", and 1250
					// / 1000 gives 1.25. A FormatException from an empty or non-numeric field is
					// not caught here.
					weight = toDoubleFrom(bWires.ToArray()) / 1000.0;
					price = toDoubleFrom(bPrices.ToArray()) / 100.0;
					amount = toDoubleFrom(bPaid.ToArray()) / 100.0;

					return;
				}
				catch (TimeoutException)
				{
					//нужная фишка, для снижения частоты опроса весов
					Thread.Sleep(100);
				}
				catch (CommandNotAcknowledgedException)
				{
				}
				catch (IOException ex)
				{
					throw new HardwareErrorException(new ErrorState(ErrorText.ConnectionProblem, HardwareErrorSeverity.TimeProblem), ex);
				}
			}
		}
	}

	private byte[] ReceiveData()
	{
		var Received = new List<byte>();
		int timeoutCont = 0;        //счетчик таймаутов
		// Reading stops after exactly 29 bytes or after 10 consecutive failed reads. Each
		// successful byte resets the failure counter, and every read is preceded by a 5 ms pause.
		while (timeoutCont < 10 && Received.Count <29)
		{
			try
			{
				System.Threading.Thread.Sleep(5);
				var inByte = Connector.ReceiveByte();
					Received.Add(inByte);
				timeoutCont = 0;
			}
			catch (TimeoutException)
			{
				System.Threading.Thread.Sleep(5);
				timeoutCont++;
			}
			catch (UnauthorizedAccessException)
			{
				System.Threading.Thread.Sleep(5);
				timeoutCont++;
			}
		}

		//проверяем на наличие данных
		if (Received.Count < 29)
		{
			throw new CommandNotAcknowledgedException("Весы не ответили.");
		}

		return Received.ToArray();
	}

	private void ParceData(IEnumerable<byte> receivedBytes)
		{
			//выделяем блоки с числом(Весом,ценой, суммой)
			var allBytes = new List<byte>(receivedBytes);
			// The fixed offsets are: bytes 0–11 for weight, 12–19 for price and 20–28 for amount.
			// These ranges require the 29 bytes that ReceiveData guarantees.
			bWires = allBytes.GetRange(0, 12);       //вес
			bPrices = allBytes.GetRange(12, 8);      //цена
			bPaid = allBytes.GetRange(20, 9);       //сумма

													//убираем все лишнеее что ввернуло в поле данных
			Predicate<byte> reemovalData = delegate (byte b)     //оставляем только числа в записях Bweight,BPrice,Bpaid
			{
				return b == 0x02 ||      //STX
			   b == SPACE ||
			   b == KILO ||   //Кг
			   b == GR ||    //гр
			   b == 0x0D || b == 0x0A ||       //конец строки <CR><LF>
					b == POINT;
			};
			bWires.RemoveAll(reemovalData);
			bPrices.RemoveAll(reemovalData);
			bPaid.RemoveAll(reemovalData);
		}

	/// <summary>
	/// double.Parse uses the current culture. Points have already been removed, so only plain digit
	/// strings are expected.
	/// </summary>
	private static double toDoubleFrom(byte[] bWires)
	{
		return double.Parse(Encoding.ASCII.GetString(bWires));

	}
}
