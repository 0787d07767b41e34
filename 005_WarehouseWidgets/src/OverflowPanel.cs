/*
 * Wraps added widgets into horizontal rows stacked top to bottom. AddItem and Clear only mark the
 * panel dirty and queue a resize. Packing happens when a size is allocated, through Relayout,
 * which empties every row and refills rows from the item list, wrapping before an item would reach
 * the allocated width. Inside a Viewport in a ScrolledWindow all rows are kept and the panel
 * requests their total height; otherwise rows that reach the allocated height are dropped.
 */
using System.Collections.Generic;
using Gtk;
using Gdk;

namespace Warehouse.Widgets
{
	public class OverflowPanel: VBox
	{
		int hspacing;
		int vspacing;
		bool relayout;
		bool isScrolled;
		bool dirty;
		List<Widget> items = new List<Widget> ();
		List<HBox> boxes = new List<HBox> ();
		int lastw = -1;
		int lasth = -1;

		public OverflowPanel ()
		{
			HSpace = 2;
			VSpace = 2;
		}

		public int HSpace {
			get { return hspacing; }
			set { hspacing = value; }
		}

		public int VSpace {
			get { return vspacing; }
			// Row gap is also the VBox spacing between the packed rows.
			set { vspacing = value; Spacing = value; }
		}

		public void AddItem (Widget item)
		{
			items.Add (item);
			dirty = true;
			QueueResize ();
		}
		
		public void Clear ()
		{
			items.Clear ();
			dirty = true;
			QueueResize ();
		}
		
		protected override void OnStyleSet (Style previous_style)
		{
			QueueResize ();
			base.OnStyleSet (previous_style);
		}
		
		protected override void OnSizeAllocated (Rectangle allocation)
		{
			base.OnSizeAllocated (allocation);
			// Repacking is skipped when the size is unchanged and no item was added or cleared.
			if (allocation.Width == lastw && allocation.Height == lasth && !dirty)
				return;
				
			Relayout (allocation);
			
			lastw = allocation.Width;
			lasth = allocation.Height;
			dirty = false;
		}
		
		protected override void OnSizeRequested (ref Requisition requisition)
		{
			base.OnSizeRequested (ref requisition);
			// Overrides the size the base VBox computed from the packed rows.
			requisition.Width = -1;
			requisition.Height = -1;
		}
		
		void ClearBoxes ()
		{
			for (int n = boxes.Count - 1; n >= 0; n--) {
				HBox box = boxes[n];
				ClearBox (box);
				base.Remove (box);
				boxes.RemoveAt (n);
			}
		}
		
		void ClearBox (HBox box)
		{
			for (int n = box.Children.Length - 1; n >= 0; n--) {
				// Detaches items so they can be packed into a fresh row box later.
				box.Remove (box.Children [n]);
			}
		}
		
		void Relayout (Rectangle allocation)
		{
			if (relayout && !dirty) {
				relayout = false;
				return;
			}
			
			int cw = 0;
			int ch = 0;
			int rh = 0;
			HBox box = null;

			bool isScrolled = Parent is Viewport && Parent.Parent is ScrolledWindow;
			bool hasVScroll = false;
			bool hasHScroll = false;
			
			if (isScrolled) {
				ScrolledWindow sw = (ScrolledWindow)Parent.Parent;
				hasVScroll = sw.VScrollbar.Visible;
				hasHScroll = sw.HscrollbarPolicy != PolicyType.Never;
			}
			
			// When the vertical scrollbar appears at an unchanged width, the flag makes the next
			// non-dirty Relayout return early once.
			if (isScrolled && lastw == allocation.Width && !this.isScrolled)  {
				if (hasVScroll)
					relayout = true;
			}
			this.isScrolled = hasVScroll;
			
			if (isScrolled && lastw == allocation.Width && !dirty)
				return;

			ClearBoxes ();
				
			int bw = 0;

			for (int n=0; n<items.Count; n++)
			{
				Widget wi = items[n];

				if (box == null) {
					box = new HBox ();
					box.Spacing = hspacing;
					box.Show ();
				}
				
				Requisition req = wi.SizeRequest ();
				if (req.Height > rh)
					rh = req.Height;
					
				// Example: width 100, spacing 2, items 60 and 50: the first gives cw 62; 62+50+2
				// is 114, so the second wraps.
				if (cw + req.Width + hspacing < allocation.Width) {
					cw += (req.Width + hspacing);
					wi.Show ();
					box.PackStart (wi, false, true, 0);
				}
				else {
					// An item wider than the allocation still gets its own row; n++ cancels the
					// later n-- so it is not retried.
					if (box.Children.Length == 0) {
						cw += (req.Width + hspacing);
						wi.Show ();
						box.PackStart (wi, false, true, 0);
						n++;
					}

					if (!isScrolled && ch + rh + vspacing >= allocation.Height) {
						ClearBox (box);
						box = null;
						break;
					}

					ch += rh + vspacing;
					PackStart (box, false, true, 0);
					boxes.Add (box);
					if (cw > bw)
						bw = cw;

					box = null;
					cw = 0;
					rh = 0;
					// Revisits the item that did not fit, now on an empty row.
					n--;
				}
			}
			if (box != null && rh != 0) {
				if (ch + rh + vspacing >= allocation.Height && !isScrolled) {
					ClearBox (box);
				}
				else if (box.Children.Length > 0) {
					ch += rh + vspacing;
					PackStart (box, false, true, 0);
					boxes.Add (box);
					if (cw > bw)
						bw = cw;
				}
			}
			
			if (isScrolled)
				HeightRequest = ch;
				
			if (hasHScroll)
				WidthRequest = bw;
		}
	}
}
