using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Warehouse.Business.RsGe
{
	/// <summary>
	/// The client of the revenue service's waybill web service (SOAP 1.1 at the address of the
	/// RsGeServiceUrl setting). Every call carries the service user and its password; a call the
	/// service refuses answers a negative code, which is thrown as an RsGeException.
	/// </summary>
	public class RsGeClient
	{
		private const string Namespace = "http://tempuri.org/";
		private static readonly HttpClient http = new HttpClient();

		private readonly string user;
		private readonly string password;

		public RsGeClient(string user, string password)
		{
			this.user = user;
			this.password = password;
		}

		private static string ServiceUrl => BusinessDomain.AppConfiguration.RsGeServiceUrl;

		/// <summary>The seller's number at the service (un_id) and the service user's own id.</summary>
		public async Task<Tuple<long, long>> CheckServiceUserAsync(CancellationToken cancel)
		{
			XElement response = await CallAsync("chek_service_user", cancel);
			if (!string.Equals(Value(response, "chek_service_userResult"), "true", StringComparison.OrdinalIgnoreCase))
				throw new RsGeException(0, Translator.GetString("The service user or its password is wrong."));

			return Tuple.Create(Number(response, "un_id"), Number(response, "s_user_id"));
		}

		/// <summary>Saves the waybill as a draft; its id at the service.</summary>
		public async Task<long> SaveWaybillAsync(XElement waybill, CancellationToken cancel)
		{
			XElement response = await CallAsync("save_waybill", cancel, new XElement(XName.Get("waybill", Namespace), waybill));
			return Check(Number(response, "save_waybillResult"));
		}

		/// <summary>Activates a saved waybill; the number the service gives it.</summary>
		public async Task<string> SendWaybillAsync(long waybillId, CancellationToken cancel)
		{
			string number = Value(await CallAsync("send_waybill", cancel, Id(waybillId)), "send_waybillResult");
			if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long code))
				Check(code);
			return number;
		}

		/// <summary>Ends the transport of an active waybill.</summary>
		public Task CloseWaybillAsync(long waybillId, CancellationToken cancel) => SimpleAsync("close_waybill", waybillId, cancel);

		/// <summary>Deletes a waybill that was only saved.</summary>
		public Task DeleteWaybillAsync(long waybillId, CancellationToken cancel) => SimpleAsync("del_waybill", waybillId, cancel);

		/// <summary>Cancels an active or closed waybill.</summary>
		public Task CancelWaybillAsync(long waybillId, CancellationToken cancel) => SimpleAsync("ref_waybill", waybillId, cancel);

		/// <summary>Confirms, as its buyer, a waybill that was received.</summary>
		public Task ConfirmWaybillAsync(long waybillId, CancellationToken cancel) => SimpleAsync("confirm_waybill", waybillId, cancel);

		private async Task SimpleAsync(string method, long waybillId, CancellationToken cancel)
		{
			Check(Number(await CallAsync(method, cancel, Id(waybillId)), method + "Result"));
		}

		private static XElement Id(long waybillId) => new XElement(XName.Get("waybill_id", Namespace), waybillId);

		private static long Check(long result)
		{
			if (result < 0)
				throw new RsGeException((int)result, string.Format(Translator.GetString("The waybill service refused the request (error {0})."), result));
			return result;
		}

		/// <summary>Posts the method with the credentials and the arguments; the element of its response.</summary>
		private async Task<XElement> CallAsync(string method, CancellationToken cancel, params XElement[] arguments)
		{
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			var call = new XElement(XName.Get(method, Namespace),
				new XElement(XName.Get("su", Namespace), user), new XElement(XName.Get("sp", Namespace), password), arguments);
			var envelope = new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body", call)));

			var request = new HttpRequestMessage(HttpMethod.Post, ServiceUrl) {
				Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
			};
			request.Headers.Add("SOAPAction", "\"" + Namespace + method + "\"");
			using (HttpResponseMessage response = await http.SendAsync(request, cancel).ConfigureAwait(false)) {
				string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
					throw new RsGeException(0, string.Format(Translator.GetString("The waybill service answered {0}."), (int)response.StatusCode));

				return XDocument.Parse(text).Descendants(XName.Get(method + "Response", Namespace)).FirstOrDefault()
					?? throw new RsGeException(0, Translator.GetString("The waybill service gave no answer."));
			}
		}

		private static string Value(XElement response, string name) =>
			response.Element(XName.Get(name, Namespace))?.Value ?? string.Empty;

		private static long Number(XElement response, string name) =>
			long.TryParse(Value(response, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : -1;
	}
}
