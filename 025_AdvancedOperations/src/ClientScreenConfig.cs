/*
 * Holds the client screen's display settings for one workstation. It turns the image and colour
 * choices among them into Cairo colours, Gdk pixbufs and resizeable image widgets. Each setting is
 * a private field behind a property whose ConfigurationMember attribute gives its default text and
 * DbKey and marks it per workstation. Value-type setters go through SetValueConfig and string
 * setters through SetClassConfig. The image getters all read CustomConfig records for the current
 * workstation through LoadImages, GetBackgroundColor reads a JSON colour record the same way, and
 * the static accessors fetch the registered instance by type from a holder's Addins.
 */
using System.Linq;
using System.Xml.Serialization;
using Warehouse.AdvancedOperations.ClientScreen;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;

/// <summary>
/// Registered as a Mono.Addins extension at the business config path; other code reaches the
/// instance through Addin or GetAddin rather than constructing it.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Config")]
internal sealed class ClientScreenConfig : ConfigurationBase, IConfigurationAddin
{
    #region Local fields, constants, properties
    /// <summary>
    /// Fields without an initializer hold their type's default until set; the attribute's first
    /// argument is the default text, so the font size defaults to 5.
    /// </summary>
    private int fontSize;
    [ConfigurationMember("5", DbKey = "ClientScreenFontSize", PerWorkstation = true)]
    public int FontSize
    {
        get { return fontSize; }
        set { SetValueConfig(ref fontSize, value); }
    }

    private string language;
    /// <summary>
    /// String settings here and below default to the empty string and are set through
    /// SetClassConfig instead of SetValueConfig.
    /// </summary>
    [ConfigurationMember("", DbKey = "ClientScreenLanguage", PerWorkstation = true)]
    public string Language
    {
        get { return language; }
        set { SetClassConfig(ref language, value); }
    }

    private ClientScreenDisplayPosition displayPosition;
    [ConfigurationMember("None", DbKey = "ClientScreenDisplayPosition", PerWorkstation = true)]
    public ClientScreenDisplayPosition DisplayPosition
    {
        get { return displayPosition; }
        set { SetValueConfig(ref displayPosition, value); }
    }

    private int monitorNumber;
    [ConfigurationMember("1", DbKey = "ClientScreenMonitorNumber", PerWorkstation = true)]
    public int MonitorNumber
    {
        get { return monitorNumber; }
        set { SetValueConfig(ref monitorNumber, value); }
    }

    private ClientScreenViewMode viewMode;
    [ConfigurationMember("ClientOrder", DbKey = "ClientScreenViewMode", PerWorkstation = true)]
    public ClientScreenViewMode ViewMode
    {
        get { return viewMode; }
        set { SetValueConfig(ref viewMode, value); }
    }

    private ClientScreenLightMode lightMode;
    [ConfigurationMember("Light", DbKey = "ClientScreenMode", PerWorkstation = true)]
    public ClientScreenLightMode LightMode
    {
        get { return lightMode; }
        set { SetValueConfig(ref lightMode, value); }
    }

    /// <summary>
    /// Unlike the other images this one defaults to None; both None and Default make GetUpperImage
    /// return null, because LoadImages yields pixbufs only for Custom and SlideShow.
    /// </summary>
    private CustomizableImageState upperImage;
    [ConfigurationMember("None", DbKey = "ClientScreenUpperImage", PerWorkstation = true)]
    public CustomizableImageState UpperImage
    {
        get { return upperImage; }
        set { SetValueConfig(ref upperImage, value); }
    }

    private CustomizableImageState centralImage;
    [ConfigurationMember("Default", DbKey = "ClientScreenCentralImage", PerWorkstation = true)]
    public CustomizableImageState CentralImage
    {
        get { return centralImage; }
        set { SetValueConfig(ref centralImage, value); }
    }

    /// <summary>
    /// Read only when CentralImage is SlideShow, where it is passed to ResizeableImagesSlideShow
    /// together with the effect below.
    /// </summary>
    private int centralSlideShowSpeed;
    [ConfigurationMember("5000", DbKey = "ClientScreenCentralSlideShowSpeed", PerWorkstation = true)]
    public int CentralSlideShowSpeed
    {
        get { return centralSlideShowSpeed; }
        set { SetValueConfig(ref centralSlideShowSpeed, value); }
    }

    private SlideShowEffect centralSlideShowEffect;
    [ConfigurationMember("CrossFade", DbKey = "ClientScreenCentralSlideShowEffect", PerWorkstation = true)]
    public SlideShowEffect CentralSlideShowEffect
    {
        get { return centralSlideShowEffect; }
        set { SetValueConfig(ref centralSlideShowEffect, value); }
    }

