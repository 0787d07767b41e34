/*
 * Web API authorization filter that requires HTTP Basic authentication before an action runs.
 * OnAuthorization reads the Authorization header and decodes it with TryParseCredentials.
 * IsAdminRoute then decides whether the admin check or the regular credential check applies. On
 * success the filter attaches a GenericPrincipal; on every failure path it calls Challenge and
 * returns, so the action does not run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Warehouse.Server.Authentication
{
	public class BasicAuthenticationFilter : AuthorizationFilterAttribute
	{
		private readonly Func<string, string, bool> validateCredentials;
		private readonly Func<string, string, bool> validateAdminCredentials;
		/// <summary>
		/// Entries are either a plain path or METHOD:path and are compared ignoring case. The set
		/// is empty when no routes are given, which turns admin routing off.
		/// </summary>
		private readonly HashSet<string> adminRoutes;

		public BasicAuthenticationFilter(Func<string, string, bool> validateCredentials)
			: this(validateCredentials, null, null)
		{
		}

		public BasicAuthenticationFilter(
			Func<string, string, bool> validateCredentials,
			Func<string, string, bool> validateAdminCredentials,
			IEnumerable<string> adminRoutes)
		{
			this.validateCredentials = validateCredentials
				?? throw new ArgumentNullException("validateCredentials");
			// May be null; then IsAdminRoute always returns false and every request goes to
			// validateCredentials.
			this.validateAdminCredentials = validateAdminCredentials;
			this.adminRoutes = adminRoutes != null
				? new HashSet<string>(adminRoutes, StringComparer.OrdinalIgnoreCase)
				: new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}

		public override void OnAuthorization(HttpActionContext actionContext)
		{
			AuthenticationHeaderValue auth = actionContext.Request.Headers.Authorization;

			if (auth == null || !string.Equals(auth.Scheme, "Basic", StringComparison.OrdinalIgnoreCase))
			{
				Challenge(actionContext);
				return;
			}

			if (string.IsNullOrEmpty(auth.Parameter))
			{
				Challenge(actionContext);
				return;
			}

			string username;
			string password;
			if (!TryParseCredentials(auth.Parameter, out username, out password))
			{
				Challenge(actionContext);
				return;
			}

			// Check if this is an admin route
			string path = actionContext.Request.RequestUri.AbsolutePath.ToLowerInvariant();
			string method = actionContext.Request.Method.Method;
			bool isAdminRoute = IsAdminRoute(path, method);

			bool isValid;
			// On an admin route only the admin check runs, and the regular validator is not
			// consulted for that request.
			if (isAdminRoute && validateAdminCredentials != null)
			{
				isValid = validateAdminCredentials(username, password);
			}
			else
			{
				isValid = validateCredentials(username, password);
			}

			if (!isValid)
			{
				Challenge(actionContext);
				return;
			}

			// Build roles list — admin users get "admin" role
			string[] roles = isAdminRoute && validateAdminCredentials != null
				? new[] { "admin" }
				: null;

			// Only a user accepted on an admin route gets the admin role; everyone else gets a
			// principal with no roles.
			GenericPrincipal principal = new GenericPrincipal(
				new GenericIdentity(username, "Basic"), roles);

			// Set for the current thread and the request context
			System.Threading.Thread.CurrentPrincipal = principal;
			// Both the thread principal and the request context principal are set, so code reading
			// either one sees the same user.
			if (actionContext.RequestContext != null)
				actionContext.RequestContext.Principal = principal;
		}

		private bool IsAdminRoute(string path, string method)
		{
			if (adminRoutes.Count == 0 || validateAdminCredentials == null)
				return false;

			foreach (var route in adminRoutes)
			{
				// Support "METHOD:path" format or plain path
				var parts = route.Split(new[] { ':' });
				// Example: "POST:/api/items" gives method POST and path /api/items, while
				// "/reports" gives method * and matches any verb. Text after a second colon is
				// dropped.
				var routeMethod = parts.Length > 1 ? parts[0].ToUpperInvariant() : "*";
				var routePath = parts.Length > 1 ? parts[1] : parts[0];

				if (routeMethod == "*" || string.Equals(routeMethod, method, StringComparison.OrdinalIgnoreCase))
				{
					// A route matches when the request path ends with it or contains it followed
					// by a slash, so /api/items matches both /api/items and /api/items/7.
					if (path.EndsWith(routePath, StringComparison.OrdinalIgnoreCase)
						|| path.IndexOf(routePath + "/", StringComparison.OrdinalIgnoreCase) >= 0)
						return true;
				}
			}
			return false;
		}

		private static bool TryParseCredentials(string encoded, out string username, out string password)
		{
			username = null;
			password = null;

			try
			{
				// Invalid base64 throws, lands in the catch and yields false instead of an error.
				string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
				// Only the first colon splits, so "bob:a:b" yields user bob and password a:b.
				int colonIndex = decoded.IndexOf(':');

				if (colonIndex < 0)
					return false;

				username = decoded.Substring(0, colonIndex);
				password = decoded.Substring(colonIndex + 1);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private static void Challenge(HttpActionContext actionContext)
		{
			var response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
			// Assigning Response ends the pipeline before the action runs, and the header asks the
			// client to retry with Basic credentials.
			response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Basic", "realm=\"WarehouseSE\""));
			actionContext.Response = response;
		}
	}
}
