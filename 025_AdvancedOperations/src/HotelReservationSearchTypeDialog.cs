/*
 * A Glade-based dialog that lets the user pick one hotel reservation search type from a list of
 * large buttons. The constructor loads the Glade layout and then adds one button per type given.
 * Clicking a button stores that type and answers the dialog with Ok; the Close button answers with
 * Cancel. After Run returns Ok, the caller reads the choice with GetSelectedSearchType.
 */
using System;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Object = System.Object;

sealed class HotelReservationSearchTypeDialog: DialogBase
{
	[Widget]
	private Dialog dlgChooseHotelReservationSearchType;

	[Widget]
	private VBox vboSearchTypes;

	[Widget]
	private Button btnClose;

	/// <summary>
	/// Set only by a search-type button or by SetSelectedSearchType; a Cancel response leaves it as
	/// it was.
	/// </summary>
	private HotelReservationSearchType selectedSearchType;

	/// <summary>
	/// Initialize comes before the buttons are created because they are packed into vboSearchTypes,
	/// which the Glade load fills in.
	/// </summary>
	public HotelReservationSearchTypeDialog(HotelReservationSearchType[] searchTypes)
	{
		this.Initialize();
		this.CreateSearchTypeButtons(searchTypes);
	}

	public override Dialog DialogControl
	{
		get { return this.dlgChooseHotelReservationSearchType; }
	}

	/// <summary>
	/// Returning false keeps this dialog's settings from being saved by the base class.
	/// </summary>
	protected override Boolean SaveDialogSettings
	{
		get { return false; }
	}

	public HotelReservationSearchType GetSelectedSearchType()
	{
		return this.selectedSearchType;
	}

	public void SetSelectedSearchType(HotelReservationSearchType searchType)
	{
		this.selectedSearchType = searchType;
	}

	protected override void InitializeForm()
	{
		// Loads the layout that binds the [Widget] fields; every later line in this method uses
		// those fields.
		ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290989428), StringResolver.ResolveString(-1290989352));

		this.dlgChooseHotelReservationSearchType.Icon = FormHelper.LoadImage(StringResolver.ResolveString(-1290931937)).Pixbuf;

		this.btnClose.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290942871)));

		base.InitializeForm();
		this.InitializeFormStrings();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		this.dlgChooseHotelReservationSearchType.Title = Translator.GetString(StringResolver.ResolveString(-1290989518));
		this.btnClose.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290944216)), false);
	}

	/// <summary>
	/// Buttons follow the order of the array. Each click handler captures its own foreach variable,
	/// so each button reports its own type.
	/// </summary>
	private void CreateSearchTypeButtons(HotelReservationSearchType[] searchTypes)
	{
		foreach (HotelReservationSearchType type in searchTypes)
		{
			Button button = new Button(this.CreateSearchTypeContent(type));
			button.Clicked += delegate
			                  {
				                  this.SetSelectedSearchType(type);
				                  this.dlgChooseHotelReservationSearchType.Respond(ResponseType.Ok);
			                  };

			button.ShowAll();
			this.vboSearchTypes.PackStart(button, true, true, 0);
		}
	}

	private Alignment CreateSearchTypeContent(HotelReservationSearchType searchType)
	{
		String t;

		// A value outside the five handled cases throws ArgumentOutOfRangeException, which aborts
		// the constructor.
		switch (searchType)
		{
			case HotelReservationSearchType.Room:
				t = Translator.GetString(StringResolver.ResolveString(-1290989566));

				break;

			case HotelReservationSearchType.Guest:
				t = Translator.GetString(StringResolver.ResolveString(-1290989457));

				break;

			case HotelReservationSearchType.Key:
				t = Translator.GetString(StringResolver.ResolveString(-1290989451));

				break;

			case HotelReservationSearchType.Company:
				t = Translator.GetString(StringResolver.ResolveString(-1290989503));

				break;

			case HotelReservationSearchType.Event:
				t = Translator.GetString(StringResolver.ResolveString(-1290989143));

				break;

			default:
				throw new ArgumentOutOfRangeException(StringResolver.ResolveString(-1290989129), searchType, null);
		}

		VBox container = new VBox
		                 {
			                 Spacing = 20
		                 };

		Label label = new Label
		              {
			              Markup = new PangoStyle
			                       {
				                       Size = PangoStyle.TextSize.Small,
				                       Bold = true,
				                       Text = t
			                       }
		              };
		label.Xalign = 0.0f;
		container.PackStart(label);

		HBox content = new HBox
		               {
			               Spacing = 4
		               };
		content.PackStart(FormHelper.LoadImage(StringResolver.ResolveString(-1290989174)), false, true, 10);
		content.PackStart(container, true, true, 10);

		Alignment alignment = new Alignment(0, 0, 1, 1)
		                      {
			                      TopPadding = 4,
			                      BottomPadding = 4,
			                      LeftPadding = 4,
			                      RightPadding = 4
		                      };
		alignment.Add(content);

		return alignment;
	}

	/// <summary>
	/// Answers Cancel without touching selectedSearchType.
	/// </summary>
	private void btnClose_Clicked(Object o, EventArgs a)
	{
		this.dlgChooseHotelReservationSearchType.Respond(ResponseType.Cancel);
	}
}
