/*
 * Acts as a receipt printer that keeps each receipt in memory and writes it to InternalLogEntry as
 * one formatted message. Connect normalises the location code. OpenFiscal or OpenNonFiscal then
 * puts a new receipt in cashReceiptBase. The item methods add to its Total, and Payment appends
 * payments. CloseFiscal or CloseNonFiscal builds the message and clears the receipt. The receipt
 * code, operator, partner and location name come from the Set methods, are kept across receipts,
 * and are read only when a receipt is closed. Item, payment, text and close calls made with no
 * open receipt set lastErrorState and throw HardwareErrorException.
 */
using System.Collections.Generic;
using System.Globalization;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Receipts;

namespace Warehouse.Hardware.Obrarix
{
public class PrintServerDriverBase : CashReceiptPrinterBase<EmptyDeviceConnector>
{
	#region Constructors

	/// <summary>
	/// Amounts and quantities are formatted with this separator and no group separator, so 1234.5
	/// never gains a thousands mark.
	/// </summary>
	public PrintServerDriverBase()
	{
numberFormat = new NumberFormatInfo();
numberFormat.NumberDecimalSeparator = q.ds(901876132);
numberFormat.NumberGroupSeparator = string.Empty;
	}

	#endregion

	#region Fields

	private readonly NumberFormatInfo numberFormat;
protected CashReceiptBase cashReceiptBase;
private string locationCode;
private Partner currentPartner;
private string operatorName;
private string locationName;
private bool isKitchen;
private string receiptCode;
private List<DeviceCommands> supportedCommands;

	#endregion

	#region Properties

	/// <summary>
	/// The list of 11 commands is built on first read and cached, so later reads return the same
	/// instance.
	/// </summary>
	public override List<DeviceCommands> SupportedCommands
	{
get
{
	List<DeviceCommands> list = supportedCommands;
if (list == null)
{
PrintServerDriverBase printServerDriverBase = this;
List<DeviceCommands> list2 = new List<DeviceCommands>(11);
list2.Add(DeviceCommands.GetState);
list2.Add(DeviceCommands.OpenFiscal);
list2.Add(DeviceCommands.AddItem);
list2.Add(DeviceCommands.Payment);
list2.Add(DeviceCommands.CloseFiscal);
list2.Add(DeviceCommands.PrintTextFiscal);
list2.Add(DeviceCommands.OpenNonFiscal);
list2.Add(DeviceCommands.AddItemNonFiscal);
list2.Add(DeviceCommands.CloseNonFiscal);
list2.Add(DeviceCommands.PrintTextNonFiscal);
list2.Add(DeviceCommands.PrintKeyValueNonFiscal);
list = (printServerDriverBase.supportedCommands = list2);
}
return list;
}
	}

	#endregion

	#region Public methods
	
	public override DeviceInfo[] GetSupportedDevices()
	{
return new DeviceInfo[]{ new DeviceInfo(q.ds(901876140)) };
	}
	
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{q.ds(901875960), true},
			{q.ds(901875989), q.ds(901876023)}
		};
	}
	
	/// <summary>
	/// The Location parameter must parse as an int or a HardwareErrorException is thrown. It is
	/// then padded to two digits, so "7" becomes "07" and "123" stays "123". Initialize runs before
	/// base.Connect.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
