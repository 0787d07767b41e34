/*
 * Provides the settings-dialog page for the client screen of one workstation. It covers which
 * monitor shows the screen, whether it shows one client order or the order-status tables, the
 * light or dark theme, the font size, the custom texts, and the images and background color of the
 * screen's parts. LoadSettings copies the stored add-in config into the radio buttons, the monitor
 * combo and the private fields. The button handlers open modal dialogs that change only those
 * fields, except the background color, which is written to its own config at once. SaveSettings
 * writes everything back and then reopens the screen on a short timer, while InitializeStrings
 * sets the texts and disables buttons according to the license state.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.ClientScreen;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Warehouse.Widgets.Dialogs;
using Mono.Addins;

namespace Warehouse.AdvancedOperations.ClientScreen;

[Extension("/Warehouse/Presentation/Settings")]
internal sealed class ClientScreenSettingsPage : SettingsPage
{
    #region  [ Glade widgets ]

    [Widget] private ScrolledWindow scwClientScreenSetupRoot;
    [Widget] private Alignment algMain;
    [Widget] private RadioButton rbnDoNotShow;
    [Widget] private RadioButton rbnFirstOtherMonitor;
    [Widget] private RadioButton rbnSpecificMonitor;
    [Widget] private ComboBox cboMonitor;
    [Widget] private Alignment algMonitorsWarning;
    [Widget] private RadioButton rbnShowClientOrder;
    [Widget] private Button btnClientOrderSettings;
    [Widget] private RadioButton rbnShowOrderStatuses;
    [Widget] private Button btnSettings;
    [Widget] private RadioButton rbnLightMode;
    [Widget] private RadioButton rbnDarkMode;
    [Widget] private Label lblFontSize;
    [Widget] private HScale hscFontSize;
    [Widget] private Button btnUpperImage;
    [Widget] private Label lblUpperImage;
    [Widget] private Label lblUpperImageValue;
    [Widget] private Label lblUpperImageWarning;
    [Widget] private Button btnCentralImage;
    [Widget] private Label lblCentralImage;
    [Widget] private Label lblCentralImageValue;
    [Widget] private Label lblCentralImageWarning;
    [Widget] private Button btnLowerImage;
    [Widget] private Label lblLowerImage;
    [Widget] private Label lblLowerImageValue;
    [Widget] private Label lblLowerImageWarning;
    [Widget] private Button btnBackgroundImage;
    [Widget] private Label lblBackgroundImage;
    [Widget] private Label lblBackgroundImageValue;
    [Widget] private Label lblBackgroundImageWarning;
    [Widget] private Button btnBackgroundColor;
    [Widget] private Label lblBackgroundColor;
    [Widget] private Label lblBackgroundColorValue;
    [Widget] private Label lblBackgroundColorWarning;
    [Widget] private Layout layout;
    [Widget] private Alignment algLicenseWarning;
    [Widget] private Label lblLicenseWarning;

    #endregion

    /// <summary>
    /// Pending choice for each screen part, filled by LoadSettings, changed only when an image
    /// dialog returns Ok, and written back by SaveSettings; nothing here is persisted until then.
    /// </summary>
    private CustomizableImageState _upperImageState;
    private CustomizableImageState _centralImageState;
    private int _central_slide_show_speed;
    private SlideShowEffect _central_slide_show_effect;
    private CustomizableImageState _lowerImageState;
    private CustomizableImageState _backgroundImageState;
    private CustomizableImageState _backgroundColorState;
    /// <summary>
    /// Id of the workstation whose settings are being edited, taken from appliesFor in
    /// LoadSettings; before that call it is 0, the default for long, and it is passed as such to
    /// any dialog opened earlier.
    /// </summary>
    private long _workstation_id;

    /// <summary>
    /// Values edited by the order-statuses dialog, round-tripped unchanged from LoadSettings to
    /// SaveSettings unless that dialog returns Ok.
    /// </summary>
    private long _tag_partner;
    private long _tag_warehouse_user;
    private long _tag_warehouse_location;
    private bool _orders_with_more_statuses;
    private int _finished_order_max_age;
    private string _preparing_label;
    private string _ready_label;

    /// <summary>
    /// Texts edited by the client-order dialog; they may be null after loading, which SaveSettings
    /// turns into empty strings.
    /// </summary>
    private string welcome_message;
    private string logged_out_message;

    public ClientScreenSettingsPage()
    {
        // Loads the Glade description and binds every [Widget] field, so it must run before any
        // widget below is touched.
        ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290932932), StringResolver.ResolveString(-1290932871));

        this.Add(scwClientScreenSetupRoot);

        rbnDoNotShow.Toggled += rbn_Toggled;
        rbnFirstOtherMonitor.Toggled += rbn_Toggled;
        rbnSpecificMonitor.Toggled += rbn_Toggled;
        // Called once by hand so the monitor combo's sensitivity matches the initially active
        // radio button before the user toggles anything.
        rbn_Toggled(null, EventArgs.Empty);

        rbnShowClientOrder.Toggled += rbnViewMode_Toggled;
        rbnShowOrderStatuses.Toggled += rbnViewMode_Toggled;

        btnSettings.Clicked += (o, args) =>
        {
            // The dialog starts from the current field values; only an Ok response copies its
            // results back, so Cancel or closing the window leaves every field as it was.
            OrderStatusesSettingsDialog dlgSettings = new OrderStatusesSettingsDialog(_tag_partner, _tag_warehouse_user, _tag_warehouse_location, _orders_with_more_statuses, _finished_order_max_age, _preparing_label, _ready_label);
            try
            {
                if (dlgSettings.Run() == ResponseType.Ok)
                {
                    _tag_partner = dlgSettings.GetPartnersTagId();
                    _tag_warehouse_user = dlgSettings.GetUsersTagId();
                    _tag_warehouse_location = dlgSettings.GetLocationsTagId();
                    _orders_with_more_statuses = dlgSettings.GetShowFinishedOrders();
                    _finished_order_max_age = dlgSettings.GetFinishedOrdersMaxAge();
                    _preparing_label = dlgSettings.GetCustomPreparingLabel();
                    _ready_label = dlgSettings.GetCustomReadyLabel();
                }
            }
            finally
            {
                ((IDisposable)dlgSettings).Dispose();
            }
        };

        btnClientOrderSettings.Clicked += (o, args) =>
        {
            ClientOrderViewDialog dlgMessages = new ClientOrderViewDialog(welcome_message, logged_out_message);
            try
            {
                if (dlgMessages.Run() == ResponseType.Ok)
                {
                    welcome_message = dlgMessages.GetWelcomeMessage();
                    logged_out_message = dlgMessages.GetLoggedOutMessage();
                }
            }
            finally
            {
                ((IDisposable)dlgMessages).Dispose();
            }
        };

        // Runs after both view-mode handlers exist, so the two settings buttons get their
        // sensitivity and the preview is drawn once at start-up.
        rbnViewMode_Toggled(null, EventArgs.Empty);

        rbnLightMode.Toggled += rbnLightMode_Toggled;
        rbnDarkMode.Toggled += rbnLightMode_Toggled;
        // Draws the preview again for the theme; this is harmless because DrawImageOneThird clears
        // the layout before adding images.
        rbnLightMode_Toggled(null, EventArgs.Empty);

        // Only on macOS is a red italic explanation added to the monitor warning area; on every
        // other platform that area is hidden.
        if (PlatformHelper.Platform == PlatformTypes.macOS)
        {
            string lblMonitorWarningText = string.Format(Translator.GetString("{0} can be passed to the client's computer (distinct monitor) so they can see their own orders."), StringResolver.ResolveString(-1290933525));
            // For macOS versions from Big Sur on, a second paragraph is appended, separated by a
            // blank line.
            if (PlatformHelper.PlatformVersion >= PlatformHelper.BigSur)
            {
                lblMonitorWarningText += "\n\n" + string.Format(Translator.GetString("Note that since macOS Big Sur, {0} must not be passed to a separate screen, because it may fully occupy the screen, so that no other program or screen can be accessed at all. Once minimized, the shown client order can't be accessed without passing the window to the main monitor again. Accessing the program is possible only via the program launcher in this case, hidden in the upper right corner of the screen after window minimization."), StringResolver.ResolveString(-1290933329), StringResolver.ResolveString(-1290933356));
            }

            WrapLabel lblMonitorInstructions = new WrapLabel { Markup = (string)new PangoStyle { Italic = true, Color = Colors.Red, Text = lblMonitorWarningText } };
            lblMonitorInstructions.Show();
            algMonitorsWarning.Add(lblMonitorInstructions);
        }
        else
        {
            algMonitorsWarning.Hide();
        }
        lblFontSize.SetText(Translator.GetString("Font size"));

        // All four get/set pairs below read and write the same LastChooseItemImageFolder of the
        // add-in configuration, so a folder chosen for any image becomes the starting folder for
        // the others.
        Business.Configuration addIn = Business.Configuration.Addin;

        string GetUpperImageFolder() => addIn.LastChooseItemImageFolder;
        void SetUpperImageFolder(string o) => addIn.LastChooseItemImageFolder = o;
        btnUpperImage.Clicked += (o, args) =>
        {
            // Unlike the lower and background images, the first boolean flag here is false; the
            // speed 5000, SlideShowEffect.None and the last false are fixed values, since only the
            // central image keeps a speed and effect.
            ImageCustomization dlgi = new ImageCustomization(Translator.GetString("Customizing the upper image"), string.Empty, Translator.GetString("upper image"), _upperImageState, _workstation_id, GetUpperImageFolder, SetUpperImageFolder, false, false, 5000, SlideShowEffect.None, false);
            try
            {
                if (dlgi.Run() == ResponseType.Ok)
                {
                    _upperImageState = dlgi.ImageState;
                    // The upper image passes Default as the most used state, so its label is bold
                    // unless it is Default; the other parts use None.
                    lblUpperImageValue.SetMarkup(DescribeCustomizedImageState(_upperImageState, CustomizableImageState.Default));
                }
            }
            finally
            {
                ((IDisposable)dlgi).Dispose();
            }
        };

        string GetCentralImageFolder() => addIn.LastChooseItemImageFolder;
        void SetCentralImageFolder(string o) => addIn.LastChooseItemImageFolder = o;
        btnCentralImage.Clicked += (o, args) =>
        {
            LicenseStatusConsumer licenseConsumer = LicenseStatusConsumer.GetInstance();
            // The slide show is offered only when a license consumer exists and its secondary
            // status is Valid; with no consumer it is false.
            bool allowSlideShow = licenseConsumer != null && licenseConsumer.GetSecondaryStatus() == LicenseConsumerStatus.Valid;
            ImageCustomization dlgi = new ImageCustomization(Translator.GetString("Customizing the central image"), string.Empty, Translator.GetString("central image"), _centralImageState, _workstation_id, GetCentralImageFolder, SetCentralImageFolder, true, true, _central_slide_show_speed, _central_slide_show_effect, allowSlideShow);
            try
            {
                if (dlgi.Run() == ResponseType.Ok)
                {
                    _centralImageState = dlgi.ImageState;
                    // Speed and effect are kept only for the central image and are saved together
                    // with its state in SaveSettings.
                    _central_slide_show_speed = dlgi.SlideShowSpeed;
                    _central_slide_show_effect = dlgi.SlideShowEffect;
                    lblCentralImageValue.SetMarkup(DescribeCustomizedImageState(_centralImageState, CustomizableImageState.None));
                }
            }
            finally
            {
                ((IDisposable?)dlgi)?.Dispose();
            }
        };

        string GetLowerImageFolder() => addIn.LastChooseItemImageFolder;
        void SetLowerImageFolder(string o) => addIn.LastChooseItemImageFolder = o;
        btnLowerImage.Clicked += (o, args) =>
        {
            ImageCustomization dlgi = new ImageCustomization(Translator.GetString("Customizing the lower image"), string.Empty, Translator.GetString("lower image"), _lowerImageState, _workstation_id, GetLowerImageFolder, SetLowerImageFolder, true, false, 5000, SlideShowEffect.None, false);
            try
            {
                if (dlgi.Run() == ResponseType.Ok)
                {
                    _lowerImageState = dlgi.ImageState;
                    lblLowerImageValue.SetMarkup(DescribeCustomizedImageState(_lowerImageState, CustomizableImageState.None));
                }
            }
            finally
            {
                ((IDisposable)dlgi).Dispose();
            }
        };

        string GetBackgroundImageFolder() => addIn.LastChooseItemImageFolder;
        void SetBackgroundImageFolder(string o) => addIn.LastChooseItemImageFolder = o;
        btnBackgroundImage.Clicked += (o, args) =>
        {
            ImageCustomization dlgi = new ImageCustomization(Translator.GetString("Customizing the background image"), string.Empty, Translator.GetString("background image"), _backgroundImageState, _workstation_id, GetBackgroundImageFolder, SetBackgroundImageFolder, true, false, 5000, SlideShowEffect.None, false);
            try
            {
                if (dlgi.Run() == ResponseType.Ok)
                {
                    _backgroundImageState = dlgi.ImageState;
                    lblBackgroundImageValue.SetMarkup(DescribeCustomizedImageState(_backgroundImageState, CustomizableImageState.None));
                }
            }
            finally
            {
                ((IDisposable)dlgi).Dispose();
            }
        };

        btnBackgroundColor.Clicked += (o, args) =>
        {
            // The background color is not buffered in a field: it is read from a per-workstation
            // CustomConfig keyed by this name and _workstation_id, created if it does not exist
            // yet.
            CustomConfig customization = CustomConfig.GetOrNew("ClientScreen.BackgroundColor", string.Empty, "ClientScreenSetup", string.Empty, null, _workstation_id, "ColorSetting", false);
            ColorSetting colorSetting = customization.GetJsonData<ColorSetting>();
            ChooseColor dlgColor = new ChooseColor();
            try
            {
                // The color dialog opens on the currently stored color.
                dlgColor.Selection.CurrentColor = colorSetting.ToGDKColor();
                switch (dlgColor.Run())
                {
                    // On Ok the chosen color is converted and committed at once, but only if
                    // SetJsonData reports a change; the state becomes Custom either way.
                    case ResponseType.Ok:
                        colorSetting = dlgColor.Selection.CurrentColor.ToColorSetting();
                        if (customization.SetJsonData(colorSetting))
                        {
                            customization.CommitChanges();
                        }
                        _backgroundColorState = CustomizableImageState.Custom;
                        lblBackgroundColorValue.SetMarkup(DescribeCustomizedImageState(CustomizableImageState.Custom, CustomizableImageState.None));
                        break;
                    // On Reject only the state becomes None; the stored color record is left as it
                    // is. Any other response changes nothing.
                    case ResponseType.Reject:
                        _backgroundColorState = CustomizableImageState.None;
                        lblBackgroundColorValue.SetMarkup(DescribeCustomizedImageState(CustomizableImageState.None, CustomizableImageState.None));
                        break;
                }
            }
            finally
            {
                ((IDisposable)dlgColor).Dispose();
            }
        };

    }

    public override string PageTitle => Translator.GetString("Client screen setup");

    public override int Priority => 20;

    /// <summary>
    /// Sets the translated texts and applies the license rules to the image buttons and warning
    /// labels; it reads the license state anew on each call.
    /// </summary>
    public override void InitializeStrings(Warehouse.Presentation.Dialogs.Settings modularConfigurationDialog)
    {
        rbnDoNotShow.Label = Translator.GetString("Do not use second display or the customer's device");
        rbnFirstOtherMonitor.Label = Translator.GetString("Preferring the first set up display");
        rbnSpecificMonitor.Label = Translator.GetString("Display on the following device");
        rbnShowClientOrder.Label = Translator.GetString("To the entire screen");

        btnClientOrderSettings.SetChildLabelText(Translator.GetString("Texts and parts"));

        btnSettings.SetChildLabelText(Translator.GetString("Texts and parts"));

        rbnShowOrderStatuses.Label = Translator.GetString("For the three tables visible on one screen");
        rbnLightMode.Label = Translator.GetString("Light mode");
        rbnDarkMode.Label = Translator.GetString("Dark mode");

        // Two separate checks: fldevicebound comes from the consumer's Status,
        // flconsumer_status_valid from its secondary status, and both are false when there is no
        // consumer.
        LicenseStatusConsumer licenseConsumer1 = LicenseStatusConsumer.GetInstance();
        bool isDeviceBound;
        if (licenseConsumer1 == null)
            isDeviceBound = false;
        else
            isDeviceBound = licenseConsumer1.Status == LicenseConsumerStatus.Valid;
        bool fldevicebound = isDeviceBound;
        LicenseStatusConsumer licenseConsumer2 = LicenseStatusConsumer.GetInstance();
        bool flconsumer_status_valid;
        if (licenseConsumer2 == null)
            flconsumer_status_valid = false;
        else
            flconsumer_status_valid = licenseConsumer2.GetSecondaryStatus() == LicenseConsumerStatus.Valid;
        // Without a valid secondary status, the upper, lower, background image and color buttons
        // are disabled. The central button stays enabled only when the primary status is valid,
        // and the message then mentions just the slide show.
        if (!flconsumer_status_valid)
        {
            PangoStyle pangoStyle = new PangoStyle
            {
                Size = PangoStyle.TextSize.Large,
                Color = Colors.DarkRed
            };
            btnUpperImage.Sensitive = false;
            btnLowerImage.Sensitive = false;
            btnBackgroundImage.Sensitive = false;
            btnBackgroundColor.Sensitive = false;
            if (fldevicebound)
            {
                pangoStyle.Text = Translator.GetString("An active subscription is required for selecting a slide show as the base image.");
            }
            else
            {
                pangoStyle.Text = Translator.GetString("An active subscription is required for selecting any graphical files and background colors. It is necessary to set\nthe client device in Company settings ▸ Licensing ▸ Configuration before installing subscription. ");
                btnCentralImage.Sensitive = false;
            }
            lblLicenseWarning.SetMarkup(pangoStyle);
        }
        else
        {
            // With a valid secondary status no license warning is needed, so its whole area is
            // hidden.
            algLicenseWarning.Hide();
        }

        lblUpperImage.SetText(Translator.GetString("Upper image"));
        lblUpperImageWarning.SetMarkup(new PangoStyle
        {
            Text = Translator.GetString("The actual upper image is overwritten in each release of the program update."),
            Color = flconsumer_status_valid ? Colors.DarkGreen : Colors.DarkRed
        });
        lblCentralImage.SetText(Translator.GetString("Central image"));
        // The central warning's color follows fldevicebound, matching the check that decides
        // whether its button stays enabled; the other parts follow the secondary status.
        lblCentralImageWarning.SetMarkup(new PangoStyle
        {
            Text = Translator.GetString("The actual central image is overwritten in each release of the program update."),
            Color = fldevicebound ? Colors.DarkGreen : Colors.DarkRed
        });
        lblLowerImage.SetText(Translator.GetString("Lower image"));
        lblLowerImageWarning.SetMarkup(new PangoStyle
        {
            Text = Translator.GetString("The actual lower image is overwritten in each release of the program update."),
            Color = flconsumer_status_valid ? Colors.DarkGreen : Colors.DarkRed
        });
        lblBackgroundImage.SetText(Translator.GetString("Background image"));
        lblBackgroundImageWarning.SetMarkup(new PangoStyle
        {
            Text = Translator.GetString("The actual background image is overwritten in each release of the program update."),
            Color = flconsumer_status_valid ? Colors.DarkGreen : Colors.DarkRed
        });
        lblBackgroundColor.SetText(Translator.GetString("Background color"));
        lblBackgroundColorWarning.SetMarkup(new PangoStyle
        {
            Text = Translator.GetString("The actual background color is overwritten in each release of the program update."),
            Color = flconsumer_status_valid ? Colors.DarkGreen : Colors.DarkRed
        });

        // Makes the page's widgets findable through the settings dialog's search.
        modularConfigurationDialog.AddToSearchIndex(algMain);
    }

    /// <summary>
    /// Shared by all three display-position radios: the monitor combo is editable only while
    /// "specific monitor" is active.
    /// </summary>
    private void rbn_Toggled(object o, EventArgs args)
    {
        cboMonitor.Sensitive = rbnSpecificMonitor.Active;
    }

    /// <summary>
    /// Each settings button is enabled only for its own view mode, and the preview is redrawn for
    /// the new mode.
    /// </summary>
    private void rbnViewMode_Toggled(object o, EventArgs args)
    {
        btnSettings.Sensitive = rbnShowOrderStatuses.Active;
        btnClientOrderSettings.Sensitive = rbnShowClientOrder.Active;
        DrawImageOneThird();
    }

    private void rbnLightMode_Toggled(object o, EventArgs args)
    {
        DrawImageOneThird();
    }

    /// <summary>
    /// Rebuilds the preview: clears the layout, puts one mode- and theme-specific picture at
    /// (15,15), then the outline picture at (0,0). For example, client order with dark mode loads
    /// "Screen_Dark-pod-krok.png".
    /// </summary>
    private void DrawImageOneThird()
    {
        layout.DestroyChildren();

        if (rbnShowClientOrder.Active)
        {
            Image imgTop = ComponentHelper.LoadImage(typeof(ClientScreenSettingsPage).Assembly, rbnLightMode.Active ? "Screen_Light-pod-krok.png" : "Screen_Dark-pod-krok.png");
            imgTop.Show();
            layout.Put((Widget)imgTop, 15, 15);
        }
        else
        {
            Image imgTop = ComponentHelper.LoadImage(typeof(ClientScreenSettingsPage).Assembly, rbnLightMode.Active ? "Screen_Light-zakaz.png" : "Screen_Dark-zakaz.png");
            imgTop.Show();
            layout.Put((Widget)imgTop, 15, 15);
        }

        Image imgScreen = ComponentHelper.LoadImage(typeof(ClientScreenSettingsPage).Assembly, "Screen_Obrys.png");
        imgScreen.Show();
        layout.Put((Widget)imgScreen, 0, 0);
    }

    /// <summary>
    /// Turns a state into a large label text, bold when it differs from mostUsedOne. For example,
    /// the upper image with state None against Default gives bold "no image", while the lower image
    /// with None against None gives plain "no image".
    /// </summary>
    private static PangoStyle DescribeCustomizedImageState(CustomizableImageState state, CustomizableImageState mostUsedOne)
    {
        string text;
        switch (state)
        {
            case CustomizableImageState.Default:
                text = Translator.GetString("default image", "One-third of the client display");
                break;
            case CustomizableImageState.None:
                text = Translator.GetString("no image", "One-third of the client display");
                break;
            case CustomizableImageState.Custom:
                text = Translator.GetString("customized image", "One-third of the client display");
                break;
            // SlideShow shows the same words as Custom but is translated without the context
            // argument.
            case CustomizableImageState.SlideShow:
                text = Translator.GetString("customized image");
                break;
            // Any other enum value throws instead of showing an empty label.
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }

        PangoStyle pangoStyle = new PangoStyle
        {
            Text = text,
            Size = PangoStyle.TextSize.Large
        };
        if (state != mostUsedOne)
        {
            pangoStyle.Bold = true;
        }

        return pangoStyle;
    }

    /// <summary>
    /// Copies the stored client-screen config into the page. Setting Active on a radio fires the
    /// Toggled handlers, which update the combo sensitivity, the settings buttons and the preview.
    /// </summary>
    public override void LoadSettings(ConfigurationHolder editing, Workstation appliesFor)
    {
        var registration = ClientScreenConfig.GetAddin(editing);
        // Any display position other than None and FirstOtherMonitor selects the specific-monitor
        // radio.
        if (registration.DisplayPosition == ClientScreenDisplayPosition.None)
        {
            rbnDoNotShow.Active = true;
        }
        else if (registration.DisplayPosition == ClientScreenDisplayPosition.FirstOtherMonitor)
        {
            rbnFirstOtherMonitor.Active = true;
        }
        else
        {
            rbnSpecificMonitor.Active = true;
        }

        // Any view mode other than ClientOrder selects the order-statuses view.
        if (registration.ViewMode == ClientScreenViewMode.ClientOrder)
        {
            rbnShowClientOrder.Active = true;
        }
        else
        {
            rbnShowOrderStatuses.Active = true;
        }

        _tag_partner = registration.SelectedPartnerTagId;
        _tag_warehouse_user = registration.SelectedUserTagId;
        _tag_warehouse_location = registration.SelectedLocationTagId;
        _orders_with_more_statuses = registration.ShowFinishedOrdersToo;
        _finished_order_max_age = registration.FinishedOrdersMaxAge;
        // One combo entry per monitor of the default GDK screen, with the index as key. For
        // example, monitor 0 at 1920×1080 placed at 0,0 gives "1. screen of 1920×1080+0+0", with
        // the middle words translated.
        List<KeyValuePair<int, string>> lstSlots = new();
        Gdk.Screen screen = Gdk.Screen.Default;
        for (int i = 0; i < screen.NMonitors; i++)
        {
            Gdk.Rectangle rectangle = screen.GetMonitorGeometry(i);
            lstSlots.Add(new KeyValuePair<int, string>(i, string.Format("{0}. " + Translator.GetString("screen of") + " {1}×{2}+{3}+{4}", i + 1, rectangle.Width, rectangle.Height, rectangle.X, rectangle.Y)));
        }
        // Selects the entry whose key equals the stored monitor number.
        cboMonitor.Load(lstSlots, "Value", "Key", (object)registration.MonitorNumber);

        if (registration.LightMode == ClientScreenLightMode.Light)
        {
            rbnLightMode.Active = true;
        }
        else
        {
            rbnDarkMode.Active = true;
        }

        hscFontSize.Value = registration.FontSize;

        _upperImageState = registration.UpperImage;
        _centralImageState = registration.CentralImage;
        _central_slide_show_speed = registration.CentralSlideShowSpeed;
        _central_slide_show_effect = registration.CentralSlideShowEffect;
        _lowerImageState = registration.LowerImage;
        _backgroundImageState = registration.BackgroundImage;
        _backgroundColorState = registration.BackgroundColor;
        // Captured here so the image and color dialogs opened later work on this workstation's
        // data.
        _workstation_id = appliesFor.Id;

        // Same two license checks as in InitializeStrings, repeated because this method may run
        // separately.
        LicenseStatusConsumer licenseConsumer1 = LicenseStatusConsumer.GetInstance();
        bool isDeviceBound;
        if (licenseConsumer1 == null)
            isDeviceBound = false;
        else
            isDeviceBound = licenseConsumer1.Status == LicenseConsumerStatus.Valid;
        bool fldevicebound = isDeviceBound;
        LicenseStatusConsumer licenseConsumer2 = LicenseStatusConsumer.GetInstance();
        bool flconsumer_status = licenseConsumer2 != null && licenseConsumer2.GetSecondaryStatus() == LicenseConsumerStatus.Valid;
        // When the license check fails, the labels show a fixed state instead of the stored one,
        // while the fields keep the stored value and are saved unchanged. The upper label then
        // shows bold "default image" because Default differs from None; the others show plain "no
        // image".
        lblUpperImageValue.SetMarkup(flconsumer_status ? DescribeCustomizedImageState(_upperImageState, CustomizableImageState.Default) : DescribeCustomizedImageState(CustomizableImageState.Default, CustomizableImageState.None));
        lblCentralImageValue.SetMarkup(fldevicebound ? DescribeCustomizedImageState(_centralImageState, CustomizableImageState.None) : DescribeCustomizedImageState(CustomizableImageState.None, CustomizableImageState.None));
        lblLowerImageValue.SetMarkup(flconsumer_status ? DescribeCustomizedImageState(_lowerImageState, CustomizableImageState.None) : DescribeCustomizedImageState(CustomizableImageState.None, CustomizableImageState.None));
        lblBackgroundImageValue.SetMarkup(flconsumer_status ? DescribeCustomizedImageState(_backgroundImageState, CustomizableImageState.None) : DescribeCustomizedImageState(CustomizableImageState.None, CustomizableImageState.None));
        lblBackgroundColorValue.SetMarkup(flconsumer_status ? DescribeCustomizedImageState(_backgroundColorState, CustomizableImageState.None) : DescribeCustomizedImageState(CustomizableImageState.None, CustomizableImageState.None));

        // Messages and labels may arrive as null; SaveSettings guards against that.
        welcome_message = registration.CustomWelcomeMessage;
        logged_out_message = registration.CustomLoggedOutMessage;

        _preparing_label = registration.CustomPreparingLabel;
        _ready_label = registration.CustomReadyLabel;
    }

    /// <summary>
    /// Writes the page state back into the add-in config in the same shape LoadSettings reads it,
    /// then schedules the client screen to be reopened; it always returns true.
    /// </summary>
    public override bool SaveSettings(ConfigurationHolder editing)
    {
        var registration = ClientScreenConfig.GetAddin(editing);

        // Reverse of the mapping in LoadSettings: whenever neither of the first two radios is
        // active, the position is SpecifiedMonitor.
        if (rbnDoNotShow.Active)
        {
            registration.DisplayPosition = ClientScreenDisplayPosition.None;
        }
        else if (rbnFirstOtherMonitor.Active)
        {
            registration.DisplayPosition = ClientScreenDisplayPosition.FirstOtherMonitor;
        }
        else
        {
            registration.DisplayPosition = ClientScreenDisplayPosition.SpecifiedMonitor;
        }

        // The monitor number is saved even when the combo is disabled, so the last selection
        // survives switching the position back later.
        registration.MonitorNumber = (int)cboMonitor.GetSelectedValue();
        registration.ViewMode = rbnShowClientOrder.Active ? ClientScreenViewMode.ClientOrder : ClientScreenViewMode.OrderStatuses;
        registration.SelectedPartnerTagId = _tag_partner;
        registration.SelectedUserTagId = _tag_warehouse_user;
        registration.SelectedLocationTagId = _tag_warehouse_location;
        registration.ShowFinishedOrdersToo = _orders_with_more_statuses;
        registration.FinishedOrdersMaxAge = _finished_order_max_age;
        registration.LightMode = rbnLightMode.Active ? ClientScreenLightMode.Light : ClientScreenLightMode.Dark;
        // The scale value is a double and is truncated to an int here.
        registration.FontSize = (int)hscFontSize.Value;
        registration.UpperImage = _upperImageState;
        registration.CentralImage = _centralImageState;
        registration.CentralSlideShowSpeed = _central_slide_show_speed;
        registration.CentralSlideShowEffect = _central_slide_show_effect;
        registration.LowerImage = _lowerImageState;
        registration.BackgroundImage = _backgroundImageState;
        registration.BackgroundColor = _backgroundColorState;

        // Null texts become empty strings so the config never stores null for them.
        registration.CustomWelcomeMessage = welcome_message ?? string.Empty;
        registration.CustomLoggedOutMessage = logged_out_message ?? string.Empty;

        registration.CustomPreparingLabel = _preparing_label ?? string.Empty;
        registration.CustomReadyLabel = _ready_label ?? string.Empty;

        // After a 100 ms timeout the screen is closed, the display position is applied again, and
        // the screen is closed once more if it sits on the main window's monitor.
        ComponentHelper.SafeTimeout(delegate
        {
            ClientScreenManager.CloseScreen();
            ClientScreenManager.ApplyDisplayPosition();
            ClientScreenManager.CloseIfWindowOnMonitor(PresentationDomain.MainForm.Window);
        }, 100u);
        return true;
    }
}
