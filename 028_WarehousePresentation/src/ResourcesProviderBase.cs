using System.Diagnostics;
using System.IO;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Maps the short names the forms use to the embedded resource names of a brand, and shows the
	/// brand's help. Handed to PresentationDomain.Run by each program start.
	/// </summary>
	public abstract class ResourcesProviderBase
	{
		public abstract string GetResourceName (string resource);

		public virtual void ShowWindowHelp (string windowName)
		{
		}

		/// <summary>
		/// Opens Help/&lt;product&gt;/&lt;language&gt;/&lt;windowName&gt;.html beside the program
		/// when it exists; returns whether a help file was shown.
		/// </summary>
		protected bool TryShowHelpFile (string product, string language, string windowName)
		{
			string file = Path.Combine (StartupFolder, "Help", product, language, windowName + ".html");
			if (!File.Exists (file))
				return false;

			Process.Start (new ProcessStartInfo (file) { UseShellExecute = true });
			return true;
		}

		internal static string StartupFolder
		{
			get { return Path.GetDirectoryName (typeof (ResourcesProviderBase).Assembly.Location); }
		}
	}
}
