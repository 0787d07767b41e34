/*
 * Describes configurable CRM activity types and the fields each one carries, and turns stored
 * dropdown keys back into display text. A CrmActivityTypeDefinition owns a list of
 * CrmActivityFieldDefinition objects. Dropdown options are kept as strings of the form key|value,
 * which ParseDropdownEntry splits and ResolveDropdownDisplayText searches to show the text for a
 * stored key.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.AdvancedOperations.Business.CRM
{
	public class CrmActivityFieldDefinition
	{
		/// <summary>
		/// Each new instance gets a fresh id, and the setter lets a previously stored id replace
		/// it.
		/// </summary>
		private Guid mId = Guid.NewGuid();
		private string mLabel;
		private CrmFieldType mFieldType;
		private int mSortOrder;
		private bool mIsRequired;
		private string mDefaultValue;
		/// <summary>
		/// Raw option strings, each either key|value or a bare text that serves as both key and
		/// value; the array may be null.
		/// </summary>
		private string[] mDropdownValues;
		private CrmTargetEntity mTargetEntity;
		private CrmItemDetailFields mItemDetailFields;
		private string mTargetPropertyKey;
		private string mLinkedToField;
		private string mGroupLabel;

		public CrmActivityFieldDefinition()
		{

		}

		public Guid Id
		{
			get { return mId; }
			set { mId = value; }
		}

		public string Label
		{
			get { return mLabel; }
			set { mLabel = value; }
		}

		public CrmFieldType FieldType
		{
			get { return mFieldType; }
			set { mFieldType = value; }
		}

		public int SortOrder
		{
			get { return mSortOrder; }
			set { mSortOrder = value; }
		}

		public bool IsRequired
		{
			get { return mIsRequired; }
			set { mIsRequired = value; }
		}

		public string DefaultValue
		{
			get { return mDefaultValue; }
			set { mDefaultValue = value; }
		}

		public string[] DropdownValues
		{
			get { return mDropdownValues; }
			set { mDropdownValues = value; }
		}

		public CrmTargetEntity TargetEntity
		{
			get { return mTargetEntity; }
			set { mTargetEntity = value; }
		}

		public string TargetPropertyKey
		{
			get { return mTargetPropertyKey; }
			set { mTargetPropertyKey = value; }
		}

		public string LinkedToField
		{
			get { return mLinkedToField; }
			set { mLinkedToField = value; }
		}

		public string GroupLabel
		{
			get { return mGroupLabel; }
			set { mGroupLabel = value; }
		}

		public CrmItemDetailFields ItemDetailFields
		{
			get { return mItemDetailFields; }
			set { mItemDetailFields = value; }
		}

		public const char DropdownKeyValueSeparator = '|';

		/// <summary>
		/// Splits at the first separator only and trims both halves. So " 01 | Visit " gives ("01",
		/// "Visit") and "a|b|c" gives ("a", "b|c"). "Visit", which has no separator, comes back
		/// untrimmed as ("Visit", "Visit"). Null or empty input yields two empty strings.
		/// </summary>
		public static (string Key, string Value) ParseDropdownEntry(string entry)
		{
			if (string.IsNullOrEmpty(entry))
				return (string.Empty, string.Empty);

			int separatorIndex = entry.IndexOf(DropdownKeyValueSeparator);

			if (separatorIndex < 0)
				return (entry, entry);

			string key = entry.Substring(0, separatorIndex).Trim();
			string value = entry.Substring(separatorIndex + 1).Trim();

			return (key, value);
		}

		/// <summary>
		/// Scans DropdownValues in order and returns the value of the first entry whose parsed key
		/// equals storedKey exactly, with case counting. With no list, an empty key or no match, it
		/// returns the stored key itself, so unknown keys still display something.
		/// </summary>
		public string ResolveDropdownDisplayText(string storedKey)
		{
			if (DropdownValues == null || string.IsNullOrEmpty(storedKey))
				return storedKey;

			foreach (string entry in DropdownValues)
			{
				var (key, value) = ParseDropdownEntry(entry);
				if (key == storedKey)
					return value;
			}

			return storedKey;
		}
	}

	public class CrmActivityTypeDefinition
	{
		private Guid mId;
		private string mName;
		private string mDescription;
		private int mSortOrder;
		private bool mIsActive;
		private bool mRequirePartner;
		private List<CrmActivityFieldDefinition> mFields;

		/// <summary>
		/// New types start active with an empty field list and a fresh id; values read from storage
		/// overwrite these defaults.
		/// </summary>
		public CrmActivityTypeDefinition()
		{
			this.Id = Guid.NewGuid();
			this.IsActive = true;
			this.Fields = new List<CrmActivityFieldDefinition>();
		}

		public Guid Id
		{
			get { return mId; }
			set { mId = value; }
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		public int SortOrder
		{
			get { return mSortOrder; }
			set { mSortOrder = value; }
		}

		public bool IsActive
		{
			get { return mIsActive; }
			set { mIsActive = value; }
		}

		public bool RequirePartner
		{
			get { return mRequirePartner; }
			set { mRequirePartner = value; }
		}

		public List<CrmActivityFieldDefinition> Fields
		{
			get { return mFields; }
			set { mFields = value; }
		}
	}

}
