/*
 * Drives a networked fiscal receipt printer that takes JSON commands encrypted with TripleDES.
 * Connect stores the operator credentials. Initialize then derives a login key from the password,
 * logs in once to get a session key from the device, and refreshes the license. A receipt is built
 * in the doc field through OpenFiscal, AddItem and Payment, and CloseReceipt sends it; SignSale
 * runs that whole sequence for a sale and copies the returned fiscal data onto it. Every command
 * goes through SendTransaction, which frames, encrypts, sends and decodes, while nextSequence
 * tracks the open session.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Mono.Addins;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data.DataBinding;
using Warehouse.Business.Licensing;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Registered as a Mono.Addins extension under the drivers path so the host can discover this
/// driver.
/// </summary>
[Extension(Path = "/Warehouse/Business/Drivers")]
internal sealed class EthernetReceiptPrinterDriver : CashReceiptPrinterBase<EthernetDeviceConnector>, IAddinDriver, ILicenseConsumer, ISalesDataController
{
	/// <summary>
	/// Each value is sent as the command byte of the request frame built in SendTransaction.
	/// </summary>
	private enum CommandCode
	{
		Login = 2,
		Logout = 3,
		Receipt = 4,
		Duplicate = 5
	}

	/// <summary>
	/// Flags the host reads to know which connection settings apply, with the parameter names used
	/// for network port and address.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> dictionary = new SerializableDictionary<string, object>();
		dictionary.Add("IsLocal", true);
		dictionary.Add("IsFiscal", true);
		dictionary.Add("NetworkPortEnabled", true);
		dictionary.Add("NetworkPortDefault", true);
		dictionary.Add("NetworkPortParameter", "NetworkPort");
		dictionary.Add("DeviceAddressEnabled", true);
		dictionary.Add("DeviceAddressParameter", "IPAddress");
		dictionary.Add("UsernameEnabled", true);
		dictionary.Add("PasswordEnabled", true);
		return dictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("Obrarix", "Generic Obrarix") };
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built on first access and the same instance is returned afterwards.
			return supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>
			{
				DeviceCommands.PrintFiscalReceipt,
				DeviceCommands.PrintFiscalCreditNote,
				DeviceCommands.GetState,
				DeviceCommands.OpenDrawer,
				DeviceCommands.DuplicateReceipt,
				DeviceCommands.PrintEmptyFiscalInfo
			});
		}
	}

	public string Name
	{
		get { return "obrarix"; }
	}

	public string Description
	{
		get { return Translator.GetString("425c3a96"); }
	}

	#region ILicenseConsumer

	public string LicenseType
	{
		get { return Translator.GetString("a3d866f9", "ADJ"); }
	}

	public LicenseConsumerStatus Status
	{
		// Valid only while the last Reinit found an active license; AddItem applies its limits
		// when it did not.
		get { return license == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid; }
	}

	public void Reinit() {
		license = new LicenseManager ().FindActiveLicense (false);
	}

	#endregion

	/// <summary>
	/// Fixed prefix that starts every request frame in SendTransaction.
	/// </summary>
	readonly static byte[] obrarix = { 0xd5, 0x80, 0xd4, 0xb4, 0xd5, 0x84, 0x00, 0x02 };

	string operatorCode;
	string operatorPassword;
	/// <summary>
	/// Key derived from the operator password and used only for the login command.
	/// </summary>
	byte[] key;
	/// <summary>
	/// Key returned by the device at login and used for every command after it.
	/// </summary>
	byte[] multiuserSessionKey;
	/// <summary>
	/// -1 means no open session; otherwise it counts commands, incremented before each one is sent.
	/// </summary>
	int nextSequence = -1;
	int operatorNumber = 1;
	/// <summary>
	/// Receipt being built; created by OpenFiscal and cleared after a successful CloseReceipt, so
	/// AddItem and Payment need OpenFiscal first.
	/// </summary>
	PaymentRecord doc;
	readonly string txtMUnitList;
	HashSet<DeviceCommands> supportedCommands;
	License license;

	public EthernetReceiptPrinterDriver()
	{
		txtMUnitList = Translator.GetString("name_of_other_service_count_unit");
	}

	public override void Initialize()
	{
		var sha256 = new SHA256CryptoServiceProvider();
		// SHA-256 yields 32 bytes, and the first 24 become the 192-bit TripleDES key.
		var hashedPassword = sha256.ComputeHash(Encoding.UTF8.GetBytes(operatorPassword));
		key = new byte[24];
		Array.Copy(hashedPassword, key, 24);

		// Must follow key setup because login is encrypted with that key; it returns early when a
		// session is already open.
		RegisterSession();

		Reinit();

		BusinessDomain.RegisterLicenseConsumer(this);
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Connector settings and credentials are read only on the first connect; later calls keep
		// the stored values.
		if (!Connector.IsConnected) {
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);
			Connector.ReadTimeout = 10000;
			Connector.AutoDisconnect = false;

			operatorCode = (string)parameters[ConnectParameters.PrinterUsername];
			operatorPassword = (string)parameters[ConnectParameters.PrinterPassword];
			// A missing or non-numeric print number falls back to operator 1.
			if (!int.TryParse((string)parameters[ConnectParameters.PrintNumber], out operatorNumber)) {
				operatorNumber = 1;
			}
		}

		Initialize();
		base.Connect(parameters);
	}

	public override void Disconnect()
	{
		HangUpSession();
	}

	public override void OpenFiscal()
	{
		doc = new PaymentRecord();
	}

	public override void AddItem(string itemCode, string itemName, double quantity, string mUnitName, double pricePlusVAT, double vatPercent, double discount, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
	{
		// Non-positive prices are skipped silently, before the license checks, so they do not
		// count toward the five-item limit.
		if (pricePlusVAT <= 0) {
			return;
		}

		// Checks run before rounding, so a price of 9.999 passes here even though it is later
		// stored as 10.00.
		if (license == null) { //Limitations without license
			if (doc.Items.Count >= 5) {
				throw new HardwareErrorException(new ErrorState("e5e5c639", HardwareErrorSeverity.Critical));
			}

			if (pricePlusVAT >= 10) {
				throw new HardwareErrorException(new ErrorState("071800cb", HardwareErrorSeverity.Critical));
			}

			if (quantity >= 3) {
				throw new HardwareErrorException(new ErrorState("71ec6a9d", HardwareErrorSeverity.Critical));
			}
		}

		FiscalItem item = new FiscalItem();
		item.ItemName = Str.FilterControlCharacters(itemName);
		item.ItemCode =  (string.IsNullOrWhiteSpace(itemCode) ? string.Empty : Str.FilterControlCharacters(itemCode));
		// Rounds half away from zero, so 2.345 becomes 2.35, then caps at 99999999.
		pricePlusVAT = Math.Round(pricePlusVAT, 2, MidpointRounding.AwayFromZero);
		pricePlusVAT = Math.Min(pricePlusVAT, 99999999d);
		item.Price = pricePlusVAT;
		quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
		quantity = Math.Min(quantity, 99999999d);
		// Negative quantities are stored as 0.
		quantity = Math.Max(quantity, 0);
		item.Quantity = quantity;
		// Callers pass discounts as negative numbers: -10 stays -10 and is stored as 10, 5 clamps
		// to 0, and -150 clamps to -99.99 and is stored as 99.99.
		discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
		discount = Math.Min(discount, 0);
		discount = Math.Max(discount, -99.99);
		item.Discount = -discount;
		doc.Items.Add(item);
	}

	public override void Payment(double total, BasePaymentType paymentType, long paymentTypeId = 0)
	{
		// Amounts are summed whatever the payment type.
		doc.AmountPaid += total;
	}

	public override void CloseFiscal(out string text)
	{
		CloseReceipt();

		text = null;
	}

	private DeviceStatus CloseReceipt()
	{
		// The sequence advances before sending, even if the device then rejects the receipt.
		doc.Sequence = ++nextSequence;
		var response = SendTransaction(CommandCode.Receipt, false, doc, true);

		if (response.GetErrorState() != FiscalResponseCode.OK) {
			throw new HardwareErrorException(new ErrorState("451c47ea", HardwareErrorSeverity.Critical));
		}

		// Cleared only on success; after a failure the exception leaves doc in place.
		doc = null;

		return response;
	}

	public void SignSale(Sale sale, BindList<Payment> payments)
	{
		if(sale.Details.Count == 0) {
			return;
		}

		OpenFiscal();

		FiscalReceiptRecord signature;
		var lastSd = sale.Details.Last();

		// With printTotalOnly, a single line at quantity 1 carries the sale total, using the VAT
		// of the last detail.
		if (printTotalOnly) {
			AddItem(string.Empty,
				txtMUnitList,
				1,
				string.Empty,
				sale.TotalPlusVAT,
				lastSd.VatPercent,
				0,
				lastSd.VatCodeValue,
				0);
		} else {
			foreach (var detail in sale.Details) {
				// The detail discount is negated because AddItem expects discounts as negative
				// values.
				AddItem(detail.ItemCode,
					detail.LocalizedItemName2,
					detail.Quantity,
					detail.MUnitName,
					detail.OriginalPriceOutPlusVAT,
					detail.VatPercent,
					-detail.Discount,
					detail.VatCodeValue,
					0);
			}
		}

		foreach (var payment in payments) {
			Payment(payment.Quantity, payment.Type.BaseType, payment.TypeId);
		}

		// The decrypted reply body is carried in the serial number slot and holds the receipt
		// record as JSON.
		signature = JsonConvert.DeserializeObject<FiscalReceiptRecord>(CloseReceipt().GetSerialNumber());

		// The device time is milliseconds counted from 1970-01-01, and any prize value above zero
		// marks the receipt as a winner.
		sale.Signature = new OperationSignature {
			ReceiptId = signature.ReceiptId,
			DeviceId = signature.DeviceId,
			CompanyNumber = signature.CompanyNumber,
			CompanyName = signature.CompanyName,
			CompanyAddress = signature.CompanyAddress,
			FiscalDateTime = new DateTime(1970, 1, 1).AddMilliseconds(signature.DateTime),
			FiscalNumber = signature.FiscalNumber,
			LotteryNumber = signature.LotteryNumber,
			WonPrize = signature.WonPrize > 0,
			FiscalTotal = signature.Total,
			FiscalChange = signature.Change
		};
	}
	
	public void SignReturn(Operation returnOp, Sale sale, BindList<Payment> payments)
	{}

	public void SignCreditNote(Operation creditNote, Sale sale, BindList<Payment> payments)
	{}

	public void SetHeaderLines(string headerLine0, string headerLine1, string headerLine2)
	{}

	#region Helper methods

	public void GetHeaderLines(out string headerLine0, out string headerLine1, out string headerLine2)
	{
		headerLine0 = string.Empty;
		headerLine1 = string.Empty;
		headerLine2 = string.Empty;
	}

	/// <summary>
	/// Duplicates the last receipt
	/// </summary>
	public override void PrintDuplicate()
	{
		// Sent with the session key and the extended read timeout, like a receipt.
		CommandCode command = CommandCode.Duplicate;
		var doc = new SequenceInfo();
		bool useLoginKey = false;
		doc.Sequence = ++nextSequence;
		SendTransaction(command, useLoginKey, doc, true);
	}

	/// <summary>
	/// Logs the operator in and stores the session key returned by the device
	/// </summary>
	private void RegisterSession()
	{
		// A non-negative sequence means a session is already open, so no second login is sent.
		if (nextSequence >= 0) {
			return;
		}

		// Encrypted with the password-derived key, since no session key exists yet.
		var response = SendTransaction(CommandCode.Login, true, new OperatorCredentials { Password = operatorPassword, OperatorCode = operatorNumber, OperatorPassword = operatorCode }, false);
		if (response.GetErrorState() != FiscalResponseCode.OK) {
			throw new HardwareErrorException(new ErrorState("dca69fd8", HardwareErrorSeverity.Critical));
		}

		var data = JsonConvert.DeserializeObject<KeyPayload>(response.GetSerialNumber());
		multiuserSessionKey = data.Key;

		// Zero marks the session as open for every later command.
		nextSequence = 0;
	}

	private void HangUpSession() {
		// Without an open session nothing is sent, so calling this from both Disconnect and
		// Dispose is harmless.
		if (nextSequence < 0) {
			return;
		}

		CommandCode command = CommandCode.Logout;
		var doc = new SequenceInfo();
		bool useLoginKey = false;
		doc.Sequence = ++nextSequence;
		SendTransaction(command, useLoginKey, doc, false);
		// The logout reply is not checked; the session is marked closed once the call returns.
		nextSequence = -1;
	}

	DeviceStatus SendTransaction(CommandCode command, bool useLoginKey, object postData, bool changeTimeout)
	{
		// Login uses the password-derived key; every other command uses the session key.
		var aesKey = useLoginKey ? key : multiuserSessionKey;

		var aes = TripleDES.Create();
		aes.Padding = PaddingMode.PKCS7;
		aes.Mode = CipherMode.ECB;
		aes.Key = aesKey;

		string output = JsonConvert.SerializeObject(postData);
		byte[] input = Encryption.EncryptArray(Encoding.UTF8.GetBytes(output), aes.CreateEncryptor());

		var bAll = new List<byte>();
		bAll.AddRange(obrarix);
		bAll.Add((byte)command);
		bAll.Add(0);
		// Two-byte big-endian length of the encrypted body: a 40-byte body gives 0x00 then 0x28,
		// and only the low 16 bits are sent.
		bAll.Add((byte)(input.Length >> 8));
		bAll.Add((byte)(input.Length & 0xFF));
		bAll.AddRange(input);

		Connector.SendMessage(bAll.ToArray());

		try {
			if (changeTimeout) {
				// Receipts and duplicates wait up to 40 seconds for the reply; the finally block
				// restores the normal timeout.
				Connector.ReadTimeout = 40000;
			}
			var response = new DeviceStatus();
			var responseStatus = new List<byte>();
			try {
				// All 11 header bytes must arrive; a short read reports how many did.
				for (int i = 0; i < 11; i++) {
					responseStatus.Add(Connector.ReceiveByte());
				}
			} catch (Exception ex) {
				throw new Exception($"Response without full header {responseStatus.Count} bytes", ex);
			}

			// Header layout: bytes 0-1 sequence, 2-4 firmware version, 5-6 response code, 7-8 the
			// body length, which is also kept as status flags.
			response.SetSequenceNumber(responseStatus[0] << 8 | responseStatus[1]);
			response.SetFirmwareVersion(new Version(responseStatus[2], responseStatus[3], responseStatus[4]));
			response.SetResponseCode(responseStatus[5] << 8 | responseStatus[6]);
			response.SetStatusFlags(responseStatus[7] << 8 | responseStatus[8]);

			if (response.GetErrorState() == FiscalResponseCode.OK) {
				var data = new List<byte>();
				try {
					// Reads as many body bytes as header bytes 7-8 announced.
					for (int i = 0; i < response.GetStatusFlags(); i++) {
						data.Add(Connector.ReceiveByte());
					}
				} catch (Exception ex) {
					throw new Exception($"Response {data.Count} bytes instead of {response.GetStatusFlags()} bytes", ex);
				}

				if (data.Count > 0) {
					// The reply is decrypted with the same key that encrypted the request.
					var decrypted = Encryption.DecryptArray(data.ToArray(), aes.CreateDecryptor(), false);
					response.SetSerialNumber(Encoding.UTF8.GetString(decrypted));
				}
			} else {
				// Device errors are logged, not thrown; callers check the error state of the
				// returned status.
				ErrorHandling.LogError(string.Format("Fiscal error code {0} - {1}", response.GetErrorState(), response.GetResponseCode()), ErrorSeverity.Critical);
			}

			return response;
		}
		finally {
			if (changeTimeout) {
				// Back to the 10-second timeout that Connect sets.
				Connector.ReadTimeout = 10000;
			}
		}
	}

	#endregion

	public override void Dispose()
	{
		// Logs out before unregistering and releasing the base resources.
		HangUpSession();
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}
}
