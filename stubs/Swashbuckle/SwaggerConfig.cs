// Plain stand-in for the Swagger calls of Swashbuckle.Core (Web API 5), which no registry serves: the
// calls are accepted and keep their settings, and no Swagger document or UI is served.
using System.Web.Http;

namespace Swashbuckle.Application
{
	public static class HttpConfigurationExtensions
	{
		public static SwaggerEnabledConfiguration EnableSwagger (this HttpConfiguration configuration, Action<SwaggerDocsConfig> configure)
		{
			var docs = new SwaggerDocsConfig ();
			configure (docs);
			return new SwaggerEnabledConfiguration (docs);
		}
	}

	public class SwaggerDocsConfig
	{
		public string Version { get; private set; }
		public string Title { get; private set; }
		public bool EnumsAsStrings { get; private set; }

		public void SingleApiVersion (string version, string title)
		{
			Version = version;
			Title = title;
		}

		public void DescribeAllEnumsAsStrings (bool camelCase = false)
		{
			EnumsAsStrings = true;
		}
	}

	public class SwaggerEnabledConfiguration
	{
		public SwaggerEnabledConfiguration (SwaggerDocsConfig docs)
		{
			Docs = docs;
		}

		public SwaggerDocsConfig Docs { get; }

		public void EnableSwaggerUi ()
		{
		}
	}
}
