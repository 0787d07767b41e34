using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Sync.Common.Navision
{
	#region Result enum

	/// <summary>
	/// Outcome of a Navision HTTP send operation.
	/// </summary>
	public enum NavisionSendResult
	{
		/// <summary>The record was sent (or upserted) successfully.</summary>
		Success,

		/// <summary>401/403 — token refresh failed or credentials are wrong.</summary>
		AuthError,

		/// <summary>5xx or network error — worth retrying.</summary>
		TransientError
	}

	#endregion
}
