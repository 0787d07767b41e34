/*
 * Runs one payment exchange through a dynamically typed receiver: it checks the device is ready,
 * sends the amount, waits for a state, then compares the receiver's result code with an expected
 * value. Each outcome is recorded in a TransactionSummary. A small helper searches an array for a
 * string.
 */
using System;

internal sealed partial class CallSiteCache
{
    /// <summary>
    /// 正常付款返回true，执行成功
    /// </summary>
    private bool TryExchangeData(string  amount,         System.Threading.ManualResetEvent waitHandle, out TransactionSummary summary)
    {
        // The summary is created before any check, so the out parameter is set on every return
        // path.
        summary                            = new TransactionSummary();
        if (!IsDeviceReady())
        {
            summary.SetCardHolder(ResourceStrings.GetLocalizedString(1533604096));
            return  false;
        }
        
        ((dynamic)this.Receiver).SetMoney(amount);
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533604599), 100, waitHandle, summary))
        {
            summary.SetCardHolder(ResourceStrings.GetLocalizedString(1533604546));
            return  false;
        }
        
        string resultCode                  = ((dynamic)this.Receiver).ResultData;
        // The response code is stored before the comparison, so the summary holds it whether the
        // payment succeeds or fails.
        summary.SetResponseCode(resultCode);
        if (resultCode != ResourceStrings.GetLocalizedString(1533606130))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533545421), string.Format(ResourceStrings.GetLocalizedString(1533604537), resultCode, ((dynamic)this.Receiver).GetErr));
            // On a mismatch, the receiver's error text is logged together with the code and also
            // copied into the card holder field.
            summary.SetCardHolder(((dynamic)this.Receiver).GetErr);
            return  false;
        }
        
        return  true;
    }
    
    private bool ContainsValue(System.Array values, string value)
    {
        if (values ==                      null)
        {
            return  false;
        }
        foreach (object item in values)
        {
            // A null array returns false, and each element is cast to string, so a non-string
            // element throws InvalidCastException.
            if ((string)item ==            value)
            {
                return  true;
            }
        }
        return  false;
    }
}
