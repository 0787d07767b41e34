/*
 * Handles a sync command that recalculates costs over an optional date range and reports the
 * outcome as a numeric string.
 */
using System;
using System.Collections.Generic;

using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Sync.Common;

internal class RecalculateCostsCommand : ISyncCommandHandler
{
	public string CommandName => StringResolver.ResolveString( -1290997231 );

	public string Execute( Dictionary<string, object> parameters, Action<double> progress )
	{
		// When lot management is on, nothing is recalculated and "3" is returned; a finished run
		// returns "1".
		if( BusinessDomain.AppConfiguration.ItemsManagementUseLots )
		{
			return 3.ToString();
		}

		DateTime? fromDate = null;
		// A missing key leaves the date null; a value that is present must be a DateTime or null,
		// or the cast throws.
		if( parameters.TryGetValue( StringResolver.ResolveString( -1290997121 ), out var value ) )
		{
			fromDate = (DateTime?)value;
		}

		DateTime? toDate = null;
		if( parameters.TryGetValue( StringResolver.ResolveString( -1290997169 ), out value ) )
		{
			toDate = (DateTime?)value;
		}

		HashSet<long> allowedLocationIds = BusinessDomain.GetAllLocationsWithOperationsAccess();

		// An empty set of allowed locations lets every summary through; otherwise only summaries
		// whose LocationId is in the set are included. Only the percent is forwarded to progress,
		// and the message is dropped.
		new CostReCalculator( null,
							  null,
							  ( percent, message ) => progress( percent ),
							  summary => allowedLocationIds.Count <= 0 || allowedLocationIds.Contains( summary.LocationId ) )
			.ReCalculate( fromDate, toDate );

		return 1.ToString();
	}
}
