using System;
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Journal
{
    /// <summary>
    /// Motor de liquidación y cobro. Reparte el dinero en efectivo que entrega un empleado entre
    /// sus cuentas pendientes (FIFO), lleva el historial por socios y registra los traspasos de
    /// dinero entre monederos.
    /// </summary>
    /// <remarks>
    /// Es la última capa de negocio: usa el modelo (<see cref="JournalWallet"/>,
    /// <see cref="JournalSettlementRun"/>, <see cref="JournalPayment"/>…) y el motor puro
    /// <see cref="JournalMath"/>. La UI sólo le pasa las líneas de billetes que entrega el
    /// empleado y recoge el resultado.
    /// </remarks>
    public static class JournalSettlementService
    {
        /// <summary>Liquida y cobra a un socio las cuentas que tenga abiertas, de la más vieja a la más nueva.</summary>
        /// <param name="partnerId">El socio al que se le cobra.</param>
        /// <param name="lines">El dinero en efectivo que entrega, billete a billete.</param>
        /// <param name="collectingUserId">La persona que cobra y entrega el dinero en caja.</param>
        public static JournalSettlementResult SettlePartner(long partnerId, IList<JournalSettlementLine> lines, long collectingUserId)
        {
            // A partner id of zero or below is rejected before anything is read, because the
            // partner's wallet and pending accounts are looked up by this id.
            if (partnerId <= 0)
                throw new ArgumentException("Hace falta un socio al que cobrarle.", nameof(partnerId));
            if (lines == null || lines.Count == 0)
                throw new ArgumentException("Hace falta al menos una línea de cobro.", nameof(lines));

            foreach (JournalSettlementLine line in lines)
            {
                // Each line is checked on its own, so a single bad line rejects the whole
                // hand-over before any row is written. Currency and payment type default to -1, so
                // a line that never had them set fails here.
                if (line.AmountReal <= 0 || line.CurrencyId <= 0 || line.PaymentTypeId <= 0)
                    throw new ArgumentException("Cada línea de cobro necesita importe, moneda y método de pago.", nameof(lines));
            }

            DataProvider db = BusinessDomain.DataAccessProvider;

            // Un socio con cobros pendientes de aprobar no se liquida todavía: hay que resolverlos antes.
            if (db.HasJournalUnapprovedPayments(partnerId))
                throw new InvalidOperationException("El socio tiene cobros pendientes de aprobar; hay que resolverlos antes de liquidar.");

            // The partner's wallet is ensured before the transaction is opened, so it can exist
            // even when the settlement later fails.
            JournalWallet partnerWallet = JournalWallet.EnsureForPartner(partnerId);
            JournalSettlementRun run = new JournalSettlementRun
            {
                WalletId = partnerWallet.Id,
                Kind = JournalSettlementKind.Client,
                StartedAt = DateTime.Now,
                Status = JournalSettlementStatus.Running,
                UserId = collectingUserId
            };

            JournalSettlementResult result = new JournalSettlementResult();

            using (DbTransaction transaction = new DbTransaction(db))
            {
                // The run row is saved first so that its id exists before any payment is written.
                // If the transaction does not complete, it is left in the Running state.
                run.CommitChanges();
                result.RunId = run.Id;

                // Las cuentas pendientes del socio, de la más vieja a la más nueva (FIFO).
                List<JournalAccount> accounts = new List<JournalAccount>(JournalAccount.GetPendingByPartner(partnerId));
                List<PendingAccount> pending = new List<PendingAccount>();

                foreach (JournalAccount account in accounts)
                {
                    // Only the total paid matters for the FIFO split. The approved total and the
                    // approved count are discarded here, so payments still awaiting approval also
                    // reduce what is left to pay.
                    db.GetJournalAccountPaid(account.Id, out decimal paid, out decimal _, out int _);
                    decimal remaining = JournalMath.Remaining(account.Total, paid);
                    // Accounts that are already fully covered are left out, so the plan never
                    // applies money to them. If no account remains, everything received becomes
                    // excess.
                    if (remaining > 0)
                        pending.Add(new PendingAccount(account.Id, remaining));
                }

                // The plan depends on the order of the pending list, which follows
                // GetPendingByPartner. Applications come back per account, and each carries the
                // rate and coefficient of the line that paid it.
                SettlementPlan plan = JournalMath.DistributeFifo(ToDomainLines(lines), pending);

                result.TotalBaseReceived = plan.TotalBaseReceived;
                result.TotalBaseApplied = plan.TotalBaseApplied;
                result.TotalBaseExcess = plan.TotalBaseExcess;

                // A collecting user id of zero or below means no staff wallet is credited. The
                // partner's balance still goes down, so the money is booked as leaving the partner
                // without entering any staff wallet.
                JournalWallet user = collectingUserId > 0
                    ? JournalWallet.EnsureForUser(collectingUserId)
                    : null;

                // Una entrega a cada cuenta, imputando su pedazo exacto.
                decimal[] spent = new decimal[lines.Count];
                foreach (SettlementApplication application in plan.Applications)
                {
                    // Method, currency, approval and note are taken from the line that paid the
                    // application. The plan spends the lines in order, so it is the first line
                    // whose rate and coefficient match and whose base amount is not spent yet.
                    JournalSettlementLine line = MatchLine(lines, application, spent);

                    JournalPayment payment = new JournalPayment
                    {
                        AccountId = application.AccountId,
                        PaymentTypeId = line.PaymentTypeId,
                        UserId = collectingUserId > 0 ? (long?)collectingUserId : null,
                        PartnerId = partnerId,
                        CurrencyId = line.CurrencyId,
                        SnapshotRate = application.Rate,
                        SnapshotCoefficient = application.Coefficient,
                        AmountReal = application.AmountReal,
                        AmountBase = application.AmountBase,
                        IsApproved = line.IsApproved,
                        Note = line.Note,
                        CreatedBy = collectingUserId,
                        CreatedAt = DateTime.Now
                    };
                    payment.CommitChanges();

                    result.GeneratedPaymentIds.Add(payment.Id);

                    // El cobro sale del saldo del socio y entra en el de la persona que cobra.
                    RecordMovement(partnerWallet.Id, payment.Id, application.AmountBase, JournalTransactionSign.Negative, collectingUserId);
                    if (user != null)
                        RecordMovement(user.Id, payment.Id, application.AmountBase, JournalTransactionSign.Positive, collectingUserId);

                    // The status is refreshed after every application, so an account paid in
                    // several pieces is evaluated again after each one.
                    RefreshAccountStatus(db, application.AccountId, result);
                }

                // Si sobró, se registra en una cuenta propia (sin órdenes asociadas): el saldo a
                // favor del socio queda visible y justificado.
                if (plan.TotalBaseExcess > 0)
                    result.ExcessAccountId = StoreExcess(partnerId, plan, lines, collectingUserId, partnerWallet, user, result);

                // The totals are copied from the result only after the excess has been stored, so
                // the run records what was received, applied and left over in base currency.
                run.Status = JournalSettlementStatus.Completed;
                run.FinishedAt = DateTime.Now;
                run.TotalBaseReceived = result.TotalBaseReceived;
                run.TotalBaseApplied = result.TotalBaseApplied;
                run.TotalBaseExcess = result.TotalBaseExcess;
                run.CommitChanges();

                // Every write above depends on this call. An exception before it leaves the run,
                // the payments and the movements uncommitted.
                transaction.Complete();
            }

            return result;
        }

        /// <summary>
        /// Cobra una cuenta concreta, importe por importe. Es el cobro habitual desde la hoja de
        /// una cuenta: la cuenta ya está elegida, así que no hay reparto entre varias.
        /// </summary>
        /// <param name="accountId">Cuenta que se cobra.</param>
        /// <param name="lines">Los billetes o medios de pago que entrega el cliente.</param>
        /// <param name="collectingUserId">Persona que registra el cobro (entra en su saldo).</param>
        /// <param name="postToAccounting">
        /// Si es true, cada cobro aprobado se apunta además en el diario de pólizas de Warehouse.
        /// La caja siempre queda anotada; la póliza es lo que enseña la contabilidad.
        /// </param>
        public static JournalSettlementResult CollectAccount(long accountId, IList<JournalSettlementLine> lines, long collectingUserId, bool postToAccounting = false)
        {
            if (lines == null || lines.Count == 0)
                throw new ArgumentException("Hace falta al menos una línea de cobro.", nameof(lines));

            foreach (JournalSettlementLine line in lines)
            {
                if (line.AmountReal <= 0 || line.CurrencyId <= 0 || line.PaymentTypeId <= 0)
                    throw new ArgumentException("Cada línea de cobro necesita importe, moneda y método de pago.", nameof(lines));
            }

            DataProvider db = BusinessDomain.DataAccessProvider;

            // The account is read outside the transaction, so the remaining balance check below is
            // not repeated inside it.
            JournalAccount account = JournalAccount.GetById(accountId);
            if (account == null)
                throw new InvalidOperationException("Esa cuenta ya no existe.");

            // Lo que queda por cobrar. No se acepta más: si falta, hay que registrarlo por separado.
            db.GetJournalAccountPaid(accountId, out decimal paid, out decimal _, out int _);
            decimal remaining = JournalMath.Remaining(account.Total, paid);

            // The base amount is computed here and again per line inside the loop, using the same
            // inputs, so the checked total and the stored amounts agree.
            decimal enteredBase = 0;
            foreach (JournalSettlementLine line in lines)
                enteredBase += JournalMath.ComputeAmountBase(line.AmountReal, line.Rate, line.Coefficient);

            // Overpaying a single account is refused outright instead of being kept as excess. For
            // example, with 100.00 remaining, lines worth 60 and 50 in base fail with 110.00
            // against 100.00.
            if (enteredBase > remaining)
                throw new InvalidOperationException(string.Format("No se puede cobrar {0:N2}: a esta cuenta sólo le quedan {1:N2}.", enteredBase, remaining));

            JournalSettlementResult result = new JournalSettlementResult { TotalBaseReceived = enteredBase };

            using (DbTransaction transaction = new DbTransaction(db))
            {
                // An account without a partner only credits the collecting user. Nothing is taken
                // out of any client wallet.
                JournalWallet partner = account.PartnerId.HasValue
                    ? JournalWallet.EnsureForPartner(account.PartnerId.Value)
                    : null;

                JournalWallet user = collectingUserId > 0
                    ? JournalWallet.EnsureForUser(collectingUserId)
                    : null;

                // Un cobro por línea, porque cada medio tiene su propio método, moneda y tasa.
                foreach (JournalSettlementLine line in lines)
                {
                    decimal lineBase = JournalMath.ComputeAmountBase(line.AmountReal, line.Rate, line.Coefficient);

                    JournalPayment payment = new JournalPayment
                    {
                        AccountId = accountId,
                        PaymentTypeId = line.PaymentTypeId,
                        UserId = collectingUserId > 0 ? (long?)collectingUserId : null,
                        PartnerId = account.PartnerId,
                        CurrencyId = line.CurrencyId,
                        SnapshotRate = line.Rate,
                        SnapshotCoefficient = line.Coefficient,
                        AmountReal = line.AmountReal,
                        AmountBase = lineBase,
                        IsApproved = line.IsApproved,
                        Note = line.Note,
                        CreatedBy = collectingUserId,
                        CreatedAt = DateTime.Now
                    };
                    payment.CommitChanges();

                    result.GeneratedPaymentIds.Add(payment.Id);
                    result.TotalBaseApplied += lineBase;

                    // Si la cuenta es de un socio, el dinero sale a cobrar de su saldo.
                    if (partner != null)
                        RecordMovement(partner.Id, payment.Id, lineBase, JournalTransactionSign.Negative, collectingUserId);

                    // Y entra en el de la persona que lo ha registrado, hasta que lo entregue.
                    if (user != null)
                        RecordMovement(user.Id, payment.Id, lineBase, JournalTransactionSign.Positive, collectingUserId);
                }

                // The status is refreshed once after all lines are written, since they all go to
                // the same account.
                RefreshAccountStatus(db, accountId, result);

                transaction.Complete();
            }

            // La caja ya está a salvo en su transacción. La póliza se apunta después.
            if (postToAccounting)
                PostApprovedPayments(result, collectingUserId);

            return result;
        }

        /// <summary>
        /// Apunta en Contabilidad los cobros aprobados generados en el cobro. Cada uno se apunta
        /// por medio de <see cref="JournalAccountingBridge.TryPost"/>.
        /// </summary>
        private static void PostApprovedPayments(JournalSettlementResult result, long userId)
        {
            JournalPostingService posting = new JournalPostingService();

            foreach (long paymentId in result.GeneratedPaymentIds)
            {
                // Each payment is read back by id, so approval is judged by the stored state
                // rather than by the input line.
                JournalPayment payment = BusinessDomain.DataAccessProvider.GetJournalPaymentById<JournalPayment>(paymentId);

                // Los cobros pendientes de aprobar no generan póliza.
                if (payment == null || !payment.IsApproved)
                    continue;

                // TryPost is used per payment, so a failed posting is recorded in result.Posting
                // without stopping the remaining payments from posting.
                JournalAccountingBridge.TryPost(result.Posting, () => posting.PostCollection(payment, userId));
            }
        }

        /// <summary>
        /// Pide que un jefe autorice el traspaso de dinero entre dos monederos.
        /// No mueve nada todavía: el movimiento nace el día que acepta el receptor.
        /// </summary>
        /// <param name="fromUserId">Quien entrega el dinero.</param>
        /// <param name="toUserId">Quien lo recibe.</param>
        /// <param name="amountBase">Importe. Ha de ser mayor que cero.</param>
        /// <param name="authorizedByUserId">Jefe que autoriza la operación.</param>
        /// <param name="requestedByUserId">Quien la pide.</param>
        /// <param name="note">Concepto que aparecerá en ambos movimientos.</param>
        public static JournalWalletTransfer RequestTransfer(long fromUserId, long toUserId, decimal amountBase, long authorizedByUserId, long requestedByUserId, string note = null)
        {
            if (fromUserId <= 0 || toUserId <= 0)
                throw new ArgumentException("Hacen falta las dos personas.", nameof(fromUserId));
            if (fromUserId == toUserId)
                throw new ArgumentException("El origen y el destino no pueden ser la misma persona.", nameof(toUserId));
            if (amountBase <= 0)
                throw new ArgumentException("El importe tiene que ser mayor que cero.", nameof(amountBase));
            if (authorizedByUserId <= 0)
                throw new ArgumentException("Hace falta saber qué jefe lo autoriza.", nameof(authorizedByUserId));

            // El origen no puede entregar lo que no tiene registrado.
            JournalWallet from = JournalWallet.EnsureForUser(fromUserId);
            // The balance is checked at request time and again at acceptance, because the transfer
            // only stores the amount and does not reserve it.
            decimal balance = JournalWallet.GetBalance(from.Id);

            if (amountBase > balance)
                throw new InvalidOperationException(string.Format("No se pueden traspasar {0:N2}: esta persona sólo tiene registrados {1:N2}.", amountBase, balance));

            // Only a pending record is created here. No wallet movement exists until
            // AcceptTransfer runs.
            JournalWalletTransfer transfer = new JournalWalletTransfer
            {
                FromUserId = fromUserId,
                ToUserId = toUserId,
                AmountBase = amountBase,
                AuthorizedByUserId = authorizedByUserId,
                RequestedBy = requestedByUserId,
                RequestedAt = DateTime.Now,
                Status = JournalWalletTransferStatus.Pending,
                Note = string.IsNullOrWhiteSpace(note) ? string.Empty : note.Trim()
            };

            return transfer.CommitChanges();
        }

        /// <summary>
        /// Acepta un traspaso pendiente. La aceptación es la firma de la persona que recibe:
        /// sin ella el dinero no se mueve, porque el origen del que se saca es su monedero.
        /// </summary>
        /// <param name="transferId">Traspaso a aceptar.</param>
        /// <param name="acceptingUserId">Persona que lo acepta; ha de ser quien lo recibe.</param>
        public static void AcceptTransfer(long transferId, long acceptingUserId)
        {
            JournalWalletTransfer transfer = JournalWalletTransfer.GetById(transferId);
            if (transfer == null)
                throw new ArgumentException("Ese traspaso ya no existe.", nameof(transferId));
            if (transfer.Status != JournalWalletTransferStatus.Pending)
                throw new InvalidOperationException("Ese traspaso ya estaba resuelto.");
            // Only the receiving user can accept. The authorizing boss is recorded but cannot
            // accept on the receiver's behalf.
            if (transfer.ToUserId != acceptingUserId)
                throw new InvalidOperationException("Sólo puede aceptarlo quien recibe el dinero.");

            DataProvider db = BusinessDomain.DataAccessProvider;

            // Both wallets are ensured outside the transaction, so they may be created even if the
            // balance check then fails.
            JournalWallet from = JournalWallet.EnsureForUser(transfer.FromUserId);
            JournalWallet to = JournalWallet.EnsureForUser(transfer.ToUserId);

            // Ha podido cambiar el saldo entre la solicitud y la aceptación: se vuelve a comprobar.
            decimal balance = JournalWallet.GetBalance(from.Id);

            // The balance is read before the transaction opens, so two acceptances running at once
            // could each pass this check.
            if (transfer.AmountBase > balance)
                throw new InvalidOperationException(string.Format("Ya no se pueden traspasar {0:N2}: esa persona sólo tiene registrados {1:N2}.", transfer.AmountBase, balance));

            // The stored note is empty when none was given at request time, so a translated
            // default takes its place.
            string note = string.IsNullOrWhiteSpace(transfer.Note) ? Translator.GetString("Transfer between staff") : transfer.Note;

            using (DbTransaction transaction = new DbTransaction(db))
            {
                // Sale de quien lo entrega...
                new JournalTransaction
                {
                    // Neither movement has a PaymentId; a transfer is linked only through its note
                    // and the authorizing user.
                    WalletId = from.Id,
                    AmountBase = transfer.AmountBase,
                    Sign = JournalTransactionSign.Negative,
                    Note = note,
                    AuthorizedByUserId = transfer.AuthorizedByUserId,
                    CreatedBy = acceptingUserId,
                    CreatedAt = DateTime.Now
                }.CommitChanges();

                // ...y entra en el de quien lo recibe. La suma de los dos monederos no cambia:
                // sólo se mueve de sitio, que es lo que tiene que pasar en un traspaso.
                new JournalTransaction
                {
                    WalletId = to.Id,
                    AmountBase = transfer.AmountBase,
                    Sign = JournalTransactionSign.Positive,
                    Note = note,
                    AuthorizedByUserId = transfer.AuthorizedByUserId,
                    CreatedBy = acceptingUserId,
                    CreatedAt = DateTime.Now
                }.CommitChanges();

                // The status is saved inside the same transaction as the two movements, so a
                // completed transfer always has both of them.
                transfer.Status = JournalWalletTransferStatus.Accepted;
                transfer.RespondedAt = DateTime.Now;
                transfer.CommitChanges();

                transaction.Complete();
            }
        }

        /// <summary>Rechaza un traspaso pendiente. No mueve dinero: el monedero queda como estaba.</summary>
        /// <param name="transferId">Traspaso a rechazar.</param>
        /// <param name="rejectingUserId">Persona que lo rechaza; ha de ser quien lo recibe.</param>
        public static void RejectTransfer(long transferId, long rejectingUserId)
        {
            JournalWalletTransfer transfer = JournalWalletTransfer.GetById(transferId);
            if (transfer == null)
                throw new ArgumentException("Ese traspaso ya no existe.", nameof(transferId));
            if (transfer.Status != JournalWalletTransferStatus.Pending)
                throw new InvalidOperationException("Ese traspaso ya estaba resuelto.");
            if (transfer.ToUserId != rejectingUserId)
                throw new InvalidOperationException("Sólo puede rechazarlo quien iba a recibir el dinero.");

            // Rejecting writes no movement, so nothing is there to undo.
            transfer.Status = JournalWalletTransferStatus.Rejected;
            transfer.RespondedAt = DateTime.Now;
            transfer.CommitChanges();
        }

        /// <summary>
        /// Liquida lo que un empleado ha cobrado y no ha entregado: el dinero sale del monedero
        /// del cobrador y entra en el del negocio.
        /// </summary>
        public static JournalSettlementResult SettleUser(long userId, IList<JournalSettlementLine> lines, long recordedByUserId, bool postToAccounting = false)
        {
            if (userId <= 0)
                throw new ArgumentException("Hace falta saber quién entrega.", nameof(userId));
            if (lines == null || lines.Count == 0)
                throw new ArgumentException("Hace falta al menos una línea de entrega.", nameof(lines));

            foreach (JournalSettlementLine line in lines)
            {
                if (line.AmountReal <= 0 || line.CurrencyId <= 0 || line.PaymentTypeId <= 0)
                    throw new ArgumentException("Cada línea de entrega necesita importe, moneda y método de pago.", nameof(lines));
            }

            DataProvider db = BusinessDomain.DataAccessProvider;

            JournalWallet cashier = JournalWallet.EnsureForUser(userId);
            JournalWallet business = JournalWallet.EnsureForBusiness();

            // No se puede entregar lo que no tiene registrado.
            decimal balance = JournalWallet.GetBalance(cashier.Id);
            // Every line is converted with its own rate and coefficient before the total is
            // compared with the wallet balance in base currency.
            decimal enteredBase = 0;
            foreach (JournalSettlementLine line in lines)
                enteredBase += JournalMath.ComputeAmountBase(line.AmountReal, line.Rate, line.Coefficient);

            if (enteredBase > balance)
                throw new InvalidOperationException(string.Format("No se puede entregar {0:N2}: esta persona sólo tiene registrados {1:N2}.", enteredBase, balance));

            JournalSettlementRun run = new JournalSettlementRun
            {
                WalletId = cashier.Id,
                Kind = JournalSettlementKind.User,
                StartedAt = DateTime.Now,
                Status = JournalSettlementStatus.Running,
                UserId = recordedByUserId
            };

            JournalSettlementResult result = new JournalSettlementResult();

            using (DbTransaction transaction = new DbTransaction(db))
            {
                run.CommitChanges();
                result.RunId = run.Id;

                // La entrega se anota como una cuenta más (cuenta de caja).
                JournalAccount handover = new JournalAccount
                {
                    Name = string.Format("{0} {1:yyyy-MM-dd HH:mm}", Translator.GetString("Hand-over"), DateTime.Now),
                    Status = JournalAccountStatus.IsPaid,
                    FinancialFlow = JournalFinancialFlow.UserToBusiness,
                    Total = 0,
                    CreatedBy = recordedByUserId,
                    CreatedAt = DateTime.Now
                };
                handover.CommitChanges();
                result.SettledAccountIds.Add(handover.Id);

                foreach (JournalSettlementLine line in lines)
                {
                    decimal lineBase = JournalMath.ComputeAmountBase(line.AmountReal, line.Rate, line.Coefficient);

                    JournalPayment payment = new JournalPayment
                    {
                        AccountId = handover.Id,
                        PaymentTypeId = line.PaymentTypeId,
                        UserId = userId,
                        CurrencyId = line.CurrencyId,
                        SnapshotRate = line.Rate,
                        SnapshotCoefficient = line.Coefficient,
                        AmountReal = line.AmountReal,
                        AmountBase = lineBase,
                        IsApproved = true,
                        Note = line.Note,
                        CreatedBy = recordedByUserId,
                        CreatedAt = DateTime.Now
                    };
                    payment.CommitChanges();

                    result.GeneratedPaymentIds.Add(payment.Id);

                    // Each line moves the same base amount out of the cashier's wallet and into
                    // the business wallet, so the sum of the two is unchanged.
                    RecordMovement(cashier.Id, payment.Id, lineBase, JournalTransactionSign.Negative, recordedByUserId);
                    RecordMovement(business.Id, payment.Id, lineBase, JournalTransactionSign.Positive, recordedByUserId);
                }

                result.TotalBaseReceived = enteredBase;
                result.TotalBaseApplied = enteredBase;

                run.Status = JournalSettlementStatus.Completed;
                run.FinishedAt = DateTime.Now;
                run.TotalBaseReceived = enteredBase;
                run.TotalBaseApplied = enteredBase;
                run.CommitChanges();

                // Marcar como entregadas las cobranzas que quedan cubiertas por lo entregado, de la
                // más vieja a la más nueva.
                db.AssignJournalHandover(CollectionsCoveredBy(db, cashier.Id, enteredBase), run.Id);

                transaction.Complete();
            }

            // El dinero ya está en su sitio. La póliza se apunta después.
            if (postToAccounting)
            {
                // run.Id and its totals were set before the commit, so posting works from the run
                // as it was saved.
                JournalAccountingBridge.TryPost(result.Posting,
                    () => new JournalPostingService().PostUserSettlement(run, recordedByUserId));
            }

            return result;
        }

        /// <summary>
        /// Qué cobranzas quedan cubiertas por una entrega, en el orden FIFO y sin partirlas.
        /// Decidirlo aquí, antes de apuntar nada, es lo que permite que el marcado se haga
        /// dentro de la misma transacción que el resto de la liquidación.
        /// </summary>
        internal static List<long> CollectionsCoveredBy(DataProvider provider, long walletId, decimal delivered)
        {
            List<long> covered = new List<long>();

            decimal remaining = delivered;
            foreach (ObjectsContainer<long, decimal> collection in provider.GetJournalUnhandedCollections(walletId))
            {
                // A collection is only covered whole, with a tolerance of 0.01. The loop stops at
                // the first one that does not fit, even if later, smaller ones would fit. For
                // example, with 50 delivered and collections of 30, 30 and 10, only the first is
                // covered.
                if (collection.Value2 > remaining + 0.01m)
                    break;

                covered.Add(collection.Value1);
                remaining -= collection.Value2;
            }

            return covered;
        }

        /// <summary>
        /// La línea de billetes que pagó la aplicación: la primera con su tasa y coeficiente cuyo
        /// importe base aún no se ha gastado del todo (lo gastado se lleva en <paramref name="spent"/>);
        /// si no coincide con ninguna, la primera.
        /// </summary>
        private static JournalSettlementLine MatchLine(IList<JournalSettlementLine> lines, SettlementApplication application, decimal[] spent)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                JournalSettlementLine line = lines[i];
                if (line.Rate == application.Rate && line.Coefficient == application.Coefficient
                    && spent[i] < JournalMath.ComputeAmountBase(line.AmountReal, line.Rate, line.Coefficient))
                {
                    spent[i] += application.AmountBase;
                    return line;
                }
            }

            // When no line matches, the first line is used as the fallback, so its method and
            // currency are applied.
            return lines[0];
        }

        private static void RecordMovement(long walletId, long paymentId, decimal amountBase, JournalTransactionSign sign, long userId)
        {
            new JournalTransaction
            {
                // The amount is always stored as a positive number, and the direction is carried
                // only by the sign.
                WalletId = walletId,
                PaymentId = paymentId,
                AmountBase = amountBase,
                Sign = sign,
                CreatedBy = userId,
                CreatedAt = DateTime.Now
            }.CommitChanges();
        }

        /// <summary>
        /// Recalcula el estado de la cuenta a partir de los cobros aprobados y lo anota en el
        /// resultado. Sólo la cuenta a la que se ha imputado cambia su estado.
        /// </summary>
        private static void RefreshAccountStatus(DataProvider provider, long accountId, JournalSettlementResult result)
        {
            JournalAccount account = JournalAccount.GetById(accountId);
            if (account == null)
                return;

            // Only approved payments count toward the status, so an account paid with unapproved
            // payments stays partially settled.
            provider.GetJournalAccountPaid(accountId, out decimal _, out decimal approvedPaid, out int approvedCount);

            JournalAccountStatus resolved = JournalMath.EvaluateStatus(account.Status, account.Total, approvedPaid, approvedCount);

            if (resolved != account.Status)
            {
                account.Status = resolved;
                account.CommitChanges();
            }

            // Every account touched lands in exactly one of the two lists. In SettlePartner the
            // same account can be added more than once if several applications hit it.
            if (resolved == JournalAccountStatus.IsPaid)
                result.SettledAccountIds.Add(accountId);
            else
                result.PartiallySettledAccountIds.Add(accountId);
        }

        /// <summary>Guarda el exceso del reparto como una cuenta propia del socio, con su cobro contra él.</summary>
        private static long StoreExcess(long partnerId, SettlementPlan plan, IList<JournalSettlementLine> lines, long userId, JournalWallet partnerWallet, JournalWallet userWallet, JournalSettlementResult result)
        {
            // The excess account has a total of 0, but it gets a payment, so the partner's surplus
            // shows as money received with nothing owed.
            JournalAccount excessAccount = new JournalAccount
            {
                Name = string.Format("{0} {1:yyyy-MM-dd HH:mm}", Translator.GetString("Settlement excess"), DateTime.Now),

                Status = JournalAccountStatus.Waiting,
                FinancialFlow = JournalFinancialFlow.ClientToUser,
                Total = 0,
                PartnerId = partnerId,
                CreatedBy = userId,
                CreatedAt = DateTime.Now
            };
            excessAccount.CommitChanges();

            // Importe real en la moneda del primer billete.
            JournalSettlementLine first = lines[0];
            // The excess real amount comes from the plan, but it is stored against the currency,
            // rate and method of the first line, whatever lines produced it.
            decimal excessReal = plan.TotalRealExcess;

            JournalPayment excessPayment = new JournalPayment
            {
                AccountId = excessAccount.Id,
                PaymentTypeId = first.PaymentTypeId,
                UserId = userId > 0 ? (long?)userId : null,
                PartnerId = partnerId,
                CurrencyId = first.CurrencyId,
                SnapshotRate = first.Rate,
                SnapshotCoefficient = first.Coefficient,
                AmountReal = excessReal,
                AmountBase = plan.TotalBaseExcess,
                IsApproved = first.IsApproved,
                Note = Translator.GetString("Settlement excess"),
                CreatedBy = userId,
                CreatedAt = DateTime.Now
            };
            excessPayment.CommitChanges();

            result.GeneratedPaymentIds.Add(excessPayment.Id);

            // Like the applications, the excess lowers the partner wallet and raises the
            // collector's wallet, so balances add up to the full amount received.
            RecordMovement(partnerWallet.Id, excessPayment.Id, plan.TotalBaseExcess, JournalTransactionSign.Negative, userId);

            if (userWallet != null)
                RecordMovement(userWallet.Id, excessPayment.Id, plan.TotalBaseExcess, JournalTransactionSign.Positive, userId);

            return excessAccount.Id;
        }

        /// <summary>Pasa las líneas de la capa de datos/persistencia a las del motor puro.</summary>
        private static IEnumerable<SettlementLine> ToDomainLines(IList<JournalSettlementLine> lines)
        {
            foreach (JournalSettlementLine line in lines)
            {
                // Only amount, rate and coefficient go to the pure engine. Currency, method and
                // approval are matched back later by MatchLine.
                yield return new SettlementLine
                {
                    AmountReal = line.AmountReal,
                    Rate = line.Rate,
                    Coefficient = line.Coefficient
                };
            }
        }
    }

    /// <summary>Un billete o medio de pago concreto que entrega el empleado.</summary>
    public sealed class JournalSettlementLine
    {
        public decimal AmountReal { get; set; }

        /// <summary>
        /// -1 marks a value that was not set, and the settlement entry points reject it.
        /// </summary>
        public long CurrencyId { get; set; } = -1;

        public long PaymentTypeId { get; set; } = -1;

        /// <summary>Tasa de cambio de la moneda; si falta, el cambio es uno a uno.</summary>
        public decimal Rate { get; set; } = 1;

        /// <summary>Coeficiente del cobro; si falta, cuenta por uno.</summary>
        public decimal Coefficient { get; set; } = 1;

        /// <summary>Lo aprueba enseguida o queda pendiente de que lo revise su jefe.</summary>
        public bool IsApproved { get; set; }

        public string Note { get; set; } = string.Empty;
    }
}
