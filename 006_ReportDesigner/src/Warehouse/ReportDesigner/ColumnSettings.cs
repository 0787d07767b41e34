/*
 * Serializable settings for one report column: filter kind, logic, visibility, aggregation, the
 * database fields it applies to and its static filters. Enum properties are written to JSON as
 * names. Members marked JsonIgnore stay out of JSON, and StaticFiltersCollection is also kept out
 * of XML. CreateFilter turns the stored settings into a filter object of the class chosen by Type.
 * Static filters live in a list but are serialized through the StaticFilters array, whose setter
 * links each filter to this column's Fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.SQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Warehouse.ReportDesigner
{
	[Serializable]
	public class ColumnSettings
	{
		/// <summary>
		/// Backing array for Fields. When it is null, the Fields getter replaces it with an empty
		/// array and keeps that array, so Fields never returns null.
		/// </summary>
		private DbField[] fields;
		private List<StaticFilter> staticFiltersCollection;

		public ColumnSettings ()
		{
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public FilterType Type { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public DataFilterLogic Logic { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public VisibilityType Visibility { get; set; }
		public long? VisibleTagId { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public AggregationType Aggregation { get; set; }
		[JsonIgnore]
		public DataFilterLabel Label { get; set; }
		public bool UserFilterable { get; set; }
		public bool UserOrderable { get; set; }
		[JsonIgnore]
		public bool ConstantAggregation { get; set; }
		[JsonIgnore]
		public bool AllowNumericAggregation { get; set; }
		[JsonIgnore]
		public bool AllowIdentityAggregation { get; set; }
		[JsonIgnore]
		public bool AllowComparisonAggregation { get; set; }
		public int? Index { get; set; }
		public DbField[] Fields
		{
			get { return this.fields ?? ( this.fields = new DbField[] { } ); }
			set { this.fields = value; }
		}

		/// <summary>
		/// Working list for static filters. XML and JSON skip it and go through StaticFilters
		/// instead. Reading it creates and keeps an empty list when none exists.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public List<StaticFilter> StaticFiltersCollection
		{
			get { return this.staticFiltersCollection ?? ( this.staticFiltersCollection = new List<StaticFilter>() ); }
			set { this.staticFiltersCollection = value; }
		}

		public StaticFilter[] StaticFilters
		{
			// Returns a new array on each read, so adding or replacing entries in it does not
			// change the stored list. Unlike StaticFiltersCollection, this getter does not create
			// the list.
			get { return ( this.staticFiltersCollection ?? new List<StaticFilter>() ).ToArray(); }
			set
			{
				// The list is a copy of the given array; a null value makes the List constructor
				// throw ArgumentNullException.
				this.staticFiltersCollection = new List<StaticFilter> ( value );
				// Each filter gets the current Fields array, so Fields must be set before
				// StaticFilters. Otherwise the filters keep the empty array the getter creates,
				// even after Fields is replaced.
				foreach ( StaticFilter sf in this.staticFiltersCollection )
					sf.FilteredFields = this.Fields;
			}
		}

		/// <summary>
		/// IsInvisible and IsVisible are not opposites: a value outside the four named ones makes
		/// both false. Example: AlwaysVisible gives (false, true), and SelectableAndInvisible gives
		/// (true, false).
		/// </summary>
		private bool IsInvisible ()
		{
			return Visibility == VisibilityType.SelectableAndInvisible || Visibility == VisibilityType.AlwaysInvisible;
		}

		private bool IsVisible ()
		{
			return Visibility == VisibilityType.AlwaysVisible || Visibility == VisibilityType.SelectableAndVisible;
		}

		/// <summary>
		/// Headers carry no ignore attributes, so both the XML and the JSON serializers include
		/// them.
		/// </summary>
		public SerializableDictionary<DbField,FieldHeaders> Headers {get;set;}

		/// <summary>
		/// Builds a new filter on every call. Each case passes IsInvisible (), IsVisible (), Label
		/// and Fields and sets FilterLogic from Logic. Choice filters also get their option list
		/// from the source named in that case.
		/// </summary>
		public FilterBase CreateFilter ()
		{
			switch ( this.Type )
			{
			case FilterType.Empty:
				return new FilterEmpty ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.DateRange:
				return new FilterDateRange ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.DateTimeRange:
				return new FilterDateTimeRange ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.DateTimeCompare:
				return new FilterDateTimeCompare ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.TimeRange:
				return new FilterTimeRange ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.Find:
				return new FilterFind ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.Range:
				return new FilterRange ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.Compare:
				return new FilterCompare ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			// The two operation-type kinds differ only in the bool passed as the third argument.
			case FilterType.OperationTypes:
				return new FilterChooseOperationType ( IsInvisible (), IsVisible (), false, Label, Fields ) { FilterLogic = Logic };
			case FilterType.OperationTypesAndCorrections:
				return new FilterChooseOperationType ( IsInvisible (), IsVisible (), true, Label, Fields ) { FilterLogic = Logic };
			case FilterType.OperationTypesWithPayments:
				return new FilterChoose ( IsInvisible (), IsVisible (), Operation.GetAllWithPaymentFilters (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.OperationTypeCategories:
				return new FilterChooseOperationTypeCategory ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.DocumentTypes:
				return new FilterChoose ( IsInvisible (), IsVisible (), InvoiceBase.GetAllDocumentTypeFilters (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.PriceGroupTypes:
				return new FilterChoose ( IsInvisible (), IsVisible (), Currency.GetAllPriceGroupFilters(), Label, Fields ) { FilterLogic = Logic };
			case FilterType.BasePaymentTypes:
				return new FilterChoose ( IsInvisible (), IsVisible (), PaymentType.GetAllBaseTypePairs(), Label, Fields ) { FilterLogic = Logic };
			case FilterType.PaymentTypes:
				// Some choice filters set InvalidValue. It is -1 for the long-typed lists and for
				// booking and operation statuses, -2 for payment modes and sign types, and an
				// empty string for country codes. The rest do not set it.
				return new FilterChoose<long> ( IsInvisible (), IsVisible (), PaymentType.GetAllFilters(), Label, Fields ) { FilterLogic = Logic, InvalidValue = -1 };
			case FilterType.PaymentModes:
				return new FilterChoose ( IsInvisible (), IsVisible (), Payment.GetAllModeTypes(), Label, Fields ) { FilterLogic = Logic, InvalidValue = -2 };
			case FilterType.SignTypes:
				return new FilterChoose ( IsInvisible (), IsVisible (), Payment.GetAllSignTypes(), Label, Fields ) { FilterLogic = Logic, InvalidValue = -2 };
			case FilterType.PartnerTypes:
				return new FilterChoose ( IsInvisible (), IsVisible (), Partner.GetAllTypeFilters(), Label, Fields ) { FilterLogic = Logic };
			case FilterType.ItemTypes:
				return new FilterChoose ( IsInvisible (), IsVisible (), Item.GetAllTypeFilters(), Label, Fields ) { FilterLogic = Logic };
			case FilterType.UserAccessLevel:
				return new FilterChoose<long> ( IsInvisible (), IsVisible (), UserLevel.GetAllFilters(), Label, Fields ) { FilterLogic = Logic, InvalidValue = -1 };
			case FilterType.TurnoverTypes:
				return new FilterChoose<long> ( IsInvisible (), IsVisible (), TurnoverType.GetAllFilters(), Label, Fields ) { FilterLogic = Logic, InvalidValue = -1 };
			case FilterType.TurnoverDirection:
				return new FilterChoose ( IsInvisible (), IsVisible (), CashBookEntry.GetAllTurnoverDirectionFilters(), Label, Fields ) { FilterLogic = Logic };
			case FilterType.GroupName:
				return new FilterGroupFind ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.TagName:
				return new FilterTagsFind ( IsInvisible (), IsVisible (), Label, Fields ) { FilterLogic = Logic };
			case FilterType.BookingStatuses:
				return new FilterChoose ( IsInvisible (), IsVisible (), Translator.GetAllBookingStatusFilters ( true ), Label, Fields ) { FilterLogic = Logic, InvalidValue = -1 };
			case FilterType.OperationStatuses:
				return new FilterChoose ( IsInvisible (), IsVisible (), Translator.GetAllOperationStatusFilters(), Label, Fields ) { FilterLogic = Logic, InvalidValue = -1 };
			case FilterType.CountryCodes:
				return new FilterChoose<string> ( IsInvisible (), IsVisible (), Translator.GetAllCountryCodeFilters(), Label, Fields ) { FilterLogic = Logic, InvalidValue = string.Empty };
			// A Type with no case here throws ArgumentOutOfRangeException, so each new FilterType
			// value needs its own case.
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
