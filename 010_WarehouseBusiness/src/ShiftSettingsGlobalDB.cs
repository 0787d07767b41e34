using System;
using System.Collections.Generic;
using Warehouse.Business.Entities;
using System.Threading;
using Warehouse.Data;

namespace Warehouse.Business
{
    public class ShiftSettingsGlobalDB : XmlEntityBase<ShiftSettingsGlobalDB>
    {
        //Name of the name field
        private const string NameField = "Name";

        //Holder for the shiftProfile settings
        private static ShiftSettingsGlobalDB shiftProfile = null;

        //Name of the shiftProfile file
        public static string NAME = "ShiftSettingsGlobalDB"; // name of the shiftProfile and of the config on the database

        //Name of the shiftprofile category
        public static string DEFAULT_CATEGORY_NAME = "shift-settings-global";

        // Holder for multiple profiles
        private ShiftSettingsGlobalDB[] profiles = null;

        /// <summary>
        /// Same text as NAME, so a fresh profile's Name equals the key under which it is saved.
        /// </summary>
        protected String name = "ShiftSettingsGlobalDB";

        //variables of the entity
        private Boolean isTipsEnable;

		// must select user or no
		private Boolean selectUser = true;

		// print a receipt
		private Boolean printReceipt = false;

		// opens the cash drawer
		private Boolean openCashDrawer = false;

		//Identif of Type of Cashbook
		private long tipsCashbookType;

		private long transferCBTypeOut;

		private long transferCBTypeIn;

		//Identif of Type of Cashbook
		private long advancePaymentCBTypeOut;

		//Identif of Type of Cashbook
		private long advancePaymentCBTypeIncome;

		private long returnCBType;

		/// <summary>
		/// Routing of payment types to cashbooks defaults to on.
		/// </summary>
		private bool enablePaymentTypeToCashbook = true;

        //identif of type of cashbook by the paymentTypeID

        //Dictionary<paymentTypeID,cashbookTypeID>
        private Dictionary<long, long> paymentsTypeCashBookEntity;

		/// <summary>
		/// The route map starts empty, but the setter can replace it with null, which
		/// CashbookRegisterFor tolerates.
		/// </summary>
		public ShiftSettingsGlobalDB() {
			this.paymentsTypeCashBookEntity = new Dictionary<long, long>();
			this.selectUser = true;
		}



		[DbColumn("Name")]
        public String Name {
            get { return this.name; }
            set { this.name = value; this.isDirty = true; }
        }

        [DbColumn("EnableTips")]
        public Boolean IsTipsEnable {
            get { return this.isTipsEnable; }
            set { this.isTipsEnable = value; this.isDirty = true; }
        }

        [DbColumn("SelectUser")]
        public Boolean SelectUser {
            get { return this.selectUser; }
            set { this.selectUser = value; this.isDirty = true; }
        }

        [DbColumn("PrintReceipt")]
        public Boolean PrintReceipt {
            get { return this.printReceipt; }
            set { this.printReceipt = value; this.isDirty = true; }
        }

        [DbColumn("OpenCashDrawer")]
        public Boolean OpenCashDrawer {
            get { return this.openCashDrawer; }
            set { this.openCashDrawer = value; this.isDirty = true; }
        }

        [DbColumn("TipsCashbookType")]
        public long TipsCashbookType {
            get { return this.tipsCashbookType; }
            set { this.tipsCashbookType = value; this.isDirty = true; }
        }

        // Transfer cashbook types. Both default to 0 = not configured.
        [DbColumn("TransferCBTypeOut")]
        public long TransferCBTypeOut {
            get { return this.transferCBTypeOut; }
            set { this.transferCBTypeOut = value; this.isDirty = true; }
        }

        [DbColumn("TransferCBTypeIn")]
        public long TransferCBTypeIn {
            get { return this.transferCBTypeIn; }
            set { this.transferCBTypeIn = value; this.isDirty = true; }
        }

