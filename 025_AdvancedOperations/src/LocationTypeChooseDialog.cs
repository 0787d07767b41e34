/*
 * A small modal dialog that asks whether to create a single location or a location group. Its
 * widgets come from a local Glade file. Each choice button stores a LocationChoice and then
 * responds Ok, while Cancel responds Cancel and leaves the stored choice unchanged. A caller runs
 * the dialog and reads GetChoice after Ok.
 */
using System;

using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class LocationTypeChooseDialog : DialogBase
{
  public enum LocationChoice
  {
    Location,
    LocationsGroup
  }

  [Glade.Widget]
  private Dialog dlgLocationTypeChoose;
  [Glade.Widget]
  private Button btnCancel;
  [Glade.Widget]
  private Button btnLocation;
  [Glade.Widget]
  private Alignment algLocation;
  [Glade.Widget]
  private Button btnLocationsGroup;
  [Glade.Widget]
  private Alignment algLocationsGroup;

  /// <summary>
  /// Starts as Location, the enum's first value, until a button or SetChoice changes it.
  /// </summary>
  private LocationChoice choice;

  public LocationTypeChooseDialog()
  {
    Initialize();
  }

  public override Dialog DialogControl
  {
    get { return dlgLocationTypeChoose; }
  }

  public override string HelpFile
  {
    get
    {
      return "locationtypechoose";
    }
  }

  /// <summary>
  /// Returns the kind of location that was selected
  /// </summary>
  public LocationChoice GetChoice()
  {
    return choice;
  }

  public void SetChoice(LocationChoice value)
  {
    choice = value;
  }

  protected override void InitializeForm()
  {
    // Loaded first so the Glade.Widget fields are bound before images, captions and handlers are
    // attached to them.
    this.LoadLocalGlade("LocationTypeGtkBuilder.glade", "dlgLocationTypeChoose");

    btnLocation.SetChildImage(FormHelper.LoadImage("location"));
    btnLocationsGroup.SetChildImage(FormHelper.LoadImage("groups"));
    btnCancel.SetChildImage(FormHelper.LoadImage("close"));

    base.InitializeForm();
    InitializeFormStrings();

    btnLocation.Clicked += BtnLocation_Clicked;
    btnLocationsGroup.Clicked += BtnLocationsGroup_Clicked;
    btnCancel.Clicked += BtnCancel_Clicked;
  }

  protected override void InitializeFormStrings()
  {
    base.InitializeFormStrings();

    this.dlgLocationTypeChoose.Title = Translator.GetString("Create new location");
    this.dlgLocationTypeChoose.Icon = FormHelper.LoadImage("location_add").Pixbuf;
    // Button captions are bold wrapping labels placed in the alignments, not plain button text.
    var pang = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Normal };

    this.algLocation.Add(Label(pang, Translator.GetString("Location")));
    this.algLocationsGroup.Add(Label(pang, Translator.GetString("Location group")));
    btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
  }

  private static Gtk.Widget Label(PangoStyle pang, string text)
  {
    var label = new WrapLabel
    {
      Markup = pang.GetMarkup(text),
      HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left,
      VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Center
    };
    label.Show();
    return label;
  }

  //Event handlers

  void BtnLocation_Clicked(object sender, EventArgs e)
  {
    // The choice is stored before Respond, so it is already set when the dialog run returns Ok.
    SetChoice(LocationChoice.Location);
    dlgLocationTypeChoose.Respond(ResponseType.Ok);
  }

  void BtnLocationsGroup_Clicked(object sender, EventArgs e)
  {
    SetChoice(LocationChoice.LocationsGroup);
    dlgLocationTypeChoose.Respond(ResponseType.Ok);
  }

  void BtnCancel_Clicked(object sender, EventArgs e)
  {
    dlgLocationTypeChoose.Respond(ResponseType.Cancel);
  }
}
