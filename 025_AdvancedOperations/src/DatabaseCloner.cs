/*
 * Copies the chosen tables of the current database into a new database on the same server, and
 * reports progress as it goes. The constructor counts progress steps from the SyncOptions
 * selection. RunCopyInBackground runs Process on a worker thread and keeps the caller's thread
 * busy until it ends. Process opens a source and a target provider through CreateProvider and
 * stores both in the shared SyncOptions. It then copies each chosen group in a fixed order through
 * the batch copier ExportWithLocalization, and ends with optional availability and
 * user-restriction passes. RenameDatabases reads the stored providers and temporary name back, so
 * it must run after Process.
 */
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Business.Operations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;

/// <summary>
/// Holds one copy job. The SyncOptions object is the state shared between Process and
/// RenameDatabases.
/// </summary>
sealed class DatabaseCloner
{
	/// <summary>
	/// Carries the table selection, the date range and the sync flags. Process also writes the
	/// source provider, the target provider and, on a full sync, the temporary database name into
	/// it, and RenameDatabases reads them back.
	/// </summary>
	readonly SyncOptions database_image;
	/// <summary>
	/// Denominator passed with every setAction call. It must match the number of setAction calls
	/// Process makes for the same selection, or the reported step count won't line up.
	/// </summary>
	readonly int total_steps;

	public DatabaseCloner(SyncOptions database_image)
	{
		this.database_image = database_image;
		// Two base steps, then one increment per chosen group, sized to the number of setAction
		// calls in that group's block. For example, Partners (5) plus Users (6) plus Currencies
		// (default 1) on a full sync (2) gives 2 + 5 + 6 + 1 + 2 = 16.
		this.total_steps = 2;
		foreach (EntityKind data_type in database_image.GetSelectedTables())
		{
			switch (data_type)
			{
				case EntityKind.Partners: this.total_steps += 5; break;
				case EntityKind.Items: this.total_steps += 5; break;
				case EntityKind.Locations: this.total_steps += 5; break;
				// Users reports six steps in Process, one more than Items, Locations and Partners,
				// because of its extra UsersRestriction step.
				case EntityKind.Users: this.total_steps += 6; break;
				// Operations reports eight steps: headers, header properties, payments, cashbook,
				// receipts, documents, the second header pass and the registry export.
				case EntityKind.Operations: this.total_steps += 8; break;
				// Every other group, GeneralSettings included, reports a single step. When both
				// settings groups are chosen, each adds one here, which matches the two steps
				// Process reports for them.
				default: this.total_steps++; break;
			}
		}
		if (database_image.GetIsFullSync())
			this.total_steps += 2;
		if (database_image.GetIsIncremental())
			this.total_steps++;
	}

	/// <summary>
	/// Blocks the caller until the copy finishes and returns Process's result. setAction and
	/// updateAction are invoked on the worker thread, while doWhileWaiting is invoked on the
	/// calling thread. If Process throws instead of returning, creation_result keeps its initial
	/// false.
	/// </summary>
	public bool RunCopyInBackground(Action<int, int> setAction, Action<double, string> updateAction, Action doWhileWaiting)
	{
		bool creation_result = false;
		// Starts unsignaled. Only the worker's finally block sets it.
		ManualResetEvent interrupt = new ManualResetEvent(false);

		DataHelper.FireAndForget(() =>
		{
			try
			{
				// Written by the worker and read by the caller only after the event is set, so the
				// caller sees the final value.
				creation_result = this.Process(setAction, updateAction);
			}
			finally
			{
				// Setting the event in finally ends the wait loop even when Process throws.
				// Without it, the caller would poll forever.
				interrupt.Set();
			}
		}
		);

		// WaitOne(5) returns false after a 5 ms timeout, so doWhileWaiting runs roughly every 5 ms
		// while the copy is in progress. A null callback is skipped.
		while (!interrupt.WaitOne(5))
			doWhileWaiting?.Invoke();

		return creation_result;
	}
	