        [DbColumn("AdvancePaymentCBTypeOut")]
        public long AdvancePaymentCBTypeOut {
            get { return this.advancePaymentCBTypeOut; }
            set { this.advancePaymentCBTypeOut = value; this.isDirty = true; }
        }

        [DbColumn("AdvancePaymentCBTypeIncome")]
        public long AdvancePaymentCBTypeIncome {
            get { return this.advancePaymentCBTypeIncome; }
            set { this.advancePaymentCBTypeIncome = value; this.isDirty = true; }
        }

        [DbColumn("PaymentsTypeCashBookEntity")]
        public Dictionary<long, long> PaymentsTypeCashBookEntity {
            get { return this.paymentsTypeCashBookEntity; }
            set { this.paymentsTypeCashBookEntity = value; this.isDirty = true; }
        }

        [DbColumn("EnablePaymentTypeToCashbook")]
        public bool EnablePaymentTypeToCashbook {
            get { return this.enablePaymentTypeToCashbook; }
            set { this.enablePaymentTypeToCashbook = value; this.isDirty = true; }
        }

        /// <summary>
        /// Host-published policy for whether non-cash payments reach the
        /// cashbook. When it returns a value, that value overrides the
        /// profile field; when unset or returning <c>null</c>, the profile
        /// field applies.
        /// </summary>
        public static Func<bool?> NonCashToCashbookPolicy { get; set; }

        /// <summary>The host policy's value when published, otherwise the profile field.</summary>
        public bool NonCashPaymentsReachCashbook
        {
            get
            {
                // The policy is invoked on every read. A null delegate or a null result falls back
                // to the stored field.
                var policy = NonCashToCashbookPolicy?.Invoke();
                return policy ?? enablePaymentTypeToCashbook;
            }
        }

        /// <summary>
        /// Resolve-with-fallback for the per-payment-type cashbook route.
        ///
        ///   paymentTypeId       the payment type whose route is looked up
        ///   documentLocationId  the fallback when no valid route exists
        ///   registerExists      tells whether a register id still exists;
        ///                       defaults to a Location cache lookup
        /// </summary>
        public long CashbookRegisterFor(long paymentTypeId, long documentLocationId, Func<long, bool> registerExists = null) {
            // A missing map, a missing entry or a non-positive register id all mean no route. For
            // example, with routes {3→12}, payment type 4 gets documentLocationId.
            if (paymentsTypeCashBookEntity == null || !paymentsTypeCashBookEntity.TryGetValue(paymentTypeId, out var registerId) || registerId <= 0) {
                return documentLocationId;
            }
            if (registerExists == null) {
                // By default a register exists when the Location cache returns it.
                registerExists = id => Location.Cache.GetById(id) != null;
            }
            // A route to a register that no longer exists falls back to the document location
            // instead of the stale id.
            return registerExists(registerId) ? registerId : documentLocationId;
        }

        /// <summary>
        /// Route a payment type's movements to a specific register (or
        /// remove the route when <paramref name="registerId"/> is not
        /// positive), keeping every other stored setting untouched.
        /// </summary>
        public static void SetCashbookRegister(long paymentTypeId, long registerId)
        {
            // Loads the stored copy rather than the cached one, so the save writes stored values
            // back with only the route changed.
            var loaded = CustomConfig.Get<ShiftSettingsGlobalDB>(DEFAULT_CATEGORY_NAME, NAME);
            // If nothing is stored, a fresh default profile is saved, so every other setting takes
            // its default.
            var profile = loaded != null && loaded.Length > 0 ? loaded[0] : new ShiftSettingsGlobalDB();
            ApplyRoute(profile, paymentTypeId, registerId);
            profile.SaveCurrentProfile();

            // CurrentProfile hands back its cached instance; keep that in step
            // if it has already been loaded this session.
            if (!ReferenceEquals(CurrentProfile(), profile))
            {
                // If the cache was empty, CurrentProfile loads the copy just saved. Applying the
                // same route again leaves it unchanged.
                ApplyRoute(CurrentProfile(), paymentTypeId, registerId);
            }
        }

