// Stand-in for ASP.NET Web API's self-host (System.Web.Http.SelfHost), which no registry serves for
// Web API 5.2: an HttpListener on the configuration's base address hands each request to Web API's
// own HttpServer (from the served package Microsoft.AspNet.WebApi.Core) and writes its answer back.
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
	/// <summary>The Web API configuration of a server listening at <see cref="BaseAddress"/>; routes are matched below its path.</summary>
	public class HttpSelfHostConfiguration : HttpConfiguration
	{
		public HttpSelfHostConfiguration (Uri baseAddress)
			: base (new HttpRouteCollection (baseAddress.AbsolutePath))
		{
			BaseAddress = baseAddress;
		}

		public Uri BaseAddress { get; }
	}

	/// <summary>Serves the configuration's Web API on an HttpListener between OpenAsync and CloseAsync.</summary>
	public class HttpSelfHostServer : HttpServer
	{
		private readonly HttpSelfHostConfiguration configuration;
		private HttpListener listener;

		public HttpSelfHostServer (HttpSelfHostConfiguration configuration)
			: base (configuration)
		{
			this.configuration = configuration;
		}

		public Task OpenAsync ()
		{
			string prefix = configuration.BaseAddress.GetLeftPart (UriPartial.Path).TrimEnd ('/') + "/";
			listener = new HttpListener ();
			listener.Prefixes.Add (prefix);
			listener.Start ();
			Task.Run (() => ListenAsync (listener));
			return Task.FromResult (true);
		}

		public Task CloseAsync ()
		{
			listener?.Close ();
			listener = null;
			return Task.FromResult (true);
		}

		private async Task ListenAsync (HttpListener current)
		{
			while (current.IsListening) {
				HttpListenerContext context;
				try {
					context = await current.GetContextAsync ();
				} catch (Exception) when (!current.IsListening) {
					return;
				} catch (ObjectDisposedException) {
					return;
				}
				_ = Task.Run (() => ServeAsync (context));
			}
		}

		private async Task ServeAsync (HttpListenerContext context)
		{
			HttpListenerResponse answer = context.Response;
			try {
				using (HttpRequestMessage request = ToRequestMessage (context.Request))
				using (HttpResponseMessage response = await SendAsync (request, CancellationToken.None)) {
					answer.StatusCode = (int) response.StatusCode;
					foreach (var header in response.Headers)
						answer.Headers.Add (header.Key, string.Join (", ", header.Value));
					byte [] body = response.Content == null ? new byte [0] : await response.Content.ReadAsByteArrayAsync ();
					if (response.Content != null) {
						if (response.Content.Headers.ContentType != null)
							answer.ContentType = response.Content.Headers.ContentType.ToString ();
						foreach (var header in response.Content.Headers)
							if (header.Key != "Content-Type" && header.Key != "Content-Length")
								answer.Headers.Add (header.Key, string.Join (", ", header.Value));
					}
					answer.ContentLength64 = body.Length;
					await answer.OutputStream.WriteAsync (body, 0, body.Length);
				}
			} catch (Exception) {
				answer.StatusCode = (int) HttpStatusCode.InternalServerError;
			} finally {
				answer.Close ();
			}
		}

		private static HttpRequestMessage ToRequestMessage (HttpListenerRequest source)
		{
			var request = new HttpRequestMessage (new HttpMethod (source.HttpMethod), source.Url);
			if (source.HasEntityBody)
				request.Content = new StreamContent (source.InputStream);
			foreach (string name in source.Headers.AllKeys) {
				string [] values = source.Headers.GetValues (name);
				if (!request.Headers.TryAddWithoutValidation (name, values))
					request.Content?.Headers.TryAddWithoutValidation (name, values);
			}
			return request;
		}
	}
}
