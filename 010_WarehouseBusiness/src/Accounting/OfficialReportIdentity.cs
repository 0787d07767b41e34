namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// The entity identification that goes on the official financial statements — the
    /// identity of the company the formats are printed under.
    ///
    /// These are not numbers an accountant computes. They are facts about the legal
    /// entity and its signatories, assigned by the institutions that issue them.
    ///
    /// It is kept apart from <see cref="AccountingPolicy"/> because those are decisions
    /// about how the titular computes a figure, and these are data about who she is.
    ///
    /// Held in `ConfigEntry` like the policy. Every field is optional: a title printed
    /// against a blank entity code is not a wrong figure, it is an unfinished one, and
    /// the UI says so rather than refusing to render.
    /// </summary>
    public sealed class OfficialReportIdentity
    {
        /// <summary>Three blocks of a template line must fit, so nothing runs long enough
        /// to displace a neighbour. The official codes are shorter than this; a value
        /// typed by hand is not obliged to be.
        ///
        /// Anything longer is cut rather than refused, because the point is a printed
        /// page that cannot break.</summary>
        public const int MaxLength = 50;

        /// <summary>True when there is anything to print. A report with no entity header
        /// still produces correct figures, so this is information for the operator, not
        /// a precondition for printing.</summary>
        public bool HasEntityData
        {
            get
            {
                return !string.IsNullOrWhiteSpace(EntityCode)
                    || !string.IsNullOrWhiteSpace(Reeup)
                    || !string.IsNullOrWhiteSpace(NaeDivision)
                    || !string.IsNullOrWhiteSpace(NaeClass)
                    || !string.IsNullOrWhiteSpace(DpaProvince)
                    || !string.IsNullOrWhiteSpace(DpaMunicipality)
                    || !string.IsNullOrWhiteSpace(Org)
                    || !string.IsNullOrWhiteSpace(Sub);
            }
        }

        /// <summary>
        /// Each key names one ConfigEntry row. Renaming one orphans the value already saved under
        /// the old name, and the field then reads back blank.
        /// </summary>
        const string KeyEntityCode     = "OfficialEntityCode";
        const string KeyReeup          = "OfficialReeup";
        const string KeyNaeDivision    = "OfficialNaeDivision";
        const string KeyNaeClass       = "OfficialNaeClass";
        const string KeyDpaProvince    = "OfficialDpaProvince";
        const string KeyDpaMunicipality = "OfficialDpaMunicipality";
        const string KeyOrg            = "OfficialOrg";
        const string KeySub            = "OfficialSub";
        const string KeyUnit           = "OfficialUnitOfMeasure";
        const string KeyBankBranch     = "OfficialBankBranch";
        const string KeyPreparedName   = "SignatoryPreparedName";
        const string KeyPreparedTitle  = "SignatoryPreparedTitle";
        const string KeyReviewedName   = "SignatoryReviewedName";
        const string KeyReviewedTitle  = "SignatoryReviewedTitle";
        const string KeyApprovedName   = "SignatoryApprovedName";
        const string KeyApprovedTitle  = "SignatoryApprovedTitle";

        /// <summary>
        /// Every field is read independently. A key that was never saved reads as an empty string,
        /// never null, so a partly entered identity loads as partly blank.
        /// </summary>
        public static OfficialReportIdentity Load()
        {
            return new OfficialReportIdentity
            {
                EntityCode       = Read(KeyEntityCode),
                Reeup            = Read(KeyReeup),
                NaeDivision      = Read(KeyNaeDivision),
                NaeClass         = Read(KeyNaeClass),
                DpaProvince      = Read(KeyDpaProvince),
                DpaMunicipality  = Read(KeyDpaMunicipality),
                Org              = Read(KeyOrg),
                Sub              = Read(KeySub),
                UnitOfMeasure    = Read(KeyUnit),
                BankBranch       = Read(KeyBankBranch),
                PreparedBy       = new Signatory { Name = Read(KeyPreparedName), Title = Read(KeyPreparedTitle) },
                ReviewedBy       = new Signatory { Name = Read(KeyReviewedName), Title = Read(KeyReviewedTitle) },
                ApprovedBy       = new Signatory { Name = Read(KeyApprovedName), Title = Read(KeyApprovedTitle) },
            };
        }

        /// <summary>The identity is read by every report screen, at every open. It must
        /// never be a reason a screen fails to open: an untaken screen is worse than one
        /// that prints without a header, which the operator is then told to fix.
        ///
        /// Falling back to an identity of blanks is deliberate and NOT defaulting to a
        /// made-up value — an empty `Org` is the truth before any data is entered.</summary>
        public static OfficialReportIdentity LoadSafe()
        {
            // The bare catch also swallows a failure partway through, so the caller gets all
            // blanks rather than a mix of read and unread fields.
            try { return Load(); }
            catch { return new OfficialReportIdentity(); }
        }

        /// <summary>
        /// Every field is written on each save, blanks included, so clearing a field in the UI
        /// overwrites the stored value instead of leaving the old one.
        /// </summary>
        public void Save()
        {
            Write(KeyEntityCode, EntityCode);
            Write(KeyReeup, Reeup);
            Write(KeyNaeDivision, NaeDivision);
            Write(KeyNaeClass, NaeClass);
            Write(KeyDpaProvince, DpaProvince);
            Write(KeyDpaMunicipality, DpaMunicipality);
            Write(KeyOrg, Org);
            Write(KeySub, Sub);
            Write(KeyUnit, UnitOfMeasure);
            Write(KeyBankBranch, BankBranch);
            // A null signatory is saved as an empty name and title, because Fit turns null into an
            // empty string.
            Write(KeyPreparedName, PreparedBy?.Name);
            Write(KeyPreparedTitle, PreparedBy?.Title);
            Write(KeyReviewedName, ReviewedBy?.Name);
            Write(KeyReviewedTitle, ReviewedBy?.Title);
            Write(KeyApprovedName, ApprovedBy?.Name);
            Write(KeyApprovedTitle, ApprovedBy?.Title);
        }

        /// <summary>Cut to <see cref="MaxLength"/>, so no block the caller prints can be
        /// longer than the next one's box. Deliberately NOT padded to it: the codes must
        /// read as themselves, printed run together.</summary>
        public static string Fit(string value)
        {
            // Trimming comes before measuring, so surrounding spaces never count against
            // MaxLength. For example, "  AB  " is stored as "AB".
            value = (value ?? string.Empty).Trim();
            return value.Length <= MaxLength ? value : value.Substring(0, MaxLength);
        }

        static string Read(string key)
        {
            // The -1L scope is the same one Write uses. Reading and writing under different scopes
            // would never meet.
            return Entities.ConfigEntry.GetByName(key, -1L)?.Value ?? string.Empty;
        }

        static void Write(string key, string value)
        {
            Entities.ConfigEntry.SaveValue(key, Fit(value), -1L);
        }

        public sealed class Signatory
        {
            public string Name { get; set; } = string.Empty;
            public string Title { get; set; } = string.Empty;

            /// <summary>
            /// A signatory with only a title, or only a name, is not empty.
            /// </summary>
            public bool IsEmpty => string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Title);
        }

        // ---- Entity data -------------------------------------------------------

        /// <summary>The entity code assigned to the company.</summary>
        public string EntityCode { get; set; } = string.Empty;

        /// <summary>REEUP — the national registry of economic units.</summary>
        public string Reeup { get; set; } = string.Empty;

        /// <summary>National Classification of Economic Activities.</summary>
        public string NaeDivision { get; set; } = string.Empty;
        public string NaeClass { get; set; } = string.Empty;

        /// <summary>Geographic division of the territory.</summary>
        public string DpaProvince { get; set; } = string.Empty;
        public string DpaMunicipality { get; set; } = string.Empty;

        /// <summary>Budgetary classification of the entity.</summary>
        public string Org { get; set; } = string.Empty;
        public string Sub { get; set; } = string.Empty;

        /// <summary>Unit of measure printed on the reports.</summary>
        public string UnitOfMeasure { get; set; } = string.Empty;

        /// <summary>The bank branch under which the account is held.</summary>
        public string BankBranch { get; set; } = string.Empty;

        // ---- Signatories -------------------------------------------------------

        public Signatory PreparedBy { get; set; } = new Signatory();
        public Signatory ReviewedBy { get; set; } = new Signatory();
        public Signatory ApprovedBy { get; set; } = new Signatory();
    }
}
