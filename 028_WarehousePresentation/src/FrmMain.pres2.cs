using Warehouse.Business;

namespace Warehouse.Presentation
{
	public partial class FrmMain
	{
		/// <summary>
		/// Reloads the translation catalogs and shows the menus in the texts they now give.
		/// </summary>
		public void RefreshTranslations ()
		{
			Translator.ReloadCatalogs ();
			mainMenu.RefreshText ();
		}
	}
}
