using System;
using System.Xml.Linq;

namespace Warehouse.Component.Documenting
{
	public abstract partial class FormDrawableObject
	{
		/// <summary>
		/// The template element of the object, as its constructor from an element reads it: named after
		/// its kind (the nearest type of this namespace, so a designer's own item writes as the object it
		/// stands for), with its style attribute.
		/// </summary>
		public virtual XElement GetXmlElement ()
		{
			Type type = GetType ();
			while (type.Namespace != typeof (FormObject).Namespace)
				type = type.BaseType;
			var element = new XElement (type.Name);
			string style = Style.ToString ();
			if (style.Length > 0)
				element.SetAttributeValue ("style", style);
			return element;
		}
	}

	public abstract partial class FormDrawableContainer
	{
		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			foreach (FormDrawableObject child in DrawableChildren)
				element.Add (child.GetXmlElement ());
			return element;
		}
	}

	public partial class Form
	{
		/// <summary>The form's template: its name, then the page header, the body and the page footer.</summary>
		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			element.SetAttributeValue ("formName", FormName);
			if (PageHeader != null)
				element.AddFirst (PageHeader.GetXmlElement ());
			if (PageFooter != null)
				element.Add (PageFooter.GetXmlElement ());
			return element;
		}
	}

	public partial class Section
	{
		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			if (SectionType != Appearance.Standart)
				element.SetAttributeValue ("type", SectionType.ToString ().Replace ("AsPage", "Page"));
			return element;
		}
	}

	public partial class TextBox
	{
		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			if (Text.Length > 0)
				element.SetAttributeValue ("text", Text);
			element.SetAttributeValue ("sourceField", SourceField);
			element.SetAttributeValue ("sourceFormat", SourceFormat);
			string font = Font.ToString ();
			if (font.Length > 0)
				element.SetAttributeValue ("font", font);
			return element;
		}
	}

	public partial class Table
	{
		/// <summary>The table's source and style; its rows come from the source's values, so they are not written.</summary>
		public override XElement GetXmlElement ()
		{
			XElement element = new XElement ("Table", new XAttribute ("sourceTable", SourceTable ?? string.Empty));
			string style = Style.ToString ();
			if (style.Length > 0)
				element.SetAttributeValue ("style", style);
			return element;
		}
	}
}
