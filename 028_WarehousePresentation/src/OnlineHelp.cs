/*
 * Maps a window name to an address in the online handbook. The address is the base from
 * DataHelper.HelpUrl with exactly one trailing slash, plus a fragment. The fragment comes from a
 * case-insensitive table, or from a generic report section for unlisted names that start with
 * Report. Otherwise there is no fragment.
 */
namespace Warehouse.Presentation
{
	using System;
	using System.Collections.Generic;
	using Warehouse.Data;

	/// <summary>
	/// Resolves the section of the online handbook a window shows, by the
	/// name of the glade file it is built from.
	/// </summary>
	public static class OnlineHelp
	{
		/// <summary>
		/// Section prefixes; each table entry joins one of them with a suffix to form the fragment
		/// anchor.
		/// </summary>
		const string Config="f-01-configuracion--";
		const string Catalogs="f-02-catalogos--";
		const string Sales="f-03-ventas--";
		const string Stock="f-04-inventario--";
		const string Reports="f-06-reportes--";
		const string Documents="f-07-documentos-y-etiquetas--";
		const string Tools="f-08-herramientas--";

		/// <summary>
		/// Case is ignored, so "sale" finds the same entry as "Sale".
		/// </summary>
		static readonly Dictionary<string, string> sections=new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{"Retail", Sales+"tienda"},
			{"TradePoint", Sales+"tienda"},
			{"Restaurant", Sales+"restaurante"},
			{"ChooseTipsPayment", Sales+"cobrar"},
			{"Sale", Sales+"venta-documento"},
			{"SalesOrder", Sales+"venta-documento"},
			{"Offer", Sales+"venta-documento"},
			{"Consignment", Sales+"venta-documento"},
			{"ConsignmentSale", Sales+"venta-documento"},
			{"ConsignmentReturn", Sales+"venta-documento"},
			{"SaleReturn", Sales+"reimprimir-y-devoluciones"},
			{"PurchaseReturn", Sales+"reimprimir-y-devoluciones"},
			{"NewInvoice", Sales+"facturas-de-venta"},
			{"NewReceivedInvoice", Sales+"facturas-de-venta"},
			{"ChooseInvoice", Sales+"facturas-de-venta"},
			{"Cashbook", Sales+"turno-de-caja"},
			{"EditRegisterCash", Sales+"turno-de-caja"},
			{"ReportQueryAccountsBalance", Sales+"turno-de-caja"},

			{"Purchase", Stock+"compra"},
			{"PurchaseOrder", Stock+"compra"},
			{"Transfer", Stock+"transferencia"},
			{"TransferOrder", Stock+"transferencia"},
			{"Waste", Stock+"merma"},
			{"Write-Off", Stock+"merma"},
			{"StockTaking", Stock+"ajuste-de-inventario"},
			{"Production", Stock+"produccion"},

			{"EditNewGoods", Catalogs+"crear-una-mercancia"},
			{"ChooseEditGoods", Catalogs+"mercancias"},
			{"QuickItems", Catalogs+"mercancias-rapidas"},
			{"ChooseEditPriceRule", Catalogs+"reglas-de-precios"},

			{"ChooseEditPOS", Config+"entidades"},
			{"EditNewPOS", Config+"entidades"},
			{"ChooseEditDevice", Config+"dispositivos"},
			{"ChooseEditPaymentType", Config+"formas-de-pago"},
			{"ChooseEditPayment", Config+"formas-de-pago"},
			{"ChooseEditCashbookType", Config+"tipos-de-entradas-de-caja"},

			{"ReportResult", Reports+"la-ventana-de-resultados"},
			{"VisualizerSettings", Reports+"columnas-y-graficas-el-boton-ver"},
			{"PrintPreview", Documents+"vista-previa-e-impresion"},
			{"KeyShortcuts", Tools+"accesos-directos-de-teclado"},
		};

		/// <summary>The address of the section of a window, or of the index.</summary>
		public static string GetUrl(string windowName)
		{
			// Extra trailing slashes collapse to one, and a null HelpUrl leaves just "/".
			string windowsPath=(DataHelper.HelpUrl??String.Empty).TrimEnd('/')+"/";
			// For example, "Sale.html" becomes "Sale" and returns the base plus "#" plus
			// Sales+"venta-documento"; "Sale.htm" fails the first test and is trimmed by the
			// second.
			string name=windowName??String.Empty;
			//Some windows still keep the HTML name they came from.
			if(name.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
				name=name.Substring(0, name.Length-".html".Length);
			else if(name.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
				name=name.Substring(0, name.Length-".htm".Length);

			// Null, empty and "index" names all return the bare base.
			if(name.Length==0 || name.Equals("index", StringComparison.OrdinalIgnoreCase))
				return windowsPath;

			if(sections.TryGetValue(name, out string section))
				return windowsPath+"#"+section;

			//ReportPalette, ReportDocumentsWithTax, ...
			if(name.StartsWith("Report", StringComparison.OrdinalIgnoreCase))
				return windowsPath+"#"+Reports+"abrir-un-reporte-el-filtro";

			// Any other unknown name falls back to the base address.
			return windowsPath;
		}
	}
}
