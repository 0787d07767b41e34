/*
 * Writes every goods group and every product to a pair of files, in either semicolon-separated
 * text or XML chosen by the extension of the target file. The groups go to a companion file whose
 * name is the target's name prefixed with "group", in the same folder, and the products go to the
 * target itself. Groups are written first in both branches: all groups are loaded, then each
 * product is read by the first column of the IdGoods query rows and loaded one at a time. A
 * group's parent is written as the parent's Id, found through its code, and a product's group as
 * its GroupId.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Object = System.Object;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;

/*
 * Группы товаров
 * ID;Наименование;ID родительской группы;GUID
 * 
 * Товары
 * ID;Код;Наименование;Единица измерения;Оптовая цена;Продажная цена;ID группы;GUID
 * 
 */
namespace Warehouse.Business
{
	/// <summary>
	/// Mono.Addins registers the class at the exchange extension path. The properties below only
	/// return and store their fields, which start with the label, three file masks, ".txt" as the
	/// default extension, and both flags set to true.
	/// </summary>
	[Extension("/Warehouse/Business/Exchange")]
	public class GoodsExporter: TextFileExporter, IDataExporter
	{
		private string exchangetype="Группы товаров, товары ";
		public string ExchangeType { get {return exchangetype;} set {exchangetype=value;} }

		private string[] filemasks={"*.*","*.txt","*.xml"};
		public string[] FileMasks { get {return filemasks;} set {filemasks=value;} }
		
		private string defaultfileextension=".txt";
		public string DefaultFileExtension { get {return defaultfileextension;} set {defaultfileextension=value;} }
		
		private bool isavailable=true;
		public bool IsAvailable { get { return isavailable; } set {isavailable=value; } }		
	
		private bool usesfile=true;
		public bool UsesFile { get { return usesfile; } set {usesfile=value; } }		
		
		public GoodsExporter ()
		{
		}
		
		/// <summary>
		/// Returns a new plain object and does not read the DataTable.
		/// </summary>
		public object GetCustomWidget(DataTable data)
		{
			return new Object();
		}
		
		/// <summary>
		/// The comparison is on exact Type equality, so a subclass of Item gives false.
		/// </summary>
		public bool SupportsType(Type type)
		{
			if (type==typeof(Item))
				return true;
			else
				return false;
		}
				
