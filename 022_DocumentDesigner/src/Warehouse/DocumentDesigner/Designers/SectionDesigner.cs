/*
 * Exposes a document section to the designer, naming it after its SectionType and editing it with
 * a SectionEditor. Cloning runs inside a DesignScope that is disposed when the base copy returns.
 */
using System.Collections;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner.Editors;
namespace Warehouse.DocumentDesigner.Designers
{
	public class SectionDesigner:Section,IDesignable
	{
		public SectionDesigner() { }
		public SectionDesigner(XElement node,Hashtable boundFields):base(node,boundFields) { }


		#region IDesignable Members
		public string Name {
			get {
				switch(SectionType) {
					case Appearance.Header: return Translator.GetString("HeaderSection");
					case Appearance.Details: return Translator.GetString("DetailsSection");
					case Appearance.Footer: return Translator.GetString("FooterSection");
					// Any SectionType other than Header, Details or Footer is shown as a content
					// section.
					default: return Translator.GetString("ContentSection");
				}
			}
		}
		public IEditor GetEditor() {
			return new SectionEditor();
		}
		#endregion
		public override object Clone() {
			using(DesignScope ds=new DesignScope()) {
				return base.Clone();
			}
		}
	}
}
