using System;
using Warehouse.Business;

namespace Warehouse.Component
{
    /// <summary>
    /// A DebounceHelper whose action runs on the Gtk main loop, so it may touch widgets.
    /// </summary>
    public class GtkDebounceHelper : DebounceHelper
    {
        private uint sourceId;

        public GtkDebounceHelper (Action action, double debounceTimeMs) : base (action, debounceTimeMs)
        {
        }

        protected override void Schedule (double waitMs, Action elapsed)
        {
            Unschedule ();
            sourceId = GLib.Timeout.Add ((uint) waitMs, () => {
                sourceId = 0;
                elapsed ();
                return false;
            });
        }

        protected override void Unschedule ()
        {
            if (sourceId != 0)
                GLib.Source.Remove (sourceId);
            sourceId = 0;
        }
    }
}
