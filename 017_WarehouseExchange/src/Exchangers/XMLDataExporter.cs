/*
 * Serializes a DataExchangeSet to XML under a warehouse-export root, with one row element per data
 * row. Each row holds one value element per header, whose name attribute is the header text and
 * whose inner text is the row's string value. Without a valid Exchange license, rows stop at
 * MaxOutputRecordsNr. The document is still saved and processed, and then
 * LicenseLimitationException is thrown.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Licensing;

using Mono.Addins;

namespace Warehouse.Exchange.Exchangers
{
	[Extension("/Warehouse/Business/Exchange")]
	class XMLDataExporter : ExchangerBase, IDataExporter
	{
		public override string ExchangeId { get { return "XML"; } }
		public override string ExchangeType { get { return Translator.GetString("XML"); } }
		public override string[] FileMasks { get { return new[] { "*.xml" }; } }
		public override string DefaultFileExtension { get { return ".xml"; } }

		#region IDataExporter Members

		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			DisplayLicenseLimitationWarning();

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<warehouse-export />");

			XmlNode root = doc.SelectSingleNode("warehouse-export");

			string[] headers = exportData.GetStringHeaderValues().ToArray();

			int rowNumber = 0;
			bool limitExceeded = false;
			foreach (DataRow inRow in exportData.Contents.Rows)
			{
				if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid && rowNumber >= ArticleBalanceReport.MaxOutputRecordsNr)
				{
					limitExceeded = true;
					break;
				}
				XmlNode row = doc.CreateNode(XmlNodeType.Element, "row", null);
				root.AppendChild(row);
				// Values are matched to headers by position, so GetStringRowValues must return at
				// least as many entries as there are headers.
				var dataValues = exportData.GetStringRowValues(inRow).ToList();
				for (int i = 0; i < headers.Length; i++)
				{
					row.AppendChild(CreateNode(doc, headers[i], dataValues[i]));
				}

				rowNumber++;
			}

			doc.Save(settings.FileName);

			// Processing happens after the save, so it always sees the finished file, including
			// when the license cap cut it short.
			ProcessExportedFiles(settings, new[] { settings.FileName });

			if (limitExceeded)
			{
				throw new LicenseLimitationException(String.Format(Translator.GetString("Because your {0} was not activated you can see first {1} records."), DataHelper.ProductName, ArticleBalanceReport.MaxOutputRecordsNr)
					+ LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}

		/// <summary>
		/// Builds one value element named by its header. The value is trimmed, and if nothing
		/// remains the element is left empty; for example, " 5 " under header Qty becomes &lt;value
		/// name="Qty"&gt;5&lt;/value&gt;.
		/// </summary>
		private static XmlNode CreateNode(XmlDocument doc, string name, string value)
		{
			XmlNode newNode = doc.CreateNode(XmlNodeType.Element, "value", null);
			XmlAttribute headerAttribute = doc.CreateAttribute("name");
			headerAttribute.Value = name;
			newNode.Attributes.Append(headerAttribute);
			value = value.Trim();
			if (!String.IsNullOrEmpty(value))
			{
				newNode.InnerText = value;
			}
			return newNode;
		}
		#endregion
	}
}
