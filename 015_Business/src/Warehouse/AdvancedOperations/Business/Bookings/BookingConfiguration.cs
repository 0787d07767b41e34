/*
 * Holds the booking sheet and booking plan settings as a configuration add-in registered at the
 * Config extension point. Each property pairs a backing field with a ConfigurationMember attribute
 * that gives its default text and storage key. Its setter passes the field by reference to a
 * base-class helper, together with the new value and that same key. Static members check edit and
 * reservation rights through the restriction tree. They also fetch the registered instance, either
 * from the application configuration or from a given holder.
 */
using Warehouse.Business;
using Warehouse.Data;
using Mono.Addins;

namespace Warehouse.AdvancedOperations.Business.Bookings
{
    [Extension("/Warehouse/Business/Config")]
    public class BookingConfiguration : ConfigurationBase, IConfigurationAddin
    {
        #region Member variables

        /// <summary>
        /// These are the backing fields for the properties below. Within this class they are
        /// written only through the base-class setters, which receive them by ref.
        /// </summary>
        private long bookingProfileId; private int bookingSheetZoom;
        private int bookingSheetFontSize; private string bookingPlanLayoutProfile;
        private int locationsStatusRefresh; private int locationsMovementSnap;
        private string lastFileChooserFolder;
        private bool combineDetailsWhenPrintingConfirmation;
        private bool combineDetailsWhenPrintingBill;

        /// <summary>
        /// These are the enum-typed settings. Their attribute defaults are written as member names
        /// rather than numbers.
        /// </summary>
        private BookingSheetViewType _sheetViewType;
        private BookingSheetLocationTypeViewType _locationTypeViewType;

        /// <summary>
        /// These are the show/hide switches for the booking sheet, and every one of them defaults
        /// to false.
        /// </summary>
        private bool _showBookingSheetLocationStatus;
        private bool _showBookingSheetSummaryTotalLocations;
        private bool _showBookingSheetSummaryTotalGuests;
        private bool _showBookingSheetSummaryInUseLocations;
        private bool _showBookingSheetSummaryFreeLocations;
        private bool _showBookingSheetSummaryOccupancyPercent;
        private bool _lastShowBookingSheetSidePanel;

        #endregion

        #region Configuration properties

		/// <summary>
		/// The first attribute argument is the default value as text, here 1 for a long. DbKey is
		/// the storage key. PerWorkstation is set to true on every property in this class.
		/// </summary>
		[ConfigurationMember("1", DbKey = "BookingLayoutProfile",
            PerWorkstation = true)]
        public long BookingProfileId
        {
            get
            {
                return (bookingProfileId);
            }

            set
            {
                // The key passed here is the same string as the attribute's DbKey, and that
                // pairing holds for every property. If a key is renamed, change both places
                // together.
                SetValueConfig<long>(ref bookingProfileId, value,
                    "BookingLayoutProfile");
            }
        }

		/// <summary>
		/// The default text is 14.
		/// </summary>
		[ConfigurationMember("14", DbKey = "BookingSheetZoom",
			PerWorkstation = true)]
        public int BookingSheetZoom
        {
            get
            {
                return (bookingSheetZoom);
            }

            set
            {
                SetValueConfig<int>(ref bookingSheetZoom, value,
                    "BookingSheetZoom");
            }
        }

		/// <summary>
		/// The default text is 5.
		/// </summary>
		[ConfigurationMember("5", DbKey = "BookingSheetFontSize",
			PerWorkstation = true)]
        public int BookingSheetFontSize
        {
            get
            {
                return (bookingSheetFontSize);
            }

            set
            {
                SetValueConfig<int>(ref bookingSheetFontSize, value,
                    "BookingSheetFontSize");
            }
        }

		/// <summary>
		/// The default is empty text. String settings go through SetClassConfig, while the int,
		/// long, bool and enum settings go through SetValueConfig.
		/// </summary>
		[ConfigurationMember("", DbKey = "BookingPlanLayoutProfile",
			PerWorkstation = true)]
        public string BookingPlanLayoutProfile
        {
            get
            {
                return (bookingPlanLayoutProfile);
            }

            set
            {
                // Uses the same key as the DbKey above.
                SetClassConfig<string>(ref bookingPlanLayoutProfile, value,
                    "BookingPlanLayoutProfile");
            }
        }

