using System;
using Mono.Addins;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A page the program can open in the work book when it starts (an add-in at
	/// /Warehouse/Presentation/WorkBook): its title, its picture and the class of the page.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/WorkBook")]
	public abstract class StartupPage
	{
		public string Title { get; }

		public string Image { get; }

		/// <summary>The name the setting of the startup page keeps.</summary>
		public string ClassName
		{
			get { return InstanceType.FullName; }
		}

		protected abstract Type InstanceType { get; }

		protected StartupPage (string title, string image)
		{
			Title = title;
			Image = image;
		}
	}
}
