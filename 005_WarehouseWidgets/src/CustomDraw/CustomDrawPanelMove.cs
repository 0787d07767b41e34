/*
 * A panel of arrow buttons for left/right, up/down or both, chosen at construction. It re-raises
 * each button's Pressed as its own Left, Right, Up or Down event with the panel as sender. Only
 * the buttons for allowed directions are created and the others stay null, so every member checks
 * for null or branches on the allow flags. The buttons are CustomDrawRepeaterButton, so holding
 * one repeats its press handling. RecalculateWindowSizes divides the allocation among the existing
 * buttons, and OnDraw runs it when requested before drawing them.
 */
using System;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.Widgets.CustomDraw
{
	public class CustomDrawPanelMove : CustomDrawableContainer
	{
		readonly bool allowVertical;
		readonly bool allowHorizontal;
		readonly CustomDrawRepeaterButton leftButton;
		readonly CustomDrawRepeaterButton rightButton;
		readonly CustomDrawRepeaterButton upButton;
		readonly CustomDrawRepeaterButton downButton;
		/// <summary>
		/// Private delegates behind the public events; the press handlers invoke them with ?. so
		/// having no subscribers is fine.
		/// </summary>
		EventHandler left;
		EventHandler right;
		EventHandler up;
		EventHandler down;
		ButtonTheme theme = ButtonTheme.Default;
		public CustomDrawPanelMove(object parent, bool allowVertical, bool allowHorizontal) : base(parent)
		{
			this.allowVertical = allowVertical;
			this.allowHorizontal = allowHorizontal;
			if(allowHorizontal)
			{
				leftButton = new CustomDrawRepeaterButton(this, resource: FormHelper.LoadImage("MoveLeft").Pixbuf);
				leftButton.Pressed += OnLeftButtonPressed;
				rightButton = new CustomDrawRepeaterButton(this, resource: FormHelper.LoadImage("MoveRight").Pixbuf);
				rightButton.Pressed += OnRightButtonPressed;
			}
			if(allowVertical)
			{
				upButton = new CustomDrawRepeaterButton(this, resource: FormHelper.LoadImage("CustomTile/MoveUp").Pixbuf);
				upButton.Pressed += OnUpButtonPressed;
				downButton = new CustomDrawRepeaterButton(this, resource: FormHelper.LoadImage("CustomTile/MoveDown").Pixbuf);
				downButton.Pressed += OnDownButtonPressed;
			}
		}
		public ButtonTheme Theme
		{
			get
			{
				return theme;
			}
			set
			{
				if(theme == null)
					throw new ArgumentNullException("value");
				// The theme is pushed to each existing button so all of them look alike.
				theme = value;
				if(leftButton != null)
					leftButton.Theme = value;
				if(rightButton != null)
					rightButton.Theme = value;
				if(upButton != null)
					upButton.Theme = value;
				if(downButton != null)
					downButton.Theme = value;
			}
		}
		public event EventHandler Left
		{
			add
			{
				left += value;
			}
			remove
			{
				left -= value;
			}
		}
		public event EventHandler Right
		{
			add
			{
				right += value;
			}
			remove
			{
				right -= value;
			}
		}
		public event EventHandler Up
		{
			add
			{
				up += value;
			}
			remove
			{
				up -= value;
			}
		}
		public event EventHandler Down
		{
			add
			{
				down += value;
			}
			remove
			{
				down -= value;
			}
		}
		protected override void RecalculateWindowSizes(CustomDrawContext context)
		{
			// The flag is cleared first, so OnDraw does not lay out again until another layout
			// request.
			recalculateWindowSizesRequested = false;
			var allocation = Allocation;
			if(allowHorizontal && allowVertical)
			{
				// With both directions the outer parts go to left and right, and the middle part
				// is split again between up (first) and down (second).
				var parts = allocation.SplitHorizontally(3);
				leftButton.Allocation = parts[0];
				rightButton.Allocation = parts[2];
				parts = parts[1].SplitVertically(2);
				upButton.Allocation = parts[0];
				downButton.Allocation = parts[1];
			}
			else if(allowHorizontal)
			{
				var parts = allocation.SplitHorizontally(2);
				leftButton.Allocation = parts[0];
				rightButton.Allocation = parts[1];
			}
			else if(allowVertical)
			{
				var parts = allocation.SplitVertically(2);
				upButton.Allocation = parts[0];
				downButton.Allocation = parts[1];
			}
		}
		public override void OnDraw(CustomDrawContext context)
		{
			if(!Visible)
				return;
			// Layout is done lazily at draw time, so the button allocations are only set once a
			// draw happens.
			if(recalculateWindowSizesRequested)
				RecalculateWindowSizes(context);
			if(leftButton != null)
				leftButton.OnDraw(context);
			if(rightButton != null)
				rightButton.OnDraw(context);
			if(upButton != null)
				upButton.OnDraw(context);
			if(downButton != null)
				downButton.OnDraw(context);
		}
		/// <summary>
		/// Each handler drops the Gtk arguments and raises the matching event with EventArgs.Empty.
		/// </summary>
		void OnLeftButtonPressed(object sender, Gtk.ButtonPressEventArgs args)
		{
			left?.Invoke(this, EventArgs.Empty);
		}
		void OnRightButtonPressed(object sender, Gtk.ButtonPressEventArgs args)
		{
			right?.Invoke(this, EventArgs.Empty);
		}
		void OnUpButtonPressed(object sender, Gtk.ButtonPressEventArgs args)
		{
			up?.Invoke(this, EventArgs.Empty);
		}
		void OnDownButtonPressed(object sender, Gtk.ButtonPressEventArgs args)
		{
			down?.Invoke(this, EventArgs.Empty);
		}
	}
}
