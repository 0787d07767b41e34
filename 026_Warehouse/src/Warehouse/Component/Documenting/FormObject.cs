using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>A node of a form: the form itself, its boxes and the objects in them.</summary>
	public abstract partial class FormObject : ICloneable
	{
		public FormDrawableContainer Parent { get; set; }

		public abstract object Clone ();
	}
}
