using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Each business partner's own debtor or creditor account, when a partner class
    /// holds more than one.
    ///
    /// Accounts are kept per *partner class*, not per partner. A group of partners may
    /// map the class account to another account, and a partner pinned to an economic
    /// actor may post to that actor's sub-account of the class account.
    ///
    /// Loaded once per report run. When the tables are empty the partner's class
    /// account is used unchanged, so existing books read exactly as before.
    /// </summary>
    public sealed class PartnerClassAccounts
    {
        /// <summary>
        /// This is set only when actor sub-accounts exist, or by WithActors. Otherwise it keeps its
        /// default, which is what ResolveByActor passes on.
        /// </summary>
        ChartEdition edition;

        /// <summary>partner group id -> (rule account id -> mapped account id)</summary>
        readonly Dictionary<long, Dictionary<long, long>> byGroup =
            new Dictionary<long, Dictionary<long, long>>();

        /// <summary>partner id -> partner group id, batched once.</summary>
        readonly Dictionary<long, long> groupOfPartner = new Dictionary<long, long>();

        /// <summary>partner id -> the actor kind it is pinned to (an
        /// <see cref="EconomicActor"/> rung). Unlisted partners read as undetermined
        /// and keep their own account.</summary>
        readonly Dictionary<long, int> actorOfPartner = new Dictionary<long, int>();

        /// <summary>parent account id -> (sub-account code -> account id) — the
        /// accounts created once per economic actor, nested under a parent account.</summary>
        readonly Dictionary<long, Dictionary<string, long>> subaccountsOf =
            new Dictionary<long, Dictionary<string, long>>();

        public bool IsEmpty => byGroup.Count == 0 && subaccountsOf.Count == 0;

        /// <summary>How many actor sub-accounts this chart carries — the figure an
        /// operator checks after creating them, and the test that they were.</summary>
        public int ActorSubaccountCount => subaccountsOf.Sum(pair => pair.Value.Count);

        /// <summary>How many group mappings are held.</summary>
        public int Count => byGroup.Sum(pair => pair.Value.Count);

        public static PartnerClassAccounts Load()
        {
            var dataAccessProvider = BusinessDomain.DataAccessProvider;
            var accounts = new PartnerClassAccounts();

            foreach (var pca in dataAccessProvider.GetPartnerClassAccounts())
            {
                // Rows with a non-positive id on any side are dropped, so a half-filled mapping
                // row never redirects a posting to account zero.
                if (pca.GroupId <= 0 || pca.FromAccountId <= 0 || pca.ToAccountId <= 0) continue;
                if (!accounts.byGroup.TryGetValue(pca.GroupId, out var mapping))
                    accounts.byGroup[pca.GroupId] = mapping = new Dictionary<long, long>();
                // When the same group maps one account twice, the later row wins.
                mapping[pca.FromAccountId] = pca.ToAccountId;
            }

            // Partner groups are fetched only when some mapping exists, which saves the query on
            // installations without mappings.
            if (accounts.byGroup.Count > 0)
                foreach (var gr in dataAccessProvider.GetPartnerGroupIds())
                    accounts.groupOfPartner[gr.Value1] = gr.Value2;

            foreach (var row in dataAccessProvider.GetActorSubaccounts())
                accounts.AddSubaccount(row.Value1, row.Value2, row.Value3);

            // Actor links and the policy edition are needed only to choose a sub-account, so both
            // are skipped when none exist.
            if (accounts.subaccountsOf.Count > 0)
            {
                foreach (var link in dataAccessProvider.GetPartnerEconomicActors())
                    accounts.actorOfPartner[link.Value1] = (int)link.Value2;

                accounts.edition = AccountingPolicy.LoadSafe().Chart;
            }

            return accounts;
        }

        /// <summary>Record one actor's child of a parent account, keyed by its code.
        /// Kept apart from <see cref="byGroup"/>: <c>byGroup</c> asks which account a
        /// GROUP names, and this asks which account the ACTOR moved.</summary>
        void AddSubaccount(long parentId, string code, long accountId)
        {
            // An empty code cannot carry the four-character key, so the row is ignored rather than
            // stored under an empty key.
            if (parentId <= 0 || accountId <= 0 || string.IsNullOrEmpty(code)) return;

            // The key is the four characters after the last dot of the account code.
            // Anything else is not this table's shape.
            var dot = code.LastIndexOf('.');
            // For example, "1350.0010" yields the key "0010", while "1350.001" or "1350" is
            // skipped.
            if (dot < 0 || code.Length - dot - 1 != 4) return;

            if (!subaccountsOf.TryGetValue(parentId, out var byKey))
                subaccountsOf[parentId] = byKey = new Dictionary<string, long>();

            byKey[code.Substring(dot + 1)] = accountId;
        }

        /// <summary>Read the mapping, degrading to none.
        ///
        /// This is read by every report at open. It must never be a reason a report
        /// fails to open: an installation without the tables reads exactly as it did
        /// before.</summary>
        public static PartnerClassAccounts LoadSafe()
        {
            try { return Load(); }
            catch { return new PartnerClassAccounts(); }
        }

        /// <summary>The account to use for a partner whose class holds
        /// <paramref name="ruleAccountId"/>.
        ///
        /// The partner's GROUP mapping decides first; failing that, its ECONOMIC ACTOR
        /// picks its sub-account. A partner with neither keeps its class account
        /// unchanged.</summary>
        public long Resolve(long partnerId, long ruleAccountId)
        {
            // A document without a partner always keeps its class account.
            if (partnerId <= 0) return ruleAccountId;

            var byGroup = ResolveByGroup(partnerId, ruleAccountId);
            // A group mapping that points back to the rule account itself counts as no mapping, so
            // the actor rule still gets its turn.
            return byGroup != ruleAccountId ? byGroup : ResolveByActor(partnerId, ruleAccountId);
        }

        long ResolveByGroup(long partnerId, long ruleAccountId)
        {
            if (byGroup.Count == 0) return ruleAccountId;
            if (!groupOfPartner.TryGetValue(partnerId, out long groupId)) return ruleAccountId;
            if (!byGroup.TryGetValue(groupId, out var mapping)) return ruleAccountId;
            return mapping.TryGetValue(ruleAccountId, out long accountId) ? accountId : ruleAccountId;
        }

        long ResolveByActor(long partnerId, long ruleAccountId)
        {
            if (!actorOfPartner.TryGetValue(partnerId, out int kind)) return ruleAccountId;
            // Only parent accounts that carry actor children are redirected. Every other class
            // account stays as it is, even for a pinned partner.
            if (!subaccountsOf.TryGetValue(ruleAccountId, out var byCode)) return ruleAccountId;

            // Which account the actor belongs on, read from the same `EconomicActors`
            // class the previewer decomposes by — not from a second list here. An
            // actor the rating cannot reach has no account, and keeps its own.
            var key = EconomicActors.SubaccountCode(EconomicActors.Parse(kind), edition);
            // An empty code from SubaccountCode means the actor has no sub-account in this
            // edition.
            return key.Length > 0 && byCode.TryGetValue(key, out long accountId)
                ? accountId
                : ruleAccountId;
        }

        /// <summary>The same resolution, but over a chart the caller has ALREADY HELD OPEN —
        /// a transaction not yet committed, so <see cref="Load"/> would read the previous
        /// chart. The actors are resolved through the chart given here.</summary>
        public PartnerClassAccounts WithActors(
            IEnumerable<(long partnerId, int kind)> actors,
            IEnumerable<(long parentId, string code, long accountId)> subaccounts,
            ChartEdition chart = ChartEdition.Res494)
        {
            // This merges into the instance and returns it, overwriting any actor or sub-account
            // already loaded for the same ids.
            foreach (var (partnerId, kind) in actors ?? Enumerable.Empty<(long, int)>())
                actorOfPartner[partnerId] = kind;

            foreach (var (parentId, code, accountId) in subaccounts ?? Enumerable.Empty<(long, string, long)>())
                AddSubaccount(parentId, "x." + code, accountId);

            // This replaces the edition Load read from the policy, even when that edition was
            // already set.
            edition = chart;
            return this;
        }

        /// <summary>Build from rows already read — the batched reports read the mapping
        /// ONCE for the whole run rather than per row, which at register scale is a
        /// query per line. Empty input leaves every partner to resolve to itself.</summary>
        public static PartnerClassAccounts For(
            IEnumerable<(long groupId, long fromAccountId, long toAccountId)> rows,
            IEnumerable<(long partnerId, long groupId)> partners)
        {
            var accounts = new PartnerClassAccounts();

            // Unlike Load, non-positive ids are not filtered here, so the caller's rows are taken
            // as given.
            foreach (var (groupId, fromAccountId, toAccountId) in rows ?? Enumerable.Empty<(long, long, long)>())
            {
                if (!accounts.byGroup.TryGetValue(groupId, out var mapping))
                    accounts.byGroup[groupId] = mapping = new Dictionary<long, long>();
                mapping[fromAccountId] = toAccountId;
            }

            foreach (var (partnerId, groupId) in partners ?? Enumerable.Empty<(long, long)>())
                accounts.groupOfPartner[partnerId] = groupId;

            return accounts;
        }
    }
}
