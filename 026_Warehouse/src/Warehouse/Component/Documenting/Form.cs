using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A printable form: its objects one under another, split into pages of PageWidth x PageHeight
	/// inside the margins. An object never straddles two pages.
	/// </summary>
	public class Form : FormDrawableContainer
	{
		private readonly List<int> pageStarts = new List<int> ();

		public float PageWidth { get; set; }
		public float PageHeight { get; set; }
		public MarginsI PageMargins { get; set; } = new MarginsI ();

		/// <summary>The margins the printer needs; when set they are used instead of PageMargins.</summary>
		public MarginsI PrinterMargins { get; set; }

		public List<FormAttachment> Attachments { get; } = new List<FormAttachment> ();

		private MarginsI Margins => PrinterMargins ?? PageMargins;

		/// <summary>Lays the form out on its pages, if it isn't already, and returns how many pages it takes.</summary>
		public int GetPageRows ()
		{
			if (calculated && allocated)
				return pageStarts.Count;

			CalculateSize (PageWidth - Margins.Horizontal, PageHeight - Margins.Vertical);
			pageStarts.Clear ();
			pageStarts.Add (0);
			double room = PageHeight - Margins.Vertical, used = 0;
			FormDrawableObject [] children = DrawableChildren.ToArray ();
			for (int i = 0; i < children.Length; i++) {
				double height = children [i].ActualSize.Height;
				if (used > 0 && used + height > room) {
					pageStarts.Add (i);
					used = 0;
				}
				used += height;
			}
			return pageStarts.Count;
		}

		/// <summary>Draws one page with its top left corner at start. AllocatedSize then holds the whole form's size.</summary>
		public void Draw (int pageIndex, PointD start)
		{
			int pages = GetPageRows ();
			if (pageIndex < 0 || pageIndex >= pages)
				return;

			FormDrawableObject [] children = DrawableChildren.ToArray ();
			int end = pageIndex + 1 < pages ? pageStarts [pageIndex + 1] : children.Length;
			PointD point = new PointD (start.X + Margins.Left, start.Y + Margins.Top);
			for (int i = pageStarts [pageIndex]; i < end; i++) {
				children [i].Draw (point);
				point.Y += children [i].ActualSize.Height;
			}
		}

		public override void Draw (PointD start)
		{
			Draw (0, start);
		}

		public override object Clone ()
		{
			Form clone = new Form {
				PageWidth = PageWidth,
				PageHeight = PageHeight,
				PageMargins = PageMargins,
				PrinterMargins = PrinterMargins,
				Style = Style.Clone (),
				ChildDistribution = ChildDistribution
			};
			clone.Attachments.AddRange (Attachments);
			foreach (FormObject child in Children)
				clone.Add ((FormObject) child.Clone ());
			return clone;
		}
	}
}
