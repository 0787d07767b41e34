namespace Warehouse.Business.Resources
{
	/// <summary>
	/// The texts of the licensing dialogs, menu and login warning, handed to Translator.GetString
	/// as they stand.
	/// </summary>
	public static class LicensingTexts
	{
		public const string Licenses = "Licenses";
		public const string ViewDetailsAboutYourLicences = "View details about your licences";
		public const string PrivateLicense = "Private license";
		public const string Label = "Label";
		public const string Status = "Status";
		public const string UpdatesNeeded = "Updates needed";
		public const string LimitsExceeded = "Limits exceeded";
		public const string Valid = "Valid";
		public const string Outdated = "Outdated";
		public const string Expired = "Expired";
		public const string NotValid = "Not valid";
		public const string Erroneous = "Erroneous";
		public const string Unsupported = "Unsupported";
		public const string Invalid = "Invalid";
		public const string LicensedHasExpiredStoreStillOperates = "Your license has expired. The store still operates.";
		public const string LicenseExpiringXMessage = "{0} until your license expires.";
		public const string ShowAWarningWhenLicenseIsGoingToExpire = "Show a warning when a license is going to expire";
		public const string License = "License";
		public const string User = "User:";
		public const string Company = "Company:";
		public const string Distributor = "Distributor:";
		public const string IssuedAtXdatetime = "Issued at:";
		public const string UpdatesUntil = "Updates until:";
		public const string ValidFromXdatetime = "Valid from:";
		public const string ValidUntilXdatetime = "Valid until:";
		public const string LicenseCode = "License code:";
		public const string YouCanOnlyUpdateXTo000XUntil0yy00mm00dd = "You can only update {0} to versions released until {1:00}.{2:00}.{3:00}.";
		public const string YourLicenseHasExpired = "Your license has expired.";
		public const string LicenseIsNotValid = "The license is not valid.";
		public const string YouHaveMadeAMistakeWhenTypingTheLicenseCode = "You have made a mistake when typing the license code.";
		public const string EnterAChallengeCodeToStartYourTrail = "Enter a challenge code to start your trial.";
		public const string EnterTheChallengeCodeYouHaveRecieved = "Enter the challenge code you have received.";
		public const string ThisLicenseCanNotBeUsedWithTInfoproductPlural = "This license can not be used with {0}.";
		public const string UnsupportedLicenseError = "The license is not supported.";
		public const string Close = "Close";
	}
}
