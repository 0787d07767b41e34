/*
 * Defines device commands, each tied to one DeviceCommands value through the DeviceCommandTable
 * base. Most only declare typed settings or value items with translated captions. Three override
 * CallObjectHandler to drive a receipt printer directly, and do nothing unless the object passed
 * in is an ICashReceiptPrinterController. The two sale-printing handlers follow one fixed order:
 * read the serial numbers, open the sale, add the items, pay, then close the fiscal receipt.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Resources;
using Warehouse.Data;

		sealed class ReceiptSetupCommand : DeviceCommandTable {

			public ReceiptSetupCommand() : base(DeviceCommands.GetZSilent) {
				// Two settings are added, an int followed by a string.
				AddSetting(new TextSettingItem(typeof(int), Translator.GetString(TranslationKeys.ParameterDaysBefore)));
				AddSetting(new TextSettingItem(typeof(string), Translator.GetString(TranslationKeys.ParameterWarehouse)));
			}

		}

		sealed class RegisterCashCommand : DeviceCommandTable {

			public RegisterCashCommand() : base(DeviceCommands.USNSale) { }

			protected override void CallObjectHandler(object obj, object[] mValParams) {
				if (!(obj is ICashReceiptPrinterController fPrinter))
					return;

				// The extended call is used when the printer lists it among its supported
				// commands, and the plain call otherwise. In both paths +111 is registered first
				// and then -111, so the two amounts net to zero.
				if (fPrinter.SupportedCommands.Contains(DeviceCommands.RegisterCashExtended)) {
					fPrinter.RegisterCashExtended(111, "Name_Cashier", "1");
					fPrinter.RegisterCashExtended(-111, "Name_Cashier", "1");
				}
				else {
					fPrinter.RegisterCash((double)111M);
					fPrinter.RegisterCash((double)-111M);
				}
			}
		}
		
		sealed class StringParametersCommand : DeviceCommandTable {

			public StringParametersCommand() : base(DeviceCommands.GetUSNLimitSilent) {
				AddSetting(new TextSettingItem(typeof(string), Translator.GetString(TranslationKeys.ParameterName)));
				AddSetting(new TextSettingItem(typeof(string), Translator.GetString(TranslationKeys.ParameterWarehouse)));
				AddSetting(new TextSettingItem(typeof(string), Translator.GetString(TranslationKeys.ParameterValue)));
			}

		}
		
		sealed class FiscalSaleCommand2 : DeviceCommandTable {

			public FiscalSaleCommand2() : base(DeviceCommands.CUSTestFiscalReceipt) { }

			protected override void CallObjectHandler(object obj, object[] mValParams) {
				if(!(obj is ICashReceiptPrinterController fPrinter))
					return;

				// Both numbers are filled in by the device through the out arguments. Only the
				// serial number is used, to build the sale identifier.
				string serialNumber = null, fiscalMemoryNumber = null;
				fPrinter.GetSerialNumbers(out serialNumber, out fiscalMemoryNumber);
				fPrinter.OpenFiscalUSNSale(serialNumber + "-1");

				// A newly created NumberFormatInfo does not follow the current culture, so the
				// item codes 12000 to 12049 are formatted the same way on every machine.
				var numformat = new System.Globalization.NumberFormatInfo() { NumberGroupSeparator = string.Empty };
				// Fifty single-quantity items named Test item 1 to Test item 50 are added, each
				// passing 0.01 as the value after the unit.
				for (int i = 0; i < 50; i++)
					fPrinter.AddItem((12000 + i).ToString(numformat), "Test item " + (i + 1), 1, "pcs", 0.01, 20, 0, FiscalPrinterTaxGroup.Default, 0);

				fPrinter.Payment(1, BasePaymentType.Cash, 0);
				string receiptNumber = null;
				// The receipt number comes back through the out argument but is not used
				// afterwards.
				fPrinter.CloseFiscal(out receiptNumber);
			}
		}

		sealed class NoParameterCommand : DeviceCommandTable {

			public NoParameterCommand() : base(DeviceCommands.GetDepartmentReport) { }

		}
		
		sealed class IntParameterCommand2 : DeviceCommandTable {

			public IntParameterCommand2() : base(DeviceCommands.OpenFiscalReceiptTest1) {
				AddValueItem(new TextParameter(typeof(int), Translator.GetString(TranslationKeys.ParameterAmount)));
			}
		}

		sealed class DoubleParameterCommand : DeviceCommandTable {

			public DoubleParameterCommand() : base(DeviceCommands.PaymentScale) {
				AddSetting(new TextSettingItem(typeof(double), Translator.GetString(TranslationKeys.ParameterSum)));
			}

		}

		sealed class FiscalSampleSaleCommand2 : DeviceCommandTable {

			public FiscalSampleSaleCommand2() : base(DeviceCommands.OpenFiscalReceiptTest2) { }

			protected override void CallObjectHandler(object obj, object[] mValParams) {
				if(!(obj is ICashReceiptPrinterController fPrinter))
					return;

				string serialNumber = null, fiscalMemoryNumber = null;
				fPrinter.GetSerialNumbers(out serialNumber, out fiscalMemoryNumber);
				fPrinter.OpenFiscalUSNSale(serialNumber + "-1");

				// Eleven items at quantity 1 use indices 0 to 10, then eight at quantity 3 use
				// indices 0 to 7. As a result, codes 1 to 8 appear twice on the same receipt.
				for (int i = 0; i < 11; i++)
					AddSampleItem(fPrinter, i, 1);
				for (int i = 0; i < 8; i++)
					AddSampleItem(fPrinter, i, 3);

				fPrinter.Payment(2, BasePaymentType.Cash, 0);
				string receiptNumber = null;
				fPrinter.CloseFiscal(out receiptNumber);
			}

			private static void AddSampleItem(ICashReceiptPrinterController fPrinter, int index, double quantity) {
				// Code and name both number from 1, and the value after the unit is (index + 1) /
				// 100.0. For example, index 0 gives 0.01 and index 10 gives 0.11.
				fPrinter.AddItem((index + 1).ToString(), "Sample item " + (index + 1), quantity, "pcs", (index + 1) / 100.0, 20, 0, FiscalPrinterTaxGroup.Default, 0);
			}
		}

		sealed class FiscalOptionsCommand : DeviceCommandTable {

			public FiscalOptionsCommand() : base(DeviceCommands.NullReturn) {
				// One boolean setting is chosen from a combo, followed by four value items typed
				// bool, int, double and double, in that order.
				AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString(TranslationKeys.Description)));
				AddValueItem(new TextParameter(typeof(bool), Translator.GetString(TranslationKeys.ParameterPartialReceipt)));
				AddValueItem(new TextParameter(typeof(int), Translator.GetString(TranslationKeys.ParameterDepartmentFlag)));
				AddValueItem(new TextParameter(typeof(double), Translator.GetString(TranslationKeys.ParameterQuantity)));
				AddValueItem(new TextParameter(typeof(double), Translator.GetString(TranslationKeys.ParameterAmount)));
			}
		}

		sealed class PlainCommand : DeviceCommandTable {

			public PlainCommand() : base(DeviceCommands.GetXReportDailyWarehouse) { }
		}
		
		sealed class EmptyCommand2 : DeviceCommandTable {
			public EmptyCommand2() : base(DeviceCommands.SetCRC) { }
		}
