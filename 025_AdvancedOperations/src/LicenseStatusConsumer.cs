/*
 * Reports the license state for this add-in to the host's licensing screen. Reinit, run by the
 * constructor, asks a LicenseManager for two licenses and stores them; Status and
 * GetSecondaryStatus report Valid only when the matching license was found. GetInstance caches the
 * consumer the business domain hands out, so callers share one object. A set of static boolean
 * flags with internal getters and setters is kept beside this, shared by the whole process and
 * separate from the license fields.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Licensing;

[Extension ("/Warehouse/Business/LicenseConsumer")]
sealed class LicenseStatusConsumer : ILicenseConsumer
{
	/// <summary>
	/// Null when no active license was found on the last Reinit; Status depends only on whether
	/// this is null.
	/// </summary>
	License _licenseImport;
	/// <summary>
	/// Null when no standard license was found; drives GetSecondaryStatus.
	/// </summary>
	License _licenseAOPreview;
	static LicenseStatusConsumer _instance;
	/// <summary>
	/// Static, so each flag is one value for the whole process, shared by every instance, false
	/// until set, and left unchanged by Reinit.
	/// </summary>
	static bool _featureFlag01;
	static bool _featureFlag02;
	static bool _featureFlag03;
	static bool _featureFlag04;
	static bool _featureFlag05;
	static bool _featureFlag06;
	static bool _featureFlag07;
	static bool _featureFlag08;
	static bool _featureFlag09;
	static bool _featureFlag10;
	static bool _featureFlag11;
	static bool _featureFlag12;
	static bool _featureFlag13;
	static bool _featureFlag14;
	static bool _featureFlag15;
	static bool _featureFlag16;
	static bool _featureFlag17;
	static bool _featureFlag18;
	static bool _featureFlag19;
	static bool _featureFlag20;
	static bool _featureFlag21;
	static bool _featureFlag22;
	static bool _featureFlag23;
	static bool _featureFlag24;

	/// <summary>
	/// Initializes a new instance of the <see cref="LicenseStatusConsumer"/> class.
	/// </summary>
	public LicenseStatusConsumer ()
	{
		// License lookup happens at construction, so a freshly created consumer already reports a
		// current Status.
		Reinit ();
	}

	#region ILicenseConsumer launcher

	public string Name {
		get {
			return StringResolver.ResolveString (-1290979158);
		}
	}

	public string Description {
		get {
			return Translator.GetString (StringResolver.ResolveString (-1290979188));
		}
	}

	public string LicenseType {
		get {
			return Translator.GetString (StringResolver.ResolveString (-1290979293), StringResolver.ResolveString (-1290979319));
		}
	}

	public LicenseConsumerStatus Status {
		get {
			// Valid only when the active-license lookup returned an object; what that license
			// contains is not checked here.
			return _isActivated () ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
		}
	}

	public LicenseConsumerStatus GetSecondaryStatus ()
	{
		// Same rule as Status but based on the standard license, so the two can differ, for
		// example Invalid primary with Valid secondary.
		return _isPreviewActivated () ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
	}

	#endregion

	/// <summary>
	/// Replaces both stored licenses with a new lookup; call it after a license is installed or
	/// removed, since Status otherwise keeps the result of the previous lookup.
	/// </summary>
	public void Reinit ()
	{
		LicenseManager m = new LicenseManager ();
		// The false argument is passed through to the lookup unchanged.
		_licenseImport = m.FindActiveLicense (false);
		_licenseAOPreview = m.FindStandardLicense ();
	}

	bool _isActivated ()
	{
		return _licenseImport != null;
	}

	bool _isPreviewActivated ()
	{
		return _licenseAOPreview != null;
	}

	public static LicenseStatusConsumer GetInstance ()
	{
		// The first call fetches the domain's registered consumer and keeps it; later calls return
		// that same object without asking the domain again.
		return _instance ?? (_instance = BusinessDomain.GetLicenseConsumer<LicenseStatusConsumer> ());
	}

	/// <summary>
	/// Each numbered getter and setter pair reads or writes only its own static field, with no
	/// checks and no link to the license state.
	/// </summary>
	internal static bool GetFeatureFlag01 ()
	{
		return _featureFlag01;
	}

	internal static void SetFeatureFlag01 (bool value)
	{
		_featureFlag01 = value;
	}

	internal static bool GetFeatureFlag02 ()
	{
		return _featureFlag02;
	}

	internal static void SetFeatureFlag02 (bool value)
	{
		_featureFlag02 = value;
	}

	internal static bool GetFeatureFlag03 ()
	{
		return _featureFlag03;
	}

	internal static void SetFeatureFlag03 (bool value)
	{
		_featureFlag03 = value;
	}

	internal static bool GetFeatureFlag04 ()
	{
		return _featureFlag04;
	}

	internal static void SetFeatureFlag04 (bool value)
	{
		_featureFlag04 = value;
	}

	internal static bool GetFeatureFlag05 ()
	{
		return _featureFlag05;
	}

	internal static void SetFeatureFlag05 (bool value)
	{
		_featureFlag05 = value;
	}

	internal static bool GetFeatureFlag06 ()
	{
		return _featureFlag06;
	}

	internal static void SetFeatureFlag06 (bool value)
	{
		_featureFlag06 = value;
	}

	internal static bool GetFeatureFlag07 ()
	{
		return _featureFlag07;
	}

	internal static void SetFeatureFlag07 (bool value)
	{
		_featureFlag07 = value;
	}

	internal static bool GetFeatureFlag08 ()
	{
		return _featureFlag08;
	}

	internal static void SetFeatureFlag08 (bool value)
	{
		_featureFlag08 = value;
	}

	internal static bool GetFeatureFlag09 ()
	{
		return _featureFlag09;
	}

	internal static void SetFeatureFlag09 (bool value)
	{
		_featureFlag09 = value;
	}

	internal static bool GetFeatureFlag10 ()
	{
		return _featureFlag10;
	}

	internal static void SetFeatureFlag10 (bool value)
	{
		_featureFlag10 = value;
	}

	internal static bool GetFeatureFlag11 ()
	{
		return _featureFlag11;
	}

	internal static void SetFeatureFlag11 (bool value)
	{
		_featureFlag11 = value;
	}

	internal static bool GetFeatureFlag12 ()
	{
		return _featureFlag12;
	}

	internal static void SetFeatureFlag12 (bool value)
	{
		_featureFlag12 = value;
	}

	internal static bool GetFeatureFlag13 ()
	{
		return _featureFlag13;
	}

	internal static void SetFeatureFlag13 (bool value)
	{
		_featureFlag13 = value;
	}

	internal static bool GetFeatureFlag14 ()
	{
		return _featureFlag14;
	}

	internal static void SetFeatureFlag14 (bool value)
	{
		_featureFlag14 = value;
	}

	internal static bool GetFeatureFlag15 ()
	{
		return _featureFlag15;
	}

	internal static void SetFeatureFlag15 (bool value)
	{
		_featureFlag15 = value;
	}

	internal static bool GetFeatureFlag16 ()
	{
		return _featureFlag16;
	}

	internal static void SetFeatureFlag16 (bool value)
	{
		_featureFlag16 = value;
	}

	internal static bool GetFeatureFlag17 ()
	{
		return _featureFlag17;
	}

	internal static void SetFeatureFlag17 (bool value)
	{
		_featureFlag17 = value;
	}

	internal static bool GetFeatureFlag18 ()
	{
		return _featureFlag18;
	}

	internal static void SetFeatureFlag18 (bool value)
	{
		_featureFlag18 = value;
	}

	internal static bool GetFeatureFlag19 ()
	{
		return _featureFlag19;
	}

	internal static void SetFeatureFlag19 (bool value)
	{
		_featureFlag19 = value;
	}

	internal static bool GetFeatureFlag20 ()
	{
		return _featureFlag20;
	}

	internal static void SetFeatureFlag20 (bool value)
	{
		_featureFlag20 = value;
	}

	internal static bool GetFeatureFlag21 ()
	{
		return _featureFlag21;
	}

	internal static void SetFeatureFlag21 (bool value)
	{
		_featureFlag21 = value;
	}

	internal static bool GetFeatureFlag22 ()
	{
		return _featureFlag22;
	}

	internal static void SetFeatureFlag22 (bool value)
	{
		_featureFlag22 = value;
	}

	internal static bool GetFeatureFlag23 ()
	{
		return _featureFlag23;
	}

	internal static void SetFeatureFlag23 (bool value)
	{
		_featureFlag23 = value;
	}

	internal static bool GetFeatureFlag24 ()
	{
		return _featureFlag24;
	}

	internal static void SetFeatureFlag24 (bool value)
	{
		_featureFlag24 = value;
	}
}