		/// <summary>
		/// The default text is 10, the same as LocationsMovementSnap.
		/// </summary>
		[ConfigurationMember("10", DbKey = "BookingPlanLocationsStatusRefresh",
			PerWorkstation = true)]
        public int LocationsStatusRefresh
        {
            get
            {
                return (locationsStatusRefresh);
            }

            set
            {
                SetValueConfig<int>(ref locationsStatusRefresh, value,
                    "BookingPlanLocationsStatusRefresh");
            }
        }

		[ConfigurationMember("10", DbKey = "BookingPlanLocationsMovementSnap",
			PerWorkstation = true)]
        public int LocationsMovementSnap
        {
            get
            {
                return (locationsMovementSnap);
            }

            set
            {
                SetValueConfig<int>(ref locationsMovementSnap, value,
                    "BookingPlanLocationsMovementSnap");
            }
        }

		/// <summary>
		/// The property name and the storage key differ here: the value is stored under
		/// BookingPlanLastImagesChooserFolder, so a search by property name will not find it.
		/// </summary>
		[ConfigurationMember("", DbKey = "BookingPlanLastImagesChooserFolder",
			PerWorkstation = true)]
        public string LastFileChooserFolder
        {
            get
            {
                return (lastFileChooserFolder);
            }

            set
            {
                SetClassConfig<string>(ref lastFileChooserFolder, value,
                    "BookingPlanLastImagesChooserFolder");
            }
        }

		/// <summary>
		/// The two combine-details flags have different defaults: false for printing confirmations
		/// and true for printing bills.
		/// </summary>
		[ConfigurationMember("false", DbKey = "BookingCombineDetailsWhenPrintingConfirmation",
			PerWorkstation = true)]
        public bool CombineDetailsWhenPrintingConfirmation
		{
			get
			{
				return ( combineDetailsWhenPrintingConfirmation );
			}

			set
			{
				SetValueConfig<bool>( ref combineDetailsWhenPrintingConfirmation, value,
					"BookingCombineDetailsWhenPrintingConfirmation" );
			}
		}

		[ConfigurationMember("true", DbKey = "BookingCombineDetailsWhenPrintingBill",
			PerWorkstation = true)]
        public bool CombineDetailsWhenPrintingBill
		{
			get
			{
				return (combineDetailsWhenPrintingBill);
			}

			set
			{
				SetValueConfig<bool>(ref combineDetailsWhenPrintingBill, value,
					"BookingCombineDetailsWhenPrintingBill");
			}
		}

        /// <summary>
        /// The default is the text LocationAndLocationType, which is an enum member name.
        /// </summary>
        [ConfigurationMember("LocationAndLocationType", DbKey = "BookingSheetViewType",
			PerWorkstation = true)]
		public BookingSheetViewType BookingSheetViewType
		{
			get
			{
				return ( _sheetViewType );
			}

			set
			{
				SetValueConfig<BookingSheetViewType>(
                    ref _sheetViewType, value, "BookingSheetViewType" );
			}
		}

