using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Warehouse.Business.Licensing
{
	/// <summary>
	/// An installed licence ("contract"), as a signed licence file holds it: UTF-16 XML for the
	/// older keys, UTF-8 JSON for the newer ones.
	/// </summary>
	public class License
	{
		public string Code { get; set; }

		public string Type { get; set; }

		public string Product { get; set; }

		public string User { get; set; }

		public string Company { get; set; }

		public string Distributer { get; set; }

		public DateTime? IssuedDate { get; set; }

		public DateTime? ValidFrom { get; set; }

		public DateTime? ValidUntil { get; set; }

		public DateTime? UpdatesUntil { get; set; }

		/// <summary>The code the licence is bound to, a machine code ("3…") for a hardware challenge.</summary>
		public string ChallengeCode { get; set; }

		public ChallengeCodeType ChallengeCodeType { get; set; }

		public LicenseStatus Status { get; set; }

		/// <summary>The file the licence was read from.</summary>
		[XmlIgnore, JsonIgnore]
		public string FileName { get; set; }

		/// <summary>The licence file's bytes as they were read.</summary>
		[XmlIgnore, JsonIgnore]
		public byte[] Serialized { get; set; }
	}
}
