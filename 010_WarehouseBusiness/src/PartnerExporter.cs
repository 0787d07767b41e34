/*
 * Exports every partner group and every partner from the data access provider into two files in
 * the same directory. Groups go to the target's name prefixed with "group", and partners go to the
 * target itself. The target's extension picks the format: ".xml", in any case, yields XML with an
 * empty "head" root and one "blok" element per record, and any other extension yields
 * semicolon-separated lines. Groups are written first and name their parent by its local id, found
 * from the parent code, or 0. Partners carry their group id directly.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Object = System.Object;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Mono.Addins;
using Warehouse.Business.Exchange;


namespace Warehouse.Business
{
	
	
	[Extension("/Warehouse/Business/Exchange")]
	public class PartnerExporter: TextFileExporter, IDataExporter,  IDataExchanger 
	{
		public PartnerExporter ()
		{
		}
		/// <summary>
		/// Returns a new plain object, whatever table is passed.
		/// </summary>
		public object GetCustomWidget(DataTable data) {
			return new object();
		}
		/// <summary>
		/// Compares by exact type equality, so only Partner itself is accepted, not a derived type.
		/// </summary>
		public bool SupportsType(Type type) {
			if (type == typeof(Partner))
				return true;
			else 
				return false;
		}
		
		#region IDataExchanger implementation




		private string exchangetype = "Группы партнеров, партнеры ";
		public string ExchangeType {
			get {
				return exchangetype;
			}
			set {
				exchangetype = value;
			}
		}
		/// <summary>
		/// These patterns are only offered to the host; Export picks the format from the target's
		/// extension alone.
		/// </summary>
		private string[] filemasks ={"*.*","*.txt","*.xml"};
		public string[] FileMasks {
			get {
				return filemasks;
			}
			set {
				filemasks = value;
			}
		}
		/// <summary>
		/// The default ".txt" leads Export into the text branch, because only ".xml" selects XML.
		/// </summary>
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
		/// Writes the group file first and the partner file second, both in the format chosen by
		/// the extension of file.
		/// </summary>
		public override void Export (String file, Boolean toFile, String email, String emailSubject, DataExchangeSet exportData)
		{
			FileInfo fi = new FileInfo(file);
			// Lowercasing makes the check case-insensitive: "Partners.XML" yields ".xml" and takes
			// the XML branch.
			string ext = fi.Extension.ToLower() ;
			
			String GroupFile;
			// A root directory name already ends in a separator, so one is added only below the
			// root. Example: /data/p.txt gives /data/groupp.txt, while /p.txt, whose DirectoryName
			// equals the root name "/", gives /groupp.txt.
			if (fi.Directory.Root.Name!= fi.DirectoryName) 
				GroupFile =fi.DirectoryName+ Path.DirectorySeparatorChar+"group"+fi.Name;
			else 
				GroupFile =fi.DirectoryName+"group"+ fi.Name;
			
			FileStream filestrem;
			StreamWriter filestr ;
			List<PartnersGroup> pgg;
			String PG;
			int ParentId,i;
			int countgr;
			PartnersGroup partnersgroup;
			
			// Text branch: each group line is Id;Name;ParentId;Guid and each partner line has
			// eighteen fields. Values are joined as they are, without quoting.
			if ((ext!=".xml")){
				//test on exists group file
				if (File.Exists(GroupFile))
					filestrem = File.Open(GroupFile, FileMode.Truncate);
				else
					filestrem = File.Open(GroupFile, FileMode.Append);
				// The stream comes from Truncate for an existing file and from Append otherwise,
				// because Truncate throws on a missing file. Either way, writing starts on an
				// empty file.
				filestr =new StreamWriter(filestrem);
				pgg = new List<PartnersGroup>(BusinessDomain.DataAccessProvider.GetAllPartnersGroups<PartnersGroup>() );
				countgr = pgg.Count;
				for (i=0;i<countgr;i++)
				{
					// ParentId stays 0 when the group has no parent code or when no group with
					// that code is found.
					ParentId=0;
					PG=pgg[i].ParentCode;
					if (PG!=String.Empty)
					{
						partnersgroup = PartnersGroup.GetByCode(PG);
						if (partnersgroup != null)
							ParentId = (int)partnersgroup.Id;
					}
					// Example: a group with Id 4, name Retail, a parent found with Id 1 and guid g
					// writes "4;Retail;1;g".
					PG =pgg[i].Id + ";" + pgg[i].Name + ";"+ ParentId+";"+  pgg[i].Guid ;
					filestr.WriteLine(PG);
				}
				// Closing flushes the writer and releases the group file before the partner file
				// is opened.
				filestr.Close();
				
				
				//------------------partners----------------
				if (File.Exists(file))
					filestrem = File.Open(file, FileMode.Truncate);
				else
					filestrem = File.Open(file, FileMode.Append);
				
				filestr =new StreamWriter(filestrem);
				DataQueryResult dtr;
				// Result is cast to LazyListModel<LazyTableDataRow>, and any other type makes the
				// cast throw. Column 0 of each row holds a partner id, and each partner is then
				// loaded in full with one lookup per row.
				dtr = BusinessDomain.DataAccessProvider.IdPartners(new DataQuery(), 0u);
				countgr = ((LazyListModel<LazyTableDataRow>) dtr.Result).Count;
				
				for (i=0;i<countgr;i++){
					int id = (int)((LazyListModel<LazyTableDataRow>) dtr.Result)[i][0];
					Partner partner = Partner.GetById(id);
					
					// Price group and business type are written as their integer values.
					int pgr = (int)partner.PriceGroup ;
					int bustype = (int)partner.BusinessType ;
					// Field order: Id, Code, Name, LiablePerson, City, Address, Telephone,
					// Bulstat, Fax, Email, BankName, BankCode, BankAccount, price group, business
					// type, TaxNumber, GroupId, Guid.
					PG =partner.Id+";"+partner.Code +";"+partner.Name +";"
						+ partner.LiablePerson +";"+ partner.City+";"  +partner.Address+";"  +partner.Telephone+";"+ partner.Bulstat+";"+partner.Fax+";" + partner.Email+";" +  partner.BankName+";" +  partner.BankCode +";" +  partner.BankAccount +";"
						+  pgr.ToString()+";"+bustype.ToString()+";" +  partner.TaxNumber+";"+ partner.GroupId +";"+partner.Guid;
					
					filestr.WriteLine(PG);
				}
				filestr.Close();
			}else
			{//for xml 
				
				
				// XML branch: an XmlTextWriter first writes a document holding only an empty
				// "head" root. XmlDocument then reloads it, so "blok" elements can be appended to
				// DocumentElement before saving over the same file.
				XmlTextWriter WriteXml = new XmlTextWriter(GroupFile, System.Text.Encoding.UTF8);
				
				WriteXml.WriteStartDocument();
				WriteXml.WriteStartElement("head");
				WriteXml.WriteEndElement();
				WriteXml.Close();
				XmlDocument ff = new XmlDocument ();
				ff.Load(GroupFile);
				
				pgg = new List<PartnersGroup>(BusinessDomain.DataAccessProvider.GetAllPartnersGroups<PartnersGroup>() );
				countgr = pgg.Count;
				for (i=0;i<countgr;i++)
				{
					ParentId=0;
					PG=pgg[i].ParentCode;
					if (PG!=string.Empty)
					{
						partnersgroup = PartnersGroup.GetByCode(PG);
						if (partnersgroup != null)
							ParentId = (int)partnersgroup.Id;
					}
					
					// Each group becomes a blok with an ID attribute and Name, ParentId and Guid
					// children, in that order.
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
					guid.InnerText = pgg[i].Guid;
					aa.AppendChild(guid);
					
					
				}
				// Saving replaces the bare skeleton on disk with the filled document.
				ff.Save (GroupFile);
				

				
				DataQueryResult dtr;
				dtr = BusinessDomain.DataAccessProvider.IdPartners(new DataQuery(), 0u);
				countgr = ((LazyListModel<LazyTableDataRow>) dtr.Result).Count;
				
				
				
				// The partner file is prepared the same way, reusing the writer and document
				// variables.
				WriteXml = new XmlTextWriter(file, System.Text.Encoding.UTF8);
				
				WriteXml.WriteStartDocument();
				WriteXml.WriteStartElement("head");
				WriteXml.WriteEndElement();
				WriteXml.Close();
				ff = new XmlDocument ();
				ff.Load(file);


				for (i=0;i<countgr;i++){
					int id = (int)((LazyListModel<LazyTableDataRow>) dtr.Result)[i][0];
					Partner partner = Partner.GetById(id);
					
					XmlNode aa = ff.CreateElement("blok");
					ff.DocumentElement.AppendChild (aa);
					
					XmlAttribute catt = ff.CreateAttribute("ID");
					catt.Value = partner.Id.ToString();
					aa.Attributes.Append(catt);
					
					
					
					XmlNode codenum = ff.CreateElement ("Code");
					codenum.InnerText = partner.Code;
					aa.AppendChild(codenum);
					
					XmlNode name = ff.CreateElement ("Name");
					name.InnerText = partner.Name;
					aa.AppendChild(name);
					
					XmlNode liableperson = ff.CreateElement ("LiablePerson");
					liableperson.InnerText = partner.LiablePerson;
					aa.AppendChild(liableperson);
					
					XmlNode city = ff.CreateElement ("City");
					city.InnerText = partner.City ;
					aa.AppendChild(city);
					
					XmlNode address = ff.CreateElement ("Address");
					address.InnerText = partner.Address ;
					aa.AppendChild(address);
					
					XmlNode telephone = ff.CreateElement ("Telephone");
					telephone.InnerText = partner.Telephone  ;
					aa.AppendChild(telephone);
					
					// Element names differ from property names here: Bulstat is written as INN,
					// and further down TaxNumber as Okpo, BusinessType as Typepart and BankAccount
					// as BankAcct.
					XmlNode bulstat = ff.CreateElement ("INN");
					bulstat.InnerText = partner.Bulstat  ;
					aa.AppendChild(bulstat);
					
					XmlNode fax = ff.CreateElement ("Fax");
					fax.InnerText = partner.Fax;
					aa.AppendChild(fax);
					
					XmlNode emailnode = ff.CreateElement ("Email");
					emailnode.InnerText = partner.Email    ;
					aa.AppendChild(emailnode);
					
					XmlNode bankname = ff.CreateElement ("BankName");
					bankname.InnerText = partner.BankName  ;
					aa.AppendChild(bankname);
					
					XmlNode bankcode = ff.CreateElement ("BankCode");
					bankcode.InnerText = partner.BankCode;
					aa.AppendChild(bankcode);
					
					XmlNode bankacct = ff.CreateElement ("BankAcct");
					bankacct.InnerText = partner.BankAccount ;
					aa.AppendChild(bankacct);
					
					XmlNode pricegroup = ff.CreateElement ("PriceGroup");
					// The cast to int stores the numeric price group, as the text format does.
					pricegroup.InnerText = ((int)partner.PriceGroup).ToString();
					aa.AppendChild(pricegroup);
					
					
					XmlNode typepart = ff.CreateElement ("Typepart");
					typepart.InnerText = ((int)partner.BusinessType).ToString();
					aa.AppendChild(typepart);
					
					XmlNode okpo = ff.CreateElement ("Okpo");
					okpo.InnerText = partner.TaxNumber  ;
					aa.AppendChild(okpo);
					
					XmlNode group = ff.CreateElement ("GroupId");
					group.InnerText = partner.GroupId.ToString() ;
					aa.AppendChild(group);
					
					XmlNode guid = ff.CreateElement ("Guid");
					guid.InnerText = partner.Guid ;
					aa.AppendChild(guid);
					
				}
				
				// Saved once, after all partners are appended, so an exception partway through
				// leaves only the empty head skeleton in the file.
				ff.Save(file);
			}
		}
		
		#endregion
	}
}
