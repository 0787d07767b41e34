/*
 * Holds per-workstation settings for the fullscreen screens in a light and a dark variant. For
 * each variant it stores the state of the upper, central and lower images, the background image
 * and the background colour, plus a flag for showing the version. Each property writes through
 * SetValueConfig with the same key as its DbKey, and its ConfigurationMember attribute gives the
 * default. The Get and Create methods turn a state into a colour, pixbuf or ResizeableImage.
 * Stored data is read only for the Custom state; any other state gives the built-in colour or
 * null.
 */
using System.Linq;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Widgets;
using Warehouse.Business;
using Warehouse.Widgets.CustomDraw;

[Extension("/Warehouse/Business/Config")]
internal sealed class FullscreenSettingsAddin : ConfigurationBase, IConfigurationAddin
{
	private CustomizableImageState lightUpperImage;
	private CustomizableImageState lightCentralImage;
	private CustomizableImageState lightLowerImage;
	private CustomizableImageState lightBackgroundImage;
	private CustomizableImageState lightBackgroundColor;
	private bool lightShowVersion;
	private CustomizableImageState darkUpperImage;
	private CustomizableImageState darkCentralImage;
	private CustomizableImageState darkLowerImage;
	private CustomizableImageState darkBackgroundImage;
	private CustomizableImageState darkBackgroundColor;
	private bool darkShowVersion;

	/// <summary>
	/// Returns the instance registered for this type in the application configuration. GetAddin
	/// does the same for any holder passed in.
	/// </summary>
	public static FullscreenSettingsAddin Addin
	{
		get
		{
			return (FullscreenSettingsAddin)BusinessDomain.AppConfiguration.Addins[typeof(FullscreenSettingsAddin)];
		}
	}

	public static FullscreenSettingsAddin GetAddin(ConfigurationHolder provider)
	{
		return (FullscreenSettingsAddin)provider.Addins[typeof(FullscreenSettingsAddin)];
	}

