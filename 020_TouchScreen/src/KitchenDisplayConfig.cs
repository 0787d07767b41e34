/*
 * Holds per-workstation kitchen display settings: layout profile id, order width and font size.
 * Each property is backed by a field and carries a ConfigurationMember attribute with its default
 * text and database key. Its setter stores through SetValueConfig by ref rather than by direct
 * assignment.
 */
using System;

using Warehouse.Business;
using Warehouse.Component;

/// <summary>
/// Kitchen display settings stored per workstation.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Config")]
internal sealed class KitchenDisplayConfig : ConfigurationBase, IConfigurationAddin
{
	private long layoutProfileId;
	/// <summary>
	/// Gets / sets the LayoutProfileId
	/// </summary>
	[ConfigurationMember("0", DbKey = "KitchenDisplayLayoutProfile", PerWorkstation = true)]
	public long LayoutProfileId
	{
		get { return layoutProfileId; }
		set { SetValueConfig(ref layoutProfileId, value, "LayoutProfileId"); }
	}

	private Int32 orderWidth;
	/// <summary>
	/// Gets / sets the Width
	/// </summary>
	[ConfigurationMember("250", DbKey = "KitchenDisplayOrderWidth", PerWorkstation = true)]
	public Int32 OrderWidth
	{
		get { return orderWidth; }
		set { SetValueConfig(ref orderWidth, value, "OrderWidth"); }
	}

	private Int32 fontSize;
	/// <summary>
	/// Gets / sets the FontSize
	/// </summary>
	[ConfigurationMember("5", DbKey = "KitchenDisplayFontSize", PerWorkstation = true)]
	public Int32 FontSize
	{
		get { return fontSize; }
		set { SetValueConfig(ref fontSize, value, "FontSize"); }
	}

	/// <summary>
	/// Static and without a ConfigurationMember attribute, unlike the settings above, so one value
	/// is shared by every instance.
	/// </summary>
	public static Boolean LicenseLimitationWarningDisplayed { get; set; }


	/// <summary>
	/// Casts AppConfiguration to ConfigurationProvider, so an AppConfiguration of another type
	/// throws InvalidCastException here.
	/// </summary>
	public static KitchenDisplayConfig Addin => (KitchenDisplayConfig)((ConfigurationProvider)BusinessDomain.AppConfiguration).Addins[typeof(KitchenDisplayConfig)];
}
