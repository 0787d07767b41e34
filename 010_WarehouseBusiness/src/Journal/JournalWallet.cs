/*
 * Maps one wallet row owned by a user, a partner or neither, and goes to the provider for lookups,
 * saves and balances. The Ensure methods are declared to return a non-nullable wallet for the
 * given owner, while GetById may return null.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Internal wallet of a user, a partner, or the business (neither user nor partner).
    public class JournalWallet
    {
        private long id = -1;

        [DbColumn(DataField.cuentabilletera__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentabilletera__usuario_id)]
        public long? UserId { get; set; }

        [DbColumn(DataField.cuentabilletera__clienteproveedor_id)]
        public long? PartnerId { get; set; }

        /// <summary>
        /// Null until a date is set.
        /// </summary>
        [DbColumn(DataField.cuentabilletera__lastzerobalancedate)]
        public DateTime? LastZeroBalanceDate { get; set; }

        /// <summary>
        /// True only when both UserId and PartnerId are null; setting either one makes it false.
        /// </summary>
        public bool IsBusinessWallet => UserId is null && PartnerId is null;

        public JournalWallet CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalWallet(this);
            return this;
        }

        public static JournalWallet? GetById(long walletId) =>
            BusinessDomain.DataAccessProvider.GetJournalWalletById<JournalWallet>(walletId);

        public static JournalWallet EnsureForPartner(long partnerId) =>
            BusinessDomain.DataAccessProvider.EnsureJournalPartnerWallet<JournalWallet>(partnerId);

        public static JournalWallet EnsureForUser(long userId) =>
            BusinessDomain.DataAccessProvider.EnsureJournalUserWallet<JournalWallet>(userId);

        public static JournalWallet EnsureForBusiness() =>
            BusinessDomain.DataAccessProvider.EnsureJournalBusinessWallet<JournalWallet>();

        /// <summary>
        /// The balance is read from the provider by wallet id; this class does not sum
        /// JournalTransaction objects itself.
        /// </summary>
        public static decimal GetBalance(long walletId) =>
            BusinessDomain.DataAccessProvider.GetJournalWalletBalance(walletId);

        /// <summary>
        /// Takes a user id rather than a wallet id, so the caller does not need to look up the
        /// wallet first.
        /// </summary>
        public static decimal GetUserBalance(long userId) =>
            BusinessDomain.DataAccessProvider.GetJournalUserWalletBalance(userId);
    }
}
