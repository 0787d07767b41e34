/*
 * Shows a touch-screen dialog of large picture buttons, one per ItemTypeChoice value, and reports
 * which one the user tapped. InitializeForm loads the Glade layout that fills the [Widget] fields,
 * gives each button a picture, hides or disables some buttons based on configuration and access
 * rights, and wires each button's Clicked handler to store its choice and answer the dialog with
 * ResponseType.Ok. InitializeFormStrings then sets the title and icon and puts a bold, large,
 * centred caption into each button's paired Alignment. After an Ok response a caller reads
 * GetSelectedItemType; Cancel answers without changing the stored choice.
 */
using System.ComponentModel;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal partial class ItemTypeChooseDialog : DialogBase
{
	#region Fields

	/// <summary>
	/// Glade#'s Widget attribute binds each of these fields by name to the widget with the same id
	/// in the loaded layout, so renaming a field or a widget id breaks the binding; each button has
	/// a matching Alignment that receives its text caption.
	/// </summary>
	[Widget]
	private Dialog dlgItemTypeChoose;
	[Widget]
	private Button btnCancel;
	[Widget]
	private Button btnItem;
	[Widget]
	private Alignment algItem;
	[Widget]
	private Button btnOperatorReport;
	[Widget]
	private Alignment algOperatorReport;
	[Widget]
	private Button btnManagerReport;
	[Widget]
	private Alignment algManagerReport;
	[Widget]
	private Button btnNote;
	[Widget]
	private Alignment algNote;
	[Widget]
	private Button btnLoyalty;
	[Widget]
	private Alignment algLoyalty;
	[Widget]
	private Button btnEmptyGroup;
	[Widget]
	private Alignment algEmptyGroup;
	[Widget]
	private Button btnItemsGroup;
	[Widget]
	private Alignment algItemsGroup;
	[Widget]
	private Button btnItemsGroupRecursive;
	[Widget]
	private Alignment algItemsGroupRecursive;
	[Widget]
	private Button btnPayment;
	[Widget]
	private Alignment algPayment;
	[Widget]
	private Button btnAdvance;
	[Widget]
	private Alignment algAdvance;
	[Widget]
	private Button btnSearch;
	[Widget]
	private Alignment algSearch;
	[Widget]
	private Button btnPrintDuplicate;
	[Widget]
	private Alignment algPrintDuplicate;
	[Widget]
	private Button btnKeypad;
	[Widget]
	private Alignment algKeypad;
	[Widget]
	private Button btnSearchByCode;
	[Widget]
	private Alignment algSearchByCode;
	[Widget]
	private Button btnSearchByBarcode;
	[Widget]
	private Alignment algSearchByBarcode;
	[Widget]
	private Button btnRegisterCash;
	[Widget]
	private Alignment algRegisterCash;
	[Widget]
	private Button btnPriceChecker;
	[Widget]
	private Alignment algPriceChecker;
	[Widget]
	private Button btnReturn;
	[Widget]
	private Alignment algReturn;

	/// <summary>
	/// Only the button handlers or SetSelectedItemType set this; Cancel leaves it unchanged, so
	/// after a Cancel it still holds the previous choice or the enum's default value.
	/// </summary>
	private ItemTypeChoice selectedItemType;

	#endregion

	#region Constructors

	public ItemTypeChooseDialog()
	{
		this.Initialize();
	}

	#endregion

	#region Properties

	/// <summary>
	/// Returns the dialog control.
	/// </summary>
	public override Dialog DialogControl
	{
		// Null until InitializeForm has loaded the Glade layout.
		get	{ return this.dlgItemTypeChoose; }
	}

	/// <summary>
	/// Gets the help file for dialog.
	/// </summary>
	public override string HelpFile
	{
		get {return "TODO:/help/warehouse/reg_demo_iter/reg_demo_file.htm"; }
	}

	#endregion

	#region Methods

	public ItemTypeChoice GetSelectedItemType()
	{
		return this.selectedItemType;
	}

	public void SetSelectedItemType(ItemTypeChoice value)
	{
		this.selectedItemType = value;
	}

	/// <summary>
	/// Initializes the form.
	/// </summary>
	protected override void InitializeForm()
	{
		// Must run first, because every widget field used below stays null until the layout is
		// loaded and bound.
		ComponentHelper.LoadLocalGlade(this, "TouchScreen/Startup/Dialogs/TouchScreenChooseOperationType.glade", "dlgItemTypeChoose");

		// Several buttons share the same picture, so only the caption added in
		// InitializeFormStrings tells them apart.
		this.btnItem.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Items.png"));
		this.btnOperatorReport.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Purchase.png"));
		this.btnManagerReport.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Purchase.png"));
		this.btnNote.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Waybill.png"));
		// Without a configured loyalty provider the loyalty button is hidden, not merely disabled.
		this.btnLoyalty.Visible = LoyaltyProvider.IsProviderConfigured();
		this.btnLoyalty.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/NewSale.png"));
		this.btnEmptyGroup.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/BarcodeSetup.png"));
		this.btnItemsGroup.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/BarcodeSetup.png"));
		this.btnItemsGroupRecursive.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/BarcodeSetup.png"));
		this.btnPayment.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/NewSale.png"));
		this.btnAdvance.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/NewSale.png"));
		this.btnSearch.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Recepts.png"));
		this.btnPrintDuplicate.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Purchase.png"));
		this.btnKeypad.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Invoice.png"));
		this.btnSearchByCode.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Recepts.png"));
		this.btnSearchByBarcode.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Recepts.png"));
		this.btnRegisterCash.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Purchase.png"));
		this.btnPriceChecker.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Items.png"));
		this.btnReturn.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Waybill.png"));
		this.btnCancel.SetChildImage(FormHelper.LoadImage("TouchScreen/Startup/Pictures/Exit.png"));
		
		// Widget Creating and Showing
		base.InitializeForm();
		// Captions are added after base.InitializeForm has run, which is why GetLabel shows each
		// one itself.
		this.InitializeFormStrings();

		// Widget Event Handling.
		this.btnItem.Sensitive = BusinessDomain.RestrictionTree.HasAccess("demo_items");
		this.btnItem.Clicked += delegate(object sender, System.EventArgs args)
		{
			// The choice is stored before Respond so that whatever the response unblocks, such as
			// a running Dialog.Run, already sees the new value.
			this.SetSelectedItemType(ItemTypeChoice.Item);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnOperatorReport.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.OperatorReport);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnManagerReport.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.ManagerReport);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnNote.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Note);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnLoyalty.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Loyalty);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnEmptyGroup.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.EmptyGroup);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnItemsGroup.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.ItemsGroup);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnItemsGroupRecursive.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.ItemsGroupRecursive);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnPayment.Sensitive = BusinessDomain.RestrictionTree.HasAccess("demo_items");
		this.btnPayment.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Payment);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnAdvance.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Advance);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnSearch.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Search);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnPrintDuplicate.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.PrintDuplicate);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnKeypad.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Keypad);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnSearchByCode.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.SearchByCode);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnSearchByBarcode.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.SearchByBarcode);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnRegisterCash.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.RegisterCash);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnPriceChecker.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.PriceChecker);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnReturn.Clicked += delegate(object sender, System.EventArgs args)
		{
			this.SetSelectedItemType(ItemTypeChoice.Return);
			this.dlgItemTypeChoose.Respond(ResponseType.Ok);
		};
		this.btnCancel.Clicked += delegate(object sender, System.EventArgs args)
		{
			// Answers Cancel without touching selectedItemType.
			this.dlgItemTypeChoose.Respond(ResponseType.Cancel);
		};
	}

	/// <summary>
	/// Initializes the form strings.
	/// </summary>
	protected override void InitializeFormStrings()
	{
		// Base string setup runs before this dialog's own title, icon and captions.
		base.InitializeFormStrings();
		this.dlgItemTypeChoose.Title = Translator.GetString("Choose item type", "TouchScreen");
		this.dlgItemTypeChoose.Icon = FormHelper.LoadImage("Pos/Startup/Pictures/Main/Connection.png").Pixbuf;

		// One style is shared by every caption, so all of them are bold and large.
		PangoStyle style = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Big };

		// Each Alignment is a Gtk.Bin and holds a single child, so this method must run only once
		// per dialog; a second call would try to add a second caption.
		this.algItem.Add(this.GetLabel(style, Translator.GetString("Sale Item")));
		this.algOperatorReport.Add(this.GetLabel(style, Translator.GetString("XZ Report")));
		this.algManagerReport.Add(this.GetLabel(style, Translator.GetString("ZZ Report")));
		this.algNote.Add(this.GetLabel(style, Translator.GetString("X Report")));
		this.algLoyalty.Add(this.GetLabel(style, Translator.GetString("Waybill")));
		this.algEmptyGroup.Add(this.GetLabel(style, Translator.GetString("Empty Group")));
		this.algItemsGroup.Add(this.GetLabel(style, Translator.GetString("Item Group")));
		this.algItemsGroupRecursive.Add(this.GetLabel(style, Translator.GetString("Item Group Recursive")));
		this.algPayment.Add(this.GetLabel(style, Translator.GetString("Payment")));
		this.algAdvance.Add(this.GetLabel(style, Translator.GetString("Advance")));
		this.algSearch.Add(this.GetLabel(style, Translator.GetString("Search")));
		this.algPrintDuplicate.Add(this.GetLabel(style, Translator.GetString("Print Duplicate")));
		this.algKeypad.Add(this.GetLabel(style, Translator.GetString("Keypad")));
		this.algSearchByCode.Add(this.GetLabel(style, Translator.GetString("Search in Item Code")));
		this.algSearchByBarcode.Add(this.GetLabel(style, Translator.GetString("Search in Item Barcode")));
		this.algRegisterCash.Add(this.GetLabel(style, Translator.GetString("Cash")));
		this.algPriceChecker.Add(this.GetLabel(style, Translator.GetString("Item Properties")));
		this.algReturn.Add(this.GetLabel(style, Translator.GetString("Closing")));

		this.btnCancel.SetChildLabelText(Translator.GetString("Close application"), false);
	}

	/// <summary>
	/// Builds a centred, wrapping caption from the Pango markup that the style produces for the
	/// text.
	/// </summary>
	private WrapLabel GetLabel(PangoStyle style, string text)
	{
		WrapLabel label = new WrapLabel
		{
			Markup = style.GetMarkup(text),
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center,
			VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Center
		};

		// A new Gtk widget starts hidden, and this caption is created after the dialog's widgets
		// were shown, so it must be shown here or it would not appear.
		label.Show();

		return label;
	}
	#endregion
}
