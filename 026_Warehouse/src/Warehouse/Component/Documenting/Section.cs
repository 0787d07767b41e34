using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Component.Printing;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A part of a form: its body, the header or footer repeated on every page, or a page break.
	/// </summary>
	public partial class Section : FormDrawableContainer
	{
		public enum Appearance
		{
			Standart,
			AsPageHeader,
			AsPageFooter,
			AsPageOverlay,
			PageBreak
		}

		public Appearance SectionType { get; set; }

		public Section ()
		{
		}

		/// <summary>The template's type attribute names the kind: PageHeader, PageFooter, PageOverlay, PageBreak.</summary>
		public Section (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
			string type = (string) element.Attribute ("type");
			if (type != null && (Enum.TryParse ("As" + type, true, out Appearance appearance) || Enum.TryParse (type, true, out appearance)))
				SectionType = appearance;
		}

		public override object Clone ()
		{
			Section clone = (Section) CloneInto (new Section ());
			clone.SectionType = SectionType;
			return clone;
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			if (SectionType != Appearance.Standart)
				element.SetAttributeValue ("type", SectionType.ToString ().Replace ("AsPage", "Page"));
			return element;
		}

		/// <summary>The form the section is the page header or footer of, or a part of.</summary>
		public Form ParentForm => Parent as Form;
	}
}
