/*
 * Registers, through the Mono.Addins key-shortcut extension point, a custom shortcut under the
 * Navigation menu bound to the OpenKitchenLinkDisplay action path, with a translated label and P
 * as its default key.
 */
using System;
using Warehouse.Component;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.TouchScreen
{
	#region Implementation

	[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
	sealed class PrintShortcut : ICustomKeyShortcut
	{
		#region Constructors

		public PrintShortcut()
		{
		}
		#endregion

		#region Properties

		public string Parent
		{
			get
			{
				return "Navigation";
			}
		}

		public string Path
		{
			get
			{
				return String.Format("/MenuBar/{0}/OpenKitchenLinkDisplay.action", Parent);
			}
		}

		public string Type
		{
			get
			{
				return "custom";
			}
		}

		public string Label
		{
			get
			{
				return Translator.GetString("KitchenLinkDisplay.OpenKitchenLinkDisplay.KeyShortcut.Label");
			}
		}

		public Gdk.Key DefaultKey
		{
			get
			{
				return Gdk.Key.P;
			}
		}

		/// <summary>
		/// Control plus Mod1 outside macOS; on macOS Mod5 takes Control's place.
		/// </summary>
		public Gdk.ModifierType DefaultModifier
		{
			get
			{
				if (PlatformHelper.Platform == PlatformTypes.MacOsX)
				{
					return Gdk.ModifierType.Mod5Mask | Gdk.ModifierType.Mod1Mask;
				}
				return Gdk.ModifierType.ControlMask | Gdk.ModifierType.Mod1Mask;
			}
		}

		public int Ordinal
		{
			get
			{
				return 4;
			}
		}
		#endregion
	}
	#endregion
}
