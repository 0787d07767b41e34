/*
 * Reads partner groups and partners from a pair of text or XML files, choosing the format by the
 * extension of the goods file. Groups come from a companion file named "group" plus the file name
 * in the same folder, and they are written to the database first. When that file is missing, the
 * user is asked whether to continue. Partners are not saved here: each becomes a row of strings in
 * the column order of GetDataHeaders. A partner's Id is replaced with the Id of the partner that
 * already has its Guid, and its group Guid is replaced with the local group Id.
 */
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
	/// The properties only wrap their fields. Their defaults are the partner exchange label, three
	/// masks, ".txt", and true for both flags.
	/// </summary>
	[Extension("/Warehouse/Business/Exchange")]
	public class PartnerImporter: TextFileImporter, IDataImporter
	{
		private string exchangetype="Группы партнеров, партнеры ";
		public string ExchangeType { get {return exchangetype;} set {exchangetype=value;} }
		
		private string[] filemasks={"*.*","*.txt","*.xml"};
		public string[] FileMasks { get {return filemasks;} set {filemasks=value;} }
		
		private string defaultfileextension=".txt";
		public string DefaultFileExtension { get {return defaultfileextension;} set {defaultfileextension=value;} }
		
		private bool isavailable=true;
		public bool IsAvailable { get { return isavailable; } set {isavailable=value; } }		
		
		private bool usesfile=true;
		public bool UsesFile { get { return usesfile; } set {usesfile=value; } }		
		
		public PartnerImporter ()
		{
		}
		
		public object GetCustomWidget(DataTable data)
		{
			return new Object();
		}
		
		public bool SupportsType(Type type)
		{
			if (type==typeof(Partner))
				return true;
			else
				return false;
		}

		/// <summary>
		/// There are 18 columns; every row built by Import follows this order, with the group at
		/// index 16 and the partner Guid at 17.
		/// </summary>
		public override string[] GetDataHeaders(string file)
		{
			string[] headers={"ID","Наименование","Ответственное лицо","Город","Адрес","Телефон","ИНН","Код","Fax","Email","Наименование банка","Код банка","Расчетный счет","Ценовая группа","Тип партнера","ОКПО","Группа (guid)","Партнер(guid)"};
			return headers;
		}
		
		public override void Import(string file, out string[][] data)
		{
			FileInfo f=new FileInfo(file);
			string ext=f.Extension.ToLower();
			
			string filegroup;
            // For /data/partners.txt the groups file is /data/grouppartners.txt; at the root, no
            // extra separator is added.
            if (f.Directory.Root.Name!=f.DirectoryName)
                filegroup=f.DirectoryName+System.IO.Path.DirectorySeparatorChar+"group"+f.Name;
            else
                filegroup=f.DirectoryName+"group"+f.Name;
	
			// Assigning an empty array first satisfies the out parameter, so answering No in a
			// dialog returns zero rows.
			data=new string[0][];
	
			if (ext!=".xml")
			{
               				//Загрузка групп партнеров
               if (File.Exists(filegroup)) 
                {
                	string[] groupLines = File.ReadAllLines(filegroup);
                	foreach(string str in groupLines)
                	{
						// A group line is Id;Name;Guid;ParentGuid; a line with fewer than four
						// fields throws IndexOutOfRangeException, and a non-numeric Id throws
						// FormatException.
						string[] arr=str.Split(new char[]{';'});							
						int id=int.Parse(arr[0]);
						string nam=arr[1];
						string gu=arr[2];
						string par=arr[3];
						PartnersGroup g=PartnersGroup.GetByGuid(gu);
						PartnersGroup pg=PartnersGroup.GetByGuid(par);
							
						// A Guid match wins. Without one, the group with the same Id is reused and
						// takes the incoming Guid, and only then is a new group made with the
						// file's Id. An unknown ParentGuid leaves pg null, and null is assigned as
						// the parent.
						if (g==null)
						{
							g=PartnersGroup.GetById(id);
							if (g==null)
							{
								g=new PartnersGroup();
								g.Id=id;
							}
							g.Guid=gu;
						}
						g.Name=nam;
						g.Parent=pg;
						g.CommitChanges();
					}
				// The cache is replaced once, after the last group has been committed.
				Partner.GroupsCache = PartnersGroup.GetAll();
               }
               else
               {
               	MessageDialog md=new MessageDialog(null
							,DialogFlags.Modal
							,MessageType.Question
							,ButtonsType.YesNo
							,"Файл "+filegroup+" отсутствует, продолжить ?");							
				// Run blocks until the modal dialog closes; only No stops the import, and any
				// other response continues to the partners.
				ResponseType res=(ResponseType)md.Run();
				if ((int)res==(int)ResponseType.No)
				{
					md.Destroy();
					return;
				}
				md.Destroy();
				}
				
              				//Загрузка партнеров
		     	string[] lines = File.ReadAllLines(file);
		     	int records = lines.Length;
		     	data=new string[records][];
		     	for (int i=0;i<records;i++)
		     	{
		     		data[i]=lines[i].Split(new char[]{';'});
		     		// Index 17 needs at least 18 fields, or it throws; a Guid that matches an
		     		// existing partner replaces column 0 with that partner's Id.
		     		string gu=data[i][17];
					Partner g=Partner.GetByGuid(gu);
					if (g!=null)
					{
						int id=(int)g.Id;
						data[i][0]=id.ToString();
					}

		     		string group=data[i][16];
		     		int idgroup=0;
					PartnersGroup gg=PartnersGroup.GetByGuid(group);
					if (gg!=null)   idgroup=(int)gg.Id;
					// The group Guid becomes the local group Id, or "0" when no group has that
					// Guid.
					data[i][16]=idgroup.ToString();
		     	}
             }

			 else
       		 {
           			//Загрузка групп 
            if (File.Exists(filegroup))
            {
            	System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();    
            	// A null resolver keeps the document from fetching external resources such as DTDs
            	// while loading.
            	xdoc.XmlResolver = null;
                System.IO.FileStream fs = new System.IO.FileStream(filegroup, System.IO.FileMode.Open);
                xdoc.Load(fs);
                fs.Close();
                XmlNodeList bloklist=xdoc.GetElementsByTagName("blok");
                // The i-th Name, Guid and ParentGuid are taken from the whole document, so they
                // belong to the i-th block only when every block holds each element exactly once.
                // A missing ParentGuid makes InnerText throw NullReferenceException.
                for (int i=0;i<bloklist.Count;i++)
                {
                	XmlElement blokelem=(XmlElement)xdoc.GetElementsByTagName("blok")[i];
                	string _id=blokelem.GetAttribute("ID");
                                     
                    XmlElement nameelem=(XmlElement)xdoc.GetElementsByTagName("Name")[i];
                 	XmlElement guidelem=(XmlElement)xdoc.GetElementsByTagName("Guid")[i];
                	XmlElement pargelem=(XmlElement)xdoc.GetElementsByTagName("ParentGuid")[i];

       				string nam=nameelem.InnerText;
                	string gui=guidelem.InnerText;
                	string pag=pargelem.InnerText;
                	
                	int id=int.Parse(_id);
					PartnersGroup g=PartnersGroup.GetByGuid(gui);
					PartnersGroup pg=PartnersGroup.GetByGuid(pag);
											
					if (g==null)
					{
						g=PartnersGroup.GetById(id);
						if (g==null)
						{
							g=new PartnersGroup();
							g.Id=id;
						}
						g.Guid=gui;
					}
					g.Name=nam;
					g.Parent=pg;
					g.CommitChanges();
				}
				Partner.GroupsCache = PartnersGroup.GetAll();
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
            System.Xml.XmlDocument partnersXdoc = new System.Xml.XmlDocument();    
            // The product file is loaded the same way, with no resolver and the stream closed
            // right after loading.
            partnersXdoc.XmlResolver = null;
            System.IO.FileStream partnersStream = new System.IO.FileStream(file, System.IO.FileMode.Open);
            partnersXdoc.Load(partnersStream);
            partnersStream.Close();
			XmlNodeList partnersBloklist=partnersXdoc.GetElementsByTagName("blok");
			data=new string[partnersBloklist.Count][];
            for (int i=0;i<partnersBloklist.Count;i++)
            {
                XmlElement partnersBlokelem=(XmlElement)partnersXdoc.GetElementsByTagName("blok")[i];
                string id=partnersBlokelem.GetAttribute("ID"); 
      
           		// Each of the 17 elements is matched by position across the document; a block
           		// without any one of them makes its InnerText throw NullReferenceException.
           		XmlElement nameelem=(XmlElement)partnersXdoc.GetElementsByTagName("Name")[i];
				XmlElement actelem=(XmlElement)partnersXdoc.GetElementsByTagName("LiablePerson")[i]; 
				XmlElement cityelem=(XmlElement)partnersXdoc.GetElementsByTagName("City")[i];
				XmlElement addresselem=(XmlElement)partnersXdoc.GetElementsByTagName("Address")[i];
				XmlElement telem=(XmlElement)partnersXdoc.GetElementsByTagName("Telephone")[i];
				XmlElement innelem=(XmlElement)partnersXdoc.GetElementsByTagName("INN")[i];
				XmlElement codeelem=(XmlElement)partnersXdoc.GetElementsByTagName("Code")[i];
				XmlElement faxelem=(XmlElement)partnersXdoc.GetElementsByTagName("Fax")[i];
				XmlElement emailelem=(XmlElement)partnersXdoc.GetElementsByTagName("Email")[i];
				XmlElement banknameelem=(XmlElement)partnersXdoc.GetElementsByTagName("BankName")[i];
				XmlElement bankcodelem=(XmlElement)partnersXdoc.GetElementsByTagName("BankCode")[i];
				XmlElement bankacctelem=(XmlElement)partnersXdoc.GetElementsByTagName("BankAcct")[i];
				XmlElement pricegroupelem=(XmlElement)partnersXdoc.GetElementsByTagName("PriceGroup")[i];
				XmlElement typepartelem=(XmlElement)partnersXdoc.GetElementsByTagName("Typepart")[i];
				XmlElement okpoelem=(XmlElement)partnersXdoc.GetElementsByTagName("Okpo")[i];
				XmlElement groupelem=(XmlElement)partnersXdoc.GetElementsByTagName("GroupGuid")[i];
				XmlElement guidelem=(XmlElement)partnersXdoc.GetElementsByTagName("Guid")[i];
				
				string nam=nameelem.InnerText;
				string ac=actelem.InnerText;
				string city=cityelem.InnerText;
				string add=addresselem.InnerText;
				string telep=telem.InnerText;
				string inn=innelem.InnerText;
				string code=codeelem.InnerText;
				string fax=faxelem.InnerText;
				string email=emailelem.InnerText;
				string banname=banknameelem.InnerText;
				string bancode=bankcodelem.InnerText;
				string banacct=bankacctelem.InnerText;
				string pgroup=pricegroupelem.InnerText;
				string parttype=typepartelem.InnerText;
				string okpo=okpoelem.InnerText;
				string path=groupelem.InnerText;
				string gu=guidelem.InnerText;
				
				// gidi stays 0 when no group has the block's GroupGuid.
				int gidi=0;
				PartnersGroup gr=PartnersGroup.GetByGuid(path);
				if (gr!=null)
				   gidi=(int)gr.Id;
				string grp=gidi.ToString();
				
				Partner g=Partner.GetByGuid(gu);
				if (g!=null)
				{
					int idg=(int)g.Id;
					id=idg.ToString();
				}
				// The array follows the GetDataHeaders order; the ID attribute is kept unless an
				// existing partner has the same Guid.
				data[i]=new string[]{id,nam,ac,city,add,telep,inn,code,fax,email,banname,bancode,banacct,pgroup,parttype,okpo,grp,gu};
			}
           }
		}
	}
}
