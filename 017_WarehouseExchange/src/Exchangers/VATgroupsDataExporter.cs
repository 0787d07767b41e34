/*
 * Pushes the VAT rates of exported VATGroup entities to the connected cash receipt printer instead
 * of writing a file. IsAvailable offers the exporter only when that printer is enabled, connects
 * without warnings and supports one of the VAT-setting commands. Export sorts the groups into six
 * tax-group slots, A to F, then sends them in a single SetVATRates call. Meanwhile the device
 * manager's wait-poll event pulses a progress window through the shared wait field.
 */
using System;
using System.Linq;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Presentation.Dialogs;

using Translator = Warehouse.Business.Translator;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	class VATGroupsDataExporter : IDataExporter
	{
		/// <summary>
		/// Created and shown by Export, pulsed by ReceiptPrinterPoll, and disposed and cleared in
		/// Export's finally block.
		/// </summary>
		private MessageProgress wait;

		public VATGroupsDataExporter()
		{
		}

		#region IDataExchanger implementation
		public string ExchangeId
		{
			get
			{
				return "FiscalPrinter";
			}
		}

		public string ExchangeType
		{
			get
			{
				return Translator.GetString("FiscalPrinter");
			}
		}

		/// <summary>
		/// Mask of used files
		/// </summary>
		public string[] FileMasks
		{
			// There is no mask and UsesFile is false, so the settings' file name plays no part in
			// this export.
			get
			{
				return new string[] { };
			}
		}

		/// <summary>
		/// Default extension to add to selected filename
		/// </summary>
		public string DefaultFileExtension
		{
			get
			{
				return string.Empty;
			}
		}

		public string DefaultFileName
		{
			get
			{
				return null;
			}
		}

		public bool IsAvailable
		{
			get
			{
				if (!BusinessDomain.AppConfiguration.CashReceiptPrinterEnabled)
					return false;
				// Checking availability connects the printer; any exception on the way makes the
				// exporter report itself unavailable.
				try
				{
					var dm = BusinessDomain.DeviceManager;
					dm.ConnectCashReceiptPrinter();
					ICashReceiptPrinterController crpd = dm.CashReceiptPrinterDriver;

					// Any pending warning on the printer disables the exporter.
					bool okToExport = crpd.LastErrorState.Warnings.Count == 0;
					if (!okToExport) return false;

					// The drivers list this command under several names.
					return crpd.SupportedCommands.Overlaps(new[] { Warehouse.Data.DeviceCommands.SetVATRate, Warehouse.Data.DeviceCommands.SetVATRates, Warehouse.Data.DeviceCommands.SetVatRates, Warehouse.Data.DeviceCommands.ReceiptVATSet, Warehouse.Data.DeviceCommands.FiscalPrinterSetVATRates });
				}
				catch // There will be errors in case the cash register is missing.
				{
					return false;
				}
			}
		}
		public bool UsesFile
		{
			get
			{
				return false;
			}
		}
		public bool AllowExportedFileOpen
		{
			get
			{
				return false;
			}
		}

		public bool AllowFileFormat
		{
			get
			{
				return false;
			}
		}

		public bool UsesFolder
		{
			get
			{
				return false;
			}
		}


		public bool UsesEmail
		{
			get
			{
				return false;
			}
		}

		public bool UsesEmailMessage
		{
			get
			{
				return false;
			}
		}

		public string Separator
		{
			get
			{
				return null;
			}
		}

		public object GetCustomWidget(DataExchangeSet data)
		{
			return null;
		}

		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			double? VATValueA = null;
			double? VATValueB = null;
			double? VATValueC = null;
			double? VATValueD = null;
			double? VATValueE = null;
			double? VATValueF = null;

			var dm = BusinessDomain.DeviceManager;
			try
			{
				foreach (VATGroup tax in exportData.Model.OfType<VATGroup>())
				{
					string taxCode = tax.Code;
					double taxVatValue = tax.VatValue;

					// A group whose code equals the Default code goes into whichever slot the
					// driver reports as its default: with DefaultTaxGroup B, its rate lands in
					// VATValueB. Codes matching none of A to F are ignored, and a later group
					// mapped to the same slot overwrites an earlier one.
					if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.Default])
					{
						switch (dm.CashReceiptPrinterDriver.DefaultTaxGroup)
						{
							case Warehouse.Data.FiscalPrinterTaxGroup.A:
								VATValueA = taxVatValue;
								break;

							case Warehouse.Data.FiscalPrinterTaxGroup.B:
								VATValueB = taxVatValue;
								break;

							case Warehouse.Data.FiscalPrinterTaxGroup.C:
								VATValueC = taxVatValue;
								break;

							case Warehouse.Data.FiscalPrinterTaxGroup.D:
								VATValueD = taxVatValue;
								break;

							case Warehouse.Data.FiscalPrinterTaxGroup.E:
								VATValueE = taxVatValue;
								break;

							case Warehouse.Data.FiscalPrinterTaxGroup.F:
								VATValueF = taxVatValue;
								break;
						}
					}
					else
					{
						if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.A])
						{
							VATValueA = taxVatValue;
						}
						else if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.B])
						{
							VATValueB = taxVatValue;
						}
						else if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.C])
						{
							VATValueC = taxVatValue;
						}
						else if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.D])
						{
							VATValueD = taxVatValue;
						}
						else if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.E])
						{
							VATValueE = taxVatValue;
						}
						else if (taxCode == VATGroup.VatCodes[Warehouse.Data.FiscalPrinterTaxGroup.F])
						{
							VATValueF = taxVatValue;
						}
					}
				}
				wait = new MessageProgress(Translator.GetString("Preparing Fiscal printer for processing"), null, null, false);
				wait.Show();
				// The handler is attached only around the device command, and the finally block
				// detaches it again.
				dm.HardwareResponseWaitPoll += this.ReceiptPrinterPoll;

				// Slots left without a group are passed to SetVATRates as null. A false result
				// from the command attempt becomes an ApplicationException.
				if (!dm.TryReceiptPrinterCommand(
					delegate (HardwareErrorResponse hr)
					{
						dm.TryDeviceCommand(
							delegate
							{
								dm.CashReceiptPrinterDriver.SetVATRates(VATValueA, VATValueB, VATValueC, VATValueD, VATValueE, VATValueF);
							}, false, true);
					}, true, true, Warehouse.Business.MessageButtons.All))
				{
					throw new ApplicationException("Failed to complete GetVATGroups device command");
				}
			}
			finally
			{
				dm.HardwareResponseWaitPoll -= this.ReceiptPrinterPoll;
				wait.Dispose(); wait = null;
			}
		}

		private void ReceiptPrinterPoll(object sender, EventArgs e)
		{
			// Does nothing while wait is null.
			wait?.PulseCallback();
		}

		#endregion

		#region IDataExporter implementation
		/// <summary>
		/// Only VATGroup data can be exported this way.
		/// </summary>
		public bool SupportsType(Type type)
		{
			return type == typeof(VATGroup);
		}
		#endregion
	}
}
