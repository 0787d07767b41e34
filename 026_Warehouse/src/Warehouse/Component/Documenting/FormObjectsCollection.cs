/*
 * A list of FormObject whose Clone fills a new collection with the same elements, so later adds or
 * removes on one leave the other alone.
 */
using System.Collections.Generic;

namespace Warehouse.Component.Documenting
{
    public class FormObjectsCollection : List<FormObject>
	{
		public FormObjectsCollection()
		{
		}
		
		public FormObjectsCollection Clone()
		{
			FormObjectsCollection clone = new FormObjectsCollection();
			clone.AddRange(this);
			return clone;
		}
	}
}
