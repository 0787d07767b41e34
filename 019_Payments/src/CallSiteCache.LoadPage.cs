/*
 * Runs one terminal payment: it checks the connection, waits for a ready prompt, checks that the
 * terminal's operator code matches the Phone argument, then starts the transaction and copies the
 * terminal's reply into a TransactionSummary. Each failure path writes a localized message into
 * the card holder field and returns early instead of throwing, so callers must tell failure from
 * success by the other fields.
 */
using System;
using System.Threading;

internal sealed partial class CallSiteCache
{
    private TransactionSummary LoadPage(long Amount, string Description, string Phone, ManualResetEvent delayAdvisor)
    {
        TransactionSummary result = new TransactionSummary();
        if (!CheckConnection())
        {
            result.SetCardHolder(ResourceStrings.GetLocalizedString(1533606044));
            return result;
        }

        WriteLog(ResourceStrings.GetLocalizedString(1533592685), ResourceStrings.GetLocalizedString(1533607075));
        // The deadline is fixed once, before the loop, so passes that reach the state without the
        // prompt do not extend the total wait.
        DateTime promptDeadline = DateTime.UtcNow.AddSeconds(45);
        while (true)
        {
            // Loops until the terminal shows the expected prompt. Each pass waits up to 45 for the
            // state, and the loop gives up once 45 have passed in total without that prompt.
            if (DateTime.UtcNow >= promptDeadline || !WaitForState(ResourceStrings.GetLocalizedString(1533607059), 45, delayAdvisor, result))
            {
                result.SetCardHolder(ResourceStrings.GetLocalizedString(1533607008));
                return result;
            }

            if (scanAndHandlePomptIfExist(Receiver.Prompts, ResourceStrings.GetLocalizedString(1533606961)))
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592685), ResourceStrings.GetLocalizedString(1533606942));
                break;
            }

            WriteLog(ResourceStrings.GetLocalizedString(1533592685), ResourceStrings.GetLocalizedString(1533607393));
        }

        // A mismatch stops the method before StartTransaction, so no transaction is sent to the
        // terminal.
        if (Receiver.OperatorCode != Phone)
        {
            result.SetCardHolder((string)string.Format(ResourceStrings.GetLocalizedString(1533607213), Receiver.OperatorCode));
            return result;
        }

        // The entry stays null when the prompt is absent, and StartTransaction then receives null.
        string prompt = null;
        if (scanPromptExist(Receiver.Prompts, ResourceStrings.GetLocalizedString(1533607195)))
        {
            prompt = PromptValidatedEntry(ResourceStrings.GetLocalizedString(1533607651), ResourceStrings.GetLocalizedString(1533607632));
        }

        Receiver.StartTransaction(Amount, 0, Description, prompt);
        WriteLog(ResourceStrings.GetLocalizedString(1533592685), ResourceStrings.GetLocalizedString(1533607611));
        // This wait allows a longer limit of 120 than the prompt wait does.
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533607537), 120, delayAdvisor, result))
        {
            result.SetCardHolder(ResourceStrings.GetLocalizedString(1533607513));
            return result;
        }

        string responseCode = (string)Receiver.ResponseCode;
        WriteLog(ResourceStrings.GetLocalizedString(1533592685), ResourceStrings.GetLocalizedString(1533607437) + responseCode);

        // set result
        result.SetResponseMessage((string)Receiver.ResponseMessage);
        result.SetAmount((long)Receiver.Amount);
        result.SetBalance((long)Receiver.Balance);
        result.SetResponseCode(responseCode);
        result.SetCardNumber((string)Receiver.CardNumber);
        result.SetExpiryDate((string)Receiver.ExpiryDate);
        result.SetTerminal((string)Receiver.TerminalId);
        result.SetCurrency((string)Receiver.Currency);
        result.SetCardHolder((string)Receiver.CardHolder);
        result.SetReference((string)Receiver.Reference);
        return result;
    }
}
