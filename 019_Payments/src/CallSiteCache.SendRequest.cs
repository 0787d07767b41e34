/*
 * Runs one payment request against a device object reached only through late-bound calls on
 * Receiver. SendRequest first checks readiness, then loops through a waiting check, optionally
 * asks for an entry, and invokes the device with the amount, operation, entry and reference. After
 * a second wait, it copies the device's result members into a TransactionSummary. The three
 * helpers build runtime-bound call sites: one reads a named member of Receiver, one calls a named
 * method of this class, and one calls a named method on Receiver. Failed steps return the summary
 * with only the card holder field set to a message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.CSharp.RuntimeBinder;

internal sealed partial class CallSiteCache
{
	/// <summary>
	/// Every exit returns the summary rather than throwing for device failures; cancelEvent and the
	/// summary are handed to each WaitForState call.
	/// </summary>
	private TransactionSummary SendRequest(long amount, string operation, string reference, ManualResetEvent cancelEvent)
	{
		TransactionSummary summary = new TransactionSummary();
		if (!IsDeviceReady())
		{
			summary.SetCardHolder(ResourceStrings.GetLocalizedString(1533606044));
			return summary;
		}
		WriteLog(ResourceStrings.GetLocalizedString(1533607781), ResourceStrings.GetLocalizedString(1533607075));
		// Each pass first calls WaitForState with a limit of 45, and a false result ends the
		// request, so the loop leaves only through that return or the break.
		while (true)
		{
			if (!WaitForState(ResourceStrings.GetLocalizedString(1533607059), 45, cancelEvent, summary))
			{
				summary.SetCardHolder(ResourceStrings.GetLocalizedString(1533607008));
				return summary;
			}
			// The dynamic result is converted to bool at run time; a result that cannot convert
			// throws instead of counting as false.
			if (InvokeOwnMethod(ResourceStrings.GetLocalizedString(1533607794), ReadReceiverMember(ResourceStrings.GetLocalizedString(1533606973)), ResourceStrings.GetLocalizedString(1533606961)))
			{
				WriteLog(ResourceStrings.GetLocalizedString(1533607781), ResourceStrings.GetLocalizedString(1533606942));
				break;
			}
			WriteLog(ResourceStrings.GetLocalizedString(1533607781), ResourceStrings.GetLocalizedString(1533607393));
		}
		// Stays null when the check below fails, and that null is what the device call receives.
		string entry = null;
		if (InvokeOwnMethod(ResourceStrings.GetLocalizedString(1533607749), ReadReceiverMember(ResourceStrings.GetLocalizedString(1533606973)), ResourceStrings.GetLocalizedString(1533607195)))
		{
			entry = PromptValidatedEntry(ResourceStrings.GetLocalizedString(1533607651), ResourceStrings.GetLocalizedString(1533607632));
		}
		// The mode argument is always 0 from this caller.
		InvokeOnReceiver(ResourceStrings.GetLocalizedString(1533607768), amount, 0, operation, entry, reference);
		WriteLog(ResourceStrings.GetLocalizedString(1533607781), ResourceStrings.GetLocalizedString(1533607740));
		if (!WaitForState(ResourceStrings.GetLocalizedString(1533607537), 120, cancelEvent, summary))
		{
			summary.SetCardHolder(ResourceStrings.GetLocalizedString(1533607513));
			return summary;
		}
		// Each cast is checked at run time, so a member holding an incompatible type throws here.
		// The response is logged and also stored as the response code.
		string response = (string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533606116));
		WriteLog(ResourceStrings.GetLocalizedString(1533607781), ResourceStrings.GetLocalizedString(1533604046) + response);
		summary.SetResponseMessage((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607929)));
		summary.SetAmount((long)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607883)));
		summary.SetBalance((long)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607890)));
		summary.SetResponseCode(response);
		summary.SetCardNumber((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607843)));
		summary.SetExpiryDate((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533597680)));
		summary.SetTerminal((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607858)));
		summary.SetCurrency((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607809)));
		summary.SetCardHolder((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533607826)));
		summary.SetReference((string)ReadReceiverMember(ResourceStrings.GetLocalizedString(1533597650)));
		return summary;
	}

	/// <summary>
	/// Builds a new call site on each call and binds the member name against Receiver's runtime
	/// type. Using typeof(CallSiteCache) as context judges accessibility as if from inside this
	/// class.
	/// </summary>
	private dynamic ReadReceiverMember(string memberName)
	{
		CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(CallSiteCache), new[]
		{
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
		}));
		return site.Target(site, (object)Receiver);
	}

	/// <summary>
	/// InvokeSimpleName binds like an unqualified call methodName(value, text) made inside this
	/// class. Overloads are picked by value's runtime type and by text's compile-time string type.
	/// </summary>
	private dynamic InvokeOwnMethod(string methodName, object value, string text)
	{
		CallSite<Func<CallSite, CallSiteCache, object, string, object>> site = CallSite<Func<CallSite, CallSiteCache, object, string, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName, methodName, null, typeof(CallSiteCache), new[]
		{
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
		}));
		return site.Target(site, this, value, text);
	}

	/// <summary>
	/// ResultDiscarded with an Action delegate drops any return value. All arguments except the
	/// receiver keep their compile-time types (long, int, string) during overload resolution.
	/// </summary>
	private void InvokeOnReceiver(string methodName, long amount, int mode, string operation, string entry, string reference)
	{
		CallSite<Action<CallSite, object, long, int, string, string, string>> site = CallSite<Action<CallSite, object, long, int, string, string, string>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, methodName, null, typeof(CallSiteCache), new[]
		{
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
			CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
		}));
		site.Target(site, (object)Receiver, amount, mode, operation, entry, reference);
	}
}
