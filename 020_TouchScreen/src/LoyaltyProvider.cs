/// <summary>
/// Selects and holds one loyalty provider by matching each registered provider's code against the
/// configured loyalty provider code. GetActive runs EnsureInitialized on first use. That picks the
/// first matching registry entry, or an EmptyTextProvider fallback, and calls Initialize on it
/// once. ResetActive calls Release and clears the cached instance, so the next GetActive selects
/// again. The virtual members are defaults for a provider to override: features report unsupported,
/// most checks return false, IsSameAccount returns true, partner lookup goes to Partner.GetByCard,
/// and texts come from the translator.
/// </summary>
internal abstract class LoyaltyProvider
{
	public abstract string GetCode();

	private static LoyaltyProvider active;

	/// <summary>
	/// The registry holds one provider, and GetProviders returns this same array, so
	/// IsProviderConfigured and EnsureInitialized search only it.
	/// </summary>
	private static readonly LoyaltyProvider[] providers = new LoyaltyProvider[1]
	{
		new LoyaltyDiscountProvider()
	};

	public abstract string GetDisplayName();

	public static LoyaltyProvider[] GetProviders()
	{
		return providers;
	}

	public static LoyaltyProvider GetActive()
	{
		EnsureInitialized();
		return active;
	}

	/// <summary>
	/// True only when a non-blank code is set and a registered provider's code equals it exactly;
	/// this neither creates the fallback nor touches the active instance.
	/// </summary>
	public static bool IsProviderConfigured()
	{
		if (string.IsNullOrWhiteSpace(TouchScreenConfig.Addin.LoyaltyProviderCode))
		{
			return false;
		}
		string code = TouchScreenConfig.Addin.LoyaltyProviderCode;
		return System.Linq.Enumerable.Any(GetProviders(), (LoyaltyProvider provider) => provider.GetCode() == code);
	}

	public virtual bool SupportsFeatureA()
	{
		return false;
	}

	public virtual string GetFeatureAText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56751716), null);
	}

	public virtual bool SupportsFeatureB()
	{
		return false;
	}

	public virtual string GetFeatureBText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56751640), null);
	}

	public virtual bool SupportsFeatureC()
	{
		return false;
	}

	public virtual string GetFeatureCText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56751624), null);
	}

	public virtual bool SupportsFeatureD()
	{
		return false;
	}

	public virtual string GetFeatureDText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56751671), null);
	}

	public virtual bool SupportsFeatureE()
	{
		return false;
	}

	public virtual string GetFeatureEText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56751652), null);
	}

	public virtual bool SupportsFeatureF()
	{
		return false;
	}

	public virtual string GetFeatureFText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56750530), null);
	}

	public virtual bool SupportsFeatureG()
	{
		return false;
	}

	public virtual string GetFeatureGText()
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56750568), null);
	}

	protected virtual void Initialize()
	{
	}

	public static void EnsureInitialized()
	{
		// Selection runs once per cache lifetime, and a blank or unmatched code caches the
		// EmptyTextProvider fallback too, so a changed code takes effect only after ResetActive.
		if (active == null)
		{
			ProviderMatcher matcher = new ProviderMatcher();
			matcher.Code = TouchScreenConfig.Addin.LoyaltyProviderCode;
			active = System.Linq.Enumerable.FirstOrDefault(GetProviders(), matcher.Matches) ?? new EmptyTextProvider();
			active.Initialize();
		}
	}

	protected virtual void Release()
	{
	}

	public static void ResetActive()
	{
		active?.Release();
		active = null;
	}

	public virtual Warehouse.Business.Entities.Partner FindPartnerByCard(string cardNumber)
	{
		return Warehouse.Business.Entities.Partner.GetByCard(cardNumber);
	}

	public virtual void ApplyPartner(Warehouse.Business.Operations.Operation operation, Warehouse.Business.Entities.Partner partner)
	{
	}

	public virtual bool CanApplyCode(Warehouse.Business.Operations.Operation operation, string code)
	{
		return false;
	}

	public virtual bool IsEligible(Warehouse.Business.Operations.Operation operation)
	{
		return false;
	}

	public virtual string GetDiscountText(Warehouse.Business.Operations.Operation operation)
	{
		return Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56698280), null);
	}

	public virtual System.Collections.Generic.List<LoyaltyOption> GetLoyaltyLines(Warehouse.Business.Operations.Operation operation)
	{
		return new System.Collections.Generic.List<LoyaltyOption>();
	}

	public virtual void AddLoyaltyLine(Warehouse.Business.Operations.Operation operation, LoyaltyOption option)
	{
	}

	/// <summary>
	/// By default any two account strings count as the same account.
	/// </summary>
	public virtual bool IsSameAccount(string first, string second)
	{
		return true;
	}

	/// <summary>
	/// Carries the code so Matches can serve as the FirstOrDefault predicate; the comparison is
	/// case-sensitive string equality.
	/// </summary>
	private sealed class ProviderMatcher
	{
		public string Code;

		internal bool Matches(LoyaltyProvider provider)
		{
			return provider.GetCode() == Code;
		}
	}
}
