using System;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Journal
{
    /// <summary>
    /// Lo que pasa al operar sobre una tarea: cerrar su trabajo y aprobar cobros.
    /// </summary>
    /// <remarks>
    /// Fuera del formulario, para que pulsar el botón salga lo mismo que si se usara desde
    /// código: la tarea no se cierra sin cargar antes aquí lo que costaron sus piezas.
    /// </remarks>
    public static class JournalTaskService
    {
        /// <summary>
        /// Número mínimo de caracteres que tienen que tener las observaciones de una tarea antes
        /// de poder cerrarse.
        /// </summary>
        public const int MinCommentsLengthForFinance = 30;

        /// <summary>Si las observaciones tienen las letras suficientes para poder cerrar la tarea.</summary>
        public static bool AreCommentsSufficient(string comments)
            => !string.IsNullOrWhiteSpace(comments) && comments.Trim().Length >= MinCommentsLengthForFinance;

        /// <summary>
        /// Cierra el trabajo de la tarea y carga al cliente lo que costaron sus piezas.
        /// </summary>
        /// <param name="taskId">Tarea a cerrar.</param>
        /// <param name="userId">Persona que la cierra.</param>
        /// <param name="postToAccounting">Si también se apunta en Contabilidad.</param>
        /// <param name="outcome">Dónde anotar el resultado de apuntarlo en Contabilidad; si es null, no se distingue.</param>
        /// <returns>La cuenta con lo que se le ha cobrado.</returns>
        public static JournalAccount Finalize(long taskId, long userId, bool postToAccounting, JournalPostingOutcome outcome = null)
        {
            JournalTask task = JournalTask.GetById(taskId);
            if (task == null)
                throw new InvalidOperationException(Translator.GetString("The task no longer exists."));
            if (task.IsClosed)
                throw new InvalidOperationException(Translator.GetString("This task is already closed."));
            // Whitespace does not count, because the length is checked after trimming.
            if (!AreCommentsSufficient(task.Comments))
            {
                throw new InvalidOperationException(string.Format(Translator.GetString(
                    "Describe what was done —at least {0} characters— before finishing the task."), MinCommentsLengthForFinance));
            }

            DataProvider db = BusinessDomain.DataAccessProvider;

            JournalAccount account;
            using (DbTransaction transaction = new DbTransaction(db))
            {
                // The account lookup and creation run inside the transaction, so a new account is
                // only saved together with the task closing.
                account = FindOrCreateAccount(task, userId);
                // The total is read from the task's parts at the moment of closing. Parts added
                // later need RefreshAccountTotal.
                account.Total = db.GetJournalTaskPartsTotal(taskId);

                // Sin importe la cuenta queda pagada; con importe se carga al cliente.
                if (account.Total <= 0)
                {
                    account.Status = JournalAccountStatus.IsPaid;
                    account.CommitChanges();
                }
                else
                {
                    // The account is saved before the charge. For a newly created account, this
                    // gives it the state that the posting later relies on.
                    account.CommitChanges();
                    // The client's wallet is credited with the amount owed. Client collections are
                    // later recorded as Negative on the same wallet.
                    ChargeClient(task, account, userId);
                }

                task.Status = JournalTaskStatus.Completed;
                task.CommitChanges();

                transaction.Complete();
            }

            // Nothing is posted for a zero total, since no charge was made.
            if (postToAccounting && account.Total > 0)
            {
                // With no outcome passed in, the posting result goes to a throwaway object, so a
                // failure is not visible to the caller.
                JournalAccountingBridge.TryPost(outcome ?? new JournalPostingOutcome(),
                    () => new JournalPostingService().PostCharge(account, userId));
            }

            return account;
        }

        /// <summary>Encuentra la cuenta aún abierta de la tarea o abre una nueva.</summary>
        private static JournalAccount FindOrCreateAccount(JournalTask task, long userId)
        {
            // Only pending accounts of the task's partner are searched, so a task whose account is
            // already paid gets a new account.
            JournalAccount existing = JournalAccount.GetPendingByPartner(task.PartnerId)
                .FirstOrDefault(account => account.TaskId == task.Id);

            if (existing != null)
                return existing;

            return new JournalAccount
            {
                Name = string.Format("{0} #{1}", Translator.GetString("Task"), task.Id),
                Status = JournalAccountStatus.Waiting,
                FinancialFlow = JournalFinancialFlow.ClientToUser,
                Total = 0,
                TaskId = task.Id,
                PartnerId = task.PartnerId,
                CreatedBy = userId,
                CreatedAt = DateTime.Now
            };
        }

        /// <summary>
        /// Carga al cliente el importe de la cuenta —lo que costaron las piezas— y lo deja en
        /// su saldo. Va con concepto para que quede claro en qué se le gastó el saldo.
        /// </summary>
        private static void ChargeClient(JournalTask task, JournalAccount account, long userId)
        {
            JournalWallet wallet = JournalWallet.EnsureForPartner(task.PartnerId);

            new JournalTransaction
            {
                WalletId = wallet.Id,
                PaymentId = null,
                AmountBase = account.Total,
                Sign = JournalTransactionSign.Positive,
                Note = string.IsNullOrWhiteSpace(task.Name)
                    ? string.Format("{0} #{1}", Translator.GetString("Task"), task.Id)
                    : string.Format("{0} #{1} · {2}", Translator.GetString("Task"), task.Id, task.Name.Trim()),
                CreatedBy = userId,
                CreatedAt = DateTime.Now
            }.CommitChanges();
        }

        /// <summary>
        /// Vuelve a leer el importe de la cuenta con lo que cuestan sus piezas. Su importe se
        /// graba al cerrar, así que si se añade una pieza después hay que releer el total.
        /// </summary>
        public static void RefreshAccountTotal(long accountId)
        {
            JournalAccount account = JournalAccount.GetById(accountId);
            if (account == null || !account.TaskId.HasValue)
                return;

            // Lo ya cobrado no se toca.
            if (account.Status == JournalAccountStatus.IsPaid)
                return;

            decimal total = BusinessDomain.DataAccessProvider.GetJournalTaskPartsTotal(account.TaskId.Value);

            // The comparison goes through AreAmountsEqual instead of ==, so differences it treats
            // as equal do not cause a write.
            if (JournalMath.AreAmountsEqual(total, account.Total))
                return;

            decimal difference = total - account.Total;
            JournalTask task = JournalTask.GetById(account.TaskId.Value);

            using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
            {
                account.Total = total;
                account.CommitChanges();

                // With the task closed, the client was already charged the previous total, so only
                // the difference goes to the wallet.
                if (task != null && task.IsClosed)
                {
                    new JournalTransaction
                    {
                        WalletId = JournalWallet.EnsureForPartner(task.PartnerId).Id,
                        PaymentId = null,
                        AmountBase = Math.Abs(difference),
                        Sign = difference > 0 ? JournalTransactionSign.Positive : JournalTransactionSign.Negative,
                        Note = string.Format("{0} #{1}", Translator.GetString("Task"), task.Id),
                        CreatedBy = account.CreatedBy,
                        CreatedAt = DateTime.Now
                    }.CommitChanges();
                }

                transaction.Complete();
            }
        }

        /// <summary>
        /// Aprueba un cobro pendiente y reevalúa el estado de su cuenta.
        /// </summary>
        public static void ApprovePayment(long paymentId, long userId, bool postToAccounting)
        {
            DataProvider db = BusinessDomain.DataAccessProvider;

            JournalPayment payment = db.GetJournalPaymentById<JournalPayment>(paymentId);
            if (payment == null)
                throw new InvalidOperationException(Translator.GetString("The payment no longer exists."));
            // A payment that is already approved returns without any write or posting, so calling
            // this twice posts only once.
            if (payment.IsApproved)
                return;

            using (DbTransaction transaction = new DbTransaction(db))
            {
                payment.IsApproved = true;
                payment.CommitChanges();

                // Aprobar un cobro puede cubrir el resto de la cuenta, que entonces pasa a “pagado”.
                JournalAccount account = JournalAccount.GetById(payment.AccountId);
                if (account != null)
                {
                    db.GetJournalAccountPaid(account.Id, out decimal _, out decimal approvedPaid, out int approvedCount);

                    // Only approved payments count, so approving this one may be what turns the
                    // account into paid.
                    JournalAccountStatus resolved = JournalMath.EvaluateStatus(account.Status, account.Total, approvedPaid, approvedCount);
                    if (resolved != account.Status)
                    {
                        account.Status = resolved;
                        account.CommitChanges();
                    }
                }

                transaction.Complete();
            }

            if (postToAccounting)
                new JournalPostingService().PostCollection(payment, userId);
        }
    }
}