	/// <summary>
	/// The upper image defaults to "None", while the other image and colour states default to
	/// "Default". Every member is stored per workstation.
	/// </summary>
	[ConfigurationMember("None", DbKey = "LightFullscreenUpperImage", PerWorkstation = true)]
	public CustomizableImageState LightFullscreenUpperImage
	{
		get
		{
			return lightUpperImage;
		}
		set
		{
			SetValueConfig(ref lightUpperImage, value, "LightFullscreenUpperImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "LightFullscreenCentralImage", PerWorkstation = true)]
	public CustomizableImageState LightFullscreenCentralImage
	{
		get
		{
			return lightCentralImage;
		}
		set
		{
			SetValueConfig(ref lightCentralImage, value, "LightFullscreenCentralImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "LightFullscreenLowerImage", PerWorkstation = true)]
	public CustomizableImageState LightFullscreenLowerImage
	{
		get
		{
			return lightLowerImage;
		}
		set
		{
			SetValueConfig(ref lightLowerImage, value, "LightFullscreenLowerImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "LightFullscreenBackgroundImage", PerWorkstation = true)]
	public CustomizableImageState LightFullscreenBackgroundImage
	{
		get
		{
			return lightBackgroundImage;
		}
		set
		{
			SetValueConfig(ref lightBackgroundImage, value, "LightFullscreenBackgroundImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "LightFullscreenBackgroundColor", PerWorkstation = true)]
	public CustomizableImageState LightFullscreenBackgroundColor
	{
		get
		{
			return lightBackgroundColor;
		}
		set
		{
			SetValueConfig(ref lightBackgroundColor, value, "LightFullscreenBackgroundColor");
		}
	}

	[ConfigurationMember("true", DbKey = "LightFullscreenShowVersion", PerWorkstation = true)]
	public bool LightFullscreenShowVersion
	{
		get
		{
			return lightShowVersion;
		}
		set
		{
			SetValueConfig(ref lightShowVersion, value, "LightFullscreenShowVersion");
		}
	}

	[ConfigurationMember("None", DbKey = "DarkFullscreenUpperImage", PerWorkstation = true)]
	public CustomizableImageState DarkFullscreenUpperImage
	{
		get
		{
			return darkUpperImage;
		}
		set
		{
			SetValueConfig(ref darkUpperImage, value, "DarkFullscreenUpperImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "DarkFullscreenCentralImage", PerWorkstation = true)]
	public CustomizableImageState DarkFullscreenCentralImage
	{
		get
		{
			return darkCentralImage;
		}
		set
		{
			SetValueConfig(ref darkCentralImage, value, "DarkFullscreenCentralImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "DarkFullscreenLowerImage", PerWorkstation = true)]
	public CustomizableImageState DarkFullscreenLowerImage
	{
		get
		{
			return darkLowerImage;
		}
		set
		{
			SetValueConfig(ref darkLowerImage, value, "DarkFullscreenLowerImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "DarkFullscreenBackgroundImage", PerWorkstation = true)]
	public CustomizableImageState DarkFullscreenBackgroundImage
	{
		get
		{
			return darkBackgroundImage;
		}
		set
		{
			SetValueConfig(ref darkBackgroundImage, value, "DarkFullscreenBackgroundImage");
		}
	}

	[ConfigurationMember("Default", DbKey = "DarkFullscreenBackgroundColor", PerWorkstation = true)]
	public CustomizableImageState DarkFullscreenBackgroundColor
	{
		get
		{
			return darkBackgroundColor;
		}
		set
		{
			SetValueConfig(ref darkBackgroundColor, value, "DarkFullscreenBackgroundColor");
		}
	}

	[ConfigurationMember("true", DbKey = "DarkFullscreenShowVersion", PerWorkstation = true)]
	public bool DarkFullscreenShowVersion
	{
		get
		{
			return darkShowVersion;
		}
		set
		{
			SetValueConfig(ref darkShowVersion, value, "DarkFullscreenShowVersion");
		}
	}

	/// <summary>
	/// The login screen's colours and images per theme: an image the customization dialog stored
	/// for this workstation under the theme's profile when its state is Custom (a default image is
	/// in no file), the colour chosen there once stored (the dialog then sets the state Custom).
	/// </summary>
	public Cairo.Color GetDarkBackgroundColor() => GetBackgroundColor(DarkFullscreenBackgroundColor, () => DarkProfile, new Cairo.Color(0x11 / 255d, 0x11 / 255d, 0x11 / 255d));

	/// <summary>
	/// The colour passed last is returned whenever the light background colour state is not Custom.
	/// </summary>
	public Cairo.Color GetLightBackgroundColor() => GetBackgroundColor(LightFullscreenBackgroundColor, () => LightProfile, new Cairo.Color(0xF5 / 255d, 0xF5 / 255d, 0xF5 / 255d));

	/// <summary>
	/// Returns null unless the state is Custom and a stored record with data is found.
	/// </summary>
	public Gdk.Pixbuf GetDarkBackgroundImage() => LoadImage(DarkFullscreenBackgroundImage, () => DarkProfile, "Background Color");

	public Gdk.Pixbuf GetLightBackgroundImage() => LoadImage(LightFullscreenBackgroundImage, () => LightProfile, "Background Color");

	/// <summary>
	/// CreateImage passes null through, so callers get null rather than a widget when no custom
	/// image exists.
	/// </summary>
	public ResizeableImage CreateDarkUpperImage(Gtk.Widget parent) => CreateImage(parent, LoadImage(DarkFullscreenUpperImage, () => DarkProfile, "Upper Banner"));

	public ResizeableImage CreateLightUpperImage(Gtk.Widget parent) => CreateImage(parent, LoadImage(LightFullscreenUpperImage, () => LightProfile, "Upper Banner"));

	public ResizeableImage CreateDarkCentralImage(Gtk.Widget parent) => CreateImage(parent, LoadImage(DarkFullscreenCentralImage, () => DarkProfile, "Central Banner"));

	public ResizeableImage CreateLightCentralImage(Gtk.Widget parent) => CreateImage(parent, LoadImage(LightFullscreenCentralImage, () => LightProfile, "Central Banner"));

	public ResizeableImage CreateDarkLowerImage(Gtk.Widget parent) => CreateImage(parent, LoadImage(DarkFullscreenLowerImage, () => DarkProfile, "Lower Banner"));

	public ResizeableImage CreateLightLowerImage(Gtk.Widget parent) => CreateImage(parent, LoadImage(LightFullscreenLowerImage, () => LightProfile, "Lower Banner"));

	// The profiles the two login providers open the customization dialog with.
	const string DarkProfile = "Customizations";

	/// <summary>
	/// Resolved through StringResolver on every access, and only when a Custom state needs the
	/// profile.
	/// </summary>
	static string LightProfile => StringResolver.ResolveString(-1291025865);

	/// <summary>
	/// Any state other than Custom returns defaultColor without touching storage. Because profile
	/// is a Func, it is evaluated only on the Custom path. There the record is fetched or created,
	/// its JSON is read as a ColorSetting, and the colour is built from its Red, Green and Blue.
	/// </summary>
	static Cairo.Color GetBackgroundColor(CustomizableImageState state, System.Func<string> profile, Cairo.Color defaultColor)
	{
		if (state != CustomizableImageState.Custom)
			return defaultColor;
		ColorSetting color = CustomConfig.GetOrNew("Advanced Operations", profile(), "Background Color", string.Empty, null, BusinessDomain.CurrentWorkstation.Id, "Launcher/Windows", false).GetJsonData<ColorSetting>();
		return new ColorD(color.Red, color.Green, color.Blue);
	}

	static Gdk.Pixbuf LoadImage(CustomizableImageState state, System.Func<string> profile, string key)
	{
		if (state != CustomizableImageState.Custom)
			return null;
		// Among the returned records, the first one with non-null Data and an empty SubKey is
		// decoded into a pixbuf from its bytes. If there is none, the result is null.
		CustomConfig image = CustomConfig.Get("Upper Image", profile(), key, null, null, BusinessDomain.CurrentWorkstation.Id, true)
			.FirstOrDefault(c => c.Data != null && c.SubKey == string.Empty);
		return image == null ? null : new Gdk.Pixbuf(image.Data);
	}

	static ResizeableImage CreateImage(Gtk.Widget parent, Gdk.Pixbuf image) => image == null ? null : new ResizeableImage(parent, image);

	/// <summary>
	/// Same as CreateRoundedBackground except that Alpha is set to 0.8.
	/// </summary>
	public RoundedBackground CreateTranslucentBackground(Gtk.Widget widget)
	{
		return new RoundedBackground(widget)
		{
			Alpha = 0.8
		};
	}

	public RoundedBackground CreateRoundedBackground(Gtk.Widget widget)
	{
		return new RoundedBackground(widget);
	}
}
