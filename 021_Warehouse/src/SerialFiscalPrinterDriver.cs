/*
 * Drives a cash-register printer over a serial line by framing text commands, sending them and
 * checking each reply for device error codes. Connect sets up the port and calls Initialize, which
 * retries a wake-up handshake, sends a first command and looks up the active license. Every device
 * operation goes through SendCommand, which frames text with BuildMessage, sends it under the
 * shared syncRoot lock, and reads the reply through ReceiveResponse, ParseResponse and
 * CheckErrors, which fill lastErrorState. A receipt needs the order OpenFiscal, AddItem, Payment,
 * CloseFiscal, because the running totals kept in fields are reset, built up and then sent in that
 * order. Without a license, AddItem refuses receipts past small limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Registers the driver as an add-in extension at this path, so the host can find it without a
/// direct reference.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalPrinterDriver : Warehouse.Hardware.Drivers.CashReceiptPrinterBase<Warehouse.Business.Devices.SerialDeviceConnector>, Warehouse.Business.Licensing.ILicenseConsumer, Warehouse.Business.Devices.IAddinDriver, Warehouse.Business.Devices.IExternalDisplayController, Warehouse.Business.Devices.IConnectableDevice, System.IDisposable, Warehouse.Business.Devices.ICashDrawerController {
	/// <summary>
	/// Set by Connect to exactly ten characters and sent by Login ahead of each session command.
	/// </summary>
	string password;
	/// <summary>
	/// Raw reply frame stored by ReceiveResponse and read by ParseResponse, so the two must run in
	/// that order on the same reply.
	/// </summary>
	byte[] responseBytes;
	/// <summary>
	/// Decoded reply payload. Handshake checks it for a marker and CheckErrors matches it against
	/// error codes.
	/// </summary>
	string response;
	HashSet<Warehouse.Data.DeviceCommands> supportedCommands;
	/// <summary>
	/// Running receipt totals in currency units. OpenFiscal zeroes them, AddItem and Payment add to
	/// them, and CloseFiscal sends them as cents.
	/// </summary>
	double salesTotal;
	double refundsTotal;
	double cashPayments;
	double checkPayments;
	double cardPayments;
	double externalPayments;
	/// <summary>
	/// Items added since OpenFiscal. It drives the unlicensed item limit in AddItem and the line
	/// prefix chosen in PrintTextFiscal.
	/// </summary>
	int itemsCount;
	/// <summary>
	/// Null when Reinit found no active license. AddItem then applies its limits and Status reports
	/// Invalid.
	/// </summary>
	Warehouse.Business.Licensing.License license;
	public SerialFiscalPrinterDriver() { }
	/// <summary>
	/// Builds a new dictionary of ten fixed attributes on each call, so callers may change the
	/// result without affecting later calls.
	/// </summary>
	public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes() { Warehouse.Data.SerializableDictionary<string, object> attributes = new Warehouse.Data.SerializableDictionary<string, object>(); attributes.Add(StringDecoder.GetString(442650061), true); attributes.Add(StringDecoder.GetString(442648955), true); attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442641627)); attributes.Add(StringDecoder.GetString(442650084), true); attributes.Add(StringDecoder.GetString(442650001), 115200); attributes.Add(StringDecoder.GetString(442647933), true); attributes.Add(StringDecoder.GetString(442647913), 866111); attributes.Add(StringDecoder.GetString(442648881), true); attributes.Add(StringDecoder.GetString(442651936), true); attributes.Add(StringDecoder.GetString(442649046), true); return attributes; }
	/// <summary>
	/// Built lazily on first read and then cached, so every caller gets the same set instance.
	/// </summary>
	public override HashSet<Warehouse.Data.DeviceCommands> SupportedCommands { get { if (supportedCommands == null) { supportedCommands = new HashSet<Warehouse.Data.DeviceCommands>(); supportedCommands.Add(Warehouse.Data.DeviceCommands.CashInOut); supportedCommands.Add(Warehouse.Data.DeviceCommands.FiscalOpen); supportedCommands.Add(Warehouse.Data.DeviceCommands.FiscalSell); supportedCommands.Add(Warehouse.Data.DeviceCommands.FiscalPrintTextLines); supportedCommands.Add(Warehouse.Data.DeviceCommands.FiscalPayment); supportedCommands.Add(Warehouse.Data.DeviceCommands.FiscalClose); supportedCommands.Add(Warehouse.Data.DeviceCommands.NonFiscalStart); supportedCommands.Add(Warehouse.Data.DeviceCommands.NonFiscalPrintTextLine); supportedCommands.Add(Warehouse.Data.DeviceCommands.NonFiscalEnd); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportDailyX); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportDailyZ); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportDailyEJ); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportPeriodicDetailedByNumbers); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportPeriodicDetailedByDates); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportPeriodicSummarizedByNumbers); supportedCommands.Add(Warehouse.Data.DeviceCommands.ReportPeriodicSummarizedByDates); supportedCommands.Add(Warehouse.Data.DeviceCommands.CashDrawerReset); supportedCommands.Add(Warehouse.Data.DeviceCommands.DisplayClear); supportedCommands.Add(Warehouse.Data.DeviceCommands.DisplayWriteNumberLine); } return supportedCommands; } }
	/// <summary>
	/// Lists three device models that share the same first DeviceInfo argument.
	/// </summary>
	public override DeviceInfo[] GetSupportedDevices() { return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442641652), StringDecoder.GetString(442641635)), new DeviceInfo(StringDecoder.GetString(442641652), StringDecoder.GetString(442641542)), new DeviceInfo(StringDecoder.GetString(442641652), StringDecoder.GetString(442641575)) }; }
	/// <summary>
	/// Both text widths are set to 43 before any printing. When the port is closed, it makes up to
	/// three connect-and-handshake attempts, with a 3 s pause before the second and third, and
	/// disconnects after each failed one. If all three fail, it throws a fatal error. The first
	/// command is tagged CashInBegin only for error reporting. Reinit must run before licensing is
	/// checked, and registering the license consumer lets the host notice license changes.
	/// </summary>
	public override void Initialize() { fiscalTextCharsPerLine = 43; nonFiscalTextCharsPerLine = 43; if (!Connector.IsConnected) { bool flag = false; for (int i = 0; i < 3; ++i) { if (i > 0) { System.Threading.Thread.Sleep(3000); } Connector.Connect(); if (Handshake()) { flag = true; break; } Connector.Disconnect(); } if (!flag) { throw new Warehouse.Business.Devices.HardwareErrorException(new Warehouse.Business.Devices.ErrorState(StringDecoder.GetString(442653435), Warehouse.Business.Devices.HardwareErrorSeverity.Fatal), null); } } SendCommand(StringDecoder.GetString(442641728), Warehouse.Data.DeviceCommands.CashInBegin, null); Reinit(); BusinessDomain.RegisterLicenseConsumer(this); }
	/// <summary>
	/// Toggles DTR on, off and on again, then waits 1 s so the device can wake. The 1 s deadline
	/// starts after that wait. Each round sends 0x55 twice and then up to ten single 0x55 bytes.
	/// ReceiveResponse(1) gives up after one timeout, so each probe is short. It returns false at
	/// the deadline. Otherwise the reply is parsed and must contain a fixed marker. A malformed
	/// frame makes ParseResponse throw, and that exception leaves Handshake.
	/// </summary>
	bool Handshake() { Connector.ReadTimeout = 100; Connector.DtrEnable = true; Connector.DtrEnable = false; Connector.DtrEnable = true; System.Threading.Thread.Sleep(1000); bool flag = false; System.DateTime start = System.DateTime.Now; while (!flag) { if ((System.DateTime.Now - start).TotalSeconds > 1) { return false; } Connector.SendMessage(new byte[] { 0x55 }); System.Threading.Thread.Sleep(10); Connector.SendMessage(new byte[] { 0x55 }); System.Threading.Thread.Sleep(70); try { ReceiveResponse(1); flag = true; } catch (Warehouse.Hardware.Drivers.CommandNotAcknowledgedException) { } for (int i = 0; i < 10 && !flag; ++i) { System.Threading.Thread.Sleep(10); Connector.SendMessage(new byte[] { 0x55 }); System.Threading.Thread.Sleep(10); try { ReceiveResponse(1); flag = true; } catch (Warehouse.Hardware.Drivers.CommandNotAcknowledgedException) { } } } ParseResponse(); return response != null && response.Contains(StringDecoder.GetString(442641782)); }
	/// <summary>
	/// Port settings and the password are applied only when the port is not yet open. Initialize
	/// still runs on an already open port. A password longer than ten characters is cut to its
	/// first ten, one shorter than ten is replaced by a fixed string, and exactly ten is kept. IO
	/// and access failures become fatal hardware errors. Any failure disconnects and rethrows, so
	/// base.Connect runs only after a successful Initialize.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters) { if (!Connector.IsConnected) { Connector.SetPortName(parameters); Connector.SetBaudRate(parameters, 0x2580); Connector.Parity = System.IO.Ports.Parity.Even; Connector.StopBits = System.IO.Ports.StopBits.Two; Connector.MaxReceiveRetries = 20; password = (string) parameters[Warehouse.Business.Devices.ConnectParameters.Password]; if (password.Length > 10) { password = password.Substring(0, 10); } else if (password.Length < 10) { password = StringDecoder.GetString(442641627); } SetEncoding(parameters); } try { try { Initialize(); } catch (System.IO.IOException ex) { throw new Warehouse.Business.Devices.HardwareErrorException(new Warehouse.Business.Devices.ErrorState(StringDecoder.GetString(442647304), Warehouse.Business.Devices.HardwareErrorSeverity.Fatal), ex); } catch (System.UnauthorizedAccessException ex) { throw new Warehouse.Business.Devices.HardwareErrorException(new Warehouse.Business.Devices.ErrorState(StringDecoder.GetString(442647304), Warehouse.Business.Devices.HardwareErrorSeverity.Fatal), ex); } } catch (Exception) { Disconnect(); throw; } base.Connect(parameters); }
	/// <summary>
	/// Zeroes every accumulator before the session starts, so totals from an earlier receipt never
	/// reach CloseFiscal. It logs in and then sends four opening commands in a fixed sequence.
	/// </summary>
	public override void OpenFiscal() { salesTotal = 0; refundsTotal = 0; cashPayments = 0; checkPayments = 0; cardPayments = 0; externalPayments = 0; itemsCount = 0; Login(); SendCommand(StringDecoder.GetString(442641786), Warehouse.Data.DeviceCommands.FiscalOpen, null); SendCommand(StringDecoder.GetString(442641773), Warehouse.Data.DeviceCommands.FiscalOpen, null); SendCommand(StringDecoder.GetString(442641680), Warehouse.Data.DeviceCommands.FiscalOpen, null); SendCommand(StringDecoder.GetString(442641691), Warehouse.Data.DeviceCommands.FiscalOpen, null); }
	/// <summary>
	/// Aligns using the non-fiscal width, which Initialize sets to the same 43 as the fiscal width.
	/// The prefix depends on whether any item has been added yet. The text is then padded or cut to
	/// exactly the line width.
	/// </summary>
	public override void PrintTextFiscal(string text, Warehouse.Business.Devices.DriverBase.TextAlign align) { switch (align) { case Warehouse.Business.Devices.DriverBase.TextAlign.Center: text = Str.AlignCenter(text, nonFiscalTextCharsPerLine, ' '); break; case Warehouse.Business.Devices.DriverBase.TextAlign.Right: text = Str.AlignRight(text, nonFiscalTextCharsPerLine); break; } SendCommand(StringDecoder.GetString(442641678), Warehouse.Data.DeviceCommands.FiscalPrintTextLines, (itemsCount > 0 ? StringDecoder.GetString(442641723) : StringDecoder.GetString(442641713)) + Str.PadOrTrimRight(text, nonFiscalTextCharsPerLine, ' ')); }
	/// <summary>
	/// A negative quantity marks a refund line and is made positive. Unlicensed limits are checked
	/// before itemsCount grows, so a rejected item is not counted and the sixth item is refused.
	/// The total adds dbl plus dbl × discount/100: price 2.50 and quantity 2 give dbl 5, and
	/// discount -10 adds 4.50. The record holds the first 12 name characters, then total, price and
	/// quantity scaled to cents, cents and thousandths (500, 250 and 2000 for that line), then tax
	/// slots, code, discount and name characters 12 to 42.
	/// </summary>
	public override void AddItem(string code, string name, double quantity, string measure, double price, double vatRate, double discount, Warehouse.Data.FiscalPrinterTaxGroup taxGroup, long itemId = 0) { bool flag = quantity < 0; quantity = System.Math.Abs(quantity); if (license == null) { if (itemsCount >= 5) { throw new Warehouse.Business.Devices.HardwareErrorException(new Warehouse.Business.Devices.ErrorState(StringDecoder.GetString(442649199), Warehouse.Business.Devices.HardwareErrorSeverity.Fatal), null); } if (price >= 10) { throw new Warehouse.Business.Devices.HardwareErrorException(new Warehouse.Business.Devices.ErrorState(StringDecoder.GetString(442649089), Warehouse.Business.Devices.HardwareErrorSeverity.Fatal), null); } if (quantity >= 3) { throw new Warehouse.Business.Devices.HardwareErrorException(new Warehouse.Business.Devices.ErrorState(StringDecoder.GetString(442649147), Warehouse.Business.Devices.HardwareErrorSeverity.Fatal), null); } } itemsCount++; price = System.Math.Round(price, 2); quantity = System.Math.Round(quantity, 3); double dbl = price * quantity; if (flag) { refundsTotal = System.Math.Round(refundsTotal + dbl + dbl * (discount / 100), 2, System.MidpointRounding.AwayFromZero); } else { salesTotal = System.Math.Round(salesTotal + dbl + dbl * (discount / 100), 2, System.MidpointRounding.AwayFromZero); } NumberFormatInfo nf = new NumberFormatInfo(); nf.NumberGroupSeparator = string.Empty; StringBuilder sb = new StringBuilder(); sb.Append(name.PadRight(12, ' '), 0, 12); double total = System.Math.Round(price * quantity * 100); sb.Append(total.ToString(StringDecoder.GetString(442647275), nf).PadLeft(9, '0')); price = System.Math.Round(price * 100); sb.Append(price.ToString(StringDecoder.GetString(442647275), nf).PadLeft(9, '0')); quantity = System.Math.Round(quantity * 1000); sb.Append(quantity.ToString(StringDecoder.GetString(442647275), nf).PadLeft(5, '0')); sb.Append('\x0030'); sb.Append('\x0030'); if (taxGroup == Warehouse.Data.FiscalPrinterTaxGroup.NoTax) { taxGroup = 0; } byte bte = (byte) taxGroup; for (int i = 0; i < 8; ++i) { if (i == bte) { sb.Append(defaultEnc.GetString(new byte[] { (byte) (bte + 128) })); sb.Append('\x0030'); sb.Append(Str.PadOrTrimLeft(System.Math.Round(vatRate * 100).ToString(StringDecoder.GetString(442647275), nf), 4, '0')); } else { sb.Append(StringDecoder.GetString(442649237)); } } int number; if (int.TryParse(code, out number) && number < 16000) { sb.Append(StringDecoder.GetString(442641709)[number / 1000]); sb.Append((number % 1000).ToString(nf).PadLeft(3, '0')); } else { sb.Append(StringDecoder.GetString(442641860)); } if (!Number.IsZero(discount)) { sb.Append(discount > 0 ? StringDecoder.GetString(442641911) : StringDecoder.GetString(442641871)); sb.Append(new string(' ', 13)); sb.Append(Str.PadOrTrimLeft(System.Math.Round(total * System.Math.Abs(discount / 100)).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 9, '0')); } else { sb.Append(new string('\x0030', 23)); } sb.Append(name.PadRight(43, ' '), 12, 31); SendCommand(flag ? StringDecoder.GetString(442641890) : StringDecoder.GetString(442641919), Warehouse.Data.DeviceCommands.FiscalSell, sb.ToString()); }
	/// <summary>
	/// Only adds to the running totals and sends nothing; CloseFiscal reports the amounts. Any type
	/// other than cards, check or external POS, including cash, counts as cash. Amounts stay
	/// unrounded until CloseFiscal.
	/// </summary>
	public override void Payment(double amount, Warehouse.Data.BasePaymentType type, long paymentId = 0) { switch (type) { case Warehouse.Data.BasePaymentType.Cards: cardPayments += amount; break; case Warehouse.Data.BasePaymentType.Check: checkPayments += amount; break; case Warehouse.Data.BasePaymentType.ExternalPOS: externalPayments += amount; break; default: cashPayments += amount; break; } }
	/// <summary>
	/// Sends six fields of ten characters each, in cents and in this fixed order: sales, refunds,
	/// external, card, check, cash. A salesTotal of 12.34 becomes 1234 before padding. The device's
	/// receipt number is not read back, so receiptNumber is always null.
	/// </summary>
	public override void CloseFiscal(out string receiptNumber) { System.Text.StringBuilder sb = new System.Text.StringBuilder(); sb.Append(Str.PadOrTrimLeft(System.Math.Round(salesTotal * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); sb.Append(Str.PadOrTrimLeft(System.Math.Round(refundsTotal * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); sb.Append(Str.PadOrTrimLeft(System.Math.Round(externalPayments * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); sb.Append(Str.PadOrTrimLeft(System.Math.Round(cardPayments * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); sb.Append(Str.PadOrTrimLeft(System.Math.Round(checkPayments * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); sb.Append(Str.PadOrTrimLeft(System.Math.Round(cashPayments * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); SendCommand(StringDecoder.GetString(442641813), Warehouse.Data.DeviceCommands.FiscalClose, sb.ToString()); receiptNumber = null; }
	/// <summary>
	/// The option argument is unused. It logs in, then sends the same first two commands as
	/// OpenFiscal, followed by a non-fiscal start command.
	/// </summary>
	public override void OpenNonFiscal(bool option) { Login(); SendCommand(StringDecoder.GetString(442641786), Warehouse.Data.DeviceCommands.NonFiscalStart, null); SendCommand(StringDecoder.GetString(442641773), Warehouse.Data.DeviceCommands.NonFiscalStart, null); SendCommand(StringDecoder.GetString(442641816), Warehouse.Data.DeviceCommands.NonFiscalStart, null); }
	/// <summary>
	/// The text is padded and then cut, so the line is always exactly nonFiscalTextCharsPerLine
	/// characters after its prefix.
	/// </summary>
	public override void PrintTextNonFiscal(string text) { SendCommand(StringDecoder.GetString(442641678), Warehouse.Data.DeviceCommands.NonFiscalPrintTextLine, StringDecoder.GetString(442641795) + text.PadRight(nonFiscalTextCharsPerLine, ' ').Substring(0, nonFiscalTextCharsPerLine)); }
	/// <summary>
	/// Sends the closing command only. No Login is needed, because OpenNonFiscal already sent it
	/// for this session.
	/// </summary>
	public override void CloseNonFiscal() { SendCommand(StringDecoder.GetString(442641845), Warehouse.Data.DeviceCommands.NonFiscalEnd, null); }
	/// <summary>Выдвигает денежный ящик из ККМ.</summary>
	public void OpenCashDrawer() { SendCommand(StringDecoder.GetString(442641848), Warehouse.Data.DeviceCommands.CashDrawerReset, null); }
	/// <summary>
	/// The reply is not parsed for a number or totals, so callers always get an empty report number
	/// and an empty tax dictionary.
	/// </summary>
	public override void DailyXReport(bool mode, out string reportNumber, out Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, double> taxTotals) { Login(); SendCommand(StringDecoder.GetString(442641827), Warehouse.Data.DeviceCommands.ReportDailyX, null); reportNumber = string.Empty; taxTotals = new System.Collections.Generic.Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, double>(); }
	/// <summary>
	/// Here mode only chooses between two command strings. The outputs are empty, as in the X
	/// report.
	/// </summary>
	public override void DailyZReport(bool mode, out string reportNumber, out Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, double> taxTotals) { Login(); SendCommand(mode ? StringDecoder.GetString(442642010) : StringDecoder.GetString(442642007), Warehouse.Data.DeviceCommands.ReportDailyZ, null); reportNumber = string.Empty; taxTotals = new System.Collections.Generic.Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, double>(); }
	/// <summary>
	/// Sends two commands in sequence. The outputs are always empty.
	/// </summary>
	public override void DailyEJReport(bool mode, out string reportNumber, out Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, double> taxTotals) { Login(); SendCommand(StringDecoder.GetString(442641997), Warehouse.Data.DeviceCommands.ReportDailyEJ, null); SendCommand(StringDecoder.GetString(442642032), Warehouse.Data.DeviceCommands.ReportDailyEJ, null); reportNumber = string.Empty; taxTotals = new System.Collections.Generic.Dictionary<Warehouse.Data.FiscalPrinterTaxGroup, double>(); }
	/// <summary>
	/// Each bound is converted to invariant digits and fitted to four characters by
	/// Str.PadOrTrimLeft, so 7 and 12 produce 00070012 before sending.
	/// </summary>
	public override void DetailFMReportByNumbers(int startNumber, int endNumber) { Login(); SendCommand(StringDecoder.GetString(442642043), Warehouse.Data.DeviceCommands.ReportPeriodicDetailedByNumbers, Str.PadOrTrimLeft(startNumber.ToString(CultureInfo.InvariantCulture), 4, '0') + Str.PadOrTrimLeft(endNumber.ToString(CultureInfo.InvariantCulture), 4, '0')); }
	public override void ShortFMReportByNumbers(int startNumber, int endNumber) { Login(); SendCommand(StringDecoder.GetString(442642030), Warehouse.Data.DeviceCommands.ReportPeriodicSummarizedByNumbers, Str.PadOrTrimLeft(startNumber.ToString(CultureInfo.InvariantCulture), 4, '0') + Str.PadOrTrimLeft(endNumber.ToString(CultureInfo.InvariantCulture), 4, '0')); }
	/// <summary>
	/// Both dates use the same fixed format string and are joined with no separator.
	/// </summary>
	public override void DetailFMReportByDates(DateTime startDate, DateTime endDate) { Login(); SendCommand(StringDecoder.GetString(442641937), Warehouse.Data.DeviceCommands.ReportPeriodicDetailedByDates, startDate.ToString(StringDecoder.GetString(442641518)) + endDate.ToString(StringDecoder.GetString(442641518))); }
	public override void ShortFMReportByDates(DateTime startDate, DateTime endDate) { Login(); SendCommand(StringDecoder.GetString(442641924), Warehouse.Data.DeviceCommands.ReportPeriodicSummarizedByDates, startDate.ToString(StringDecoder.GetString(442641518)) + endDate.ToString(StringDecoder.GetString(442641518))); }
	/// <summary>
	/// A positive amount uses one prefix. Zero and negative amounts use the other prefix with the
	/// sign removed, so -5.25 is sent as 525 cents padded to ten characters.
	/// </summary>
	public override void RegisterCash(double amount) { Login(); if (amount > 0) { SendCommand(StringDecoder.GetString(442641935), Warehouse.Data.DeviceCommands.CashInOut, StringDecoder.GetString(442654896) + Str.PadOrTrimLeft(System.Math.Round(amount * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); } else { SendCommand(StringDecoder.GetString(442641935), Warehouse.Data.DeviceCommands.CashInOut, StringDecoder.GetString(442641970) + Str.PadOrTrimLeft(System.Math.Round(-amount * 100).ToString(StringDecoder.GetString(442647275), CultureInfo.InvariantCulture), 10, '0')); } }
	/// <summary>
	/// Sends the stored password plus a fixed suffix, tagged Unknown. Most session and report
	/// methods call it first.
	/// </summary>
	void Login() { SendCommand(StringDecoder.GetString(442641978), Warehouse.Data.DeviceCommands.Unknown, password + StringDecoder.GetString(442649926)); }
	/// <summary>
	/// The frame is built once and resent unchanged on each attempt, and the port is reopened if
	/// needed. The syncRoot lock keeps send and receive paired across threads. Only
	/// CommandNotAcknowledgedException leads to a retry. A device error found by CheckErrors throws
	/// at once without retrying, and a malformed frame propagates. When every attempt fails, or
	/// MaxSendRetries is zero, it records a fixed error and throws after leaving the lock.
	/// </summary>
	void SendCommand(string command, Warehouse.Data.DeviceCommands deviceCommand, string data) { byte[] message = BuildMessage(command, data); lock (syncRoot) { for (int i = 0; i < Connector.MaxSendRetries; ++i) { if (!Connector.IsConnected) { Connector.Connect(); } if (Connector.SendMessage(message)) { try { ReceiveResponse(null); ParseResponse(); lastErrorState.Command = command; lastErrorState.DeviceCommand = deviceCommand; if (lastErrorState.Errors.Count > 0) { throw new Warehouse.Business.Devices.HardwareErrorException(lastErrorState); } return; } catch (Warehouse.Hardware.Drivers.CommandNotAcknowledgedException) { } } System.Threading.Thread.Sleep(Connector.SendRetryWait); } } lastErrorState.SetError(StringDecoder.GetString(442653435)); throw new Warehouse.Business.Devices.HardwareErrorException(lastErrorState, null); }
	/// <summary>
	/// Frame layout is 0xFD, the encoded command and data, a length byte, then 0xFE. The length
	/// counts characters plus one, not encoded bytes, so a 2-character command with 8 data
	/// characters gives 11.
	/// </summary>
	byte[] BuildMessage(string command, string data) { System.Text.StringBuilder sb = new System.Text.StringBuilder(); sb.Append(command); if (data != null) { sb.Append(data); } int i = data != null ? data.Length : 0; System.Collections.Generic.List<byte> colItems = new List<byte>() { 0xFD }; colItems.AddRange(GetTextBytes(sb.ToString(), null)); colItems.Add((byte) (command.Length + i + 1)); colItems.Add(0xFE); return colItems.ToArray(); }
	/// <summary>
	/// Null maxRetries uses the connector setting, and Handshake passes 1 so a single timeout ends
	/// the wait. Bytes before a 0xFD start byte are skipped and do not reset the retry count. Once
	/// inside a frame, each byte resets it. If the decoded buffer contains any of five fixed
	/// markers, the buffer is dropped and it waits 100 ms for a new start byte. Reading stops at
	/// 0xFE or after too many timeouts or access errors.
	/// </summary>
	void ReceiveResponse(int? maxRetries) { if (maxRetries == null) { maxRetries = Connector.MaxReceiveRetries; } bool flag = false; List<byte> colItems = new List<byte>(); int retries = 0; while (true) { try { byte received = Connector.ReceiveByte(); if (received != 253 && !flag) { continue; } flag = true; retries = 0; colItems.Add(received); string text = defaultEnc.GetString(colItems.ToArray()); if (text.Contains(StringDecoder.GetString(442641965)) || text.Contains(StringDecoder.GetString(442642135)) || text.Contains(StringDecoder.GetString(442642137)) || text.Contains(StringDecoder.GetString(442642124)) || text.Contains(StringDecoder.GetString(442641919))) { colItems.Clear(); flag = false; Thread.Sleep(100); } if (received == 254) { break; } } catch (TimeoutException) { retries++; if (retries >= maxRetries.Value) { break; } Thread.Sleep(Connector.ReceiveRetryWait); } catch (UnauthorizedAccessException) { retries++; if (retries >= maxRetries.Value) { break; } Thread.Sleep(Connector.ReceiveRetryWait); } }
		// An empty buffer means no frame start arrived, which is the only case SendCommand and
		// Handshake treat as retryable.
		if (colItems.Count == 0) { throw new Warehouse.Hardware.Drivers.CommandNotAcknowledgedException(StringDecoder.GetString(442657951)); }
		// A frame cut off by timeouts is stored even without its 0xFE end byte. ParseResponse then
		// checks the length and the start byte.
		responseBytes = colItems.ToArray();
	}
	/// <summary>
	/// A frame needs at least five bytes and must start with 0xFD. The payload runs from index 1
	/// and leaves out the last two bytes, the length and 0xFE, stopping early at any 0xFE. In the
	/// six-byte frame FD x y z 04 FE, the payload is x y z. It always ends by running CheckErrors
	/// on the result.
	/// </summary>
	void ParseResponse() { if (responseBytes == null || responseBytes.Length < 5) { throw new System.IO.InvalidDataException(); } if (responseBytes[0] != 0xFD) { throw new System.IO.InvalidDataException(); } System.Collections.Generic.List<byte> colItems = new List<byte>(); for (int i = 1; i < responseBytes.Length - 2; ++i) { if (responseBytes[i] == 0xFE) { break; } colItems.Add(responseBytes[i]); } response = defaultEnc.GetString(colItems.ToArray()); CheckErrors(); }
	/// <summary>
	/// Clears the previous state first, so a reply that matches no code leaves no errors and
	/// SendCommand treats it as success. Matching ignores surrounding spaces and letter case.
	/// Several codes share one message. A match records two errors, the message followed by the raw
	/// code, so callers can see both.
	/// </summary>
	void CheckErrors() { lastErrorState.Clear(); string code = response.Trim().ToUpperInvariant(); string error; if (code == StringDecoder.GetString(442642167)) { error = StringDecoder.GetString(442652537); } else if (code == StringDecoder.GetString(442642263)) { error = StringDecoder.GetString(442642429); } else if (code == StringDecoder.GetString(442642151)) { error = StringDecoder.GetString(442656200); } else if (code == StringDecoder.GetString(442642071)) { error = StringDecoder.GetString(442632167); } else if (code == StringDecoder.GetString(442642240)) { error = StringDecoder.GetString(442650850); } else if (code == StringDecoder.GetString(442642289) || code == StringDecoder.GetString(442642274) || code == StringDecoder.GetString(442642195) || code == StringDecoder.GetString(442642399)) { error = StringDecoder.GetString(442650808); } else if (code == StringDecoder.GetString(442642188)) { error = StringDecoder.GetString(442650835); } else if (code == StringDecoder.GetString(442642237) || code == StringDecoder.GetString(442642055) || code == StringDecoder.GetString(442642103) || code == StringDecoder.GetString(442642087)) { error = StringDecoder.GetString(442653358); } else if (code == StringDecoder.GetString(442642382)) { error = StringDecoder.GetString(442653528); } else if (code == StringDecoder.GetString(442642222)) { error = StringDecoder.GetString(442642325); } else { return; } lastErrorState.SetError(error); lastErrorState.SetError(code); }
	public string Name { get { return StringDecoder.GetString(442642356); } }
	public string Description { get { return Warehouse.Business.Translator.GetString(StringDecoder.GetString(442640449), null); } }
	public string LicenseType { get { return Warehouse.Business.Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); } }
	/// <summary>
	/// Valid depends only on whether Reinit found a license, and it changes only when Reinit runs
	/// again.
	/// </summary>
	public Warehouse.Business.Licensing.LicenseConsumerStatus Status { get { if (license != null) { return LicenseConsumerStatus.Valid; } return LicenseConsumerStatus.Invalid; } }
	/// <summary>
	/// Called from Initialize and available to the host. It replaces license, and a null result
	/// turns on the AddItem limits.
	/// </summary>
	public void Reinit() { license = new LicenseManager ().FindActiveLicense (false); }
	/// <summary>
	/// Matches the ten characters DisplayNumber fits its text to.
	/// </summary>
	public int DisplayCharsPerLine { get { return 10; } }
	/// <summary>
	/// Uses the same command string as DisplayNumber but sends no data.
	/// </summary>
	public void DisplayClear() { SendCommand(StringDecoder.GetString(442640580), Warehouse.Data.DeviceCommands.DisplayClear, null); }
	public void DisplayShowDateTime() { throw new System.NotSupportedException(); }
	public void DisplayLowerText(string text) { throw new System.NotSupportedException(); }
	public void DisplayUpperText(string text) { throw new System.NotSupportedException(); }
	public void DisplayText(string text) { throw new System.NotSupportedException(); }
	/// <summary>
	/// Left-padded or trimmed to ten characters, with commas turned into dots, so "12,5" is sent
	/// right-aligned as "12.5".
	/// </summary>
	public void DisplayNumber(string text) { SendCommand(StringDecoder.GetString(442640580), Warehouse.Data.DeviceCommands.DisplayWriteNumberLine, Str.PadOrTrimLeft(text, 10, ' ').Replace(',', '.')); }
	/// <summary>
	/// Does nothing when the connector is missing or already closed, so Connect's failure path can
	/// call it safely.
	/// </summary>
	public override void Disconnect() { if (Connector != null && Connector.IsConnected) { Connector.Disconnect(); } }
	/// <summary>
	/// Unregisters from licensing before the base class releases its resources.
	/// </summary>
	public override void Dispose() { Warehouse.Business.BusinessDomain.UnregisterLicenseConsumer(this); base.Dispose(); }
}
