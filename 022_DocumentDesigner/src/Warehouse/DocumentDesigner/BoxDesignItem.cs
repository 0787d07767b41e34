/*
 * Designer wrapper for a box element that supplies a translated page name and a NullEditor view,
 * and clones inside a DesignScope so DocumentHelper.FormObjectCreator is a FormObjectFactory while
 * the base clone runs.
 */
using System.Xml.Linq;

using Warehouse.Business;
using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{

    sealed class BoxDesignItem : Component.Documenting.BoxItem, IDocumentPage
    {
        public BoxDesignItem()
        {
        }

        public BoxDesignItem(XElement e, BindableFieldsContainer o)
            : base(e, o)
        {
        }

        public string Name => Translator.GetString("ID_CUADRO");

        public IPageView View()
        {
            return new NullEditor();
        }

        public override object Clone()
        {
            using (new DesignScope())
            {
                return base.Clone();
            }
        }
    }
}
