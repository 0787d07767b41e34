/*
 * Fiscal report documents share one base that copies a device's registration details from a
 * RegistrationResponse into string properties. Form templates reach those properties through
 * FormMemberMapping names. The date and time fields are derived from one stored DateTime. A
 * separate class holds one payment row for such reports.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Tanzania;

namespace Warehouse.Hardware.Obrarix.Receipts {
	
	public abstract class TanzaniaReportBase : DocumentBase {

		/// <summary>
		/// A null registration leaves every property unset. RegistrationDate and CertSerial are
		/// never filled here, even with valid input, so they must be assigned after construction.
		/// </summary>
		protected TanzaniaReportBase(RegistrationResponse registrationInfo) {
			if (registrationInfo == null) {
				return;
			}
			Company = registrationInfo.Name;
			Address = registrationInfo.Address;
			City = registrationInfo.City;
			TIN = registrationInfo.TIN;
			Telephone = registrationInfo.Mobile;
			VRN = registrationInfo.VRN;
			TaxOffice = registrationInfo.TaxOffice;
			RegId = registrationInfo.RegId;
			Serial = registrationInfo.Serial;
			UIN = registrationInfo.UIN;
			// The three header lines come from whatever HeaderLines.Load derives from the same
			// registration data.
			var headerLines = HeaderLines.Load(registrationInfo);
			HeaderLine1 = headerLines.Line1;
			HeaderLine2 = headerLines.Line2;
			HeaderLine3 = headerLines.Line3;
		}

		/// <summary>
		/// These three strings are recomputed on each read, so they always follow the current
		/// FiscalDateTimeValue. Date parts use BusinessDomain formatting, while time is fixed
		/// 24-hour, e.g. 14:05:09.
		/// </summary>
		[FormMemberMapping("DateValue")]
		public string DateValue {
			get { return BusinessDomain.GetFormattedDate(FiscalDateTimeValue); }
		}

		[FormMemberMapping("TimeValue")]
		public string TimeValue {
			get { return FiscalDateTimeValue.ToString("HH:mm:ss"); }
		}

		[FormMemberMapping("FiscalDateTime")]
		public string FiscalDateTime {
			get { return BusinessDomain.GetFormattedDateTime(FiscalDateTimeValue); }
		}

		/// <summary>
		/// This is the unmapped source for the formatted members. Left unset, it is
		/// DateTime.MinValue and renders as 00:00:00.
		/// </summary>
		public DateTime FiscalDateTimeValue { get; set; }

		[FormMemberMapping("Company")]
		public string Company { get; set; }
		[FormMemberMapping("Address")]
		public string Address { get; set; }
		[FormMemberMapping("City")]
		public string City { get; set; }
		[FormMemberMapping("TIN")]
		public string TIN { get; set; }
		[FormMemberMapping("Telephone")]
		public string Telephone { get; set; }
		[FormMemberMapping("VRN")]
		public string VRN { get; set; }
		[FormMemberMapping("TaxOffice")]
		public string TaxOffice { get; set; }
		[FormMemberMapping("RegId")]
		public string RegId { get; set; }
		[FormMemberMapping("Serial")]
		public string Serial { get; set; }
		[FormMemberMapping("RegistrationDate")]
		public string RegistrationDate { get; set; }
		[FormMemberMapping("UIN")]
		public string UIN { get; set; }
		[FormMemberMapping("CertSerial")]
		public string CertSerial { get; set; }
		[FormMemberMapping("HeaderLine1")]
		public string HeaderLine1 { get; set; }
		[FormMemberMapping("HeaderLine2")]
		public string HeaderLine2 { get; set; }
		[FormMemberMapping("HeaderLine3")]
		public string HeaderLine3 { get; set; }
	}

	/// <summary>
	/// Amount is stored as text, so any number formatting happens before assignment.
	/// </summary>
	public class TanzaniaReportPaymentDetail {
		public TanzaniaReportPaymentDetail() {
		}		

		[FormMemberMapping("PaymentType")]
		public string PaymentType { get; set; }
		[FormMemberMapping("Amount")]
		public string Amount { get; set; }
	}
}