	/// <summary>
	/// Returns false without throwing when the source connection fails, and also when anything
	/// inside the try block throws, after logging it. Each block first reports its step through
	/// setAction and then copies its tables, so absolute_step climbs toward allSteps in step with
	/// the work.
	/// </summary>
	bool Process(Action<int, int> setAction, Action<double, string> updateAction)
	{
		int absolute_step = 0;
		int allSteps = this.total_steps;
		// A fresh connection with its own timeouts, pointed at the application's current database.
		// Copies read from it, not from the shared provider.
		Warehouse.Data.SQL.DataProvider source_database_provider = CreateProvider();
		if (source_database_provider == null)
			return false;
		source_database_provider.Database = BusinessDomain.DataAccessProvider.Database;
		// Stored so that RenameDatabases can rename the source database later.
		this.database_image.SetSourceProvider(source_database_provider);

		// The first base step is reported before the target database exists.
		setAction(++absolute_step, allSteps);
		try
		{
			Warehouse.Data.SQL.DataProvider new_database_provider;
			// A full sync builds the copy under a new name made of the backup prefix and a GUID,
			// so it can't collide with the live database. RenameDatabases later swaps it into
			// place.
			if (this.database_image.GetIsFullSync())
			{
				this.database_image.SetDatabaseName(Configuration.WarehouseBackupDatabasePrefix + Guid.NewGuid());
				new_database_provider = CreateProvider();
				new_database_provider.CreateDatabase(this.database_image.GetDatabaseName(), CreateDatabaseType.DatabasesAndUsers, (progress) => updateAction(progress, Translator.GetString("Creating temporary database")));
			}
			else
			{
				new_database_provider = CreateProvider();
				// Without a full sync, the target database is created under the server name taken
				// from the options.
				new_database_provider.CreateDatabase(this.database_image.GetServerName(), CreateDatabaseType.DatabasesAndUsers, (progress) => updateAction(progress, Translator.GetString("Creating database")));
			}
			this.database_image.SetTargetProvider(new_database_provider);

			// When the source already holds operation ids beyond the int range, every registered
			// database creator converts the new database to big ids before any rows arrive, so
			// copied ids fit.
			if (source_database_provider.GetMaxOperationId() > int.MaxValue)
			{
				foreach (IDatabaseCreator dbConvert in BusinessDomain.DatabaseCreators)
					dbConvert.ConvertToBigIds(x => updateAction(x, Translator.GetString("Converting to big IDs")), new_database_provider);
			}
			// IdEntity is copied before any group, together with its localization rows.
			ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Exporting IdEntity"), "IdEntity", source_database_provider.CompanyRecordDefaultFields, "CompanyRecordId", 500, null, null, true);

			// Both statements run on the new database once, before any group data is copied.
			new_database_provider.ExecuteNonQuery("CREATE SCHEMA ", new DbParam[] { });
			new_database_provider.ExecuteNonQuery("EXEC ARIYOUSEQ 1", new DbParam[] { });

			// General settings copy both configuration tables without localization rows.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.GeneralSettings))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Configuration"), "Configuration", source_database_provider.ConfigurationDefaultFields, "CompanyRecordId", 500, null, null, false);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Configuration"), "CustomConfiguration", source_database_provider.CustomConfigDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			// The Items, Locations, Partners and Users groups name the one Tag table, unfiltered, so it
			// is copied whole by the first of them chosen.
			bool tags_copied = false;
			// Items reports five steps, matching the constructor's +5. Most of its tables use the
			// field-array overload with CompanyRecordId as the paging key.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.Items))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Items"), "ItemsGroup", source_database_provider.ItemsGroupDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Items"), "Item", source_database_provider.ItemDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				if (!tags_copied)
					ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Item"), "Tag", source_database_provider.ItemsTagDefaultFields, "CompanyRecordId", 500, null, null, false);
				tags_copied = true;
				// Passing a column string selects the string overload, which copies no
				// localization rows. The paging key here is ItemBarcodeId, which must be one of
				// the listed columns.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Item"), "ItemBarcode", "ItemBarcodeId, BarcodeNo, ItemId, BarcodeType", "ItemBarcodeId", 500, null, null);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Item"), "ItemUnit", "ItemUnitId, UnitNo, ItemId, Factor, BarcodeNo, BarcodeType", "ItemUnitId", 500, null, null);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Image"), "ItemImage", source_database_provider.ItemImageDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Property"), "ItemProperty", source_database_provider.ItemPropertyDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.Locations))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Locations"), "LocationsGroup", source_database_provider.LocationsGroupDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Locations"), "Location", source_database_provider.LocationDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				if (!tags_copied)
					ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Location"), "Tag", source_database_provider.LocationsTagDefaultFields, "CompanyRecordId", 500, null, null, true);
				tags_copied = true;
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Location"), "LocationBarcode", "LocationBarcodeId, BarcodeNo, LocationId, BarcodeType", "LocationBarcodeId", 500, null, null);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Location"), "LocationMap", "ItemUnitId, UnitNo, ItemId, Factor, BarcodeNo, BarcodeType", "ItemUnitId", 500, null, null);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Image"), "LocationImage", source_database_provider.LocationImageDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Property"), "LocationProperty", source_database_provider.LocationPropertyDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			// This step is reported for every selection. The branch below either copies
			// availability rows or, when lots are not managed, strips lots from the new database.
			setAction(++absolute_step, allSteps);
			if (this.database_image.GetSelectedTables().Contains(EntityKind.ItemsAvailability))
			{
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Locations"), "ItemsAvailable", "ItemId, LocationId, Quantity, PurchaseCurrencyId, CompanyRecordId", "CompanyRecordId", 500, null, null);
			}
			else if (!BusinessDomain.AppConfiguration.ItemsManagementUseLots)
			{
				updateAction(0, Translator.GetString("Removing lots"));
				// The entry-lot setting is read first, temporarily replaced with a fixed value for
				// the DisableLots call only, and then restored to the value read here.
				string defaultLotId = new_database_provider.GetConfigurationByKey(Configuration.DefaultItemEntryLot);
				new_database_provider.SetConfiguration(Configuration.DefaultItemEntryLot, null, 2.ToString(CultureInfo.InvariantCulture));
				new_database_provider.DisableLots();
				new_database_provider.SetConfiguration(Configuration.DefaultItemEntryLot, null, defaultLotId);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.Partners))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Partners"), "PartnersGroup", source_database_provider.PartnersGroupDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Partners"), "Partner", source_database_provider.PartnerDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				if (!tags_copied)
					ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Partner"), "Tag", source_database_provider.PartnersTagDefaultFields, "CompanyRecordId", 500, null, null, true);
				tags_copied = true;
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Partner"), "PartnerBarcode", "PartnerBarcodeId, BarcodeNo, PartnerId, BarcodeType", "PartnerBarcodeId", 500, null, null);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Partner"), "Contacts", "ItemUnitId, UnitNo, ItemId, Factor, BarcodeNo, BarcodeType", "ItemUnitId", 500, null, null);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Image"), "PartnerImage", source_database_provider.PartnerImageDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Property"), "PartnerProperty", source_database_provider.PartnerPropertyDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.Users))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Users"), "UsersGroup", source_database_provider.UsersGroupDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Users"), "UserLevel", source_database_provider.UserLevelDefaultFields, "CompanyRecordId", 500, null, null, true);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Users"), "User", source_database_provider.UserDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				if (!tags_copied)
					ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("User"), "Tag", source_database_provider.UsersTagDefaultFields, "CompanyRecordId", 500, null, null, true);
				tags_copied = true;
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("User"), "UserBarcode", "UserBarcodeId, BarcodeNo, UserId, BarcodeType", "UserBarcodeId", 500, null, null);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("User"), "UserPrice", "ItemUnitId, UnitNo, ItemId, Factor, BarcodeNo, BarcodeType", "ItemUnitId", 500, null, null);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Image"), "UserImage", source_database_provider.UserImageDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Property"), "UserProperty", source_database_provider.UserPropertyDefaultFields, "CompanyRecordId", 500, null, null, true);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Workstations"), "UsersRestriction", source_database_provider.UsersRestrictionDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			// Each of the single-table groups below reports exactly one step, matching the
			// constructor's default of +1.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.Currencies))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Currencies"), "Currency", source_database_provider.CurrencyDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.VatGroups))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("VATGroups"), "VATGroup", source_database_provider.VATGroupDefaultFields, "CompanyRecordId", 500, null, null, true);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("VATGroups"), "VATGroupParent", source_database_provider.VATGroupParentDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.Workstations))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Workstations"), "WorkstationsGroup", source_database_provider.WorkstationsGroupDefaultFields, "CompanyRecordId", 500, null, null, true);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Workstations"), "Workstation", source_database_provider.WorkstationDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.PriceRules))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Prices"), "PriceRules", source_database_provider.PriceRulesDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.PaymentTypes))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Payment"), "PaymentType", source_database_provider.PaymentTypeDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.PaymentAccounts))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Payment"), "GroupAccount", source_database_provider.PaymentAccountsGroupDefaultFields, "CompanyRecordId", 500, null, null, false);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Payment"), "Account", source_database_provider.PaymentAccountDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.PaymentAccountRules))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Payment"), "AccountRule", source_database_provider.PaymentAccountRulesDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.TurnoverTypes))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Financial"), "TurnoverType", source_database_provider.TurnoverTypeDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			if (this.database_image.GetSelectedTables().Contains(EntityKind.Vouchers))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Prices"), "Voucher", source_database_provider.VoucherDefaultFields, "CompanyRecordId", 500, null, null, true);
			}

			// With both settings groups chosen, the copy counts as two steps. Either group alone
			// counts as one step.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.UserSettings) && this.database_image.GetSelectedTables().Contains(EntityKind.WorkstationSettings))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("AppData"), "Configuration", source_database_provider.ConfigurationDefaultFields, "CompanyRecordId", 500, null, null, false);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("AppData"), "CustomConfiguration", source_database_provider.CustomConfigDefaultFields, "CompanyRecordId", 500, null, null, false);
			}
			else if (this.database_image.GetSelectedTables().Contains(EntityKind.UserSettings) || this.database_image.GetSelectedTables().Contains(EntityKind.WorkstationSettings))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("AppData"), "Configuration", source_database_provider.ConfigurationDefaultFields, "CompanyRecordId", 500, null, null, false);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("AppData"), "CustomConfiguration", source_database_provider.CustomConfigDefaultFields, "CompanyRecordId", 500, null, null, false);
			}

			// Recipes copy only headers of the two recipe operation types, plus the header
			// properties whose OpUID belongs to those headers in the source.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.Recipes))
			{
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("TransferOperations"), "OPHeader", source_database_provider.OperationDefaultFields, "CompanyRecordId", 500, string.Format("OpTypeId = {0} OR OpTypeId = {1}", (int)OperationType.Recipe, (int)OperationType.RecipesProduction), null, false);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("TransferOperations"), "OPHeaderProperty", "OPHeaderPropertyId, OpUID, Name, Value", "OPHeaderPropertyId", 500, string.Format("OpUID IN (SELECT OPHB.OpUID FROM OPHeader OPHB "
					+ "WHERE OPHB.OpTypeId = {0} OR OPHB.OpTypeId = {1})", (int)OperationType.Recipe, (int)OperationType.RecipesProduction), null);
			}

			// Operations reports eight steps, matching the constructor's +8. Every filter shares
			// the inclusive @MinDate to @MaxDate range from the options.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.Operations))
			{
				setAction(++absolute_step, allSteps);
				// Headers are copied without the two recipe types and three further fixed type
				// ids. Those three ids are copied later, after payments, cashbook, receipts and
				// documents.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("TransferOperations"), "OPHeader", source_database_provider.OperationDefaultFields, "CompanyRecordId", 500, string.Format("OpTypeId NOT IN ({0}, {1}, {2}, {3}, {4}) AND OpDate >= @MinDate AND OpDate <= @MaxDate", (int)OperationType.Recipe, (int)OperationType.RecipesProduction, 15, 16, 17), new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, false);
				setAction(++absolute_step, allSteps);
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("TransferOperations"), "OPHeaderProperty", source_database_provider.OperationPropertyDefaultFields, "CompanyRecordId", 500, string.Format("OpUID IN (SELECT OPHB.OpUID FROM OPHeader OPHB "
					+ "WHERE OPHB.OpTypeId NOT IN ({0}, {1}) AND OPHB.OpDate >= @MinDate AND OPHB.OpDate <= @MaxDate)", (int)OperationType.Recipe, (int)OperationType.RecipesProduction), new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, false);
				setAction(++absolute_step, allSteps);
				// Payment fields are the defaults plus the emit-status field, and Union drops it
				// if it is already present. The filter keeps payments whose CurrentOpUID falls in
				// the union of four operation sets, all bounded by the date range.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Payment"), "Payment", source_database_provider.PaymentDefaultFields.Union(new[] { new DbField(DataField.PaymentEmitStatus) }).ToArray(), "CompanyRecordId", 500, string.Format(@"CurrentOpUID IN (
