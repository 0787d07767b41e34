/*
 * Exports the payments of the operations listed in an exported table into two companion files: one
 * header line or element per operation and one per payment. The format is semicolon-separated text
 * or XML, chosen by the target file's extension. Export derives the detail file's path from the
 * target path, then makes two passes over the same rows. The first pass writes operation headers;
 * the second loads each operation again and writes the payments returned for it. Rows whose type
 * code is not one of the four handled codes are skipped in both passes, so both files cover the
 * same operations.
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
	/// Registers the class as a Mono.Addins extension at the exchange path that the other exporters
	/// here also use.
	/// </summary>
	[Mono.Addins.Extension ("/Warehouse/Business/Exchange")]
	public class PaymentsExporter: TextFileExporter, IDataExporter, IDataExchanger
	{

		private string exchangetype = "Документы оплаты ";

                /// <summary>
                /// Only a .xml extension, in any letter case, changes the format Export writes;
                /// every other extension, including the default .txt, gives text.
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

        public PaymentsExporter ()
        {
        }

        /// <summary>
        /// Compares for exact equality, so a type derived from Payment returns false.
        /// </summary>
        public bool SupportsType (Type type)
        {
            if (type == typeof (Payment))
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
		/// Only file and exportData are read. Both passes take column 0 of each row as the
		/// operation id and column 1 as a type code; both casts need boxed int values and throw
		/// InvalidCastException otherwise.
		/// </summary>
		public override void Export (string file, bool toFile, string email, string emailSubject, DataExchangeSet exportData)
		{
			
System.IO.FileInfo fi =new FileInfo(file);
// Lower-cased so that .XML or .Xml also selects the XML branch; a name with no extension gives an
// empty string and the text branch.
string ext = fi.Extension.ToLower();
string filedet;
	
if (fi.Directory.Root.Name != fi.DirectoryName)
	
filedet= fi.DirectoryName + System.IO.Path.DirectorySeparatorChar + "det" + fi.Name;
else filedet=fi.DirectoryName + "det" + fi.Name;
	
	
	
            DataTable data = exportData.Contents;            

            

            if (ext != ".xml")
            {
	

		FileStream fs;
	
	
		// Truncate empties an existing file but throws when the file is missing, so a missing file
		// is opened with Append, which creates it.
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
			
				int opid = (int)row [0];
				int typ = (int)row[1];
				
				long pId=0;
				long posId=0;
				DateTime opDate = DateTime.MinValue;
				double sum=0;
				
				// Code 1 loads a Purchase, 39 a RetPurchase, 2 a Sale and 34 a RetSale; each
				// supplies the same partner, location, total with VAT and date.
				if(typ==1)
				{
					Purchase op = Purchase.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			 sum=op.TotalPlusVAT;
				 opDate = op.Date;
				
				}
				else
				if(typ==39)
				{
RetPurchase op = RetPurchase.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			sum=op.TotalPlusVAT;
				 opDate = op.Date;
				}
				else
				if(typ==2)
				{
					Sale op = Sale.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			 sum=op.TotalPlusVAT;
				 opDate = op.Date;
				
				}
				else
				if(typ==34)
				{
RetSale op = RetSale.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			sum=op.TotalPlusVAT;
				 opDate = op.Date;
				}
				else
				{
					// Any other code writes nothing; the detail pass skips the same rows.
					continue;
				}
				
				
				//Записываем заголовок
				
				
				line = opid +";"+ typ +";"+ pId +";"+ posId +";"+sum +";"+opDate.ToString( "dd-MM-yyyy");
				// Writes id, type code, partner id, location id, total and date as dd-MM-yyyy,
				// separated by semicolons. The total follows the current culture, so under a comma
				// decimal separator 1234.5 appears as 1234,5.
				writer.WriteLine(line);
				
				
			
	}//foreach
	

		// Closing the writer also closes fs and flushes the buffered lines to the header file.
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
		

		// Each handled row is loaded again, and Payment supplies its payments for
		// PaymentMode.Paid.
		foreach (DataRow row in data.Rows) {
			
			int opid = (int)row [0];
				int typ = (int)row[1];
				// The empty array only satisfies definite assignment; every branch that continues
				// past the dispatch replaces it.
				Payment[] payment=new Payment[0];
				if(typ==1)
				{
					
				Purchase op = Purchase.GetById (opid);
					payment = Payment.GetForOperation(op,
                                                              PaymentMode.Paid
                                                              );
				
				}
				else
				if(typ==39)
				{
RetPurchase op = RetPurchase.GetById (opid);
					 payment = Payment.GetForOperation(op,
                                                              PaymentMode.Paid
                                                              );
				}
				else
				if(typ==2)
				{
					Sale op = Sale.GetById (opid);
					 payment = Payment.GetForOperation(op,
                                                              PaymentMode.Paid
                                                              );
				
				}
				else
				if(typ==34)
				{
RetSale op = RetSale.GetById (opid);
					 payment = Payment.GetForOperation(op,
                                                             PaymentMode.Paid
                                                              );
				}
				else
				{
					continue;
				}
				
				
				//Теперь детали
				
				
				int lcount=payment.Length;
							// An operation without payments writes no detail line, so its header
							// has no match in the detail file.
							for (int s=0;s<lcount;)
							{
								Payment pay = payment[s];
								int metod=pay.TypeId;
								DateTime Date = pay.Date;
								DateTime EndDate = pay.EndDate;
								double Sum = pay.Quantity;
								
								
								// Fields are operation id, type code, payment TypeId, payment
								// Quantity as the amount, then Date and EndDate as dd-MM-yyyy.
								line = opid +";"+ typ +";"+ metod +";" + Sum + ";" + Date.ToString( "dd-MM-yyyy") + ";" +  EndDate.ToString( "dd-MM-yyyy");
		detailWriter.WriteLine(line);
								s++;
							}
						
	}//foreach
						

				//1Закрываем файл
		detailWriter.Close ();
}
else
{
	// An XmlTextWriter on a path overwrites any existing file; here it writes just the declaration
	// and an empty head root. Closing it flushes and releases the file before XmlDocument.Load.
	// The root must exist because every blok is appended to DocumentElement.
	XmlTextWriter w = new XmlTextWriter(file, System.Text.Encoding.UTF8);
		
				w.WriteStartDocument();
				w.WriteStartElement("head");
				w.WriteEndElement();
				w.Close();
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.Load(file);
		
			foreach (DataRow row in data.Rows) {
				
				int opid = (int)row [0];
				int typ = (int)row[1];
				
				long pId=0;
				long posId=0;
				DateTime opDate = DateTime.MinValue;
				double sum=0;
				
				if(typ==1)
				{
					Purchase op = Purchase.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			 sum=op.TotalPlusVAT;
				 opDate = op.Date;
				
				}
				else
				if(typ==39)
				{
RetPurchase op = RetPurchase.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			sum=op.TotalPlusVAT;
				 opDate = op.Date;
				}
				else
				if(typ==2)
				{
					Sale op = Sale.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			 sum=op.TotalPlusVAT;
				 opDate = op.Date;
				
				}
				else
				if(typ==34)
				{
RetSale op = RetSale.GetById (opid);
					pId = op.PartnerId;
				posId = op.LocationId;
			sum=op.TotalPlusVAT;
				 opDate = op.Date;
				}
				else
				{
					continue;
				}
				
				
				//Записываем заголовок
				
				
		XmlNode nd=xDoc.CreateElement("blok");
					// Each operation becomes a blok with its id in the ID attribute and children
					// Type, PartnerId, SkladId, Sum and Date, matching a text header line; Sum
					// follows the current culture.
					xDoc.DocumentElement.AppendChild(nd);
					XmlAttribute fff = xDoc.CreateAttribute("ID");
					fff.Value = opid.ToString();
					nd.Attributes.Append(fff);
				
					XmlNode typeNode=xDoc.CreateElement("Type");
					typeNode.InnerText = typ.ToString();
					nd.AppendChild(typeNode);
					
					XmlNode partnerIdNode=xDoc.CreateElement("PartnerId");
					partnerIdNode.InnerText = pId.ToString();
					nd.AppendChild(partnerIdNode);
					
					XmlNode skladIdNode=xDoc.CreateElement("SkladId");
					skladIdNode.InnerText = posId.ToString();
					nd.AppendChild(skladIdNode);
					
					XmlNode sumNode=xDoc.CreateElement("Sum");
					sumNode.InnerText = sum.ToString();
					nd.AppendChild(sumNode);
					
					XmlNode dateNode=xDoc.CreateElement("Date");
					dateNode.InnerText = opDate.ToString("dd-MM-yyyy");
					nd.AppendChild(dateNode);
				
				
					
				
		}//foreach
		
				// Nothing reaches disk until Save; an empty table leaves just the empty head
				// element.
				xDoc.Save(file);
				
				
				
					//-------------------DETAILS
					//Создаем новый файл
				w = new XmlTextWriter(filedet, System.Text.Encoding.UTF8);
		
				w.WriteStartDocument();
				w.WriteStartElement("head");
				w.WriteEndElement();
				w.Close();
				
				 // A fresh document is loaded from the detail file; the header document was
				 // already saved and is not touched again.
				 xDoc = new XmlDocument();
				xDoc.Load(filedet);
		
			foreach (DataRow row in data.Rows) {
				
				int opid = (int)row [0];
				int typ = (int)row[1];
				Payment[] payment=new Payment[0];
				
					if(typ==1)
				{
					
				Purchase op = Purchase.GetById (opid);
					payment = Payment.GetForOperation(op,
                                                              PaymentMode.Paid
                                                              );
				
				}
				else
				if(typ==39)
				{
RetPurchase op = RetPurchase.GetById (opid);
					 payment = Payment.GetForOperation(op,
                                                              PaymentMode.Paid
                                                              );
				}
				else
				if(typ==2)
				{
					Sale op = Sale.GetById (opid);
					 payment = Payment.GetForOperation(op,
                                                              PaymentMode.Paid
                                                              );
				
				}
				else
				if(typ==34)
				{
RetSale op = RetSale.GetById (opid);
					 payment = Payment.GetForOperation(op,
                                                             PaymentMode.Paid
                                                              );
				}
				else
				{
					continue;
				}
				
				//Теперь детали
				
				
				int lcount=payment.Length;
							for (int s=0;s<lcount;)
							{
								Payment pay = payment[s];
								int metod=pay.TypeId;
								DateTime Date = pay.Date;
								DateTime EndDate = pay.EndDate;
								double Sum = pay.Quantity;
								
		// One blok per payment: ID and Type from the operation, Metod from TypeId, Payment from
		// Quantity, then Date and EndDate.
		XmlNode nd=xDoc.CreateElement("blok");
					xDoc.DocumentElement.AppendChild(nd);
					XmlAttribute fff = xDoc.CreateAttribute("ID");
					fff.Value = opid.ToString();
					nd.Attributes.Append(fff);
				
					XmlNode typeNode=xDoc.CreateElement("Type");
					typeNode.InnerText = typ.ToString();
					nd.AppendChild(typeNode);
					
				
					
					XmlNode metodNode=xDoc.CreateElement("Metod");
					metodNode.InnerText = metod.ToString();
					nd.AppendChild(metodNode);
					
					XmlNode paymentNode=xDoc.CreateElement("Payment");
					paymentNode.InnerText = Sum.ToString();
					nd.AppendChild(paymentNode);
					
					XmlNode dateNode=xDoc.CreateElement("Date");
					dateNode.InnerText = Date.ToString("dd-MM-yyyy");
					nd.AppendChild(dateNode);
					
					XmlNode endDateNode=xDoc.CreateElement("EndDate");
					endDateNode.InnerText = EndDate.ToString("dd-MM-yyyy");
					nd.AppendChild(endDateNode);
								s++;
								
							}						
			}//foreach
				
				xDoc.Save(filedet);		

}

}
	}
}
