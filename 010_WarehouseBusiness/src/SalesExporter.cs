/*
 * Exports sale operations into a header file and a detail file beside it, as semicolon-separated
 * text or XML depending on the target file's extension. It follows the same two-pass layout as the
 * purchase exporter, with each row's column 0 taken as the operation id. The header pass writes
 * type, partner, location and date; the detail pass loads the sale again and writes one entry per
 * Details item. Detail entries carry only the outgoing price, so they have one field fewer than
 * purchase details.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using System.Xml;
using System.IO;
using Mono.Addins;

using System.Data;
using System.Data.SqlClient;
using Warehouse.Data;

using System.Security.Cryptography;
using Warehouse.Business.Exchange;

namespace Warehouse.Business
{
	/// <summary>
	/// Registers the class as a Mono.Addins extension at the shared exchange path.
	/// </summary>
	[Mono.Addins.Extension ("/Warehouse/Business/Exchange")]
	public class SalesExporter: TextFileExporter, IDataExporter, IDataExchanger
	{

		private string exchangetype = "Документы продажи, детали ";

                /// <summary>
                /// Only an .xml extension, in any letter case, switches Export to XML; the default
                /// .txt gives text.
                /// </summary>
                private string[] filemasks = { "*.*", "*.txt", "*.xml" };
                private string defaultfileextension = ".txt";
                private bool isavailable = true;
                private bool usesfile = true;

		#region Custom Widget
        public object GetCustomWidget (DataTable data)
        {
            return new object ();
        }
        #endregion

        public SalesExporter ()
        {
        }

        /// <summary>
        /// True only for exactly the Sale type.
        /// </summary>
        public bool SupportsType (Type type)
        {
            if (type == typeof (Sale))
                return true;
            else
                return false;
        }

        public string ExchangeType {
            get {
                return exchangetype;
            }
            set {
                exchangetype = value;
            }
        }

        public string[] FileMasks {
            get {
                return filemasks;
            }
            set {
                filemasks = value;
            }
        }

        public string DefaultFileExtension {
            get {
                return defaultfileextension;
            }
            set {
                defaultfileextension = value;
            }
        }

        public bool IsAvailable {
            get {
                return isavailable;
            }
            set {
                isavailable = value;
            }
        }

        public bool UsesFile {
            get {
                return usesfile;
            }
            set {
                usesfile = value;
            }
        }

/// <summary>
/// Only file and exportData are read; column 0 must hold a boxed int or the cast throws
/// InvalidCastException.
/// </summary>
public override void Export (string file, bool toFile, string email, string emailSubject, DataExchangeSet exportData)
{
	
System.IO.FileInfo fi =new FileInfo(file);
string ext = fi.Extension.ToLower();
string filedet;
	
// Puts det before the name in the same directory, adding a separator except in the root, whose
// name already ends in one: /exp/sale.txt gives /exp/detsale.txt, and /sale.txt gives
// /detsale.txt.
if (fi.Directory.Root.Name != fi.DirectoryName)
	
filedet= fi.DirectoryName + System.IO.Path.DirectorySeparatorChar + "det" + fi.Name;
else filedet=fi.DirectoryName + "det" + fi.Name;
	
	
	
            DataTable data = exportData.Contents;

            

            if (ext != ".xml")
            {
	

		FileStream fs;
	
	
		// Truncate clears an existing file but fails on a missing one; Append creates the missing
		// file.
		if (System.IO.File.Exists(file )) 
											
{
	fs = System.IO.File.Open(file, FileMode.Truncate); //Очищаем файл каждый раз при перезаписи
}
else 
{														
	fs = System.IO.File.Open(file, FileMode.Append);//Если файла нет, то создаем его	
}			



		StreamWriter writer = new StreamWriter(fs);
		string line;

		foreach (DataRow row in data.Rows) {
			
				int opId = (int)row [0];
				// The type written comes from the loaded sale's OperationType, not from the table.
				Sale op = Sale.GetById (opId);
				//Записываем заголовок
				int opType = (int)op.OperationType;
				long pId = op.PartnerId;
				long posId = op.LocationId;
				DateTime opDate = op.Date;
				
				
				// Five fields: id, type, partner id, location id and date as dd-MM-yyyy.
				line = opId +";"+ opType+";"+ pId +";"+ posId +";"+opDate.ToString( "dd-MM-yyyy");
				writer.WriteLine(line);
				
				
			
	}//foreach
	

		// Closing flushes the header lines and also closes fs.
		writer.Close ();
		
		
		FileStream detailStream;
	
	
		if (System.IO.File.Exists(filedet )) 
											
{
	detailStream = System.IO.File.Open(filedet, FileMode.Truncate); //Очищаем файл каждый раз при перезаписи
}
else 
{														
	detailStream = System.IO.File.Open(filedet, FileMode.Append);//Если файла нет, то создаем его	
}			



		StreamWriter detailWriter = new StreamWriter(detailStream);
		

		foreach (DataRow row in data.Rows) {
			
			int opId = (int)row [0];
				// Each sale is loaded again for the detail pass.
				Sale op = Sale.GetById (opId);
		
		
		//Теперь детали
		int crows=op.Details.Count;
						
						for (int y=0;y<crows;)
						{
							
							
						long goodsId = op.Details[y].ItemId;
						int opType = (int)op.OperationType;
						double quantity = op.Details[y].Quantity;
						double cenaTotalVAT = (double)op.Details[y].PriceOut;
						
						double discount = (double)op.Details[y].Discount;
						
						// Six fields: id, type, item id, quantity, PriceOut as double, and
						// discount; the numbers follow the current culture's decimal separator.
						line = (int)opId + ";" + opType+";"+ goodsId +";" + quantity +";"+ cenaTotalVAT +";" + discount;
						detailWriter.WriteLine(line);
						y++;
							}
						}//foreach
						

				//1Закрываем файл
		detailWriter.Close ();
}
else
{
	// Overwrites any existing file with a declaration and an empty head root, then closes it so
	// XmlDocument.Load reads the flushed file; blok elements are appended under that root.
	XmlTextWriter w = new XmlTextWriter(file, System.Text.Encoding.UTF8);
		
				w.WriteStartDocument();
				w.WriteStartElement("head");
				w.WriteEndElement();
				w.Close();
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(file);
		
			foreach (DataRow row in data.Rows) {
				
				int opId = (int)row [0];
				Sale op = Sale.GetById (opId);
				//Записываем заголовок
				int opType = (int)op.OperationType;
				long pId = op.PartnerId;
				long posId = op.LocationId;
				DateTime opDate = op.Date;
		// Each sale becomes a blok with the ID attribute and children Type, PartnerId, SkladId and
		// Date.
		XmlNode nd=xDoc.CreateElement("blok");
					xDoc.DocumentElement.AppendChild(nd);
					XmlAttribute fff = xDoc.CreateAttribute("ID");
					fff.Value = opId.ToString();
					nd.Attributes.Append(fff);
				
					XmlNode typeNode=xDoc.CreateElement("Type");
					typeNode.InnerText = opType.ToString();
					nd.AppendChild(typeNode);
					
					XmlNode partnerIdNode=xDoc.CreateElement("PartnerId");
					partnerIdNode.InnerText = pId.ToString();
					nd.AppendChild(partnerIdNode);
					
					XmlNode skladIdNode=xDoc.CreateElement("SkladId");
					skladIdNode.InnerText = posId.ToString();
					nd.AppendChild(skladIdNode);
					
					XmlNode dateNode=xDoc.CreateElement("Date");
					dateNode.InnerText = opDate.ToString("dd-MM-yyyy");
					nd.AppendChild(dateNode);
				
				
					
				
		}//foreach
		
				// An empty table saves just the empty head element.
				xDoc.Save(file);
				
				
				
					//-------------------DETAILS
					//Создаем новый файл
				w = new XmlTextWriter(filedet, System.Text.Encoding.UTF8);
		
				w.WriteStartDocument();
				w.WriteStartElement("head");
				w.WriteEndElement();
				w.Close();
				
				 xDoc = new XmlDocument();
				// A fresh document is loaded from the detail file, so detail entries stay out of
				// the saved header document.
				xDoc.Load(filedet);
		
			foreach (DataRow row in data.Rows) {
				
				int opId = (int)row [0];
				Sale op = Sale.GetById (opId);
				int opType = (int)op.OperationType;
		
		
		
		
		
		//Теперь детали
		int crows=op.Details.Count;
						
						for (int y=0;y<crows;)
						{
							
							
						long goodsId = op.Details[y].ItemId;
						
						double quantity = op.Details[y].Quantity;
						double cenaTotalVAT = (double)op.Details[y].PriceOut;
						
						double discount = (double)op.Details[y].Discount;
		// One blok per detail with ID, Type, GoodsId, Quantity, Cena from PriceOut, and Discount;
		// a sale with no details adds none.
		XmlNode nd=xDoc.CreateElement("blok");
					xDoc.DocumentElement.AppendChild(nd);
					XmlAttribute fff = xDoc.CreateAttribute("ID");
					fff.Value = opId.ToString();
					nd.Attributes.Append(fff);
				
					XmlNode typeNode=xDoc.CreateElement("Type");
					typeNode.InnerText = opType.ToString();
					nd.AppendChild(typeNode);
					
					XmlNode goodsIdNode=xDoc.CreateElement("GoodsId");
					goodsIdNode.InnerText = goodsId.ToString();
					nd.AppendChild(goodsIdNode);
					
					XmlNode quantityNode=xDoc.CreateElement("Quantity");
					quantityNode.InnerText = quantity.ToString();
					nd.AppendChild(quantityNode);
					
					XmlNode cenaNode=xDoc.CreateElement("Cena");
					cenaNode.InnerText = cenaTotalVAT.ToString();
					nd.AppendChild(cenaNode);
					
					XmlNode discountNode=xDoc.CreateElement("Discount");
					discountNode.InnerText = discount.ToString();
					nd.AppendChild(discountNode);
						y++;
							}
						}//foreach
				
				// Nothing reaches the detail file until this Save.
				xDoc.Save(filedet);		

}

}//function
	}
}
