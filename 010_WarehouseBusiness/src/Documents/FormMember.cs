using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Warehouse.Business.Documents
{
	/// <summary>A document's member mapped to a form field ([FormMemberMapping]): the field, what it holds and its value.</summary>
	public class FormMember
	{
		private readonly PropertyInfo property;
		private readonly FieldInfo fieldInfo;

		public FormMember (MemberInfo member, FormMemberMappingAttribute mapping)
		{
			property = member as PropertyInfo;
			fieldInfo = member as FieldInfo;
			ReportField = mapping.ReportField;
			Type = mapping.Type;
		}

		public string ReportField { get; }

		public FormMemberType Type { get; }

		/// <summary>Whether the value is worked out anew from other members (a read-only property) rather than kept.</summary>
		public bool IsDynamic => property != null && !property.CanWrite;

		public bool IsStatic => property != null ? property.GetGetMethod (true).IsStatic : fieldInfo.IsStatic;

		/// <summary>The member's value in the document; null for a static member.</summary>
		public object GetValue (object document)
		{
			return property != null ? property.GetValue (document, null) : fieldInfo.GetValue (document);
		}
	}

	/// <summary>The mapped members of a document type, by the properties and the form fields they feed.</summary>
	public class FormMembers
	{
		private static readonly Dictionary<Type, FormMembers> instances = new Dictionary<Type, FormMembers> ();

		private readonly Dictionary<PropertyInfo, FormMember> properties = new Dictionary<PropertyInfo, FormMember> ();

		public Dictionary<string, FormMember> ByField { get; } = new Dictionary<string, FormMember> ();

		private FormMembers (Type type)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			foreach (MemberInfo member in type.GetMembers (flags).Where (m => m is PropertyInfo || m is FieldInfo))
				foreach (FormMemberMappingAttribute mapping in Attribute.GetCustomAttributes (member, typeof (FormMemberMappingAttribute), true)) {
					var formMember = new FormMember (member, mapping);
					ByField [mapping.ReportField] = formMember;
					if (member is PropertyInfo property)
						properties [property] = formMember;
				}
		}

		public static FormMembers GetInstance (Type type)
		{
			lock (instances) {
				if (!instances.TryGetValue (type, out FormMembers members))
					instances [type] = members = new FormMembers (type);
				return members;
			}
		}
	}
}
