using Gtk;

namespace Warehouse.Presentation
{
	public static partial class FormHelper
	{
		/// <summary>Shows the help of <paramref name="topic"/> through the brand's resources.</summary>
		public static void ShowWindowHelp (string topic)
		{
			resourcesProvider?.ShowWindowHelp (topic);
		}

		/// <summary>
		/// Handles the keys every page shares: F1 shows the help of <paramref name="helpTopic"/>.
		/// Returns whether the key was handled.
		/// </summary>
		public static bool TryHandleKeyPress (object sender, KeyPressEventArgs args, string helpTopic)
		{
			if (args.Event.Key != Gdk.Key.F1 || string.IsNullOrEmpty (helpTopic))
				return false;

			ShowWindowHelp (helpTopic);
			args.RetVal = true;
			return true;
		}
	}
}
