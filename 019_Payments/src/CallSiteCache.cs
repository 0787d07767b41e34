/*
 * Drives a card payment device through a COM object that is created from a CLSID and called
 * dynamically, to run sales, refunds, report reads, cancellations and a link test. Each sale or
 * refund first calls SendAndWait and, if that passes, builds an account string, sends amount and
 * account through a request helper, then picks a cancel call from the amount that comes back. A
 * finally block then calls Stop. All operations share one lazily created Receiver plus the
 * address, port and log-mode strings set through the fluent setters. Each device command is
 * followed by WaitForState with a limit of 180 or 15 and the caller's ManualResetEvent.
 */
using System;
using System.Globalization;
using System.Threading;
using Warehouse.Data;

/// <summary>
/// Интерфейс к подключаемой библиотеке или другим сервисам работы с банковккими картами
/// </summary>
sealed partial class CallSiteCache
{
    #region Поля

    /// <summary>
    /// COM instance shared by every operation; null until EnsureInitialized creates it, and reset
    /// to null when the device reports an unusable status so the next call builds a new one.
    /// </summary>
    private dynamic Receiver = null;
    private string currentTarget;
    /// <summary>
    /// Replaced by SetAddress; passed as the first argument to FinanceSaleRead and
    /// FinanceRefundRead.
    /// </summary>
    private string SessionToken = ResourceStrings.GetLocalizedString(1533592704);
    /// <summary>
    /// Replaced by SetPort; passed as the second argument to the finance read calls.
    /// </summary>
    private string ChannelName = ResourceStrings.GetLocalizedString(1533592730);
    /// <summary>
    /// Replaced by SetLogMode; the default uses the same resource key as the first accepted mode,
    /// so SetLogMode accepts the default unchanged.
    /// </summary>
    private string HostName = ResourceStrings.GetLocalizedString(1533597501);
    private bool isEnabled = true;

    #endregion

    #region Публичные методы

