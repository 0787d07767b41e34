/*
 * Exports purchase operations into two companion files, one header per operation and one entry per
 * operation detail, as semicolon-separated text or as XML depending on the target file's
 * extension. Export computes the detail file's path, then reads the exported table twice. The
 * header pass loads each operation by the id in column 0 and writes its type, partner, location
 * and date. The detail pass loads it again and writes one entry per item in its Details list.
 * Unlike the payment exporter, every row is treated as a purchase and no type column is read, so
 * the type written comes from the loaded operation.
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
    public class PurchasesExporter: TextFileExporter, IDataExporter, IDataExchanger
    {

        private string exchangetype = "Документы покупки, детали ";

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

        public PurchasesExporter ()
        {
        }

        /// <summary>
        /// True only for exactly the Purchase type.
        /// </summary>
        public bool SupportsType (Type type)
        {
            if (type == typeof (Purchase))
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
        /// Only file and exportData are read; column 0 of each row must hold a boxed int, or the
        /// cast throws InvalidCastException.
        /// </summary>
        public override void Export (string file, bool toFile, string email, string emailSubject, DataExchangeSet exportData)
        {
			
            System.IO.FileInfo fi = new FileInfo (file);
            string ext = fi.Extension.ToLower ();
            string filedet;
	
            // Prefixes det to the file name in the same directory. A separator is added unless the
            // directory is the root, whose name already ends in one, so /exp/buy.txt gives
            // /exp/detbuy.txt and /buy.txt gives /detbuy.txt.
            if (fi.Directory.Root.Name != fi.DirectoryName)
	
                filedet = fi.DirectoryName + System.IO.Path.DirectorySeparatorChar + "det" + fi.Name;
            else
                filedet = fi.DirectoryName + "det" + fi.Name;
	
	
	
            DataTable data = exportData.Contents;

            

            if (ext != ".xml") {


                FileStream fs;
	
	
                // Truncate clears an existing file but fails on a missing one, so a missing file
                // is opened with Append, which creates it.
                if (System.IO.File.Exists (file)) {
                    fs = System.IO.File.Open (file, FileMode.Truncate); //Очищаем файл каждый раз при перезаписи
                } else {
                    fs = System.IO.File.Open (file, FileMode.Append); //Если файла нет, то создаем его	
                }			



                StreamWriter writer = new StreamWriter (fs);
                string line;

                foreach (DataRow row in data.Rows) {
			
                    int opId = (int)row [0];
                    // The type written is the loaded operation's OperationType cast to int, not a
                    // value from the table.
                    Purchase op = Purchase.GetById (opId);
                    //Записываем заголовок
                    int opType = (int)op.OperationType;
                    long pId = op.PartnerId;
                    long posId = op.LocationId;
                    DateTime opDate = op.Date;
				
				
                    // Five semicolon-separated fields: id, type, partner id, location id and date
                    // as dd-MM-yyyy; unlike the payment header there is no total.
                    line = opId + ";" + opType + ";" + pId + ";" + posId + ";" + opDate.ToString ("dd-MM-yyyy");
                    writer.WriteLine (line);
				
				
			
                }//foreach
	

                // Closing flushes the header lines and closes fs before the detail file is opened.
                writer.Close ();
		
		
                FileStream detailStream;
	
	
                if (System.IO.File.Exists (filedet)) {
                    detailStream = System.IO.File.Open (filedet, FileMode.Truncate); //Очищаем файл каждый раз при перезаписи
                } else {
                    detailStream = System.IO.File.Open (filedet, FileMode.Append); //Если файла нет, то создаем его	
                }			



                StreamWriter detailWriter = new StreamWriter (detailStream);
		

                foreach (DataRow row in data.Rows) {
			
                    int opId = (int)row [0];
                    // Each operation is loaded a second time here, with one GetById call per row
                    // in each pass.
                    Purchase op = Purchase.GetById (opId);
		
		
                    //Теперь детали
                    int crows = op.Details.Count;
						
                    // An operation with an empty Details list writes no line.
                    for (int y = 0; y < crows;) {
							
							
                        long goodsId = op.Details [y].ItemId;
                        int opType = (int)op.OperationType;
                        double quantity = op.Details [y].Quantity;
                        // PriceIn and PriceOut are cast to double before formatting, so they are
                        // written with the current culture's decimal separator, as are quantity
                        // and discount.
                        double cenaTotalVATnds = (double)op.Details [y].PriceIn;
                        double cenaTotalVAT = (double)op.Details [y].PriceOut;
						
                        double discount = (double)op.Details [y].Discount;
						
                        // Seven fields: id, type, item id, quantity, price in, price out and
                        // discount. For example, operation 17 with 3 units of item 5 at 10 in, 12
                        // out and no discount becomes 17;t;5;3;10;12;0, with t the type value.
                        line = (int)opId + ";" + opType + ";" + goodsId + ";" + quantity + ";" + cenaTotalVATnds + ";" + cenaTotalVAT + ";" + discount;
                        detailWriter.WriteLine (line);
                        y++;
                    }
                }//foreach
						

                //1Закрываем файл
                detailWriter.Close ();
            } else {
                // An XmlTextWriter on a path overwrites any existing file and writes only the
                // declaration and an empty head root. It is closed so XmlDocument.Load can read
                // the flushed file, and the root is needed because each blok is appended to
                // DocumentElement.
                XmlTextWriter w = new XmlTextWriter (file, System.Text.Encoding.UTF8);
		
                w.WriteStartDocument ();
                w.WriteStartElement ("head");
                w.WriteEndElement ();
                w.Close ();
				
                XmlDocument xDoc = new XmlDocument ();
                xDoc.Load (file);
		
                foreach (DataRow row in data.Rows) {
				
                    int opId = (int)row [0];
                    Purchase op = Purchase.GetById (opId);
                    //Записываем заголовок
                    int opType = (int)op.OperationType;
                    long pId = op.PartnerId;
                    long posId = op.LocationId;
                    DateTime opDate = op.Date;
                    // Each operation becomes a blok with its id as the ID attribute and children
                    // Type, PartnerId, SkladId and Date, matching a text header line.
                    XmlNode nd = xDoc.CreateElement ("blok");
                    xDoc.DocumentElement.AppendChild (nd);
                    XmlAttribute fff = xDoc.CreateAttribute ("ID");
                    fff.Value = opId.ToString ();
                    nd.Attributes.Append (fff);
				
                    XmlNode typeNode = xDoc.CreateElement ("Type");
                    typeNode.InnerText = opType.ToString ();
                    nd.AppendChild (typeNode);
					
                    XmlNode partnerIdNode = xDoc.CreateElement ("PartnerId");
                    partnerIdNode.InnerText = pId.ToString ();
                    nd.AppendChild (partnerIdNode);
					
                    XmlNode skladIdNode = xDoc.CreateElement ("SkladId");
                    skladIdNode.InnerText = posId.ToString ();
                    nd.AppendChild (skladIdNode);
					
                    XmlNode dateNode = xDoc.CreateElement ("Date");
                    dateNode.InnerText = opDate.ToString ("dd-MM-yyyy");
                    nd.AppendChild (dateNode);
				
				
					
				
                }//foreach
		
                // Saved once after the loop; an empty table leaves the file with only the empty
                // head element.
                xDoc.Save (file);
				
				
				
                //-------------------DETAILS
                //Создаем новый файл
                w = new XmlTextWriter (filedet, System.Text.Encoding.UTF8);
		
                w.WriteStartDocument ();
                w.WriteStartElement ("head");
                w.WriteEndElement ();
                w.Close ();
				
                // The document is replaced by one loaded from the new detail file, so detail
                // entries never land in the saved header document.
                xDoc = new XmlDocument ();
                xDoc.Load (filedet);
		
                foreach (DataRow row in data.Rows) {
				
                    int opId = (int)row [0];
                    Purchase op = Purchase.GetById (opId);
                    int opType = (int)op.OperationType;
		
		
		
		
		
                    //Теперь детали
                    int crows = op.Details.Count;
						
                    for (int y = 0; y < crows;) {
							
							
                        long goodsId = op.Details [y].ItemId;
						
                        double quantity = op.Details [y].Quantity;
                        double cenaTotalVATnds = (double)op.Details [y].PriceIn;
                        double cenaTotalVAT = (double)op.Details [y].PriceOut;
						
                        double discount = (double)op.Details [y].Discount;
	  					
                        //Вставляем строку с добавлением
				
                        XmlNode nd = xDoc.CreateElement ("blok");
                        // One blok per detail: ID and Type from the operation, then GoodsId,
                        // Quantity, CenaIn from PriceIn, CenaOut from PriceOut, and Discount.
                        xDoc.DocumentElement.AppendChild (nd);
                        XmlAttribute fff = xDoc.CreateAttribute ("ID");
                        fff.Value = opId.ToString ();
                        nd.Attributes.Append (fff);
				
                        XmlNode typeNode = xDoc.CreateElement ("Type");
                        typeNode.InnerText = opType.ToString ();
                        nd.AppendChild (typeNode);
					
                        XmlNode goodsIdNode = xDoc.CreateElement ("GoodsId");
                        goodsIdNode.InnerText = goodsId.ToString ();
                        nd.AppendChild (goodsIdNode);
					
                        XmlNode quantityNode = xDoc.CreateElement ("Quantity");
                        quantityNode.InnerText = quantity.ToString ();
                        nd.AppendChild (quantityNode);
						
                        XmlNode cenaInNode = xDoc.CreateElement ("CenaIn");
                        cenaInNode.InnerText = cenaTotalVATnds.ToString ();
                        nd.AppendChild (cenaInNode);
						
                        XmlNode cenaOutNode = xDoc.CreateElement ("CenaOut");
                        cenaOutNode.InnerText = cenaTotalVAT.ToString ();
                        nd.AppendChild (cenaOutNode);
					
                        XmlNode discountNode = xDoc.CreateElement ("Discount");
                        discountNode.InnerText = discount.ToString ();
                        nd.AppendChild (discountNode);
                        y++;
						
                    }
                }//foreach
				
                // Saves the detail document; operations with no details add no blok.
                xDoc.Save (filedet);		

            }		
        }//method
    }
}
