using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// Edits the item properties of one type (an add-in at /Warehouse/Presentation/ItemPropertyEditor):
	/// a name and an editor widget on the item editor's properties page.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/ItemPropertyEditor")]
	public abstract class ItemPropertyEditor
	{
		public abstract Guid TypeId { get; }

		public abstract string Name { get; }

		/// <summary>False for a type that is added by the program and not offered to the user.</summary>
		public virtual bool UserSelectable
		{
			get { return true; }
		}

		public abstract Widget NameWidget { get; }

		public abstract Widget EditorWidget { get; }

		public abstract void Load (ItemProperty property);

		public virtual bool Validate (ItemProperty property)
		{
			return true;
		}

		public virtual void Save (ItemProperty property)
		{
		}

		/// <summary>A new property of the editor's type, read by the class registered for the type.</summary>
		public ItemProperty GetPropertyInstance ()
		{
			ItemProperty property = ItemProperty.AllPropertyTypes.TryGetValue (TypeId, out Type type) ?
				(ItemProperty) Activator.CreateInstance (type, true) : new ItemProperty ();
			property.TypeId = TypeId;
			return property;
		}

		/// <summary>New editors, one of each registered type.</summary>
		public static List<ItemPropertyEditor> GetAll ()
		{
			return PresentationDomain.GetAddins<ItemPropertyEditor> ("/Warehouse/Presentation/ItemPropertyEditor").ToList ();
		}
	}
}