/*36*/		SELECT OpUID FROM OPHeader WHERE OpTypeId != {12} AND OpDate >= @MinDate AND OpDate <= @MaxDate
/*71*/		UNION
/*71*/		SELECT CurrentOpUID FROM PaymentRow WHERE RelOpUID IN (SELECT OpUID FROM OPHeader WHERE OpTypeId = {12} AND OpDate >= @MinDate AND OpDate <= @MaxDate)
/*72*/		UNION
/*72*/		SELECT OpUID FROM PaymentRow WHERE RelOpUID IN (SELECT OpUID FROM OPHeader WHERE OpTypeId != {12} AND OpDate >= @MinDate AND OpDate <= @MaxDate)
/*106*/		UNION
/*106*/		SELECT CurrentOpUID FROM PaymentRow INNER JOIN OPHeader ON PaymentRow.RelOpUID = OPHeader.OpUID WHERE OpTypeId = {12} AND OpDate >= @MinDate AND OpDate <= @MaxDate
)", 36, 1036, 2036, 71, 1071, 2071, 72, 1072, 2072, 106, 1106, 2106, (int)OperationType.Recipe, (int)OperationType.RecipesProduction), new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, false);
				setAction(++absolute_step, allSteps);
				// Cashbook entries are selected through their PaymentUID, using the same four-way
				// union as payments keyed on the financial-transfer type. This pass also copies
				// localization rows.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("CashBook"), "CashbookEntry", source_database_provider.CashbookEntryDefaultFields, "CompanyRecordId", 500, "PaymentUID IN (SELECT PaymentUID FROM PaymentRow WHERE CurrentOpUID IN ("
					+ "	SELECT OpUID FROM OPHeader WHERE OpTypeId != " + (int)OperationType.FinancialTransfer + " AND OpDate >= @MinDate AND OpDate <= @MaxDate"
					+ "	UNION"
					+ "	SELECT CurrentOpUID FROM PaymentRow WHERE RelOpUID IN (SELECT OpUID FROM OPHeader WHERE OpTypeId = " + (int)OperationType.FinancialTransfer + " AND OpDate >= @MinDate AND OpDate <= @MaxDate)"
					+ "	UNION"
					+ "	SELECT OpUID FROM PaymentRow WHERE RelOpUID IN (SELECT OpUID FROM OPHeader WHERE OpTypeId != " + (int)OperationType.FinancialTransfer + " AND OpDate >= @MinDate AND OpDate <= @MaxDate)"
					+ "	UNION"
					+ "	SELECT CurrentOpUID FROM PaymentRow INNER JOIN OPHeader ON PaymentRow.RelOpUID = OPHeader.OpUID WHERE OpTypeId = " + (int)OperationType.FinancialTransfer + " AND OpDate >= @MinDate AND OpDate <= @MaxDate"
					+ ")", new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, true);
				setAction(++absolute_step, allSteps);
				// ECR receipts are selected through POSSalesReceipt, using the same four-way union
				// keyed on the retail-sales type.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("ECR"), "ECRReceipt", source_database_provider.ECRReceiptDefaultFields, "CompanyRecordId", 500, "ReceiptId IN (SELECT ReceiptId FROM POSSalesReceipt WHERE OpUID IN ("
					+ "SELECT OpUID FROM OPHeader WHERE OpTypeId != " + (int)OperationType.RetailSales + " AND OpDate >= @MinDate AND OpDate <= @MaxDate"
					+ "	UNION"
					+ "	SELECT CurrentOpUID FROM PaymentRow WHERE RelOpUID IN (SELECT OpUID FROM OPHeader WHERE OpTypeId = " + (int)OperationType.RetailSales + " AND OpDate >= @MinDate AND OpDate <= @MaxDate)"
					+ "	UNION"
					+ "	SELECT OpUID FROM PaymentRow WHERE RelOpUID IN (SELECT OpUID FROM OPHeader WHERE OpTypeId != " + (int)OperationType.RetailSales + " AND OpDate >= @MinDate AND OpDate <= @MaxDate)"
					+ "	UNION"
					+ "	SELECT CurrentOpUID FROM PaymentRow INNER JOIN OPHeader ON PaymentRow.RelOpUID = OPHeader.OpUID WHERE OpTypeId = " + (int)OperationType.RetailSales + " AND OpDate >= @MinDate AND OpDate <= @MaxDate"
					+ "))", new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, false);
				setAction(++absolute_step, allSteps);
				// Documents are kept when RefId matches any operation header, cash-register
				// header, payment or sales receipt dated in range. Two of those sources exclude
				// the recipe types.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("DocumentMan"), "Document", source_database_provider.DocumentDefaultFields, "CompanyRecordId", 500, string.Format("RefId IN ("
					+ "SELECT H.OpUID FROM OPHeader H WHERE H.OpTypeId != {0} AND H.OpDate >= @MinDate AND H.OpDate <= @MaxDate"
					+ "	UNION"
					+ "	SELECT H.OpUID FROM OPCashRegHeader H WHERE H.OpTypeId != {1} AND H.OpDate >= @MinDate AND H.OpDate <= @MaxDate"
					+ "	UNION"
					+ "	SELECT P.PaymentId FROM Payment P WHERE P.OpDate >= @MinDate AND P.OpDate <= @MaxDate"
					+ "	UNION"
					+ "	SELECT P.ReceiptId FROM POSSalesReceipt P WHERE P.OpDate >= @MinDate AND P.OpDate <= @MaxDate"
					+ ")", (int)OperationType.Recipe, (int)OperationType.RecipesProduction), new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, true);
				setAction(++absolute_step, allSteps);
				// The three type ids excluded at the first header pass are copied here, in the
				// same date range.
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("TransferOperations"), "OPHeader", source_database_provider.OperationDefaultFields, "CompanyRecordId", 500, string.Format("OpTypeId IN ({0}, {1}, {2}) AND OpDate >= @MinDate AND OpDate <= @MaxDate", 15, 16, 17), new DbParam[] { new DbParam("MinDate", this.database_image.GetFromDate()), new DbParam("MaxDate", this.database_image.GetToDate()) }, false);
				setAction(++absolute_step, allSteps);
				// The registry pass adds stub headers for every source operation the target
				// doesn't yet hold.
				ExportRegistryValues(source_database_provider, new_database_provider, updateAction, Translator.GetString("Exporting registry"));
			}
			
			// The availability table is also copied when only a from-date is set, so stock before
			// the range still exists in the new database.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.ItemsAvailability) || this.database_image.GetFromDate() > DateTime.MinValue)
			{
				ExportWithLocalization(source_database_provider, new_database_provider, updateAction, Translator.GetString("Locations"), "ItemsAvailability", "ItemId, LocationId, Quantity, PurchaseCurrencyId, CompanyRecordId", "CompanyRecordId", 500, null, null);
			}

			// Recalculation needs both conditions, and it runs after all operations have been
			// copied.
			if (this.database_image.GetSelectedTables().Contains(EntityKind.ItemsAvailability) && this.database_image.GetFromDate() > DateTime.MinValue)
			{
				setAction(++absolute_step, allSteps);
				RecalculateAvailabilities(this.database_image, source_database_provider, new_database_provider, updateAction, Translator.GetString("Recalculating availabilities"));
			}

			// Incremental runs finish with a pass over the target's users.
			if (this.database_image.GetIsIncremental())
			{
				setAction(++absolute_step, allSteps);
				RecalculateUserRestrictions(new_database_provider, updateAction, Translator.GetString("Saving documents"));
			}

			return true;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
			return false;
		}
	}
	
	/// <summary>
	/// Returns true without doing anything unless this is a full sync. It uses the providers and
	/// the temporary name that Process stored, so it must follow a successful Process. If either
	/// rename reports failure, it returns false at once and the later steps don't run.
	/// </summary>
	public bool RenameDatabases(Action<double, string> updateAction)
	{
		if (!this.database_image.GetIsFullSync())
			return true;

		// Read before OnChangingDatabase, so the copy can take over the live database's name.
		string old_database = BusinessDomain.DataAccessProvider.Database;
		BusinessDomain.OnChangingDatabase();

		// The current database is renamed first, to the server name from the options, which frees
		// its old name.
		if (!this.database_image.GetSourceProvider().RenameDatabase(this.database_image.GetServerName(), d => updateAction(d, Translator.GetString("Renaming temporary database"))))
			return false;

		// The copy then takes the freed old name.
		if (!this.database_image.GetTargetProvider().RenameDatabase(old_database, d => updateAction(d, Translator.GetString("Renaming new database"))))
			return false;

		// Drops the database still named with the temporary GUID name.
		this.database_image.GetTargetProvider().DropDatabase(this.database_image.GetDatabaseName());

		return true;
	}

	/// <summary>
	/// Maps each DbField to its column name through the source provider's field table, then copies
	/// the table. When should_localize is true, it also copies the IdEntityLocalization rows whose
	/// IdEntityRefId appears among the source table's CompanyRecordId values. That subquery is
	/// evaluated on the source.
	/// </summary>
	static void ExportWithLocalization(DataProvider from_provider, DataProvider to_provider, Action<double, string> progress_monitor, string progress_message, string data_table_name, DbField[] data_fields, string unique_id_name, int batch_size, string additional_filter, DbParam[] additional_filter_params, bool should_localize = true)
	{
		string data_fields_list = string.Join(", ", data_fields.Select(o => from_provider.FieldsTable.GetFieldName(o)));
		DatabaseCloner.ExportWithLocalization(from_provider, to_provider, progress_monitor, progress_message, data_table_name, data_fields_list, unique_id_name, batch_size, additional_filter, additional_filter_params);
		if (!should_localize)
			return;
		data_fields_list = string.Join(", ", from_provider.LocalizationDefaultFields.Select(o => from_provider.FieldsTable.GetFieldName(o)));
		// The localization copy pages on CompanyRecordId in batches of 500, whatever batch size
		// the caller gave for the main table.
		DatabaseCloner.ExportWithLocalization(from_provider, to_provider, progress_monitor, progress_message, "IdEntityLocalization", data_fields_list, "CompanyRecordId", 500, "IdEntityRefId IN (SELECT CompanyRecordId FROM " + data_table_name + ")", null);
	}

	/// <summary>
	/// Copies the rows matching additional_filter in batches of batch_size, using keyset paging.
	/// Each batch is ordered by unique_id_name and starts after the last key of the previous batch.
	/// Reads run on this thread, while each batch's insert runs on the async helper. For example,
	/// 1200 rows with a batch of 500 gives batches of 500, 500 and 200; the short third batch ends
	/// the loop. With exactly 1000 rows, a third read returns nothing and ends it instead.
	/// </summary>
	static void ExportWithLocalization(DataProvider from_provider, DataProvider to_provider, Action<double, string> progress_monitor, string progress_message, string data_table_name, string data_table_columns, string unique_id_name, int batch_size, string additional_filter, DbParam[] additional_filter_params)
	{
		AsyncDataHelper async_column_reader = new AsyncDataHelper();
		long row_count;
		try
		{
			string export_id = null;
			// Issued on the target in the background: it selects no rows from the table, with the
			// same filter and parameters, into a session temporary table.
			async_column_reader.StartAsyncCommand(() =>
			{
				to_provider.ExecuteNonQuery("SELECT TOP 0 * INTO #TempTable FROM " + data_table_name
					+ (string.IsNullOrEmpty(additional_filter) ? string.Empty : " WHERE " + additional_filter), additional_filter_params);
			}
			);

			// Counted on the source with the same filter and parameters. The total is the
			// denominator for percentage progress. An empty set returns here, and the finally
			// block still disposes the helper.
			row_count = from_provider.ExecuteScalar<long>("SELECT COUNT(*) FROM " + data_table_name + (string.IsNullOrEmpty(additional_filter) ? string.Empty : " WHERE " + additional_filter), additional_filter_params);
			if (row_count == 0L)
				return;

			double processed_rows = 0;
			DateTime last_report_time = DateTime.MinValue;
			while (true)
			{
				// The first batch uses "1 = 1" in place of a key condition. The caller's filter is
				// wrapped in parentheses so an OR inside it can't escape the AND.
				string sql = string.Format(@"SELECT TOP {3} {4} FROM {0} WHERE {1}{5} ORDER BY {2}",
					data_table_name, // {0}
					string.IsNullOrEmpty(export_id) ? "1 = 1" : unique_id_name + " > @ExportID", // {1}
					unique_id_name, // {2}
					batch_size, // {3}
					data_table_columns, // {4}
					string.IsNullOrEmpty(additional_filter) ? string.Empty : " AND (" + additional_filter + ")"); // {5}

				// Rebuilt for every batch from the caller's parameters plus the key parameter.
				List<DbParam> arguments = new List<DbParam>();
				if (additional_filter_params?.Length > 0)
					arguments.AddRange(additional_filter_params);
				if (!string.IsNullOrEmpty(export_id))
					arguments.Add(new DbParam("@ExportId", export_id));

				// A new list per batch, captured by that batch's insert lambda, so reading the
				// next batch can't alter rows still being inserted.
				List<List<DbParam>> rows = new List<List<DbParam>>();
				IDataReader reader = from_provider.ExecuteReader(sql, arguments.ToArray());
				using (reader)
				{
					List<string> columns = new List<string>();
					object[] data_row = null;
					while (reader.Read())
					{
						// Column names are read once, from the first row of each batch.
						if (columns.Count == 0)
							for (int i = 0; i < reader.FieldCount; i++)
							{
								try
								{
									columns.Add(reader.GetName(i));
								}
								catch (Exception exception)
								{
									ErrorHandling.LogException(exception);
								}
							}

						// One value buffer is reused for every row.
						if (data_row == null)
							data_row = new object[reader.FieldCount];

						try
						{
							// If reading values fails, the error is logged and the copy stops.
							reader.GetValues(data_row);
						}
						catch (Exception exception)
						{
							ErrorHandling.LogException(exception);
							throw;
						}

						// ToList runs the projection immediately, so each row's parameters capture
						// their values before the next GetValues overwrites data_row.
						rows.Add(columns.Select((c, cIndex) => new DbParam(c, data_row[cIndex])).ToList());
					}
				}
				// An empty batch means the previous batch was exactly full. The pending insert is
				// awaited before returning.
				if (rows.Count == 0)
				{
					async_column_reader.WaitAsyncCommandFinished();
					return;
				}

				// The next batch starts after this key. This requires unique_id_name to be one of
				// the selected columns, because First throws if no parameter has that name.
				export_id = rows[rows.Count - 1].First(o => o.ParameterName == unique_id_name).Value.ToString();

				async_column_reader.StartAsyncCommand(() =>
				{
					// Each batch gets its own transaction. If the insert throws, Complete is never
					// reached.
					DbTransaction trans = new DbTransaction(to_provider);
					using (trans)
					{
						// Explicit key values are allowed for this batch only, so rows keep their
						// source ids.
						to_provider.EnableIdInsert(data_table_name);
						to_provider.BulkInsert(data_table_name, data_table_columns, rows, string.Empty);
						processed_rows += rows.Count;
						// Throttles progress reports to at most one per 10 ms. For example, after
						// 500 of 1200 rows the monitor receives 41.67.
						if (last_report_time.AddMilliseconds(10) < DateTime.Now)
						{
							progress_monitor(processed_rows / row_count * 100d, progress_message);
							last_report_time = DateTime.Now;
						}
						to_provider.DisableIdInsert(data_table_name);
						trans.Complete();
					}
				}
				);

				// A batch shorter than batch_size is the last one. The insert just queued is
				// awaited before returning.
				if (rows.Count < batch_size)
				{
					async_column_reader.WaitAsyncCommandFinished();
					return;
				}
			}
		}
		finally
		{
			// Runs on every exit: the early return on zero rows, both normal returns, and
			// exceptions.
			async_column_reader.Dispose();
		}
	}

	/// <summary>
	/// Reads every source operation's type, UID and location, and works through them in batches of
	/// 200. Any operation the target already holds is skipped. The others get a stub header with a
	/// fixed partner id, today's date and the current time. Progress counts inserted rows only, so
	/// if 800 of 1000 already exist, the last report is 20.
	/// </summary>
	static void ExportRegistryValues(DataProvider from_provider, DataProvider to_provider, Action<double, string> progress_monitor, string progress_message)
	{
		const int batch_size = 200;

		ObjectsContainer<int, long, long>[] registry = from_provider.ExecuteArray<ObjectsContainer<int, long, long>>("SELECT OpTypeId, OpUID, LocationId FROM OPHeader", new DbParam[] { });
		double inserted_rows = 0;
		for (int batch_start = 0; batch_start < registry.Length; batch_start += batch_size)
		{
			List<List<DbParam>> rows = new List<List<DbParam>>();
			for (int i = batch_start; i < batch_start + batch_size && i < registry.Length; i++)
			{
				if (to_provider.CheckOperationExistsById((OperationType)registry[i].Value1, registry[i].Value2))
					continue;

				rows.Add(new List<DbParam>
				{
					new DbParam("OpTypeId", registry[i].Value1),
					new DbParam("OpUID", registry[i].Value2),
					new DbParam("LocationId", registry[i].Value3),
					new DbParam("PartnerId", -100),
					new DbParam("OpDate", DateTime.Today),
					new DbParam("CreatedAt", DateTime.Now)
				});
			}
			to_provider.BulkInsert("OPHeader", "OpTypeId, OpUID, LocationId, PartnerId, OpDate, CreatedAt", rows, string.Empty);
			inserted_rows += rows.Count;
			progress_monitor(inserted_rows * 100d / registry.Length, progress_message);
		}
	}

	/// <summary>
	/// Builds a data-access extender for each database. It reads each item's source availability on
	/// the chosen date, drops entries whose quantity (Value5) is zero, and rebuilds stock in the
	/// target one location (Value1) at a time. Progress is reported after each location as loc_i /
	/// count, so with 4 locations the reports are 0, 25, 50 and 75.
	/// </summary>
	static void RecalculateAvailabilities(SyncOptions database_image, DataProvider source_database_provider, DataProvider new_database_provider, Action<double, string> progress_monitor, string progress_message)
	{
		IDataAccessExtender source_database_extended = Configuration.CreateDataAccessExtender();
		source_database_extended.Provider = source_database_provider;
		IDataAccessExtender new_database_extended = Configuration.CreateDataAccessExtender();
		new_database_extended.Provider = new_database_provider;
		// When operations are copied, stock is taken as of the day before the range starts, so
		// copied operations dated from the from-date onward build on it.
		DateTime availability_date = database_image.GetSelectedTables().Contains(EntityKind.Operations) ? database_image.GetFromDate().AddDays(-1) : BusinessDomain.Today;

		List<ObjectsContainer<long, long, double, double, double, long, string>> old_availability = source_database_extended
			.GetOperationsAvailabilityAt(availability_date, BusinessDomain.AppConfiguration.ItemsManagementUseLots)
			.Where(o => !Number.IsZero(o.Value5))
			.ToList();

		List<long> locations = old_availability.Select(o => o.Value1)
			.Distinct()
			.ToList();

		for (int loc_i = 0; loc_i < locations.Count; loc_i++)
		{
			long locationId = locations[loc_i];
			List<ObjectsContainer<long, long, double, double, double, long, string>> currentAvailability = old_availability.Where(o => o.Value1 == locationId).ToList();
			RecalculateAvailabilitiesInternal(database_image, new_database_extended, currentAvailability, new[] { locationId });
			progress_monitor((double)loc_i / locations.Count * 100, progress_message);
		}
	}

	/// <summary>
	/// Writes stock-taking operations into the target, so that each item's entered quantity equals
	/// the source availability. Each document holds at most 1000 details. For example, 2500 items
	/// at one location produce documents of 1000, 1000 and 500. Payments for all documents are
	/// collected and saved in a single call at the end.
	/// </summary>
	static void RecalculateAvailabilitiesInternal(SyncOptions database_image, IDataAccessExtender extended, List<ObjectsContainer<long, long, double, double, double, long, string>> old, long[] location_ids)
	{
		const int batch_size = 1000;

		long adminId = 1;
		// Dated on the from-date when operations are copied, and today otherwise, matching the
		// availability date chosen by the caller.
		DateTime operation_date = database_image.GetSelectedTables().Contains(EntityKind.Operations) ? database_image.GetFromDate() : BusinessDomain.Today;
		List<Payment> payments = new List<Payment>();
		// Loads the whole item cache once, before any details are built.
		Item.Cache.EnsureCompleteLoad();
		foreach (long location_id in location_ids)
		{
			List<ObjectsContainer<long, long, double, double, double, long, string>> currItems = old.Where(o => o.Value1 == location_id && !Number.IsZero(o.Value5)).ToList();
			if (currItems.Count == 0)
				continue;
			while (currItems.Count > 0)
			{
				StockTakingOperation doc = new StockTakingOperation()
				{
					PartnerId = 1,
					LocationId = location_id,
					UserId = adminId,
					LoggedUserId = adminId,
					WorkstationId = BusinessDomain.CurrentWorkstation.Id,
					Date = operation_date
				};
				int currItem_count;
				// Walks from the end so that RemoveAt never shifts an index not yet visited.
				// Entries beyond the first 1000 stay in currItems for the next document.
				for (currItem_count = currItems.Count - 1; currItem_count >= 0; currItem_count--)
				{
					ObjectsContainer<long, long, double, double, double, long, string> currItem = currItems[currItem_count];
					if (doc.Details.Count < batch_size)
					{
						// Expected quantity 0 and entered quantity equal to the source
						// availability make the whole stock appear as a counted difference. Lot id
						// and lot name come from Value6 and Value7.
						doc.Details.Add(new StockTakingDetail()
						{
							ItemId = currItem.Value2,
							PriceIn = currItem.Value3,
							OriginalPriceIn = currItem.Value3,
							PriceOut = currItem.Value4,
							OriginalPriceOut = currItem.Value4,
							ExpectedQuantity = 0,
							EnteredQuantity = currItem.Value5,
							LotId = currItem.Value6,
							Lot = currItem.Value7,
							Options = OperationOption.CalculateAveragePriceOutFromMovements,
							Note = Translator.GetString("Recalculation"),
							TimeStamp = DateTime.Now
						});
						currItems.RemoveAt(currItem_count);
					}
				}
				if (doc.Details.Count == 0)
					continue;
				// The id is read fresh from the target for every document, after the previous
				// document was saved by AddUpdateOperation.
				doc.Id = extended.Provider.GetMaxOperationId() + 1;
				// Each document gets two payments, one per payment mode, both ending on the
				// document date.
				payments.Add(new Payment(doc, 1, PaymentMode.CreditAmount) { EndDate = doc.Date });
				payments.Add(new Payment(doc, 1, PaymentMode.CashReceived) { EndDate = doc.Date });
				extended.AddUpdateOperation(doc, doc.Details);
			}
		}
		if (payments.Count > 0)
			extended.AddUpdatePayments(payments);
	}

	/// <summary>
	/// Loads the target's users, skipping those whose level value is 3. For each user it marks the
	/// restriction collection as changed and reports progress as user_i / count.
	/// </summary>
	static void RecalculateUserRestrictions(DataProvider extended, Action<double, string> progress_monitor, string progress_message)
	{
		// Gathers restriction names from the "Access" and "Prices" nodes of the restriction tree.
		List<string> rest_names = BusinessDomain.RestrictionTree.FindNode("Access").GetRestrictionNames();
		rest_names.AddRange(BusinessDomain.RestrictionTree.FindNode("Prices").GetRestrictionNames());
		List<User> all_users = extended.GetAllUsers<User>().Where(un => (int) un.UserLevel != 3).ToList();
		for (int user_i = 0; user_i < all_users.Count; user_i++)
		{
			// this version judges the restrictions by the user's level and keeps none per user
			UserRestriction.SetCollectionHasChanged();
			progress_monitor((double)user_i / all_users.Count * 100, progress_message);
		}
	}

	/// <summary>
	/// Opens a new connection with the current server and credentials. Returns null when connecting
	/// fails, and the exception is logged. Process returns false when the source result is null.
	/// </summary>
	static Warehouse.Data.SQL.DataProvider CreateProvider()
	{
		DataProvider provider = BusinessDomain.DataAccessProvider;
		ConfigurationHolder conf = BusinessDomain.AppConfiguration;
		// Built from the current provider's type name, server, port and credentials. The cast to
		// the SQL provider sits inside the try, so a provider of another type is logged and also
		// returns null.
		DataProvider new_provider = DataProvider.CreateProvider(provider.GetType().FullName, Translator.GetHelper(), provider.Server, provider.ServerPort, provider.User, provider.Password);
		new_provider.ConnectTimeout = provider.ConnectTimeout;
		// Only the connect timeout is copied from the current provider. The command timeout is set
		// to a fixed value.
		new_provider.CommandTimeout = 600000;
		new_provider.PurchaseCurrencyPrecision = conf.PurchaseCurrencyPrecision;
		try
		{
			new_provider.TryConnect();
			return (Warehouse.Data.SQL.DataProvider)new_provider;
		}
		catch (Exception exception)
		{
			ErrorHandling.LogException(exception);
			return null;
		}
	}
}
