using System;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Widgets
{
    /// <summary>
    /// A date typed in the interface language's short date beside a <see cref="PanelTime"/> for the
    /// hours and minutes; Value joins the two.
    /// </summary>
    public class PanelDateTime : HBox
    {
        public event EventHandler Changed;

        private readonly Entry dateEntry = new Entry { WidthChars = 10 };
        private readonly PanelTime timePanel = new PanelTime();

        public PanelDateTime()
        {
            Spacing = 4;
            PackStart(dateEntry, false, true, 0);
            PackStart(timePanel, false, true, 0);
            dateEntry.Changed += RaiseChanged;
            timePanel.Changed += RaiseChanged;
            dateEntry.Show();
            timePanel.Show();
        }

        public DateTime Value
        {
            get { return BusinessDomain.GetDateValue(dateEntry.Text) + timePanel.Value; }
            set
            {
                dateEntry.Text = BusinessDomain.GetFormattedDate(value);
                timePanel.Value = value.TimeOfDay;
            }
        }

        /// <summary>True when the date is a date and the time is valid; with selectErrors the bad date is selected.</summary>
        public bool Validate(bool selectErrors, bool skipNulls)
        {
            bool dateValid = BusinessDomain.GetDateValue(dateEntry.Text) != DateTime.MinValue;
            if (!dateValid && selectErrors)
                dateEntry.SelectRegion(0, -1);
            return dateValid && timePanel.Validate(selectErrors, skipNulls);
        }

        private void RaiseChanged(object sender, EventArgs e)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