		/// <summary>
		/// Both branches derive the same group path, write the groups file, then write the goods
		/// file, overwriting any earlier content of each.
		/// </summary>
		public override void Export(string file, bool toFile, string email, string emailSubject, DataExchangeSet exportData)
		{
			FileInfo f=new FileInfo(file);
			string ext=f.Extension.ToLower();
			
			string filegroup;
            // For /data/goods.txt this gives /data/groupgoods.txt. For a file at the root,
            // DirectoryName already ends in the separator, so /goods.txt gives /groupgoods.txt.
            if (f.Directory.Root.Name!=f.DirectoryName)
                filegroup=f.DirectoryName+System.IO.Path.DirectorySeparatorChar+"group"+f.Name;
            else
                filegroup=f.DirectoryName+"group"+f.Name;
			
			// The extension is lowercased, so ".XML" also takes the XML branch; any other
			// extension, or none, gives text.
			if (ext!=".xml")
			{
              	FileStream fs;
                // FileMode.Truncate only opens an existing file and empties it, and
                // FileMode.Append creates a missing one, so either way writing starts on an empty
                // file.
                if (File.Exists(filegroup))    
                {
                    fs=File.Open(filegroup, FileMode.Truncate);
                }
              	else
				{
					fs=File.Open(filegroup, FileMode.Append);
				}
              	StreamWriter sw=new StreamWriter(fs);
				List<ItemsGroup> l=new List<ItemsGroup>(BusinessDomain.DataAccessProvider.GetAllGoodsGroups<ItemsGroup>());
                for(int i=0;i<l.Count;i++)
                {
                   // The parent stays 0 when the group has no parent code or no group has that
                   // code.
                   int par=0;
                    string parentcode=l[i].ParentCode;
                    if(parentcode!=string.Empty)
                    {
                        ItemsGroup gg = ItemsGroup.GetByCode(parentcode);
                        if(gg!=null)
                            par=(int)gg.Id;
                    }
                    // A group with Id 5, name "Drinks" and parent Id 2 gives the line
                    // "5;Drinks;2;" followed by its Guid.
                    string str=l[i].Id.ToString()+";"+l[i].Name+";"+par.ToString()+";"+l[i].Guid;
                   	sw.WriteLine(str);
                }
              	sw.Close();
                if (File.Exists(file))    
                {
                    fs=File.Open(file, FileMode.Truncate);
                }
              	else
				{
					fs=File.Open(file, FileMode.Append);
				}
              	sw=new StreamWriter(fs);

				DataQueryResult res = BusinessDomain.DataAccessProvider.IdGoods(new DataQuery(), 0, "");
              	int count= res.Result.Count;
              	for (int i=0; i<count; i++)
                {
                    // Column 0 of each result row is unboxed as int, so a value of another numeric
                    // type throws InvalidCastException.
                    int goodid=(int)res.Result[i][0];
                    Item g = Item.GetById(goodid);                  
                    // The fields are Id;Code;Name;MUnit;wholesale price;retail price;GroupId;Guid.
                    // GoodsImporter recognises this eight-field layout and maps GroupId back to a
                    // group Guid through the groups file.
                    string str=g.Id.ToString()+";"+
                    			g.Code+";"+
                    			g.Name+";"+
                    			g.MUnit+";"+
                    			g.WholesalePrice.ToString()+";"+
                    			g.RetailPrice.ToString()+";"+
                   		 		g.GroupId.ToString()+";"+
                    			g.Guid;
                   	sw.WriteLine(str);
                }
              	sw.Close();
			}
			else
            {                
                // XmlTextWriter writes the declaration and an empty "head" root, and that file is
                // then loaded so blocks can be appended under DocumentElement, which would be null
                // without a root.
                XmlTextWriter w = new XmlTextWriter(filegroup,System.Text.Encoding.UTF8);
                w.WriteStartDocument();
                w.WriteStartElement("head");
                w.WriteEndElement();
                w.Close();
                XmlDocument doc = new XmlDocument();
                doc.Load(filegroup);

				List<ItemsGroup> l=new List<ItemsGroup>(BusinessDomain.DataAccessProvider.GetAllGoodsGroups<ItemsGroup>());
                for(int i=0;i<l.Count;i++)
                {
                   int par=0;
                    string parentcode=l[i].ParentCode;
                    if(parentcode!=string.Empty)
                    {
						ItemsGroup gg = ItemsGroup.GetByCode(parentcode);						
                        if(gg!=null)
                            par=(int)gg.Id;
                    }
                    // Each group becomes a "blok" with an ID attribute and child elements Name,
                    // ParentId and Guid, in that order.
                    XmlNode node = doc.CreateElement("blok");
                    doc.DocumentElement.AppendChild(node);

                    XmlAttribute attr=doc.CreateAttribute("ID");
                    attr.Value=l[i].Id.ToString();
                    node.Attributes.Append(attr);

                    XmlNode n=doc.CreateElement("Name");
                    n.InnerText=l[i].Name;
                    node.AppendChild(n);

                    XmlNode p=doc.CreateElement("ParentId");
                    p.InnerText=par.ToString();
                    node.AppendChild(p);
                    
					XmlNode gw=doc.CreateElement("Guid");
                    gw.InnerText=l[i].Guid;
                    node.AppendChild(gw);
                }
                // Saving overwrites the skeleton file with the filled document.
                doc.Save(filegroup);
                DataQueryResult res = BusinessDomain.DataAccessProvider.IdGoods(new DataQuery(), 0, "");
                int count=res.Result.Count;

                XmlTextWriter goodsWriter = new XmlTextWriter(file,System.Text.Encoding.UTF8);
                goodsWriter.WriteStartDocument();
                goodsWriter.WriteStartElement("head");
                goodsWriter.WriteEndElement();
                goodsWriter.Close();
                XmlDocument goodsDoc = new XmlDocument();
                goodsDoc.Load(file);

                for (int i=0; i<count; i++)
                {
                    int goodid=(int)res.Result[i][0];
                    Item g = Item.GetById(goodid);

                    // Each product block holds Code, Name, MUnit, TradePrice, RegularPrice,
                    // GroupId and Guid, with the product Id in the ID attribute.
                    XmlNode node = goodsDoc.CreateElement("blok");
                    goodsDoc.DocumentElement.AppendChild(node);

                    XmlAttribute attr=goodsDoc.CreateAttribute("ID");
                    string id= g.Id.ToString();
                    attr.Value=id;
                    node.Attributes.Append(attr);
               
                    XmlNode n=goodsDoc.CreateElement("Code");
                    n.InnerText=g.Code;
                    node.AppendChild(n);

                    XmlNode nameNode=goodsDoc.CreateElement("Name");
                    nameNode.InnerText=g.Name;
                    node.AppendChild(nameNode);

                    XmlNode a=goodsDoc.CreateElement("MUnit");
                    a.InnerText=g.MUnit;
                    node.AppendChild(a);

                    XmlNode b=goodsDoc.CreateElement("TradePrice");
                    string tr=g.WholesalePrice.ToString();
                    b.InnerText=tr;
                    node.AppendChild(b);

                    XmlNode c=goodsDoc.CreateElement("RegularPrice");
                    string rg=g.RetailPrice.ToString();
                    c.InnerText=rg;
                    node.AppendChild(c);

                    XmlNode d=goodsDoc.CreateElement("GroupId");
                    string grp=g.GroupId.ToString();
                    d.InnerText=grp;
                    node.AppendChild(d);

                    XmlNode gq=goodsDoc.CreateElement("Guid");
                    gq.InnerText=g.Guid;
                    node.AppendChild(gq);
                 }
                // The goods document is saved over the skeleton written just above.
                goodsDoc.Save(file);
              }
		}
	}
}
