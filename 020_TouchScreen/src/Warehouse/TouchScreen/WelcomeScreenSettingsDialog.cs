/*
 * A Glade dialog for editing a kiosk's welcome-screen settings: a `KioskSettings` object is copied
 * into private fields, each slot is changed through its own sub-dialog, and the fields are written
 * back only when OK is clicked. The constructor binds the widgets, puts two preview images on the
 * layout and wires every button before `LoadSettings` fills the fields and value labels. The
 * upper, central, lower and background image buttons open an `ImageCustomization` dialog and keep
 * its result only on an Ok response. The background colour button is different: it writes the
 * chosen colour straight into a `CustomConfig` entry and keeps only the Default or Custom state in
 * a field. An accelerator handler on OK inserts a line break when the welcome-message box has
 * focus, and a flag makes the click that follows do nothing.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen.Kiosk;
using Warehouse.Widgets;
using Warehouse.Widgets.Dialogs;
using Button = Gtk.Button;
using Label = Gtk.Label;
using Layout = Gtk.Layout;

namespace Warehouse.TouchScreen
{
    /// <summary>
    /// Edits are held in the fields below until `SaveSettings` runs, so Cancel leaves the
    /// `settings` object untouched.
    /// </summary>
    internal sealed class WelcomeScreenSettingsDialog: DialogBase
    {
        [Widget] private Dialog dlgWelcomeScreenSettings;
        [Widget] private Button btnUpperImage;
        [Widget] private Label lblUpperImage;
        [Widget] private Label lblUpperImageValue;
        [Widget] private Button btnCentralImage;
        [Widget] private Label lblCentralImage;
        [Widget] private Label lblCentralImageValue;
        [Widget] private Button btnLowerImage;
        [Widget] private Label lblLowerImage;
        [Widget] private Label lblLowerImageValue;
        [Widget] private Button btnBackgroundImage;
        [Widget] private Label lblBackgroundImage;
        [Widget] private Label lblBackgroundImageValue;
        [Widget] private Button btnBackgroundColor;
        [Widget] private Label lblBackgroundColor;
        [Widget] private Label lblBackgroundColorValue;
        [Widget] private Layout layout;
        [Widget] private Label lblCustomWelcomeMessage;
        [Widget] private TextView txvCustomWelcomeMessage;
        [Widget] private Button btnOK;
        [Widget] private Button btnCancel;
        /// <summary>
        /// The object being edited. Only `LoadSettings` reads from it and only `SaveSettings`
        /// writes to it.
        /// </summary>
        private readonly KioskSettings settings;
        /// <summary>
        /// Working copies of each slot's state. They are replaced only when a sub-dialog returns
        /// Ok, or for the colour also on Reject.
        /// </summary>
        private CustomizableImageState upperImageState;
        private CustomizableImageState centralImageState;
        /// <summary>
        /// Only the central slot keeps its own slideshow speed and effect. The upper, lower and
        /// background dialogs are always given 5000 and `CrossFade`.
        /// </summary>
        private int    centralSlideShowSpeed;
        private SlideShowEffect centralSlideShowEffect;
        private CustomizableImageState lowerImageState;
        private CustomizableImageState backgroundImageState;
        private CustomizableImageState backgroundColorState;
        /// <summary>
        /// Parsed from the settings' JSON string in `LoadSettings`, and serialized from this same
        /// instance in `SaveSettings`.
        /// </summary>
        private LocalizationSet welcomeMessageLocalization;
        /// <summary>
        /// Set by `OnOkAccelCanActivate` when an accelerator is used inside the message box, and
        /// cleared by the next OK click, which then returns without saving.
        /// </summary>
        private bool skipOkClick;

        public WelcomeScreenSettingsDialog(KioskSettings settings, ScreenMode mode)
        {
            this.settings = settings;
            // Binds the `[Widget]` fields to the Glade definition. Every widget access below
            // depends on this call coming first.
            ComponentHelper.LoadLocalGlade(this, "WelcomeScreenSettings");
            dlgWelcomeScreenSettings.Title = Translator.GetString("Kiosk settings");
            // The upper preview depends on the mode: Light loads clock.png, and any other mode
            // loads question.png.
            var upperImage = ComponentHelper.LoadImage(typeof (WelcomeScreenSettingsDialog).Assembly, mode == ScreenMode.Light
                ? "clock.png"
                : "question.png");
            upperImage.Show();
            layout.Put(upperImage, 15, 15);
            var welcome = ComponentHelper.LoadImage(typeof (WelcomeScreenSettingsDialog).Assembly, "welcome.png");
            welcome.Show();
            layout.Put(welcome, 0, 0);
            // Captured by every image handler, so each image dialog starts in, and updates, one
            // shared last-used folder, whichever slot opened it.
            var addin = KioskConfiguration.Addin;
            btnUpperImage.Clicked += (sender, args) =>
                                     {
                                         // The upper image is the only slot whose baseline is
                                         // None. It passes false for the first two flags, while
                                         // lower and background pass true and false.
                                         var dialog = new ImageCustomization("Kiosk image selection", settings.Name, "Upper-side image",
                                                                             upperImageState, null,
                                                                             () => addin.LastKioskImageFolder,
                                                                             value => addin.LastKioskImageFolder = value,
                                                                             false, false, 5000, SlideShowEffect.CrossFade, false);
                                         // The dialog is disposed whatever the response. Any
                                         // response other than Ok keeps the previous state and
                                         // label.
                                         using (dialog)
                                         {
                                             if (dialog.Run() == ResponseType.Ok)
                                             {
                                                 upperImageState = dialog.ImageState;
                                                 lblUpperImageValue.SetMarkup(GetStateMarkup(upperImageState, CustomizableImageState.None));
                                             }
                                         }
                                     };
            btnCentralImage.Clicked += (sender, args) =>
                                       {
                                           // Only the central slot passes true for all three flags
                                           // and passes its current speed and effect instead of
                                           // the fixed defaults.
                                           var dialog = new ImageCustomization("Kiosk image selection", settings.Name, "Central image",
                                                                               centralImageState, null,
                                                                               () => addin.LastKioskImageFolder,
                                                                               value => addin.LastKioskImageFolder = value,
                                                                               true, true, centralSlideShowSpeed, centralSlideShowEffect, true);
                                           using (dialog)
                                           {
                                               if (dialog.Run() == ResponseType.Ok)
                                               {
                                                   centralImageState = dialog.ImageState;
                                                   // Speed and effect are read back together with the
                                                   // state, so the next opening shows the values just
                                                   // chosen.
                                                   centralSlideShowSpeed = dialog.SlideShowSpeed;
                                                   centralSlideShowEffect = dialog.SlideShowEffect;
                                                   lblCentralImageValue.SetMarkup(GetStateMarkup(centralImageState, CustomizableImageState.Default));
                                               }
                                           }
                                       };
            btnLowerImage.Clicked += (sender, args) =>
                                     {
                                         var dialog = new ImageCustomization("Kiosk image selection", settings.Name, "Lower-side image",
                                                                             lowerImageState, null,
                                                                             () => addin.LastKioskImageFolder,
                                                                             value => addin.LastKioskImageFolder = value,
                                                                             true, false, 5000, SlideShowEffect.CrossFade, false);
                                         using (dialog)
                                         {
                                             if (dialog.Run() == ResponseType.Ok)
                                             {
                                                 lowerImageState = dialog.ImageState;
                                                 lblLowerImageValue.SetMarkup(GetStateMarkup(lowerImageState, CustomizableImageState.Default));
                                             }
                                         }
                                     };
            btnBackgroundImage.Clicked += (sender, args) =>
                                          {
                                              var dialog = new ImageCustomization("Kiosk image selection", settings.Name, "Background image",
                                                                                  backgroundImageState, null,
                                                                                  () => addin.LastKioskImageFolder,
                                                                                  value => addin.LastKioskImageFolder = value,
                                                                                  true, false, 5000, SlideShowEffect.CrossFade, false);
                                              using (dialog)
                                              {
                                                  if (dialog.Run() == ResponseType.Ok)
                                                  {
                                                      backgroundImageState = dialog.ImageState;
                                                      lblBackgroundImageValue.SetMarkup(GetStateMarkup(backgroundImageState, CustomizableImageState.Default));
                                                  }
                                              }
                                          };
            btnBackgroundColor.Clicked += (sender, args) =>
                                          {
                                              // The colour is not held in `settings`. It lives in
                                              // a `CustomConfig` entry that is found or created
                                              // from these keys and the ".color." argument.
                                              var config   = CustomConfig.GetOrNew("Kiosk image selection", settings.Name, "Background image", string.Empty, null, null, ".color.");
                                              // The stored colour is read here to seed the picker,
                                              // so it opens on the last saved choice.
                                              var setting  = config.GetJsonData<ColorSetting>();
                                              var dialog   = new ChooseColor();
                                              using (dialog)
                                              {
                                                  dialog.Selection.CurrentColor = setting.ToGDKColor();
                                                  var response = dialog.Run();
                                                  // OK stores the picked colour and marks the state
                                                  // Custom, bold because it differs from the
                                                  // Default baseline. Reject falls through to
                                                  // reset to Default. Any other response, such
                                                  // as Cancel or closing, leaves everything unchanged.
                                                  if (response == ResponseType.Ok)
                                                  {
                                                      setting = dialog.Selection.CurrentColor.ToColorSetting();
                                                      // `CommitChanges` runs only when `SetJsonData`
                                                      // returns true. The commit happens immediately,
                                                      // before the outer dialog's OK or Cancel.
                                                      if (config.SetJsonData(setting))
                                                          config.CommitChanges();
                                                      backgroundColorState = CustomizableImageState.Custom;
                                                      lblBackgroundColorValue.SetMarkup(GetStateMarkup(CustomizableImageState.Custom, CustomizableImageState.Default));
                                                      // Returning here skips the reset to Default below.
                                                      return;
                                                  }
                                                  else if (response != ResponseType.Reject)
                                                      return;
                                              }
                                              // Reached only on Reject. The state goes back to
                                              // Default, but the colour already stored in the
                                              // config entry is not touched.
                                              backgroundColorState = CustomizableImageState.Default;
                                              lblBackgroundColorValue.SetMarkup(GetStateMarkup(CustomizableImageState.Default, CustomizableImageState.Default));
                                          };
            lblUpperImage.SetText(Translator.GetString("Upper-side image"));
            lblCentralImage.SetText(Translator.GetString("Central image"));
            lblLowerImage.SetText(Translator.GetString("Lower-side image"));
            lblBackgroundImage.SetText(Translator.GetString("Background image"));
            lblBackgroundColor.SetText(Translator.GetString("Background color"));
            lblCustomWelcomeMessage.SetText(Translator.GetString("Custom welcome message"));
            // Must follow `LoadLocalGlade`, because it writes to the value labels and the text
            // view.
            LoadSettings();
            btnOK.SetChildLabelText(Translator.GetString("Ok"));
            btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
            btnOK.SetChildImage(FormHelper.LoadImage(".btn-yes.png"));
            btnCancel.SetChildImage(FormHelper.LoadImage(".btn-back.png"));
            // The handler is connected with `ConnectBefore`, so it runs ahead of the default
            // handling and can set `skipOkClick` before any click is handled.
            btnOK.AccelCanActivate += OnOkAccelCanActivate;
            btnOK.Clicked += (sender, args) =>
                             {
                                 // A pending skip is used up once: the flag is cleared and this
                                 // single click neither saves nor closes.
                                 if (skipOkClick)
                                 {
                                     skipOkClick = false;
                                     return;
                                 }
                                 // Saving comes before `Respond`, so `settings` already holds the
                                 // new values when the caller sees Ok.
                                 SaveSettings();
                                 dlgWelcomeScreenSettings.Respond(ResponseType.Ok);
                             };
            btnCancel.Clicked += (sender, args) =>
                                 {
                                     // `SaveSettings` is not called here. A colour committed
                                     // earlier through the colour button stays in its config
                                     // entry.
                                     dlgWelcomeScreenSettings.Respond(ResponseType.Cancel);
                                 };
        }

        /// <summary>
        /// Hands the Glade-loaded dialog to `DialogBase`.
        /// </summary>
        public override Dialog DialogControl => dlgWelcomeScreenSettings;
        /// <summary>
        /// Builds the small label text for a state. The text is bold whenever the state differs
        /// from the given baseline, which is None for the upper image and Default for the
        /// others. For example, Custom against Default is bold, while Default against
        /// Default is plain; a slideshow shows as Custom. An unknown state throws.
        /// </summary>
        private PangoStyle GetStateMarkup(CustomizableImageState state, CustomizableImageState background)
        {
            string stateText;
            switch (state)
            {
                case CustomizableImageState.None:
                    stateText = Translator.GetString("Not available");
                    break;
                case CustomizableImageState.Default:
                    stateText = Translator.GetString("Default");
                    break;
                case CustomizableImageState.Custom:
                case CustomizableImageState.SlideShow:
                    stateText = Translator.GetString("Custom");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof (state), state, null);
            }
            var pangoStyle = new PangoStyle
                             {
                                 Text = stateText,
                                 Size = PangoStyle.TextSize.Small
                             };
            if (state != background)
                pangoStyle.Bold = true;
            return pangoStyle;
        }

        /// <summary>
        /// Copies each slot from `settings` into the working fields, then renders each value label
        /// with the same baselines the button handlers use, so reopening matches what the handlers
        /// show.
        /// </summary>
        private void LoadSettings()
        {
            upperImageState = settings.UpperImage;
            centralImageState = settings.CentralImage;
            centralSlideShowSpeed = settings.CentralSlideShowSpeed;
            centralSlideShowEffect = settings.CentralSlideShowEffect;
            lowerImageState = settings.LowerImage;
            backgroundImageState = settings.BackgroundImage;
            backgroundColorState = settings.BackgroundColor;
            lblUpperImageValue.SetMarkup(GetStateMarkup(upperImageState, CustomizableImageState.None));
            lblCentralImageValue.SetMarkup(GetStateMarkup(centralImageState, CustomizableImageState.Default));
            lblLowerImageValue.SetMarkup(GetStateMarkup(lowerImageState, CustomizableImageState.Default));
            lblBackgroundImageValue.SetMarkup(GetStateMarkup(backgroundImageState, CustomizableImageState.Default));
            lblBackgroundColorValue.SetMarkup(GetStateMarkup(backgroundColorState, CustomizableImageState.Default));
            // Built from the stored JSON string, then given to `LocalizeEntry` below and
            // serialized back by `SaveSettings`.
            welcomeMessageLocalization = LocalizationSet.FromJson(settings.CustomWelcomeMessageLocalizationString);
            txvCustomWelcomeMessage.Buffer.Text = settings.CustomWelcomeMessage;
            // The getter reads `settings.CustomWelcomeMessage`, the saved text, not the live
            // buffer. Edits typed since opening are not visible to it until saved.
            txvCustomWelcomeMessage.LocalizeEntry(() => settings.CustomWelcomeMessage, welcomeMessageLocalization, null);
        }

        /// <summary>
        /// Writes every working field back to `settings`. The message is taken from the buffer at
        /// the moment OK is clicked, together with the localization set.
        /// </summary>
        private void SaveSettings()
        {
            settings.UpperImage = upperImageState;
            settings.CentralImage = centralImageState;
            settings.CentralSlideShowSpeed = centralSlideShowSpeed;
            settings.CentralSlideShowEffect = centralSlideShowEffect;
            settings.LowerImage = lowerImageState;
            settings.BackgroundImage = backgroundImageState;
            settings.BackgroundColor = backgroundColorState;
            settings.CustomWelcomeMessage = txvCustomWelcomeMessage.Buffer.Text;
            settings.CustomWelcomeMessageLocalizationString = welcomeMessageLocalization.ToJson();
        }

        /// <summary>
        /// Sets `skipOkClick` to true, then clears it again unless the welcome-message box has
        /// focus.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnOkAccelCanActivate(object o, AccelCanActivateArgs args)
        {
            // Set first so the flag is already up whenever the text-view branch is taken.
            skipOkClick = true;
            if (txvCustomWelcomeMessage.HasFocus)
            {
                // With the message box focused, the accelerator adds a CR LF line break at the
                // cursor instead of confirming. `skipOkClick` stays true, so the next OK click is
                // ignored once.
                txvCustomWelcomeMessage.Buffer.InsertAtCursor("\r\n");
            }
            else
            {
                // Focus is elsewhere, so the flag is cleared and the accelerator's click saves and
                // closes as normal.
                skipOkClick = false;
            }
        }
    }
}
