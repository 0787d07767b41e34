/*
 * Provides a license consumer, a font chooser dialog, a table row style binder and a page box for
 * the document designer. The license consumer reads two licenses from a LicenseManager when it is
 * built and again on each Reinit, and reports a status from each. The font dialog copies the font
 * it is given and loads its Glade layout into the widget fields. It lists the Pango font families
 * and redraws a preview when the family, bold, italic or size changes; OK writes the controls back
 * into the copy, which GetEditedFont returns. The row binder mirrors a row's style into its parent
 * table, and the box clones itself inside a DesignScope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using Glade;
using Mono.Addins;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.DocumentDesigner;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using ListView = Warehouse.Component.ListView.ListView;
using Table = Warehouse.Component.Documenting.Table;

/// <summary>
/// Registered with Mono.Addins under the license consumer extension path, so the host can find it.
/// </summary>
[Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class DocumentDesignerBusinessLicenseConsumer : ILicenseConsumer
{
	/// <summary>
	/// Set by Reinit from FindUpdatableLicense; when it is non-null, Status reports Valid.
	/// </summary>
	private License m_customLicense;
	/// <summary>
	/// Set by Reinit from FindActiveLicense(false); only GetFallbackStatus reads it.
	/// </summary>
	private License m_designerLicense;
	/// <summary>
	/// Filled only by GetInstance, never by the constructor, so an instance built directly is not
	/// the cached one.
	/// </summary>
	private static DocumentDesignerBusinessLicenseConsumer m_instance;

	public DocumentDesignerBusinessLicenseConsumer()
	{
		// The licenses are looked up once here, and later changes are seen only after Reinit runs
		// again.
		Reinit();
	}

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value><see cref="string"/>. </value>
	public string Name => StringDecoder.Decode(-653583102);

	/// <summary>
	/// Gets the description.
	/// </summary>
	/// <value><see cref="string"/>. </value>
	public string Description => Translator.GetString(StringDecoder.Decode(-653583062));

	/// <summary>
	/// Gets the type of the license.
	/// </summary>
	/// <value><see cref="string"/>. </value>
	public string LicenseType => StringDecoder.Decode(-653583129);

	/// <summary>
	/// Gets the status.
	/// </summary>
	/// <value>The status.</value>
	public LicenseConsumerStatus Status
	{
		// Depends only on the updatable license and ignores the active one.
		get { return m_customLicense != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; }
	}

	/// <summary>
	/// Gets the status.
	/// </summary>
	/// <returns>
	/// A <see cref="LicenseConsumerStatus" />.
	/// </returns>
	public LicenseConsumerStatus GetFallbackStatus()
	{
		return m_designerLicense != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
	}

	/// <summary>
	/// Reinit lincense.
	/// </summary>
	public void Reinit()
	{
		// A new manager is made on each call, so only the two fields carry state between calls.
		var operative = new LicenseManager();
		m_customLicense = operative.FindUpdatableLicense();
		m_designerLicense = operative.FindActiveLicense(false);
	}

	/// <returns>
	/// A <see cref="BusinessLicenseConsumer"/>.
	/// </returns>
	public static DocumentDesignerBusinessLicenseConsumer GetInstance()
	{
		// The first call asks BusinessDomain and stores the result, and later calls return the
		// stored object; if BusinessDomain returns null, the next call asks again.
		return m_instance ?? (m_instance = BusinessDomain.GetLicenseConsumer<DocumentDesignerBusinessLicenseConsumer>());
	}
}

internal sealed class FontChooserDialog : DialogBase
{
	/// <summary>
	/// A clone of the font passed in; BtnOKClicked writes the control values into it.
	/// </summary>
	private readonly ObjectFont m_font;
	// controls 

	[Widget]
	private Dialog dlgChooseFont;

	[Widget]
	private ScrolledWindow scwGrid;
	[Widget]
	private CheckButton chkBold;
	[Widget]
	private CheckButton chkItalic;
	[Widget]
	private CheckButton chkUnderline;
	[Widget]
	private CheckButton chkStrikeThrough;
	[Widget]
	private Label lblSize;
	[Widget]
	private SpinButton spbSize;
	[Widget]
	private TextView txtPreview;

	[Widget]
	private Button btnOK;

	[Widget]
	private Button btnCancel;

	// grid

	private ListView m_listView;

	public FontChooserDialog(ObjectFont font)
	{
		m_font = (ObjectFont) font.Clone();
		Initialize();

		chkBold.Active = font.Bold;
		chkItalic.Active = font.Italic;
		chkUnderline.Active = font.Underline;
		chkStrikeThrough.Active = font.StrikeThrought;
		spbSize.Value = font.Size;
		// The list has no selection before it is mapped, so nothing changes yet; the preview gets
		// its font once PreselectRow's selection fires GridSelectionChanged.
		FillPreview();
	}

	/// <summary>
	/// Gets the form control.
	/// </summary>
	/// <value>The form control.</value>
	public override Dialog DialogControl
	{
		get { return dlgChooseFont; }
	}

	/// <summary>
	/// Gets a value indicating whether save dialog settings.
	/// </summary>
	protected override bool SaveDialogSettings
	{
		// Returning false means the dialog's settings are not saved.
		get { return false; }
	}

	/// <summary>
	/// Gets the help file.
	/// </summary>
	/// <value>The help file.</value>
	public override string HelpFile
	{
		get { return StringDecoder.Decode(-653586483); }
	}

	/// <returns>
	/// A <see cref="ObjectFont"/>.
	/// </returns>
	public ObjectFont GetEditedFont()
	{
		return m_font;
	}

	/// <summary>
	/// Initializes form and controls.
	/// </summary>
	protected override void InitializeForm()
	{
		// Binds the Glade widgets to the [Widget] fields; every later step uses them, so this must
		// come first.
		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-653586477), StringDecoder.Decode(-653586555));
		// fonts
		BuildFontsList();
		// strings
		BuildFormStrings();

		btnOK.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-653586519)), null);
		btnCancel.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-653586500)), null);
		// refresh form
		base.InitializeForm();
		InitializeFormStrings();
		// subscribe events
		chkBold.Toggled += ChkBoldToggled;
		chkItalic.Toggled += ChkItalicToggled;
		spbSize.ValueChanged += (sender, args) => FillPreview();
		btnOK.Clicked += BtnOKClicked;
		btnCancel.Clicked += BtnCancelClicked;
	}

	private void BuildFormStrings()
	{
		// The translated text gets a newline as its {0}, and the result then fills {0} of the
		// second format together with another newline.
		var text = string.Format(Translator.GetString(StringDecoder.Decode(-653586617)), Environment.NewLine);
		txtPreview.Buffer.Text = string.Format(StringDecoder.Decode(-653586683), text, Environment.NewLine);
	}

	private void BuildFontsList()
	{
		// create
		m_listView = new ListView {Name = StringDecoder.Decode(-653586645), WidthRequest = 250, HeightRequest = 250};

		var controller = new ColumnController();
		var titleText = Translator.GetString(StringDecoder.Decode(-653586629));
		// A single column takes the whole width and is never narrower than 200 pixels.
		controller.Add(new Column(titleText, StringDecoder.Decode(-653586636), 1.0, StringDecoder.Decode(-653586636)) {MinWidth = 200});
		m_listView.ColumnController = controller;
		// fill
		FillFonts();
	}

	/// <summary>
	/// Fills list of fonts.
	/// </summary>
	private void FillFonts()
	{
		// fead data
		var list = dlgChooseFont.PangoContext.Families.Select(e => new KeyValuePair<string, string>(e.Name, e.Name)).ToList();
		// Each family name is both the key and the value; FillPreview, BtnOKClicked and
		// FindSelectedFont read the Key.
		var model = new BindingListModel<KeyValuePair<string, string>>(list, true);
		model.Sort(StringDecoder.Decode(-653586636), SortDirection.Ascending);
		m_listView.Model = model;
		// show
		scwGrid.Add(m_listView);
		m_listView.Show();
		// selection
		m_listView.Selection.Changed += GridSelectionChanged;
		// Preselection waits until the list is mapped. PreselectRow then removes itself, so it
		// runs only once after a successful select.
		m_listView.Mapped += PreselectRow;
	}

	/// <summary>
	/// Selects row which includes current font.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
	private void PreselectRow(object sender, EventArgs e)
	{
		// select actual row
		var model = (BindingListModel<KeyValuePair<string, string>>) m_listView.Model;
		// Uses FindSelectedFont, an exact case-sensitive name match against the edited font.
		var index = model.IndexOf(FindSelectedFont);

		// If the font's name is not in the list, the first row is chosen. If the list is empty,
		// the early return skips the unsubscribe, so the handler runs again on the next map.
		if (index < 0)
		{
			if (model.Count <= 0)
				return;

			index = 0;
		}
		m_listView.Selection.Select(index);
		m_listView.FocusRow(index, true);
		m_listView.CenterRow(index);
		// unsubscribe mapped 
		m_listView.Mapped -= PreselectRow;
	}

	/// <summary>
	/// Initializes dialog controls.
	/// </summary>
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgChooseFont.Title = Translator.GetString(StringDecoder.Decode(-653586738));
		chkBold.Label = Translator.GetString(StringDecoder.Decode(-653586736));
		chkItalic.Label = Translator.GetString(StringDecoder.Decode(-653586707));
		chkUnderline.Label = Translator.GetString(StringDecoder.Decode(-653586696));
		chkStrikeThrough.Label = Translator.GetString(StringDecoder.Decode(-653586808));
		lblSize.SetText(Translator.GetString(StringDecoder.Decode(-653586785)));

		btnOK.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-653586773)), false);
		btnCancel.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-653586782)), false);
	}

	private void FillPreview()
	{
		// With no selected family no font is built, and the preview keeps its last font.
		if (m_listView.Selection.Count > 0)
		{
			// Only family, bold, italic and size go into the Pango name, so the preview never
			// shows underline or strike-through.
			var pangoName = FontConverter.GetPangoName(((KeyValuePair<string, string>) m_listView.Model[m_listView.Selection[0]]).Key, chkBold.Active,
			                                           chkItalic.Active, spbSize.Value);
			txtPreview.ModifyFont(FontDescription.FromString(pangoName));
		}
	}

	private void ChkBoldToggled(object sender, EventArgs e)
	{
		FillPreview();
	}

	private void ChkItalicToggled(object sender, EventArgs e)
	{
		FillPreview();
	}

	private void GridSelectionChanged(object sender, EventArgs e)
	{
		FillPreview();
	}

	private void BtnOKClicked(object sender, EventArgs e)
	{
		// text
		if (m_listView.Selection.Count > 0)
			m_font.Name = ((KeyValuePair<string, string>) m_listView.Model[m_listView.Selection[0]]).Key;
		m_font.Bold = chkBold.Active;
		m_font.Italic = chkItalic.Active;
		m_font.Underline = chkUnderline.Active;
		m_font.StrikeThrought = chkStrikeThrough.Active;
		// Update applies any text typed in the spin button but not yet committed, so Value
		// includes it.
		spbSize.Update();
		// The spin button's double value is narrowed to the font's float size.
		m_font.Size = (float)spbSize.Value;
		dlgChooseFont.Respond(ResponseType.Ok);
	}

	private void BtnCancelClicked(object sender, EventArgs e)
	{
		dlgChooseFont.Respond(ResponseType.Cancel);
	}

	/// <summary>
	/// The predicate PreselectRow passes to IndexOf.
	/// </summary>
	private bool FindSelectedFont(KeyValuePair<string, string> property)
	{
		return property.Key == GetEditedFont().Name;
	}
}

/// <summary>
/// Has no widget of its own and only forwards the row's style changes to its parent table.
/// </summary>
internal class TableRowStyleBinder : ComponentBinding<TableRow>
{

	public TableRowStyleBinder()
	{
	}

	public override Widget GetWidget()
	{
		return null;
	}

	public override void Rebuild()
	{
		// Removing the handler before adding it keeps exactly one subscription, however often
		// Rebuild runs.
		GetComponent().Style.PropertyChanged -= OnOwnerPropertyChanged;
		GetComponent().Style.PropertyChanged += OnOwnerPropertyChanged;
	}

	private void OnOwnerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		var owner = GetComponent();
		if (owner == null)
			return;

		// The row style is turned into a string with ToString and loaded into the table's target
		// style. A null parent casts to null, and the ?. then skips the load; a parent of another
		// type throws InvalidCastException.
		TargetStyle((Table) owner.Parent)?.LoadFromString(owner.Style.ToString());
	}

	/// <summary>The table's style that the row's style goes to: the footer style.</summary>
	protected virtual ObjectStyle TargetStyle(Table table) => table?.FooterStyle;
}

/// <summary>
/// A horizontal box that can serve as a document page; it offers only a NullEditor as its view.
/// </summary>
internal sealed class DesignScopeHBox : Warehouse.Component.Documenting.HBox, IDocumentPage
{
	public DesignScopeHBox()
	{
	}

	public DesignScopeHBox(XElement element, BindableFieldsContainer dataContainer) : base(element, dataContainer)
	{
	}

	public string Name => Translator.GetString(StringDecoder.Decode(-653587837));

	public IPageView View()
	{
		return new NullEditor();
	}

	public override object Clone()
	{
		// The DesignScope stays open while base.Clone runs and is disposed once the clone is
		// returned.
		using (new DesignScope())
			return base.Clone();
	}
}
