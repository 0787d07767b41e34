using System;
using System.Data;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Object = System.Object;
using Mono.Addins;
using System.Xml;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using System.IO;
using Warehouse.Business.Exchange;

namespace Warehouse.Business
{
	/// <summary>
	/// Importer for the files GoodsExporter writes; groups are committed straight to storage, while
	/// products are only returned as rows for the caller to apply.
	/// </summary>
	[Extension("/Warehouse/Business/Exchange")]
	public class GoodsImporter: TextFileImporter, IDataImporter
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
		
		public GoodsImporter ()
		{
		}
		
		public object GetCustomWidget(DataTable data)
		{
			return new Object();
		}
		
		public bool SupportsType(Type type)
		{
			if (type==typeof(Item))
				return true;
			else
				return false;
		}
		
		public override string[] GetDataHeaders(string file)
		{
			// Ten columns; the text rows and the XML rows are expected to follow this order, with
			// the group Guid at index 8 and the product Guid at index 9.
			string[] headers={"ID","Наименование","Наименование 2","Код","Единица измерения","Остаток на складе","Оптовая цена","Продажная цена","Группа (guid)","Товар(guid)"};
			return headers;
		}
		
		public override void Import(string file, out string[][] data)
		{
			FileInfo f=new FileInfo(file);
			string ext=f.Extension.ToLower();
			
			string filegroup;
            if (f.Directory.Root.Name!=f.DirectoryName)
                filegroup=f.DirectoryName+System.IO.Path.DirectorySeparatorChar+"group"+f.Name;
            else
                filegroup=f.DirectoryName+"group"+f.Name;
	
			// Starts empty, so a "No" answer on the missing-group prompt returns no rows.
			data=new string[0][];
			// The Guid of each group of a file that GoodsExporter wrote, by the group's Id there: its
			// files name a group's parent and a product's group by that Id.
			Dictionary<string,string> groupGuids=new Dictionary<string,string>();
	
			if (ext!=".xml")
			{
               				//Загрузка групп товаров
               if (File.Exists(filegroup)) 
                {
                	string[] groupLines = File.ReadAllLines(filegroup);
                	foreach(string str in groupLines)
                	{
						string[] arr=str.Split(new char[]{';'});
						if (arr.Length>3 && int.TryParse(arr[2], out _))
							groupGuids[arr[0]]=arr[3];
					}
                	foreach(string str in groupLines)
                	{
						string[] arr=str.Split(new char[]{';'});							
						// A group line is read as Id;Name;Guid;ParentGuid; a line that GoodsExporter
						// wrote, Id;Name;ParentId;Guid, is read as its Guid and its parent's Guid. A
						// non-numeric Id throws, and a line with fewer than four fields throws
						// IndexOutOfRangeException.
						if (int.TryParse(arr[2], out _))
							arr=new string[]{arr[0],arr[1],arr[3],groupGuids.TryGetValue(arr[2], out string parentGuid) ? parentGuid : ""};
						int id=int.Parse(arr[0]);
						string nam=arr[1];
						string gu=arr[2];
						string par=arr[3];
							
						// The parent is looked up before this line's group is saved, so a parent
						// listed later in the file is not found and the group is saved with no
						// parent.
						ItemsGroup g=ItemsGroup.GetByGuid(gu);
						ItemsGroup pg=ItemsGroup.GetByGuid(par);
							
						// A match by Guid wins. Without one, a record with the same Id is reused
						// and takes the incoming Guid, and only then is a new group made with the
						// file's Id and the Guid as its code, the code its children know it by.
						if (g==null)
						{
							g=ItemsGroup.GetById(id);
							if (g==null)
							{
								g=new ItemsGroup();
								g.Id=id;
								g.Code=gu;
							}
							g.Guid=gu;
						}
						g.Name=nam;
						g.Parent=pg;
						g.CommitChanges();
					}
				// The group cache is reloaded so that the later GetByGuid lookups and group ids
				// see the groups just committed.
				Item.GroupsCache = ItemsGroup.GetAll();
               }
               else
               {
               	MessageDialog md=new MessageDialog(null
							,DialogFlags.Modal
							,MessageType.Question
							,ButtonsType.YesNo
							,"Файл "+filegroup+" отсутствует, продолжить ?");							
				ResponseType res=(ResponseType)md.Run();
				// Only an explicit "No" stops the import; closing the dialog any other way carries
				// on without groups.
				if ((int)res==(int)ResponseType.No)
				{
					md.Destroy();
					return;
				}
				md.Destroy();
				}
				
              				//Загрузка товаров
		     	string[] lines = File.ReadAllLines(file);
		     	int records = lines.Length;
		     	data=new string[records][];
		     	for (int i=0;i<records;i++)
		     	{
		     		data[i]=lines[i].Split(new char[]{';'});
		     		// GoodsExporter writes eight fields, Id;Code;Name;MUnit;TradePrice;RegularPrice;GroupId;Guid:
		     		// they are put in the columns of GetDataHeaders, the group by its Guid. Any other
		     		// text row needs at least ten fields, or this index throws.
		     		if (data[i].Length==8)
		     			data[i]=new string[]{data[i][0],data[i][2],"",data[i][1],data[i][3],"",data[i][4],data[i][5],groupGuids.TryGetValue(data[i][6], out string groupGuid) ? groupGuid : "",data[i][7]};
		     		string gu=data[i][9];
					Item g=Item.GetByGuid(gu);
					if (g!=null)
					{
						int id=(int)g.Id;
						// When the Guid matches a stored product, the file's Id is replaced with
						// the local one, so the row updates that product and does not add a copy.
						data[i][0]=id.ToString();
					}

		     		string group=data[i][8];
		     		int idgroup=0;
					ItemsGroup gg=ItemsGroup.GetByGuid(group);
					if (gg!=null)   idgroup=(int)gg.Id;
					// The group Guid is turned into a local group Id, with 0 when no group has
					// that Guid.
					data[i][8]=idgroup.ToString();
		     	}
             }

			 else
       		 {
           			//Загрузка групп 
            if (File.Exists(filegroup))
            {
            	System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();    
            	// With no resolver, external DTDs and entities are never fetched while the file
            	// loads.
            	xdoc.XmlResolver = null;
                System.IO.FileStream fs = new System.IO.FileStream(filegroup, System.IO.FileMode.Open);
                xdoc.Load(fs);
                fs.Close();
                XmlNodeList bloklist=xdoc.GetElementsByTagName("blok");
                for (int i=0;i<bloklist.Count;i++)
                	groupGuids[((XmlElement)bloklist[i]).GetAttribute("ID")]=xdoc.GetElementsByTagName("Guid")[i].InnerText;
                for (int i=0;i<bloklist.Count;i++)
                {
                	// The n-th Name, Guid and ParentGuid elements anywhere in the document are
                	// paired with the n-th "blok", so each block needs exactly one of each. A
                	// missing element makes later blocks take the wrong values, or throws at the
                	// end.
                	XmlElement blokelem=(XmlElement)xdoc.GetElementsByTagName("blok")[i];
                	string _id=blokelem.GetAttribute("ID");
                                     
                    XmlElement nameelem=(XmlElement)xdoc.GetElementsByTagName("Name")[i];
                 	XmlElement guidelem=(XmlElement)xdoc.GetElementsByTagName("Guid")[i];
                	// GoodsExporter writes ParentId, the ID of the parent's block, in place of
                	// ParentGuid; the parent is then the Guid of that block.
                	XmlElement pargelem=(XmlElement)xdoc.GetElementsByTagName("ParentGuid")[i];

       				string nam=nameelem.InnerText;
                	string gui=guidelem.InnerText;
                	string pag=pargelem!=null ? pargelem.InnerText : groupGuids.TryGetValue(xdoc.GetElementsByTagName("ParentId")[i].InnerText, out string parentGuid) ? parentGuid : "";
                	
                	int id=int.Parse(_id);
					ItemsGroup g=ItemsGroup.GetByGuid(gui);
					ItemsGroup pg=ItemsGroup.GetByGuid(pag);
											
					if (g==null)
					{
						g=ItemsGroup.GetById(id);
						if (g==null)
						{
							g=new ItemsGroup();
							g.Id=id;
							g.Code=gui;
						}
						g.Guid=gui;
					}
					g.Name=nam;
					g.Parent=pg;
					g.CommitChanges();
				}
				Item.GroupsCache = ItemsGroup.GetAll();
            }
            else
            {
               	MessageDialog md=new MessageDialog(null
							,DialogFlags.Modal
							,MessageType.Question
							,ButtonsType.YesNo
							,"Файл "+filegroup+" отсутствует, продолжить ?");							
				ResponseType res=(ResponseType)md.Run();
				if ((int)res==(int)ResponseType.No)
				{
					md.Destroy();
					return;
				}
				md.Destroy();
            }

               //Импорт документа
            System.Xml.XmlDocument goodsXdoc = new System.Xml.XmlDocument();    
            goodsXdoc.XmlResolver = null;
            System.IO.FileStream goodsStream = new System.IO.FileStream(file, System.IO.FileMode.Open);
            goodsXdoc.Load(goodsStream);
            goodsStream.Close();
			XmlNodeList goodsBloklist=goodsXdoc.GetElementsByTagName("blok");
			// Product XML is matched by position, the same as the groups: each block needs Name,
			// Name2, Code, MUnit, Quantity, TradePrice, RegularPrice, GroupGuid and Guid. GoodsExporter
			// writes no Name2 and Quantity, and GroupId, the ID of the group's block, in place of
			// GroupGuid.
			data=new string[goodsBloklist.Count][];
            for (int i=0;i<goodsBloklist.Count;i++)
            {
                XmlElement goodsBlokelem=(XmlElement)goodsXdoc.GetElementsByTagName("blok")[i];
                string id=goodsBlokelem.GetAttribute("ID"); 
      
           		XmlElement nameelem=(XmlElement)goodsXdoc.GetElementsByTagName("Name")[i];
				XmlElement actelem=(XmlElement)goodsXdoc.GetElementsByTagName("Name2")[i]; 
				XmlElement codeelem=(XmlElement)goodsXdoc.GetElementsByTagName("Code")[i];
				XmlElement unitelem=(XmlElement)goodsXdoc.GetElementsByTagName("MUnit")[i];
				XmlElement ostatelem=(XmlElement)goodsXdoc.GetElementsByTagName("Quantity")[i];
				XmlElement operelem=(XmlElement)goodsXdoc.GetElementsByTagName("TradePrice")[i];
				XmlElement prodelem=(XmlElement)goodsXdoc.GetElementsByTagName("RegularPrice")[i];
				XmlElement groupelem=(XmlElement)goodsXdoc.GetElementsByTagName("GroupGuid")[i];
				// "Guid" is counted across the whole document; a GroupGuid element is not counted
				// here because the tag name is matched exactly.
				XmlElement guidelem=(XmlElement)goodsXdoc.GetElementsByTagName("Guid")[i];
				
				string nam=nameelem.InnerText;
				string ac=actelem!=null ? actelem.InnerText : "";
				string code=codeelem.InnerText;
				string mu=unitelem.InnerText;
				string qua=ostatelem!=null ? ostatelem.InnerText : "";
				string trp=operelem.InnerText;
				string rep=prodelem.InnerText;
				string path=groupelem!=null ? groupelem.InnerText : groupGuids.TryGetValue(goodsXdoc.GetElementsByTagName("GroupId")[i].InnerText, out string groupGuid) ? groupGuid : "";
				int gidi=0;
				ItemsGroup gr=ItemsGroup.GetByGuid(path);
				if (gr!=null)   
					gidi=(int)gr.Id;
				string grp=gidi.ToString();
				
				string gu=guidelem.InnerText;
				Item g=Item.GetByGuid(gu);
				if (g!=null)
				{
					int idg=(int)g.Id;
					id=idg.ToString();
				}
				// Row order has to match GetDataHeaders: the Id, the fields, the local group Id at
				// index 8 and the product Guid at index 9.
				data[i]=new string[]{id,nam,ac,code,mu,qua,trp,rep,grp,gu};
			}
           }
		}
	}
}
