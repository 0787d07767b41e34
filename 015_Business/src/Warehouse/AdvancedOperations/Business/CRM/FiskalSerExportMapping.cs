/*
 * Holds a user-defined map from a fixed set of FiskalSer export keys to labels, plus a static
 * description of each export field. The string constants serve both as the dictionary keys and as
 * the keys in GetFieldDefinitions. FiskalSerFieldInfo carries a field's display name, width and
 * whether it is required.
 */
using System.Collections.Generic;
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.CRM
{
	public class FiskalSerExportMapping
	{
		public const string SiteName = "SiteName";
		public const string SiteCity = "SiteCity";
		public const string SiteAddress = "SiteAddress";
		public const string SitePhone = "SitePhone";
		public const string District = "District";
		public const string DeviceModel = "DeviceModel";
		public const string DeviceSIM = "DeviceSIM";
		public const string ExternalTerminal = "ExternalTerminal";
		public const string CertificateNumber = "CertificateNumber";
		public const string CertificateDate = "CertificateDate";
		public const string FDNumber = "FDNumber";
		public const string FMNumber = "FMNumber";
		public const string TechnicianName = "TechnicianName";
		public const string ContractStartDate = "ContractStartDate";
		public const string ContractEndDate = "ContractEndDate";
		public const string ReregistrationDate = "ReregistrationDate";
		public const string ReregistrationType = "ReregistrationType";

		/// <summary>
		/// Keyed by the constants above; a key absent here has no mapped label.
		/// </summary>
		private Dictionary<string, string> mFieldLabelMappings;

		public FiskalSerExportMapping()
		{
			this.FieldLabelMappings = new Dictionary<string, string>();
		}

		public Dictionary<string, string> FieldLabelMappings
		{
			get { return mFieldLabelMappings; }
			set { mFieldLabelMappings = value; }
		}

		/// <summary>
		/// Returns null when the key has no mapping. A null key makes Dictionary.TryGetValue throw
		/// ArgumentNullException.
		/// </summary>
		public string GetMappedLabel(string fiskalFieldKey)
		{
			return this.FieldLabelMappings.TryGetValue(fiskalFieldKey, out string label) ? label : null;
		}

		/// <summary>
		/// Builds a new array on each call, with one entry for each of the 17 constants. Width is a
		/// fixed number per field, for example 10 for every date field and 1 for
		/// ReregistrationType. Required is true for eleven of the fields.
		/// </summary>
		public static IReadOnlyList<FiskalSerFieldInfo> GetFieldDefinitions()
		{
			return new FiskalSerFieldInfo[]
			{
				new FiskalSerFieldInfo(SiteName, "Naziv lokacije", 50, true),
				new FiskalSerFieldInfo(SiteCity, "Mesto lokacije", 25, true),
				new FiskalSerFieldInfo(SiteAddress, "Adresa lokacije", 50, true),
				new FiskalSerFieldInfo(SitePhone, "Telefon FL", 15, false),
				new FiskalSerFieldInfo(District, "Okrug", 25, true),
				new FiskalSerFieldInfo(DeviceModel, "Model FP", 30, true),
				new FiskalSerFieldInfo(DeviceSIM, "SIM kartica br./Str.br. modema", 30, false),
				new FiskalSerFieldInfo(ExternalTerminal, "Eksterni terminal", 240, false),
				new FiskalSerFieldInfo(CertificateNumber, "Br. potvrde (ovlašćenog servisera)", 6, true),
				new FiskalSerFieldInfo(CertificateDate, "Datum potvrde", 10, true),
				new FiskalSerFieldInfo(FDNumber, "FD broj", 8, true),
				new FiskalSerFieldInfo(FMNumber, "FM broj", 8, true),
				new FiskalSerFieldInfo(TechnicianName, "Naziv firme / PU", 50, true),
				new FiskalSerFieldInfo(ContractStartDate, "Početak ugovora o održavanju", 10, true),
				new FiskalSerFieldInfo(ContractEndDate, "Istek ugovora o održavanju", 10, false),
				new FiskalSerFieldInfo(ReregistrationDate, "Datum reregistracije", 10, false),
				new FiskalSerFieldInfo(ReregistrationType, "Tip reregistracije", 1, false),
			};
		}
	}

	/// <summary>
	/// Immutable description of one export field; every value is set in the constructor.
	/// </summary>
	public class FiskalSerFieldInfo
	{
		private readonly string mKey;
		private readonly string mDisplayName;
		private readonly int mWidth;
		private readonly bool mIsRequired;

		public FiskalSerFieldInfo(string key, string displayName, int width, bool isRequired)
		{
			mKey = key;
			mDisplayName = displayName;
			mWidth = width;
			mIsRequired = isRequired;
		}

		public string Key
		{
			get { return mKey; }
		}

		public string DisplayName
		{
			get { return mDisplayName; }
		}

		public int Width
		{
			get { return mWidth; }
		}

		public bool IsRequired
		{
			get { return mIsRequired; }
		}
	}
}
