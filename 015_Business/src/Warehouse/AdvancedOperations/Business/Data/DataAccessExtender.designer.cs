using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Data;
using Warehouse.Data.SQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Transactions;
#pragma warning disable AOD1 

    abstract partial class DataAccessExtender : IDataAccessExtender
    {
        public List<ObjectsContainer<long, long, Double, Double, Double, long, String>> GetOperationsAvailabilityAt(DateTime? dated, bool calculatePaid, params long[] operationIds)
        {
            String paidValue, purchaseTransform, basis;
            if (calculatePaid)
            {
                paidValue = "(CASE WHEN @Dated THEN CAST(IFNULL(ol.value, o.value) * oexc.value / ao.exchange_rate AS DOUBLE) ELSE 0 * CAST(@Dated AS INTERGER) END) AS paid_value";
                basis = "CAST(ROUND(IFNULL(ol.value, o.value) * oexc.value / ao.exchange_rate, " + dataProvider.PurchaseCurrencyPrecision.ToString() + ") AS DOUBLE) AS basis";
                purchaseTransform = ",0 AS transform_id";
            }
            else
            {
                paidValue = "0 AS paid_value";
                basis = "CAST(ROUND(o.value * oexc.value / IFNULL(ao.exchange_rate, oexc.value), " + dataProvider.PurchaseCurrencyPrecision.ToString() + ") AS DOUBLE) AS basis";
                purchaseTransform = String.Empty;
            }
            String dateFilter = dated == null ? "datetime('now','localtime')" : "@Dated";
            if (operationIds.Length != 0)
            {
                dateFilter += String.Format(" AND o.id IN({0}) ", String.Join(",", operationIds));
            }
            return dataProvider.ExecuteList<ObjectsContainer<long, long, Double, Double, Double, long, String>>(String.Format(LanguageMessages.k, paidValue, purchaseTransform, dateFilter, basis), new DbParam("Dated", dated));
        }

        public DateTime? GetLastPaymentDateForOperationsAt(DateTime dated)
        {
            return dataProvider.ExecuteScalar<DateTime?>(LanguageMessages.l, new DbParam("Dated", dated));
        }

        public List<ObjectsContainer<long, Double>> GetPartnersDebtAt(DateTime dated)
        {
            return dataProvider.ExecuteList<ObjectsContainer<long, Double>>(LanguageMessages.m, new DbParam("Dated", dated));
        }

        public List<ObjectsContainer<Double, int, long, long, long>> GetCashBookPaymentBalancesAt(DateTime dated)
        {
            return dataProvider.ExecuteList<ObjectsContainer<Double, int, long, long, long>>(LanguageMessages.n, new DbParam("Dated", dated));
        }

        private void DeleteInBatches(List<ObjectsContainer<int, long>> items, Action<DbParam[]> action, String tableName)
        {
            String parameterText = null;
            foreach (IGrouping<int, ObjectsContainer<int, long>> group in items.GroupBy(item => item.Value1))
            {
                Int32 index = 0;

                List<ObjectsContainer<int, long>> groupItems = group.ToList();
                while (index < groupItems.Count)
                {
                    List<DbParam> parameters = new List<DbParam>() { new DbParam("IdType1", group.Key) };
                    Int32 maxRows = Math.Min(dataProvider.MaxDeletedRows, 1000);
                    if (dataProvider.MaxParams.HasValue)
                    {
                        if (maxRows > dataProvider.MaxParams.Value)
                        {
                            maxRows = dataProvider.MaxParams.Value;
                        }
                    }
                    Int32 insertedRows = 0;
                    dataProvider.ExecuteNonQuery("DELETE FROM " + tableName, new DbParam[0]);
                    while (index < groupItems.Count && insertedRows < maxRows)
                    {
                        StringBuilder values = new StringBuilder();
                        Int32 count = 0;
                        for (;index < groupItems.Count && count < Math.Min(dataProvider.MaxInsertedRows, maxRows);count++,index++)
                        {
                            String parameterName = "RecordId" + index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            Int64 recordId = groupItems[index].Value2;
                            DbParam parameter = new DbParam(parameterName, recordId);
                            if (!dataProvider.TryGetInlinedParameter(parameter, ref parameterText))
                            {
                                parameters.Add(parameter);
                            }
                            if (values.Length > 0)
                            {
                                values.Append(',');
                            }
                            values.Append(parameterText);
                        }

                        dataProvider.ExecuteNonQuery(String.Format(LanguageMessages.o, tableName, values), parameters.ToArray());
                        insertedRows += count;
                    }
                    DbParam[] batchParameters = parameters.ToArray();
                    action.Invoke(batchParameters);
                }
            }
        }

        public void DeletePayableOperationsBefore(DateTime dated, bool fromOperations, bool restrictToType, bool keepApproved, long companyId, bool strict, ManualResetEvent reset)
        {
            String deleteParams;

            Dictionary<long, Dictionary<int, long>> bounds = new Dictionary<long, Dictionary<int, long>>();

            DbParam[] parameters;

            ObjectsContainer<int, long> last = null;

            String tempTable = LanguageMessages.p;

            parameters = new DbParam[]
            {
                new DbParam("Dated", dated)
                , new DbParam("IdCompany", companyId)
                , new DbParam("IdElementPayment", 2)
                , new DbParam("IdElementCollection", 1)
                , new DbParam("ElementType2PriceApprovalRequest", 34)
                , new DbParam("ElementType2PriceApproval", 39)
                , new DbParam("ElementType3PriceApproval", 4)
                , new DbParam("ElementType3PurchaseReturn", 26)
                , new DbParam("ElementType4PriceApprovalRequest", 37)
                , new DbParam("ElementType4PurchaseReturn", 27)
                , new DbParam("ElementType4PriceApproval", 38)
            };

            try
            {
                dataProvider.CreateTempIdTable(ref tempTable);

                do
                {
                    deleteParams = String.Empty;

                    if (last != null)
                    {
                        deleteParams = String.Format(LanguageMessages.q, last.Value1, last.Value2);
                    }

                    List<ObjectsContainer<int, long>> operations;
                    if (fromOperations)
                    {
                        operations = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.r + deleteParams + LanguageMessages.s + dataProvider.LimitDelete, parameters);
                        last = operations.LastOrDefault();

                        if (restrictToType)
                        {
                            List<ObjectsContainer<int, long>> pending = new List<ObjectsContainer<int, long>>();
                            DeleteInBatches(operations, (DbParam[] batch) =>
                                {
                                    pending.AddRange(dataProvider.ExecuteList<ObjectsContainer<int, long>>(String.Format(LanguageMessages.ap, tempTable), batch));
                                }, tempTable);
                            operations = pending;
                        }
                    }
                    else
                    {
                        if (restrictToType)
                        {
                            operations = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.t + 4.ToString(System.Globalization.CultureInfo.InvariantCulture) + LanguageMessages.u + deleteParams + LanguageMessages.v + dataProvider.LimitDelete, parameters);
                        }
                        else
                        {
                            operations = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.w + deleteParams + LanguageMessages.x + dataProvider.LimitDelete, parameters);
                        }
                        last = operations.LastOrDefault();
                    }

                    if (reset.WaitOne(1)) { return; }

                    if (keepApproved)
                    {
                        List<ObjectsContainer<int, long>> approved = new List<ObjectsContainer<int, long>>();
                        DeleteInBatches(operations, (DbParam[] batch) =>
                            {
                                if (reset.WaitOne(1)) return;
                                List<ObjectsContainer<int, long>> found = dataProvider.ExecuteList<ObjectsContainer<int, long>>("SELECT 1 AS IdType1, ITEMS_PRICES_HISTORY.id AS Id1, ITEMS_PRICES_HISTORY.id_element AS Value2 FROM ITEMS_PRICES_HISTORY WHERE id_element_type IN (@ElementType2PriceApprovalRequest, @ElementType2PriceApproval, @ElementType3PriceApproval, @ElementType4PriceApprovalRequest, @ElementType4PriceApproval) AND id_element IN (SELECT id FROM " + tempTable + ")", batch);
                                approved.AddRange(found);
                            }, tempTable);

                        operations = operations.Except(approved).ToList();
                    }

                    List<ObjectsContainer<int, long>> related = new List<ObjectsContainer<int, long>>();
                    DeleteInBatches(operations, (DbParam[] batch) =>
                        {
                            if (reset.WaitOne(1)) return;
                            related.AddRange(dataProvider.ExecuteList<ObjectsContainer<int, long>>("SELECT 3 AS IdType1, ITEMS_PRICES_HISTORY.id AS Id1, ITEMS_PRICES_HISTORY.id_element AS Value2 FROM ITEMS_PRICES_HISTORY WHERE id_element_type > @IdElementCollection AND id_element IN (SELECT id FROM " + tempTable + ")", batch));
                        }, tempTable);

                    if (reset.WaitOne(1)) { return; }

                    DeleteInBatches(operations, (DbParam[] batch) => dataProvider.ExecuteNonQuery(String.Format(LanguageMessages.aq, tempTable), batch), tempTable);

                    operations.AddRange(related);

                    CollectBounds(bounds, operations, companyId);

                    if (reset.WaitOne(1)) { return; }
                } while (last != null);
                SaveBounds(bounds);

                while (dataProvider.ExecuteNonQuery("DELETE FROM PAYMENTS_USED WHERE id IN(SELECT payments_used.id FROM PAYMENTS AS payments_used LEFT JOIN PAYMENTS AS payments_made ON payments_made.id = payments_used.id_payment_parent WHERE payments_made.id IS NULL AND payments_used.id_element_type = 1" + dataProvider.LimitDelete, parameters) > 0)
                {
                    if (reset.WaitOne(1)) { return; }
                }
                while (dataProvider.ExecuteNonQuery("DELETE FROM PAYMENTS_USED WHERE id IN(SELECT payments_used.id FROM PAYMENTS AS payments_used LEFT JOIN PURCHASES AS purchases ON purchases.id = payments_used.id_element_parent WHERE payments_used.id_element IS NULL AND payments_used.id_element_parent_type = 1" + dataProvider.LimitDelete, parameters) > 0)
                {
                    if (reset.WaitOne(1)) { return; }
                }
                while (dataProvider.ExecuteNonQuery("DELETE FROM PAYMENTS WHERE id IN(SELECT payments.id FROM PAYMENTS AS payments LEFT JOIN PAYMENTS_USED AS used_payments ON used_payments.id_payment = payments.id WHERE used_payments.id IS NULL AND payments.id_element_type = 1" + dataProvider.LimitDelete, parameters) > 0)
                {
                    if (reset.WaitOne(1)) { return; }
                }
            }
            finally
            {
                dataProvider.DropTempIdTable(tempTable);
            }
        }

        public void DeleteNonPayableOperations(DateTime dated, bool filterPermitted, long companyId, bool strict, ManualResetEvent reset)
        {
            Dictionary<long, Dictionary<int, long>> bounds = new Dictionary<long, Dictionary<int, long>>();

            ObjectsContainer<int, long> last = null;

            String tempTable = LanguageMessages.y;

            DbParam[] parameters = new DbParam[]
            {
                new DbParam("Dated", dated)
                , new DbParam("IdCompany", companyId)
                , new DbParam("IdElementCollection", 13)
                , new DbParam("ElementType3PriceApprovalRequest", 19)
                , new DbParam("ElementType3Purchase", 14)
                , new DbParam("ElementType3CashierPayment", 12)
                , new DbParam("ElementType4Sale", 5)
                , new DbParam("ElementType4Cash", 6)
                , new DbParam("ElementType41PriceApprovalRequest", 24)
                , new DbParam("ElementType42PriceApprovalRequest", 25)
                , new DbParam("ElementType4PriceApprovalRequestShipmentCost", 28)
                , new DbParam("ElementType5PriceApproval", 3)
                , new DbParam("ElementType2Invoice", 11)
                , new DbParam("ElementType82Wages", 101)
            };

            try
            {
                dataProvider.CreateTempIdTable(ref tempTable);

                do
                {
                    String deleteParams = String.Empty;
                    if (last != null)
                    {
                        deleteParams = String.Format(LanguageMessages.q, last.Value1, last.Value2);
                    }

                    List<ObjectsContainer<int, long>> operations = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.z + deleteParams + LanguageMessages.aa + dataProvider.LimitDelete, parameters);

                    last = operations.LastOrDefault();

                    if (reset.WaitOne(1))
                    { return; }

                    if (filterPermitted)
                    {
                        List<ObjectsContainer<int, long>> permitted = new List<ObjectsContainer<int, long>>();
                        DeleteInBatches(operations, (DbParam[] batch) =>
                            {
                                permitted = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.ab, new DbParam("PemittedTypeReport", 1002), new DbParam("PemittedTypeSheets", 1016), new DbParam("PemittedTypeDesignations", 1033), new DbParam("PemittedTypeRotas", 2002), new DbParam("PemittedTypeSheets2", 2016), new DbParam("PemittedTypeDesignations2", 2033));
                            }, tempTable);
                        operations = permitted;
                    }

                    if (reset.WaitOne(1))
                    { return; }

                    DeleteInBatches(operations, (DbParam[] batch) => dataProvider.ExecuteNonQuery(String.Format(LanguageMessages.ar, tempTable), batch), tempTable);
                    CollectBounds(bounds, operations, companyId);
                    if (reset.WaitOne(1))
                    { return; }
                } while (last != null);
            }
            finally
            {
                dataProvider.DropTempIdTable(tempTable);
            }
            SaveBounds(bounds);
        }

        public void DeleteSalesOfClosedConsignments(DateTime dated, long companyId, bool strict, ManualResetEvent reset)
        {
            ManualResetEvent stopEvent = reset;

            List<ObjectsContainer<int, long>> sales;

            Dictionary<long, Dictionary<int, long>> bounds = new Dictionary<long, Dictionary<int, long>>();

            DbParam[] parameters = new DbParam[]
            { 
                new DbParam("Dated", dated)
                ,new DbParam("IdCompany", companyId)
            };

            String tempTable = LanguageMessages.ac;

            try
            {
                dataProvider.CreateTempIdTable(ref tempTable);

                do
                {
                    sales = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.ad + dataProvider.LimitDelete, parameters);
                    List<ObjectsContainer<int, long>> exchanged = new List<ObjectsContainer<int, long>>();

                    if (stopEvent.WaitOne(1))
                    { return; }

                    DeleteInBatches(sales, (DbParam[] batch) =>
                        {
                            if (stopEvent.WaitOne(1)) return;
                            exchanged.AddRange(dataProvider.ExecuteList<ObjectsContainer<int, long>>("SELECT " + 101.ToString(System.Globalization.CultureInfo.InvariantCulture) + " AS IdType1, id AS Id1, adjustment_purchase_id AS Value2 FROM SALES AS exchanged WHERE type IN(" + dataProvider.GetCastAsLongStatement("SUBSTR(number, 1, 4)") + " IN(" + tempTable + ") " + dataProvider.GetIsNumericStatement("SUBSTR(number, 1, 4)") + ")", batch));
                        }, tempTable);

                    sales.AddRange(exchanged);

                    if (stopEvent.WaitOne(1))
                    { return; }

                    DeleteInBatches(sales, (DbParam[] batch) =>
                        {
                            if (stopEvent.WaitOne(1)) return;
                            dataProvider.ExecuteNonQuery("DELETE FROM ITEM_MOVEMENTS WHERE id_item_operation_type IN (301, 303) AND id_element_operation_type IN (301, 302) AND id_element IN(SELECT " + tempTable + ".element_id FROM " + tempTable + ")", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM ITEM_MOVEMENTS WHERE id_element_operation_type = 303 AND id_element_parent IN(SELECT " + tempTable + ".element_id FROM " + tempTable + ")", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM SALES WHERE type IN (101, 102, 103) AND reference_id IN(SELECT " + tempTable + ".element_id FROM " + tempTable + ")", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM SALES WHERE id IN(SELECT " + tempTable + ".element_id FROM " + tempTable + ")", batch);
                        }, tempTable);

                    CollectBounds(bounds, sales, companyId);

                    if (stopEvent.WaitOne(1))
                    { return; }
                } while (sales.Count > 0);
            }
            finally
            {
                dataProvider.DropTempIdTable(tempTable);
            }
            SaveBounds(bounds);
        }

        public void DeleteTransfers(DateTime dated, long[] locationIds, bool strict, ManualResetEvent reset)
        {
            ManualResetEvent stopEvent = reset;

            if (locationIds.Length == 0)
            { return; }

            List<ObjectsContainer<int, long, long>> transfers;

            Dictionary<long, Dictionary<int, long>> bounds = new Dictionary<long, Dictionary<int, long>>();

            DbParam[] parameters = new DbParam[]
            { 
                new DbParam("Dated", dated)
                ,new DbParam("ElementType6TransferOut", 7)
                , new DbParam("ElementType7TransferIn", 8)
            };

            String tempTable = LanguageMessages.ae;

            try
            {
                dataProvider.CreateTempIdTable(ref tempTable);

                do
                {
                    transfers = dataProvider.ExecuteList<ObjectsContainer<int, long, long>>(LanguageMessages.af + string.Join(",", locationIds) + LanguageMessages.ag + string.Join(",", locationIds) + LanguageMessages.ah + dataProvider.LimitDelete, parameters);

                    if (stopEvent.WaitOne(1))
                    { return; }

                    DeleteInBatches(transfers.Cast<ObjectsContainer<int, long>>().ToList(), (DbParam[] batch) =>
                        {
                            if (stopEvent.WaitOne(1)) return;
                            dataProvider.ExecuteNonQuery("DELETE FROM ITEM_MOVEMENTS WHERE id IN(SELECT id FROM TRANSFERS AS wt1 WHERE wt1.id IN(SELECT element_id FROM " + tempTable + "))", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM ITEM_MOVEMENTS WHERE id_element IN(SELECT element_id FROM " + tempTable + ")", batch);

                        }, tempTable);

                    foreach (var group in transfers.GroupBy(transfer => transfer.Value3))
                    {
                        CollectBounds(bounds, group.Cast<ObjectsContainer<int, long>>().ToList(), group.Key);
                    }

                    if (stopEvent.WaitOne(1))
                    { return; }
                } while (transfers.Count > 0);
            }
            finally
            {
                dataProvider.DropTempIdTable(tempTable);
            }

            SaveBounds(bounds);
        }

        public void DeleteAdvances(DateTime dated, ManualResetEvent reset)
        {
            ManualResetEvent stopEvent = reset;

            List<ObjectsContainer<int, long, long>> advances;

            Dictionary<long, Dictionary<int, long>> bounds = new Dictionary<long, Dictionary<int, long>>();

            DbParam[] parameters = new DbParam[]
            { 
                new DbParam("Dated", dated)
            };

            String tempTable = LanguageMessages.ai;

            try
            {
                dataProvider.CreateTempIdTable(ref tempTable);

                do
                {
                    advances = dataProvider.ExecuteList<ObjectsContainer<int, long, long>>(LanguageMessages.aj + dataProvider.LimitDelete, parameters);
                    if (stopEvent.WaitOne(1))
                    { return; }
                    DeleteInBatches(advances.Cast<ObjectsContainer<int, long>>().ToList(), (DbParam[] batch) =>
                        {
                            if (stopEvent.WaitOne(1)) return;
                            dataProvider.ExecuteNonQuery("DELETE FROM advance_currency_purchases WHERE id_advance IN(SELECT id_advance FROM " + tempTable + ")", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM advance_currency_sales WHERE id_advance IN(SELECT id_advance FROM " + tempTable + ")", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM advance_movements WHERE id IN(SELECT id FROM advance_movements AS am1 INNER JOIN " + tempTable + " AS toDelete ON toDelete.id_advance = am1.id_advance AND toDelete.element_id = am1.id_element WHERE toDelete.element_type = 'p' AND am1.id_element_parent IS NULL)", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM advance_movements WHERE id IN(SELECT id FROM advance_movements AS am1 INNER JOIN " + tempTable + " AS toDelete ON toDelete.id_advance = am1.id_advance AND toDelete.element_id = am1.id_element WHERE toDelete.element_type = 'p' AND am1.id_element_parent IS NOT NULL)", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM advance_movements WHERE id IN(SELECT id FROM advance_movements AS am1 INNER JOIN " + tempTable + " AS toDelete ON toDelete.id_advance = am1.id_advance AND toDelete.element_id = am1.id_element_parent WHERE toDelete.element_type = 's' AND am1.id_element IS NULL)", batch);
                            dataProvider.ExecuteNonQuery("DELETE FROM advance_movements WHERE id IN(SELECT id FROM advance_movements AS am1 INNER JOIN " + tempTable + " AS toDelete ON toDelete.id_advance = am1.id_advance AND toDelete.element_id = am1.id_element_parent WHERE toDelete.element_type = 's' AND am1.id_element IS NOT NULL)", batch);
                        }, tempTable);

                    foreach (var group in advances.GroupBy(advance => advance.Value3))
                    {
                        CollectBounds(bounds, group.Cast<ObjectsContainer<int, long>>().ToList(), group.Key);
                    }
                    if (stopEvent.WaitOne(1))
                    { return; }
                } while (advances.Count > 0);
            }
            finally
            {
                dataProvider.DropTempIdTable(tempTable);
            }
            SaveBounds(bounds);
        }

        public void DeleteECRReceipts(DateTime dated, ManualResetEvent reset)
        {
            DbParam datedParam = new DbParam("Dated", dated);

            while (dataProvider.ExecuteNonQuery("DELETE FROM ECR_RECEIPTS WHERE dated<=@Dated" + dataProvider.LimitDelete, datedParam) > 0)
            {
                if (reset.WaitOne(1)) { return; }
            }
        }

        public void DeleteApplicationLogEntries(DateTime dated, ManualResetEvent reset)
        {
            DbParam datedParam = new DbParam("Dated", dated);
            while (dataProvider.ExecuteNonQuery("DELETE FROM application_logs WHERE dated<=@Dated" + dataProvider.LimitDelete, datedParam) > 0)
            {
                if (reset.WaitOne(1))
                { return; }
            }
        }

        public void DeleteTransformations(DateTime dated, ManualResetEvent reset)
        {
            DbParam datedParam = new DbParam("Dated", dated);
            while (dataProvider.ExecuteNonQuery("DELETE FROM PURCHASE_TRANSFORMATION_DESIGNATIONS WHERE id IN(SELECT PURCHASE_TRANSFORMATION_DESIGNATIONS.id FROM PURCHASE_TRANSFORMATION_DESIGNATIONS INNER JOIN PURCHASE_TRANSFORMATION_ORDERS ON PURCHASE_TRANSFORMATION_ORDERS.id = PURCHASE_TRANSFORMATION_DESIGNATIONS.id_purchase_transformation_order WHERE PURCHASE_TRANSFORMATION_ORDERS.dated <= @Dated AND PURCHASE_TRANSFORMATION_ORDERS.completed = \'F\')" + dataProvider.LimitDelete, new DbParam[]
            { 
                datedParam
            }) > 0)
            {
                if (reset.WaitOne(1))
                { return; }
            }
        }

        public void DeleteItemsPricesHistory(DateTime dated, ManualResetEvent reset)
        {
            DbParam datedParam = new DbParam("Dated", dated);
            while (dataProvider.ExecuteNonQuery("DELETE FROM ITEMS_PRICES_HISTORY WHERE dated <= @Dated" + dataProvider.LimitDelete, new DbParam[]
            { 
                datedParam
            }) > 0)
            {
                if (reset.WaitOne(1))
                { return; }
            }
        }

        public void DeleteArtifacts(DateTime dated, ManualResetEvent reset)
        {
            DbParam datedParam = new DbParam("Dated", dated);
            while (dataProvider.ExecuteNonQuery("DELETE FROM fastlog WHERE dated<@Dated" + dataProvider.LimitDelete, new DbParam[]
            { 
                datedParam 
            }) > 0)
            {
                if (reset.WaitOne(1))
                { return; }
            }
            while (dataProvider.ExecuteNonQuery("DELETE FROM fastlog_storages WHERE dated<@Dated" + dataProvider.LimitDelete, new DbParam[]
            { 
                datedParam 
            }) > 0)
            {
                if (reset.WaitOne(1))
                { return; }
            }
            while (dataProvider.ExecuteNonQuery("DELETE FROM IPC_SCHEDULES WHERE startup_configuration_id IS NULL AND end_date<date(@Dated)" + dataProvider.LimitDelete, new DbParam[]
            { 
                datedParam
            }) > 0)
            {
                if (reset.WaitOne(1))
                { return; }
            }
        }

        public ObjectsContainer<Double, Double> GetCashBookBalances(long cashBookId)
        {
            List<ObjectsContainer<int, Double>> balances = dataProvider.ExecuteList<ObjectsContainer<int, Double>>(LanguageMessages.ak, new DbParam("IdCashBook", cashBookId));
            switch (balances.Count)
            {
                case 0:
                    return new ObjectsContainer<double, double>(0, 0);
                case 1:
                    if (balances[0].Value1 > 0)
                    {
                        return new ObjectsContainer<double, double>(balances[0].Value2, 0);
                    }
                    return new ObjectsContainer<double, double>(0, balances[0].Value2);

                default:
                    if (balances[0].Value1 > 0)
                    {
                        return new ObjectsContainer<double, double>(balances[0].Value2, balances[1].Value2);
                    }
                    return new ObjectsContainer<double, double>(balances[1].Value2, balances[0].Value2);
            }
        }

        public void DeleteCashBookEntries(DateTime dated, long cashBookId)
        {
            DbParam datedParam = new DbParam("Dated", dated)
            , cashBookParam = new DbParam("IdCashBook", cashBookId);

            while (dataProvider.ExecuteNonQuery(LanguageMessages.al + dataProvider.LimitDelete, datedParam, cashBookParam) > 0)
            {

            }
        }

        public void DeleteLocalPeriodAdjustments()
        {
            DbParam companyParam = new DbParam("IdCompany", -100);

            String tempTable = LanguageMessages.am;

            try
            {
                dataProvider.CreateTempIdTable(ref tempTable);

                List<ObjectsContainer<int, long>> adjustments;
                do
                {
                    adjustments = dataProvider.ExecuteList<ObjectsContainer<int, long>>(LanguageMessages.an + dataProvider.LimitDelete, new DbParam[]
                    { 
                        companyParam
                    });

                    DeleteInBatches(adjustments, (DbParam[] batch) =>
                        {
                            dataProvider.ExecuteNonQuery(LanguageMessages.ao, batch);
                        }, tempTable);
                } while (adjustments.Count > 0);
            }
            finally
            {
                dataProvider.DropTempIdTable(tempTable);
            }

            dataProvider.ExecuteNonQuery("DELETE FROM DOCUMENT_CORRECTED_DUTIES WHERE id_document_correction = @IdCompany", new DbParam[]
            { 
                companyParam
            });

            dataProvider.ExecuteNonQuery("DELETE FROM DOCUMENT_CORRECTIONS WHERE id_company = @IdCompany", new DbParam[]
            { 
                companyParam
            });
        }
    }
