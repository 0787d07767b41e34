using Warehouse.Business;

namespace Warehouse.Sync.Common
{
	/// <summary>
	/// The base of the sync clients' settings: where the cloud service is (its SOAP Manage
	/// service and its REST base share one address), the service's RSA public key (XML) that
	/// session keys are sent under, and the access token of the logged-in cloud user.
	/// </summary>
	public class ClientConfiguration : ConfigurationBase
	{
		private string icServer;
		private string icServerKey;
		private string icAccessToken;
		private int icManagingDefaultTimeout;
		private int icInitialDownloadTimeout;
		private int icManagingDefaultLongTimeout;
		private string icLastEmail;

		[ConfigurationMember ("")]
		public string ICServer
		{
			get { return icServer; }
			set { SetClassConfig (ref icServer, value); }
		}

		[ConfigurationMember ("")]
		public string ICServerKey
		{
			get { return icServerKey; }
			set { SetClassConfig (ref icServerKey, value); }
		}

		[ConfigurationMember ("", Encrypted = true)]
		public string ICAccessToken
		{
			get { return icAccessToken; }
			set { SetClassConfig (ref icAccessToken, value); }
		}

		/// <summary>Seconds a call to the Manage service may take.</summary>
		[ConfigurationMember ("30")]
		public int ICManagingDefaultTimeout
		{
			get { return icManagingDefaultTimeout; }
			set { SetValueConfig (ref icManagingDefaultTimeout, value); }
		}

		/// <summary>Seconds a long call to the Manage service (a replica's removal) may take.</summary>
		[ConfigurationMember ("300")]
		public int ICManagingDefaultLongTimeout
		{
			get { return icManagingDefaultLongTimeout; }
			set { SetValueConfig (ref icManagingDefaultLongTimeout, value); }
		}

		/// <summary>The e-mail of the last cloud login, offered at the next one.</summary>
		[ConfigurationMember ("")]
		public string ICLastEmail
		{
			get { return icLastEmail; }
			set { SetClassConfig (ref icLastEmail, value); }
		}

		/// <summary>Seconds the start waits for the first download of a replica.</summary>
		[ConfigurationMember ("120")]
		public int ICInitialDownloadTimeout
		{
			get { return icInitialDownloadTimeout; }
			set { SetValueConfig (ref icInitialDownloadTimeout, value); }
		}

		/// <summary>The support contacts of the group's dealer (the Hub's "About" item shows when one is set).</summary>
		[ConfigurationMember ("")]
		public string ICSupportCompany { get; set; }

		[ConfigurationMember ("")]
		public string ICSupportTelephone { get; set; }

		[ConfigurationMember ("")]
		public string ICSupportEmail { get; set; }

		[ConfigurationMember ("")]
		public string ICSupportAddress { get; set; }

		[ConfigurationMember ("0")]
		public double ICSupportCoordsLat { get; set; }

		[ConfigurationMember ("0")]
		public double ICSupportCoordsLon { get; set; }

		/// <summary>Whether the welcome of the cloud services was shown in this run of the program.</summary>
		public static bool WelcomeDisplayed { get; set; }

		/// <summary>What the service told of the logged-in cloud user (its answer's values by name); null when nobody is logged in.</summary>
		public static Dictionary<string, string> LoggedInUser { get; private set; }

		public static void LoadLoggedInUser (Dictionary<string, string> values)
		{
			LoggedInUser = values;
		}

		public static string LoggedInUserEmail => GetLoggedInUserValue ("email");

		public static string LoggedInUserFirstName => GetLoggedInUserValue ("first_name");

		public static string LoggedInUserLastName => GetLoggedInUserValue ("last_name");

		public static string LoggedInUserCompany => GetLoggedInUserValue ("company");

		/// <summary>Whether the logged-in cloud user is of the service's support staff.</summary>
		public static bool IsSupportUser => bool.TryParse (GetLoggedInUserValue ("is_support"), out bool support) && support;

		private static string GetLoggedInUserValue (string name)
		{
			string value = null;
			LoggedInUser?.TryGetValue (name, out value);
			return value;
		}

		private static ClientConfiguration Current =>
			BusinessDomain.AppConfiguration.Addins.Values.OfType<ClientConfiguration> ().FirstOrDefault ();

		/// <summary>The address of the Manage service.</summary>
		public static string GetPrimaryEndpoint ()
		{
			return Current?.ICServer;
		}

		/// <summary>The base address of the cloud's REST calls.</summary>
		public static string GetEndpointBase ()
		{
			return Current?.ICServer;
		}

		/// <summary>The RSA public key (XML) of the service.</summary>
		public static string GetDefaultEndpoint ()
		{
			return Current?.ICServerKey;
		}
	}
}
