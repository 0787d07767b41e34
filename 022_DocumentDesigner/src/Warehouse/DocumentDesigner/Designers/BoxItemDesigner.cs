/*
 * Lets a box item be placed and edited in the designer under the translated name "BoxItem". It
 * opens a BoxItemEditor and clones inside a DesignScope that is disposed when the copy returns.
 */
using System.Collections;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner.Editors;

namespace Warehouse.DocumentDesigner.Designers
{
	public class BoxItemDesigner:BoxItem,IDesignable
	{
		public BoxItemDesigner() { }
		public BoxItemDesigner(XElement node,Hashtable boundFields):base(node,boundFields) { }

		#region IDesignable Members

		public string Name {
			get { return Translator.GetString("BoxItem"); }
		}

		public IEditor GetEditor() {
			return new BoxItemEditor();
		}
		#endregion
		public override object Clone() {
			using(DesignScope ds=new DesignScope()) {
				return base.Clone();
			}
		}
	}
}
