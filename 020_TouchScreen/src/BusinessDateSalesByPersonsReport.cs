/*
 * Defines a report of sales per business date, grouped by the number of persons on restaurant
 * orders. The constructor registers the filters the query is built from, and ExecuteReport hands
 * that query to the data provider together with configuration values.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;

internal sealed class BusinessDateSalesByPersonsReport : ReportQueryBase
{
    public BusinessDateSalesByPersonsReport()
    {
        Name = Translator.GetString("Ventes de dates comptables par nombre de personnes");

        AppendFilter(new FilterRange(false, true, DataFilterLabel.Operation, RestaurantOrderProperty.NumberOfPersons));
        AppendFilter(new FilterBusinessDateRange(false, true, DataFilterLabel.BusinessDate, RestaurantOrderProperty.BusinessDate));
        AppendFiltersForLocation(false, true, true, false);
    }

    public override string HelpFile
    {
        get { return "Sql.ReportBusinessDateSaleByNumberOfPersons"; }
    }

    public override DataQueryResult ExecuteReport(DataQuery q)
    {
        // The type ids are passed as strings, along with the business day start/end time and the
        // add-in's default number of people.
        return BusinessDomain.DataAccessProvider.ReportBusinessDateSalesByNumberOfPersons(q, BusinessDomain.AppConfiguration.BusinessDayStartEndTime, TouchScreenConfig.Addin.DefaultNumberOfPeople, LocationMaxCapacityProperty.StaticTypeId.ToString(), ClassReferenceProperty.StaticTypeId.ToString());
    }
}
