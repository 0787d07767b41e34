/*
 * Runs a modal dialog where the user chooses how an upper, central and lower banner image, a
 * background image and a background colour are customised, and whether a version is shown. The
 * constructor takes the caller's starting states. InitializeForm wires one button per item: each
 * opens a sub-dialog and, on a confirming response, updates the matching state field and redraws
 * its value label. InitializeFormStrings sets the texts and, without a valid secondary licence
 * status, disables every item except the upper image and the version box. After the dialog ends,
 * the caller reads the final choices through the accessor methods.
 */
using System;
using GLib;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Warehouse.Widgets.Dialogs;
using Object = GLib.Object;

namespace Warehouse.AdvancedOperations
{
	/// <summary>
	/// State fields change only inside the button and toggle handlers, so the accessors return the
	/// caller's original values for any item the user never confirmed.
	/// </summary>
	internal sealed class CustomizationDialog : DialogBase
	{
		/// <summary>
		/// Resource name of an image loaded from this assembly and placed at (15, 15) in the
		/// layout.
		/// </summary>
		private readonly string bannerImageName;

		/// <summary>
		/// Passed to every ImageCustomization and to CustomConfig.GetOrNew, so all items are stored
		/// under the same key.
		/// </summary>
		private readonly string customizationKey;

		[Widget]
		private Dialog dlgCustomization;

		[Widget]
		private Button btnUpperImage;

		[Widget]
		private Label lblUpperImage;

		[Widget]
		private Label lblUpperImageValue;

		[Widget]
		private Button btnCentralImage;

		[Widget]
		private Label lblCentralImage;

		[Widget]
		private Label lblCentralImageValue;

		[Widget]
		private Label lblCentralImageWarning;

		[Widget]
		private Button btnLowerImage;

		[Widget]
		private Label lblLowerImage;

		[Widget]
		private Label lblLowerImageValue;

		[Widget]
		private Label lblLowerImageWarning;

		[Widget]
		private Button btnBackgroundImage;

		[Widget]
		private Label lblBackgroundImage;

		[Widget]
		private Label lblBackgroundImageValue;

		[Widget]
		private Label lblBackgroundImageWarning;

		[Widget]
		private Button btnBackgroundColor;

		[Widget]
		private Label lblBackgroundColor;

		[Widget]
		private Label lblBackgroundColorValue;

		[Widget]
		private Label lblBackgroundColorWarning;

		[Widget]
		private Layout layout;

		[Widget]
		private Label lblProWarning;

		[Widget]
		private CheckButton chkShowVersion;

		[Widget]
		private Button btnOK;

		[Widget]
		private Button btnCancel;

		/// <summary>
		/// Each state starts as the caller's value and is replaced only when its sub-dialog returns
		/// Ok, or Reject for the colour.
		/// </summary>
		private CustomizableImageState upperImageState;

		private CustomizableImageState centralImageState;

		private CustomizableImageState lowerImageState;

		private CustomizableImageState backgroundImageState;

		private CustomizableImageState backgroundColorState;

		/// <summary>
		/// Updated on every toggle of chkShowVersion, so it always mirrors the box rather than the
		/// value passed in.
		/// </summary>
		private bool showVersion;

		/// <summary>
		/// Handed to each ImageCustomization as its nullable owner id. The background colour uses
		/// the current workstation id instead.
		/// </summary>
		private readonly long ownerId;

		/// <summary>
		/// All fields are assigned before Initialize is called, because the form-building overrides
		/// read them.
		/// </summary>
		public CustomizationDialog(string bannerImage, string key, CustomizableImageState upperState, CustomizableImageState centralState, CustomizableImageState lowerState, CustomizableImageState backgroundState, CustomizableImageState colorState, bool versionShown, long owner)
		{
			this.bannerImageName = bannerImage;
			this.customizationKey = key;
			this.upperImageState = upperState;
			this.centralImageState = centralState;
			this.lowerImageState = lowerState;
			this.backgroundImageState = backgroundState;
			this.backgroundColorState = colorState;
			this.showVersion = versionShown;
			this.ownerId = owner;
			Initialize();
		}

		public override Dialog DialogControl
		{
			get
			{
				return dlgCustomization;
			}
		}

