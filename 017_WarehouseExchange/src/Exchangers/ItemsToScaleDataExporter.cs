/*
 * Programs the chosen items into electronic scales, meaning enabled devices whose driver can
 * program scales. A dialog picks one scale or all of them and a price group, then each scale is
 * connected in turn and sent every item whose barcode holds the marker text. The progress counters
 * and `currentDeviceName` live in fields because the device manager's wait-poll event reads them
 * to refresh the progress dialog. That handler is attached only while `Export` runs. Without a
 * valid license, programming stops once 10 items have been sent in total, and a
 * `LicenseLimitationException` is thrown after cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Exchange.Dialogs;
using Warehouse.Presentation.Dialogs;
using Mono.Addins;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;

namespace Warehouse.Exchange.Exchangers
{
	[Extension("/Warehouse/Business/Exchange")]
	class ItemsToScaleDataExporter : IDataExporter
	{
		/// <summary>
		/// Set only while `Export` runs; the poll handler ignores events while it is null.
		/// </summary>
		private MessageProgress progressDialog;
		private int totalItemsProcessed;
		private int totalItemsInAllDevices;
		/// <summary>
		/// Counted across all scales, so the 10-item license limit applies to the whole export, not
		/// to each device.
		/// </summary>
		private int totalExportedItems;
		
		#region IExchanger & IDataExchanger implementation

		public string ExchangeId
		{
			get { return "Items to scale"; }
		}

		public string ExchangeType
		{
			get { return Translator.GetString("Items to scale", null); }
		}

		public string[] FileMasks
		{
			get
			{
				return new string[0];
			}
		}

		public string DefaultFileExtension
		{
			get { return string.Empty; }
		}

		public string DefaultFileName
		{
			get { return null; }
		}

		public bool IsAvailable
		{
			get { return Device.GetAll().Any(d => d.Enabled && d.DriverInfo != null && d.DriverInfo.IsElectronicScaleProgrammingDriver); }
		}

		public bool UsesFile
		{
			get { return false; }
		}

		public bool AllowExportedFileOpen
		{
			get { return false; }
		}

		public bool AllowFileFormat
		{
			get { return false; }
		}

		public bool UsesFolder
		{
			get { return false; }
		}

		public bool UsesEmail
		{
			get { return false; }
		}

		public bool UsesEmailMessage
		{
			get { return false; }
		}

		public string Separator
		{
			get { return null; }
		}

		public object GetCustomWidget(DataExchangeSet data)
		{
			return null;
		}

		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			ExchangerBase.DisplayLicenseLimitationWarning();
			var electronicScales = Device.GetAll().Where(delegate(Device dev)
			                              {
			                              	return dev.Enabled &&
			                              	       dev.DriverInfo != null &&
			                              	       dev.DriverInfo.IsElectronicScaleProgrammingDriver;
			                              }).ToList();
			// With no programmable scale, the method returns without showing any dialog.
			if (electronicScales.Count == 0)
				return;

			PriceGroup selectedPriceGroup;
			using (var chooseDialog = new ChooseElectronicScale(electronicScales))
			{
				if (chooseDialog.Run() != Gtk.ResponseType.Ok)
					return;

				// When all devices are chosen, the full list built above is kept.
				if (!chooseDialog.AllDevices)
				{
					electronicScales = new List<Device> { chooseDialog.SelectedDevice };
				}
				selectedPriceGroup = chooseDialog.SelectedPriceGroup;
			}

			var deviceManager = BusinessDomain.DeviceManager;
			var licenseLimitExceeded = false;
			try
			{
				totalItemsProcessed = 0;
				totalExportedItems = 0;
				// Expected work is model rows times scales, e.g. 25 rows and 2 scales give 50.
				// Skipped items still count, because `totalItemsProcessed` is incremented before
				// the barcode test.
				totalItemsInAllDevices = exportData.Model.Count*
				                         electronicScales.Count;
				progressDialog = new MessageProgress(Translator.GetString("Setting items in electronic scales"), null, null, false)
				{
					CustomProgressText = true
				};
				progressDialog.Show();

				deviceManager.HardwareResponseWaitPoll += deviceManager_HardwareResponseWaitPoll;

				ItemProperty.Cache.EnsureCompleteLoad();

				foreach (Device electronicScale in electronicScales)
				{
					// Set before connecting, so progress messages name the scale being programmed.
					currentDeviceName = electronicScale.Name;
					IElectronicScaleController device = null;
					try
					{
						// The connection is retried for as long as the error handler answers
						// Retry. The loop is left after the command runs or when the user gives
						// up.
						while (true)
						{
							var retry = false;
							var hardwareErrorOccured = false;
							try
							{
								try
								{
									device = (IElectronicScaleController) deviceManager.ConnectDevice(electronicScale);
								}
								catch (System.Net.Sockets.SocketException ex)
								{
									// Socket failures are wrapped so that they go through the same
									// hardware-error handling as driver errors.
									throw new HardwareErrorException(
										new ErrorState("СВЯРЗВАННЕ СА ВАГАМ", HardwareErrorSeverity.Error), ex);
								}
							}
							catch (HardwareErrorException ex)
							{
								ex.Error.Sender = electronicScale;
								var response = BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.All);
								if (response.Retry)
								{
									retry = true;
								}
								else
								{
									hardwareErrorOccured = true;
								}
							}

							if (retry)
								continue;

							// Giving up skips only this scale; the outer loop goes on with the
							// next one.
							if (hardwareErrorOccured)
								break;

							deviceManager.TryDeviceCommand(() =>
								{
									// Operation rows are resolved to cached items by `ItemId`.
									// `OfType` then drops anything that is not an `Item`,
									// including failed cache lookups.
									IList<Item> items = exportData.Model.Cast<object>()
										.Select(converter => converter is OperationExchangeDataModel
										                     	? Item.Cache.GetById(((OperationExchangeDataModel) converter).ItemId)
										                     	: converter)
										.OfType<Item>().ToList();
									
									// The start command is sent lazily, before the first matching
									// item. A scale with no matching items therefore gets neither
									// the start nor the finish command.
									var isProgrammingSuccessful = false;
									for (var i = 0; i < items.Count; i++)
									{
										if(LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid)
										{
											// Once the limit is reached, this scale's loop stops.
											// Any later scale is still connected but stops at its
											// first item.
											if (totalExportedItems >= 10)
											{
												licenseLimitExceeded = true;
												break;
											}
										}
										
										totalItemsProcessed++;
										Item item = items[i];
										var barCode = item.BarCode;
										// `BarCode` is used if it holds the marker, compared
										// upper-cased; otherwise `BarCode2` is tried. An item with
										// the marker in neither is skipped.
										if (barCode == null || !barCode.ToUpperInvariant().Contains("A B C D E F G H"))
											barCode = item.BarCode2;
										if (barCode != null && barCode.ToUpperInvariant().Contains("A B C D E F G H"))
										{
											if (!isProgrammingSuccessful)
											{
												isProgrammingSuccessful = true;
												if (device.SupportedCommands.Contains(DeviceCommands.SetItemsInScaleStarted))
													device.SettingItemsInScaleStarted();
											}

											var articleNumber = item.Code ?? String.Empty;
											var description = item.Name2 ?? String.Empty;
											var retailPrice = item.GetPriceGroupPrice(selectedPriceGroup, true, 0, exportData.LocationId);
											var articleInfo = item.Description ?? string.Empty;
											// This is null when the item has no expiration-period
											// property.
											var expirationPeriod =
												item.Properties.OfType<ItemExpirationPeriodProperty>().FirstOrDefault();

											device.SetItemInScale(articleNumber, description, retailPrice, barCode,
											                      articleInfo, expirationPeriod);
											totalExportedItems++;
										}
									}

									if (isProgrammingSuccessful &&
									    device.SupportedCommands.Contains(DeviceCommands.SetItemsInScaleFinished))
									{
										device.SettingItemsInScaleFinished();
									}
								}, false, true);
							// Leaves the retry loop after the command has been attempted.
							break;
						}
					}
					finally
					{
						// The scale is disconnected even when programming throws.
						if (device != null)
							deviceManager.DisconnectDevice(device);
					}
				}
			}
			finally
			{
				// Detaching the handler and nulling the dialog make any late poll events harmless.
				deviceManager.HardwareResponseWaitPoll -= deviceManager_HardwareResponseWaitPoll;
				progressDialog.Dispose();
				progressDialog = null;
			}

			// Thrown only after cleanup, so items already sent stay programmed in the scales.
			if (licenseLimitExceeded)
				throw new LicenseLimitationException(String.Format(Translator.GetString("Актывны справазменик для \"{0}\" абмежуе кошык на 10 аператываных объектов."), DataHelper.ProductName) + Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
		}

		private string currentDeviceName;
		
		private void deviceManager_HardwareResponseWaitPoll(object sender, EventArgs e)
		{
			if (progressDialog == null)
				return;

			progressDialog.Message = String.Format(Translator.GetString("Праграмуем артыкул у вагу {0}"), currentDeviceName);
			progressDialog.ProgressText = String.Format(Translator.GetString("прад. {0} з {1}"), totalItemsProcessed, totalItemsInAllDevices);
			// For example, 30 of 50 processed gives 60 percent.
			progressDialog.Progress = ((totalItemsProcessed*100.0)/totalItemsInAllDevices);
		}

		public bool SupportsType(Type type)
		{
			return (type == typeof(Item) || type == typeof(ItemWithPromotionPrices) || type == typeof(OperationExchangeDataModel));
		}
		#endregion
	}
}
