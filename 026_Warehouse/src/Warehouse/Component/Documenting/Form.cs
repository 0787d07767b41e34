using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Geometry;
using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A printable form: its sections one under another, split into pages of PageWidth x
	/// PageHeight inside the margins, with the page header and footer on every page. An object
	/// never straddles two pages, and a page-break section starts a new one.
	/// </summary>
	public partial class Form : FormDrawableContainer, IDisposable
	{
		public const string CurrentPageField = "%CurrentPage%";
		public const string TotalPagesField = "%TotalPages%";

		private readonly List<int> pageStarts = new List<int> ();
		private BindableFieldsContainer bindableFields;

		public string FormName { get; set; }

		/// <summary>The document the form shows, when its fields were read from one.</summary>
		public object SourceObject => bindableFields?.Source;
		public float PageWidth { get; set; }
		public float PageHeight { get; set; }
		public MarginsI PageMargins { get; set; } = new MarginsI ();

		/// <summary>The margins the printer needs; when set they are used instead of PageMargins.</summary>
		public MarginsI PrinterMargins { get; set; }

		/// <summary>How the form's pages lie on the paper.</summary>
		public PaperOrientation PaperOrientation { get; set; }

		public Section PageHeader { get; set; }
		public Section PageFooter { get; set; }

		public List<FormAttachment> Attachments { get; } = new List<FormAttachment> ();

		public Form ()
		{
		}

		/// <summary>The form of a template's Form element, its objects showing the given fields.</summary>
		public Form (XElement root, BindableFieldsContainer fields) : base (root, fields)
		{
			bindableFields = fields;
			FormName = (string) root.Attribute ("formName");
			PageHeader = Children.OfType<Section> ().FirstOrDefault (s => s.SectionType == Section.Appearance.AsPageHeader);
			PageFooter = Children.OfType<Section> ().FirstOrDefault (s => s.SectionType == Section.Appearance.AsPageFooter);
			Children.Remove (PageHeader);
			Children.Remove (PageFooter);
		}

		/// <summary>Whether the form has been laid out on its pages since it last changed.</summary>
		public bool IsAllocated => allocated;

		private MarginsI Margins => PrinterMargins ?? PageMargins;

		private double HeaderHeight => PageHeader?.ActualSize.Height ?? 0;

		private double FooterHeight => PageFooter?.ActualSize.Height ?? 0;

		/// <summary>Lays the form out on its pages, if it isn't already, and returns how many pages it takes.</summary>
		public int GetPageRows ()
		{
			if (calculated && allocated)
				return pageStarts.Count;

			double width = PageWidth - Margins.Horizontal;
			PageHeader?.CalculateSize (width, 0);
			PageFooter?.CalculateSize (width, 0);
			double room = PageHeight - Margins.Vertical - HeaderHeight - FooterHeight;
			reAllocating = true;
			CalculateSize (width, room);
			reAllocating = false;
			pageStarts.Clear ();
			pageStarts.Add (0);
			double used = 0;
			FormDrawableObject [] children = DrawableChildren.ToArray ();
			for (int i = 0; i < children.Length; i++) {
				bool pageBreak = i > 0 && children [i - 1] is Section section && section.SectionType == Section.Appearance.PageBreak;
				double height = children [i].ActualSize.Height;
				if (used > 0 && (pageBreak || used + height > room)) {
					pageStarts.Add (i);
					used = 0;
				}
				used += height;
			}
			return pageStarts.Count;
		}

		/// <summary>Draws one page with its top left corner at start. AllocatedSize then holds the whole body's size.</summary>
		public void Draw (int pageIndex, PointD start)
		{
			int pages = GetPageRows ();
			if (pageIndex < 0 || pageIndex >= pages)
				return;

			if (bindableFields != null) {
				bindableFields [CurrentPageField] = pageIndex + 1;
				bindableFields [TotalPagesField] = pages;
			}
			FormDrawableObject [] children = DrawableChildren.ToArray ();
			int end = pageIndex + 1 < pages ? pageStarts [pageIndex + 1] : children.Length;
			PointD point = new PointD (start.X + Margins.Left, start.Y + Margins.Top);
			drawingPage = pageIndex;
			drawingOrigin = point;
			DrawLocation = new PointD ();
			Distribution.LowerRow = pages - 1;
			PageHeader?.Draw (point);
			point.Y += HeaderHeight;
			for (int i = pageStarts [pageIndex]; i < end; i++) {
				children [i].Draw (point);
				point.Y += children [i].ActualSize.Height;
			}
			point.Y = start.Y + PageHeight - Margins.Bottom - FooterHeight;
			PageFooter?.Draw (point);
		}

		/// <summary>Empties the form of its objects and attachments, so that it can be filled anew.</summary>
		public void Cleanup ()
		{
			Children.Clear ();
			Attachments.Clear ();
		}

		public void Dispose ()
		{
			Cleanup ();
			IsDisposed = true;
		}

		protected override void DrawContent (PointD start)
		{
			Draw (0, start);
		}

		public override object Clone ()
		{
			Form clone = (Form) CloneInto (new Form ());
			clone.bindableFields = bindableFields;
			clone.FormName = FormName;
			clone.PageWidth = PageWidth;
			clone.PageHeight = PageHeight;
			clone.PageMargins = PageMargins;
			clone.PaperOrientation = PaperOrientation;
			clone.PrinterMargins = PrinterMargins;
			clone.PageHeader = (Section) PageHeader?.Clone ();
			clone.PageFooter = (Section) PageFooter?.Clone ();
			clone.Attachments.AddRange (Attachments);
			return clone;
		}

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
}
