/*
 * Reads an XML file into a string matrix for property-map import. GetDataHeaders takes field names
 * from the first element row that has element children, and ImportWithPropertyMap turns every
 * element child of the root into one row of values. The two are paired by position, so the Nth
 * header names the Nth value of each row. The file is decoded with settings.Encoding, or UTF-8
 * when none is set. The object-array Import throws, so callers go through the property map, as
 * UsesPropertyMap reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
	class XMLDataImporter : ExchangerBase, IDataImporter
	{
		public override string ExchangeId { get { return "XML"; } }
		public override string ExchangeType { get { return Translator.GetString("XML"); } }
		public override string[] FileMasks { get { return new[] { "*.xml" }; } }
		public override string DefaultFileExtension { get { return ".xml"; } }

		public override bool UsesEmail { get { return false; } }
		public override bool UsesEmailMessage { get { return false; } }
		public bool UsesPropertyMap { get { return true; } }
		public bool UsesEncoding { get { return true; } }

		public string[] GetDataHeaders(ImportSettings settings)
		{
			if (settings?.FileName == null)
			{
				throw new ArgumentNullException("settings.FileName");
			}
			if (!File.Exists(settings.FileName))
			{
				throw new ArgumentException("File does not exist: ");
			}

			XmlDocument doc = new XmlDocument();
			using (StreamReader sr = new StreamReader(File.Open(settings.FileName, FileMode.Open), settings.Encoding ?? Encoding.UTF8))
			{
				doc.Load(sr);
			}

			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				throw new FormatException("File does not contain a header and data matrix");
			}

			List<string> fields = new List<string>();

			// Non-element children such as whitespace or comments are skipped. A row element
			// without element children adds nothing, and the scan moves on to the next row.
			foreach (XmlNode content in root.ChildNodes)
			{
				if (content.NodeType == XmlNodeType.Element)
				{
					foreach (XmlNode d in content.ChildNodes)
					{
						if (d.NodeType == XmlNodeType.Element)
						{
							XmlAttribute a = d.Attributes["name"];
							// A field is named by its name attribute when present, otherwise by
							// its element name, so both <value name="Qty"> and <Qty> yield "Qty".
							fields.Add(a == null ? d.Name : a.Value);
						}
					}
					if (fields.Count > 0)
					{
						break;
					}
				}
			}

			return fields.ToArray();
		}

		public void ImportWithPropertyMap(ImportSettings settings, out string[][] data)
		{
			if (settings.FileName == null)
			{
				throw new ArgumentNullException("settings.FileName");
			}
			if (!File.Exists(settings.FileName))
			{
				throw new ArgumentException("settings.FileName");
			}

			DisplayLicenseLimitationWarning();

			XmlDocument doc = new XmlDocument();
			using (StreamReader sr = new StreamReader(File.Open(settings.FileName, FileMode.Open), settings.Encoding ?? Encoding.UTF8))
			{
				doc.Load(sr);
			}

			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				throw new FormatException("File does not contain a header and data matrix");
			}

			List<string[]> values = new List<string[]>();

			bool limitExceeded = false;
			foreach (XmlNode row in root.ChildNodes)
			{
				if (row.NodeType == XmlNodeType.Element)
				{
					// Only element rows count toward the cap, so without a valid license at most
					// MaxOutputRecordsNr rows are read.
					if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid && values.Count >= ArticleBalanceReport.MaxOutputRecordsNr)
					{
						limitExceeded = true;
						break;
					}
					List<string> rowValues = new List<string>();
					foreach (XmlNode d in row.ChildNodes)
					{
						if (d.NodeType == XmlNodeType.Element)
						{
							XmlAttribute a = d.Attributes["value"];
							// A value attribute takes precedence over the element's text. A row
							// with no element children yields an empty array.
							rowValues.Add(a == null ? d.InnerText : a.Value);
						}
					}
					values.Add(rowValues.ToArray());
				}
			}
			// data is assigned before the license exception, so the caller's variable still
			// receives the truncated rows when the exception is thrown.
			data = values.ToArray();

			if (limitExceeded)
			{
				throw new LicenseLimitationException(String.Format(Translator.GetString("Because your {0} was not activated only first {1} records have been imported."), DataHelper.ProductName, ArticleBalanceReport.MaxOutputRecordsNr)
					+ LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}

		public void Import(ImportSettings settings, out object[] data)
		{
			throw new NotSupportedException();
		}

	}
}
