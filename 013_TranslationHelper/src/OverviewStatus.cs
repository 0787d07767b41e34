/*
 * Draws a thin overview strip for a list of MessageValue items. Each item owns an equal vertical
 * slice, painted yellow for a warning and red for an error. Setting DataSource wraps the list in a
 * BindingList whose ListChanged event requests a repaint. MessageValue raises PropertyChanged, so
 * BindingList also reports item edits, and changing a translation recolors its slice. TopOffset
 * and BottomOffset shrink the drawn area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace TranslationHelper
{
    public class OverviewStatus: Control
    {
        private IList<MessageValue> dataSource;
        /// <summary>
        /// Wrapper over dataSource. Changes made directly to the underlying list, rather than
        /// through this wrapper, raise no event.
        /// </summary>
        private BindingList<MessageValue> source;
        private int topOffset;
        private int bottomOffset;
        private IContainer components;

        public IList<MessageValue> DataSource
        {
            get 
            { 
                return this.dataSource; 
            }
            set
            {
                dataSource = value;

                // The handler is detached from the previous wrapper first, so an old list can no
                // longer trigger repaints.
                if (source != null)
                {
                    source.ListChanged -= source_ListChanged;
                }

                if (value == null)
                {
                    source = null;
                    return;
                }

                source = new BindingList<MessageValue>(value);
                source.ListChanged += new ListChangedEventHandler(source_ListChanged); 
                this.Invalidate();
            }
        }

        /// <summary>
        /// Pixels left empty above the strip; changing this or BottomOffset does not repaint by
        /// itself.
        /// </summary>
        [DefaultValue(0)]
        [Category("Layout")]
        public int TopOffset
        {
            get { return topOffset; }
            set { topOffset = value; }
        }

        [DefaultValue(0)]
        [Category("Layout")]
        public int BottomOffset
        {
            get { return bottomOffset; }
            set { bottomOffset = value; }
        }

        public OverviewStatus()
        {
            InitializeComponent();
        }

        void source_ListChanged(object sender, ListChangedEventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // In the designer only an outline of the drawable area is shown.
            if (this.DesignMode)
            {
                pe.Graphics.DrawRectangle(Pens.Black, 0, topOffset, Size.Width - 1, Size.Height - 1 - topOffset - bottomOffset);                
            }
            else if (source != null && source.Count > 0)
            {
                // Each item gets an equal fractional share of the usable height; with Height 101,
                // no offsets and 50 items, every slice is 2 pixels, so item 3 spans y 6 to 8.
                double height = (double)(Size.Height - 1 - topOffset - bottomOffset) / source.Count;
                int width = Size.Width - 1;

                using (Brush brush = new SolidBrush(Color.Yellow))
                {
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (source[i].WarningStatus == MessageWarningLevel.Warning)
                        {
                            int y = (int)Math.Round((topOffset + i * height));
                            // Both slice edges are rounded from the fractional position so that
                            // neighbouring slices tile without gaps. A slice that rounds to zero
                            // height, which happens when there are more items than pixels, is
                            // still drawn 1 pixel high.
                            int h = Math.Max((int)Math.Round(topOffset + (i + 1) * height) - y, 1);
                            pe.Graphics.FillRectangle(brush, 0, y, width, h);
                        }
                    }
                }

                // Errors are painted after warnings, so red covers yellow wherever rounded slices
                // share pixels.
                using (Brush brush = new SolidBrush(Color.Red))
                {
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (source[i].WarningStatus == MessageWarningLevel.Error)
                        {
                            int y = (int)Math.Round((topOffset + i * height));
                            int h = Math.Max((int)Math.Round(topOffset + (i + 1) * height) - y, 1);
                            pe.Graphics.FillRectangle(brush, 0, y, width, h);
                        }
                    }
                }
            }

            base.OnPaint(pe);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Slice positions depend on the control's size, so any resize redraws the whole strip.
            this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the container created in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
