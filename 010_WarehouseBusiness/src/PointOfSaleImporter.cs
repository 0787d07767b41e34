/*
 * Imports location groups and location rows from a pair of files: the group file, named like the
 * target with a "group" prefix in the same directory, and the target itself. Groups are written
 * straight to the database: matched by guid, then by id, or else created. The group cache on
 * Location is then refreshed. Location rows are not saved here; they are returned through the out
 * array, with ids turned into local ones where a matching guid exists. A missing group file
 * triggers a modal Gtk question asking whether to go on.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Object = System.Object;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;

namespace Warehouse.Business
{
	[Extension("/Warehouse/Business/Exchange")]
	public class PointOfSaleImporter: TextFileImporter, IDataImporter, IDataExchanger
	{
		public PointOfSaleImporter ()
		{
		}
		/// <summary>
		/// Returns a new plain object for any table.
		/// </summary>
		public object GetCustomWidget(DataTable data) {
			return new object();
		}
		public bool SupportsType(Type type) {
			if (type == typeof(Location))
				return true;
			else 
				return false;
		}
		
		#region IDataExchanger implementation

		private string exchangetype = "Группы участков, участки ";
		public string ExchangeType {
			get {
				return exchangetype;
			}
			set {
				exchangetype = value;
			}
		}
		private string[] filemasks = {"*.*","*.txt","*.xml"};
		public string[] FileMasks {
			get {
				return filemasks;
			}
			set {
				filemasks = value;
			}
		}
		private string defaultfileextension = ".txt";
		public string DefaultFileExtension {
			get {
				return defaultfileextension;
			}
			set {
				defaultfileextension = value;
			}
		}
		private bool isavailable = true;
		public bool IsAvailable {
			get {
				return isavailable;
			}
			set {
				isavailable = value;
			}
		}
		private bool usesfile = true;
		public bool UsesFile {
			get {
				return usesfile;
			}
			set {
				usesfile = value;
			}
		}
		/// <summary>
		/// Six captions, in the column order of the rows built by the XML branch: id, name, code,
		/// group, price group, guid.
		/// </summary>
		public override String[] GetDataHeaders(string file) {
			String[] caption ={"ID","Наименование","Код","Группа (guid)", "Ценовая группа", "Участок (guid)" };
			return caption;
		}
		public override void Import(string file, out string[][] data) {
			
			
			FileInfo fi = new FileInfo(file);
			string ext = fi.Extension.ToLower() ;
			
			String GroupFile;
			if (fi.Directory.Root.Name!= fi.DirectoryName) 
				GroupFile =fi.DirectoryName+ Path.DirectorySeparatorChar+"group"+fi.Name;
			else 
				GroupFile =fi.DirectoryName+"group"+ fi.Name;
			
			// data starts empty, so returning after the user declines leaves the caller with zero
			// rows.
			data = new string[][] {};
			
			if ((ext!=".xml")){
				if (File.Exists(GroupFile)){
					string[] fText = System.IO.File.ReadAllLines (GroupFile);
					foreach (string groupLine in fText) {
						// Each group line needs at least four fields. Field 0 must be a numeric
						// id, or int.Parse throws; field 2 is read as the group's guid and field 3
						// as its parent's guid.
						string[] groups = groupLine.Split(';');
						int id = int.Parse(groups[0] );
						string name = groups[1];
						string code = groups[2];
						string parent = groups[3];
						LocationsGroup pg =  LocationsGroup.GetByGuid(code);
						// The parent is looked up before this group is committed, so a parent
						// listed later in the file is found only if it already exists locally.
						LocationsGroup pgp =  LocationsGroup.GetByGuid(parent);
						// Match order is guid, then id, then a new group with the file's id. The
						// guid is set only when no guid match was found, while name and parent are
						// always replaced. Example: if the guid is unknown but id 5 exists, group
						// 5 takes the file's guid and name.
						if (pg == null ) {
							pg = LocationsGroup.GetById( id);
							if (pg == null ) {
								pg = new LocationsGroup();
								pg.Id  = id;
							}
							pg.Guid = code;
						}
						pg.Name = name;
						pg.Parent = pgp;
						pg.CommitChanges();
					}
					// Replaces the cached group list with a fresh read, so it includes the groups
					// just committed.
					Location.GroupsCache = LocationsGroup.GetAll();

				}else
				{
					// Modal yes/no prompt. Only an explicit No stops the import; any other
					// response continues with locations alone.
					MessageDialog md = new MessageDialog(null, 
					                                     DialogFlags.Modal, 
					                                     MessageType.Question, 
					                                     ButtonsType.YesNo, 
					                                     "Файл "+GroupFile+" отсутствует, продолжить ?");
					ResponseType result = (ResponseType)md.Run ();
					if (result== ResponseType.No ) {
						md.Destroy();
						return ;
					}
					md.Destroy();
					
				}
				// Each row keeps its line's fields, except two. Field 0 becomes the local id of
				// the location whose guid is in field 5, if one exists. Field 3, read as a group
				// guid, becomes that group's id or "0". Lines need six fields, or index 5 throws.
				// Example: "7;Shop;S1;gg;2;lg", with lg known as id 12 and gg unknown, yields 12,
				// Shop, S1, 0, 2, lg.
				string[] locationLines = System.IO.File.ReadAllLines (file);
				int count =locationLines.Length ;
				data = new string[count][];
				for ( int i = 0; i< count  ;i++) {
					data[i] = locationLines[i].Split (';');
					string code = data[i][5];
					Location price = Location.GetByGuid(code);
					if (price != null){
						int id = (int)price.Id;
						data[i][0]= id.ToString();
					}
					string parent = data[i][3];
					int partid =0;
					LocationsGroup pgp =  LocationsGroup.GetByGuid(parent);
					if (pgp != null )
						partid = (int)pgp.Id;
					
					data[i][3]= partid.ToString();
				}
				
			}else{
				
				if (File.Exists(GroupFile)){
					XmlDocument xDoc = new XmlDocument();
					// A null resolver keeps loading from fetching external resources such as DTDs.
					xDoc.XmlResolver = null;
					FileStream groupStream = new FileStream(GroupFile, FileMode.Open);
					xDoc.Load(groupStream);
					groupStream.Close();
					XmlNodeList xList = xDoc.GetElementsByTagName("blok");
					// Elements are fetched by tag name across the whole document and indexed by i.
					// So the i-th blok is paired with the i-th Name, Guid and ParentGuid, and a
					// missing element gives null and a NullReferenceException on InnerText.
					for (int i = 0; i < xList.Count; i++)
					{
						XmlElement xElement = (XmlElement)(xDoc.GetElementsByTagName("blok")[i]);
						string xId = xElement.GetAttribute("ID");
						XmlElement xName = (XmlElement)(xDoc.GetElementsByTagName("Name")[i]);
						XmlElement xGuid = (XmlElement)(xDoc.GetElementsByTagName("Guid")[i]);
						XmlElement xParentGuid = (XmlElement)(xDoc.GetElementsByTagName("ParentGuid")[i]);
						
						
						string name = xName.InnerText;
						string code = xGuid.InnerText;
						string parentguid = xParentGuid.InnerText;

						// The ID attribute must be numeric; when the attribute is absent
						// GetAttribute returns an empty string, and int.Parse throws.
						int id = int.Parse (xId);

						LocationsGroup pg =  LocationsGroup.GetByGuid(code);
						LocationsGroup pgp =  LocationsGroup.GetByGuid(parentguid);
						// Same match order as the text branch: guid, then id, then a new group.
						if (pg == null ) {
							pg = LocationsGroup.GetById( id);
							if (pg == null ) {
								pg = new LocationsGroup();
								pg.Id=id;
							}
							pg.Guid= code;
						}

						pg.Name=name;
						pg.Parent=pgp;
						pg.CommitChanges();




						
					}
					Location.GroupsCache = LocationsGroup.GetAll();
				}else
				{
					MessageDialog md = new MessageDialog(null, 
					                                     DialogFlags.Modal, 
					                                     MessageType.Question, 
					                                     ButtonsType.YesNo, 
					                                     "Файл "+GroupFile+" отсутствует, продолжить ?");
					ResponseType result = (ResponseType)md.Run ();
					if (result== ResponseType.No ) {
						md.Destroy();
						return ;
					}
					md.Destroy();
					
				}
				
				
				
				XmlDocument locationsDoc = new XmlDocument();
				locationsDoc.XmlResolver = null;
				// FileMode.Open throws if the target file is missing; unlike the group file, it is
				// not checked first.
				FileStream locationsStream = new FileStream(file, FileMode.Open);
				locationsDoc.Load(locationsStream);
				locationsStream.Close();
				XmlNodeList locationBlocks = locationsDoc.GetElementsByTagName("blok");
				data = new string[locationBlocks.Count][];
				for (int i = 0; i < locationBlocks.Count; i++)
				{
					XmlElement xElement = (XmlElement)(locationsDoc.GetElementsByTagName("blok")[i]);
					string xId = xElement.GetAttribute("ID");
					XmlElement xName = (XmlElement)(locationsDoc.GetElementsByTagName("Name")[i]);
					XmlElement xCode = (XmlElement)(locationsDoc.GetElementsByTagName("Code")[i]);
					// Values come from the i-th Name, Code, GroupGuid, PriceGroup and Guid
					// elements in the whole document, the same positional pairing as for groups.
					XmlElement xGroup = (XmlElement)(locationsDoc.GetElementsByTagName("GroupGuid")[i]);
					XmlElement xPriceGr = (XmlElement)(locationsDoc.GetElementsByTagName("PriceGroup")[i]);
					XmlElement xGuid = (XmlElement)(locationsDoc.GetElementsByTagName("Guid")[i]);
					
					
					string name = xName.InnerText;
					string code = xCode.InnerText;
					string price = xPriceGr.InnerText;
					string groupguid = xGroup.InnerText ;
					
					
					int groupid = 0;
					// The group guid becomes a local id, or 0 when no group has it.
					LocationsGroup pg =  LocationsGroup.GetByGuid(groupguid);
					if (pg != null  ) 
						groupid = (int)pg.Id ;
					
					string groupIdText = groupid.ToString();
					
					
					string guid = xGuid.InnerText;
					
					// If a location with this guid exists, its local id replaces the file's ID
					// attribute.
					Location pgd =  Location.GetByGuid(guid);
					if (pgd != null ) {
						int id  = (int)pgd.Id ;
						xId = id.ToString();
					}
					
					
					// The row order matches GetDataHeaders; the price group stays as the raw text
					// from the file.
					data[i] = new string[]{xId,name,code,
						groupIdText,price,guid };
					
				}
				
			}
		}
		#endregion
	}
}
