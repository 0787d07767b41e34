/*
 * Holds the three text fields of an error object read from or written to JSON, with each property
 * mapped by Newtonsoft.Json to a lowercase key.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Navision
{
	public class NavisionInnerError
	{
		string message;
		string type;
		string stackTrace;

		public NavisionInnerError()
		{
		}

		[JsonProperty("message")]
		public string Message
		{
			get { return this.message; }
			set { this.message = value; }
		}

		[JsonProperty("type")]
		public string Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// The JSON key is "stacktrace", all lowercase, not "stackTrace".
		/// </summary>
		[JsonProperty("stacktrace")]
		public string StackTrace
		{
			get { return this.stackTrace; }
			set { this.stackTrace = value; }
		}
	}
}
