using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Warehouse.Business
{
	public static partial class BusinessHelper
	{
		/// <summary>
		/// The XML document held in <paramref name="assembly"/> as the resource
		/// <paramref name="resourceName"/>, or null when it holds no such resource.
		/// </summary>
		public static XDocument LoadXML (Assembly assembly, string resourceName)
		{
			using (Stream stream = assembly.GetManifestResourceStream (resourceName))
				return stream == null ? null : XDocument.Load (stream);
		}
	}
}