    private CustomizableImageState lowerImage;
    [ConfigurationMember("Default", DbKey = "ClientScreenLowerImage", PerWorkstation = true)]
    public CustomizableImageState LowerImage
    {
        get { return lowerImage; }
        set { SetValueConfig(ref lowerImage, value); }
    }

    private CustomizableImageState backgroundImage;
    [ConfigurationMember("Default", DbKey = "ClientScreenBackgroundImage", PerWorkstation = true)]
    public CustomizableImageState BackgroundImage
    {
        get { return backgroundImage; }
        set { SetValueConfig(ref backgroundImage, value); }
    }

    /// <summary>
    /// Only the Custom state changes GetBackgroundColor; any other state falls back to the colour
    /// picked by LightMode.
    /// </summary>
    private CustomizableImageState backgroundColor;
    [ConfigurationMember("Default", DbKey = "ClientScreenBackgroundColor", PerWorkstation = true)]
    public CustomizableImageState BackgroundColor
    {
        get { return backgroundColor; }
        set { SetValueConfig(ref backgroundColor, value); }
    }

    private string customWelcomeMessage;
    [ConfigurationMember("", DbKey = "ClientScreenCustomWelcomeMessage", PerWorkstation = true)]
    public string CustomWelcomeMessage
    {
        get { return customWelcomeMessage; }
        set { SetClassConfig(ref customWelcomeMessage, value); }
    }

    private string customLoggedOutMessage;
    [ConfigurationMember("", DbKey = "ClientScreenCustomLoggedOutMessage", PerWorkstation = true)]
    public string CustomLoggedOutMessage
    {
        get { return customLoggedOutMessage; }
        set { SetClassConfig(ref customLoggedOutMessage, value); }
    }

    #region Tag filtering settings
    /// <summary>
    /// The three tag ids are stored as longs and all default to 0.
    /// </summary>
    private long selectedPartnerTagId;
    [ConfigurationMember("0", DbKey = "ClientScreenSelectedPartnerTagId", PerWorkstation = true)]
    public long SelectedPartnerTagId
    {
        get { return selectedPartnerTagId; }
        set { SetValueConfig(ref selectedPartnerTagId, value); }
    }

    private long selectedUserTagId;
    [ConfigurationMember("0", DbKey = "ClientScreenSelectedUserTagId", PerWorkstation = true)]
    public long SelectedUserTagId
    {
        get { return selectedUserTagId; }
        set { SetValueConfig(ref selectedUserTagId, value); }
    }

    private long selectedLocationTagId;
    [ConfigurationMember("0", DbKey = "ClientScreenSelectedLocationTagId", PerWorkstation = true)]
    public long SelectedLocationTagId
    {
        get { return selectedLocationTagId; }
        set { SetValueConfig(ref selectedLocationTagId, value); }
    }
    #endregion

    private bool showFinishedOrdersToo;
    [ConfigurationMember("false", DbKey = "ClientScreenShowFinishedOrdersToo", PerWorkstation = true)]
    public bool ShowFinishedOrdersToo
    {
        get { return showFinishedOrdersToo; }
        set { SetValueConfig(ref showFinishedOrdersToo, value); }
    }

    /// <summary>
    /// The initializer matches the attribute default, so a read before any value is set already
    /// gives 60, while the other int fields start at 0.
    /// </summary>
    private int finishedOrdersMaxAge = 60;
    [ConfigurationMember("60", DbKey = "ClientScreenFinishedOrdersMaxAge", PerWorkstation = true)]
    public int FinishedOrdersMaxAge
    {
        get { return finishedOrdersMaxAge; }
        set { SetValueConfig(ref finishedOrdersMaxAge, value); }
    }

    private string customPreparingLabel;
    [ConfigurationMember("", DbKey = "ClientScreenCustomPreparingLabel", PerWorkstation = true)]
    public string CustomPreparingLabel
    {
        get { return customPreparingLabel; }
        set { SetClassConfig(ref customPreparingLabel, value); }
    }

    private string customReadyLabel;
    [ConfigurationMember("", DbKey = "ClientScreenCustomReadyLabel", PerWorkstation = true)]
    public string CustomReadyLabel
    {
        get { return customReadyLabel; }
        set { SetClassConfig(ref customReadyLabel, value); }
    }
    #endregion


