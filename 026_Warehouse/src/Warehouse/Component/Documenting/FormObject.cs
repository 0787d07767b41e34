using System;
using System.Collections;
using System.Collections.Generic;
using Warehouse.Business.Documents;

namespace Warehouse.Component.Documenting
{
	/// <summary>A node of a form: the form itself, its boxes and the objects in them.</summary>
	public abstract partial class FormObject : ICloneable
	{
		public FormDrawableContainer Parent { get; set; }

		/// <summary>Raised with the name of a property that was changed (a text box's text or format).</summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged (string propertyName)
		{
			PropertyChanged?.Invoke (this, new System.ComponentModel.PropertyChangedEventArgs (propertyName));
		}

		public abstract object Clone ();

		/// <summary>The object's style: its size, paddings, borders and colours.</summary>
		public ObjectStyle Style { get; set; } = new ObjectStyle ();

		/// <summary>The object's place among its parent's children; -1 when it has no parent.</summary>
		public int ParentPosition => Parent?.Children.IndexOf (this) ?? -1;

		/// <summary>Whether the object is <paramref name="ancestor"/> itself or is inside it.</summary>
		public bool IsDescendantOf (FormObject ancestor)
		{
			for (FormObject current = this; current != null; current = current.Parent)
				if (current == ancestor)
					return true;
			return false;
		}

		/// <summary>The fields the object's template binds it to.</summary>
		public BindableFieldsContainer BindableFields { get; set; }

		/// <summary>The outermost container the object is in; the object itself when it is in none.</summary>
		public FormObject TopMost => Parent == null ? this : Parent.TopMost;

		/// <summary>
		/// Whether the object is in a table that shows the rows of a field; then
		/// <paramref name="inTable"/> is set and <paramref name="tableField"/> names that field.
		/// </summary>
		public bool IsInDataBoundTable (ref bool inTable, ref string tableField)
		{
			for (FormDrawableContainer parent = Parent; parent != null; parent = parent.Parent)
				if (parent is Table table && !string.IsNullOrEmpty (table.SourceTable)) {
					inTable = true;
					tableField = table.SourceTable;
					return true;
				}
			return false;
		}
	}
}