    /// <summary>
    /// (Синхронный, с таймаутом) - Осуществить транзакцию по оплате картой (taThirdPartySale)
    /// </summary>
    public TransactionSummary ThirdPartySale(long Счет, long Сумма, ManualResetEvent брейк)
    {
        // If this gate fails, the method logs and returns null before the try block, so Stop is
        // not called on this path.
        if (!SendAndWait(ResourceStrings.GetLocalizedString(1533592685), Сумма, ResourceStrings.GetLocalizedString(1533592701), брейк))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533592671), ResourceStrings.GetLocalizedString(1533592620));
            return null;
        }

        try
        {
            // The account string starts with the current time, so two calls for the same account
            // produce different strings.
            String стрСчет = GetAccountName(Счет);
            var результат = LoadPage(Сумма, стрСчет, ResourceStrings.GetLocalizedString(1533592599), брейк);
            WriteLog(ResourceStrings.GetLocalizedString(1533593065), ResourceStrings.GetLocalizedString(1533593083) + результат.GetAmount());

            // A zero amount in the reply leads to a cancel with haveToCancel false, which sends an
            // empty array to the device.
            if (результат.GetAmount() == 0)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533593065), ResourceStrings.GetLocalizedString(1533593027) + результат.GetCardHolder());
                CancelTransaction(результат, false, брейк);
                return результат;
            }

            // If the reply amount equals the request (for example 1500 requested and 1500
            // returned), the cancel call passes the reply's response message. Any other amount
            // skips both branches.
            if (результат.GetAmount() == Сумма)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533593065), String.Format(ResourceStrings.GetLocalizedString(1533593022), результат.GetAmount()));
                CancelTransaction(результат, true, брейк);
                return результат;
            }

            // Any other nonzero amount, for example 900 of 1500, gets no cancel call and is
            // returned as is.
            WriteLog(ResourceStrings.GetLocalizedString(1533593065), ResourceStrings.GetLocalizedString(1533592991) + результат.GetCardHolder());
            return результат;
        }
        finally
        {
            // Runs after every return or exception inside the try, so the device receives Stop
            // even when a request helper throws.
            Stop(ResourceStrings.GetLocalizedString(1533592921), брейк);
        }
    }

    /// <summary>
    /// (Синхронный, с таймаутом) - Осуществить транзакцию по оплате картой (taTransaction)
    /// </summary>
    public TransactionSummary Sale(long Счет, long Сумма, ManualResetEvent брейк)
    {
        // Sale is SaleWithMode with a fixed mode string.
        return SaleWithMode(Счет, Сумма, ResourceStrings.GetLocalizedString(1533592879), брейк);
    }

    /// <summary>
    /// (Синхронный, с таймаутом) - Осуществить транзакцию по возврату (Refund)
    /// </summary>
    public TransactionSummary Refund(long Счет, long Сумма, ManualResetEvent брейк)
    {
        // Refund is RefundWithMode with a fixed mode string.
        return RefundWithMode(Счет, Сумма, ResourceStrings.GetLocalizedString(1533592865), брейк);
    }

    /// <summary>
    /// (Синхронный, с таймаутом) - Осуществить транзакцию по оплате картой (taTransaction)
    /// </summary>
    public TransactionSummary SaleWithMode(long Счет, long Сумма, string режим, ManualResetEvent @брейк)
    {
        // Same flow as ThirdPartySale, except the request goes through SendRequest with the
        // caller's mode instead of a fixed one.
        if (!SendAndWait(ResourceStrings.GetLocalizedString(1533592685), Сумма, ResourceStrings.GetLocalizedString(1533592701), @брейк))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533592891), ResourceStrings.GetLocalizedString(1533592620));
            return null;
        }

        try
        {
            String стрСчет = GetAccountName(Счет);
            var результат = SendRequest(Сумма, стрСчет, режим, @брейк);
            WriteLog(ResourceStrings.GetLocalizedString(1533592891), ResourceStrings.GetLocalizedString(1533593083) + результат.GetAmount());

            if (результат.GetAmount() == 0)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592891), ResourceStrings.GetLocalizedString(1533593027) + результат.GetCardHolder());
                CancelTransaction(результат, false, @брейк);
                return результат;
            }

            if (результат.GetAmount() == Сумма)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592891), String.Format(ResourceStrings.GetLocalizedString(1533593022), результат.GetAmount()));
                CancelTransaction(результат, true, @брейк);
                return результат;
            }

            WriteLog(ResourceStrings.GetLocalizedString(1533592891), ResourceStrings.GetLocalizedString(1533592991) + результат.GetCardHolder());
            return результат;
        }
        finally
        {
            Stop(ResourceStrings.GetLocalizedString(1533592921), @брейк);
        }
    }

    /// <summary>
    /// (Синхронный, с таймаутом) - Осуществить транзакцию по возврату (taThirdPartySale)
    /// </summary>
    public TransactionSummary ThirdPartyRefund(long Счет, long Сумма, ManualResetEvent брейк)
    {
        // Refunds use a different first SendAndWait argument from sales; RefundWithMode uses the
        // same one.
        if (!SendAndWait(ResourceStrings.GetLocalizedString(1533592834), Сумма, ResourceStrings.GetLocalizedString(1533592701), брейк))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533592855), ResourceStrings.GetLocalizedString(1533592620));
            return null;
        }

        try
        {
            String стрСчет = GetAccountName(Счет);
            // Uses ProcessRequest with the fixed mode string that ThirdPartySale also uses.
            var результат = ProcessRequest(Сумма, стрСчет, ResourceStrings.GetLocalizedString(1533592599), брейк);
            WriteLog(ResourceStrings.GetLocalizedString(1533592855), ResourceStrings.GetLocalizedString(1533593083) + результат.GetAmount());

            if (результат.GetAmount() == 0)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592855), ResourceStrings.GetLocalizedString(1533593027) + результат.GetCardHolder());
                CancelTransaction(результат, false, брейк);
                return результат;
            }

            if (результат.GetAmount() == Сумма)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592855), String.Format(ResourceStrings.GetLocalizedString(1533593022), результат.GetAmount()));
                CancelTransaction(результат, true, брейк);
                return результат;
            }

            // Unlike the sibling methods, the card-holder text goes through a format string rather
            // than concatenation.
            WriteLog(ResourceStrings.GetLocalizedString(1533592855), String.Format(ResourceStrings.GetLocalizedString(1533593312), результат.GetCardHolder()));
            return результат;
        }
        finally
        {
            Stop(ResourceStrings.GetLocalizedString(1533592921), брейк);
        }
    }

    /// <summary>
    /// (Синхронный, с таймаутом) - Осуществить транзакцию по возврату (taTransaction)
    /// </summary>
    public TransactionSummary RefundWithMode(long Счет, long Сумма, string режим, ManualResetEvent брейк)
    {
        if (!SendAndWait(ResourceStrings.GetLocalizedString(1533592834), Сумма, ResourceStrings.GetLocalizedString(1533592701), брейк))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533593277), ResourceStrings.GetLocalizedString(1533592620));
            return null;
        }

        try
        {
            String стрСчет = GetAccountName(Счет);
            // Uses ExecuteRequest with the caller-supplied mode.
            var результат = ExecuteRequest(Сумма, стрСчет, режим, брейк);
            WriteLog(ResourceStrings.GetLocalizedString(1533593277), ResourceStrings.GetLocalizedString(1533593083) + результат.GetAmount());

            if (результат.GetAmount() == 0)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533593277), ResourceStrings.GetLocalizedString(1533593027) + результат.GetCardHolder());
                CancelTransaction(результат, false, брейк);
                return результат;
            }

            if (результат.GetAmount() == Сумма)
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533593277), String.Format(ResourceStrings.GetLocalizedString(1533593022), результат.GetAmount()));
                CancelTransaction(результат, true, брейк);
                return результат;
            }

            WriteLog(ResourceStrings.GetLocalizedString(1533593277), ResourceStrings.GetLocalizedString(1533592991) + результат.GetCardHolder());
            return результат;
        }
        finally
        {
            Stop(ResourceStrings.GetLocalizedString(1533592921), брейк);
        }
    }

    /// <summary>
    /// (Синхронный, с таймаутом)
    /// </summary>
    public TransactionSummary ReadSales(ManualResetEvent брейк)
    {
        // The gate sits inside the try here, so Stop runs even when SendAndWait fails, unlike the
        // sale and refund methods.
        try
        {
            // Report reads pass amount 0 and an empty string because no money moves.
            if (!SendAndWait(ResourceStrings.GetLocalizedString(1533593227), 0, string.Empty, брейк))
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592671), ResourceStrings.GetLocalizedString(1533593242));
                return null;
            }

            return ReadSalesCore(брейк);
        }
        finally
        {
            Stop(ResourceStrings.GetLocalizedString(1533592921), брейк);
        }
    }

    /// <summary>
    /// (Синхронный, с таймаутом)
    /// </summary>
    public TransactionSummary ReadRefunds(ManualResetEvent брейк)
    {
        try
        {
            // Same structure as ReadSales, with the refund-read key in place of the sale-read key.
            if (!SendAndWait(ResourceStrings.GetLocalizedString(1533593208), 0, string.Empty, брейк))
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592671), ResourceStrings.GetLocalizedString(1533593242));
                return null;
            }

            return ReadRefundsCore(брейк);
        }
        finally
        {
            Stop(ResourceStrings.GetLocalizedString(1533592921), брейк);
        }
    }

    /// <summary>
    /// Отменить транзакцию (CancelThreadOperationResult) - CancelThreadTransaction
    /// </summary>
    public bool CancelTransaction(TransactionSummary trRes, bool haveToCancel, ManualResetEvent брейк)
    {
        // A blank currency means there is nothing to cancel, and the method reports success. trRes
        // must not be null, or GetCurrency throws.
        if (String.IsNullOrWhiteSpace(trRes.GetCurrency()))
            return true;

        // Counts failed attempts; the post-increment compares the old value, so failures 1 to 6
        // each sleep 200 ms and the 7th returns false. That makes at most 7 device calls and about
        // 1.2 s of sleeping, plus each call's own wait.
        int попытка = 0;
        while (!CancelThreadTransaction(trRes, haveToCancel, брейк))
        {
            if (попытка++ > 5)
                return false;

            Thread.Sleep(200);
        }
        return true;
    }

    /// <summary>
    /// (Синхронный, с таймаутом) - Проверить связь с платежным оборудованием (TestApplication)
    /// </summary>
    public TransactionSummary TestApplication(String IpAddress, ManualResetEvent брейк)
    {
        // The same resource key serves as the gate argument and as the log category.
        if (!SendAndWait(ResourceStrings.GetLocalizedString(1533545421), 0, String.Empty, брейк))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533545421), ResourceStrings.GetLocalizedString(1533593162));
            return null;
        }

        try
        {
            TransactionSummary результат;

            // Uses the address passed by the caller rather than SessionToken. On failure the
            // result's card-holder text is logged, so the out value must be non-null.
            if (TryExchangeData(IpAddress, брейк, out результат))
                WriteLog(ResourceStrings.GetLocalizedString(1533545421), ResourceStrings.GetLocalizedString(1533593100));
            else
                WriteLog(ResourceStrings.GetLocalizedString(1533545421), ResourceStrings.GetLocalizedString(1533593105) + результат.GetCardHolder());

            return результат;
        }
        finally
        {
            Stop(ResourceStrings.GetLocalizedString(1533592921), брейк);
        }
    }

    #endregion

    /// <summary>
    /// Joins the current local time, formatted with a resource pattern, to the account number as
    /// invariant digits passed through PadOrTrimLeft(10, '0'). For account 42 the digits are "42"
    /// before that call.
    /// </summary>
    private static String GetAccountName(long Счет)
    {
        return DateTime.Now.ToString(ResourceStrings.GetLocalizedString(1533554560)) + ((long) Счет).ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(10, '0');
    }

    /// <summary>
    /// Установить режим логгирования
    /// </summary>
    public CallSiteCache SetLogMode(string режим)
    {
        // Any mode outside the list is replaced by the last entry, so HostName always holds one of
        // these nine values.
        if (!режим.IsIn(new[]
            {
                ResourceStrings.GetLocalizedString(1533597501),
                ResourceStrings.GetLocalizedString(1533593548),
                ResourceStrings.GetLocalizedString(1533593799),
                ResourceStrings.GetLocalizedString(1533593734),
                ResourceStrings.GetLocalizedString(1533593541),
                ResourceStrings.GetLocalizedString(1533593566),
                ResourceStrings.GetLocalizedString(1533593835),
                ResourceStrings.GetLocalizedString(1533597458),
                ResourceStrings.GetLocalizedString(1533593559)
            }))
            режим = ResourceStrings.GetLocalizedString(1533593559);

        HostName = режим;
        return this;
    }

    /// <summary>
    /// установить IP адрес платежного оборудования
    /// </summary>
    public CallSiteCache SetAddress(string ipAddress)
    {
        // Stored without validation. The finance read calls use it from then on; TestApplication
        // takes its own address argument.
        SessionToken = ipAddress;
        return this;
    }

    /// <summary>
    /// установить порт платежного оборудования
    /// </summary>
    public CallSiteCache SetPort(string port)
    {
        // Stored as given; read only by the finance read calls.
        ChannelName = port;
        return this;
    }

    #region Методы

    /// <summary>
    /// инициализировать (выполняется один раз за время существования экземпляра объекта
    /// </summary>
    private bool EnsureInitialized()
    {
        // Once created, the receiver is reused and its status is not checked again.
        if (Receiver != null)
            return true;

        // Creates the COM object from a CLSID held in a resource string; a creation failure
        // surfaces as an exception from this line.
        Receiver = Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid(ResourceStrings.GetLocalizedString(1533593512))));

        // The device is initialized once per created receiver, with four fixed strings.
        Receiver.Initialize(new string[]
        {
            ResourceStrings.GetLocalizedString(1533593452),
            ResourceStrings.GetLocalizedString(1533593457),
            ResourceStrings.GetLocalizedString(1533593385),
            ResourceStrings.GetLocalizedString(1533593355)
        });

        /**
         * Проверка, что платежное оборудование можно использовать
         */
        dynamic состояние = Receiver.GetStatus;
        // This resource value is the success status, also used by CancelThreadTransaction and
        // Stop.
        if (состояние == ResourceStrings.GetLocalizedString(1533606130))
            return true;

        // Any other status is logged, the device application is exited and Receiver is cleared, so
        // the next call starts creation over.
        WriteLog(ResourceStrings.GetLocalizedString(1533606091), String.Format(ResourceStrings.GetLocalizedString(1533606110), (object) состояние));
        Receiver.ExitApplication();
        Receiver = null;
        return false;
    }

    /// <summary>
    /// Закончить сеанс работы
    /// </summary>
    public void Shutdown()
    {
        // Exits the device application but leaves Receiver set, so a later EnsureInitialized
        // returns true for the same object without recreating it.
        dynamic ictICT = Receiver;
        if (ictICT != null)
            ictICT.ExitApplication();
    }

    /// <summary>
    /// (Синхронный, с таймаутом)
    /// </summary>
    private TransactionSummary ReadRefundsCore(ManualResetEvent брейк)
    {
        // Failures are returned as text in the card-holder field rather than as null, so callers
        // always get an object.
        TransactionSummary результат = new TransactionSummary();

        // проверяет, инициализирован ли _pICT
        if (!EnsureInitialized())
        {
            результат.SetCardHolder(ResourceStrings.GetLocalizedString(1533606044));

            return результат;
        }

        WriteLog(ResourceStrings.GetLocalizedString(1533593208), ResourceStrings.GetLocalizedString(1533606013));
        // Starts the refund report using the address and port fields.
        Receiver.FinanceRefundRead(SessionToken, ChannelName);

        WriteLog(ResourceStrings.GetLocalizedString(1533593208), ResourceStrings.GetLocalizedString(1533605935));

        // Waits up to a limit of 180 for the completion state, passing the result object along; on
        // timeout or break the card-holder field gets an error text.
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533605918), 180, брейк, результат))
        {
            результат.SetCardHolder(ResourceStrings.GetLocalizedString(1533606368));

            return результат;
        }

        string стр;

        // The final device status becomes the response code, whether or not it is the success
        // value.
        стр = Receiver.GetStatus;

        результат.SetResponseCode(стр);

        WriteLog(ResourceStrings.GetLocalizedString(1533593208), ResourceStrings.GetLocalizedString(1533606353) + стр);

        return результат;
    }

    /// <summary>
    /// (Синхронный, с таймаутом)
    /// </summary>
    private TransactionSummary ReadSalesCore(ManualResetEvent брейк)
    {
        // Mirrors ReadRefundsCore, but with the sale read command and its own wait state and log
        // texts.
        TransactionSummary результат = new TransactionSummary();

        // проверяет, инициализирован ли _pICT
        if (!EnsureInitialized())
        {
            результат.SetCardHolder(ResourceStrings.GetLocalizedString(1533606044));

            return результат;
        }

        WriteLog(ResourceStrings.GetLocalizedString(1533593227), ResourceStrings.GetLocalizedString(1533606273));
        // Starts the sale report using the address and port fields.
        Receiver.FinanceSaleRead(SessionToken, ChannelName);

        WriteLog(ResourceStrings.GetLocalizedString(1533593227), ResourceStrings.GetLocalizedString(1533606261));

        // Same 180 limit as the refund read.
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533606185), 180, брейк, результат))
        {
            результат.SetCardHolder(ResourceStrings.GetLocalizedString(1533606368));

            return результат;
        }

        string стр;

        // As in the refund read, the final status is stored as the response code without being
        // compared.
        стр = Receiver.GetStatus;

        результат.SetResponseCode(стр);

        WriteLog(ResourceStrings.GetLocalizedString(1533593227), ResourceStrings.GetLocalizedString(1533606192) + стр);

        return результат;
    }

    /// <summary>
    /// отменить транзакцию (CancelThreadOperationResult)
    /// </summary>
    private bool CancelThreadTransaction(TransactionSummary trRes, bool haveToCancel, ManualResetEvent @брейк)
    {
        // Returning false lets CancelTransaction retry, and each retry tries initialization again.
        if (!EnsureInitialized())
            return false;

        WriteLog(ResourceStrings.GetLocalizedString(1533606654), String.Format(ResourceStrings.GetLocalizedString(1533606605), trRes.GetCurrency()));

        // The reply's currency value goes to the device as the operation key; haveToCancel true
        // adds a one-element array with the response message, false sends an empty array.
        Receiver.TransactionCancelThreadOperation(trRes.GetCurrency(), haveToCancel ? new string[] { trRes.GetResponseMessage() } : new string[0]);

        WriteLog(ResourceStrings.GetLocalizedString(1533606654), ResourceStrings.GetLocalizedString(1533606560));
        // Shorter limit of 15; null means no result object receives data during this wait.
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533606526), 15, @брейк, null))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533606654), ResourceStrings.GetLocalizedString(1533606470));
            return false;
        }

        String состояние = Receiver.GetStatus;
        WriteLog(ResourceStrings.GetLocalizedString(1533606654), ResourceStrings.GetLocalizedString(1533606458) + состояние);

        // Success only when the device ends in the same status EnsureInitialized accepts.
        return состояние == ResourceStrings.GetLocalizedString(1533606130);
    }

    /// <summary>
    /// закончить (Stop)
    /// </summary>
    private bool Stop(String состояние, ManualResetEvent @брейк)
    {
        // Public callers discard this return value, so its outcome shows only in the log.
        if (!EnsureInitialized())
            return false;

        // Every caller passes the same resource string as the state.
        Receiver.Stop(состояние);

        // Limit of 15; on timeout or break the method logs and reports failure.
        if (!WaitForState(ResourceStrings.GetLocalizedString(1533606856), 15, @брейк, null))
        {
            WriteLog(ResourceStrings.GetLocalizedString(1533606911), ResourceStrings.GetLocalizedString(1533606865));
            return false;
        }

        String ответ = Receiver.GetStatus;
        WriteLog(ResourceStrings.GetLocalizedString(1533606911), ResourceStrings.GetLocalizedString(1533606790) + ответ);

        // Success uses the same status comparison as EnsureInitialized and
        // CancelThreadTransaction.
        return ответ == ResourceStrings.GetLocalizedString(1533606130);
    }

    #endregion
}
