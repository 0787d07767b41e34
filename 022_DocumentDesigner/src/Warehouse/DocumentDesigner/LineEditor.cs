/*
 * Gtk property panel, loaded from a Glade layout, that edits a Line component's thickness and
 * optional length. Rebuild copies the component's values into the widgets, and widget events write
 * changes back. Length is optional: the checkbox enables the length spinner, and while it is
 * unchecked the spinner shows -1 and the component's Length is null.
 */
using System;
using Gtk;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{
    sealed class LineEditor : ComponentBinding<Line>
    {

        [Glade.Widget]
        Gtk.Table tableLine;

        [Glade.Widget]
        Label lblThickness;

        [Glade.Widget]
        SpinButton spbThickness;

        [Glade.Widget]
        CheckButton chkLength;

        [Glade.Widget]
        SpinButton spbLength;

        public LineEditor()
        {
            // The Glade-bound fields are filled by this call, so the text setup and event wiring
            // below must come after it.
            ComponentHelper.LoadLocalGlade(this);
            LoadTranslatableTexts();

            // Every spinner change is written straight to the component as a float.
            spbThickness.ValueChanged += (e, o) => { GetComponent().Thickness = (float)spbThickness.Value; };
            chkLength.Toggled += OnChkLengthToggled;
            spbLength.ValueChanged += OnSpbLengthValueChanged;
        }

        public override Widget GetWidget()
        {
            return tableLine;
        }

        public override void Rebuild()
        {
            spbThickness.Value = GetComponent().Thickness;

            // LengthValue is read only when Length has a value.
            if (GetComponent().Length.HasValue)
            {
                spbLength.Value = GetComponent().LengthValue;
            }

            chkLength.Active = GetComponent().Length.HasValue;

            chkLength.Toggle();
        }

        void LoadTranslatableTexts()
        {
            lblThickness.SetText(Translator.GetString("ID_COEF_GROSOR"));
            chkLength.Label = Translator.GetString("ID_LONGITUD");
        }

        void OnChkLengthToggled(object e, EventArgs o)
        {
            if (chkLength.Active)
            {
                spbLength.Sensitive = true;

                // When length is enabled, a -1 placeholder is raised to 0; that change fires
                // OnSpbLengthValueChanged while the box is checked, so the component's Length
                // becomes 0.
                if (spbLength.Value < 0)
                {
                    spbLength.Value = 0;
                }

                spbLength.Adjustment.Lower = 0;
            }
            else
            {
                spbLength.Sensitive = false;

                // The lower bound is dropped before the value is set, otherwise the adjustment
                // would clamp -1 up to the old lower bound of 0.
                spbLength.Adjustment.Lower = -1;

                spbLength.Value = -1;

                // Length is cleared here because the value-changed handler ignores changes while
                // the box is unchecked.
                GetComponent().Length = null;
            }
        }

        void OnSpbLengthValueChanged(object e, EventArgs o)
        {
            // This guard keeps the -1 placeholder from being written as a length.
            if (chkLength.Active)
            {
                GetComponent().Length = (float)spbLength.Value;
            }
        }
    }
}
