/*
 * Handles item types that need a license. Using a non-standard type or an add-on unit type is
 * allowed only while the license consumer status is Ok. Without that license, the non-standard
 * type is refused and an add-on item is swapped for its parent. Each refusal shows an error at
 * most once, tracked by a feature flag, unless onlyCheck is set.
 */
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class LicensedItemTypeManager : ItemTypeManagerBase
{

	public LicensedItemTypeManager()
	{ }

	protected override bool OnNonStandardTypeUsed() => CheckNonStandardLicense(false);

	protected override void ShowWarning(string o)
	{
		MessageError.ShowDialog(o, ErrorSeverity.Warning);
	}

	protected override void EnterWeight(out double o)
	{
		o = 0;

		using (var dialog = new ChooseNumber(null, false, true, null, null))
		{
			dialog.DialogControl.Title = Translator.GetString("Enter item weight");
			// Cancelling leaves the weight at 0.
			if (dialog.Run() != Gtk.ResponseType.Ok) return;
			o = dialog.GetNumber();
		}
	}

	public static bool CheckNonStandardLicense(bool onlyCheck)
	{
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
		// A valid license returns true without any dialog.
		if (consumer != null && consumer.Status == LicenseConsumerStatus.Ok) return true;

		// The error appears when flag 13 is not yet set or when onlyCheck is true. After that the
		// flag is set, so later calls with onlyCheck false stay silent. The result is false either
		// way.
		if (!LicenseStatusConsumer.GetFeatureFlag13() || onlyCheck)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("For using non-standard item type please obtain Advanced + module."));
			LicenseStatusConsumer.SetFeatureFlag13(true);
		}

		return false;
	}

	protected override bool OnAddonUnitTypeUsed(BeforeItemEvaluateArgs o)
	{
		if (CheckAddonLicense(false)) return true;
		// Without the license the item is replaced by its parent, and true is still returned so
		// evaluation carries on with the parent.
		o.Item = Item.Cache.GetById(o.Item.ParentId);
		return true;
	}

	public static bool CheckAddonLicense(bool onlyCheck)
	{
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
		if (consumer != null && consumer.Status == LicenseConsumerStatus.Ok) return true;

		// This follows the same rule as the non-standard check, using flag 14.
		if (!LicenseStatusConsumer.GetFeatureFlag14() || onlyCheck)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("For using this item type please obtain Car Wash module."));
			LicenseStatusConsumer.SetFeatureFlag14(true);
		}

		return false;
	}

}
