/*
 * Defines the abstract base for electronic payment providers, declared with Mono.Addins as the
 * "/Warehouse/Payments/ePayment" extension point. Subclasses supply the payment type, the enabled
 * state, async link generation and verification fed by key/value dictionaries, a name, a settings
 * dialog and CommitChanges.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Warehouse.Business;

namespace Warehouse.Presentation
{
	[TypeExtensionPoint("/Warehouse/Payments/ePayment")]
	public abstract class EPaymentManager
	{
		protected string apiURL;
		public abstract long GetPaymentTypeUsed();
		public abstract bool IsEnable();
		public abstract Task<bool> GeneratePaymentLink(Dictionary<string, object> dic);
		public abstract Task<bool> VerifyPayment(Dictionary<string, object> dic);

		public abstract string GetName();
		public abstract Gtk.ResponseType ShowSettingsDialog();
		public abstract void CommitChanges();

		/// <summary>
		/// Calls IsEnable on every read, so the localized Yes or No text follows the subclass's
		/// current state.
		/// </summary>
		public string EnableText {
			get { return this.IsEnable() ? Translator.GetString("Yes") : Translator.GetString("No"); }
		}

		public virtual bool ShowButtonPrint()
		{
			return true;
		}

		public virtual bool HasOptionMenu()
		{
			return false;
		}

		public virtual string OptionMenuName()
		{
			return "Void";
		}

		public virtual void ShowOptionMenuClick()
		{
		}
	}
}
