using System;
using Gtk;

namespace Gtk {
/// <summary>Small replacement for Gtk 2 MenuItem: it activates on release of
/// the primary button and closes the popover that holds it.</summary>
public class MenuItem : EventBox {
    public event EventHandler Activated;

    public MenuItem ()
    {
        AddCssClass ("menuitem");
        // Runs in the capture phase and claims the press, so the child widgets inside the item do
        // not handle that click themselves.
        GestureClick click = new GestureClick { Button = 1, PropagationPhase = PropagationPhase.Capture };
        click.Pressed += (o, args) => click.SetState (EventSequenceState.Claimed);
        click.Released += OnReleased;
        AddController (click);
    }

    protected MenuItem (IntPtr raw) : base (raw) { }

    public void Activate () {
        Activated?.Invoke (this, EventArgs.Empty);
    }

    private void OnReleased(object o, ReleasedArgs args)
    {
        if (!Sensitive)
            return;
        (GetAncestor (Popover.GType) as Popover)?.Popdown ();
        Activate ();
    }
}
}
