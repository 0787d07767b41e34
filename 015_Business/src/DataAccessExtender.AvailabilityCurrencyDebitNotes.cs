/*
 * Reads and writes warehouse data by building SQL text and running it through the shared
 * dataProvider, with column aliases taken from fieldTranslations or the provider's fields table.
 * One group of methods keeps lot availability rows in step with stock changes and lists or counts
 * the operations that touch an item. A second group carries out a base-currency change and a
 * global percentage price change across goods, store prices, operations, payments, the cash book
 * and price-rule formulas. Each Get*Dates method returns distinct dates, newest first, under the
 * same filter its Update*ByDate partner applies, and each update checks a ManualResetEvent before
 * writing. The rest looks up and reports debit notes, lists locations in use before a date, clears
 * number reservations and filters store availability rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

internal abstract partial class DataAccessExtender : IDataAccessExtender
{
	/// <summary>
	/// Reconciles availability rows in tbldokumentisubekti for one item and location with a stock
	/// change, and returns the id of the row left holding the stock, or -1 when no row is kept. The
	/// same params1 array feeds every statement, so each query can use any of its names.
	/// </summary>
	public long SetItemLotAvailability(long itemLotId, long locationId, double stockChange, double priceIn, string priceInCurrency, long importFileId, int decimals, int cumulativeStockDecimals)
	{
		var params1 = new DbParam[]
		{
			new DbParam("item_id", itemLotId),
			new DbParam("location_id", locationId),
			new DbParam("stock_in_difference", stockChange),
			new DbParam("price_in", priceIn),
			new DbParam("price_in_currency", priceInCurrency),
			new DbParam("import_file_id", importFileId)
		};

		// Builds half of one unit in the last cumulative-stock decimal, for example 3 decimals
		// gives 0.0005, and writes it with a '.' separator and no grouping so it stays a valid SQL
		// literal under any culture. Rows whose stock_out is below this count as used up.
		var numberFormat = new NumberFormatInfo { NumberGroupSeparator = string.Empty, NumberDecimalSeparator = "." };
		var decimalsOffset = (Math.Pow(10, -cumulativeStockDecimals) * 0.5).ToString(numberFormat);

		// Groups the remaining rows by id and stock_out, sorted by how often each pair occurs in
		// ascending order, so the pair that occurs most often comes last and is the one kept
		// further down.
		var availabilities = dataProvider.ExecuteArray<ObjectsContainer<long, double, int>>(@"
select id_ as `Value1`, stock_out as `Value2`, count(*) as `Value3`
from tbldokumentisubekti
where tow=@item_id and sub_magazina=@location_id and stock_out>=" + decimalsOffset + @"
group by id_, stock_out
order by count(*) asc;", params1);

		// больше нет доступных приходов с ненулевым остатком
		if (availabilities.Length == 0 && Number.IsZero(stockChange))
		{
			// ничего не делаем
			return -1;
		}

		// With no remaining row but a nonzero change, a new row is inserted with stock_in and
		// stock_in_difference both set to stockChange, and its generated id is returned.
		if (availabilities.Length == 0)
		{
			dataProvider.ExecuteNonQuery(@"
insert into tblitemlotavailability (item_id,location_id,stock_in,price_in,price_in_currency,stock_in_difference,import_file_id)
values (@item_id,@location_id,@stock_in_difference,@price_in,@price_in_currency,@stock_in_difference,@import_file_id);", params1);

			return dataProvider.GetLastAutoId();
		}

		// A zero change with remaining rows uses them all up by setting stock_out equal to
		// stock_in under the same threshold, and returns -1.
		if (Number.IsZero(stockChange))
		{
			dataProvider.ExecuteNonQuery(string.Format(@"
update 
	tbldokumentisubekti 
set 
	stock_out=stock_in 
where 
	tow=@item_id and 
	sub_magazina=@location_id and
	stock_out>={0}", decimalsOffset), params1);

			return -1;
		}

		// Every row except the last one in the sorted list is used up one id at a time, which
		// leaves a single open row for the item and location.
		for (var i = 0; i < availabilities.Length - 1; i++)
			dataProvider.ExecuteNonQuery(@"
update 
	tbldokumentisubekti 
set 
	stock_out=stock_in 
where 
	id_=@id_", new DbParam[] { new DbParam("id_", availabilities[i].Value1) });

		// The kept row is left as it is when its remaining stock equals the change after rounding
		// to decimals. For example, with 2 decimals, stock_out 5.004 and a change of 5, the
		// difference 0.004 rounds to 0.00, so its id is returned without a write. Otherwise its
		// stock_in is set to stockChange.
		var last = availabilities[availabilities.Length - 1];

		// доступный приход не изменился
		if (Number.IsZero(Math.Round(Math.Abs(last.Value2 - stockChange), decimals)))
			return last.Value1;

		// отредактировали доступный приход
		dataProvider.ExecuteNonQuery(@"update 
	tbldokumentisubekti 
set 
	stock_in=@stock_in_real
where 
	id_=@id_", params1.Union(new[] { new DbParam("stock_in_real", stockChange), new DbParam("id_", last.Value1) }).ToArray());

		return last.Value1;
	}

	/// <summary>
	/// Marks each listed availability row as used up by copying stock_in into stock_out, running
	/// one statement per id. An empty array runs nothing.
	/// </summary>
	public void DeleteItemAvailability(params long[] ids)
	{
		foreach (var id in ids)
			dataProvider.ExecuteNonQuery(@"
update 
	tbldokumentisubekti 
set 
	stock_out=stock_in 
where 
	id_=@id_", new DbParam[] { new DbParam("id_", id) });
	}

	/// <summary>
	/// Counts the operation rows for the item whose sh_mozrdili flag is 1. The limit of 1000 is
	/// written into the text with the invariant culture so no group separator appears.
	/// </summary>
	public long GetOperationsCountByItemId(long itemId)
	{
		return dataProvider.ExecuteScalar<long>(string.Format(@"
select 
	count(id_) as count_ 
from 
	tbldokumentisubekti  
where 
	tow=@item_id and 
	sh_mozrdili = 1 
limit 0, {0}", 1000.ToString(CultureInfo.InvariantCulture)), new DbParam("item_id", itemId));
	}

	/// <summary>
	/// Returns the type and id of up to 1000 operations where the item sits on either the
	/// mosalebidan or the mosalebamde side. Type 91 is excluded, and only rows with sh_mozrdili set
	/// to 1 are included.
	/// </summary>
	public List<ObjectsContainer<OperationType, long>> GetAllOperationsByItemId(long itemId)
	{
		return dataProvider.ExecuteList<ObjectsContainer<OperationType, long>>(string.Format(@"
select 
	stt as operation_type, 
	id_ as operation_id 
from 
	tbldokumentisubekti d 
left outer join 
	tblmqonelebi b on d.mqoneli=b.momxmareblis_kodi or d.mqoneli=b.gankuTilebis_kodi 
where 
	(d.mosalebidan=@item_id or d.mosalebamde=@item_id) and 
	(stt  > 99 or (id_ <> ID_ and stt =5)) and 
	stt  <> 91 and 
	sh_mozrdili = 1 
limit 0, {0}", 1000.ToString(CultureInfo.InvariantCulture)), new DbParam("item_id", itemId));
	}

	public DataQueryResult ReportOperationsSummary(DataQuery query, int decimals, OperationType[] operationTypes)
	{
		// A null or empty type list returns an empty result for the query without going to the
		// database.
		if (operationTypes == null || operationTypes.Length == 0)
			return new DataQueryResult(query);

		// Casts each operation type to its integer value for the SQL in-list. For example, types
		// whose values are 2 and 5 become "2,5".
		var operationsClause = string.Join(",", operationTypes.Select(type => (int)type));

		return dataProvider.ExecuteDataQuery(query, string.Format(@"
select 
	d.ID_										as {0}, 
	d.id_										as {1},	
	companies.pavadinimi						as {2},
	d.tarigi									as {3},
	d.stt										as {4},
	d.tow										as {5},
	-- Quantity
	{6}											as {7},
	-- Price in (may be for review: this does not account for the VAT exemption checkbox, and for negative price columns)
	{8}											as {9},
	-- Price out
	{10}										as {11}

from 
	tbldokumentebi d 
	left outer join tbpartners as companies on companies.kodi = mosalebamde 
where 
	(d.stt >99 or d.isrulad  <> 3) and d.mod_= 2 and (d.stt in ({12}))
limit 0, {13}", fieldTranslations.GetFieldAlias(DataField.OperationId), fieldTranslations.GetFieldAlias(DataField.OperationNumber), fieldTranslations.GetFieldAlias(DataField.OperationPartner), fieldTranslations.GetFieldAlias(DataField.OperationDate), fieldTranslations.GetFieldAlias(DataField.DocumentOperationType), fieldTranslations.GetFieldAlias(DataField.DocumentDetailLocalItemId), dataProvider.GetOperationDetailMeasureColumn(), fieldTranslations.GetFieldAlias(DataField.DocumentDetailQuantity), dataProvider.GetOperationDetailPriceOut(query), fieldTranslations.GetFieldAlias(DataField.DocumentDetailPriceOut), fieldTranslations.GetFieldAlias(DataField.DocumentDetailTotalOut), ResourceStrings.GetString(-936561345), operationsClause, decimals), new DbParam[0]);
	}

	/// <summary>
	/// Updates all currencies' exchange rates to the provided value when a base currency is changed.
	/// </summary>
	/// <param name="oldRate">The old base currency's exchange rate.</param>
	/// <param name="oldCurrencyId">The currency ID of the active local currency before it was changed (what the warehouse switched from).</param>
	/// <param name="newCurrencyId">The currency ID of the new local currency (what the warehouse switched to).</param>
	public void UpdateAllCurrenciesExchangeRates(double oldRate, long oldCurrencyId, long newCurrencyId)
	{
		// Rescales every currency's localCurrency_Price by oldRate divided by the old currency's
		// own price. For example, with oldRate 2, a stored price of 4 and an old currency price of
		// 8, the result is 2 * 4 * (1/8) = 1.
		dataProvider.ExecuteNonQuery(@"update tblcurrency set tblcurrency.localCurrency_Price = @old_rate * localCurrency_Price * /* division intentionally by @old_rate to be sure on the safe side */ (select 1/localCurrency_Price from tblcurrency as old_currency where Id = @old_currency_id);", new DbParam("old_rate", oldRate), new DbParam("old_currency_id", oldCurrencyId), new DbParam("new_currency_id", newCurrencyId));
	}

	/// <summary>
	/// Updates partners' preferred currencies when the base currency is changed.
	/// </summary>
	/// <param name="oldCurrencyId">The currency ID of the active local currency before it was changed (what the warehouse switched from).</param>
	/// <param name="newCurrencyId">The currency ID of the new local currency (what the warehouse switched to).</param>
	public void UpdatePartnerPreferredCurrency(long oldCurrencyId, long newCurrencyId)
	{
		// Gathers all changes before opening the transaction, so the reads run outside it and only
		// the commits run inside.
		var partners = Partner.GetAll(null, null, false);

		// Pairs each property with its new currency. Partners that preferred the old currency move
		// to the new one and those that preferred the new one move to the old, which swaps the
		// two. Only the first preferred-currency property of each partner is looked at, and
		// partners without one are skipped.
		var preferredCurrenciesToUpdate = new List<(PartnerPreferredCurrencyProperty property, long currencyId)>();
		foreach (var partner in partners) {
			var currency = PartnerProperty.GetAll(partner.Id, null, null, null).OfType<PartnerPreferredCurrencyProperty>().FirstOrDefault();
			if (currency == null) 
				continue;
			if (currency.CurrencyId == oldCurrencyId)
				preferredCurrenciesToUpdate.Add((currency, newCurrencyId));
			else if (currency.CurrencyId == newCurrencyId)
				preferredCurrenciesToUpdate.Add((currency, oldCurrencyId));
		}

		// All commits share one ReadCommitted transaction, and Complete is called only after every
		// property has been committed.
		using (var t = new DbTransaction(dataProvider, IsolationLevel.ReadCommitted))
		{
			foreach (var (property, currencyId) in preferredCurrenciesToUpdate)
			{
				property.CurrencyId = currencyId;
				property.CommitChanges();
			}

			t.Complete();
		}
	}

	/// <summary>
	/// Updates goods' prices when global price change is used.
	/// </summary>
	/// <param name="percentage">The integer percentage to increase the prices with.</param>
	public void UpdateGoodsPrices(double percentage)
	{
			// Looks up the physical names of the six range prices and five range VAT columns,
			// because the statement is built from these names rather than from fixed columns.
			var fieldsTable = dataProvider.FieldsTable;
			var rangePrice1 = fieldsTable.GetFieldName(DataField.GoodRangePrice1);
			var rangePrice2 = fieldsTable.GetFieldName(DataField.GoodRangePrice2);
			var rangePrice3 = fieldsTable.GetFieldName(DataField.GoodRangePrice3);
			var rangePrice4 = fieldsTable.GetFieldName(DataField.GoodRangePrice4);
			var rangePrice5 = fieldsTable.GetFieldName(DataField.GoodRangePrice5);
			var rangePrice6 = fieldsTable.GetFieldName(DataField.GoodRangePrice6);
			var range1Vat = fieldsTable.GetFieldName(DataField.GoodRange1Vat);
			var range2Vat = fieldsTable.GetFieldName(DataField.GoodRange2Vat);
			var range3Vat = fieldsTable.GetFieldName(DataField.GoodRange3Vat);
			var range4Vat = fieldsTable.GetFieldName(DataField.GoodRange4Vat);
			var range5Vat = fieldsTable.GetFieldName(DataField.GoodRange5Vat);

			// Each listed column becomes value * (100 + percentage) / 100, rounded to 4 decimals.
			// For example, 12.5 with a percentage of 10 becomes 13.75, and a negative percentage
			// lowers prices the same way.
			dataProvider.ExecuteNonQuery(@"
update_of_price_tbl set "
									 + rangePrice1 + " = round(" + rangePrice1 + " * (100 + @percentage)/100, 4), "
									 + rangePrice2 + " = round(" + rangePrice2 + " * (100 + @percentage)/100, 4), "
									 + rangePrice3 + " = round(" + rangePrice3 + " * (100 + @percentage)/100, 4), "
									 + rangePrice4 + " = round(" + rangePrice4 + " * (100 + @percentage)/100, 4), "
									 + rangePrice5 + " = round(" + rangePrice5 + " * (100 + @percentage)/100, 4), "
									 + rangePrice6 + " = round(" + rangePrice6 + " * (100 + @percentage)/100, 4), "
									 + range1Vat + " = round(" + range1Vat + " * (100 + @percentage)/100, 4), "
									 + range2Vat + " = round(" + range2Vat + " * (100 + @percentage)/100, 4), "
									 + range3Vat + " = round(" + range3Vat + " * (100 + @percentage)/100, 4), "
									 + range4Vat + " = round(" + range4Vat + " * (100 + @percentage)/100, 4), "
									 + range5Vat + " = round(" + range5Vat + " * (100 + @percentage)/100, 4);", new DbParam("percentage", percentage));
	}

	/// <summary>
	/// Updates item prices per location when global price change is used.
	/// </summary>
	/// <param name="percentage">The integer percentage to increase the prices with.</param>
	public void UpdateGoodsPropertiesItemLocationPrice(double percentage)
	{
			var fieldsTable = dataProvider.FieldsTable;
			var value1 = fieldsTable.GetFieldName(DataField.GoodPropertyValue1);
			var dataType = fieldsTable.GetFieldName(DataField.GoodPropertyDataType);
			var type = fieldsTable.GetFieldName(DataField.GoodPropertyType);
			
			// Applies the same rounded percentage formula to the first value of goods properties,
			// limited to rows with data type 3 whose type matches the item-location price type id,
			// passed as a string.
			dataProvider.ExecuteNonQuery(@"
update_of_price_tbl set " + value1 + " = round(" + value1 + @" * (100 + @percentage)/100, 4)
where " + dataType + " = 3 and " + type + " = @type",
								 new DbParam("percentage", percentage), new DbParam("type", ItemLocationPriceProperty.StaticTypeId.ToString()));
	}

	/// <summary>
	/// Updates sales prices when global price change is used.
	/// </summary>
	/// <param name="percentage">The integer percentage to increase the prices with.</param>
	public void UpdateStorePrices(double percentage)
	{
		// Scales the retail price column by (100 + percentage) / 100 and rounds it to 4 decimals,
		// the same formula used for goods prices.
		var priceRetail = dataProvider.FieldsTable.GetFieldName(DataField.ItemPriceRetail);

		dataProvider.ExecuteNonQuery(@"
update_of_lms_by_percentage_tbl set " + priceRetail + " = round(" + priceRetail + " * (100 + @percentage)/100, 4);",
								 new DbParam("percentage", percentage));
	}

	public List<DateTime> GetPromotionOperationDates()
	{
		// Promotion operations are stored as type 105 and as 1105 and 2105. This returns the
		// distinct dates of those operations, newest first.
		const int type = 105;
		var startType = 1000 + type;
		var endType = 2000 + type;

		return dataProvider.ExecuteList<DateTime>(string.Format(@"
select
	tarigi as date
from
	tbldokumentebi
where
	stt ={0} or stt in ({1}, {2})
group by
	date
order by
	date desc", type, startType, endType));
	}

	public void UpdatePromotionOperationsByDate(DateTime date, double percentage, long oldCurrencyId, long newCurrencyId, double oldCurrencyRate, ManualResetEvent cancellationToken)
	{
		// WaitOne(1) waits at most one millisecond, so a signalled event makes the method return
		// before any write and an unsignalled one adds almost no delay.
		if (cancellationToken.WaitOne(1)) return;

		var changeType = 105;
		var changeTypeStart = 1000 + changeType;
		var changeTypeEnd = 2000 + changeType;

		// Limited to promotion operations, types 105, 1105 and 2105, on exactly the given date.
		// Each foreign-currency sale price grows by the percentage, for example 200 with 5 becomes
		// 210.
		dataProvider.ExecuteNonQuery(string.Format(@"
update
	tbldokumentisubekti s inner join tbldokumentebi d on d.ID_ =s.ID_ 
set
	s.currency_id				= ((percent_of_lms_tbl + 100.0)/100)	 * "
+ @"	IF(s.currency_id = d.ID_ OR d.currency = 0, s.currency_id, 
IF(s.currency_id = @new_currency_id, @new_currency_id, IF( s.currency_id = @old_currency_id, @old_currency_id, s.currency_id))),
	s.price_out_in_foreign_currency = s.price_out_in_foreign_currency + (s.price_out_in_foreign_currency * (@percentage / 100))
where
	(d.stt ={0} or d.stt in ({1}, {2})) and d.tarigi  =@date", changeType, changeTypeStart, changeTypeEnd), new DbParam("date", date), new DbParam("percentage", percentage), new DbParam("old_currency_id", oldCurrencyId), new DbParam("new_currency_id", newCurrencyId), new DbParam(ResourceStrings.GetString(-936536070), oldCurrencyRate));
	}

	public List<DateTime> GetAdvancePaymentDates()
	{
		// Returns the distinct dates, newest first, of operations with the same eight type codes
		// that UpdateAdvancePaymentsByDate filters on.
		return dataProvider.ExecuteList<DateTime>(string.Format(@"
select
	tarigi as date
from
	tbldokumentebi
where
	stt in (1036, 2036, 1071, 2071, 1072, 2072, 1106, 2106)
group by
	date
order by
	date desc", (1000 + 36), (2000 + 36), (1000 + 71), (2000 + 71), (1000 + 72), (2000 + 72), (1000 + 106), (2000 + 106)));
	}

	public void UpdateAdvancePaymentsByDate(DateTime date, double percentage, long oldCurrencyId, long newCurrencyId, double oldCurrencyRate, ManualResetEvent cancellationToken)
	{
		// Changes are skipped once the cancellation event is signalled. The update touches detail
		// rows of the eight advance-payment type codes on exactly the given date and raises
		// price_out_in_foreign_currency by the percentage.
		if (cancellationToken.WaitOne(1)) return;

		dataProvider.ExecuteNonQuery(string.Format(@"
update
	tbldokumentisubekti s inner join tbldokumentebi d on d.ID_ =s.ID_ 
set
	s.currency_id				= ((percent_of_lms_tbl + 100.0)/100)	 * localCurrency_Price 
, 	s.price_out_in_foreign_currency = s.price_out_in_foreign_currency + (s.price_out_in_foreign_currency * (@percentage / 100))
where
	(d.stt in (1036, 2036, 1071, 2071, 1072, 2072, 1106, 2106))
and d.tarigi =@date", (1000 + 36), (2000 + 36), (1000 + 71), (2000 + 71), (1000 + 72), (2000 + 72), (1000 + 106), (2000 + 106)), new DbParam("date", date), new DbParam("percentage", percentage), new DbParam("old_currency_id", oldCurrencyId), new DbParam("new_currency_id", newCurrencyId), new DbParam(ResourceStrings.GetString(-936536070), oldCurrencyRate));
	}

	/// <param name="includePromotions">Should promotions be included in the query.</param>
	public List<DateTime> GetOperationDates(bool includePromotions = true)
	{
		// When includePromotions is true, the filter leaves out promotion types 105, 1105 and
		// 2105. When it is false the filter stays empty and every date is returned.
		var operationsFilter = string.Empty;
		if (includePromotions)
		{
			var type = 105;
			var startType = 1000 + type;
			var endType = 2000 + type;

			operationsFilter = string.Format(@"and stt not in ({0}, {1}, {2})", type, startType, endType);
		}

		// The bare "1" keeps the WHERE clause valid whether or not the "and ..." filter is added
		// after it.
		return dataProvider.ExecuteList<DateTime>(@"
select
	tarigi as date
from
	tbldokumentebi
where
	1 " + operationsFilter + @"
group by
	date
order by
	date desc");
	}

	public void UpdateOperationsByDate(DateTime date, double percentage, long oldCurrencyId, long newCurrencyId, double oldCurrencyRate, ManualResetEvent cancellationToken)
	{
		// Updates detail rows of every operation on the date except promotion types, which is the
		// complement of UpdatePromotionOperationsByDate, and raises foreign-currency sale prices
		// by the percentage.
		if (cancellationToken.WaitOne(1)) return;

		var changeType = 105;
		var changeTypeStart = 1000 + changeType;
		var changeTypeEnd = 2000 + changeType;

		dataProvider.ExecuteNonQuery(string.Format(@"
update
	tbldokumentisubekti s
inner join
	tbldokumentebi d
on
	d.ID_ =s.ID_ 
set
	s.currency_id				= ((percent_of_lms_tbl + 100.0)/100)	 * "
+ @"	IF(s.currency_id = d.ID_ OR d.currency = 0, s.currency_id, 
IF(s.currency_id = @new_currency_id, @new_currency_id, IF( s.currency_id = @old_currency_id, @old_currency_id, s.currency_id))),
	s.price_out_in_foreign_currency = s.price_out_in_foreign_currency + (s.price_out_in_foreign_currency * (@percentage / 100))
where
	not(d.stt ={0} or d.stt in ({1}, {2}))
	and d.tarigi =@date", changeType, changeTypeStart, changeTypeEnd),new DbParam("date", date), new DbParam("percentage", percentage), new DbParam("old_currency_id", oldCurrencyId), new DbParam("new_currency_id", newCurrencyId), new DbParam(ResourceStrings.GetString(-936536070), oldCurrencyRate));

		// Cancellation is checked again between the two statements, so a signal after the first
		// update skips the tblmal update that follows.
		if (cancellationToken.WaitOne(1))
			return;

		// The range runs from midnight of the date up to but not including midnight of the next day,
		// so the time of day on the stored values is ignored.
		var dateFrom = date.Date;
		var dateTo = date.Date.AddDays(1);

		// Updates tblmal rows in the day range whose shig_cod is nonzero and whose inv_repdan is
		// 0, keeping only those with stt_operaciis_tipi 5 or a joined document of type 54.
		dataProvider.ExecuteNonQuery(@"
update tblmal as m
	left outer join tbldokumentebi as d on(m.shig_cod = d.ID_) 
set"
+ @"			m.price_out	= ((arjebi + 100.0)/100)	 * m.price_out 
WHERE
	m.tarigi >=@from and m.tarigi <@to and m.shig_cod <> 0  and m.inv_repdan = 0 and (stt_operaciis_tipi = 5 or(d.stt = 54 and m.inv_repdan= 0 ));", new DbParam("percentage", percentage), new DbParam("from", dateFrom), new DbParam("to", dateTo));
	}

	public List<DateTime> GetPaymentDates()
	{
		// Uses the same eight type codes as GetAdvancePaymentDates and UpdatePaymentsByDate,
		// returning distinct dates newest first.
		return dataProvider.ExecuteList<DateTime>(string.Format(@"
select
	tarigi as date
from
	tbldokumentebi
where
	stt in (1036, 2036, 1071, 2071, 1072, 2072, 1106, 2106)
group by
	date
order by
	date desc", (1000 + 36), (2000 + 36), (1000 + 71), (2000 + 71), (1000 + 72), (2000 + 72), (1000 + 106), (2000 + 106)));
	}

	public void UpdatePaymentsByDate(DateTime date, double percentage, long oldCurrencyId, long newCurrencyId, double oldCurrencyRate, ManualResetEvent cancellationToken)
	{
		if (cancellationToken.WaitOne(1)) return;

		// Runs after the cancellation check. It limits the update to detail rows of the eight
		// payment type codes on exactly the given date and raises foreign-currency sale prices by
		// the percentage.
		dataProvider.ExecuteNonQuery(string.Format(@"
update
	tbldokumentisubekti s inner join tbldokumentebi d on d.ID_ =s.ID_ 
set
	s.currency_id				= ((percent_of_lms_tbl + 100.0)/100)	 * "
+ @"	IF(s.currency_id = d.ID_ OR d.currency = 0, s.currency_id, 
IF(s.currency_id = @new_currency_id, @new_currency_id, IF( s.currency_id = @old_currency_id, @old_currency_id, s.currency_id))),
	s.price_out_in_foreign_currency = s.price_out_in_foreign_currency + (s.price_out_in_foreign_currency * (@percentage / 100))
where
	(d.stt in (1036, 2036, 1071, 2071, 1072, 2072, 1106, 2106))
and d.tarigi =@date", (1000 + 36), (2000 + 36), (1000 + 71), (2000 + 71), (1000 + 72), (2000 + 72), (1000 + 106), (2000 + 106)), new DbParam("date", date), new DbParam("percentage", percentage), new DbParam("old_currency_id", oldCurrencyId), new DbParam("new_currency_id", newCurrencyId), new DbParam(ResourceStrings.GetString(-936536070), oldCurrencyRate));
	}

	public List<DateTime> GetCashBookDates()
	{
		// Returns each distinct cash_time value, newest first. UpdateCashBookByDate matches on
		// cash_time by exact equality, so passing these values back matches their rows as they
		// are.
		return dataProvider.ExecuteList<DateTime>(@"
select
	cash_time as date
from 
	tblcashbook
group by
	date 
order by 
	date desc");
	}

	public void UpdateCashBookByDate(DateTime date, double percentage, ManualResetEvent cancellationToken)
	{
		if (cancellationToken.WaitOne(1)) return;

		// Only rows whose cash_time equals the date exactly are changed, so any time-of-day part
		// must match too.
		dataProvider.ExecuteNonQuery(@"
update
	tblcashbook
set
	cash_price= ((cash_info + 100.0)/100)	 * cash_price 
where	
	cash_time =@date", new DbParam("date", date), new DbParam("percentage", percentage));
	}

	public void UpdatePriceRuleFormulas(double percentage)
	{
		// Reads the id and formula text of every visible button with function 2. Each one is
		// treated as a price rule whose formula needs scaling.
		var rules = dataProvider.ExecuteList<ObjectsContainer<long, string>>(@"
select 
	ID_ as rule_id, 
	but_id as formula
from 
	tbbuttons
where 
	but_function=2 and but_visible=1", new DbParam[0]);

		foreach (var rule in rules)
		{
			var ruleId = rule.Value1;
			var json = rule.Value2;
			// A text value of "{}" is treated as a sign that the formula is held as bytes and must
			// be read again as a byte array. Any other text is scaled in place.
			if (json == "{}")
			{
				ScaleStoredFormula(ruleId, percentage);
			}
			else
			{
				// The rule is written back only when scaling produced a different string, so rules
				// without a matching number cause no write.
				var updatedJson = ScaleFormulaText(json, percentage);
				if (updatedJson != null && updatedJson != json)
					dataProvider.ExecuteNonQuery(@"
update 
	tbbuttons 
set 
	but_id=@formula  
where 
	ID_=@id_", new DbParam("formula", updatedJson), new DbParam("id_", ruleId));
			}
		}
	}

	private void ScaleStoredFormula(long ruleId, double percentage)
	{
		// Reads the same column as raw bytes. The rule id is bound as a string.
		var settings = dataProvider.ExecuteScalar<byte[]>(@"
select 
	but_id
from 
	tbbuttons
where 
	ID_=@ruleId", new DbParam("ruleId", ruleId.ToString()));

		// A null or empty value means there is nothing to scale, so the method returns.
		if (settings == null || settings.Length == 0)
			return;

		// Decodes the bytes as UTF-8, scales the text and, only when it changed, encodes it back
		// to UTF-8 bytes for storage.
		var json = Encoding.UTF8.GetString(settings);
		var updatedJson = ScaleFormulaText(json, percentage);
		if (updatedJson != null && updatedJson != json)
			dataProvider.ExecuteNonQuery(@"
update tbbuttons 
set but_id = @settings 
where ID_ = @ruleId", new DbParam("settings", Encoding.UTF8.GetBytes(updatedJson)), new DbParam("ruleId", ruleId.ToString()));
	}

	/// <summary>
	/// Uses regex to update the formula's JSON string so that we don't have to create a JsonObject and work with that when we ultimately need the single string value 
	/// </summary>
	/// <example>
	/// <code> <![CDATA[
	/// \"a\":"-1.234567"
	/// ]]> </code>
	/// </example>
	/// <param name="percentage">Value to divide by.</param>
	private string ScaleFormulaText(string json, double percentage)
	{
		// Null or empty input comes back unchanged.
		if (string.IsNullOrEmpty(json)) return json;

		// Master editor
		var masterMatch = System.Text.RegularExpressions.Regex.Match(json, "\"a\":\"([^\\\"]*)\"");
		// The "a" value is parsed with the invariant culture, so a non-numeric value makes
		// double.Parse throw. Values within 1e-7 of zero are left alone and the check moves on to
		// the "p"/"q" form.
		if (masterMatch.Success)
		{
			var master = double.Parse(masterMatch.Groups[1].Value, CultureInfo.InvariantCulture);

			if (Math.Abs(master) > 0.0000001)
			{
				// Divides rather than multiplies, for example "a":"12.5" with a percentage of 2.5
				// becomes "a":"5". Replace swaps every occurrence of the matched prefix, and the
				// rest of the string after the number is kept.
				var result = master / percentage;

				return json.Replace("\"a\":\"" + masterMatch.Groups[1].Value, "\"a\":\"" + result.ToString(CultureInfo.InvariantCulture));
			}
		}

		// Normal editor
		var parentMatch = System.Text.RegularExpressions.Regex.Match(json, "\"p\":\"([^\\\"]*)\",\\\"q\\\":\\\"([^\\\"]*)\\\"\"");
		// The "p"/"q" form captures both values but scales only the q value, using the p text as
		// an anchor so the replacement hits the q that follows it.
		if (parentMatch.Success)
		{
			var parentPart = parentMatch.Groups[1].Value;
			var parentValue = double.Parse(parentMatch.Groups[2].Value, CultureInfo.InvariantCulture);
			if (Math.Abs(parentValue) > 0.0000001)
			{
				var result = parentValue / percentage;

				// Example: with q 10 and a percentage of 4, the q text becomes "2.5". The result
				// is written with the invariant culture so the separator stays '.'.
				return json.Replace(parentPart + "\",\"q\":\"" + parentMatch.Groups[2].Value, parentPart + "\",\"q\":\"" + result.ToString(CultureInfo.InvariantCulture));
			}
		}

		// When neither form matched, or the matched value was near zero, the input is returned as
		// it is and the callers skip the write.
		return json;
	}

	public LazyListModel<T> GetAllDebitNotes<T>(DataQuery query)
	{
		// Selects debit notes, stored as operations with stt 100 and isrulad below 4, joined to
		// their partner by debitnote_id. The select list and grouping come from the provider, so
		// the two must name matching columns.
		var sql = string.Format(@"
select
	{0}
from
	tbldokumentebi debit_notes
	left outer join tbpartners joinedCompanies on debitnote_id=joinedCompanies.kodi
where
	stt  = 100 and isrulad < 4
group by
	{1}", dataProvider.OperationMainLocationPartnerAliases, dataProvider.OperationMainLocationPartnerGroupBy);
		
		return dataProvider.ExecuteDataQuery<T>(query, sql, new DbParam[0]);
	}

	public T GetDebitNoteDocumentById<T>(long id)
	{
		// Returns the first document whose ID_ equals the id, with the default document aliases
		// plus the user field.
		return dataProvider.ExecuteObject<T>(@"
select
	" + dataProvider.DocumentDefaultAliases + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentUserField) + @"
from 
	tbldokumentebi
where 
	ID_=@id_
limit 0, 1", new DbParam("id_", id));
	}

	public T GetDebitNoteDocumentByNumber<T>(long internalNumber)
	{
		// Matches the internal number against id_ converted to a long. The numeric test comes
		// first so rows with non-numeric id_ values drop out before the cast is compared.
		return dataProvider.ExecuteObject<T>(@"
select
	" + dataProvider.DocumentDefaultAliases + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentUserField) + @"
from 
	tbldokumentebi
where 
" + dataProvider.GetIsNumericStatement("id_") + @"
and
" + dataProvider.GetCastAsLongStatement("id_") + @" = @id", new DbParam("id", internalNumber));
	}

	public T[] GetAllDebitNoteDocumentsByExternalNumber<T>(long externalNumber)
	{
		// Same lookup against the id column for the external number. Several documents can share
		// it, so all matches are returned as an array.
		return dataProvider.ExecuteArray<T>(@"
select
	" + dataProvider.DocumentDefaultAliases + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentUserField) + @"
from 
	tbldokumentebi
where 
" + dataProvider.GetIsNumericStatement("id") + @"
and
" + dataProvider.GetCastAsLongStatement("id") + @" = @id", new DbParam("id", externalNumber));
	}

	public DataQueryResult ReportDebitNotesIssued(DataQuery query)
	{
		// The location column uses the sum of mosalebidan and mosalebamde when messid is 0 and
		// neither side is '0', and uses messid otherwise. The register id is the part of id_ after
		// its last '/', cast to a long.
		var tsql = @"
select distinct
	" + dataProvider.GetCastAsLongStatement("debit_notes.id_") + @" as tbdebitnotes_ord_id ,
	" + fieldTranslations.GetFieldAlias(DataField.DocumentNumber) + @",
	case when (messid = 0) and mosalebamde <> '0' and mosalebidan <> '0' then (mosalebidan + mosalebamde) else messid end as " + fieldTranslations.GetFieldAlias(DataField.DocumentLocationId) + @",
	-- Cash register
	" + dataProvider.GetCastAsLongStatement("SUBSTRING_INDEX(debit_notes.id_,'/',-1)") + @" as " + fieldTranslations.GetFieldAlias(DataField.DocumentRegisterId) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDate) + @",
	stt as " + fieldTranslations.GetFieldAlias(DataField.DocumentOperationType) + @",
	debitnote_id as " + fieldTranslations.GetFieldAlias(DataField.DocumentCompanyId) + @",
	companies.pavadinimi as " + fieldTranslations.GetFieldAlias(DataField.DocumentPartnerName) + @",
	tow as " + fieldTranslations.GetFieldAlias(DataField.DocumentDetailLocalItemId) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDetailPriceIn) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDetailInc) + @",
	" + dataProvider.GetOperationDetailTotalIn(query) + @" as " + fieldTranslations.GetFieldAlias(DataField.DocumentDetailTotalIn) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDetailVatIn) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDetailVatOut) + @",
	" + dataProvider.GetOperationDetailTotalOut(query) + @" as " + fieldTranslations.GetFieldAlias(DataField.DocumentDetailTotal) + @"
from
	tbldebitnotes debit_notes left outer join
	tbldokumentebi operations on operations.ID_=debit_notes.operations_tableid left outer join
	tbcurrencies on currencyid=tbcurrencies.xid1 left outer join
	tbpartners companies on debitnote_id=companies.kodi
";

		// Sets the query's id to the purchase-receipt document id and fixes the document type to
		// PurchaseReceipt before it runs, so every row in the result carries that type.
		query.SetId(
			DbTable.PurchaseReceipt,
			DataField.DocumentId)
			.SetConstant(DataField.DocumentType, DocumentType.PurchaseReceipt);
		
		return dataProvider.ExecuteDataQuery(query, tsql, new DbParam[0]);
	}

	public List<long> GetUsedLocationIdsBefore(DateTime date)
	{
		// Includes documents dated on or before the date. UNION ALL keeps duplicates, so a
		// location used as both source and target appears at least twice.
		return dataProvider.ExecuteList<long>(@"
(select
	mosalebamde as location_id
from
	tbldokumentebi
where
	tarigi <= @saldo_date and mosalebamde != 0
group by
	mosalebamde)
UNION ALL
(select
	mosalebidan as location_id
from
	tbldokumentebi
where
	tarigi <= @saldo_date and mosalebidan != 0
group by
	mosalebidan)", new DbParam("saldo_date", date));
	}

	public void DeleteOperationNumberReservations(ManualResetEvent cancellationToken)
	{
		// Deletes reservations in batches capped by the provider's LimitDelete clause until a
		// batch removes no rows, and checks cancellation between batches so a signal stops the
		// loop early.
		while (dataProvider.ExecuteNonQuery("delete from tbcompanydataresevation " + dataProvider.LimitDelete)>0)
		{
			if (cancellationToken.WaitOne(1))
			{
				return;
			}
		}
	}

	public List<ObjectsContainer<long, long, double, double, double, long, string, long>> GetStoreAvailability(long? itemLotId = null, long? itemId = null, double? stock = null, long? locationId = null, string supplierInvoiceNumber = null, int? decimals = null, params long[] ids)
	{
		// The parameter names cross over: item_id carries itemLotId and is matched to id_, while
		// itemLotId carries itemId and is matched to tow. Each parameter is bound even when its
		// filter is not added.
		var commandArgs = new[]
			{
				new DbParam("item_id", itemLotId),
				new DbParam("itemLotId", itemId),
				new DbParam("stock", stock),
				new DbParam("location_id", locationId),
				new DbParam("supplier_invoice_number", supplierInvoiceNumber)
			};

		var queryClauses = new List<string>();
		if (itemLotId.HasValue)
			queryClauses.Add("id_=@item_id");
		if (itemId.HasValue)
			queryClauses.Add("tow=@itemLotId");

		// The stock filter needs both values, and its threshold depends only on decimals. For
		// example, 2 decimals gives stock_out >= 0.005, while the stock value itself only turns
		// the filter on.
		if (stock.HasValue && decimals.HasValue)
		{
			var numberFormat = new NumberFormatInfo { NumberGroupSeparator = string.Empty, NumberDecimalSeparator = "." };
			var rounded = (Math.Pow(10, -decimals.Value) * 0.5);
			var roundedString = rounded.ToString(numberFormat);

			queryClauses.Add("stock_out>=" + roundedString);
		}

		if (locationId.HasValue)
			queryClauses.Add("sub_magazina=@location_id");

		if (supplierInvoiceNumber != null)
			queryClauses.Add("id_msasalebidan=@supplier_invoice_number");

		// The ids are written into the text with the invariant culture. They are combined with
		// "and" alongside a supplier invoice number, so when both are given a row must meet both.
		if (ids.Length != 0)
			queryClauses.Add("id_msasalebidan in (" + string.Join(",", ids.Select(all => all.ToString(CultureInfo.InvariantCulture))) + ")");

		// With no filters at all, the statement returns every row of the table.
		var where = queryClauses.Count > 0
			? " where " + string.Join(" and ", queryClauses)
			: string.Empty;

		return dataProvider.ExecuteList<ObjectsContainer<long, long, double, double, double, long, string, long>>(@"
select 
	id_															as Value1, 
	tow															as Value2, 
	stock_in													as Value3, 
	stock_out													as Value4, 
	stock_available_lot											as Value5, 
	sub_magazina												as Value6, 
	id_msasalebidan												as Value7, 
	shemomsula													as Value8
from 
	tbldokumentisubekti"  + where, commandArgs);
	}
}