locationCode = (string)parameters[ConnectParameters.Location];
int i;
if (!int.TryParse(locationCode, out i))
{
throw new HardwareErrorException(new ErrorState(q.ds(901876161), HardwareErrorSeverity.Error), null);
}
locationCode = i.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
Initialize();
base.Connect(parameters);
	}
	
	public override void Disconnect()
	{
	}
	
	/// <summary>
	/// This and the setters below only store values; closing a receipt does not reset them, so they
	/// carry over to the next one.
	/// </summary>
	public override void SetReceiptCode(string code)
	{
receiptCode = code;
	}
	
	public override void SetOperator(string @operator)
	{
operatorName = @operator;
	}
	
	public override void SetPartner(Partner partner)
	{
currentPartner = partner;
	}
	
	public override void SetLocation(string location)
	{
locationName = location;
	}
	
	/// <summary>
	/// Any receipt already open is replaced without being logged. isKitchen is kept for the header
	/// that CloseNonFiscal writes.
	/// </summary>
	public override void OpenNonFiscal(bool isKitchenReceipt)
	{
if (isKitchenReceipt)
{
cashReceiptBase = new KitchenCashReceipt();
}
else
{
cashReceiptBase = new CashReceipt();
}
isKitchen = isKitchenReceipt;
	}
	
	/// <summary>
	/// This only checks that a receipt is open; the text is not stored or logged.
	/// </summary>
	public override void PrintTextNonFiscal(string text)
	{
if (cashReceiptBase == null)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
	}
	
	public override void PrintKeyValueNonFiscal(string key, string value, string separator)
	{
if (cashReceiptBase == null)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
	}
	
	/// <summary>
	/// Items are refused once a payment exists. A negative price becomes 0. A markup such as 15% on
	/// 10.00 adds 1.50, giving 11.50, and quantity 2 then adds 23.00 to Total. The unit written is
	/// the Code of the item group found in the cache, not measUnit.
	/// </summary>
	public override void AddItemNonFiscal(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, long itemGroupId, FiscalPrinterTaxGroup taxGroup, string[] modifiers)
	{
if (cashReceiptBase == null || cashReceiptBase.Payments.Count > 0)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
if (price < 0.0)
{
price = 0.0;
}
if (extraPercent > 0.0)
{
price += Currency.Round(price * extraPercent / 100.0, PriceType.Sale);
}
price = Currency.Round(price, PriceType.Sale);
quantity = Quantity.Round(quantity);
ItemsGroup byId = ItemsGroup.Cache.GetById(itemGroupId);
List<ReceiptDetail> details = cashReceiptBase.Details;
ReceiptDetail item = new ReceiptDetail();
item.ItemCode = itemCode;
item.ItemName = itemName;
item.MUnit = byId.Code;
item.Quantity = quantity.ToString(q.ds(901876217), numberFormat);
item.Price = price.ToString(q.ds(901876192), numberFormat);
details.Add(item);
cashReceiptBase.Total = Currency.Round(cashReceiptBase.Total + price * quantity, PriceType.Sale);
	}
	
	public override void CloseNonFiscal()
	{
if (cashReceiptBase == null)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
if (cashReceiptBase.Details.Count > 0)
{
System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
stringBuilder.AppendFormat(q.ds(901876207), new object[]
{
locationCode,
(currentPartner == null) ? string.Empty : string.Format(q.ds(901876278), '\u0001', currentPartner.Name),
string.IsNullOrWhiteSpace(operatorName) ? string.Empty : string.Format(q.ds(901876261), '\u0001', operatorName),
string.IsNullOrWhiteSpace(locationName) ? string.Empty : string.Format(q.ds(901876308), '\u0001', locationName),
string.Format(q.ds(901876299), '\u0001', isKitchen ? q.ds(901876324) : q.ds(901876351))
});
foreach (ReceiptDetail current in cashReceiptBase.Details)
{
stringBuilder.AppendFormat(q.ds(901876368), new object[]
{
'\u0001',
current.ItemName,
current.Quantity,
current.Price,
current.MUnit
});
}
stringBuilder.AppendFormat(q.ds(901876414), '\u0001', cashReceiptBase.Total.ToString(q.ds(901876192), numberFormat));
InternalLogEntry.AddNew(stringBuilder.ToString());
}
cashReceiptBase = null;
	}
	
	/// <summary>
	/// Any open receipt is replaced without being logged.
	/// </summary>
	public override void OpenFiscal()
	{
cashReceiptBase = new FiscalReceipt();
	}
	
	/// <summary>
	/// Unlike AddItemNonFiscal, no details are recorded and a negative price is kept; only Total
	/// changes.
	/// </summary>
	public override void AddItem(string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent, double extraPercent, FiscalPrinterTaxGroup taxGroup)
	{
if (cashReceiptBase == null || cashReceiptBase.Payments.Count > 0)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
if (extraPercent > 0.0)
{
price += Currency.Round(price * extraPercent / 100.0, PriceType.Sale);
}
price = Currency.Round(price, PriceType.Sale);
quantity = Quantity.Round(quantity);
cashReceiptBase.Total = Currency.Round(cashReceiptBase.Total + price * quantity, PriceType.Sale);
	}
	
	/// <summary>
	/// Each call appends a rounded payment, so one receipt can hold several payments.
	/// </summary>
	public override void Payment(double amountPaid, BasePaymentType paymentMethod)
	{
if (cashReceiptBase == null)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
amountPaid = Currency.Round(amountPaid, PriceType.Sale);
cashReceiptBase.Payments.Add(new KeyValuePair<BasePaymentType, double>(paymentMethod, amountPaid));
	}
	
	/// <summary>
	/// The close is refused when Change is below zero. The first payment's type is written as an
	/// integer. With more than one payment, a fixed string replaces the total in the message.
	/// </summary>
	public override void CloseFiscal()
	{
if (cashReceiptBase == null || cashReceiptBase.Change < 0.0)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
BasePaymentType key = cashReceiptBase.Payments[0].Key;
string message = string.Format(q.ds(901876399), new object[]
{
'\u0001',
locationCode,
receiptCode,
(int)key,
(cashReceiptBase.Payments.Count > 1) ? q.ds(901876511) : cashReceiptBase.Total.ToString(q.ds(901876192), numberFormat),
operatorName,
locationName
});
InternalLogEntry.AddNew(message);
cashReceiptBase = null;
	}
	
	public override void PrintTextFiscal(string text, DriverBase.TextAlign align)
	{
if (cashReceiptBase == null)
{
lastErrorState.SetError(q.ds(901874291));
throw new HardwareErrorException(lastErrorState, null);
}
	}

	#endregion
}
}
