/*
 * Cleans up rows left behind after documents are deleted. It first snapshots orphaned document
 * product rows into a temporary table, then deletes their dependent rows from each per-product
 * table, removes properties of orphaned document subjects, and finally deletes schema properties
 * of the orphaned documents. Every statement runs through the shared Provider, one after another,
 * inside a single try block.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class DatabaseOptimizer2 : DataAccessExtender
{
	public override void OptimizeDatabaseAfterDelete()
	{
		try
		{
			// The snapshot keeps DocumentId and ProductRowId of every DocumentProducts row whose
			// document no longer exists; for example, a row with DocumentId 12 is captured once
			// document 12 is gone.
			Provider.ExecuteNonQuery(@"
CREATE TEMPORARY TABLE _gravity_deletion_entries(DocumentId int, ProductRowId int);

INSERT INTO _gravity_deletion_entries(DocumentId, ProductRowId)
	SELECT DocumentId, ProductRowId
	FROM DocumentProducts dp
	WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId)
");
			// Each child delete recomputes the orphan set with its own subquery; DocumentProducts
			// itself is not deleted here, so that set stays the same across these statements.
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductOperations WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductBarCodes WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductCurrencies WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductDiscounts WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductColors WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductProductionComponents WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductProperties WHERE ProductRowId IN (SELECT ProductRowId FROM DocumentProducts dp WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=dp.DocumentId))");
			// This delete keys on SubjectsRowId from DocumentSubjects rows that have no document,
			// not on product rows.
			Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentProductProperties WHERE SubjectsRowId IN (SELECT SubjectsRowId FROM DocumentSubjects ds WHERE NOT EXISTS (SELECT DocumentId FROM Documents d WHERE d.DocumentId=ds.DocumentId))");
            // Only this step reads the temporary table, matching its rows by DocumentId.
            Provider.ExecuteNonQuery(@"
	DELETE FROM DocumentPropertySchemaProps WHERE DocumentId IN (SELECT _dp.DocumentId FROM _gravity_deletion_entries _dp)");
		}
		catch (System.Exception ex)
		{
			// Any failure is logged as a warning and swallowed, so the statements after it are
			// skipped and the caller sees no exception.
			ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
		}
	}
}
