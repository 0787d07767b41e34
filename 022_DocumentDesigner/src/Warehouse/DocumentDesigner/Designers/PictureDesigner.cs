/*
 * Exposes a picture to the designer with a PictureEditor and clones it inside a DesignScope that
 * is disposed once the base copy returns.
 */
using System.Collections;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner.Editors;

namespace Warehouse.DocumentDesigner.Designers
{
	public class PictureDesigner:Picture,IDesignable
	{
		public PictureDesigner() {
			// Only a picture created from scratch loads from the resource here. The XML
			// constructor does not make this call.
			LoadFromResource(false);
		}
		public PictureDesigner(XElement child,Hashtable boundFields):base(child,boundFields) { }

		#region IDesignable Members

		public string Name {
			get { return Translator.GetString("Picture"); }
		}
		public IEditor GetEditor() {
			return new PictureEditor();
		}
		#endregion

		public override object Clone() {
			using(DesignScope ds=new DesignScope()) {
				return base.Clone();
			}
		}
	}
}
