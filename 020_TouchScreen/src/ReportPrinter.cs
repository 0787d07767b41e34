using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

internal partial class ReportPrinter
{
   protected readonly bool ForAllUsers;
   protected readonly string Title;

   protected ReportPrinter(bool forAllUsers, string title)
   {
      ForAllUsers = forAllUsers;
      Title = title;
   }

   /// <summary>
   /// Builds the base query for every report. With ForAllUsers, rows are limited to the given
   /// payment type and the user is not filtered. Otherwise rows are limited to the logged-in user
   /// and the payment type is not filtered. The OperationOption flag filter is added only when
   /// isTransactionList is false; the transaction-list reports add their own TransactionTypeId
   /// filter instead.
   /// </summary>
   private DataQuery GetDataQuery(DataField userIdField, DataField paymmentTypeIdField, long paymentTypeId, bool isTransactionList)
   {
      DataQuery dataQuery = ReportProvider.CreateDataQuery();
      if (ForAllUsers)
      {
         // ShowColumns is false here, so the location column is kept out of the printed
         // columns. The user branch below sets it to true. Every caller hands the till's location
         // as paymentTypeId, so the rows are those of that location.
         dataQuery.Filters.Add(new DataFilter(DataFilterLogic.Same, new DbField[] { DataField.LocationId }) {IsValid = true, Values = new object[] { paymentTypeId }, ShowColumns = false});
      }
      else
      {
         // Reads BusinessDomain.LoggedInUser when the query is built, so the report follows
         // whoever is logged in at that moment.
         dataQuery.Filters.Add(new DataFilter(DataFilterLogic.Same, new DbField[] { userIdField }) {IsValid = true, Values = new object[] { BusinessDomain.LoggedInUser.Id }, ShowColumns = true});
      }
      // The rows of the business day: this program keeps no mark of what an earlier end of day closed.
      dataQuery.Filters.Add(new DataFilter(DataFilterLogic.GreaterOrEqual, new DbField[] { DataField.OperationDate }) {IsValid = true, Values = new object[] { BusinessDomain.Today }, ShowColumns = false});
      // Default ordering is by daily number ascending. Callers that want a different order
      // overwrite OrderBy and OrderDirection after this returns.
      dataQuery.OrderBy = DataField.DailyNumber;
      dataQuery.OrderDirection = SortDirection.Ascending;
      return dataQuery;
   }
   /// <summary>
   /// Maps a report command to its printing routine. It first shows the caption through changeText
   /// and then prints. It returns false only for commands it does not handle, so the caller can
   /// fall back. The X and Z reports ignore paymentTypeId and setTotalAmount.
   /// </summary>
   protected bool TryPrintReport(ReportTypes command, Action<string> changeText, long paymentTypeId, Action<double> setTotalAmount)
   {
      switch (command)
      {
         case ReportTypes.SalesBySalesOperators:
            changeText(Translator.GetString("Igralci po blagajnikih"));
            GetSalesByUser(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintSalesByCustomPaymentType:
            changeText(Translator.GetString("Promet po vrstah plačila in blagajniku"));
            GetTurnoverByUserAndPaymentMethod(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintSalesByOperatorAndPaymentType:
            changeText(Translator.GetString("Promet in količine po blagajnikih in plačilnih sredstvih"));
            GetTurnoverAndQuantityByPaymentMethod(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintSalesByLocation:
            changeText(Translator.GetString("Prodaja po lokcijah"));
            GetSalesByRestaurantLocations(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintSalesByItem:
            changeText(Translator.GetString("Prodaja po artiklih skupaj"));
            GetSalesByItems(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintSalesByItemGroup:
            changeText(Translator.GetString("Prodaja po individualnih artiklih z lokacij"));
            GetSalesByItemsForOneLocation(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintSalesByMainItemGroup:
            // This case reuses the caption of SalesByItemsForOneLocation, so both commands show
            // the same text.
            changeText(Translator.GetString("Prodaja po individualnih artiklih z lokacij"));
            GetSalesByMainItemsGroups(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintCorrections:
            changeText(Translator.GetString("Popravki po vrstah"));
            GetCorrectionsTotal(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.PrintDiscounts:
            changeText(Translator.GetString("Prodaja po popustih"));
            GetSalesByDiscount(paymentTypeId, setTotalAmount);
            return true;
         case ReportTypes.XReport:
            changeText(Translator.GetString("Odpiranje predala"));
            PrintDailyXReport();
            return true;
         case ReportTypes.ZReport:
            changeText(Translator.GetString("Izpis števcev telironk"));
            PrintDailyZReport();
            return true;
         default:
            return false;
      }
   }
   private void GetSalesByUser(long paymentTypeId, Action<double> setTotalAmount)
   {
      var query = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      Print(setTotalAmount, Translator.GetString("Prodaja po blagajnikih"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportSalesByUser(query), new[]
      {
         DataField.LocationId,
         DataField.DailyNumber,
         DataField.PrefixedOperationGroupNumber,
         DataField.OperationGroupNumber,
         DataField.AmountRestaurantItemsOnPaymentMethod,
         DataField.AmountRetailItemsOnPaymentMethod,
         DataField.QuantityOfItemsOnPaymentMethod,
         DataField.QuantityOfRetailItemsOnPaymentMethod,
         DataField.AmountRestaurant,
      });
   }
   private void GetTurnoverByUserAndPaymentMethod(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.OperationUserId, DataField.PaymentTypeId, paymentTypeId, true);
      // Limits the rows to the transaction type ids 2, 16, 34 and 27. The same set is used in
      // GetTurnoverAndQuantityByPaymentMethod, so the two must be changed together. The filter is
      // not marked IsValid, unlike the filters from GetDataQuery.
      dataQuery.Filters.Add(new DataFilter(DataFilterLogic.OneOf, new DbField[] { DataField.TransactionTypeId }) {Values = new object[] { 2, 16, 34, 27 }});
      dataQuery.OrderBy = DataField.AmountRestaurant;
      dataQuery.OrderDirection = SortDirection.Descending;

      // The option passed to the data provider mirrors the flag filter chosen in GetDataQuery:
      // IsWithdrawal for all users, IsInsert for the logged-in user.
      Print(setTotalAmount, Translator.GetString("Promet po plačilih in uporabnikih"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportTurnoverByPaymentType(dataQuery), new[]
      {
         DataField.PaymentTypeName,
         DataField.AmountRestaurant,
      });
   }
   private void GetTurnoverAndQuantityByPaymentMethod(long paymentTypeId, Action<double> setTotalAmount)
   {
      var query = GetDataQuery(DataField.OperationUserId, DataField.PaymentTypeId, paymentTypeId, true);
      query.Filters.Add(new DataFilter(DataFilterLogic.OneOf, new DbField[] { DataField.TransactionTypeId }) {Values = new object[] { 2, 16, 34, 27 }});
      
      Print(setTotalAmount, Translator.GetString("Promet po plačilih in uporabnikih"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportTurnoverByUserAndPaymentType(query), new[]
      {
         DataField.SumExpr,
         DataField.SumFloat3,
         DataField.SumFloat4,
         DataField.SumFloat5,
         DataField.SumFloat6,
         DataField.SumFloat7,
         DataField.SumFloat8,
         DataField.SumFloat9,
         DataField.SumFloat10,
         DataField.SumFloat11,
         DataField.SumFloat12,
         DataField.SumFloat13,
         DataField.SumFloat14,
         DataField.SumFloat15,
         DataField.SumFloat16,
         DataField.SumFloat17,
         DataField.AmountRestaurant
      });
   }
   private void GetSalesByRestaurantLocations(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      dataQuery.OrderBy = DataField.AmountRestaurant;
      dataQuery.OrderDirection = SortDirection.Descending;
      
      Print(setTotalAmount, Translator.GetString("Prodaja po lokacijah"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportSalesByRestaurantLocations(dataQuery), DataField.AmountRestaurantItemsOnPaymentMethod, DataField.AmountRestaurant);
   }
   private void GetSalesByItems(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      // This filter has no logic or values and only hides the listed fields with ShowColumns =
      // false. OpenLocationId is hidden here, so this report groups by menu item. The next two
      // reports hide MenuItemId instead and keep OpenLocationId.
      dataQuery.Filters.Add(new DataFilter(new DbField[] { DataField.OpenUserId, DataField.CloseUserId, DataField.OpenTime, DataField.OpenLocationId, DataField.CloseTime, DataField.TableId, DataField.TableLocationId, DataField.SubLocationId, DataField.DepartmentId, DataField.RecalculatedTableId, DataField.AmountRetailItemsOnPaymentMethod, DataField.ClosePaymentAmount, DataField.OperationGroupNumber, DataField.ClosePaymentQuantity, DataField.QuantityOfRetailItemsOnPaymentMethod, DataField.CalculatedRounding }) {ShowColumns = false});
      dataQuery.OrderBy = DataField.SalesAmount;
      dataQuery.OrderDirection = SortDirection.Descending;

      Print(setTotalAmount, Translator.GetString("Prodaja po artiklih"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportSalesByItems(dataQuery), DataField.MenuItemId, DataField.QuantityOfRetailItems, DataField.SalesAmount);
   }
   private void GetSalesByItemsForOneLocation(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      dataQuery.Filters.Add(new DataFilter(new DbField[] { DataField.OpenUserId, DataField.CloseUserId, DataField.OpenTime, DataField.MenuItemId, DataField.CloseTime, DataField.TableId, DataField.TableLocationId, DataField.SubLocationId, DataField.DepartmentId, DataField.RecalculatedTableId, DataField.AmountRetailItemsOnPaymentMethod, DataField.ClosePaymentAmount, DataField.OperationGroupNumber, DataField.ClosePaymentQuantity, DataField.QuantityOfRetailItemsOnPaymentMethod, DataField.CalculatedRounding }) {ShowColumns = false});
      dataQuery.OrderBy = DataField.SalesAmount;
      dataQuery.OrderDirection = SortDirection.Descending;
      
      Print(setTotalAmount, Translator.GetString("Prodaja po artiklih"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportSalesByItems(dataQuery), DataField.OpenLocationId, DataField.QuantityOfRetailItems, DataField.SalesAmount);
   }
   private void GetSalesByMainItemsGroups(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      dataQuery.Filters.Add(new DataFilter(new DbField[] { DataField.OpenUserId, DataField.CloseUserId, DataField.OpenTime, DataField.MenuItemId, DataField.CloseTime, DataField.TableId, DataField.TableLocationId, DataField.SubLocationId, DataField.DepartmentId, DataField.RecalculatedTableId, DataField.AmountRetailItemsOnPaymentMethod, DataField.ClosePaymentAmount, DataField.OperationGroupNumber, DataField.ClosePaymentQuantity, DataField.QuantityOfRetailItemsOnPaymentMethod, DataField.CalculatedRounding }) {ShowColumns = false});
      dataQuery.OrderBy = DataField.SalesAmount;
      dataQuery.OrderDirection = SortDirection.Descending;
      
      // Prints the same columns as the single-location item report, with OpenLocationId first,
      // even though the data comes from the main item group query.
      Print(setTotalAmount, Translator.GetString("Prodaja po artiklih"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportSalesByMainItemGroups(dataQuery), DataField.OpenLocationId, DataField.QuantityOfRetailItems, DataField.SalesAmount);
   }
   private void GetCorrectionsTotal(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      // Limits the rows to cash, withdrawal and payout operations. The four totals below use only
      // these three types.
      dataQuery.Filters.Add(new DataFilter(DataFilterLogic.OneOf, new DbField[] { DataField.OperationTypeId }) {Values = new object[] { (int) OperationType.Cash, (int) OperationType.Withdrawal, (int) OperationType.Payout }});
      
      var result = BusinessDomain.DataAccessProvider.ReportCorrectionsByTotal(dataQuery);
      
      // Finds the position of each needed column in the result by matching its StrongField, taking
      // the first match. If a field is missing, its key is never added, and the lookup in the
      // projection below throws KeyNotFoundException.
      var columnIndexMap = new Dictionary<DataField, int>();
      foreach (var field in new[] { DataField.OperationTypeId, DataField.LocationId, DataField.AmountRestaurant })
         for (var i = 0; i < result.Columns.Length; i++)
            if (result.Columns[i].Field.StrongField == field)
            {
               columnIndexMap.Add(field, i);
               break;
            }

      var opsAndLocAndSum = result.Result.Select<LazyTableDataRow, Tuple<OperationType, long, double>>(row => new Tuple<OperationType, long, double>((OperationType)Convert.ToInt32(row[columnIndexMap[DataField.OperationTypeId]]), Convert.ToInt64(row[columnIndexMap[DataField.LocationId]]), Convert.ToDouble(row[columnIndexMap[DataField.AmountRestaurant]]))).ToList();
      
      List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
      // Location id 0 and location ids above 0 split each operation kind into two totals. Rows
      // with a negative location id fall into none of the four sums. For example, Cash rows (0,
      // 10.00) and (5, 3.00) give 10.00 on this line and 3.00 on the next. Each Sum is 0 when
      // nothing matches, so every line is always printed.
      keyValuePairs.Add(new KeyValuePair<string, string>(Translator.GetString("Odpiranja predala"), Currency.ToString(opsAndLocAndSum.Where(x => x.Item1 == OperationType.Cash && x.Item2 == 0).Sum(x => x.Item3))));
      keyValuePairs.Add(new KeyValuePair<string, string>(Translator.GetString("Pogodbeni konto v"), Currency.ToString(opsAndLocAndSum.Where(x => x.Item1 == OperationType.Cash && x.Item2 > 0).Sum(t => t.Item3))));
      keyValuePairs.Add(new KeyValuePair<string, string>(Translator.GetString("Pogodbeni konto iz"), Currency.ToString(opsAndLocAndSum.Where(t => (t.Item1 == OperationType.Withdrawal || t.Item1 == OperationType.Payout) && t.Item2 == 0).Sum(t => t.Item3))));
      keyValuePairs.Add(new KeyValuePair<string, string>(Translator.GetString("Sobni konto iz"), Currency.ToString(opsAndLocAndSum.Where(t => (t.Item1 == OperationType.Withdrawal || t.Item1 == OperationType.Payout) && t.Item2 > 0).Sum(t => t.Item3))));
      
      Print(setTotalAmount, Translator.GetString("Izplačila in odpiranja predala po lokacijah"), paymentTypeId, keyValuePairs.ToArray());
   }
   private void GetSalesByDiscount(long paymentTypeId, Action<double> setTotalAmount)
   {
      var dataQuery = GetDataQuery(DataField.TsSaleUserId, DataField.ClosePaymentType, paymentTypeId, false);
      dataQuery.OrderBy = DataField.DiscountId;
      dataQuery.OrderDirection = SortDirection.Descending;
      
      // DiscountId is printed in the last column, where the other reports print an amount.
      Print(setTotalAmount, Translator.GetString("Vrsta popusta"), paymentTypeId, BusinessDomain.DataAccessProvider.ReportSalesByDiscount(dataQuery), DataField.DiscountName, DataField.QuantityOfRetailItems, DataField.DiscountId);
   }

   private static void PrintDailyXReport()
   {
      // Prefers the sales data controller when it is a receipt printer controller and falls back
      // to the cash receipt printer driver. If neither exists, or the chosen one lacks the
      // command, the method returns without printing anything and without any message.
      var fiscalBoundPrinter = (BusinessDomain.DeviceManager.SalesDataControllerDriver as ICashReceiptPrinterController) ?? BusinessDomain.DeviceManager.CashReceiptPrinterDriver as ICashReceiptPrinterController;
      if (fiscalBoundPrinter == null || !fiscalBoundPrinter.SupportedCommands.Contains(DeviceCommands.DailyXReport)) return;
      
      // The fiscal call runs inside TryDeviceCommand, which in turn runs inside
      // TryReceiptPrinterCommand, so the device-level and printer-level handling both apply. The
      // report text and tax amounts returned through the ref arguments are discarded.
      BusinessDomain.DeviceManager.TryReceiptPrinterCommand(_ => BusinessDomain.DeviceManager.TryDeviceCommand(() =>
      {
         string reportData = null;
         Dictionary<FiscalPrinterTaxGroup, double> taxGroupAmounts = null;
         fiscalBoundPrinter.DailyXReport(false, out reportData, out taxGroupAmounts);
      }, false, true), true, true);
   }

   private static void PrintDailyZReport()
   {
      // Uses the same device choice as the X report. A Z report is only attempted when the device
      // lists DailyZReport among its supported commands.
      var fiscalBoundPrinter = (BusinessDomain.DeviceManager.SalesDataControllerDriver as ICashReceiptPrinterController) ?? BusinessDomain.DeviceManager.CashReceiptPrinterDriver as ICashReceiptPrinterController;
      if (fiscalBoundPrinter == null || !fiscalBoundPrinter.SupportedCommands.Contains(DeviceCommands.DailyZReport)) return;
     
      BusinessDomain.DeviceManager.TryReceiptPrinterCommand(_ => BusinessDomain.DeviceManager.TryDeviceCommand(() =>
      {
         string reportData = null;
         Dictionary<FiscalPrinterTaxGroup, double> taxGroupAmounts = null;
         fiscalBoundPrinter.DailyZReport(false, out reportData, out taxGroupAmounts);
      }, false, true), true, true);

   }
   /// <summary>
   /// Prints the drawer openings of the business day (the cash put in) of the location or of the
   /// user, whichever is given, on the customer order printer.
   /// </summary>
   protected void PrintOpenings(long? locationId, long? userId)
   {
      var dataQuery = ReportProvider.CreateDataQuery();
      dataQuery.Filters.Add(new DataFilter(DataFilterLogic.Same, new DbField[] { DataField.OperationTypeId }) {IsValid = true, Values = new object[] { (int) OperationType.Cash }});
      dataQuery.Filters.Add(new DataFilter(DataFilterLogic.GreaterOrEqual, new DbField[] { DataField.OperationDate }) {IsValid = true, Values = new object[] { BusinessDomain.Today }});
      if (locationId != null)
         dataQuery.Filters.Add(new DataFilter(DataFilterLogic.Same, new DbField[] { DataField.LocationId }) {IsValid = true, Values = new object[] { locationId.Value }});
      if (userId != null)
         dataQuery.Filters.Add(new DataFilter(DataFilterLogic.Same, new DbField[] { DataField.TsSaleUserId }) {IsValid = true, Values = new object[] { userId.Value }});

      Print(_ => { }, Translator.GetString("Odpiranja predala"), locationId ?? 0, BusinessDomain.DataAccessProvider.ReportCorrectionsByTotal(dataQuery), DataField.DailyNumber, DataField.AmountRestaurant);
   }

   /// <summary>
   /// Turns the query result into key/value report lines, using the given fields as the column
   /// order.
   /// </summary>
   private void Print(Action<double> setTotalAmount, string reportTypeString, long paymentTypeId, DataQueryResult result, params DataField[] fields)
   {
      Print(setTotalAmount, reportTypeString, paymentTypeId, Warehouse.Business.Reporting.ReceiptReport.GetReportLines(result, fields));
   }

   private void Print(Action<double> setTotalAmount, string reportTypeString, long paymentTypeId, KeyValuePair<string, string>[] reportLines)
   {
      BusinessDomain.DeviceManager.TryReceiptPrinterCommand(_ =>
      {
         var controller = BusinessDomain.DeviceManager;

         // Prints only to the customer order printer. When none is configured, the report is
         // skipped silently.
         if (controller.CustomerOrderPrinter == null) return;
         
         // The receipt path is taken only when the printer supports opening, printing (text or
         // key/value) and closing a non-fiscal receipt. If any of these is missing, the code falls
         // through to the kitchen printer check below.
         if (controller.CustomerOrderPrinter is ICashReceiptPrinterController receiptPrinter)
         {
            var cmds = receiptPrinter.SupportedCommands;
            if (cmds.Contains(DeviceCommands.OpenNonFiscal))
            {
               if (cmds.Contains(DeviceCommands.PrintTextNonFiscal) || cmds.Contains(DeviceCommands.PrintKeyValueNonFiscal))
               {
                  if (cmds.Contains(DeviceCommands.CloseNonFiscal))
                  {
                     CreateReceiptPrinterCommand(controller, receiptPrinter, setTotalAmount, reportTypeString, paymentTypeId, reportLines);
                     return;
                  }
               }
            }
         }
         
         // The kitchen path is the fallback and needs PrintFreeText. If the printer fits neither
         // path, nothing is printed.
         if (controller.CustomerOrderPrinter is IKitchenPrinterController kitchenPrinter)
         {
            if (kitchenPrinter.SupportedCommands.Contains(DeviceCommands.PrintFreeText))
               CreateKitchenPrinterCommand(controller, kitchenPrinter, setTotalAmount, reportTypeString, paymentTypeId, reportLines);
         }
      }, false, true, MessageButtons.OK | MessageButtons.RetryCancel | MessageButtons.Ignore);
   }

   /// <summary>
   /// Prints the report on a non-fiscal receipt: its title, then a key/value line for each report
   /// line (a text line where the printer has no key/value command), giving the progress as the
   /// part of the lines printed.
   /// </summary>
   private static void CreateReceiptPrinterCommand(DeviceManager controller, ICashReceiptPrinterController receiptPrinter, Action<double> setTotalAmount, string reportTypeString, long paymentTypeId, KeyValuePair<string, string>[] reportLines)
   {
      bool keyValue = receiptPrinter.SupportedCommands.Contains(DeviceCommands.PrintKeyValueNonFiscal);
      controller.TryDeviceCommand(() =>
      {
         receiptPrinter.OpenNonFiscal(false);
         if (keyValue)
            receiptPrinter.PrintKeyValueNonFiscal(reportTypeString, string.Empty, " ");
         else
            receiptPrinter.PrintTextNonFiscal(reportTypeString);
         for (var i = 0; i < reportLines.Length; i++)
         {
            if (keyValue)
               receiptPrinter.PrintKeyValueNonFiscal(reportLines[i].Key, reportLines[i].Value, " ");
            else
               receiptPrinter.PrintTextNonFiscal(reportLines[i].Key + " " + reportLines[i].Value);
            setTotalAmount((i + 1) / (double)reportLines.Length);
         }
         receiptPrinter.CloseNonFiscal();
      });
   }

   /// <summary>
   /// Prints the report as one free text on the kitchen printer: its title, then each line with
   /// its value at the right of the printer's line, and cuts the paper where the printer can.
   /// </summary>
   private static void CreateKitchenPrinterCommand(DeviceManager controller, IKitchenPrinterController kitchenPrinter, Action<double> setTotalAmount, string reportTypeString, long paymentTypeId, KeyValuePair<string, string>[] reportLines)
   {
      int width = Math.Max(kitchenPrinter.TextCharsPerLine, 1);
      var text = new System.Text.StringBuilder(reportTypeString).AppendLine();
      foreach (var line in reportLines)
         text.AppendLine(line.Key + line.Value.PadLeft(Math.Max(width - line.Key.Length, line.Value.Length + 1)));
      controller.TryDeviceCommand(() =>
      {
         kitchenPrinter.PrintFreeText(text.ToString());
         if (kitchenPrinter.SupportedCommands.Contains(DeviceCommands.KitchenPaperCut))
            kitchenPrinter.PaperCut();
      });
      setTotalAmount(1);
   }
}