        private static void ApplyRoute(ShiftSettingsGlobalDB profile, long paymentTypeId, long registerId)
        {
            // A null map is replaced. Assigning it back through the setter marks the profile
            // dirty.
            var routes = profile.PaymentsTypeCashBookEntity ?? new Dictionary<long, long>();
            if (registerId > 0)
            {
                routes[paymentTypeId] = registerId;
            }
            else
            {
                // Removing a route that was never set leaves the map unchanged.
                routes.Remove(paymentTypeId);
            }
            profile.PaymentsTypeCashBookEntity = routes;
        }

        [DbColumn("ReturnCBType")]
        public long ReturnCBType {
            get { return this.returnCBType; }
            set { this.returnCBType = value; this.isDirty = true; }
        }

		/// <summary>
		/// Storage goes only through CustomConfig. The file-backed members throw
		/// NotSupportedException if used.
		/// </summary>
		protected override string EntitiesFile {
			get { throw new NotSupportedException(); }
		}

        protected override ShiftSettingsGlobalDB[] EntityCache {
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		protected override Mutex FileLock {
			get { throw new NotSupportedException(); }
		}

		public void InitAccountingGlobalProfile()
		{
			// Commits under the loaded profile's Name, which may differ from the NAME key used by
			// CurrentProfile and SaveCurrentProfile.
			var shiftSettingsGlobalDB = LoadCurrentProfile();
			CustomConfig.CommitChanges(
				new[] { shiftSettingsGlobalDB },
				DEFAULT_CATEGORY_NAME, shiftSettingsGlobalDB.Name, null,
				(long?)null);
		}

		//Get settings by name
		public ShiftSettingsGlobalDB GetByName(string pName) {

			// Results are kept in this instance's profiles field. When nothing is found, an
			// unsaved default is returned.
			this.profiles = CustomConfig.Get<ShiftSettingsGlobalDB>(DEFAULT_CATEGORY_NAME, pName);
			if (this.profiles == null || this.profiles.Length < 1) {
				return new ShiftSettingsGlobalDB();
			}
			return this.profiles[0];
		}

		//Load current profile
		public ShiftSettingsGlobalDB LoadCurrentProfile() {
			// The profile name comes from this instance's Name, not from NAME.
			return this.GetByName(CurrentProfileName());
		}

		//Loads the current profiles.
		public static ShiftSettingsGlobalDB CurrentProfile(Boolean forceReload = false) {
			// Always reads under NAME. The static cache is reused until reload is requested.
			String profileName = NAME;
			if (forceReload || shiftProfile == null) {
                var configs = CustomConfig.Get<ShiftSettingsGlobalDB>(DEFAULT_CATEGORY_NAME, profileName);
                if (configs == null || configs.Length == 0) {
                    // An empty store caches an unsaved default, so later calls return that same
                    // instance.
                    shiftProfile = new ShiftSettingsGlobalDB();
                }
                else {
                    shiftProfile = configs[0];
                }
            }
            return shiftProfile;
		}

		//Create accountingDBProfile
		public void CreateAccountingDBProfile(string pName) {
			var shift = new ShiftSettingsGlobalDB();
			// The Id is fixed at 1 and the profile is committed under pName.
			shift.Id = 1;
			shift.Name = pName;
			CustomConfig.CommitChanges(new[] { shift }, DEFAULT_CATEGORY_NAME, pName, null, (long?)null);
		}

		//Save current profile state
		public ShiftSettingsGlobalDB SaveCurrentProfile() {
			// Always saved under NAME, whatever this instance's Name is.
			CustomConfig.CommitChanges(new[] { this }, DEFAULT_CATEGORY_NAME, NAME, null, (long?)null);
			return this;
		}

		//Get list profiles
		public String[] ProfileList() {
			return CustomConfig.GetAllProfiles(DEFAULT_CATEGORY_NAME);
		}

		//Get current profile shiftName
		public String CurrentProfileName() {
			return this.Name;
		}
	}
}
