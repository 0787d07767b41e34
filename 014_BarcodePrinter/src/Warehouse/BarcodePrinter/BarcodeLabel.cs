/*
 * Builds, stores and loads barcode label designs, each an XML form template with optional image
 * attachments. Built-in labels come from two sources: barcode forms generated in code, and zipped
 * templates embedded in the assembly. They are built once into a static cache, which FlushCache
 * discards. User labels are CustomConfig rows: one BarcodeLabel row keyed by label name holds the
 * form XML, and one BarcodeLabel_attachment row per image uses the same key, with the image key as
 * SubKey. Save writes both kinds of rows, GetAll and GetByName read the first kind, and
 * LoadAttachments reads the second on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Color = System.Drawing.Color;
using Warehouse.Data.Model;

namespace Warehouse.BarcodePrinter
{
	public partial class BarcodeLabel : INotifyPropertyChanged, ICloneable
	{
		public BarcodeLabel()
		{
		}
		/// <summary>
		/// Wraps a stored label row: the name comes from the row key and the template is the root
		/// element of its XML. The row itself is kept so that Save commits to the same record.
		/// </summary>
		private BarcodeLabel(CustomConfig config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("CustomConfig must not be null");
			}
			name = config.Key;
			template = config.GetXmlData().Root;
			configObject = config;
		}
		#region Properties
		private CustomConfig configObject;
		private string name;
		public string Name {get {return name;} set {name = value;}}
		private XElement template;
		public XElement Template
		{
			get
			{
				return template;
			}
			set
			{
				if (template != value)
				{
					template = value;
					OnPropertyChanged("Template");
				}
			}
		}
		private SizeF size;
		public SizeF Size { get{ return size;} set{ size = value;}}
		private List<FormAttachment> attachments;
		public List<FormAttachment> Attachments { get {return attachments;} set {attachments = value;}}
		#endregion
		
		#region PredefinedLabels
		/// <summary>
		/// Lazily built cache shared by all callers; null means it is rebuilt on the next
		/// PredefinedLabels access.
		/// </summary>
		static List<KeyValuePair<string, List<BarcodeLabel>>> predefinedLabels;
		
		/// <summary>
		/// Predefined labels grouped by barcode category: QR code, Barcode, etc.
		/// </summary>
		public static List<KeyValuePair<string, List<BarcodeLabel>>> PredefinedLabels { get { return predefinedLabels ?? (predefinedLabels = BuildBarcodeLabelsList()); } }
		/// <summary>
		/// Makes one group per barcode type Code39, Ean13 and QrCode, each with four labels (two
		/// source fields times two text positions). It sorts those groups by type name and then
		/// inserts the embedded A4 group at index 0, so that group is always first, which
		/// GetPredefinedByName relies on.
		/// </summary>
		static List<KeyValuePair<string, List<BarcodeLabel>>> BuildBarcodeLabelsList()
		{
			List<KeyValuePair<string, List<BarcodeLabel>>> result = new List<KeyValuePair<string, List<BarcodeLabel>>>();

			//add barcode templates
			foreach (BarCodeType type in Enum.GetValues(typeof(BarCodeType)))
			{
				if (type.IsIn(BarCodeType.Code39, BarCodeType.Ean13, BarCodeType.QrCode)) {
					List<BarcodeLabel> barcodeTemplates = new List<BarcodeLabel>();

					//generate all combinations of barcode designs with text alignment in all 2 possible postions: Left, and Bottom
					foreach (var fieldName in new string[] { "ItemId", "EAN" }) {
						foreach (TextPosition textPosition in new TextPosition[] {TextPosition.Top, TextPosition.Bottom }) {
							Barcode barcode = new Barcode() { Settings = { Type = type, TextPosition = textPosition }, SourceField = fieldName, Style = { RelativeWidth = 100, RelativeHeight = 100 } };
							Form form = new Form() { Style = { Spacing=14 } };
							{
								form.Children.Add(barcode);
								string textPos = textPosition == TextPosition.Bottom ? Translator.GetString("bottom") : Translator.GetString("top");
								string textStr = fieldName == "EAN" ? Translator.GetString("EAN") : Translator.GetString("itemID");
								// Names are translated while the list is built; for Ean13, field
								// EAN and position Top the name reads "Ean13 with <translated EAN>
								// at the <translated top> side".
								barcodeTemplates.Add(new BarcodeLabel()
								{
									Name = string.Format("{0} with {1} at the {2} side", type, textStr, textPos),
									Template = form.GetXmlElement()
								});
							}
						}
					}
					result.Add(new KeyValuePair<string, List<BarcodeLabel>>(type.ToString(), barcodeTemplates));
				}
			}
			//sort bar-code templates by name
			result = result.OrderBy(o => o.Key).ToList();

			//insert A4 template at first position
			result.Insert(0, new KeyValuePair<string, List<BarcodeLabel>>(Translator.GetString("Template for printing in A4 format"), new List<BarcodeLabel> {
				UnpackTemplate("A4_210x296.zip", Translator.GetString("A4 sized labels 1 x 1 block", "Barcode label template") + " (210x296 mm)", 210f,296.8f),
				UnpackTemplate("A4_210x296_4x8.zip", Translator.GetString("A4 sized labels 4 x 8 block", "Barcode label template") + " (210x296 mm)", 210f,296.8f),
				UnpackTemplate("A4_24x33_3x3.zip", Translator.GetString("A4 sized labels 3 x 3 block - L7141", "Barcode label template") + " (24x33 mm)", 72f, 99f),
				UnpackTemplate("A4_24x33_7x7.zip", Translator.GetString("A4 sized labels 7 x 7 block - L7141", "Barcode label template") + " (24x33 mm)", 72f, 99f),
				UnpackTemplate("A4_50x75_3x3.zip", Translator.GetString("A4 sized labels 3 x 3 block - L7144", "Barcode label template") + " (75x50 mm)", 75f, 50f),
				UnpackTemplate("A4_50x75_5x4.zip", Translator.GetString("A4 sized labels 5 x 4 block - L7144", "Barcode label template") + " (75x50 mm)", 75f, 50f),
				UnpackTemplate("A4_38x70_5x13.zip", Translator.GetString("A4 sized labels 5 x 13 block - L7157", "Barcode label template") + " (70x38 mm)", 70f, 38f),
				UnpackTemplate("A4_38x70_7x19.zip", Translator.GetString("A4 sized labels 7 x 19 block - L7157", "Barcode label template") + " (70x38 mm)", 70f, 38f),
				UnpackTemplate("A4_25x38_21x7.zip", Translator.GetString("A4 sized labels 7 x 21 block - L7165", "Barcode label template") + " (38x25 mm)", 38f, 25f),
				UnpackTemplate("A4_25x38_21x10.zip", Translator.GetString("A4 sized labels 10 x 21 block - L7165", "Barcode label template") + " (38x25 mm)", 38f, 25f)
			}));
			return result;
		}

		/// <summary>
		/// Saves form to db
		/// </summary>
		public static void Save(Form form, string name)
		{
			const string category = "BarcodeLabel";
			// True when the form is being stored under a name other than its current one;
			// attachment rows are then written with Id -1 instead of their loaded ids.
			bool newName = form.FormName != name;
			form.FormName = name;
			//get previous config if it exists
			BarcodeLabel labelObject = GetByName(name);
			CustomConfig config;
			if (labelObject != null) {
				config = labelObject.configObject;
			} else { 
				config = new CustomConfig() { Category = category, Profile = string.Empty, Key = name, SubKey = string.Empty, Format = "xml" };
			}
			XElement labelElement = form.GetXmlElement();
			config.Data = Encoding.UTF8.GetBytes(labelElement.ToString());
			config.CommitChanges();
			// Gathers the file name of each Picture element's ImagePath; only attachments whose
			// key is in this set are written below.
			var pictureElements = labelElement.Descendants().Where(o => o.Name == "Picture").ToList();
			var usedAttachments = new HashSet<string>();
			foreach (var pictureElement in pictureElements) {
				var imagePathAttribute = pictureElement.Attribute("ImagePath");
				if (imagePathAttribute != null) {
					var attachmentKey = Path.GetFileName(imagePathAttribute.Value);
					usedAttachments.Add(attachmentKey);
					//remember picture if it isn't already a part of form attachments
					if (!form.Attachments.Any(o => o.Key == attachmentKey) && !string.IsNullOrEmpty(attachmentKey)) {
						var filepath = imagePathAttribute.Value;
						if (File.Exists(filepath)) {
							try {
								form.Attachments.Add(Picture.GetAttachment(filepath,new PixbufBitmap()));
							} catch (Exception ex) {
								ErrorHandling.LogException(ex);
							}
						}
					}
				}
			}
			// Used attachments are committed. Unused ones are deleted only when their id is above
			// zero, so after a rename (id forced to -1) unused attachments are left alone.
			foreach (var attachment in form.Attachments) {
				long attachmentId = attachment.Id;
				if (newName) { attachmentId = -1; }
				if (usedAttachments.Contains(attachment.Key)) {
					var attachmentConfig = new CustomConfig() { Id = attachmentId, Category = category + "_attachment", Profile = string.Empty, Key = name, SubKey = attachment.Key, Format = attachment.Format, Data = attachment.Data};
					attachmentConfig.CommitChanges();
				} else if (attachmentId > 0) {
					CustomConfig.Delete(attachmentId);
				}
			}
		}
		
		private static IEnumerable<CustomConfig> GetAllCustomConfigs()
		{
			return CustomConfig.Get("BarcodeLabel", string.Empty);
		}

		public static IEnumerable<BarcodeLabel> GetAll()
		{
			return GetAllCustomConfigs().Select(o => new BarcodeLabel(o));
		}
		
		//load attachments from db and overwrite currently loaded attachments
		public void LoadAttachments(Form form)
		{
			LoadAttachments();
			form.Attachments.Clear();
			// The form then holds the same FormAttachment objects as this label's list.
			form.Attachments.AddRange(Attachments);
		}
		//load attachments from db
		public void LoadAttachments()
		{
			// An empty result is stored as an empty list, so it is not queried again either.
			if (Attachments == null) { //do not load attachments more than once
				Attachments = CustomConfig.Get("BarcodeLabel_attachment", string.Empty, name).Select(o => new FormAttachment() {Id=o.Id, Key = o.SubKey, Format = o.Format, Data = o.Data}).ToList();
			}
		}
		
		public static BarcodeLabel GetByName(string name)
		{
			// Reads every label row and filters in memory by exact key; returns null when none
			// matches.
			return GetAllCustomConfigs().Where(o => o.Key == name).Select(o => new BarcodeLabel(o)).FirstOrDefault();
		}
		
		/// <summary>
		/// returns first template if not found
		/// </summary>
		public static BarcodeLabel GetPredefinedByName(string name)
		{
			// Searches groups in order and returns the first label with an exactly equal name; an
			// unknown name yields the first A4 template.
			foreach (var kvp in PredefinedLabels) {
				foreach (var item in kvp.Value) {
					if (item.Name == name) {
						// A shallow copy, so renaming it leaves the cached entry's name intact,
						// while its Template element and Attachments list stay shared with the
						// cache.
						return item.Clone() as BarcodeLabel;
					}
				}
			}
			//not found
			return PredefinedLabels[0].Value[0].Clone() as BarcodeLabel;
		}

		/// <summary>
		/// Reads the named zip from embedded resources under the Warehouse.BarcodePrinter.Templates
		/// prefix. template.xml supplies the root Form element, and the template stays null if that
		/// entry is absent. Each entry ending in img becomes an attachment: "logo.img" gives key
		/// "logo" and format "img" once the dot is trimmed.
		/// </summary>
		protected static BarcodeLabel UnpackTemplate(string zipFile, string templateName, float width, float height)
		{
			var attachments = new List<FormAttachment>();
			XElement template = null;
			using (Stream zipStream = Assembly.GetCallingAssembly().GetManifestResourceStream("Warehouse.BarcodePrinter.Templates." + zipFile))
			using (ZipFile file = new ZipFile(zipStream)) {
				file.StringCodec = StringCodec.FromEncoding(Encoding.UTF8);
				foreach (ZipEntry entry in file) {
					if (entry.IsFile) {
						string entryName = entry.Name;
						if (entryName == "template.xml") {
							byte[] templateData = file.GetInputStream(entry).ToArray();
							template = XDocument.Parse(Encoding.UTF8.GetString(templateData)).XPathSelectElement("/Form");
						} else if (entryName.EndsWith("img")){
							var attachment = new FormAttachment(){Key = Path.GetFileNameWithoutExtension(entryName), Format = System.IO.Path.GetExtension(entryName), Data = file.GetInputStream(entry).ToArray() };
							if (attachment.Format != null) {
								attachment.Format = attachment.Format.Trim(new char[] {'.'});
							}
							attachments.Add(attachment);
						}
						file.IsStreamOwner = true;
					}
				}
			}
			return new BarcodeLabel() { Name = templateName, Template = template, Attachments = attachments, Size = new SizeF(width,height)};
		}

		/// <summary>
		/// The next PredefinedLabels access then rebuilds every label, re-reading translated names
		/// and unpacking the zips again.
		/// </summary>
		public static void FlushCache()
		{
			predefinedLabels = null;
		}
		#endregion
				
		public void Delete()
		{
			CustomConfig.Delete("BarcodeLabel", string.Empty, name);
			CustomConfig.Delete("BarcodeLabel_attachment", string.Empty, name);
		}
		
		#region PropertyChanged notification
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// MemberwiseClone copies field values only: the clone shares the template, attachment
		/// list, stored config and current PropertyChanged subscribers.
		/// </summary>
		public Object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
