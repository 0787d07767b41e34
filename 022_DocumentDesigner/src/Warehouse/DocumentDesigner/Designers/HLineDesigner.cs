/*
 * Exposes a horizontal line to the designer under the translated "HLine" name and edits it with an
 * HLineEditor. Clone wraps the base copy in a DesignScope.
 */
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner.Editors;

namespace Warehouse.DocumentDesigner.Designers
{
	public class HLineDesigner:HLine,IDesignable
	{
		public HLineDesigner() { }
		public HLineDesigner(XElement node):base(node) { }

		#region IDesignable Members

		public string Name {
			get { return Translator.GetString("HLine"); }
		}

		public IEditor GetEditor() {
			return new HLineEditor();
		}

		#endregion
		public override object Clone() {
			using(DesignScope ds=new DesignScope()) {
				return base.Clone();
			}
		}
	}
}
