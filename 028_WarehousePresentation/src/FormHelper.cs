using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Image = Gtk.Image;
using System.Data;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Component.Printing;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Loads the images and layouts the forms name. Brand images are found through the
	/// ResourcesProviderBase handed to Init; layouts and the part's own images by their embedded
	/// names. An image that no assembly holds is a blank placeholder.
	/// </summary>
	public static partial class FormHelper
	{
		const string PRESENTATION_NAMESPACE = "Warehouse.Presentation";
		static ResourcesProviderBase resourcesProvider;

		public static void Init (ResourcesProviderBase provider)
		{
			resourcesProvider = provider;
		}

		public static string GetResourceName (string resource)
		{
			return resourcesProvider != null ? resourcesProvider.GetResourceName (resource) : resource;
		}

		/// <summary>Makes a button tall enough to be pressed with a finger on a touch screen.</summary>
		public static void MakeButtonBigger (Button button)
		{
			button.HeightRequest = Math.Max (button.HeightRequest, 60);
			button.WidthRequest = Math.Max (button.WidthRequest, 120);
		}

		/// <summary>Gives the window the picture of this name as its icon.</summary>
		public static void LoadImageFor (Gtk.Window window, string name)
		{
			window.Icon = LoadImage (name).Pixbuf;
		}

		/// <summary>
		/// The picture chosen for the entity by the selector at /Warehouse/Presentation/ImageSelector
		/// that handles its table; with none, the picture given.
		/// </summary>
		public static string SelectImage (DbTable table, long entityId, string picture)
		{
			IImageSelector selector = PresentationDomain.GetAddins<IImageSelector> ("/Warehouse/Presentation/ImageSelector").FirstOrDefault (s => s.SupportedType == table);
			if (selector == null)
				return picture;
			// A selector that is a dialog is closed once it has answered.
			using (selector as IDisposable)
				return selector.SelectImage (entityId, picture);
		}

		public static Image LoadImage (string name)
		{
			return new Image (LoadPixbuf (name, GetResourceName (name), -1, -1));
		}

		public static Image LoadImage (string name, int width, int height)
		{
			return new Image (LoadPixbuf (name, GetResourceName (name), width, height));
		}

		/// <summary>Puts the widget that <paramref name="wrap"/> builds around <paramref name="widget"/> in the widget's place in its table.</summary>
		public static void WrapWidget (Widget widget, Func<Widget, Widget> wrap)
		{
			var table = (Table) widget.Parent;
			var place = (Table.TableChild) table [widget];
			uint left = place.LeftAttach, right = place.RightAttach, top = place.TopAttach, bottom = place.BottomAttach;
			AttachOptions xOptions = place.XOptions, yOptions = place.YOptions;
			table.Remove (widget);
			table.Attach (wrap (widget), left, right, top, bottom, xOptions, yOptions, 0, 0);
		}

		public static Image LoadLocalImage (string name)
		{
			return new Image (LoadPixbuf (name, name, -1, -1));
		}

		/// <summary>An animated picture (a GIF); a missing one shows as a blank placeholder.</summary>
		public static Image LoadAnimation (string name)
		{
			using (Stream stream = OpenResource (GetResourceName (name)) ?? OpenResource (PRESENTATION_NAMESPACE + ".Icons." + name) ?? OpenResource (name))
				if (stream != null)
					return new Image (new PixbufAnimation (stream));
			return new Image (LoadPixbuf (name, name, -1, -1));
		}

		/// <summary>
		/// Runs the action on a worker thread under a progress window with the message and icon,
		/// keeping the UI responsive until it ends; a failure of the action is thrown on.
		/// </summary>
		public static void InvokeBackgroundAction (System.Action action, System.Action pulse, string icon, string message)
		{
			using (var progress = new MessageProgress (message, message, icon, false)) {
				progress.Show ();
				ComponentHelper.RunBackgroundAction (action, pulse ?? progress.PulseCallback);
			}
		}

		/// <summary>The file extensions of the picture formats Gdk can read, such as "png".</summary>
		public static string [] GetAllSupportedPictureExtensions ()
		{
			return Pixbuf.Formats.SelectMany (format => format.Extensions).Distinct ().ToArray ();
		}

		public static Glade.XML LoadGladeXML (string file, string root)
		{
			using (Stream stream = OpenLayout (file))
				return new Glade.XML (stream, root, null);
		}

		/// <summary>
		/// Loads a GtkBuilder layout and binds its objects and signal handlers to the
		/// <c>[Builder.Object]</c> fields and methods of <paramref name="target"/>.
		/// </summary>
		public static Builder LoadGlade (object target, string file, string root)
		{
			Builder builder;
			using (Stream stream = OpenLayout (file))
				builder = new Builder (stream);
			builder.Autoconnect (target);
			return builder;
		}

		/// <summary>Loads the GtkBuilder layout into the <c>[Builder.Object]</c> fields of a page.</summary>
		public static Builder LoadGlade (this Widget target, string file, string root) => LoadGlade ((object) target, file, root);

		static Stream OpenLayout (string file)
		{
			Stream stream = OpenResource (PRESENTATION_NAMESPACE + "." + file) ?? OpenResource (file);
			if (stream == null)
				throw new FileNotFoundException ("Layout resource not found", file);
			return stream;
		}

		static Pixbuf LoadPixbuf (string name, string resourceName, int width, int height)
		{
			using (Stream stream = OpenResource (resourceName) ?? OpenResource (PRESENTATION_NAMESPACE + ".Icons." + name) ?? OpenResource (name)) {
				if (stream != null) {
					Pixbuf pixbuf = new Pixbuf (stream);
					return width > 0 && height > 0 && (pixbuf.Width != width || pixbuf.Height != height) ?
						pixbuf.ScaleSimple (width, height, InterpType.Bilinear) : pixbuf;
				}
			}

			if (width <= 0 || height <= 0) {
				// A name such as "Icons.Ok24.png" tells the size of the picture it stands for.
				Match size = Regex.Match (name, @"(\d+)\.\w+$");
				width = height = size.Success ? int.Parse (size.Groups [1].Value) : 16;
			}
			Pixbuf blank = new Pixbuf (Colorspace.Rgb, true, 8, width, height);
			blank.Fill (0);
			return blank;
		}

		static Stream OpenResource (string resourceName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies ()) {
				if (assembly.IsDynamic)
					continue;
				string found = assembly.GetManifestResourceNames ().FirstOrDefault (n => n == resourceName);
				if (found != null)
					return assembly.GetManifestResourceStream (found);
			}
			return null;
		}

		/// <summary>
		/// The callback an entity's checks report to: shows the check's message and answers false,
		/// so the check stops where it failed.
		/// </summary>
		public static bool SimpleValidationCallback (Warehouse.Business.Entities.ValidationErrorArgs args)
		{
			Dialogs.MessageError.ShowDialog (args.Message, args.Severity);
			return false;
		}

		/// <summary>The callback of an import's checks: answers false, so a row that fails a check is left out, and shows nothing.</summary>
		public static bool SilentValidationCallback (Warehouse.Business.Entities.ValidationErrorArgs args) => false;

		public static bool SilentValidationCallback (string message, ErrorSeverity severity, Warehouse.Business.Entities.Item.ErrorCodes code, object state) => false;

		/// <summary>
		/// The callback the checks of a long job (an import) report to: shows the check's message
		/// and answers whether to go on (OK) or stop (Cancel).
		/// </summary>
		public static bool InteractiveValidationCallback (Warehouse.Business.Entities.ValidationErrorArgs args)
		{
			return Dialogs.MessageError.ShowDialog (args.Message, args.Severity, null, MessageButtons.OKCancel) == ResponseType.Ok;
		}

		/// <summary>
		/// Lets the texts of the entry's property in other languages be edited: the entry's (or text
		/// view's) context menu gets a "Translations" item, which lists the available languages with
		/// the set's text in each and keeps what is typed in <paramref name="set"/> (the caller saves
		/// the set). <paramref name="languages"/> limits the list (all available ones for null); a
		/// read-only list shows the texts without keeping changes; with <paramref name="copyWhenEmpty"/>
		/// a language without a text of its own starts from the entry's text.
		/// </summary>
		public static void LocalizeEntry (this Widget entry, System.Linq.Expressions.Expression<Func<string>> property, Warehouse.Business.Entities.LocalizationSet set, string [] languages = null, bool readOnly = false, bool copyWhenEmpty = false)
		{
			string name = ((System.Linq.Expressions.MemberExpression) property.Body).Member.Name;
			PopulatePopupHandler addItem = (o, args) => {
				var item = new MenuItem (Translator.GetString ("Translations..."));
				item.Activated += (sender, e) => EditLocalizations (entry, name, set, languages, readOnly, copyWhenEmpty);
				item.Show ();
				args.Menu.Append (item);
			};
			if (entry is TextView textView)
				textView.PopulatePopup += addItem;
			else if ((entry as Entry ?? (entry as Bin)?.Child as Entry) is Entry textEntry)
				textEntry.PopulatePopup += addItem;
		}

		/// <summary>The languages' texts of one property in a dialog; on OK they are kept in the set. Answers the dialog's response.</summary>
		public static ResponseType EditLocalizations (Widget entry, string property, Warehouse.Business.Entities.LocalizationSet set, string [] languages = null, bool readOnly = false, bool copyWhenEmpty = false)
		{
			string own = entry is TextView textView ? textView.Buffer.Text : (entry as Entry ?? (entry as Bin)?.Child as Entry)?.Text;
			var cultures = BusinessDomain.GetAvailableLocales ().Where (c => languages == null || languages.Contains (c.Name)).ToList ();
			using (var dialog = new Dialog (Translator.GetString ("Translations"), entry.Toplevel as Gtk.Window, DialogFlags.Modal)) {
				var table = new Table ((uint) Math.Max (1, cultures.Count), 2, false) { RowSpacing = 4, ColumnSpacing = 8, BorderWidth = 8 };
				var entries = new Entry [cultures.Count];
				for (int i = 0; i < cultures.Count; i++) {
					table.Attach (new Label (cultures [i].DisplayName) { Xalign = 0 }, 0, 1, (uint) i, (uint) i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
					entries [i] = new Entry (set.GetText (property, cultures [i].Name) ?? (copyWhenEmpty ? own ?? string.Empty : string.Empty)) { IsEditable = !readOnly, WidthChars = 40 };
					table.Attach (entries [i], 1, 2, (uint) i, (uint) i + 1);
				}
				dialog.VBox.PackStart (table, true, true, 0);
				dialog.AddButton (Stock.Cancel, ResponseType.Cancel);
				dialog.AddButton (Stock.Ok, ResponseType.Ok);
				dialog.ShowAll ();
				var response = (ResponseType) dialog.Run ();
				if (response == ResponseType.Ok && !readOnly)
					for (int i = 0; i < cultures.Count; i++)
						set.SetText (property, cultures [i].Name, entries [i].Text);
				dialog.Destroy ();
				return response;
			}
		}

		/// <summary>Shows the help of <paramref name="topic"/> through the brand's resources.</summary>
		public static void ShowWindowHelp (string topic)
		{
			resourcesProvider?.ShowWindowHelp (topic);
		}

		/// <summary>
		/// Handles the keys every page shares: F1 shows the help of <paramref name="helpTopic"/>.
		/// Returns whether the key was handled.
		/// </summary>
		public static bool TryHandleKeyPress (object sender, KeyPressEventArgs args, string helpTopic)
		{
			if (args.Event.Key != Gdk.Key.F1 || string.IsNullOrEmpty (helpTopic))
				return false;

			ShowWindowHelp (helpTopic);
			args.RetVal = true;
			return true;
		}

		/// <summary>
		/// Writes the table of <typeparamref name="T"/> entities, titled, to a file the user chooses,
		/// as the type of file chosen with it.
		/// </summary>
		public static void ExportData<T> (string title, DataTable table, string fileName, bool hasFooter)
		{
			ExportData<T> (new FileNameFormat (fileName), title, new DataExchangeSet (title, table, hasFooter));
		}

		/// <summary>
		/// Picks a value of the data field in its dialog, starting from <paramref name="value"/>:
		/// the date and time fields from a calendar, giving the date as text. Ok when a value was
		/// picked; None for a field that has no dialog.
		/// </summary>
		public static ResponseType ChooseDataFieldValue (DbField field, ref object value)
		{
			if (!ChooseFieldHelper.CanChooseDataField (field))
				return ResponseType.None;

			DateTime date = value as DateTime? ?? BusinessDomain.GetDateValue (value as string ?? string.Empty);
			using (var dialog = new ChooseDate (date == DateTime.MinValue ? BusinessDomain.Today : date)) {
				ResponseType response = dialog.Run ();
				if (response == ResponseType.Ok)
					value = BusinessDomain.GetFormattedDate (dialog.Selection);
				return response;
			}
		}

		/// <summary>Tells the user what the device reported and asks whether to try again.</summary>
		public static HardwareErrorResponse HandleHardwareError (HardwareErrorException ex)
		{
			using (var dialog = new MessageError (ex.Message, ErrorSeverity.Error, ex) { Buttons = MessageButtons.Retry | MessageButtons.Cancel })
				return new HardwareErrorResponse { Retry = dialog.Run () == ResponseType.Ok };
		}

		/// <summary>
		/// Tells that a document of this number is made from the operation, so the operation can be
		/// neither changed nor annulled; when it is not being annulled, asks whether to open it to
		/// view only, and sets <paramref name="readOnlyView"/> to the answer.
		/// </summary>
		public static void ShowMessageHasInvoice (Warehouse.Business.Operations.Operation operation, string documentNumber, string title, ref bool readOnlyView, bool annul = false, DocumentChoiceType choiceType = DocumentChoiceType.None, Pixbuf icon = null)
		{
			ShowMessageHasInvoice (operation.OperationType, operation.Id, documentNumber, title, ref readOnlyView, annul, choiceType, icon);
		}

		/// <summary>The same, for the operation of this type and id (a booking that an invoice was made from).</summary>
		public static void ShowMessageHasInvoice (OperationType operationType, long operationId, string documentNumber, string title, ref bool readOnlyView, bool annul, DocumentChoiceType choiceType, Pixbuf icon)
		{
			string message = string.Format (annul ?
				Translator.GetString ("Document {1} is made from operation {0}, so the operation can't be annulled.") :
				Translator.GetString ("Document {1} is made from operation {0}, so the operation can't be changed. Do you want to view it?"),
				Warehouse.Business.Operations.Operation.GetFormattedOperationNumber (operationId), documentNumber);
			using (var dialog = new Message (title == null ? DataHelper.ProductFullName : Translator.GetString (title), null, message, "Icons.Warning32.png") { Buttons = annul ? MessageButtons.OK : MessageButtons.YesNo }) {
				if (icon != null)
					dialog.DialogControl.Icon = icon;
				readOnlyView = dialog.Run () == ResponseType.Yes && !annul;
			}
		}

		/// <summary>Tells that a document of this number is made from the operation, which the user may change all the same.</summary>
		public static void ShowWarningEditingInvoicedOperation (long operationId, string documentNumber, string title)
		{
			string message = string.Format (Translator.GetString ("Document {1} is made from operation {0}; changing the operation does not change the document."),
				Warehouse.Business.Operations.Operation.GetFormattedOperationNumber (operationId), documentNumber);
			using (var dialog = new Message (Translator.GetString (title), null, message, "Icons.Warning32.png") { Buttons = MessageButtons.OK })
				dialog.Run ();
		}

		/// <summary>Whether the sale may be opened for changes: not when it is no longer there. <paramref name="readOnlyView"/> stays as it is.</summary>
		public static bool CheckSaleEditingAllowed (Warehouse.Business.Operations.Operation sale, ref bool readOnlyView)
		{
			return sale != null;
		}

		/// <summary>Gives each filter the saved condition over the same fields, where there is one.</summary>
		public static void SetDataFilters (System.Collections.Generic.IEnumerable<Reporting.ReportFilterBase> filters, System.Collections.Generic.IEnumerable<DataFilter> dataFilters)
		{
			foreach (Reporting.ReportFilterBase filter in filters) {
				DbField [] fields = filter.GetDataFilter ().FilteredFields;
				DataFilter saved = dataFilters.FirstOrDefault (f => f.FilteredFields.SequenceEqual (fields));
				if (saved != null)
					filter.SetDataFilter (saved);
			}
		}

		/// <summary>
		/// Opens the print preview page of the document on its form, or on the form registered as
		/// <paramref name="formName"/>, under <paramref name="title"/>.
		/// </summary>
		public static void PrintPreviewObject (DocumentBase document, string formName = null, string title = null)
		{
			PresentationDomain.MainForm.AddNewPage (new WbpPrintPreview (document, formName, title));
		}

		/// <summary>Raised with the kind of the records once the file is chosen, before they are exported to it.</summary>
		public static event EventHandler<EntityActionEventArgs<Type>> DataExported;

		/// <summary>
		/// Prints the operations picked in the chooser: each, with its lines, made into its document,
		/// and the documents shown in the print dialog <paramref name="createDialog"/> makes; one that
		/// fails is reported under <paramref name="errorTitle"/>.
		/// </summary>
		public static bool PrintSelectedOperations<T> (Choose<T> chooser, Func<T, DocumentBase> createDocument, string errorTitle, Func<Document [], DialogBase> createDialog) where T : Warehouse.Business.Operations.Operation
		{
			var picked = chooser.SelectedItems.GroupBy (o => o.Id).ToDictionary (g => g.Key, g => g.First ());
			return EntityPrinter.PrintOperations (picked.Keys, id => {
				T operation = picked [id];
				operation.LoadDetails ();
				return operation;
			}, operation => (Document) createDocument (operation), errorTitle, createDialog);
		}

		/// <summary>Prints the document on its form with no preview and no print dialog.</summary>
		public static void PrintObject (DocumentBase document)
		{
			using (var print = new Warehouse.Component.Printing.GtkFormPrintDocument (ComponentHelper.LoadForm (document)) { JobName = document.Name })
				print.Run (PrintOperationAction.Print);
		}

		/// <summary>
		/// Draws up the invoice of a saved sale, as a sale saved with AutoCreateInvoiceOnSale does: in
		/// the window of the add-in at /Warehouse/Presentation/DocumentCreator that takes the sale, else
		/// (or where the add-in's window fails, which is logged) in the invoice window.
		/// </summary>
		public static void CreateDocument (Warehouse.Business.Operations.Sale sale)
		{
			IDocumentCreator creator = PresentationDomain.GetAddins<IDocumentCreator> ("/Warehouse/Presentation/DocumentCreator").FirstOrDefault (c => c.SupportsOperaiton (sale));
			if (creator != null) {
				try {
					creator.Run (sale);
					return;
				} catch (Exception ex) {
					ErrorHandling.LogException (ex, ErrorSeverity.Error);
				}
			}
			using (var invoice = new NewInvoice (sale))
				invoice.Run ();
		}

		/// <summary>
		/// Exports the data to a file the user chooses: each file exporter of <typeparamref name="T"/>
		/// offers its file types, and the chosen file's extension picks the exporter.
		/// </summary>
		public static void ExportData<T> (FileNameFormat fileName, string title, DataExchangeSet data)
		{
			IDataExporter [] exporters = BusinessDomain.DataExporters.Where (e => e.IsAvailable && e.UsesFile && e.SupportsType (typeof (T))).ToArray ();
			string file;
			FileChooserFilter [] filters = GetFileFilters (exporters);
			if (exporters.Length == 0 || !PresentationDomain.OSIntegration.ChooseFile (title, true,
				fileName + exporters [0].DefaultFileExtension, out file, out FileChooserFilter chosen, filters))
				return;

			DataExported?.Invoke (null, new EntityActionEventArgs<Type> (typeof (T)));
			try {
				GetExchanger (exporters, filters, chosen, file).Export (new ExportSettings { FileName = file }, data);
			} catch (LicenseLimitationException ex) {
				MessageError.ShowDialog (ex.Message, ErrorSeverity.Warning);
			}
		}

		/// <summary>
		/// Reads a file the user chooses, through <paramref name="importer"/> or else the importer of
		/// <typeparamref name="T"/> that its extension picks, and hands each row to
		/// <paramref name="imported"/>, checked first with the settings' state where they give one. The chosen file is kept in <paramref name="settings"/>.
		/// </summary>
		public static bool ImportData<T> (IDataImporter importer, EventHandler<ImportEventArgs<T>> imported, ImportSettings settings) where T : new ()
		{
			// the importers of an operation's lines from a service (no property map) are not asked their availability here
			IDataImporter [] importers = importer != null ? new [] { importer } :
				BusinessDomain.DataImporters.Where (i => i.UsesFile && i.UsesPropertyMap && i.SupportsType (typeof (T)) && i.IsAvailable).ToArray ();
			string file;
			FileChooserFilter [] filters = GetFileFilters (importers);
			if (importers.Length == 0 || !PresentationDomain.OSIntegration.ChooseFile (Translator.GetString ("Import"), false, null, out file, out FileChooserFilter chosen, filters))
				return false;

			settings.FileName = file;
			try {
				// with a state to check them with (an import of operations), rows that fail their checks are not handed on
				ExchangeHelper.ImportObjects<T> (GetExchanger (importers, filters, chosen, file), settings, entity => {
					if (settings.State == null || !(entity is Warehouse.Business.Entities.IStrongEntity strong) || strong.Validate (InteractiveValidationCallback, settings.State))
						imported (null, new ImportEventArgs<T> (entity));
				});
			} catch (LicenseLimitationException ex) {
				MessageError.ShowDialog (ex.Message, ErrorSeverity.Warning);
			} catch (FormatException ex) {
				MessageError.ShowDialog (ex.Message);
				return false;
			}
			return true;
		}

		static FileChooserFilter [] GetFileFilters (IEnumerable<IDataExchanger> exchangers)
		{
			return exchangers.Select (e => new FileChooserFilter { Name = e.ExchangeType, FileMasks = e.FileMasks }).ToArray ();
		}

		/// <summary>
		/// The exchanger of the file type chosen with the file; without one, the first exchanger with
		/// a file mask that the file's extension matches, else the first one.
		/// </summary>
		static T GetExchanger<T> (T [] exchangers, FileChooserFilter [] filters, FileChooserFilter chosen, string file) where T : IDataExchanger
		{
			int index = Array.IndexOf (filters, chosen);
			if (index >= 0)
				return exchangers [index];
			string extension = Path.GetExtension (file);
			return exchangers.FirstOrDefault (e => (e.FileMasks ?? new string [0]).Any (m => string.Equals (Path.GetExtension (m), extension, StringComparison.OrdinalIgnoreCase))) ?? exchangers [0];
		}
	}
}