		/// <summary>
		/// The default is the member name Free.
		/// </summary>
		[ConfigurationMember("Free", DbKey = "BookingSheetLocationTypeViewType",
			PerWorkstation = true)]
		public BookingSheetLocationTypeViewType BookingSheetLocationTypeViewType
		{
			get
			{
				return ( _locationTypeViewType );
			}

			set
			{
				SetValueConfig<BookingSheetLocationTypeViewType>(
                    ref _locationTypeViewType, value,
                    "BookingSheetLocationTypeViewType" );
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBookingSheetLocationStatus",
			PerWorkstation = true)]
		public bool ShowBookingSheetLocationStatus
		{
			get
			{
				return ( _showBookingSheetLocationStatus );
			}

			set
			{
				SetValueConfig<bool>( ref _showBookingSheetLocationStatus, value,
					"ShowBookingSheetLocationStatus" );
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBookingSheetSummaryTotalLocations",
			PerWorkstation = true)]
		public bool ShowBookingSheetSummaryTotalLocations
		{
			get
			{
				return ( _showBookingSheetSummaryTotalLocations );
			}

			set
			{
				SetValueConfig<bool>( ref _showBookingSheetSummaryTotalLocations, value,
					"ShowBookingSheetSummaryTotalLocations" );
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBookingSheetSummaryTotalGuests",
			PerWorkstation = true)]
		public bool ShowBookingSheetSummaryTotalGuests
		{
			get
			{
				return ( _showBookingSheetSummaryTotalGuests );
			}

			set
			{
				SetValueConfig<bool>( ref _showBookingSheetSummaryTotalGuests, value,
					"ShowBookingSheetSummaryTotalGuests" );
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBookingSheetSummaryInUseLocations",
			PerWorkstation = true)]
		public bool ShowBookingSheetSummaryInUseLocations
		{
			get
			{
				return ( _showBookingSheetSummaryInUseLocations );
			}

			set
			{
				SetValueConfig<bool>( ref _showBookingSheetSummaryInUseLocations, value,
					"ShowBookingSheetSummaryInUseLocations" );
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBookingSheetSummaryFreeLocations",
			PerWorkstation = true)]
		public bool ShowBookingSheetSummaryFreeLocations
		{
			get
			{
				return ( _showBookingSheetSummaryFreeLocations );
			}

			set
			{
				SetValueConfig<bool>( ref _showBookingSheetSummaryFreeLocations, value,
					"ShowBookingSheetSummaryFreeLocations" );
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBookingSheetSummaryOccupancyPercent",
			PerWorkstation = true)]
		public bool ShowBookingSheetSummaryOccupancyPercent
		{
			get
			{
				return ( _showBookingSheetSummaryOccupancyPercent );
			}

			set
			{
				SetValueConfig<bool>( ref _showBookingSheetSummaryOccupancyPercent, value,
					"ShowBookingSheetSummaryOccupancyPercent" );
			}
		}

		/// <summary>
		/// The default is false, like the other booking sheet switches.
		/// </summary>
		[ConfigurationMember("false", DbKey = "LastShowBookingSheetSidePanel",
			PerWorkstation = true)]
		public bool LastShowBookingSheetSidePanel
		{
			get
			{
				return ( _lastShowBookingSheetSidePanel );
			}

			set
			{
				SetValueConfig<bool>( ref _lastShowBookingSheetSidePanel, value,
					"LastShowBookingSheetSidePanel" );
			}
		}

        #endregion

        #region Configuration control attributes

        /// <summary>
        /// The result is read from the restriction tree on every access and is not cached here.
        /// </summary>
        public static bool AllowUIEdit
        {
            get
            {
                return (BusinessDomain.RestrictionTree.HasAccess(
                    "HoReCaBookingConfigurationSet_Edit"));
            }
        }

        /// <summary>
        /// This uses a separate restriction key from AllowUIEdit, so reservation rights and
        /// configuration edit rights are granted independently.
        /// </summary>
        public static bool AllowReservations
        {
            get
            {
                return (BusinessDomain.RestrictionTree.HasAccess(
                    "HoReCaBookings_Edit_Reservation"));
            }
        }

        #endregion

        #region Configurations

        /// <summary>
        /// Returns the instance registered for this type. If AppConfiguration is null or the lookup
        /// yields null, a newly constructed instance is returned instead of null.
        /// </summary>
        public static BookingConfiguration Addin
        {
            get
            {
                // The ?. operator guards only against a null AppConfiguration. If AppConfiguration
                // is not a ConfigurationProvider, the cast throws.
                return ((BookingConfiguration)((ConfigurationProvider)BusinessDomain.
                    AppConfiguration)?.Addins[typeof(BookingConfiguration)]) ??
                    new BookingConfiguration();
            }
        }

        /// <summary>
        /// Unlike Addin, this has no fallback: a null lookup result is returned as is, and a null
        /// config throws NullReferenceException.
        /// </summary>
        public static BookingConfiguration GetAddinForConfig(
            ConfigurationHolder config)
        {
            return ((BookingConfiguration)config.Addins[typeof(
                BookingConfiguration)]);
        }

        #endregion
    }
}