		protected override bool SaveDialogSettings
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The accessors are meant to be read after the dialog has run and reflect the latest
		/// confirmed choices.
		/// </summary>
		public CustomizableImageState UpperImageState()
		{
			return upperImageState;
		}

		public CustomizableImageState CentralImageState()
		{
			return centralImageState;
		}

		public CustomizableImageState LowerImageState()
		{
			return lowerImageState;
		}

		public CustomizableImageState BackgroundImageState()
		{
			return backgroundImageState;
		}

		public CustomizableImageState BackgroundColorState()
		{
			return backgroundColorState;
		}

		public bool ShowVersion()
		{
			return showVersion;
		}

		protected override void InitializeForm()
		{
			// Loading the Glade file must come first: it binds the [Widget] fields, and every
			// later line dereferences them.
			ComponentHelper.LoadLocalGlade(this, "GUI/ax.glade", "dlgCustomization");
			btnOK.SetChildImage(FormHelper.LoadImage("dialog-ok.png"), null);
			btnCancel.SetChildImage(FormHelper.LoadImage("dialog-cancel.png"), null);
			base.InitializeForm();
			InitializeFormStrings();
			Image image = ComponentHelper.LoadImage(typeof(CustomizationDialog).Assembly, bannerImageName);
			image.Show();
			// The banner goes at (15, 15) and the placeholder image at the layout origin.
			layout.Put(image, 15, 15);
			Image placeholderImage = ComponentHelper.LoadImage(typeof(CustomizationDialog).Assembly, "placeholder.png");
			placeholderImage.Show();
			layout.Put(placeholderImage, 0, 0);
			// Every image handler captures this object, so a folder chosen under one button
			// becomes the starting folder for the next.
			Configuration addin = Configuration.Addin;
			btnUpperImage.Clicked += delegate(object sender, EventArgs e)
			{
				// Unlike the other three image items, the upper image passes false as the first
				// flag. Its label is compared with Default, so it turns bold only when the state
				// is not Default.
				using (ImageCustomization imageCustomization = new ImageCustomization("Upper Image", customizationKey, "Upper Banner", upperImageState, new long?(ownerId), () => addin.LastChooseItemImageFolder, delegate(string folder)
				{
					addin.LastChooseItemImageFolder = folder;
				}, false, false, 5000, SlideShowEffect.None, false))
				{
					// Any response other than Ok leaves both the state and the label unchanged.
					// The using block disposes the sub-dialog on every path.
					if (imageCustomization.Run() == ResponseType.Ok)
					{
						upperImageState = imageCustomization.ImageState;
						lblUpperImageValue.SetMarkup(GetStateStyle(upperImageState, CustomizableImageState.Default));
					}
				}
			};
			btnCentralImage.Clicked += delegate(object sender, EventArgs e)
			{
				using (ImageCustomization imageCustomization = new ImageCustomization("Upper Image", customizationKey, "Central Banner", centralImageState, new long?(ownerId), () => addin.LastChooseItemImageFolder, delegate(string folder)
				{
					addin.LastChooseItemImageFolder = folder;
				}, true, false, 5000, SlideShowEffect.None, false))
				{
					if (imageCustomization.Run() == ResponseType.Ok)
					{
						centralImageState = imageCustomization.ImageState;
						// Compared with Custom: a central image that is set shows "(set)" in plain
						// text, while "(default)" or "(disabled)" show in bold.
						lblCentralImageValue.SetMarkup(GetStateStyle(centralImageState, CustomizableImageState.Custom));
					}
				}
			};
			btnLowerImage.Clicked += delegate(object sender, EventArgs e)
			{
				using (ImageCustomization imageCustomization = new ImageCustomization("Upper Image", customizationKey, "Lower Banner", lowerImageState, new long?(ownerId), () => addin.LastChooseItemImageFolder, delegate(string folder)
				{
					addin.LastChooseItemImageFolder = folder;
				}, true, false, 5000, SlideShowEffect.None, false))
				{
					if (imageCustomization.Run() == ResponseType.Ok)
					{
						lowerImageState = imageCustomization.ImageState;
						lblLowerImageValue.SetMarkup(GetStateStyle(lowerImageState, CustomizableImageState.Custom));
					}
				}
			};
			btnBackgroundImage.Clicked += delegate(object sender, EventArgs e)
			{
				using (ImageCustomization imageCustomization = new ImageCustomization("Upper Image", customizationKey, "Background Color", backgroundImageState, new long?(ownerId), () => addin.LastChooseItemImageFolder, delegate(string folder)
				{
					addin.LastChooseItemImageFolder = folder;
				}, true, false, 5000, SlideShowEffect.None, false))
				{
					if (imageCustomization.Run() == ResponseType.Ok)
					{
						backgroundImageState = imageCustomization.ImageState;
						lblBackgroundImageValue.SetMarkup(GetStateStyle(backgroundImageState, CustomizableImageState.Custom));
					}
				}
			};
			btnBackgroundColor.Clicked += delegate(object sender, EventArgs e)
			{
				// The colour itself is stored in a CustomConfig record keyed by the current
				// workstation id. Only the state flag travels back through BackgroundColorState.
				CustomConfig customConfig = CustomConfig.GetOrNew("Advanced Operations", customizationKey, "Background Color", string.Empty, null, new long?(BusinessDomain.CurrentWorkstation.Id), "Launcher/Windows", false);
				ColorSetting jsonData = customConfig.GetJsonData<ColorSetting>();
				using (ChooseColor chooseColor = new ChooseColor())
				{
					// The picker is preloaded with the stored colour, so reopening it shows the
					// last committed choice.
					chooseColor.Selection.CurrentColor = jsonData.ToGDKColor();
					// Only Ok and Reject are handled. Closing or cancelling the picker falls out
					// of the switch and leaves both the record and the state as they were.
					switch (chooseColor.Run())
					{
					case ResponseType.Ok:
					{
						ColorSetting colorSetting = chooseColor.Selection.CurrentColor.ToColorSetting();
						// The change is committed only when SetJsonData reports that it applied
						// the data.
						if (customConfig.SetJsonData(colorSetting))
						{
							customConfig.CommitChanges();
						}
						// After Ok, the colour is persisted here and the returned state marks it
						// set.
						backgroundColorState = CustomizableImageState.Custom;
						lblBackgroundColorValue.SetMarkup(GetStateStyle(CustomizableImageState.Custom, CustomizableImageState.Custom));
						return;
					}
					// Reject marks the colour disabled without touching the stored record. The
					// label reads "(disabled)" in bold, because None differs from Custom.
					case ResponseType.Reject:
						backgroundColorState = CustomizableImageState.None;
						lblBackgroundColorValue.SetMarkup(GetStateStyle(CustomizableImageState.None, CustomizableImageState.Custom));
						return;
					}
				}
			};
			// The initial value is set before Toggled is attached, so this assignment does not run
			// the handler.
			chkShowVersion.Active = showVersion;
			chkShowVersion.Toggled += delegate(object sender, EventArgs e)
			{
				showVersion = chkShowVersion.Active;
			};
			// OK and Cancel only end the dialog with a response. Nothing is saved here, and the
			// caller decides what to do with the accessors' values.
			btnOK.Clicked += delegate(object sender, EventArgs e)
			{
				dlgCustomization.Respond(ResponseType.Ok);
			};
			btnCancel.Clicked += delegate(object sender, EventArgs e)
			{
				dlgCustomization.Respond(ResponseType.Cancel);
			};
		}

		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();
			dlgCustomization.Title = Translator.GetString("Appearance Customization");
			LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
			// Counts as licensed only when a consumer instance exists and its secondary status is
			// Valid. A null consumer is treated as unlicensed.
			bool flag = consumer != null && consumer.GetSecondaryStatus() == LicenseConsumerStatus.Valid;
			PangoStyle pangoStyle = new PangoStyle
			{
				Text = Translator.GetString("You need to enable PRO features to use this."),
				Size = PangoStyle.TextSize.Large
			};
			// Without a licence, the warning turns dark red and four buttons are disabled, leaving
			// only the upper image and the version box editable.
			if (!flag)
			{
				pangoStyle.Color = Colors.DarkRed;
				btnCentralImage.Sensitive = false;
				btnLowerImage.Sensitive = false;
				btnBackgroundImage.Sensitive = false;
				btnBackgroundColor.Sensitive = false;
			}
			lblProWarning.SetMarkup(pangoStyle);
			lblUpperImage.SetText(Translator.GetString("Upper banner image:"));
			lblUpperImageValue.SetMarkup(GetStateStyle(upperImageState, CustomizableImageState.Default));
			lblCentralImage.SetText(Translator.GetString("Central banner image:"));
			// When unlicensed, the label is built from Custom against Custom, so it always reads
			// "(set)" in plain text, whatever the real central state is.
			lblCentralImageValue.SetMarkup(flag ? GetStateStyle(centralImageState, CustomizableImageState.Custom) : GetStateStyle(CustomizableImageState.Custom, CustomizableImageState.Custom));
			// The hint is dark green when licensed and dark red otherwise, matching the disabled
			// buttons. The same rule is repeated for each item below.
			lblCentralImageWarning.SetMarkup(new PangoStyle
			{
				Text = Translator.GetString("It's recommended to use a translucent image."),
				Color = (flag ? Colors.DarkGreen : Colors.DarkRed)
			});
			lblLowerImage.SetText(Translator.GetString("Lower banner image:"));
			lblLowerImageValue.SetMarkup(flag ? GetStateStyle(lowerImageState, CustomizableImageState.Custom) : GetStateStyle(CustomizableImageState.Custom, CustomizableImageState.Custom));
			lblLowerImageWarning.SetMarkup(new PangoStyle
			{
				Text = Translator.GetString("It's recommended to use a translucent image."),
				Color = (flag ? Colors.DarkGreen : Colors.DarkRed)
			});
			lblBackgroundImage.SetText(Translator.GetString("Background image:"));
			lblBackgroundImageValue.SetMarkup(flag ? GetStateStyle(backgroundImageState, CustomizableImageState.Custom) : GetStateStyle(CustomizableImageState.Custom, CustomizableImageState.Custom));
			lblBackgroundImageWarning.SetMarkup(new PangoStyle
			{
				Text = Translator.GetString("It's recommended to use a translucent image."),
				Color = (flag ? Colors.DarkGreen : Colors.DarkRed)
			});
			lblBackgroundColor.SetText(Translator.GetString("Background color:"));
			lblBackgroundColorValue.SetMarkup(flag ? GetStateStyle(backgroundColorState, CustomizableImageState.Custom) : GetStateStyle(CustomizableImageState.Custom, CustomizableImageState.Custom));
			lblBackgroundColorWarning.SetMarkup(new PangoStyle
			{
				Text = Translator.GetString("It's recommended to use a translucent image."),
				Color = (flag ? Colors.DarkGreen : Colors.DarkRed)
			});
			chkShowVersion.Label = Translator.GetString("Show _version");
			btnOK.SetChildLabelText(Translator.GetString("_Ok"));
			btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
		}

		/// <summary>
		/// Maps a state to a localised label and marks it bold when it differs from the item's
		/// reference state. For example, (None, Custom) gives "(disabled)" in bold, and (Default,
		/// Default) gives "(default)" in plain text.
		/// </summary>
		private PangoStyle GetStateStyle(CustomizableImageState state, CustomizableImageState defaultState)
		{
			string text;
			switch (state)
			{
			case CustomizableImageState.Default:
				text = Translator.GetString("(default)", "CustomizableImageState.Default");
				break;
			case CustomizableImageState.Custom:
				text = Translator.GetString("(set)", "CustomizableImageState.Default");
				break;
			case CustomizableImageState.None:
				text = Translator.GetString("(disabled)", "CustomizableImageState.Default");
				break;
			default:
				// Any enum value outside the three handled cases throws instead of producing a
				// label.
				throw new ArgumentOutOfRangeException("defaultImageState", state, null);
			}
			PangoStyle pangoStyle = new PangoStyle
			{
				Text = text,
				Size = PangoStyle.TextSize.Large
			};
			// Bold is how the dialog shows that an item differs from its usual setting.
			if (state != defaultState)
			{
				pangoStyle.Bold = true;
			}
			return pangoStyle;
		}
	}
}
