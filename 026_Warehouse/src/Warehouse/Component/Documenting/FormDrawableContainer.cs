using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Data.DataBinding;
using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>A form object holding others, placed one under another or side by side.</summary>
	public abstract partial class FormDrawableContainer : FormDrawableObject
	{
		public BindList<FormObject> Children { get; } = new BindList<FormObject> ();

		public ObjectStyle.ChildDistribution ChildDistribution { get; set; } = ObjectStyle.ChildDistribution.TopToBottom;

		/// <summary>Whether the form was let go by its owner; a let-go form is not laid out again for its editors.</summary>
		public bool IsDisposed { get; set; }

		protected FormDrawableContainer ()
		{
			Children.ListChanged += OnChildObjectsListChanged;
		}

		/// <summary>An object put among the children takes the container as its parent.</summary>
		protected virtual void OnChildObjectsListChanged (object sender, System.ComponentModel.ListChangedEventArgs args)
		{
			if (args.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded)
				((FormObject) ((System.Collections.IList) sender) [args.NewIndex]).Parent = this;
		}

		/// <summary>The text boxes among the objects and inside them, in order.</summary>
		public static List<TextBox> GetTextBoxes (IEnumerable<FormObject> objects)
		{
			return objects.SelectMany (o => o is FormDrawableContainer container ? GetTextBoxes (container.Children) : o is TextBox textBox ? new List<TextBox> { textBox } : new List<TextBox> ()).ToList ();
		}

		/// <summary>Makes the objects of the template element's children, through DocumentHelper.FormObjectCreator.</summary>
		protected FormDrawableContainer (XElement element, BindableFieldsContainer fields) : base (element)
		{
			Children.ListChanged += OnChildObjectsListChanged;
			foreach (XElement child in element.Elements ()) {
				FormObject formObject = DocumentHelper.FormObjectCreator.CreateObject (child, fields);
				if (formObject != null)
					Add (formObject);
			}
		}

		public void Add (FormObject child)
		{
			child.Parent = this;
			Children.Add (child);
		}

		/// <summary>Binds the container and the objects in it to other values.</summary>
		public override void RefreshBoundFields (BindableFieldsContainer fields)
		{
			base.RefreshBoundFields (fields);
			foreach (FormDrawableObject child in DrawableChildren)
				child.RefreshBoundFields (fields);
		}

		protected FormDrawableContainer CloneInto (FormDrawableContainer clone)
		{
			clone.Style = Style.Clone ();
			clone.ChildDistribution = ChildDistribution;
			foreach (FormObject child in Children)
				clone.Add ((FormObject) child.Clone ());
			return clone;
		}

		public override void QueueCalculateDown (bool children = false)
		{
			base.QueueCalculateDown (children);
			if (children)
				foreach (FormDrawableObject child in DrawableChildren)
					child.QueueCalculateDown (true);
		}

		public override void QueueAllocateDown (bool children = false)
		{
			base.QueueAllocateDown (children);
			if (children)
				foreach (FormDrawableObject child in DrawableChildren)
					child.QueueAllocateDown (true);
		}

		/// <summary>Marks the placement of every object below as out of date, so pages are split again.</summary>
		public void QueueRedistributeDown ()
		{
			QueueAllocateDown (true);
		}

		protected IEnumerable<FormDrawableObject> DrawableChildren => Children.OfType<FormDrawableObject> ();

		protected override SizeD CalculateContentSize (double width)
		{
			if (ChildDistribution != ObjectStyle.ChildDistribution.LeftToRight)
				return new SizeD (width, DrawableChildren.Sum (c => c.CalculateSize (width, 0).Height));

			// side by side: fixed widths first, the rest share what is left
			FormDrawableObject [] children = DrawableChildren.ToArray ();
			double fixedWidth = children.Where (c => c.Style.Width.HasValue).Sum (c => c.Style.Width.Value);
			int free = children.Count (c => !c.Style.Width.HasValue);
			double share = free > 0 ? (width - fixedWidth) / free : 0;
			double height = children.Select (c => c.CalculateSize (c.Style.Width.HasValue ? width : share, 0).Height).DefaultIfEmpty ().Max ();
			// children sized by a share of the height get it now that the height is known
			foreach (FormDrawableObject child in children.Where (c => c.Style.RelativeHeight.HasValue))
				child.CalculateSize (child.Style.Width.HasValue ? width : share, height);
			return new SizeD (width, height);
		}

		protected override void DrawContent (PointD start)
		{
			PointD point = start;
			foreach (FormDrawableObject child in DrawableChildren) {
				child.Draw (point);
				if (ChildDistribution == ObjectStyle.ChildDistribution.LeftToRight)
					point.X += child.ActualSize.Width;
				else
					point.Y += child.ActualSize.Height;
			}
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			foreach (FormDrawableObject child in DrawableChildren)
				element.Add (child.GetXmlElement ());
			return element;
		}
	}
}
