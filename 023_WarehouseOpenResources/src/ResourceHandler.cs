/*
 * Builds resource names for the WarehouseOpen assembly and opens help for a window in the current
 * UI culture, falling back from full culture to language to English.
 */
using System.Resources;
using System.Threading;
using System.Globalization;

using Warehouse.Presentation;

namespace WarehouseOpen.Resources
{
    /// <summary>
    /// Handles the resources for the WarehouseOpen.exe assembly.
    /// </summary>
    public class ResourceHandler : ResourcesProviderBase
	{
		private const string assemblyRootNamespace = @"WarehouseOpen.Resources";
	
		public override string GetResourceName(string resource)
		{
			// For example, "Icons.png" becomes "WarehouseOpen.Resources.Icons.png".
			return assemblyRootNamespace + "." + resource;
		}

        public override void ShowWindowHelp(string windowName)
        {
            // For a UI culture of "fr-CA", "fr-CA" is tried first, then "fr".
            System.Globalization.CultureInfo ci = Thread.CurrentThread.CurrentUICulture;

            // First try language + region
            if (TryShowHelpFile(@"WarehouseOpen", ci.Name, windowName))
                return;

            // 2nd try language
            if (TryShowHelpFile(@"WarehouseOpen", ci.TwoLetterISOLanguageName, windowName))
                return;
            else
            {
                // Default to English
                TryShowHelpFile(@"WarehouseOpen", @"en", windowName);         
            }
        }
	}
}
