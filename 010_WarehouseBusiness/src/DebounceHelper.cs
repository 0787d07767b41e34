using System;
using System.Threading;

namespace Warehouse.Business
{
    /// <summary>
    /// Runs an action once, a given time (in milliseconds) after the last of a burst of signals:
    /// each Signal starts the wait again. This one runs the action on a pool thread; the Gtk one
    /// (Warehouse.Component.GtkDebounceHelper) on the Gtk main loop.
    /// </summary>
    public class DebounceHelper : IDisposable
    {
        private readonly Action action;
        private readonly object sync = new object ();
        private Timer timer;
        private double? nextWait;
        private int generation;
        private bool running;

        public DebounceHelper (Action action, double debounceTimeMs)
        {
            this.action = action;
            Wait = debounceTimeMs;
        }

        /// <summary>The wait, in milliseconds, from the last signal to the action.</summary>
        public double Wait { get; set; }

        /// <summary>Whether a signal waits for its action.</summary>
        public bool IsRunning
        {
            get { lock (sync) return running; }
        }

        /// <summary>The wait of the next signal only; later ones wait Wait again.</summary>
        public void SetNextWait (double debounceTimeMs)
        {
            lock (sync)
                nextWait = debounceTimeMs;
        }

        public void Signal ()
        {
            int current;
            double wait;
            lock (sync) {
                running = true;
                current = ++generation;
                wait = nextWait ?? Wait;
                nextWait = null;
            }
            Schedule (Math.Max (0, wait), () => Elapsed (current));
        }

        public void Stop ()
        {
            lock (sync) {
                running = false;
                generation++;
            }
            Unschedule ();
        }

        /// <summary>Runs the action now, and drops a signal that waits.</summary>
        public void ExecuteNow ()
        {
            Stop ();
            action ();
        }

        /// <summary>Runs the action now if a signal waits for it.</summary>
        public void ExecuteIfDebouncing ()
        {
            if (IsRunning)
                ExecuteNow ();
        }

        private void Elapsed (int signalGeneration)
        {
            lock (sync) {
                // a later signal or a stop has replaced the one this wait was for
                if (!running || signalGeneration != generation)
                    return;
                running = false;
            }
            action ();
        }

        /// <summary>Calls elapsed once the wait is over, in place of any call scheduled before.</summary>
        protected virtual void Schedule (double waitMs, Action elapsed)
        {
            lock (sync) {
                timer?.Dispose ();
                timer = new Timer (_ => elapsed (), null, (long) waitMs, Timeout.Infinite);
            }
        }

        protected virtual void Unschedule ()
        {
            lock (sync) {
                timer?.Dispose ();
                timer = null;
            }
        }

        public void Dispose ()
        {
            Stop ();
        }
    }
}
