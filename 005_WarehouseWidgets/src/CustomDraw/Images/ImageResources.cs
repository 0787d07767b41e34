using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Images
{
	/// <summary>
	/// Defines the static and immutable collection of common image resources.
	/// </summary>
	public static class ImageResources
	{
		/// <summary>
		/// Backs the clear image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf clear;

		/// <summary>
		/// Backs the dark clear image resource.
		/// </summary>
		private static Gdk.Pixbuf clearDark;

		/// <summary>
		/// Backs the back image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf back;

		/// <summary>
		/// Backs the dark back image resource.
		/// </summary>
		private static Gdk.Pixbuf backDark;

		/// <summary>
		/// Backs the error image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf error;

		/// <summary>
		/// Backs the arrow up image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf arrowUp;

		/// <summary>
		/// Backs the disabled arrow up image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf arrowUpDisabled;

		/// <summary>
		/// Backs the arrow down image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf arrowDown;

		/// <summary>
		/// Backs the disabled arrow down image resource.
		/// </summary>
		private static readonly Gdk.Pixbuf arrowDownDisabled;

		/// <summary>
		/// Initializes all the image resources.
		/// </summary>
		static ImageResources()
		{
			// Names are prefixed with the entry assembly's module scope name. All images load
			// once, on first use of this class. A missing resource throws during type
			// initialization and makes the whole class unusable.
			clear = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.Clear.png");
			// The dark variants are assigned through settable properties and may be replaced later
			// by callers. The others are fixed after load.
			ClearDark = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.ClearDark.png");
			back = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.Back.png");
			BackDark = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.BackDark.png");
			error = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.Error.png");
			arrowUp = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.ArrowUp.png");
			arrowUpDisabled = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.ArrowUp-Disabled.png");
			arrowDown = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.ArrowDown.png");
			arrowDownDisabled = Gdk.Pixbuf.LoadFromResource($"{ComponentDomain.EntryAssembly.ManifestModule.ScopeName}.Resources.Images.Resources.Images.Icons.ArrowDown-Disabled.png");
		}

		/// <summary>
		/// Gets the clear image resource.
		/// </summary>
		public static Gdk.Pixbuf Clear => clear;

		/// <summary>
		/// Gets or sets the dark clear image resource.
		/// </summary>
		public static Gdk.Pixbuf ClearDark { get => clearDark; set => clearDark = value; }

		/// <summary>
		/// Gets the back image resource.
		/// </summary>
		public static Gdk.Pixbuf Back => back;

		/// <summary>
		/// Gets or sets the dark back image resource.
		/// </summary>
		public static Gdk.Pixbuf BackDark { get => backDark; set => backDark = value; }

		/// <summary>
		/// Gets the error image resource.
		/// </summary>
		public static Gdk.Pixbuf Error => error;

		/// <summary>
		/// Gets the arrow up image resource.
		/// </summary>
		public static Gdk.Pixbuf ArrowUp => arrowUp;

		/// <summary>
		/// Gets the disabled arrow up image resource.
		/// </summary>
		public static Gdk.Pixbuf ArrowUpDisabled => arrowUpDisabled;

		/// <summary>
		/// Gets the arrow down image resource.
		/// </summary>
		public static Gdk.Pixbuf ArrowDown => arrowDown;

		/// <summary>
		/// Gets the disabled arrow down image resource.
		/// </summary>
		public static Gdk.Pixbuf ArrowDownDisabled => arrowDownDisabled;
	}
}