    #region Images and colours shown on the display
    /// <summary>
    /// The background colour: the colour chosen on the settings page for this workstation when it
    /// is customized, else a light or dark one by the light mode.
    /// </summary>
    public Cairo.Color GetBackgroundColor()
    {
        // Only a customized colour reads a stored record; any other state goes straight to the
        // light-mode fallback.
        if (BackgroundColor == CustomizableImageState.Custom)
        {
            // The record is keyed by its name, the settings page's name and the current
            // workstation id; GetOrNew keeps the lookup from returning nothing, and its data is
            // parsed as JSON into a ColorSetting.
            ColorSetting color = CustomConfig.GetOrNew("ClientScreen.BackgroundColor", string.Empty, "ClientScreenSetup", string.Empty, null, BusinessDomain.CurrentWorkstation.Id, "ColorSetting").GetJsonData<ColorSetting>();
            // The red, green and blue parts are copied into a ColorD, which is returned as the
            // method's Cairo.Color.
            return new ColorD(color.Red, color.Green, color.Blue);
        }
        // Light mode gives Honeydew; every other light mode uses the default order grid theme's
        // background border colour.
        return LightMode == ClientScreenLightMode.Light ? Colors.Honeydew : OrderGridTheme.Default.BackgroundBorderColor;
    }

    public Gdk.Pixbuf GetBackgroundImage()
    {
        // FirstOrDefault gives null when the state is neither Custom nor SlideShow or no record
        // has data; with SlideShow it returns the first slide by SubKey.
        return LoadImages(BackgroundImage, "Customizing the background image", "background image").FirstOrDefault();
    }

    public ResizeableImage GetUpperImage(Gtk.Widget parent)
    {
        return GetResizeableImage(parent, UpperImage, "Customizing the upper image", "upper image");
    }

    /// <summary>The central image, as a slide show when that is chosen.</summary>
    public ResizeableImage GetCentralImage(Gtk.Widget parent)
    {
        // Every state except SlideShow takes the single-image path, so None and Default give null
        // here.
        if (CentralImage != CustomizableImageState.SlideShow)
        {
            return GetResizeableImage(parent, CentralImage, "Customizing the central image", "central image");
        }
        Gdk.Pixbuf[] slides = LoadImages(CentralImage, "Customizing the central image", "central image");
        // No stored slides gives null instead of an empty slide show, so callers must handle a
        // missing central image.
        return slides.Length == 0 ? null : new ResizeableImagesSlideShow(parent, CentralSlideShowSpeed, CentralSlideShowEffect, slides);
    }

    public ResizeableImage GetLowerImage(Gtk.Widget parent)
    {
        return GetResizeableImage(parent, LowerImage, "Customizing the lower image", "lower image");
    }

    /// <summary>
    /// Wraps the first loaded image; if the state is SlideShow, as the upper or lower image may be,
    /// only the first slide is shown.
    /// </summary>
    private ResizeableImage GetResizeableImage(Gtk.Widget parent, CustomizableImageState state, string category, string key)
    {
        Gdk.Pixbuf image = LoadImages(state, category, key).FirstOrDefault();
        return image == null ? null : new ResizeableImage(parent, image);
    }

    /// <summary>
    /// The images this workstation stored in the settings page's image dialog under its title and
    /// name (the picture itself in the record without a slot, the slide show's in slots 0 to 8).
    /// A default image is in no file, so only custom images and slides are shown.
    /// </summary>
    private static Gdk.Pixbuf[] LoadImages(CustomizableImageState state, string category, string key)
    {
        // None, Default and any other state have no stored image, so an empty array is returned
        // without a lookup.
        if (state != CustomizableImageState.Custom && state != CustomizableImageState.SlideShow)
        {
            return new Gdk.Pixbuf[0];
        }
        // Title and name go through Translator.GetString before the lookup for this workstation.
        // Records without data are dropped, and Custom keeps only the record with an empty SubKey
        // while SlideShow keeps only those with one. Records are ordered by SubKey as text, so
        // subkeys "2", "0", "1" come out as 0, 1, 2, and each record's bytes are decoded into a
        // Pixbuf.
        return CustomConfig.Get(Translator.GetString(category), string.Empty, Translator.GetString(key), null, null, BusinessDomain.CurrentWorkstation.Id, true)
            .Where(c => c.Data != null && (state == CustomizableImageState.Custom ? c.SubKey == string.Empty : c.SubKey != string.Empty))
            .OrderBy(c => c.SubKey)
            .Select(c => new Gdk.Pixbuf(c.Data))
            .ToArray();
    }
    #endregion

    #region Static accessors
    /// <summary>
    /// Looks the instance up by type in the application configuration's Addins and casts it.
    /// </summary>
    public static ClientScreenConfig Addin
    {
        get
        {
            return (ClientScreenConfig)BusinessDomain.AppConfiguration.Addins[typeof(ClientScreenConfig)];
        }
    }
    /// <summary>
    /// Same lookup as Addin, but in the given holder instead of the application configuration.
    /// </summary>
    public static ClientScreenConfig GetAddin(ConfigurationHolder provider)
    {
        return (ClientScreenConfig)provider.Addins[typeof(ClientScreenConfig)];
    }
    #endregion
}
