/*
 * Keeps fixed two-language text tables for a card payment terminal and returns the entry for one
 * language chosen process-wide. The tables cover pin pad error codes, chip payment engine errors,
 * user interface and receipt wording, and an integer-indexed error table. Every entry holds
 * English in slot 0 and Bulgarian in slot 1. SetLanguage writes the single static index that Get,
 * GetPinPadError, GetPaymentEngineError and GetBorica all read. PinpadException turns a native pin
 * pad code into an exception whose message comes from GetPinPadError, so the language must be set
 * before texts are fetched or exceptions are built.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Payments.Processors.Sybedor
{
    /// <summary>
    /// Static holder for all tables and the shared language index; it has no instances, so one
    /// language setting applies to every caller in the process at once.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Column number of the English text in every table: slot 0 of each string[] pair and
        /// column 0 of BoricaErrors. The lookup methods index with currentLanguage directly and do
        /// not read this field.
        /// </summary>
        public static uint LANG_ENGLISH = 0;
        /// <summary>
        /// Column number of the Bulgarian text: slot 1 of each string[] pair and column 1 of
        /// BoricaErrors. It equals the starting value of currentLanguage, so Bulgarian is returned
        /// until SetLanguage is called.
        /// </summary>
        public static uint LANG_BULGARIAN = 1;
        /// <summary>
        /// Shared column index used by every lookup below. It must stay 0 or 1, because each
        /// string[] has exactly two elements and BoricaErrors has two columns. It is static and
        /// unsynchronised, so a change made on one thread affects all later lookups on every
        /// thread.
        /// </summary>
        static uint currentLanguage = 1;

        /// <summary>
        /// Maps each pin pad result code to its English and Bulgarian text. GetPinPadError reads
        /// it, and so does the PinpadException constructor that takes an int. A code with no entry
        /// here is not an error; it produces string.Empty instead. A new PPErrors value needs a new
        /// two-element row, or its message stays blank. Dictionary keys must be unique, so adding a
        /// code twice throws when the class is first initialised.
        /// </summary>
        public static readonly Dictionary<PPErrors, string[]> PinPError = new Dictionary<PPErrors, string[]>
        {
            {PPErrors.DT_ENONE, new string[]{"No Error", "Без грешка" }},
            {PPErrors.DT_EGENERAL, new string[]{"General Error", "Невалидна функция" }},
            {PPErrors.DT_PPAD_EINVALID_COMMAND, new string[]{"Command: Invalid Command", "Невалидна команда" }},
            {PPErrors.DT_PPAD_EINVALID_PARAMETER, new string[]{"invalid parameter", "невалиден параметър" }},
            {PPErrors.DT_PPAD_EINVALID_ADDRESS, new string[]{"invalid address", "невалиден адрес" }},
            {PPErrors.DT_PPAD_EINVALID_VALUE, new string[]{"invalid value", "невалидна стойност" }},
            {PPErrors.DT_PPAD_EINVALID_LENGTH, new string[]{"invalid length", "невалидна дължина" }},
            {PPErrors.DT_PPAD_ENO_PERMISSION, new string[]{"no user permission", "отказан достъп" }},
            {PPErrors.DT_PPAD_ENO_DATA, new string[]{"no data available", "няма данни" }},
            {PPErrors.DT_PPAD_ETIMEOUT, new string[]{"timeout", "времето за очакване е изчерпано" }},
            {PPErrors.DT_PPAD_EINVALID_KEY_NUMBER, new string[]{"invalid key number", "невалиден индекс на ключ" }},
            {PPErrors.DT_PPAD_EINVALID_KEY_ATTRIBUTES, new string[]{"invalid key attributes", "невалидни атрибути на ключ" }},
            {PPErrors.DT_PPAD_EINVALID_DEVICE, new string[]{"invalid device number", "невалиден номер на устройство" }},
            {PPErrors.DT_PPAD_ENOT_SUPPORTED, new string[]{"function not supported", "неподдържана функция" }},
            {PPErrors.DT_PPAD_EPIN_LIMIT_EXCEEDED, new string[]{"security violation (pin try limit exceeded)", "нарушение на сигурността" }},
            {PPErrors.DT_PPAD_EFLASH, new string[]{"flash error", "флаш грешка" }},
            {PPErrors.DT_PPAD_EHARDWARE, new string[]{"hardware error", "хардуерна грешка" }},
            {PPErrors.DT_PPAD_EINVALID_CRC, new string[]{"invalid CRC", "невалиден код за проверка" }},
            {PPErrors.DT_PPAD_ECANCELLED, new string[]{"cancelled", "отказано" }},
            {PPErrors.DT_PPAD_EINVALID_SIGNATURE, new string[]{"invalid signature", "невалиден подпис" }},
            {PPErrors.DT_PPAD_EINVALID_HEADER, new string[]{"invalid header", "невалиден хедър" }},
            {PPErrors.DT_PPAD_EINVALID_PASSWORD, new string[]{"invalid password - cannot verify", "невалидна парола" }},
            {PPErrors.DT_PPAD_EINVALID_KEY_FORMAT, new string[]{"invalid key format", "невалиден формат на ключ" }},
            {PPErrors.DT_PPAD_ESCR, new string[]{"smart card error", "SCR грешка" }},
            {PPErrors.DT_PPAD_EHAL, new string[]{"hal error", "HAL грешка" }},
            {PPErrors.DT_PPAD_EINVALID_KEY, new string[]{"invalid key", "невалиден ключ" }},
            {PPErrors.DT_PPAD_EINVALID_PIN, new string[]{"invalid PIN data (not 16 chars)", "невалидна PIN информация (не 16 символа)" }},
            {PPErrors.DT_PPAD_EINVALID_REMAINDER, new string[]{"invalid remainder", "невалиден системен многочлен" }},
            {PPErrors.DT_PPAD_ENOT_INITIALIZED, new string[]{"not initialized", "необходимо е устройството да се инициализира" }},
            {PPErrors.DT_PPAD_ELIMIT_REACHED, new string[]{"limit reached", "лимита е достигнат" }},
            {PPErrors.DT_PPAD_EINVALID_SEQUENCE, new string[]{"invalid sequence", "невалидна последователност от действия" }},
            {PPErrors.DT_PPAD_ENOT_PERMITTED, new string[]{"not permitted", "неразрешено" }},
            {PPErrors.DT_PPAD_ENO_TMK, new string[]{"no TMK loaded", "не е зареден TMK" }},
            {PPErrors.DT_PPAD_EWRONG_KEY, new string[]{"wrong key loaded by user", "зареден е невалиден ключ" }},
            {PPErrors.DT_PPAD_EDUPLICATE_KEY, new string[]{"duplicated key loaded", "повторно зареден ключ" }},
            {PPErrors.DT_PPAD_EGENERAL_KEYBOARD, new string[]{"general keyboard error", "обща клавиатурна грешка" }},
            {PPErrors.DT_PPAD_ENO_CALIBRATED_KEYBOARD, new string[]{"keyboard not calibrated error", "клавиатурата не е калибрирана" }},
            {PPErrors.DT_PPAD_EBUG_DETECTED_KEYBOARD, new string[]{"keyboard calibration error", "клавиатурна калибрационна грешка" }},
            {PPErrors.DT_PPAD_EDEVICE_BUSY, new string[]{"busy or deamon turned on", "заето или демонът е активен" }},
            {PPErrors.DT_PPAD_ESECURITY_TAMPERED_DEVICE, new string[]{"security tampered device", "security tampered device" }},
            {PPErrors.DT_PPAD_EENCRYPTED_HEAD, new string[]{"encrypted PEM head", "криптиран PEM хедър" }},
            {PPErrors.DT_PPAD_EBUTTON_OK_PRESSED, new string[]{"Button OK pressed", "Button OK pressed" }},
            {PPErrors.DT_PPAD_EWRONG_PAN, new string[]{"wrong PAN", "грешен PAN" }},
            {PPErrors.DT_PPAD_ENO_ENOUGH_MEMORY, new string[]{"no more memory", "няма повече памет" }},
            {PPErrors.DT_PPAD_EEMV, new string[]{"EMV", "EMV" }},
            {PPErrors.DT_PPAD_ECRYPTOGRAPHIC, new string[]{"ssl cryptographic error", "ssl криптографска грешка" }},
            {PPErrors.DT_PPAD_ESOMETHING_RECEIVED, new string[]{"received SG process", "Приет SG процес" }},
            {PPErrors.DT_PPAD_EWRONG_VERSION, new string[]{"wrong version", "грешен формат" }},
            {PPErrors.DT_PPAD_EOUT_OF_PAPER, new string[]{"out of paper", "няма хартия" }},
            {PPErrors.DT_PPAD_EOVERHEATING, new string[]{"overheating", "нагряване" }},
            {PPErrors.DT_PPAD_EDEVICE_NOT_CONNECTED, new string[]{"device not connected", "устройството не е свързано" }},
            {PPErrors.DT_PPAD_ECHIP_READER, new string[]{"chip reader error", "грешка от чип четеца" }},
            {PPErrors.DT_PPAD_EEND_OF_DAY_NEEDED, new string[]{"end of day needed", "нуждаещ се край на деня" }}
        };

        /// <summary>
        /// Maps UI keys to screen prompts, transaction names, receipt lines and report labels; Get
        /// reads it. The rows that call ResourceStrings.GetLocalizedString are evaluated once, when
        /// the static initialiser runs on first use of Language. Their text is therefore fixed at
        /// that moment. Because the same call fills both slots, those rows return the same string
        /// whichever language is selected. Each row must keep two elements, or Get throws for index
        /// 1.
        /// </summary>
        public static readonly Dictionary<UI, string[]> Text = new Dictionary<UI, string[]>
        {
            {UI.Amount, new string[]{"Amount", "Сума" }},
            {UI.Cash, new string[]{"Cash", "В Брой" }},
            {UI.Withdraw, new string[]{"WITHDRAW", "ТЕГЛЕНЕ" }},
            {UI.Service, new string[]{"Service", "Услуга" }},
            {UI.Code, new string[]{"Code", "Код" }},
            {UI.Reference, new string[]{"Reference", "Референция" }},
            {UI.EnterPIN, new string[]{"Enter PIN", "Въведете ПИН" }},
            {UI.SetPINDescription, new string[]{"Please, enter a 6 digit PIN code to authentify P1 payment terminal.", "Моля, въведете 6 цифрен ПИН, за да удостоверите POS терминала!" }},
            {UI.EnterPINDescription, new string[]{"Please, enter PIN", "Моля, въведете ПИН" }},
            {UI.DeletePINDescription, new string[]{"Please, enter a 6 digit PIN code to authentify P1 payment terminal to delete a P1 transaction.", "Моля, въведете 6 цифрен ПИН код, за да удостоверите POS терминала, за да изтриете транзакция!" }},
            {UI.EnterAmount, new string[]{"Amount", "Сума" }},
            {UI.EnterCash, new string[]{"Cash", "В брой" }},
            {UI.EnterService, new string[]{"Service", "Услуга" }},
            {UI.EnterReference, new string[]{"Reference", "Референция" }},
            {UI.EnterCode, new string[]{"Code", "Код" }},
            {UI.ErrorOperationFailed, new string[]{"Operation failed!", "Операцията не е успешна!" }},
            {UI.Success, new string[]{"Success!", "Успешно!" }},
            {UI.Error, new string[]{"Error!", "Грешка!" }},
            {UI.InvalidArgument, new string[]{"Invalid Argument!", "невалиден параметър" }},
            {UI.TransactionComplete, new string[]{"Transaction complete!", "" }},
            {UI.TransactionFailed, new string[]{"Transaction failed!", "Неуспешна транзакция!" }},
            {UI.Language, new string[]{"Language", "Език" }},
            {UI.LoyaltyBalance, new string[]{"Loyalty Balance", "Баланс на лоялност" }},
            {UI.ReportLoyaltyBalance, new string[]{"Balance ", "Баланс " }},
            {UI.ReportDailyTransactions, new string[]{"Daily Transactions", "Дневни транзакции" }},
            {UI.ReportDailyReport, new string[]{"Report ", "Отчет " }},
            {UI.ReportDailyReportExtended, new string[]{"Daily Report ", "Дневен Отчет " }},
            {UI.ReportDailyClosure, new string[]{"Daily Closure", "Дневно затваряне" }},
            {UI.TransactionPurchase, new string[]{"Purchase", "Покупка" }},
            {UI.TransactionPurchaseCashback, new string[]{"Purchase with Cashback", "Покупка с Кешбек" }},
            {UI.TransactionPurchaseReference, new string[]{"Purchase with Reference", "Покупка с референция" }},
            {UI.TransactionCashAdvance, new string[]{"Cash Advance", "В брой с карта" }},
            {UI.TransactionAuthorization, new string[]{"Authorization", "Авторизация" }},
            {UI.TransactionPurchaseCode, new string[]{"Purchase /Code/ ", "Покупка /Код/ " }},
            {UI.TransactionVoidPurchase, new string[]{"Void Purchase", "Анулирана покупка" }},
            {UI.TransactionVoidCashAdvance, new string[]{"Void Cash Advance", "Анулирана покупка с Кешбек" }},
            {UI.TransactionVoidAuthorization, new string[]{"Void Authorization", "Анулирана авторизация" }},
            {UI.TransactionEndOfDay, new string[]{"End Of Day", "Край на деня" }},
            {UI.TransactionLoyaltyBalance, new string[]{"Balance ", "Баланс на лоялност" }},
            {UI.TransactionLoyaltySpend, new string[]{"Loyalty Spend", "Използване на лоялност" }},
            {UI.TransactionVoidLoyaltySpend, new string[]{"Void Loyalty Spend", "Анулиране на лоялност" }},
            {UI.TransactionTestConnection, new string[]{"Test Connection", "Тестово свързване" }},
            {UI.TransactionTerminalUpdate, new string[]{"Update ", "Обновяване " }},
            {UI.TransactionUnknown, new string[]{"Unknown", "Непознато" }},
            {UI.ReceiptBorica, new string[]{"\t Borica", "\t Борика" }},
            {UI.ReceiptAmount, new string[]{"Amt ", "Сума " }},
            {UI.ReceiptPoints, new string[]{"Points", "Точки" }},
            {UI.ReceiptTerminal, new string[]{"Terminal ID", "ТерминалID" }},
            {UI.ReceiptCard, new string[]{"Card ", "Карта" }},
            {UI.ReceiptVoid, new string[]{"Void ", "Изтрита " }},
            {UI.ReceiptLoyalty, new string[]{"Loyalty ", "Лоялност" }},
            {UI.ReceiptSignatureLine0, new string[]{"You agree to pay the ", "Съгласен съм да заплатя " }},
            {UI.ReceiptSignatureLine1, new string[]{"above total amount ", "горепосочената обща сума" }},
            {UI.ReceiptSignatureLine2, new string[]{"according to the card", "съгласно условията на" }},
            {UI.ReceiptSignatureLine3, new string[]{"issuer agreement", "договора с банката издател" }},
            {UI.ReceiptDailyReportAmounts1, new string[]{ResourceStrings.GetLocalizedString(1533545537), ResourceStrings.GetLocalizedString(1533545537) }},
            {UI.ReceiptDailyReportAmounts2, new string[]{ResourceStrings.GetLocalizedString(1533545524), ResourceStrings.GetLocalizedString(1533545524) }},
            {UI.ReceiptDailyReportPurchase, new string[]{"Покупка", "Покупка" }},
            {UI.ReceiptDailyReportVoid, new string[]{"Изтрита ", "Изтрита " }},
            {UI.ReceiptDailyReportWithdraw, new string[]{ResourceStrings.GetLocalizedString(1533545493), ResourceStrings.GetLocalizedString(1533545493) }},
            {UI.ReceiptDailyReportPurchaseWithdraw, new string[]{ResourceStrings.GetLocalizedString(1533545978), ResourceStrings.GetLocalizedString(1533545978) }},
            {UI.ReceiptDailyReportBalance, new string[]{ResourceStrings.GetLocalizedString(1533545947), ResourceStrings.GetLocalizedString(1533545947) }},
            {UI.ReceiptFooterLine1, new string[]{"Not subject to a contract with the issuing bank", "Недействителен договор с издаваща банка " }},
            {UI.ReceiptFooterLine2, new string[]{"This payment is final when authorized", "Този документ е окончателен и след дата" }},
            {UI.ReceiptFooterLine3, new string[]{"This is not a fiscal document", "Този документ няма фискален характер" }},
            {UI.TransactionApproved, new string[]{"Approved", "Разрешено" }},
            {UI.TransactionRejected, new string[]{"Rejected", "Отказано" }},
            {UI.TransactionError, new string[]{"Error", "Грешка" }},
            {UI.TransactionErrorMessage, new string[]{" ", " " }},
            {UI.Progress, new string[]{"Don't remove the card or press cancel during the transaction.", "Не изваждайте картата или не натискайте бутон анулиране по време на транзакцията!" }},
            {UI.ErrorNoPrinter, new string[]{"Printer not connected - Please, check for connected and turned on printer!", "Принтерът не е свързан - Моля, проверете за включен и свързан принтер!" }},
            {UI.PrintReceipt, new string[]{"Print receipt? (Yes/No)", "Печат на бележка? (Да/Не)" }},
            {UI.TransactionView, new string[]{"View", "Наблюдение" }},
            {UI.SettingsLanguage, new string[]{"Language", "Език" }},
            {UI.PinCode, new string[]{"PIN code", "ПИН код" }},
            {UI.PrintHanged, new string[]{"Restart the printer and delete the receipt! (Yes/No)", "Рестартирайте принтера и изтрийте разписката! (Da/Не)" }},
            {UI.YesMessage, new string[]{"Yes", "Да" }},
            {UI.NoMessage, new string[]{"No", "Не" }},
            {UI.WarningMessage, new string[]{"Warning!", "Внимание!" }}
        };

        /// <summary>
        /// These are chip card error texts keyed by PEErrors, with English first and Bulgarian
        /// second. A code that is not listed gives an empty string from GetPaymentEngineError.
        /// </summary>
        public static readonly Dictionary<PEErrors, string[]> PaymentEngineError = new Dictionary<PEErrors, string[]> {
            { PEErrors.PAY_CHIP_ERR_NO_COMMON_APPLICATION, new string[]{ "No Common Application", "Не съществува общо приложение" } },
            { PEErrors.PAY_CHIP_ERR_BLOCKED_APPLICATION, new string[]{ "Blocked Application", "Блокирано приложение" } },
            { PEErrors.PAY_CHIP_ERR_FAILURE, new string[]{ "Failed Error", "Чип операцията закъсна" } },
            { PEErrors.PAY_CHIP_ERR_NO_DATA_FOUND, new string[]{ "No Data Found", "няма данни" } },
            { PEErrors.PAY_CHIP_ERR_SYSTEM_ERROR, new string[]{ "System Error", "Чип системна грешка" } },
            { PEErrors.PAY_CHIP_ERR_DATA_FORMAT_ERROR, new string[]{ "Data Format Error", "Чип грешка при форматирането" } },
            { PEErrors.PAY_CHIP_ERR_INVALID_ATR, new string[]{ "Invalid ATR", "Грешка при анализа на ATR" } },
            { PEErrors.PAY_CHIP_ERR_ABORT_TRANSACTION, new string[]{ "Transaction Aborted", "Прекъсна трансакцията" } },
            { PEErrors.PAY_CHIP_ERR_APPLICATION_NOT_FOUND, new string[]{ "Application Not Found", "Приложението не е открито" } },
            { PEErrors.PAY_CHIP_ERR_INVALID_APPLICATION, new string[]{ "Invalid Application", "Невалидно приложение" } },
            { PEErrors.PAY_CHIP_ERR_ERROR_IN_APPLICATION, new string[]{ "Application Error", "Грешка от гледна точка на чипа" } },
            { PEErrors.PAY_CHIP_ERR_CARD_BLOCKED, new string[]{ "Chip Card Blocked", "Блокирана чип карта" } },
            { PEErrors.PAY_CHIP_ERR_NO_SCRIPT_LOADED, new string[]{ "No Script Loaded", "Не е зареден скрипт" } },
            { PEErrors.PAY_CHIP_ERR_TAG_NOT_FOUND, new string[]{ "Tag not found", "Етикетът не е открит" } },
            { PEErrors.PAY_CHIP_ERR_INVALID_TAG, new string[]{ "Invalid Tag", "Невалиден етикет(TAG)" } },
            { PEErrors.PAY_CHIP_ERR_INVALID_LENGTH, new string[]{ "Invalid Length", "Невалидна дължина" } },
            { PEErrors.PAY_CHIP_ERR_INVALID_HASH, new string[]{ "Invalid Hash", "Невалиден код на съобщението" } },
            { PEErrors.PAY_CHIP_ERR_INVALID_KEY, new string[]{ "Invalid Key", "Невалиден ключ" } },
            { PEErrors.PAY_CHIP_ERR_NO_MORE_KEYS, new string[]{ "No More Keys", "Няма повече ключове" } },
            { PEErrors.PAY_CHIP_ERR_EMV_ERROR_AC_PROCESS, new string[]{ "Transaction Error", "Възникна грешка при транзакцията" } },
            { PEErrors.PAY_CHIP_ERR_EMV_ERROR_AC_DENIED, new string[]{ "AC Process Denied", "Обработката е отказана" } },
            { PEErrors.PAY_CHIP_ERR_NO_CURRENT_METHOD, new string[]{ "No Current Method", "Няма открит текущ метод" } },
            { PEErrors.PAY_CHIP_ERR_RESULT_ALREADY_LOADED, new string[]{ "Result Already Loaded", "Резултатът вече е зареден" } }
        };

        /// <summary>
        /// Two-column array of error texts: the row is the integer passed to GetBorica and the
        /// column is the language. Every cell is filled by ResourceStrings.GetLocalizedString
        /// during static initialisation, so the strings are resolved once and later changes to
        /// currentLanguage only pick the column. Many rows repeat the same pair of resource calls,
        /// so several indices share one text. Row order is the lookup key, so inserting or removing
        /// a row shifts the meaning of every later index.
        /// </summary>
        public static string[,] BoricaErrors = new string[,]{
            {ResourceStrings.GetLocalizedString(1533544305), ResourceStrings.GetLocalizedString(1533544276)},
            {ResourceStrings.GetLocalizedString(1533544201), ResourceStrings.GetLocalizedString(1533556972)},
            {ResourceStrings.GetLocalizedString(1533544201), ResourceStrings.GetLocalizedString(1533556972)},
            {ResourceStrings.GetLocalizedString(1533556909), ResourceStrings.GetLocalizedString(1533556916)},
            {ResourceStrings.GetLocalizedString(1533556847), ResourceStrings.GetLocalizedString(1533556854)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556738), ResourceStrings.GetLocalizedString(1533557226)},
            {ResourceStrings.GetLocalizedString(1533556847), ResourceStrings.GetLocalizedString(1533556854)},
            {ResourceStrings.GetLocalizedString(1533557213), ResourceStrings.GetLocalizedString(1533557146)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533557489), ResourceStrings.GetLocalizedString(1533557467)},
            {ResourceStrings.GetLocalizedString(1533569645), ResourceStrings.GetLocalizedString(1533557386)},
            {ResourceStrings.GetLocalizedString(1533557351), ResourceStrings.GetLocalizedString(1533557321)},
            {ResourceStrings.GetLocalizedString(1533557296), ResourceStrings.GetLocalizedString(1533557741)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533557638), ResourceStrings.GetLocalizedString(1533557614)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533557549), ResourceStrings.GetLocalizedString(1533557510)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533557959), ResourceStrings.GetLocalizedString(1533557944)},
            {ResourceStrings.GetLocalizedString(1533557873), ResourceStrings.GetLocalizedString(1533557806)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533557791), ResourceStrings.GetLocalizedString(1533558250)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533558225), ResourceStrings.GetLocalizedString(1533558153)},
            {ResourceStrings.GetLocalizedString(1533558060), ResourceStrings.GetLocalizedString(1533558040)},
            {ResourceStrings.GetLocalizedString(1533558451), ResourceStrings.GetLocalizedString(1533558382)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533558333), ResourceStrings.GetLocalizedString(1533558303)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533558688), ResourceStrings.GetLocalizedString(1533558684)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533558561), ResourceStrings.GetLocalizedString(1533558538)},
            {ResourceStrings.GetLocalizedString(1533554933), ResourceStrings.GetLocalizedString(1533554911)},
            {ResourceStrings.GetLocalizedString(1533554830), ResourceStrings.GetLocalizedString(1533554839)},
            {ResourceStrings.GetLocalizedString(1533557791), ResourceStrings.GetLocalizedString(1533558250)},
            {ResourceStrings.GetLocalizedString(1533554752), ResourceStrings.GetLocalizedString(1533554732)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533554743), ResourceStrings.GetLocalizedString(1533555168)},
            {ResourceStrings.GetLocalizedString(1533555073), ResourceStrings.GetLocalizedString(1533555056)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533554975), ResourceStrings.GetLocalizedString(1533555451)},
            {ResourceStrings.GetLocalizedString(1533558225), ResourceStrings.GetLocalizedString(1533558153)},
            {ResourceStrings.GetLocalizedString(1533555414), ResourceStrings.GetLocalizedString(1533555391)},
            {ResourceStrings.GetLocalizedString(1533555346), ResourceStrings.GetLocalizedString(1533555277)},
            {ResourceStrings.GetLocalizedString(1533555250), ResourceStrings.GetLocalizedString(1533555689)},
            {ResourceStrings.GetLocalizedString(1533558060), ResourceStrings.GetLocalizedString(1533558040)},
            {ResourceStrings.GetLocalizedString(1533558060), ResourceStrings.GetLocalizedString(1533558040)},
            {ResourceStrings.GetLocalizedString(1533555646), ResourceStrings.GetLocalizedString(1533555615)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533555528), ResourceStrings.GetLocalizedString(1533558382)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533555517), ResourceStrings.GetLocalizedString(1533555472)},
            {ResourceStrings.GetLocalizedString(1533555923), ResourceStrings.GetLocalizedString(1533555848)},
            {ResourceStrings.GetLocalizedString(1533555781), ResourceStrings.GetLocalizedString(1533555756)},
            {ResourceStrings.GetLocalizedString(1533555727), ResourceStrings.GetLocalizedString(1533555739)},
            {ResourceStrings.GetLocalizedString(1533556210), ResourceStrings.GetLocalizedString(1533556176)},
            {ResourceStrings.GetLocalizedString(1533556119), ResourceStrings.GetLocalizedString(1533556069)},
            {ResourceStrings.GetLocalizedString(1533556082), ResourceStrings.GetLocalizedString(1533556053)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533555974), ResourceStrings.GetLocalizedString(1533556466)},
            {ResourceStrings.GetLocalizedString(1533556365), ResourceStrings.GetLocalizedString(1533556335)},
            {ResourceStrings.GetLocalizedString(1533556306), ResourceStrings.GetLocalizedString(1533556237)},
            {ResourceStrings.GetLocalizedString(1533567551), ResourceStrings.GetLocalizedString(1533556684)},
            {ResourceStrings.GetLocalizedString(1533556641), ResourceStrings.GetLocalizedString(1533556613)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556594), ResourceStrings.GetLocalizedString(1533557806)},
            {ResourceStrings.GetLocalizedString(1533556594), ResourceStrings.GetLocalizedString(1533557806)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556566), ResourceStrings.GetLocalizedString(1533556538)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533552873), ResourceStrings.GetLocalizedString(1533552882)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)},
            {ResourceStrings.GetLocalizedString(1533556799), ResourceStrings.GetLocalizedString(1533543363)}
        };


        /// <summary>
        /// Selects the language column for all later lookups. Pass LANG_ENGLISH (0) or
        /// LANG_BULGARIAN (1); the value is stored without any range check. Any other value makes
        /// the next Get, GetPinPadError, GetPaymentEngineError or GetBorica call throw
        /// IndexOutOfRangeException. Texts already returned, and messages of exceptions already
        /// built, keep the language that was current when they were produced.
        /// </summary>
        public static void SetLanguage(int index)
        {
            // The cast to uint keeps the stored index non-negative for array indexing. A negative
            // argument does not become 0: it turns into a large unsigned value, which later fails
            // as an out-of-range index.
            currentLanguage = (uint)index;
        }

        /// <summary>
        /// Reports the selected language as 0 or 1 and never returns any other value, even after
        /// SetLanguage stored something out of range.
        /// </summary>
        public static int GetCurrentLanguage()
        {
            // Only 0 maps to 0; every other stored value maps to 1. Example: after SetLanguage(5)
            // this returns 1, although lookups would throw for index 5.
            return currentLanguage == 0 ? 0 : 1;
        }

        /// <summary>
        /// Returns the display text for a UI key in the current language. Unknown keys give
        /// string.Empty rather than throwing, so callers can concatenate the result without a null
        /// check.
        /// </summary>
        public static string Get(UI index)
        {
            // ContainsKey is checked first because the Dictionary indexer throws
            // KeyNotFoundException for a missing key.
            if (Text.ContainsKey(index))
            {
                // Selects the language slot of the two-element row. Example: with currentLanguage
                // 1, Get(UI.Cash) returns "В Брой"; with 0 it returns "Cash".
                return Text[index][currentLanguage];
            }

            // Fallback for any UI value that has no row in Text.
            return string.Empty;
        }

        /// <summary>
        /// Returns the text for a pin pad result code in the current language, or string.Empty when
        /// the code has no row. PinpadException(int) uses this result as its message, so an
        /// unlisted native code yields an exception with an empty message.
        /// </summary>
        public static string GetPinPadError(PPErrors index)
        {
            // Guards the indexer, which would throw for a code missing from PinPError. This
            // matters because the int constructor of PinpadException can cast any integer to
            // PPErrors.
            if (PinPError.ContainsKey(index))
            {
                // Example: with currentLanguage 0 and index PPErrors.DT_PPAD_ETIMEOUT, this
                // returns "timeout".
                return PinPError[index][currentLanguage];
            }

            // Reached for every code without a row, including integers that match no named
            // PPErrors member.
            return string.Empty;
        }

        /// <summary>
        /// Returns the chip error text for a payment engine code in the current language. It
        /// follows the same check-then-index pattern as Get and GetPinPadError.
        /// </summary>
        public static string GetPaymentEngineError(PEErrors index)
        {
            // The key check comes before the indexer so that a missing code returns a blank string
            // instead of throwing KeyNotFoundException.
            if (PaymentEngineError.ContainsKey(index))
            {
                // Example: with currentLanguage 0, PEErrors.PAY_CHIP_ERR_CARD_BLOCKED gives "Chip
                // Card Blocked".
                return PaymentEngineError[index][currentLanguage];
            }

            // Returned for any PEErrors value that has no row in PaymentEngineError.
            return string.Empty;
        }

        /// <summary>
        /// Returns the BoricaErrors text at row index in the current language. Unlike the
        /// dictionary lookups, this has no fallback. A negative index, or one at or past the number
        /// of rows, throws IndexOutOfRangeException, so callers must keep the index within the
        /// table.
        /// </summary>
        public static string GetBorica(int index)
        {
            // The first dimension is the caller's row, the second the language column. Example:
            // GetBorica(0) reads row 0, column currentLanguage.
            return BoricaErrors[index, currentLanguage];
        }
    }

    /// <summary>
    /// Exception for a failed pin pad operation. It carries the PPErrors code next to the
    /// human-readable message, so callers can branch on the code instead of parsing text in either
    /// language.
    /// </summary>
    public class PinpadException : Exception
    {
        /// <summary>
        /// Code given at construction; it is read only through errorCode and never changes
        /// afterwards.
        /// </summary>
        private PPErrors m_code;

        /// <summary>
        /// Builds the exception from a raw integer result. The message is looked up in the language
        /// selected at construction time and does not follow a later SetLanguage call. Any int is
        /// accepted: a value matching no PinPError row gives an empty message, while the number is
        /// still kept as the code.
        /// </summary>
        public PinpadException(int nativeCode)
            : base(Language.GetPinPadError((PPErrors)nativeCode))
        {
            // The same cast as in the base call is stored, so errorCode always matches the code
            // used to pick the message.
            m_code = (PPErrors)nativeCode;


        }

        /// <summary>
        /// Builds the exception with a message chosen by the caller instead of a table lookup. This
        /// allows wording that is not in PinPError while still recording the code.
        /// </summary>
        public PinpadException(string message, PPErrors code)
            : base(message)
        {
            // Stores the code as given; it does not have to correspond to the message text.
            m_code = code;

        }


        /// <summary>
        /// Read-only access to the code given to whichever constructor built this exception.
        /// </summary>
        public PPErrors errorCode
        {
            get { return m_code; }
        }



    }
}
