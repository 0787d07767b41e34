/*
 * A time-of-day editor built from two value panels: hours (step 1, range 0 to 24) and minutes
 * (step 5, range 0 to 60, at least two digits). Value joins them into a TimeSpan and splits one
 * back into them. When the minutes panel passes its upper or lower limit, the hours panel is
 * increased or decreased. While that happens, the disableOverlap flag blocks Changed. The hours
 * panel's own limit events are passed on as Overlapped and Underlapped.
 */
using System;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Widgets
{
    [System.ComponentModel.ToolboxItem(true)]
    public class PanelTime : HBox
    {
        #region Events

        public event EventHandler Overlapped;
        public event EventHandler Underlapped;
        public event EventHandler Changed;
        #endregion

        #region Members
        /// <summary>
        /// True only while a minutes overflow is adjusting the hours, so RaiseChanged stays silent
        /// during that step.
        /// </summary>
        private bool disableOverlap;
        private readonly PanelValue hoursPanelValue = new PanelValue
        {
            Step = 1,
            UpperLimit = 24,
            LowerLimit = 0,
            RepeatRate = 200
        };
        private readonly PanelValue minuesPanelValue = new PanelValue
        {
            Step = 5,
            UpperLimit = 60,
            LowerLimit = 0,
            RepeatRate = 200,
            MinDigits = 2
        };
        #endregion

        #region Construction
        public PanelTime()
        {
            SetDrawingItems();
        }
        #endregion

        #region Properties
        public TimeSpan Value
        {
            get
            {
                // Both panel values are truncated to whole numbers; hours 2 and minutes 30 give
                // 02:30:00.
                var hours = (int)hoursPanelValue.Value;
                var min = (int)minuesPanelValue.Value;
                return new TimeSpan(hours, min, 0);
            }
            set
            {
                // TimeSpan.Hours is only the hour part, so one day and three hours sets the hours
                // panel to 3.
                hoursPanelValue.Value = value.Hours;
                minuesPanelValue.Value = value.Minutes;
            }
        }
        public double MinutesStep
        {
            get { return minuesPanelValue.Step; }
            set { minuesPanelValue.Step = value; }
        }
        #endregion

        #region Private methods
        private void SetDrawingItems()
        {
            var hBox = new HBox
            {
                Spacing = 4
            };
            hBox.PackStart(hoursPanelValue, false, true, 0);
            hBox.PackStart(new Gtk.Label("hh"), false, true, 0);
            hBox.PackStart(minuesPanelValue, false, true, 0);
            hBox.ShowAll();
            PackStart(hBox, false, true, 0);
            hoursPanelValue.Overlapped += delegate
            {
                if (Overlapped != null)
                    Overlapped(this, EventArgs.Empty);
            };
            hoursPanelValue.Underlapped += LowerLimitOverlapped;
            hoursPanelValue.Changed += RaiseChanged;
            // Minutes passing the top add an hour, and passing the bottom take one away; both use
            // the disableOverlap flag.
            minuesPanelValue.Overlapped += UpperLimitOverlapped;
            minuesPanelValue.Underlapped += delegate
                                            {
                                                disableOverlap = true;
                                                hoursPanelValue.Decrease();
                                                disableOverlap = false;
                                            };
            minuesPanelValue.Changed += RaiseChanged;
        }
        private void RaiseChanged(object sender, EventArgs e)
        {
            // Changed from either panel is passed on unless disableOverlap is set.
            if (Changed != null && !disableOverlap)
                Changed(this, e);
        }
        private void LowerLimitOverlapped(object sender, EventArgs e)
        {
            if (Underlapped != null)
                Underlapped(this, EventArgs.Empty);
        }
        private void UpperLimitOverlapped(object sender, EventArgs e)
        {
            disableOverlap = true;
            hoursPanelValue.Increase();
            disableOverlap = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// With skipNulls, both panels must be valid. Otherwise one valid panel is enough. For
        /// example, a valid hours panel and an invalid minutes panel return false with skipNulls
        /// and true without it.
        /// </summary>
        public bool Validate(bool selectErrors, bool skipNulls)
        {
            var valueValid = hoursPanelValue.Validate(selectErrors);
            var totalValid = minuesPanelValue.Validate(selectErrors);
            if (skipNulls)
            {
                if (!(valueValid && totalValid)) return false;
            }
            else if (!(valueValid || totalValid)) return false;
            return true;
        }
        #endregion
    }
}
