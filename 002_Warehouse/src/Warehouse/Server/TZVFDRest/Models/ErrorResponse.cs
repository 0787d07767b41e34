using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
	/// <summary>
	/// Standard error response model for VFD REST API errors.
	/// </summary>
	public class ErrorResponse
	{
		/// <summary>
		/// All fields are strings, so the numeric error code is carried as text in the serialized
		/// response.
		/// </summary>
		private string status;
		private string statusCode;
		private string message;

		/// <summary>
		/// Gets or sets the error status code.
		/// </summary>
		[JsonProperty("status")]
		public string Status
		{
			// Plain get and set with no checks; null values are serialized as the library's
			// settings decide.
			get => status;
			set => status = value;
		}

		/// <summary>
		/// Gets or sets the internal error status code.
		/// </summary>
		[JsonProperty("statusCode")]
		public string StatusCode
		{
			get => statusCode;
			set => statusCode = value;
		}

		/// <summary>
		/// Gets or sets the error message.
		/// </summary>
		[JsonProperty("message")]
		public string Message
		{
			get => message;
			set => message = value;
		}
	}
}
