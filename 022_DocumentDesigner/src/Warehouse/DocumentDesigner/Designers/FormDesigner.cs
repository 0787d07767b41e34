/*
 * Makes a form element usable in the designer by swapping bound single values for "Design"
 * placeholder strings built from their keys. Values the base returns as DataTables or non-string
 * enumerables are kept. Cloning runs inside a DesignScope.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.DocumentDesigner.Editors;
namespace Warehouse.DocumentDesigner.Designers
{
	public class FormDesigner:Form,IDesignable
	{
		public FormDesigner() { }
		public FormDesigner(XElement node,object obj):base(node,obj) { }

		protected override object GetValueFromFormMember(FormMember member,object obj,string key) {
			object result=base.GetValueFromFormMember(member,obj,key);
			// Static members, DataTables and non-string enumerables pass through unchanged.
			// Anything else, including null and plain strings, becomes a placeholder.
			if(!member.IsStatic && !(result is DataTable) && (result==null || !(result is IEnumerable) || result is string)) {
				return GetDesignValue(key);
			}
			return result;
		}
		private static string GetDesignValue(string key) {
			// An empty key yields "Design" plus the translated "Item". Any other key goes through
			// Str.ToFirstUpper and Str.Trim with a limit of 15 before the "Design" prefix is
			// added.
			return string.Format("Design{0}",key==string.Empty? Translator.GetString("Item"):Str.Trim(Str.ToFirstUpper(key),15,true));
		}

		#region IDesignable Members

		public string Name {
			get { return Translator.GetString("Form"); }
		}

		public IEditor GetEditor() {
			return new FormEditor();
		}
		#endregion
		public override object Clone() {
			using(DesignScope ds=new DesignScope()) {
				return base.Clone();
			}
		}
	}
}
