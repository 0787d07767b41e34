using System;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;

/// <summary>
/// Item property which sets date operation properties automatically,
/// relative to the date of the operation.
/// </summary>
internal sealed partial class DueDateItemProperty : ItemProperty
{
	public static Guid ItemPropertyGuid = new Guid( "{B03ECB87-40B6-44DC-8E93-F64CBDF50FC1}" );

	public override void AfterItemEvaluate( OperationDetail operation )
	{
		// Each key is added only once, so evaluating the same detail again does not create
		// duplicates.
		if( operation.Properties.All( property => property.Key != StringResolver.ResolveString( -1290944401 ) ) )
			operation.Properties.Add( new OperationProperty { Key = StringResolver.ResolveString( -1290944401 ), SourceProperty = this } );

		if( operation.Properties.All( property => property.Key != StringResolver.ResolveString( -1290944261 ) ) )
			operation.Properties.Add( new OperationProperty { Key = StringResolver.ResolveString( -1290944261 ), SourceProperty = this } );
	}

	public override bool AfterOperationCommit( OperationProperty setting, Operation operation, OperationDetail detail )
	{
		var operationDate = operation?.Date ?? BusinessDomain.Today;
		// With no stored unit the offset is counted in days.
		var offset = this.IntValue.HasValue ? (DateUnit)this.IntValue.Value : DateUnit.Days;

		// Only hour and minute offsets use the time of day; coarser units work from the date
		// alone.
		if( offset is DateUnit.Hours or DateUnit.Minutes ) {
			// Copy the sub-day time of the operation.
			var operationProperty = operation == null ? null : operation.Properties.FirstOrDefault( property => property.Key == StringResolver.ResolveString( -1290944393 ) );
			if( operationProperty?.DateValue is DateTime operationPropertyDateValue ) {
				operationDate = operationDate.Add( operationPropertyDateValue.TimeOfDay );
			}
		}

		string key = setting.Key;
		if( key == StringResolver.ResolveString( -1290944401 ) ) {
			// Store the date of the operation.
			setting.DateValue = operationDate;
		}
		else if( key == StringResolver.ResolveString( -1290944261 ) ) {
			// Calculate the date from the configured offset.
			switch( offset ) {
				case DateUnit.Minutes:
					setting.DateValue = operationDate.AddMinutes( this.NumberValue ?? 1D );
					break;

				case DateUnit.Hours:
					setting.DateValue = operationDate.AddHours( this.NumberValue ?? 1D );
					break;

				case DateUnit.Days:
					// With no number, every unit defaults to one, for example one day or one week
					// after the operation date.
					setting.DateValue = operationDate.AddDays( 1.0 * (this.NumberValue ?? 1D) );
					break;

				case DateUnit.Weeks:
					setting.DateValue = operationDate.AddDays( 7.0 * (this.NumberValue ?? 1D) );
					break;

				case DateUnit.Months:
					// Fractional numbers are truncated for months and years, so 1.5 months adds
					// one month.
					setting.DateValue = operationDate.AddMonths( (int)(this.NumberValue ?? 1D) );
					break;

				case DateUnit.Years:
					setting.DateValue = operationDate.AddYears( (int)(this.NumberValue ?? 1D) );
					break;

				case DateUnit.EndOfWeek:
					var weekEnd = operationDate;
					// Walks back to the first day of the week in the current culture; six days
					// later is the last day.
					while( weekEnd.DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek )
						weekEnd = weekEnd.AddDays( -1d );

					setting.DateValue = weekEnd.AddDays( 6d );
					break;

				case DateUnit.EndOfMonth:
					setting.DateValue = new DateTime( operationDate.Year, operationDate.Month, DateTime.DaysInMonth( operationDate.Year, operationDate.Month ) );
					break;

				case DateUnit.EndOfYear:
					setting.DateValue = new DateTime( operationDate.Year, 12, 31 );
					break;

				case DateUnit.ExactTime:
					setting.DateValue = this.DateValue;
					break;
			}

			// Date-based units end at 23:59:59 of the computed day, for example end of month 31
			// becomes 31 at 23:59:59; sub-day and exact times lose one second.
			if( setting.DateValue != null ) {
				// Break the value to the end of a minute so that the shown minutes look nicer.
				var dueDate = setting.DateValue.Value;
				if( !(offset is DateUnit.Hours or DateUnit.Minutes or DateUnit.ExactTime) )
					dueDate = dueDate.Date.AddDays( 1d );

				setting.DateValue = dueDate.AddSeconds( -1d );
			}
		}

		// Note that we always return true even if we can't get the proposed date.
		return true;
	}
}
