using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;
using Warehouse.Data;

internal sealed partial class CallSiteCache
{
    /// <summary>
    /// Runs one payment end to end and always returns a summary; on a failed step the card holder
    /// field carries the status text instead of card data.
    /// </summary>
    private TransactionSummary ExecuteRequest(
    System.Int64 itemId,
    string imei,
    string token,
    System.Threading.ManualResetEvent waitHandle)
    {
        TransactionSummary result = new TransactionSummary();
        // Without a connection nothing is sent, and the summary holds only the status message.
        if (!connect())
        {
            result.SetCardHolder(ResourceStrings.GetLocalizedString(1533606044));

            return result;
        }

        WriteLog(ResourceStrings.GetLocalizedString(1533604349),
            ResourceStrings.GetLocalizedString(1533607075));

        // Repeats until the readiness check passes; each pass gets its own 45 second wait, so the
        // loop ends only by success or a wait that returns false.
        while (true)
        {
            // WaitForState gets the shared result, so it may record details before any return
            // below.
            if (!WaitForState(ResourceStrings.GetLocalizedString(1533607059), 45, waitHandle, result))
            {
                result.SetCardHolder(ResourceStrings.GetLocalizedString(1533607008));

                return result;
            }

            if (IsDynamicTrue(InvokeOwnDynamic(ResourceStrings.GetLocalizedString(1533604303),
                GetReceiverValue(ResourceStrings.GetLocalizedString(1533606973)),
                ResourceStrings.GetLocalizedString(1533606961))))
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533604349),
                    ResourceStrings.GetLocalizedString(1533606942));

                break;
            }

            WriteLog(ResourceStrings.GetLocalizedString(1533604349),
                ResourceStrings.GetLocalizedString(1533607393));
        }

        string itemImeis = null;

        // The operator is prompted only when this check on Receiver is true; otherwise the request
        // goes out with a null entry.
        if (IsDynamicTrue(InvokeOwnDynamic(ResourceStrings.GetLocalizedString(1533604290),
            GetReceiverValue(ResourceStrings.GetLocalizedString(1533606973)),
            ResourceStrings.GetLocalizedString(1533607195))))
        {
            itemImeis = PromptValidatedEntry(ResourceStrings.GetLocalizedString(1533607651),
                ResourceStrings.GetLocalizedString(1533607632));
        }

        // The request is sent only after the readiness loop has passed, because the device must be
        // ready to accept it.
        InvokeReceiverRequest(
            ResourceStrings.GetLocalizedString(1533604309),
            itemId,
            imei,
            itemImeis,
            token);

        WriteLog(ResourceStrings.GetLocalizedString(1533604349),
            ResourceStrings.GetLocalizedString(1533604286) + token + ResourceStrings.GetLocalizedString(1533604227));

        // The result wait allows 120 seconds, longer than the readiness wait, since it includes
        // the cardholder's time at the terminal.
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533603876), 120, waitHandle, result))
        {
            result.SetCardHolder(ResourceStrings.GetLocalizedString(1533607513));

            return result;
        }

        // The response code is read first so it can be logged before the remaining fields are
        // copied.
        string responseCode = ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533606116)));

        WriteLog(ResourceStrings.GetLocalizedString(1533604349),
            ResourceStrings.GetLocalizedString(1533604161) + responseCode);

        result.SetResponseMessage(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607929))));

        result.SetAmount(ConvertDynamic<long>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607883))));
        result.SetBalance(ConvertDynamic<long>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607890))));

        result.SetResponseCode(responseCode);
        result.SetCardNumber(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607843))));

        result.SetExpiryDate(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533597680))));
        result.SetTerminal(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607858))));

        result.SetCurrency(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607809))));
        // This overwrites any status text earlier steps may have put in the card holder field.
        result.SetCardHolder(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533607826))));

        result.SetReference(ConvertDynamic<string>(GetReceiverValue(ResourceStrings.GetLocalizedString(1533597650))));

        return result;
    }

    /// <summary>
    /// Reads one member of Receiver by name through a late-bound call site, so the member is
    /// resolved on the runtime type and a missing member fails only when this runs.
    /// </summary>
    private object GetReceiverValue(string memberName)
    {
        var site = CallSite<Func<CallSite, object, object>>.Create(
            Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(CallSiteCache),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));

        return site.Target(site, Receiver);
    }

    private object InvokeOwnDynamic(string memberName, object argument, string constant)
    {
        var site = CallSite<Func<CallSite, CallSiteCache, object, string, object>>.Create(
            Binder.InvokeMember(CSharpBinderFlags.InvokeSimpleName, memberName, null, typeof(CallSiteCache),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
                }));

        return site.Target(site, this, argument, constant);
    }

    /// <summary>
    /// Entry may be null when no prompt was needed; the three literal nulls always fill the fourth
    /// to sixth request arguments, and token is passed last.
    /// </summary>
    private void InvokeReceiverRequest(string memberName, long itemId, string imei, string entry, string token)
    {
        var site = CallSite<Action<CallSite, object, long, string, string, object, object, object, string>>.Create(
            Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, memberName, null, typeof(CallSiteCache),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                }));

        site.Target(site, Receiver, itemId, imei, entry, null, null, null, token);
    }

    /// <summary>
    /// Uses the C# truth operator on the dynamic result, so a non-boolean value without a true
    /// operator throws at runtime.
    /// </summary>
    private static bool IsDynamicTrue(object value)
    {
        var site = CallSite<Func<CallSite, object, bool>>.Create(
            Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(CallSiteCache),
                new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));

        return site.Target(site, value);
    }

    /// <summary>
    /// Applies the C# conversion rules at runtime, so a null value throws for long and passes
    /// through for string.
    /// </summary>
    private static T ConvertDynamic<T>(object value)
    {
        var site = CallSite<Func<CallSite, object, T>>.Create(
            Binder.Convert(CSharpBinderFlags.None, typeof(T), typeof(CallSiteCache)));

        return site.Target(site, value);
    }
}
