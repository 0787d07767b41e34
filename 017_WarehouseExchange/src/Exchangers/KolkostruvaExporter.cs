/*
 * Writes a semicolon-separated CSV price list for the locations and root category picked in a
 * dialog. Every descendant category of the root is collected depth-first, and each category's
 * items are fetched. One row is written per item and configured location, with the regular price
 * and, when a promotion applies, the discounted price. The file is written as UTF-8 and passed to
 * `ProcessExportedFiles`. Without a valid license, output stops after 10 data rows; the partial
 * file is still written, then a `LicenseLimitationException` is thrown.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Exchange.Dialogs;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	class KolkostruvaExporter : ExchangerBase, IDataExporter
	{
		private MessageProgress progressDialog;
		public KolkostruvaExporter()
			: base()
		{
		}

		public override string ExchangeId
		{
			get { return "Kolkostruva"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("Кошык искал.бг"); }
		}

		public override string[] FileMasks
		{
			get { return new string[] { "*.csv" }; }
		}

		public override string DefaultFileExtension
		{
			get { return ".csv"; }
		}

		public override bool IsAvailable
		{
			get { return true; }
		}

		public override bool UsesFile
		{
			get { return true; }
		}

		public override bool AllowExportedFileOpen
		{
			get { return true; }
		}

		public override bool AllowFileFormat
		{
			get { return false; }
		}

		public override bool UsesFolder
		{
			get { return false; }
		}

		public override bool UsesEmail
		{
			get { return false; }
		}

		public override bool UsesEmailMessage
		{
			get { return false; }
		}

		public override string Separator
		{
			get { return null; }
		}

		public override object GetCustomWidget(DataExchangeSet data)
		{
			return null;
		}

		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			ExchangerBase.DisplayLicenseLimitationWarning();
			KolkostruvaExportConfig config;
			using (var configDialog = new ChooseKolkostruvaExport())
			{
				if (configDialog.Run() != Gtk.ResponseType.Ok)
					return;
				config = configDialog.Configuration;
			}

			// Returns before any file is created, showing a message.
			if (config == null || config.Locations.Count == 0)
			{
				MessageError.ShowDialog("Няма избрани обекти за размяна.", ErrorSeverity.Normal, null, MessageButtons.OK);
				return;
			}

			var rootTag = ItemsTag.GetById(config.MainCategoryTagId);
			if (rootTag == null)
			{
				MessageError.ShowDialog("Избраната категория не е намерена.", ErrorSeverity.Normal, null, MessageButtons.OK);
				return;
			}

			// Only descendants are collected, never the root itself. A root without subcategories
			// is reported as empty even if it holds items.
			var tags = GetAllTagsRecursive(rootTag);
			if (tags.Count == 0)
			{
				MessageError.ShowDialog("Избраната категория не съдържа подкатегории/продукти.", ErrorSeverity.Normal, null, MessageButtons.OK);
				return;
			}

			PromotionDescription promotionDescription = null;
			try
			{
				progressDialog = new MessageProgress(Translator.GetString("Setting items in electronic scales"), null, null, false)
				{
					CustomProgressText = true
				};
				progressDialog.Show();

				var allRows = new List<string>();
				// The header occupies one entry of `allRows`, which is why the limit check below
				// subtracts one.
				allRows.Add(BuildKolkostruvaRow("Локация", "Магазин", "Продукт", "Баркод", "Категория", "Цена", "Цена с отстъпка"));
				int processedTags = 0;
				bool licenseLimitExceeded = false;

				foreach (var tag in tags)
				{
					processedTags++;
					progressDialog.Message = "Products category: " + tag.Name;
					progressDialog.ProgressText = string.Format(Translator.GetString("прад. {0} з {1}"), processedTags, tags.Count);
					progressDialog.Progress = (processedTags * 100.0 / tags.Count);

					var itemIds = new[] { tag.Id };
					var items = Item.GetAll(null, itemIds, false, false, true, ItemType.ElectronicServices, ItemType.Service).ToList();

					foreach (var item in items)
					{
						foreach (var locationConfig in config.Locations)
						{
							if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid)
							{
								const int licenseFreeRowsLimit = 10;

								// For example, the header plus 10 rows gives 11 entries, and 10 >=
								// 10 stops. `break` leaves only the location loop, so the flag is
								// checked again to leave the item and category loops.
								if (allRows.Count - 1 >= licenseFreeRowsLimit)
								{
									licenseLimitExceeded = true;
									break;
								}
							}
							
							var location = Location.Cache.GetById(locationConfig.LocationId);
							// Locations missing from the cache produce no row.
							if (location == null) continue;

							double priceRegular = item.GetPriceGroupPrice(location.PriceGroup, false, 0, location.Id);
							// Reset before each call, so a promotion found for an earlier location
							// cannot mark this one as discounted.
							promotionDescription = null;
							double priceWithDiscount = item.GetPriceGroupPrice(location.PriceGroup, true, 0, location.Id, ref promotionDescription);
							// Prices use two decimals and the invariant culture, e.g. 3.5 becomes
							// "3.50" whatever the locale. The discount column stays empty when no
							// promotion was reported.
							var oString = promotionDescription is null ? "" : priceWithDiscount.ToString("0.00", CultureInfo.InvariantCulture);
							var rString = priceRegular.ToString("0.00", CultureInfo.InvariantCulture);

							allRows.Add(BuildKolkostruvaRow(locationConfig.Settlement,
							                                locationConfig.StoreName,
							                                item.Name,
							                                item.BarCode ?? string.Empty,
							                                tag.Name,
							                                rString,
							                                oString));
						}

						if (licenseLimitExceeded)
						{
							break;
						}
					}
					if (licenseLimitExceeded)
					{
						break;
					}
				}

				// Written even when the license limit cut the export short, holding the rows
				// gathered so far.
				File.WriteAllLines(settings.FileName, allRows.ToArray(), Encoding.UTF8);
				
				ProcessExportedFiles(settings, new[] { settings.FileName });
				
				if (licenseLimitExceeded)
					throw new LicenseLimitationException(TenLinesLicenseLimitationMessage);
			}
			finally
			{
				if (progressDialog != null)
				{
					progressDialog.Dispose();
					progressDialog = null;
				}
			}
		}

		private static List<ItemsTag> GetAllTagsRecursive(ItemsTag parent)
		{
			var result = new List<ItemsTag>();
			AddTagsRecursive(parent, result);
			return result;
		}

		/// <summary>
		/// Pre-order walk: a child is added before its own children. For example, A with children B
		/// (which has C) and D gives B, C, D. Children that are not `ItemsTag` are ignored.
		/// </summary>
		private static void AddTagsRecursive(ItemsTag tag, List<ItemsTag> result)
		{
			if (tag.Children == null || tag.Children.Count == 0)
				return;

			foreach (var child in tag.Children.OfType<ItemsTag>())
			{
				result.Add(child);
				AddTagsRecursive(child, result);
			}
		}

		private static string BuildKolkostruvaRow(params string[] values)
		{
			return string.Join(";", values.Select(EscapeCsvField));
		}

		private static string EscapeCsvField(string value)
		{
			// Every field is quoted, so a semicolon inside a value stays part of that value. Null
			// and empty both become "".
			if (string.IsNullOrEmpty(value))
				return "\"\"";

			if (value.Contains("\""))
				value = value.Replace("\"", "\"\"");

			return "\"" + value + "\"";
		}

		public override bool SupportsType(System.Type type)
		{
			// Accepts `Item` and any type derived from it.
			return typeof(Item).IsAssignableFrom(type);
		}
	}
}
