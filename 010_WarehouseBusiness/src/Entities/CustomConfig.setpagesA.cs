using System.Text;
using Newtonsoft.Json;

namespace Warehouse.Business.Entities
{
	public partial class CustomConfig
	{
		/// <summary>The JSON the record holds, read as a <typeparamref name="T"/>; the default when it holds nothing.</summary>
		public T GetJsonData<T> ()
		{
			return Data == null ? default (T) : JsonConvert.DeserializeObject<T> (Encoding.UTF8.GetString (Data));
		}
	}
}
