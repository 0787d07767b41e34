/*
 * Edits an ObjectStyle through a Glade-loaded panel of buttons, check boxes and a grid of
 * alignment toggles. ShowStyle attaches to a style's PropertyChanged event, detaching from the
 * previous style, and fills the controls from its values with the changing flag raised. Clicking a
 * numeric button swaps it for a SpinButton bound by reflection to a named ObjectStyle property:
 * Enter or focus loss writes the value back and restores the button, and Escape restores it
 * without writing. Colour buttons open a chooser dialog. Later colour changes repaint the tagged
 * EventBoxes and switch nearby text between black and white for contrast. ShowStyle must run
 * before any handler, because every handler dereferences style.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

using Gdk;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

using ToggleButton = Gtk.ToggleButton;
using Window = Gtk.Window;
using Table = Gtk.Table;
using Container = Gtk.Container;
using Key = Gdk.Key;

internal sealed class StyleEditor
{
	[Widget]
	private ScrolledWindow scwRoot;

	[Widget]
	private Label lblFill;

	[Widget]
	private Label lblSpacing;

	[Widget]
	private Table tableLayout;

	[Widget]
	private Label lblPosition;

	[Widget]
	private Button btnX;

	[Widget]
	private Button btnY;

	[Widget]
	private Label lblBorder;

	[Widget]
	private Button btnBorder;

	[Widget]
	private Button btnBorderColour;

	[Widget]
	private Button btnForeground;

	[Widget]
	private Button btnBackground;

	[Widget]
	private Label lblPadding;

	[Widget]
	private Label lblChildObjectsSpace;

	[Widget]
	private Label lblInnerBorder;

	[Widget]
	private Button btnInnerHBorder;

	[Widget]
	private Button btnInnerVBorder;

	[Widget]
	private Label lblInnerSpacing;

	[Widget]
	private Button btnInnerVSpacing;

	[Widget]
	private Button btnInnerHSpacing;

	[Widget]
	private Label lblAlign;

	[Widget]
	private ToggleButton tbtnAlignmentTopLeft;

	[Widget]
	private ToggleButton tbtnAlignmentTopCentre;

	[Widget]
	private ToggleButton tbtnAlignmentTopRight;

	[Widget]
	private ToggleButton tbtnAlignmentCentreLeft;

	[Widget]
	private ToggleButton tbtnAlignmentCentreCentre;

	[Widget]
	private ToggleButton tbtnAlignmentCentreRight;

	[Widget]
	private ToggleButton tbtnAlignmentBottomLeft;

	[Widget]
	private ToggleButton tbtnAlignmentBottomCentre;

	[Widget]
	private ToggleButton tbtnAlignmentBottomRight;

	[Widget]
	private Label lblPaging;

	[Widget]
	private Button btnVerticalPadding;

	[Widget]
	private Button btnHorizontalPadding;

	[Widget]
	private Button btnRelativeWidth;

	[Widget]
	private Label lblRelativeBy;

	[Widget]
	private Button btnRelativeHeight;

	[Widget]
	private Button btnWidth;

	[Widget]
	private Label lblBy;

	[Widget]
	private Button btnHeight;

	[Widget]
	private Button btnSpacing;

	[Widget]
	private CheckButton chkHFill;

	[Widget]
	private CheckButton chkVFill;

	[Widget]
	private CheckButton chkAllowHBreak;

	[Widget]
	private CheckButton chkAllowVBreak;

	/// <summary>
	/// The style being edited. It stays null until ShowStyle is first called.
	/// </summary>
	private ObjectStyle style;
	/// <summary>
	/// True while ShowStyle pushes values into the widgets. chkHFill_Toggled reads it so that these
	/// programmatic changes are not taken as user clicks.
	/// </summary>
	private bool changing;
	/// <summary>
	/// Blocks re-entry into the fill toggle handlers while their own code changes Active or
	/// Inconsistent, which raises Toggled again. It starts true, so chkVFill toggles are ignored
	/// until ShowStyle lowers it.
	/// </summary>
	private bool setFill = true;

	public StyleEditor()
	{
		// Binds the [Widget] fields from the Glade resource. Every later line depends on those
		// fields being set.
		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-653584412), StringDecoder.Decode(-653588703));
		// With negativeMatch false, this paints black every EventBox whose name lacks the given id
		// (see SetBgColor).
		SetBgColor(scwRoot.Children, StringDecoder.Decode(-653584471), new Gdk.Color(0, 0, 0), false);
		SetText();
		((Widget)scwRoot).ExposeEvent += ScwRootOnExpose;
	}

	public Widget GetRootWidget() => scwRoot;

	/// <summary>
	/// Walks the widget tree recursively and paints matching EventBoxes; non-EventBox containers
	/// are only descended into.
	/// </summary>
	private static void SetBgColor(IEnumerable<Widget> widgets, string borderId, Gdk.Color color, bool negativeMatch)
	{
		foreach (Widget widget in widgets)
		{
			// The test is !(contains ^ negativeMatch). With negativeMatch false, a name containing
			// borderId gives !(true ^ false) = false, so only names without the id are painted.
			// With negativeMatch true, only names containing the id are painted.
			if ((widget as EventBox != null) && !(widget.Name.Contains(borderId) ^ negativeMatch))
			{
				widget.ModifyBg(StateType.Normal, color);
			}

			var container = widget as Container;
			if (container != null)
			{
				SetBgColor(container.Children, borderId, color, negativeMatch);
			}
		}
	}

	private void SetText()
	{
		lblFill.SetText(Translator.GetString(StringDecoder.Decode(-653584452), null));
		chkHFill.Label = Translator.GetString(StringDecoder.Decode(-653584566), null);
		chkVFill.Label = Translator.GetString(StringDecoder.Decode(-653584555), null);
		lblPosition.SetText(Translator.GetString(StringDecoder.Decode(-653584518), null));
		lblBorder.SetText(Translator.GetString(StringDecoder.Decode(-653584629), null));
		lblPadding.SetText(Translator.GetString(StringDecoder.Decode(-653584634), null));
		lblChildObjectsSpace.SetText(Translator.GetString(StringDecoder.Decode(-653584620), null));
		lblSpacing.SetText(Translator.GetString(StringDecoder.Decode(-653584578), null));
		lblInnerBorder.SetText(Translator.GetString(StringDecoder.Decode(-653584692), null));
		lblInnerSpacing.SetText(Translator.GetString(StringDecoder.Decode(-653584687), null));
		lblAlign.SetText(Translator.GetString(StringDecoder.Decode(-653584667), null));
		// Reuses the translated caption as the tooltip.
		lblAlign.TooltipText = lblAlign.Text;
		// Only five of the nine alignment toggles get a translated label here; the other four keep
		// their Glade content.
		tbtnAlignmentCentreLeft.Label = Translator.GetString(StringDecoder.Decode(-653584651), null);
		tbtnAlignmentCentreCentre.Label = Translator.GetString(StringDecoder.Decode(-653584754), null);
		tbtnAlignmentCentreRight.Label = Translator.GetString(StringDecoder.Decode(-653584739), null);
		tbtnAlignmentTopCentre.Label = Translator.GetString(StringDecoder.Decode(-653588910), null);
		tbtnAlignmentBottomCentre.Label = Translator.GetString(StringDecoder.Decode(-653588884), null);
		lblPaging.SetText(Translator.GetString(StringDecoder.Decode(-653584727), null));
		// The chained assignment gives the label and the tooltip the same translated string.
		chkAllowHBreak.TooltipText = chkAllowHBreak.Label = Translator.GetString(StringDecoder.Decode(-653584732), null);
		chkAllowVBreak.TooltipText = chkAllowVBreak.Label = Translator.GetString(StringDecoder.Decode(-653584829), null);
		btnBorderColour.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-653584788), null));
		btnBackground.Label = Translator.GetString(StringDecoder.Decode(-653584776), null);
		btnForeground.Label = Translator.GetString(StringDecoder.Decode(-653584885), null);
	}

	public void ShowStyle(ObjectStyle objectStyle)
	{
		// Detaching first stops the previously shown style from repainting this editor when it
		// changes.
		if (this.style != null)
		{
			this.style.PropertyChanged -= this.OnStylePropertyChanged;
		}

		this.changing = true;
		this.style = objectStyle;
		this.style.PropertyChanged += this.OnStylePropertyChanged;
		btnX.SetChildLabelText(style.XStart.ToString());
		btnY.SetChildLabelText(style.YStart.ToString());
		// A null value shows a placeholder. The suffix appended here is what SelectableFocusOut
		// later checks for, so it can keep the suffix on these two buttons.
		btnRelativeWidth.SetChildLabelText((style.RelativeWidth?.ToString() ?? StringDecoder.Decode(-653584870)) + StringDecoder.Decode(-653584878));
		btnRelativeHeight.SetChildLabelText((style.RelativeHeight?.ToString() ?? StringDecoder.Decode(-653584870)) + StringDecoder.Decode(-653584878));
		btnWidth.SetChildLabelText(style.Width?.ToString() ?? StringDecoder.Decode(-653584870));
		btnHeight.SetChildLabelText(style.Height?.ToString() ?? StringDecoder.Decode(-653584870));

		// A null fill is shown as the check box's inconsistent (third) state rather than as ticked
		// or unticked.
		if (style.HFill != null)
		{
			chkHFill.Inconsistent = false;
			chkHFill.Active = style.HFill.Value;
		}
		else
		{
			chkHFill.Inconsistent = true;
		}

		// chkVFill_Toggled only checks setFill, so it is raised around the VFill update to keep
		// that handler from treating the change as a click.
		this.setFill = true;
		if (style.VFill != null)
		{
			chkVFill.Inconsistent = false;
			chkVFill.Active = style.VFill.Value;
		}
		else
		{
			chkVFill.Inconsistent = true;
		}

		this.setFill = false;
		btnVerticalPadding.SetChildLabelText(style.Padding?.ToString() ?? StringDecoder.Decode(-653584870));
		btnHorizontalPadding.SetChildLabelText(style.Padding?.ToString() ?? StringDecoder.Decode(-653584870));
		btnVerticalPadding.SetChildLabelText(style.VPadding.ToString() ?? StringDecoder.Decode(-653584870));
		btnHorizontalPadding.SetChildLabelText(style.HPadding.ToString() ?? StringDecoder.Decode(-653584870));
		btnSpacing.SetChildLabelText(style.Spacing?.ToString() ?? StringDecoder.Decode(-653584870));
		// Setting Active raises the toggle's handler (SetAlignment), which writes the same
		// alignment back into the style and unticks the other toggles. If VAlign or HAlign matches
		// no case, no toggle is changed.
		switch (style.VAlign)
		{
			case VerticalAlignment.Top:
				switch (style.HAlign)
				{
					case HorizontalAlignment.Left:
						tbtnAlignmentTopLeft.Active = true;
						break;
					case HorizontalAlignment.Centre:
						tbtnAlignmentTopCentre.Active = true;
						break;
					case HorizontalAlignment.Right:
						tbtnAlignmentTopRight.Active = true;
						break;
				}

				break;
			case VerticalAlignment.Middle:
				switch (style.HAlign)
				{
					case HorizontalAlignment.Left:
						tbtnAlignmentCentreLeft.Active = true;
						break;
					case HorizontalAlignment.Centre:
						tbtnAlignmentCentreCentre.Active = true;
						break;
					case HorizontalAlignment.Right:
						tbtnAlignmentCentreRight.Active = true;
						break;
				}

				break;
			case VerticalAlignment.Bottom:
				switch (style.HAlign)
				{
					case HorizontalAlignment.Left:
						tbtnAlignmentBottomLeft.Active = true;
						break;
					case HorizontalAlignment.Centre:
						tbtnAlignmentBottomCentre.Active = true;
						break;
					case HorizontalAlignment.Right:
						tbtnAlignmentBottomRight.Active = true;
						break;
				}

				break;
		}

		// Inner values use the invariant culture, matching how SelectableFocusOut formats them
		// after an edit.
		btnInnerHBorder.SetChildLabelText(style.InnerHorizontalBorder?.ToString(CultureInfo.InvariantCulture) ?? StringDecoder.Decode(-653584870));
		btnInnerVBorder.SetChildLabelText(style.InnerVerticalBorder?.ToString(CultureInfo.InvariantCulture) ?? StringDecoder.Decode(-653584870));
		btnInnerHSpacing.SetChildLabelText(style.InnerHSpacing?.ToString(CultureInfo.InvariantCulture) ?? StringDecoder.Decode(-653584870));
		btnInnerVSpacing.SetChildLabelText(style.InnerVSpacing?.ToString(CultureInfo.InvariantCulture) ?? StringDecoder.Decode(-653584870));
		btnBorder.SetChildLabelText(style.Border?.ToString() ?? StringDecoder.Decode(-653584870));
		chkAllowHBreak.Active = style.AllowHBreak;
		chkAllowVBreak.Active = style.AllowVBreak;
		// SetBorderStyle does nothing unless the border width is positive.
		SetBorderStyle();
		SetBgStyle();
		// Only the Normal state is set here; SetFgStyle sets every state when the colour later
		// changes.
		btnForeground.Child.ModifyFg(StateType.Normal, style.FgColor.ToGDKColor());
		this.changing = false;
	}

	/// <summary>
	/// Compares the changed property name with the names that need a repaint and refreshes the
	/// border, background or foreground; any other property is ignored. The first name is the same
	/// string that btnBorder_Clicked passes as the property name and that SetBorderStyle uses as
	/// the EventBox tag.
	/// </summary>
	private void OnStylePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		string propertyName = e.PropertyName;
		if (propertyName == StringDecoder.Decode(-653584629) || propertyName == StringDecoder.Decode(-653584854))
		{
			this.SetBorderStyle();
		}
		else if (propertyName == StringDecoder.Decode(-653584836))
		{
			this.SetBgStyle();
		}
		else if (propertyName == StringDecoder.Decode(-653584950))
		{
			this.SetFgStyle();
		}
	}

	private void SetBorderStyle()
	{
		// Do not set border style without border width.
		if (!style.Border.HasValue || style.Border.Value <= 0)
		{
			return;
		}

		// The border label and the two border buttons get contrasting text over the border colour.
		SetBorderStyle(StringDecoder.Decode(-653584629), style.BorderColor, lblBorder, btnBorder.Child, btnBorderColour.Child);
	}

	private void SetBgStyle()
	{
		// Paints the EventBoxes tagged with the background id in BgColor, and gives the background
		// button and the size buttons and labels contrasting text.
		SetBorderStyle(StringDecoder.Decode(-653584776), style.BgColor, btnBackground.Child, btnRelativeWidth.Child, lblRelativeBy, btnRelativeHeight.Child, btnWidth.Child, lblBy, btnHeight.Child);
	}

	private void SetFgStyle()
	{
		// Applying the colour to every StateType keeps it when the button is hovered, pressed or
		// insensitive.
		foreach (StateType item in Enum.GetValues(typeof(StateType)))
		{
			btnForeground.Child.ModifyFg(item, style.FgColor.ToGDKColor());
		}
	}

	/// <summary>
	/// Passes negativeMatch true, so only EventBoxes in tableLayout whose names contain borderId
	/// are painted.
	/// </summary>
	private void SetBorderStyle(string borderId, ColorD borderColor, params Widget[] widgets)
	{
		SetBgColor(tableLayout.Children, borderId, borderColor.ToGDKColor(), true);
		SetForeColours(borderColor, widgets);
	}

	private static void SetForeColours(ColorD colourPicked, Widget[] elements)
	{
		// Dark colours get white text and light colours get black.
		var colour = colourPicked.IsDark() ? new Gdk.Color(byte.MaxValue, byte.MaxValue, byte.MaxValue) : new Gdk.Color(0, 0, 0);
		foreach (var widget in elements)
		{
			foreach (StateType state in Enum.GetValues(typeof(StateType)))
			{
				widget.ModifyFg(state, colour);
			}
		}
	}

	/// <summary>
	/// Returns the picked colour on OK and defaultColour on Reject. Any other response, such as
	/// closing the dialog, returns selectedColour unchanged.
	/// </summary>
	private static ColorD ChooseColor(string message, ColorD selectedColour, ColorD defaultColour)
	{
		using (var colorChooser = new ChooseColor())
		{
			colorChooser.DialogControl.Title = message;
			colorChooser.Selection.CurrentColor = selectedColour.ToGDKColor();
			// Alpha 0..1 is scaled to GTK's 16-bit range. For example, A = 0.5 gives 32767 after
			// the cast truncates 32767.5.
			colorChooser.Selection.CurrentAlpha = (ushort)(selectedColour.A * 65535);

			switch ((ResponseType)colorChooser.Run())
			{
				case ResponseType.Ok:
					var color = colorChooser.Selection.CurrentColor.ToColorD();
					// Shifting by 8 keeps the high byte before dividing by 255. For example, 32767
					// >> 8 = 127, giving A ≈ 0.498, so a round trip can lose a little precision.
					color.A = (colorChooser.Selection.CurrentAlpha >> 8) / 255.0;
					return color;
				case ResponseType.Reject:
					return defaultColour;
			}
		}

		return selectedColour;
	}

	/// <summary>
	/// The named property must be double? or float?: anything other than double? is cast to float?.
	/// The clicked button is removed from its parent and replaced by a SpinButton. Its range runs
	/// from -1 (meaning null) when defaultNull is set, otherwise from 0, up to 100 for percentages
	/// or 1000 otherwise. The step is 1, the page is 10 and there are no decimal digits.
	/// </summary>
	private void ReplaceLabelWithSpinCtl(Widget label, string propertyName, bool defaultNull, bool defaultPercentage)
	{
		Container bin = (Container)label.Parent;
		bin.Remove(label);
		var propertyInfo = typeof(ObjectStyle).GetProperty(propertyName);
		Adjustment adjustment;
		bool setNull;

		if (propertyInfo.PropertyType == typeof(double?))
		{
			var nullableDouble = (double?)propertyInfo.GetValue(style, null);
			// A null value is loaded as -1 so it sits at the "null" lower bound.
			adjustment = new Adjustment(nullableDouble ?? -1, defaultNull ? -1 : 0, defaultPercentage ? 100 : 1000, 1, 10, 0);
			setNull = nullableDouble == null;
		}
		else
		{
			var nullableFloat = (float?)propertyInfo.GetValue(style, null);
			adjustment = new Adjustment(nullableFloat ?? -1, defaultNull ? -1 : 0, defaultPercentage ? 100 : 1000, 1, 10, 0);
			setNull = nullableFloat == null;
		}

		// Data carries the original button and the PropertyInfo, so the key and focus handlers can
		// write back and restore without further lookups.
		var spinButton = new SpinButton(adjustment, 1, 0) { Data = { { StringDecoder.Decode(-653584936), label }, { StringDecoder.Decode(-653584918), propertyInfo } } };
		spinButton.FocusOutEvent += OnSelectableFocusOut;
		spinButton.KeyPressEvent += OnSelectableKeyPress;
		bin.Add(spinButton);
		if (setNull)
		{
			// An empty field shows that the value is null; SelectableFocusOut turns empty text
			// back into the lower bound.
			spinButton.Text = string.Empty;
		}

		spinButton.Show();
		// Grabbing focus means that clicking elsewhere raises FocusOut, which commits the edit.
		spinButton.GrabFocus();
		tableLayout.QueueDraw();
	}

	/// <summary>
	/// ConnectBefore runs this handler ahead of GTK's default handler for the event.
	/// </summary>
	[GLib.ConnectBefore]
	private void OnSelectableFocusOut(object sender, FocusOutEventArgs e)
	{
		var entry = (SpinButton)sender;
		SelectableFocusOut(entry, (PropertyInfo)entry.Data[StringDecoder.Decode(-653584918)]);
	}

	[GLib.ConnectBefore]
	private void OnSelectableKeyPress(object sender, KeyPressEventArgs e)
	{
		var entry = (SpinButton)sender;
		switch (e.Event.Key)
		{
			case Key.Return:
			case Key.KP_Enter:
				SelectableFocusOut(entry, (PropertyInfo)entry.Data[StringDecoder.Decode(-653584918)]);
				break;
			case Key.Escape:
				SelectableCancelled(entry);
				// Marking the event handled stops Escape from being processed further once the
				// editor is gone.
				e.RetVal = true;
				break;
		}
	}

	/// <summary>
	/// Update() commits the typed text into Value. A negative value then becomes null. For example,
	/// a cleared Border field drops to the lower bound -1 and is stored as null, while a cleared X
	/// field drops to 0 and is stored as 0.
	/// </summary>
	private void SelectableFocusOut(SpinButton sb, PropertyInfo pi)
	{
		if (string.IsNullOrEmpty(sb.Text))
		{
			sb.Value = sb.Adjustment.Lower;
		}

		sb.Update();

		string newText;
		Button button;
		if (pi.PropertyType == typeof(double?))
		{
			var nullableDoubleValue = sb.Value >= 0 ? sb.Value : (double?)null;
			pi.SetValue(style, nullableDoubleValue, null);
			newText = nullableDoubleValue?.ToString(CultureInfo.InvariantCulture) ?? StringDecoder.Decode(-653584870);
			button = (Button)sb.Data[StringDecoder.Decode(-653584936)];
			// Buttons whose current label ends with the suffix from ShowStyle keep it after the
			// new value.
			button.SetChildLabelText(button.Label.EndsWith(StringDecoder.Decode(-653584878)) ? newText + StringDecoder.Decode(-653584878) : newText);
			this.SelectableCancelled(sb);
			return;
		}

		// The non-double path narrows the spin value to float before storing it.
		var nullableFloatValue = sb.Value >= 0 ? (float)sb.Value : (float?)null;
		pi.SetValue(style, nullableFloatValue, null);
		newText = nullableFloatValue?.ToString(CultureInfo.InvariantCulture) ?? StringDecoder.Decode(-653584870);
		button = (Button)sb.Data[StringDecoder.Decode(-653584936)];
		button.SetChildLabelText(button.Label.EndsWith(StringDecoder.Decode(-653584878)) ? newText + StringDecoder.Decode(-653584878) : newText);
		this.SelectableCancelled(sb);
	}

	private void SelectableCancelled(Widget spinButton)
	{
		// An Enter commit removes the SpinButton, so a later call for the same widget finds no
		// parent and returns.
		if (spinButton.Parent == null)
		{
			return;
		}

		var container = (Container)spinButton.Parent;
		// Detaching before Remove prevents the focus loss caused by removal from committing the
		// value a second time.
		spinButton.FocusOutEvent -= this.OnSelectableFocusOut;
		container.Remove(spinButton);
		Widget label = (Widget)spinButton.Data[StringDecoder.Decode(-653584936)];
		// Resets the state the button kept from the click before it is shown again.
		label.State = StateType.Normal;
		container.Add(label);
		// Colours are reapplied because the edit may have changed the border width, and
		// SetBorderStyle only paints when that width is positive.
		this.SetBorderStyle();
		this.SetBgStyle();
		tableLayout.QueueDraw();
	}

	/// <summary>
	/// Ticking a toggle stores its alignment and unticks the rest. If the focused toggle is
	/// unticked by the user it is ticked again, so one toggle always stays chosen. Toggles unticked
	/// by UntickOthers are not focused, so they stay off.
	/// </summary>
	private void SetAlignment(object sender, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment)
	{
		ToggleButton tb = (ToggleButton)sender;
		if (tb.Active)
		{
			style.VAlign = verticalAlignment;
			style.HAlign = horizontalAlignment;
			UntickOthers(sender);
		}
		else
		{
			if (tb.HasFocus)
			{
				tb.Active = true;
			}
		}
	}

	/// <summary>
	/// Assumes every child of the toggle's parent is a ToggleButton, because each child is cast in
	/// the loop.
	/// </summary>
	private static void UntickOthers(object btv)
	{
		foreach (ToggleButton widget in (Container)((Widget)btv).Parent)
		{
			if (widget != btv)
			{
				widget.Active = false;
			}
		}
	}

	/// <summary>
	/// Runs only on the first expose: it detaches itself and queues a resize of tableLayout without
	/// a redraw.
	/// </summary>
	private void ScwRootOnExpose(object o, ExposeEventArgs args)
	{
		((Widget)scwRoot).ExposeEvent -= ScwRootOnExpose;
		((Widget)tableLayout).QueueResizeNoRedraw();
	}

	/// <summary>
	/// Cycles HFill through null → false → true → null and sets the check box to match. setFill
	/// stays raised so that the Active and Inconsistent changes made here do not re-enter the
	/// handler.
	/// </summary>
	private void chkHFill_Toggled(object sender, EventArgs e)
	{
		if (this.setFill || this.changing)
		{
			return;
		}

		this.setFill = true;
		switch (style.HFill)
		{
			case null:
				style.HFill = false;
				chkHFill.Inconsistent = false;
				chkHFill.Active = false;
				break;
			case true:
				style.HFill = null;
				chkHFill.Inconsistent = true;
				break;
			default:
				style.HFill = true;
				chkHFill.Active = true;
				break;
		}

		this.setFill = false;
	}

	/// <summary>
	/// Follows the same three-state cycle as chkHFill_Toggled for VFill.
	/// </summary>
	private void chkVFill_Toggled(object sender, EventArgs e)
	{
		if (this.setFill)
		{
			return;
		}

		this.setFill = true;
		switch (style.VFill)
		{
			case null:
				style.VFill = false;
				chkVFill.Inconsistent = false;
				chkVFill.Active = false;
				break;
			case true:
				style.VFill = null;
				chkVFill.Inconsistent = true;
				break;
			default:
				style.VFill = true;
				chkVFill.Active = true;
				break;
		}

		this.setFill = false;
	}

	private void chkAllowHBreak_Toggled(object sender, EventArgs e) => style.AllowHBreak = chkAllowHBreak.Active;

	private void chkAllowVBreak_Toggled(object sender, EventArgs e) => style.AllowVBreak = chkAllowVBreak.Active;

	/// <summary>
	/// X and Y pass defaultNull false, so their spin range starts at 0 and a value edited there is
	/// never stored as null.
	/// </summary>
	private void btnX_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnX, StringDecoder.Decode(-653584901), false, false);

	private void btnY_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnY, StringDecoder.Decode(-653584906), false, false);

	private void btnBorder_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnBorder, StringDecoder.Decode(-653584629), true, false);

	private void btnVerticalPadding_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnVerticalPadding, StringDecoder.Decode(-653585019), true, false);

	private void btnHorizontalPadding_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnHorizontalPadding, StringDecoder.Decode(-653585006), true, false);

	/// <summary>
	/// The relative sizes pass defaultPercentage, which caps the spin range at 100 instead of 1000.
	/// </summary>
	private void btnRelativeWidth_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnRelativeWidth, StringDecoder.Decode(-653584989), true, true);

	private void btnRelativeHeight_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnRelativeHeight, StringDecoder.Decode(-653584969), true, true);

	private void btnWidth_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnWidth, StringDecoder.Decode(-653585062), true, false);

	private void btnHeight_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnHeight, StringDecoder.Decode(-653585066), true, false);

	private void btnSpacing_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl(this.btnSpacing, StringDecoder.Decode(-653584578), true, false);

	private void btnBorderColour_Clicked(object sender, EventArgs e)
	{
		var border = ChooseColor(Translator.GetString(StringDecoder.Decode(-653585051), null), style.BorderColor, ObjectStyle.DefaultBorder);
		// Nothing changes if the picked colour equals the current one, for example after the
		// dialog is cancelled.
		if (style.BorderColor.Equals(border))
		{
			return;
		}

		// Automatically show border if the colour changed.
		if (style.Border == null || style.Border == 0)
		{
			// The width is set before the colour, so a repaint triggered by the colour change
			// finds a positive width and is not skipped.
			style.Border = 1;
			Button button = btnBorder;
			button.SetChildLabelText(style.Border.ToString());
		}

		style.BorderColor = border;
	}

	/// <summary>
	/// A cancelled dialog returns the current colour, which is assigned back unchanged.
	/// </summary>
	private void btnBackground_Clicked(object sender, EventArgs e) => style.BgColor = ChooseColor(Translator.GetString(StringDecoder.Decode(-653585137), null), style.BgColor, ObjectStyle.DefaultBackground);

	private void btnForeground_Clicked(object sender, EventArgs e) => style.FgColor = ChooseColor(Translator.GetString(StringDecoder.Decode(-653585129), null), style.FgColor, ObjectStyle.DefaultForeground);

	private void tbtnAlignmentTopLeft_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Top, HorizontalAlignment.Left);

	private void tbtnAlignmentTopCentre_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Top, HorizontalAlignment.Centre);

	private void tbtnAlignmentTopRight_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Top, HorizontalAlignment.Right);

	private void tbtnAlignmentCentreLeft_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Middle, HorizontalAlignment.Left);

	private void tbtnAlignmentCentreCentre_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Middle, HorizontalAlignment.Centre);

	private void tbtnAlignmentCentreRight_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Middle, HorizontalAlignment.Right);

	private void tbtnAlignmentBottomLeft_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Bottom, HorizontalAlignment.Left);

	private void tbtnAlignmentBottomCentre_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Bottom, HorizontalAlignment.Centre);

	private void tbtnAlignmentBottomRight_Toggled(object sender, EventArgs e) => this.SetAlignment(sender, VerticalAlignment.Bottom, HorizontalAlignment.Right);

	/// <summary>
	/// The inner-border and spacing handlers take the button from sender instead of a field;
	/// ReplaceLabelWithSpinCtl receives the same button either way.
	/// </summary>
	private void btnInnerHBorder_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl((Button)sender, StringDecoder.Decode(-653585089), true, false);

	private void btnInnerVBorder_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl((Button)sender, StringDecoder.Decode(-653585189), true, false);

	private void btnInnerVSpacing_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl((Button)sender, StringDecoder.Decode(-653585179), true, false);

	private void btnInnerHSpacing_Clicked(object sender, EventArgs e) => ReplaceLabelWithSpinCtl((Button)sender, StringDecoder.Decode(-653585271), true, false);
}
