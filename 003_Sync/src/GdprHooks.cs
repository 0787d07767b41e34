/*
 * Routes database field reads, writes and modification checks, plus property serialization of
 * Partner, PartnerProperty, User and UserProperty entities, to one ClientEncryptionProvider built
 * from the GDPR field settings. Register creates the provider and subscribes only the event groups
 * it reports settings for, while Unregister detaches every handler and drops the provider. All
 * handlers share the static _encryption field and do nothing once it is null.
 */
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data.Model;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.GDPR;

/// <summary>
/// Hooks the GDPR field encryption into database values and entity property serialization.
/// </summary>
internal static class GdprHooks
{
	/// <summary>
	/// Shared by every handler below; set by Register, cleared by Unregister, and null before the
	/// first Register.
	/// </summary>
	private static ClientEncryptionProvider _encryption;
	/// <summary>
	/// Asks ServiceHelper whether the GDPR compliance service is on; it does not depend on Register
	/// having been called.
	/// </summary>
	public static bool IsServiceEnabled()
	{
		return ServiceHelper.CheckServiceEnabled(ServiceType.GDPRCompliance);
	}

	/// <summary>
	/// Each event group is subscribed only when the provider has settings for it, so settings with
	/// only user fields leave Partner serialization untouched. Calling Register again without
	/// Unregister replaces _encryption and adds every matching handler a second time, so each event
	/// would reach the provider twice.
	/// </summary>
	public static void Register(GDPRSettingsDescription settings)
	{
		// settings must not be null, since its FieldSettings is read here.
		_encryption = new ClientEncryptionProvider(settings.FieldSettings);

		if (_encryption.HasSettings)
		{
			DataHelper.GettingValueFromDb += SetEncryptionSettingsOnGettingValue;
			DataHelper.SettingValueToDb += SetEncryptionSettingsOnSettingValue;
			DataHelper.CheckingValueIsModified += SetEncryptionSettingsOnCheckingValue;
		}

		if (_encryption.HasPartnerSettings)
		{
			Partner.PropertyDeserialized += EncryptionPartnerOnPropertyDeserialized;
			Partner.PropertySerialized += EncryptionPartnerOnPropertySerialized;
		}
		if (_encryption.HasPartnerPropertySettings)
		{
			PartnerProperty.PropertyDeserialized += EncryptionPartnerPropertyOnPropertyDeserialized;
			PartnerProperty.PropertySerialized += EncryptionPartnerPropertyOnPropertySerialized;
		}

		if (_encryption.HasUserSettings)
		{
			User.PropertyDeserialized += EncryptionUserOnPropertyDeserialized;
			User.PropertySerialized += EncryptionUserOnPropertySerialized;
		}
		if (_encryption.HasUserPropertySettings)
		{
			UserProperty.PropertyDeserialized += EncryptionUserPropertyOnPropertyDeserialized;
			UserProperty.PropertySerialized += EncryptionUserPropertyOnPropertySerialized;
		}
	}

	/// <summary>
	/// Every handler is removed whether or not Register subscribed it, so this works for any mix of
	/// settings.
	/// </summary>
	public static void Unregister()
	{
		DataHelper.GettingValueFromDb -= SetEncryptionSettingsOnGettingValue;
		DataHelper.SettingValueToDb -= SetEncryptionSettingsOnSettingValue;
		DataHelper.CheckingValueIsModified -= SetEncryptionSettingsOnCheckingValue;

		Partner.PropertyDeserialized -= EncryptionPartnerOnPropertyDeserialized;
		Partner.PropertySerialized -= EncryptionPartnerOnPropertySerialized;

		PartnerProperty.PropertyDeserialized -= EncryptionPartnerPropertyOnPropertyDeserialized;
		PartnerProperty.PropertySerialized -= EncryptionPartnerPropertyOnPropertySerialized;

		User.PropertyDeserialized -= EncryptionUserOnPropertyDeserialized;
		User.PropertySerialized -= EncryptionUserOnPropertySerialized;

		UserProperty.PropertyDeserialized -= EncryptionUserPropertyOnPropertyDeserialized;
		UserProperty.PropertySerialized -= EncryptionUserPropertyOnPropertySerialized;

		// Cleared after detaching so that a handler still invoked afterwards finds null and
		// returns without calling the provider.
		_encryption = null;
	}

	/// <summary>
	/// Like each handler below, this forwards the event arguments to the matching provider method,
	/// and the null-conditional call makes it a no-op when no provider is registered.
	/// </summary>
	private static void SetEncryptionSettingsOnGettingValue(object sender, DbFieldEventArgs e)
	{
		_encryption?.OnGenericPropertyDeserialized(e);
	}

	private static void SetEncryptionSettingsOnSettingValue(object sender, DbFieldEventArgs e)
	{
		_encryption?.OnGenericPropertySerialized(e);
	}

	private static void SetEncryptionSettingsOnCheckingValue(object sender, DbFieldEventArgs e)
	{
		_encryption?.OnGenericPropertyCheckingIsModified(e);
	}

	static void EncryptionPartnerOnPropertyDeserialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.PartnerOnPropertyDeserialized(e);
	}

	static void EncryptionPartnerOnPropertySerialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.PartnerOnPropertySerialized(e);
	}

	static void EncryptionPartnerPropertyOnPropertyDeserialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.PartnerPropertyOnPropertyDeserialized(e);
	}

	static void EncryptionPartnerPropertyOnPropertySerialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.PartnerPropertyOnPropertySerialized(e);
	}

	static void EncryptionUserOnPropertyDeserialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.UserOnPropertyDeserialized(e);
	}

	static void EncryptionUserOnPropertySerialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.UserOnPropertySerialized(e);
	}

	static void EncryptionUserPropertyOnPropertyDeserialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.UserPropertyOnPropertyDeserialized(e);
	}

	static void EncryptionUserPropertyOnPropertySerialized(object sender, DbFieldEventArgs e)
	{
		_encryption?.UserPropertyOnPropertySerialized(e);
	}
}
