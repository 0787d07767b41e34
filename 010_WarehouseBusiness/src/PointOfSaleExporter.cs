/*
 * Exports every location group and every location into two files in the same directory. Groups go
 * to the target name prefixed with "group", and locations go to the target itself. A ".xml"
 * extension, in any case, produces XML with a "head" root and one "blok" element per record; any
 * other extension produces semicolon-separated lines. Group records carry the local id of the
 * parent found by parent code, or 0. Location ids come as a plain list, and each location is
 * loaded individually.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business.Entities;
using System.Xml;
using Mono.Addins;
using Warehouse.Business.Exchange;


namespace Warehouse.Business
{
	
	
	[Extension("/Warehouse/Business/Exchange")]
	public class PointOfSaleExporter: TextFileExporter, IDataExporter,  IDataExchanger 
	{
		public PointOfSaleExporter ()
		{
		}
		public object GetCustomWidget(DataTable data) {
			return new object();
		}
		/// <summary>
		/// Only the exact Location type is accepted.
		/// </summary>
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
		/// <summary>
		/// Patterns offered to the host; Export decides the format by extension alone.
		/// </summary>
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
		/// Groups are written before locations in both formats.
		/// </summary>
		public override void Export (String file, Boolean toFile, String email, String emailSubject, DataExchangeSet exportData)
		{
			FileInfo fi = new FileInfo(file);
			string ext = fi.Extension.ToLower() ;

			String GroupFile;
			// Adds a separator only below the root. Example: /shop/l.txt gives /shop/groupl.txt,
			// while /l.txt gives /groupl.txt because "/" already ends in one.
			if (fi.Directory.Root.Name!= fi.DirectoryName) 
				GroupFile =fi.DirectoryName+ Path.DirectorySeparatorChar+"group"+fi.Name;
			else 
				GroupFile =fi.DirectoryName+"group"+ fi.Name;

			FileStream filestrem;
			StreamWriter filestr ;
			List<LocationsGroup> pgg;
			String PG;
			int ParentId,i;
			int countgr;
			LocationsGroup pg;
			
			// Text branch: an existing file is truncated, and a missing one is created through
			// Append, because Truncate throws on a missing file.
			if ((ext!=".xml")){
				//test on exists group file
				if (File.Exists(GroupFile))
					filestrem = File.Open(GroupFile, FileMode.Truncate);
				else
					filestrem = File.Open(GroupFile, FileMode.Append);
				filestr =new StreamWriter(filestrem);
				pgg = new List<LocationsGroup>(BusinessDomain.DataAccessProvider.GetAllPointsOfSaleGroups<LocationsGroup>() );
				countgr = pgg.Count;
				for (i=0;i<countgr;i++)
				{
					// 0 means either no parent code or no group found with that code.
					ParentId=0;
					PG=pgg[i].ParentCode;
					if (PG!=String.Empty)
					{
						pg = LocationsGroup.GetByCode(PG);
						if (pg != null)
							ParentId = (int)pg.Id;
					}
					// Group line layout: Id;Name;ParentId;Guid.
					PG =pgg[i].Id + ";" + pgg[i].Name + ";"+ ParentId+";"+  pgg[i].Guid ;
					filestr.WriteLine(PG);
				}
				filestr.Close();
				
				
				//------------------points of sale----------------
				if (File.Exists(file))
					filestrem = File.Open(file, FileMode.Truncate);
				else
					filestrem = File.Open(file, FileMode.Append);
				
				filestr =new StreamWriter(filestrem);
				// Ids come back as a list, and each one is resolved to a full Location by a
				// separate lookup.
				List<int> dt= BusinessDomain.DataAccessProvider.GetAllPointsOfSaleIDs();
		
				countgr =  dt.Count;
				
				for (i=0;i<countgr;i++){
					
					int id = dt[i];
					Location location =  Location.GetById(id);
					
					
					// Location line layout: Id;Code;Name;PriceGroup;GroupId;Guid, for example
					// "12;S1;Shop;2;3;g" for a location in group 3 with price group 2.
					PG =location.Id+";"+location.Code +";"+location.Name +";"			+  (int)location.PriceGroup+";"+location.GroupId +";"+location.Guid;
					
					filestr.WriteLine(PG);
				}
				filestr.Close();
			}else
			{
				// XML branch: writes an empty head root, reloads it as an XmlDocument, appends one
				// blok per group and saves back to GroupFile.
				XmlTextWriter WriteXml = new XmlTextWriter(GroupFile, System.Text.Encoding.UTF8);
				
				WriteXml.WriteStartDocument();
				WriteXml.WriteStartElement("head");
				WriteXml.WriteEndElement();
				WriteXml.Close();
				XmlDocument ff = new XmlDocument ();
				ff.Load(GroupFile);
				
				pgg = new List<LocationsGroup>(BusinessDomain.DataAccessProvider.GetAllPointsOfSaleGroups<LocationsGroup>() );
				countgr = pgg.Count;
				for (i=0;i<countgr;i++)
				{
					ParentId=0;
					PG=pgg[i].ParentCode;
					if (PG!=string.Empty)
					{
						LocationsGroup gg = LocationsGroup.GetByCode(PG);
						if (gg != null)
							ParentId = (int)gg.Id;
					}
					
					// A group blok is an ID attribute plus Name, ParentId and Guid children.
					XmlNode aa = ff.CreateElement("blok");
					ff.DocumentElement.AppendChild (aa);
					XmlAttribute catt = ff.CreateAttribute("ID");
					catt.Value = pgg[i].Id.ToString();
					aa.Attributes.Append(catt);
					
					XmlNode name = ff.CreateElement ("Name");
					name.InnerText = pgg[i].Name;
					aa.AppendChild(name);
					
					
					XmlNode parentid = ff.CreateElement ("ParentId");
					parentid.InnerText = ParentId.ToString();
					aa.AppendChild(parentid);
					
					XmlNode guid = ff.CreateElement ("Guid");
					guid.InnerText = pgg[i].Guid ;
					aa.AppendChild(guid);
					
				}
				ff.Save (GroupFile);
				
				// Locations are fetched after the group file is saved. Their XML is built on a
				// fresh skeleton written to the target file.
				List<int> dt= BusinessDomain.DataAccessProvider.GetAllPointsOfSaleIDs();


				countgr =  dt.Count;
				
				
				WriteXml = new XmlTextWriter(file, System.Text.Encoding.UTF8);
				
				WriteXml.WriteStartDocument();
				WriteXml.WriteStartElement("head");
				WriteXml.WriteEndElement();
				WriteXml.Close();
				ff = new XmlDocument ();
				ff.Load(file);
				
				for (i=0;i<countgr;i++){
					
					int id = dt[i];
					Location location =  Location.GetById(id);
					
					// A location blok is an ID attribute plus Code, Name, PriceGroup, GroupId and
					// Guid children.
					XmlNode aa = ff.CreateElement("blok");
					ff.DocumentElement.AppendChild (aa);
					
					XmlAttribute catt = ff.CreateAttribute("ID");
					catt.Value = location.Id.ToString();
					aa.Attributes.Append(catt);
					
					XmlNode code = ff.CreateElement ("Code");
					code.InnerText = location.Code ;
					aa.AppendChild(code);
					
					XmlNode name = ff.CreateElement ("Name");
					name.InnerText = location.Name;
					aa.AppendChild(name);
					
					XmlNode pricegroup = ff.CreateElement ("PriceGroup");
					pricegroup.InnerText = ((int)location.PriceGroup).ToString();
					aa.AppendChild(pricegroup);
					
					XmlNode group = ff.CreateElement ("GroupId");
					group.InnerText = location.GroupId.ToString() ;
					aa.AppendChild(group);
					
					XmlNode guid = ff.CreateElement ("Guid");
					guid.InnerText = location.Guid ;
					aa.AppendChild(guid);
					
				}
				
				// Saved only after every location is appended; if a lookup throws earlier, the
				// file keeps just the empty head root.
				ff.Save(file);
			}
			
		}
		
		#endregion
		}
}
