/*
 * Gathers the fields of a guest registration card for one booking, guest and booked room. Each
 * printed field comes as a pair: a static property giving the translated label and an instance
 * property giving the value, which returns an empty string whenever the constructor left it null.
 * The constructor does all the work up front. It resolves the room name from the location cache,
 * reads the guest's stored properties, turns coded values into display text and formats the dates.
 * With the parameterless constructor, or a null guest or detail, the affected values print empty.
 */
using System;
using System.Linq;
using System.Text;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	public class BookingRegistrationCard
	{
		/// <summary>
		/// Used only for the registration number, which is the booking id.
		/// </summary>
		private readonly Booking booking;
		private readonly Partner guest;

		private readonly string room;
		private readonly string sexValue;
		private readonly string guestDocumentType;
		private readonly string guestDocumentNumber;
		private readonly string guestDocumentCountry;
		private readonly string guestPersonalNumber;
		private readonly string guestNationality;
		private readonly string guestBirthday;

		private readonly string arrivalValue;
		private readonly string departureValue;

		public BookingRegistrationCard() : base() { }

		public BookingRegistrationCard(Booking booking, BookingDetail detail, Partner guest)
		{
			this.booking = booking;
			this.guest = guest;

			// The room name comes from the location cache; an uncached location leaves it null.
			this.room = detail != null ? Warehouse.Business.Entities.Location.Cache.GetById(detail.LocationId)?.Name : null;


			if (guest != null)
			{

				// All the guest's properties are fetched once and filtered by type below; for each
				// property type only the first one found is used.
				var properties = PartnerProperty.GetAll(guest.Id);

				var genderProperty = properties.OfType<PartnerGenderProperty>().FirstOrDefault();
				if (genderProperty != null)
				{
					// Gender is stored as a code. Its display text is Item3 of the entry whose
					// Item1 matches, and an unknown code leaves the sex empty.
					long? valueToSearch = genderProperty.IntValue;
					var allTypes = PartnerGenderProperty.GetAllTypes();
					int index = allTypes.IndexOf(a => a.Item1 == valueToSearch);
					if (index >= 0)
					{
						this.sexValue = allTypes[index].Item3;
					}
				}

				var documentProperty = properties.OfType<PartnerDocumentProperty>().FirstOrDefault();
				if (documentProperty != null)
				{
					long? valueToSearch = documentProperty.IntValue;
					var allTypes = PartnerDocumentProperty.GetAllTypes();
					int index = allTypes.IndexOf(a => a.Item1 == valueToSearch);
					if (index >= 0)
					{
						this.guestDocumentType = allTypes[index].Item3;
					}

					// The document number is taken even when the document type code is not in the
					// list.
					this.guestDocumentNumber = documentProperty.StringValue;
				}

				// Countries are stored as keys. Both the document country and the nationality are
				// shown by the matching Value, and keep the raw stored key when it is not in the
				// list.
				var countries = PartnerProperty.GetAllCountries();

				this.guestDocumentCountry = properties.OfType<PartnerDocumentIssueCountryProperty>().FirstOrDefault()?.StringValue;

				// The readonly field may be reassigned here only because this runs inside the
				// constructor.
				int indexDocumentCountry = countries.IndexOf(a => a.Key == guestDocumentCountry);
				if (indexDocumentCountry >= 0)
				{
					var a = countries[indexDocumentCountry];
					guestDocumentCountry = a.Value;
				}

				this.guestNationality = properties.OfType<PartnerCountryProperty>().FirstOrDefault()?.StringValue;

				int indexNationaliry = countries.IndexOf(a => a.Key == guestNationality);
				if (indexNationaliry >= 0)
				{
					var a = countries[indexNationaliry];
					guestNationality = a.Value;
				}

				this.guestPersonalNumber = guest.Bulstat;
				// An unset birthday is stored as an empty string rather than null; the value
				// getter prints the same either way.
				this.guestBirthday = guest.Birthday != null ? BusinessDomain.GetFormattedDate(guest.Birthday.Value) : string.Empty;
			}

			// Dates come only from this detail, with no fallback to the booking's own dates. A
			// null detail or a null date prints empty.
			if (detail != null)
			{
				if (detail.Arrival != null)
				{
					this.arrivalValue = BusinessDomain.GetFormattedDate(detail.Arrival.Value);
				}
			}

			if (detail != null)
			{
				if (detail.Departure != null)
				{
					this.departureValue = BusinessDomain.GetFormattedDate(detail.Departure.Value);
				}
			}
		}

		[FormMemberMapping("Title", FormMemberType.String)]
		public static string Title
		{
			get { return Translator.GetString(TranslationConstants.SpecificationRegistrationCard, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("PropertyName", FormMemberType.String)]
		public static string PropertyName
		{
			// The property name is the default company record's name, the same on every card.
			get { return CompanyRecord.Default.Name; }
		}

		[FormMemberMapping("Room", FormMemberType.String)]
		public static string Room
		{
			get { return Translator.GetString(TranslationConstants.Room, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("RoomValue", FormMemberType.String)]
		public string RoomValue
		{
			get { return room ?? string.Empty; }
		}

		[FormMemberMapping("RegistrationNumber", FormMemberType.String)]
		public static string RegistrationNumber
		{
			get { return Translator.GetString(TranslationConstants.RegistrationNumber, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("RegistrationNumberValue", FormMemberType.String)]
		public string RegistrationNumberValue
		{
			// A card built without a booking prints an empty registration number.
			get { return booking?.Id.ToString() ?? string.Empty; }
		}

		[FormMemberMapping("Sex", FormMemberType.String)]
		public static string Sex
		{
			get { return Translator.GetString(TranslationConstants.Sex, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("SexValue", FormMemberType.String)]
		public string SexValue
		{
			get { return sexValue ?? string.Empty; }
		}

		[FormMemberMapping("GuestFirstAndLastName", FormMemberType.String)]
		public static string GuestFirstAndLastName
		{
			get { return Translator.GetString(TranslationConstants.GuestFirstAndLastName, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestFirstAndLastNameValue", FormMemberType.String)]
		public string GuestFirstAndLastNameValue
		{
			// The full-name value is the partner's Name2; a missing guest prints empty.
			get { return guest?.Name2 ?? string.Empty; }
		}

		[FormMemberMapping("GuestDocumentType", FormMemberType.String)]
		public static string GuestDocumentType
		{
			get { return Translator.GetString(TranslationConstants.GuestDocumentType, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestDocumentTypeValue", FormMemberType.String)]
		public string GuestDocumentTypeValue
		{
			get { return guestDocumentType ?? string.Empty; }
		}

		[FormMemberMapping("GuestDocumentNumber", FormMemberType.String)]
		public static string GuestDocumentNumber
		{
			get { return Translator.GetString(TranslationConstants.GuestDocumentNumber, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestDocumentNumberValue", FormMemberType.String)]
		public string GuestDocumentNumberValue
		{
			get { return guestDocumentNumber ?? string.Empty; }
		}

		[FormMemberMapping("GuestDocumentCountry", FormMemberType.String)]
		public static string GuestDocumentCountry
		{
			get { return Translator.GetString(TranslationConstants.GuestDocumentCountry, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestDocumentCountryValue", FormMemberType.String)]
		public string GuestDocumentCountryValue
		{
			get { return guestDocumentCountry ?? string.Empty; }
		}

		[FormMemberMapping("GuestPersonalNumber", FormMemberType.String)]
		public static string GuestPersonalNumber
		{
			get { return Translator.GetString(TranslationConstants.GuestPersonalNumber, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestPersonalNumberValue", FormMemberType.String)]
		public string GuestPersonalNumberValue
		{
			get { return guestPersonalNumber ?? string.Empty; }
		}

		[FormMemberMapping("GuestNationality", FormMemberType.String)]
		public static string GuestNationality
		{
			get { return Translator.GetString(TranslationConstants.GuestNationality, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestNationalityValue", FormMemberType.String)]
		public string GuestNationalityValue
		{
			get { return guestNationality ?? string.Empty; }
		}

		[FormMemberMapping("GuestBirthday", FormMemberType.String)]
		public static string GuestBirthday
		{
			get { return Translator.GetString(TranslationConstants.GuestBirthday, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("GuestBirthdayValue", FormMemberType.String)]
		public string GuestBirthdayValue
		{
			get { return guestBirthday ?? string.Empty; }
		}

		[FormMemberMapping("Arrival", FormMemberType.String)]
		public static string Arrival
		{
			get { return Translator.GetString(TranslationConstants.Arrival, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("ArrivalValue", FormMemberType.String)]
		public string ArrivalValue
		{
			get { return arrivalValue ?? string.Empty; }
		}

		[FormMemberMapping("Departure", FormMemberType.String)]
		public static string Departure
		{
			get { return Translator.GetString(TranslationConstants.Departure, TranslationGroupConstants.AdvancedOperationsBookingDocument); }
		}

		[FormMemberMapping("DepartureValue", FormMemberType.String)]
		public string DepartureValue
		{
			get { return departureValue ?? string.Empty; }
		}

		[FormMemberMapping("Sign", FormMemberType.String)]
		public static string Sign
		{
			// The signature label is translated without the booking document group argument that
			// the other labels pass.
			get { return Translator.GetString(TranslationConstants.Sign); }
		}
	}
}
