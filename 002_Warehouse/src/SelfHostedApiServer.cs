/*
 * Hosts an ASP.NET Web API on localhost through the self-host listener, leaving controllers and
 * extra pipeline parts to subclasses. Configure copies server parameters into private fields that
 * subclasses read through protected getters. Start builds the base URI, runs the virtual
 * Configure* hooks in a fixed order on a new configuration, and then opens the server
 * synchronously; Stop closes and disposes both objects. Start failures are not rethrown: they
 * leave IsRunning false and a message in LastError.
 */
using System;
using System.Linq;
using System.Web.Http;
using Swashbuckle.Application;
using Warehouse.Business;
using Warehouse.Server;

abstract class SelfHostedApiServer : ServerBase
{
	#region Fields
	/// <summary>
	/// Created in Start; Stop disposes and clears the server first, then the configuration.
	/// </summary>
	System.Web.Http.SelfHost.HttpSelfHostServer httpServer;
	System.Web.Http.SelfHost.HttpSelfHostConfiguration httpSelfHostConfiguration;
	int port;
	string basePath;
	/// <summary>
	/// Username, password and admin password are only exposed to subclasses through the protected
	/// getters.
	/// </summary>
	string username;
	string password;
	string adminPassword;
	bool useHttps;
	string certificateThumbprint;
	#endregion
	#region Constructors
	protected SelfHostedApiServer()
	{}
	#endregion
	#region Properties
	public override bool UsesPort
	{
		get { return true; }
	}
	public override bool UsesBasePath
	{
		get { return true; }
	}
	public override bool UsesAuthentication
	{
		get { return true; }
	}
	#endregion
	#region Methods

	#region Accessors
	protected int GetPort()
	{
		return port;
	}
	void SetPort(int value)
	{
		port = value;
	}
	protected string GetBasePath()
	{
		return basePath;
	}
	void SetBasePath(string value)
	{
		basePath = value;
	}
	protected string GetUsername()
	{
		return username;
	}
	void SetUsername(string value)
	{
		username = value;
	}
	protected string GetPassword()
	{
		return password;
	}
	void SetPassword(string value)
	{
		password = value;
	}
	protected string GetAdminPassword()
	{
		return adminPassword;
	}
	void SetAdminPassword(string value)
	{
		adminPassword = value;
	}
	protected bool GetUseHttps()
	{
		return useHttps;
	}
	void SetUseHttps(bool value)
	{
		useHttps = value;
	}
	protected string GetCertificateThumbprint()
	{
		return certificateThumbprint;
	}
	void SetCertificateThumbprint(string value)
	{
		certificateThumbprint = value;
	}
	#endregion

