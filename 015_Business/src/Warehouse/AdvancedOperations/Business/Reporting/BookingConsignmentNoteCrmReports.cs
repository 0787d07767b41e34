/*
 * Defines report queries that set up their filters and sort order in the constructor and pass
 * execution to Configuration.DataProviderExtender. Each class sets a translated Name and appends
 * filters, either directly with AppendFilter or through the AppendFiltersFor helpers inherited
 * from ReportQueryBase. Every class except the two occupancy reports also registers one Order that
 * lists columns in a fixed sequence. ExecuteReport forwards the DataQuery to a provider method for
 * that report. The booking reports read BookingProfile.GetCurrent() once in the constructor and
 * reuse that object for filter labels and for the values passed at execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using FilterDateRange = Warehouse.Business.Reporting.FilterDateRange;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
	/// <summary>
	/// Occupancy report over a date range, with an optional location tag filter. It differs from
	/// ReportBookingOccupancyPerMonth only in its Name key, its help and type strings, and the
	/// final false argument passed to the provider.
	/// </summary>
	public class ReportBookingOccupancy : ReportQueryBase
	{
		/// <summary>
		/// Captured once during construction. ExecuteReport uses this same instance and does not
		/// call GetCurrent again, so both the labels and the query arguments come from the profile
		/// that was current when the report was created.
		/// </summary>
		private readonly BookingProfile _bookingProfile;

		public ReportBookingOccupancy()
		{
			_bookingProfile = BookingProfile.GetCurrent();

			Name = Translator.GetString(53473);

			// The date range filter on OperationDate is always appended, and it comes before the
			// optional tag filter.
			AppendFilter(new FilterDateRange(true, true, DataFilterLabel.DateInterval, new Warehouse.Data.DbField[]
			{
				DataField.OperationDate
			}));

			// The tag filter is added only when at least one simple-group location tag exists;
			// with zero tags the report has only the date filter. Its label comes from translated
			// format 63374 filled with the profile's singular location name, with the first letter
			// made uppercase.
			if (LocationsTag.GetAll(Warehouse.Data.GroupType.Simple).Length > 0)
				AppendFilter(new FilterTagsFind(true, false, DataFilterLabel.Tags, new Warehouse.Data.DbField[]
				{
					DataField.LocationTag
				}).RenameLabel(Str.ToFirstUpper(string.Format(Translator.GetString(63374), _bookingProfile.LocationSingleName))));
		}

		public override string HelpFile => "relatorio_ocupacao_reservas";

		public override string ReportType => "OCY";

		public override string ReportTypeName => "Reservas - Ocupação";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			// Passes the profile names and the TagId of every LocationTypesSettings entry,
			// projected into an array, which is empty when there are no settings. The last
			// argument is false here and true in the per-month report.
			return Configuration.DataProviderExtender.ReportBookingOccupancy(dataQuery, _bookingProfile.Name, _bookingProfile.LocationSingleName, _bookingProfile.LocationPluralName,
				_bookingProfile.LocationPluralName, _bookingProfile.LocationTypesSettings.Select(a => a.TagId).ToArray(), false);
		}
	}

	/// <summary>
	/// Same filters as ReportBookingOccupancy, but ExecuteReport passes true as the last provider
	/// argument.
	/// </summary>
	public class ReportBookingOccupancyPerMonth : ReportQueryBase
	{
		private readonly BookingProfile _bookingProfile;

		public ReportBookingOccupancyPerMonth()
		{
			_bookingProfile = BookingProfile.GetCurrent();

			Name = Translator.GetString(53478);

			AppendFilter(new FilterDateRange(true, true, DataFilterLabel.DateInterval, new Warehouse.Data.DbField[]
			{
				DataField.OperationDate
			}));

			// Appended only when simple-group location tags exist, the same rule as in
			// ReportBookingOccupancy.
			if (LocationsTag.GetAll(Warehouse.Data.GroupType.Simple).Length > 0)
				AppendFilter(new FilterTagsFind(true, false, DataFilterLabel.Tags, new Warehouse.Data.DbField[]
				{
					DataField.LocationTag
				}).RenameLabel(Str.ToFirstUpper(string.Format(Translator.GetString(63374), _bookingProfile.LocationSingleName))));
		}

		public override string HelpFile => "relatorio_ocupacao_reservas_por_mes";

		public override string ReportType => "OCO";

		public override string ReportTypeName => "Reservas - Ocupação por mês";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			// The final true is the only argument that differs from the plain occupancy call.
			return Configuration.DataProviderExtender.ReportBookingOccupancy(dataQuery, _bookingProfile.Name, _bookingProfile.LocationSingleName, _bookingProfile.LocationPluralName,
				_bookingProfile.LocationPluralName, _bookingProfile.LocationTypesSettings.Select(a => a.TagId).ToArray(), true);
		}
	}

	/// <summary>
	/// Booking list report with filters for location, booking start and end periods, partner,
	/// location, user, values, reference and status. Execution passes many profile-derived labels
	/// to the provider.
	/// </summary>
	public class ReportBookings : ReportQueryBase
	{
		private BookingProfile _bookingProfile;

		public ReportBookings()
		{
			_bookingProfile = BookingProfile.GetCurrent();

			Name = Translator.GetString(53475);

			// Unlike the occupancy reports, every filter here is built with false as its first
			// argument.
			AppendFilter(new FilterRange(false, true, DataFilterLabel.Locations, new Warehouse.Data.DbField[]
			{
				DataField.OperationLocationId
			}));

			AppendFilter(new FilterDateRange(false, true, DataFilterLabel.BookingPeriod, new Warehouse.Data.DbField[]
			{
				DataField.BookingPeriod
			}));

			AppendFilter(new FilterDateRange(false, true, DataFilterLabel.BookingPeriodEnd, new Warehouse.Data.DbField[]
			{
				DataField.BookingPeriodEnd
			}));

			AppendFiltersForPartner(false, true);
			// Location filters get their display labels from the profile: the singular name,
			// translated format 67043 with the plural name, and format 63374 with the singular
			// name, each with the first letter uppercased.
			AppendFiltersForLocation(false, true, false, false, Str.ToFirstUpper(_bookingProfile.LocationSingleName), Str.ToFirstUpper(string.Format(Translator.GetString(67043), _bookingProfile.LocationPluralName)),
				Str.ToFirstUpper(string.Format(Translator.GetString(63374), _bookingProfile.LocationSingleName)));
			AppendFiltersForOperationUser(false, false);

			AppendFilter(new FilterCompare(false, true, DataFilterLabel.NetValue, new Warehouse.Data.DbField[]
			{
				DataField.BookingNetValue
			}));

			AppendFilter(new FilterCompare(false, true, DataFilterLabel.TaxableValue, new Warehouse.Data.DbField[]
			{
				DataField.BookingTaxableValue
			}));

			AppendFilter(new FilterFind(false, true, DataFilterLabel.BookingReference, new Warehouse.Data.DbField[]
			{
				DataField.BookingReference
			}));

			// The status options come from the translator. The boolean passed to
			// GetAllBookingStatusFilters is not explained here.
			FilterChoose bookingstatus = new FilterChoose(false, true, Translator.GetAllBookingStatusFilters(true), DataFilterLabel.BookingStatus, new Warehouse.Data.DbField[]
			{
				DataField.BookingStatus
			});

			// This must be set before AppendFilter adds the filter, so the filter carries -1 as
			// its invalid value from the start.
			bookingstatus.InvalidValue = -1;

			AppendFilter(bookingstatus);

			// The order of fields in this array fixes the column sequence for ordering. The
			// trailing comments name the matching columns.
			AppendOrder(new Order(new Warehouse.Data.DbField[]
			{
				DataField.OperationLocationId,	// IdLocation
				DataField.BookingPeriod,	// Booking Period 
				DataField.BookingPeriodEnd,	// Booking Period End
				DataField.BookingReference,	// Booking Reference
				DataField.OperationsUserName,  // UserName
				DataField.DocumentName,  // DocumentName,
				DataField.BookingNetValue,  // NetValue
				DataField.BookingTaxableValue	 // TaxableValue
			}));
		}

		public override string HelpFile => "relatorio_rentnot";

		public override string ReportType => "RENTNOT";

		public override string ReportTypeName => "Reservas";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			// Labels are computed on every execution from the stored profile and the translator.
			// "Guest" is looked up by a string key, whereas the other texts use numeric keys. Two
			// format strings, 67045 and 67057, are filled with the plural and singular location
			// names.
			return Configuration.DataProviderExtender.ReportBookings(dataQuery, _bookingProfile.Name, _bookingProfile.LocationTypePluralName, Translator.GetString("Guest"), _bookingProfile.LocationSingleName,
				_bookingProfile.LocationTypeSingleName, _bookingProfile.LocationPluralName, Str.ToFirstUpper(_bookingProfile.LocationSingleName), Str.ToFirstUpper(string.Format(Translator.GetString(67045), _bookingProfile.LocationPluralName)),
				Str.ToFirstUpper(string.Format(Translator.GetString(67057), _bookingProfile.LocationSingleName)));
		}
	}

	/// <summary>
	/// Report with no date filter. It combines partner, warehouse, location and user filters and is
	/// ordered by user, warehouse, document name and serie number.
	/// </summary>
	public class ReportConsigneesDebt : ReportQueryBase
	{
		public ReportConsigneesDebt()
		{
			Name = Translator.GetString(117317);

			AppendFiltersForPartner(true, true);

			AppendFilter(new FilterRange(true, true, DataFilterLabel.Warehouse, new Warehouse.Data.DbField[]
			{
				DataField.WarehouseId
			}));

			// Named arguments set only storesnotrequired and serials; the other parameters of the
			// helper keep their defaults.
			AppendFiltersForLocation(storesnotrequired: true, serials: false);

			AppendFiltersForOperationUser(true, true);

			AppendOrder(new Order(new Warehouse.Data.DbField[]
			{
				DataField.OperationsUserName, // UserName
				DataField.WarehouseId, // IdWarehouse
				DataField.DocumentName, // DocumentName,
				DataField.SerieNumber // SerieNumber
			}));
		}

		public override string HelpFile => "relatorio_dconsig";

		public override string ReportType => "DCONSIG";

		public override string ReportTypeName => "Consignatários - Valor em Depósito";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return Configuration.DataProviderExtender.ReportConsigneesDebt(dataQuery);
		}
	}

	/// <summary>
	/// Consignment report with item, lot, partner, location and user filters. It also filters on
	/// paired and balance quantity and offers a document type choice limited to the three
	/// consignment operation types.
	/// </summary>
	public class ReportConsignments : ReportQueryBase
	{
		public ReportConsignments()
		{
			Name = Translator.GetString(117301);

			AppendFilter(new FilterRange(true, true, DataFilterLabel.Locations, new DbField[]
			{
				DataField.OperationLocationId
			}));

			AppendFilter(new FilterDateRange(true, true, DataFilterLabel.DateInterval, new DbField[]
			{
				DataField.OperationDate
			}));

			AppendFiltersForItem(false, true, true, true);
			// Lot filters are appended right after the item filters. A separate FilterFind on
			// LotName is also added further down.
			AppendFiltersForLots();
			AppendFiltersForPartner(false, true);

			AppendFiltersForLocation(storesnotrequired: true, serials: false);

			AppendFiltersForOperationUser(true, true);

			AppendFilter(new FilterCompare(false, true, DataFilterLabel.QuantityPaired, new Warehouse.Data.DbField[]
			{
				DataField.QuantityPaired
			}));

			// This balance quantity filter is built with true as its first argument and does not
			// appear in ReportConsignmentsFlow.
			AppendFilter(new FilterCompare(true, true, DataFilterLabel.BalanceQuantity, new Warehouse.Data.DbField[]
			{
				DataField.BalanceQuantity
			}));

			// The keys 15, 16 and 17 are written as literals beside the OperationType whose
			// translated name labels them. If a key changes without its label, the shown text and
			// the filtered value no longer match. The -1 entry uses translated text 67043.
			var optionsoperationtype = new System.Collections.Generic.KeyValuePair<int, string>[]
			{
				new System.Collections.Generic.KeyValuePair<int, string>(-1, Translator.GetString(67043)),
				new System.Collections.Generic.KeyValuePair<int, string>(15, Translator.GetOperationTypeGlobalName(OperationType.SaleConsignment)), // Sale on Consignment
                new System.Collections.Generic.KeyValuePair<int, string>(16, Translator.GetOperationTypeGlobalName(OperationType.SaleIssueInvoiceConsignment)), // Sale on Consignment + Issue Invoice
                new System.Collections.Generic.KeyValuePair<int, string>(17, Translator.GetOperationTypeGlobalName(OperationType.RemittanceNoteConsignment))
            };

			// Filters on DataField.OperationType using the key of the chosen entry.
			AppendFilter(new FilterChoose(false, true, optionsoperationtype, DataFilterLabel.DocumentType, new Warehouse.Data.DbField[]
			{
				DataField.OperationType
			}));

			AppendFilter(new FilterFind(false, false, DataFilterLabel.Lot, new Warehouse.Data.DbField[]
			{
				DataField.LotName
			}));

			// Ordering starts with location and date, then entity, item, user, document name and
			// serie number.
			AppendOrder(new Order(new DbField[]
			{
				DataField.OperationLocationId, // IdLocation
                DataField.OperationDate, // BookDate
                DataField.EntityId,  // IdEntity
                DataField.ItemId, // IdItem
                DataField.OperationsUserName, // UserName
                DataField.DocumentName,  // DocumentName,
                DataField.SerieNumber // SerieNumber
            }));
		}

		public override string HelpFile => "relatorio_consig";

		public override string ReportType => "CONSIG";

		public override string ReportTypeName => "Consignações";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return Configuration.DataProviderExtender.ReportConsignments(dataQuery);
		}
	}

	/// <summary>
	/// Same filter set as ReportConsignments but without the balance quantity and document type
	/// filters. Its order also leaves out location and date and starts at entity.
	/// </summary>
	public class ReportConsignmentsFlow : ReportQueryBase
	{
		public ReportConsignmentsFlow()
		{
			Name = Translator.GetString(117279);

			AppendFilter(new FilterRange(true, true, DataFilterLabel.Locations, new DbField[]
			{
				DataField.OperationLocationId
			}));

			AppendFilter(new FilterDateRange(true, true, DataFilterLabel.DateInterval, new DbField[]
			{
				DataField.OperationDate
			}));

			AppendFiltersForItem(false, true, true, true);
			AppendFiltersForLots();
			AppendFiltersForPartner(false, true);

			AppendFiltersForLocation(storesnotrequired: true, serials: false);

			AppendFiltersForOperationUser(true, true);

			AppendFilter(new FilterCompare(false, true, DataFilterLabel.QuantityPaired, new Warehouse.Data.DbField[]
			{
				DataField.QuantityPaired
			}));

			AppendFilter(new FilterFind(false, false, DataFilterLabel.Lot, new Warehouse.Data.DbField[]
			{
				DataField.LotName
			}));

			// The order begins with EntityId, so rows group by partner before item.
			AppendOrder(new Order(new DbField[]
			{
				DataField.EntityId,  // IdEntity
                DataField.ItemId, // IdItem
                DataField.OperationsUserName, // UserName
                DataField.DocumentName,  // DocumentName,
                DataField.SerieNumber // SerieNumber
            }));
		}

		public override string HelpFile => "relatorio_consigfluxo";

		public override string ReportType => "CSGFLX";

		public override string ReportTypeName => "Fluxo de Consignações";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return Configuration.DataProviderExtender.ReportConsignmentsFlow(dataQuery);
		}
	}

	/// <summary>
	/// Issued credit notes report. It filters on document location, series and date rather than on
	/// operation fields. The class matches ReportDebitNotes except for its Name key, its strings
	/// and the provider method it calls.
	/// </summary>
	public class ReportCreditNotes : ReportQueryBase
	{
		public ReportCreditNotes()
		{
			Name = Translator.GetString(117262);

			AppendFilter(new FilterRange(false, true, DataFilterLabel.Locations, new DbField[]
			{
				DataField.DocumentLocationId
			}));

			AppendFilter(new FilterRange(false, true, DataFilterLabel.DocumentSeries, new DbField[]
			{
				DataField.DocumentSeriesId
			}));

			AppendFilter(new FilterDateRange(false, true, DataFilterLabel.DatePeriodCreationTime, new DbField[]
			{
				DataField.DocumentDate
			}));

			// All four item arguments are false here, whereas the consignment reports pass false,
			// true, true, true.
			AppendFiltersForItem(false, false, false, false);
			AppendFiltersForPartner(false, false);

			AppendFiltersForOperationUser(true, true);

			// Two payment filters are used: a group search on the document payment method and a
			// typed choice on the document payment type.
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.PaymentMethod, new DbField[]
			{
				DataField.DocumentPaymentMethod
			}));

			// A FilterChoose<long> built from PaymentType.GetAllFilters(); the object initializer
			// sets -1 as its invalid value.
			AppendFilter(new FilterChoose<long>(false, true, PaymentType.GetAllFilters(), DataFilterLabel.PaymentMethodPayment, new DbField[]
			{
				DataField.DocumentPaymentType
			})
			{
				InvalidValue = -1
			});

			// Ordered by series, then document date, location, item, entity, user and serie
			// number.
			AppendOrder(new Order(new DbField[]
			{
				DataField.DocumentSeriesId, // IdDocumentSeries
                DataField.DocumentDate, // DocumentDate
                DataField.DocumentLocationId, // IdLocation
                DataField.ItemId, // IdItem
                DataField.EntityId, // IdEntity
                DataField.OperationsUserName, // UserName
                DataField.SerieNumber  // SerieNumber
			}));
		}

		public override string HelpFile => "relatorio_notacreditoemitida";

		public override string ReportType => "NCE";

		public override string ReportTypeName => "Notas de Crédito - Emitidas";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return Configuration.DataProviderExtender.ReportCreditNotesIssued(dataQuery);
		}
	}

	/// <summary>
	/// CRM activity report. The type filter options are built at construction from
	/// CrmActivityTypeManager.GetAll(), so activity types defined after the report is created do
	/// not appear until a new instance is made.
	/// </summary>
	public class ReportCrmActivities : ReportQueryBase
	{
		public ReportCrmActivities()
		{
			Name = Translator.GetString(117281);

			AppendFilter(new FilterRange(true, true, DataFilterLabel.Locations, new DbField[]
			{
				DataField.OperationLocationId
			}));

			AppendFilter(new FilterDateRange(true, true, DataFilterLabel.DateInterval, new DbField[]
			{
				DataField.OperationDate
			}));

			// The option list always starts with an entry whose key is string.Empty and whose
			// label is translated text 67043. One entry is then added per activity type, in the
			// order GetAll returns them.
			var activitytypes = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

			activitytypes.Add(new System.Collections.Generic.KeyValuePair<string, string>(string.Empty, Translator.GetString(67043)));

			foreach (CrmActivityTypeDefinition acttype in CrmActivityTypeManager.GetAll())
			{
				// Ids are turned into strings because the choice filter is typed on string, so
				// they can share a list with the empty-key entry.
				activitytypes.Add(new System.Collections.Generic.KeyValuePair<string, string>(acttype.Id.ToString(), acttype.Name));
			}

			AppendFilter(new FilterChoose<string>(false, true, activitytypes.ToArray(), DataFilterLabel.CrmActivityType, new DbField[]
			{
				DataField.CrmActivityType
			})
				{
					// string.Empty matches the key of the first option, so that entry is the one
					// marked as the invalid value.
					InvalidValue = string.Empty
				});

			AppendFiltersForPartner(false, true);

			AppendFiltersForOperationUser(true, true);

			// Ordered by location, perform date, activity type, user and serie number.
			AppendOrder(new Order(new DbField[]
			{
				DataField.OperationLocationId,	// IdLocation
                DataField.OperationDate, // PerformDate
                DataField.CrmActivityType,	// Type
                DataField.OperationsUserName, // UserName
                DataField.SerieNumber	// SerieNumber
            }));
		}

		public override string HelpFile => "relatorio_crmactivity";

		public override string ReportType => "CRMACT";

		public override string ReportTypeName => "CRM - Atividades";

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return Configuration.DataProviderExtender.ReportCrmActivities(dataQuery);
		}
	}

	/// <summary>
	/// Issued debit notes report. It uses the same filters and order as ReportCreditNotes and calls
	/// ReportDebitNotesIssued on the provider.
	/// </summary>
	public class ReportDebitNotes : ReportQueryBase
	{
		public ReportDebitNotes()
		{
			Name = Translator.GetString(117264);

			AppendFilter(new FilterRange(false, true, DataFilterLabel.Locations, new DbField[]
			{
				DataField.DocumentLocationId
			}));

			AppendFilter(new FilterRange(false, true, DataFilterLabel.DocumentSeries, new DbField[]
			{
				DataField.DocumentSeriesId
			}));

			AppendFilter(new FilterDateRange(false, true, DataFilterLabel.DatePeriodCreationTime, new DbField[]
			{
				DataField.DocumentDate
			}));

			AppendFiltersForItem(false, false, false, false);
			AppendFiltersForPartner(false, false);

			AppendFiltersForOperationUser(true, true);

			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.PaymentMethod, new DbField[]
			{
				DataField.DocumentPaymentMethod
			}));

			// Built the same way as the credit note payment type choice, with -1 as the invalid
			// value.
			AppendFilter(new FilterChoose<long>(false, true, PaymentType.GetAllFilters(), DataFilterLabel.PaymentMethodPayment, new DbField[]
			{
				DataField.DocumentPaymentType
			})
			{
				InvalidValue = -1
			});

			AppendOrder(new Order(new DbField[]
			{
				DataField.DocumentSeriesId, // IdDocumentSeries
                DataField.DocumentDate, // DocumentDate
                DataField.DocumentLocationId, // IdLocation
                DataField.ItemId, // IdItem
                DataField.EntityId, // IdEntity
                DataField.OperationsUserName, // UserName
                DataField.SerieNumber  // SerieNumber
			}));
		}

		public override string HelpFile => "relatorio_notadebitoemitida";

		public override string ReportType => "NDE";

		public override string ReportTypeName => "Notas de Débito - Emitidas";

		/// <summary>
		/// The only difference from ReportCreditNotes at execution is the provider method called.
		/// </summary>
		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return Configuration.DataProviderExtender.ReportDebitNotesIssued(dataQuery);
		}
	}
}
