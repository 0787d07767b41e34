using Mono.Addins;
using Warehouse.Widgets;
using Warehouse.Business;
using Warehouse.Widgets.CustomDraw;

/// <summary>
/// Full-screen display settings for the light and dark themes, stored per workstation under the
/// given database keys.
/// </summary>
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
	/// Instance registered in the application configuration; GetAddin reads the same instance from
	/// another provider.
	/// </summary>
	public static FullscreenSettingsAddin Addin
	{
		get
		{
			return (FullscreenSettingsAddin)BusinessDomain.AppConfiguration.Addins[typeof(FullscreenSettingsAddin)];
		}
	}

	public static FullscreenSettingsAddin GetAddin(ConfigurationProvider provider)
	{
		return (FullscreenSettingsAddin)provider.Addins[typeof(FullscreenSettingsAddin)];
	}

	/// <summary>
	/// The attribute string is the default value; the upper image defaults to None while the other
	/// images and colours default to Default.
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
			// The setter passes its key to SetValueConfig, which must match the DbKey in the
			// attribute so the value is written to the same setting.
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

	/// <summary>
	/// The version is shown by default in both themes.
	/// </summary>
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
	/// Alpha 0.8 makes the rounded background 80 percent opaque; CreateRoundedBackground keeps the
	/// class's default opacity.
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