	#region Public
	/// <inheritdoc />
	public override void Configure(ServerParametersCollection parameters)
	{
		// When a parameter is missing, the defaults are port 5000, base path "/", empty
		// credentials and plain HTTP.
		SetPort(parameters.Get<int>(ServerParameters.Port, 5000));
		SetBasePath(parameters.Get<string>(ServerParameters.BasePath, "/"));
		SetUsername(parameters.Get<string>(ServerParameters.Username, string.Empty));
		SetPassword(parameters.Get<string>(ServerParameters.Password, string.Empty));
		SetAdminPassword(parameters.Get<string>(ServerParameters.AdminPassword, string.Empty));
		SetUseHttps(parameters.Get<bool>(ServerParameters.UseHttps, false));
		SetCertificateThumbprint(parameters.Get<string>(ServerParameters.CertificateThumbprint, string.Empty));
	}
	public override void Start()
	{
		if (IsRunning)
			return;
		string scheme = GetUseHttps() ? "https" : "http";

		var baseUri = new Uri(string.Format("{0}://localhost:{1}/{2}", scheme, GetPort(), (GetBasePath() ?? string.Empty).TrimStart('/')));

		try
		{
			httpSelfHostConfiguration = new System.Web.Http.SelfHost.HttpSelfHostConfiguration(baseUri);
				// Hooks run in this order, and all of them run before the server is built from the
				// configuration, so later changes to it would come too late.
				ConfigureRoutes(httpSelfHostConfiguration);
				ConfigureFormatters(httpSelfHostConfiguration);
				ConfigureHandlers(httpSelfHostConfiguration);
				ConfigureFilters(httpSelfHostConfiguration);
				ConfigureSwagger(httpSelfHostConfiguration);
			httpServer = new System.Web.Http.SelfHost.HttpSelfHostServer(httpSelfHostConfiguration);
			

			// Wait blocks until the listener opens and wraps any failure in an AggregateException,
			// which the catch below unwraps.
			httpServer.OpenAsync().Wait();

			IsRunning = true;
			LastError = null;
		}
		catch (Exception ex)
		{
			// try to unwind first aggregate exceptions
			IsRunning = false;
			AggregateException aggregateException = ex as AggregateException;
			// Only the first inner exception is inspected.
			Exception ex2 = aggregateException != null ? aggregateException.InnerException : ex;

			// A listener error, matched by type name, is not logged. Instead it gets a message
			// with the netsh commands for a URL reservation, plus a certificate binding when HTTPS
			// is on.
			if (ex2 != null && ex2.GetType().Name == "HttpListenerException")
			{
				// In this format string {1} is the base URI and {2} the thumbprint; doubled braces
				// print literal braces.
				if (GetUseHttps())
					LastError = string.Format("{0} `{1}' could not be started.\r\n" +
						"\r\nPlease execute the following command from an elevated command prompt:\r\n" +
						"\r\n  netsh http add urlacl url={1} user=DOMAIN\\user\r\n" +
						"\r\nThen execute the following command to bind the HTTPS port to a certificate:\r\n" +
						"\r\n  netsh http add sslcert url={1} certhash={2} appid={{00112233-4455-6677-8899-AABBCCDDEEFF}}\r\n" +
						"\r\nIf 'Controller.WebApi' is configured to use a different port or URL from {1}, "
						+ "replace it with the one configured in the 'Controller.WebApi.json' configuration file.", StringResolver.Lookup(-1335696446), baseUri, GetCertificateThumbprint());
				else
					LastError = string.Format("{0} `{1}' could not be started.\r\n" +
						"\r\nPlease execute the following command from an elevated command prompt:\r\n" +
						"\r\n  netsh http add urlacl url={0} user=DOMAIN\\user\r\n" +
						"\r\nIf 'Controller.WebApi' is configured to use a different port or URL from {0}, "
						+ "replace it with the one configured in the 'Controller.WebApi.json' configuration file.", StringResolver.Lookup(-1335696928), baseUri);
			}
			else
			{
				// Falls back to the outer message when there is no inner exception or it has no
				// message.
				LastError = (ex2 != null ? ex2.Message : null) ?? ex.Message;
				ErrorHandling.LogException(ex);
			}
		}
	}
	public override void Stop()
	{
		// There is nothing to close unless Start succeeded.
		if (!IsRunning || httpServer == null)
			return;

		try
		{
			// If closing or disposal throws, the error is logged and IsRunning stays true.
			httpServer.CloseAsync().Wait();
			httpServer.Dispose();
			httpServer = null;

			if (httpSelfHostConfiguration != null)
			{
				httpSelfHostConfiguration.Dispose();
				httpSelfHostConfiguration = null;
			}

			IsRunning = false;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
		}
	}
	#endregion
	#region Private

	protected virtual void ConfigureRoutes(System.Web.Http.HttpConfiguration configuration)
	{
		// Add attribute-based routing.
		configuration.MapHttpAttributeRoutes();
		// The convention route comes after the attribute routes: api/items/5 gives controller
		// items with id 5, and api/items leaves id out.
		configuration.Routes.MapHttpRoute("API Default", "api/{controller}/{id}", new { id = RouteParameter.Optional });
	}

	protected virtual void ConfigureFormatters(System.Web.Http.HttpConfiguration configuration)
	{
		// Configure the HTTP server to use JSON only.
		configuration.Formatters.Clear();
		// Clearing first removes the default formatters, so every response is JSON; JsonFormatter
		// below then returns this instance.
		configuration.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());
		// Configure JSON to use camelCase for property names, ISO dates and to skip null values.
		var serializerSettings = configuration.Formatters.JsonFormatter.SerializerSettings;

		serializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
		serializerSettings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
		serializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
	}

	/// <summary>
	/// Empty hook for subclasses to add message handlers; ConfigureFilters below is the matching
	/// hook for filters.
	/// </summary>
	protected virtual void ConfigureHandlers(HttpConfiguration configuration)
	{}

	protected virtual void ConfigureFilters(HttpConfiguration configuration)
	{}

	protected virtual void ConfigureSwagger(System.Web.Http.HttpConfiguration configuration)
	{
		configuration
			.EnableSwagger(c =>
			{
				// The single document version is "v1", titled with the server's display name, and
				// enums are described by their names without camel-casing.
				c.SingleApiVersion("v1", DisplayTypeName);
				c.DescribeAllEnumsAsStrings(false);
			})
			.EnableSwaggerUi();
	}
	#endregion
	#endregion
}
