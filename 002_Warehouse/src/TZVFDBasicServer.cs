/*
 * Registers a self-hosted Web API server type named tzvfd_rest, defaulting to port 9030 under the
 * tzvfd base path, that uses description, admin password and HTTPS settings. Its configuration
 * overrides map attribute routes, add basic authentication when credentials exist, and swap in an
 * assembly resolver that includes the invoices controllers' assembly.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Server;

[Extension("/Warehouse/Business/Server")]
sealed class BasicAuthServerType : SelfHostedApiServer
{
	public override string TypeName => "tzvfd_rest";
	public override string DisplayTypeName => "TZ VFD REST API";
	public override string Description => Translator.GetString ("Provides a REST API for VFD invoice submission with support for HTTP/HTTPS, password authantication and on-disk queue backup.");
	public override int? DefaultPort => 9030;
	public override string DefaultBasePath => "tzvfd";
	public override string LicenseType => Translator.GetString ("Free", "LICENSE Free");
    /// <summary>
    /// Refreshes the inherited license field with the active license from a new LicenseManager.
    /// </summary>
    public override void Reinit()
    {
        license = new LicenseManager().FindActiveLicense(false);
    }

    public override bool UsesDescription => true;
	public override bool UsesAdminPassword => true;
	public override bool UsesHttps => true;

	protected override void ConfigureRoutes(System.Web.Http.HttpConfiguration config)
	{
		System.Web.Http.HttpConfigurationExtensions.MapHttpAttributeRoutes (config);
	}

    protected override void ConfigureHandlers(System.Web.Http.HttpConfiguration config)
    {
        // With no username or password configured, no authentication filter is added.
        if (string.IsNullOrEmpty(GetUsername()) || string.IsNullOrEmpty(GetPassword()))
            return;

        // Path patterns handed to the authentication filter alongside the credential checks.
        var permitted = new[] { "/notifications", "/notifications/*", "/invoices", "/invoices/*" };

        // Credentials are read again on every check, so later changes apply; comparison is
        // ordinal, so case matters.
        Func<string, string, bool> userCheck = (u, p) =>
            !string.IsNullOrEmpty(GetUsername()) && !string.IsNullOrEmpty(GetPassword()) &&
            string.Equals(GetUsername(), u, StringComparison.Ordinal) &&
            string.Equals(GetPassword(), p, StringComparison.Ordinal);

        // Stays null when no admin password is set, so the filter receives no admin check.
        Func<string, string, bool> adminCheck = null;
        if (!string.IsNullOrEmpty(GetAdminPassword()))
            adminCheck = (u, p) =>
                !string.IsNullOrEmpty(GetUsername()) && !string.IsNullOrEmpty(GetAdminPassword()) &&
                string.Equals(GetUsername(), u, StringComparison.Ordinal) &&
                string.Equals(GetAdminPassword(), p, StringComparison.Ordinal);

        config.Filters.Add(new Warehouse.Server.Authentication.BasicAuthenticationFilter(userCheck, adminCheck, permitted));
    }

    protected override void ConfigureFilters(System.Web.Http.HttpConfiguration config)
    {
        // Web API finds controllers and attribute routes only in assemblies the resolver returns,
        // so this keeps InvoicesController's assembly among them.
        config.Services.Replace(
            typeof(System.Web.Http.Dispatcher.IAssembliesResolver),
            new InvoicesAssemblyResolver()
        );
    }
}

sealed class InvoicesAssemblyResolver : System.Web.Http.Dispatcher.DefaultAssembliesResolver
{
    public override System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies()
    {
        var assemblies = base.GetAssemblies();
        // Added only if absent, so the collection never holds it twice.
        if (!assemblies.Contains(typeof(Warehouse.Server.TZVFDRest.Controllers.InvoicesController).Assembly))
            assemblies.Add(typeof(Warehouse.Server.TZVFDRest.Controllers.InvoicesController).Assembly);
        return assemblies;
    }
}
