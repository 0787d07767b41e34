using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Gdk;
using Gtk;
using Image = Gtk.Image;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Loads the images and layouts the forms name. Brand images are found through the
	/// ResourcesProviderBase handed to Init; layouts and the part's own images by their embedded
	/// names. An image that no assembly holds is a blank placeholder.
	/// </summary>
	public static partial class FormHelper
	{
		const string PRESENTATION_NAMESPACE = "Warehouse.Presentation";
		static ResourcesProviderBase resourcesProvider;

		public static void Init (ResourcesProviderBase provider)
		{
			resourcesProvider = provider;
		}

		public static string GetResourceName (string resource)
		{
			return resourcesProvider != null ? resourcesProvider.GetResourceName (resource) : resource;
		}

		/// <summary>Makes a button tall enough to be pressed with a finger on a touch screen.</summary>
		public static void MakeButtonBigger (Button button)
		{
			button.HeightRequest = Math.Max (button.HeightRequest, 60);
			button.WidthRequest = Math.Max (button.WidthRequest, 120);
		}

		public static Image LoadImage (string name)
		{
			return new Image (LoadPixbuf (name, GetResourceName (name), -1, -1));
		}

		public static Image LoadImage (string name, int width, int height)
		{
			return new Image (LoadPixbuf (name, GetResourceName (name), width, height));
		}

		public static Image LoadLocalImage (string name)
		{
			return new Image (LoadPixbuf (name, name, -1, -1));
		}

		/// <summary>An animated picture (a GIF); a missing one shows as a blank placeholder.</summary>
		public static Image LoadAnimation (string name)
		{
			using (Stream stream = OpenResource (GetResourceName (name)) ?? OpenResource (PRESENTATION_NAMESPACE + ".Icons." + name) ?? OpenResource (name))
				if (stream != null)
					return new Image (new PixbufAnimation (stream));
			return new Image (LoadPixbuf (name, name, -1, -1));
		}

		/// <summary>The file extensions of the picture formats Gdk can read, such as "png".</summary>
		public static string [] GetAllSupportedPictureExtensions ()
		{
			return Pixbuf.Formats.SelectMany (format => format.Extensions).Distinct ().ToArray ();
		}

		public static Glade.XML LoadGladeXML (string file, string root)
		{
			using (Stream stream = OpenLayout (file))
				return new Glade.XML (stream, root, null);
		}

		/// <summary>
		/// Loads a GtkBuilder layout and binds its objects and signal handlers to the
		/// <c>[Builder.Object]</c> fields and methods of <paramref name="target"/>.
		/// </summary>
		public static Builder LoadGlade (object target, string file, string root)
		{
			Builder builder;
			using (Stream stream = OpenLayout (file))
				builder = new Builder (stream);
			builder.Autoconnect (target);
			return builder;
		}

		static Stream OpenLayout (string file)
		{
			Stream stream = OpenResource (PRESENTATION_NAMESPACE + "." + file) ?? OpenResource (file);
			if (stream == null)
				throw new FileNotFoundException ("Layout resource not found", file);
			return stream;
		}

		static Pixbuf LoadPixbuf (string name, string resourceName, int width, int height)
		{
			using (Stream stream = OpenResource (resourceName) ?? OpenResource (PRESENTATION_NAMESPACE + ".Icons." + name) ?? OpenResource (name)) {
				if (stream != null) {
					Pixbuf pixbuf = new Pixbuf (stream);
					return width > 0 && height > 0 && (pixbuf.Width != width || pixbuf.Height != height) ?
						pixbuf.ScaleSimple (width, height, InterpType.Bilinear) : pixbuf;
				}
			}

			if (width <= 0 || height <= 0) {
				// A name such as "Icons.Ok24.png" tells the size of the picture it stands for.
				Match size = Regex.Match (name, @"(\d+)\.\w+$");
				width = height = size.Success ? int.Parse (size.Groups [1].Value) : 16;
			}
			Pixbuf blank = new Pixbuf (Colorspace.Rgb, true, 8, width, height);
			blank.Fill (0);
			return blank;
		}

		static Stream OpenResource (string resourceName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies ()) {
				if (assembly.IsDynamic)
					continue;
				string found = assembly.GetManifestResourceNames ().FirstOrDefault (n => n == resourceName);
				if (found != null)
					return assembly.GetManifestResourceStream (found);
			}
			return null;
		}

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
