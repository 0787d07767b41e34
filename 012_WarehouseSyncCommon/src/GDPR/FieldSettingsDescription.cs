/*
 * Holds the encryption settings for one field, read from JSON with the field written by name.
 * Replicate copies one configured field onto its related columns. Clone is a shallow
 * MemberwiseClone, so every copy shares the same IV and Key arrays.
 */
using System;
using Newtonsoft.Json;
using Warehouse.Data;

namespace Warehouse.Sync.Common.GDPR
{
	public class FieldSettingsDescription : ICloneable
	{
		public const string ENCRYPTED_VALUE_PREFIX = "\xA0#";

		private DbField field;
		private string algorithm;
		private byte[] iv;
		private byte[] key;

		public FieldSettingsDescription()
		{
		}

		[JsonConverter(typeof(DbFieldByNameJsonConverter))]
		public DbField Field { get => field; set => field = value; }

		public string Algorithm { get => algorithm; set => algorithm = value; }

		public byte[] IV { get => iv; set => iv = value; }

		public byte[] Key { get => key; set => key = value; }

		/// <summary>
		/// The first copy keeps this Field, and each further copy gets one of otherFields.
		/// </summary>
		public FieldSettingsDescription[] Replicate(params DataField[] otherFields)
		{
			var result = new System.Collections.Generic.List<FieldSettingsDescription>
			{
				(FieldSettingsDescription)this.Clone()
			};

			foreach (var dataField in otherFields)
			{
				var clone = (FieldSettingsDescription)this.Clone();
				clone.Field = (DbField)dataField;
				result.Add(clone);
			}

			return result.ToArray();
		}

		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
