/*
 * Holds the touch-screen settings and the access checks that guard touch-screen actions. Each
 * instance property pairs a private field with a ConfigurationMember attribute that gives its
 * database key and sets PerWorkstation, and every setter passes the new value to a
 * ConfigurationBase helper instead of assigning the field itself. The static Allow... properties
 * and IsAccessGranted ask BusinessDomain.RestrictionTree about a key from StringDecoder.Decode and
 * yield false when no tree is set. AddRestrictionNodes and AddSecondaryRestrictionNodes build
 * restriction nodes, many with the same keys those checks query, and insert them after a node
 * named by the caller.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

/// <summary>
/// The setters rely on the SetValueConfig and SetClassConfig helpers of ConfigurationBase. Instance
/// members carry the settings, while the static members hold one value for the whole process.
/// </summary>
internal class TouchScreenConfiguration : ConfigurationBase
{
    /// <summary>
    /// Backing fields for the properties below. In this class each is written only by its setter's
    /// SetValueConfig or SetClassConfig call, which takes the field by ref so the helper works on
    /// the field itself.
    /// </summary>
    private bool autoChooseSingleLocations;
    private bool autoChooseSingleDefaultCustomer;
    private bool autoChooseFirstUnusedCustomer;
    private bool autoLogoutOnOperationSave;
    private bool showLabelWithItemIcon;
    private bool combineDetailsOnOrder;
    private bool combineDetailsOnFinish;
    private bool splitQuantityIncrementsOnOrder;
    private bool preserveKitchenStatusOnFinish;
    private bool checkAvailabilityOnOrder;
    private bool printPartialCustomerReceipts;
    private string touchScreenLayoutProfile;
    private bool showPricesInTouchScreenItems;
    private bool disableItemButtonsWithNoAvailabilityAndDisabledAutoProduction;
    private bool allowWorkstationToFinishSale;
    private bool allowDuplicateItems;
    private long limitSearchItemsByTagId;
    private bool askForNumberOfPeople;
    private int defaultNumberOfPeople;
    private bool openCashDrawerOnFinish;
    private AskDialogState askTransferCustomerOnCardScanned;
    private string lastLayoutExportFolder;
    private int statusRefresh;
    private long priceCheckerLocationId;
    private int priceCheckerPriceGroup;

    /// <summary>
    /// Public static counter with no logic attached; this class neither reads nor changes it.
    /// </summary>
    public static int OpenedTouchScreenPages { get; set; }
    /// <summary>
    /// Starts at 0 and can be reassigned from outside, unlike NewScrollbarWidth, which has no
    /// setter and keeps 40 from its initializer.
    /// </summary>
    public static int RealScrollbarWidth { get; set; } = 0;
    public static int NewScrollbarWidth { get; } = 40;
    /// <summary>
    /// The null-conditional call plus ?? false makes the result false when
    /// BusinessDomain.RestrictionTree is null; with a tree present it is whatever HasAccess
    /// returns. The key is the same as that of the first child under nodes[0] in
    /// AddRestrictionNodes, and AllowUIEdit's key is the second.
    /// </summary>
    public static bool AllowOperatorsManage => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56753852)) ?? false;
    public static bool AllowUIEdit => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56749665)) ?? false;
    /// <summary>
    /// This key is the first child of the five-child group inside nodes[0].
    /// </summary>
    public static bool AllowAddingSecondOrder => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56753755)) ?? false;
	public static bool AllowCorrections => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56749752)) ?? false;
	public static bool AllowNewOrderCorrections => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56749652)) ?? false;
	/// <summary>
	/// AllowSplitBill, AllowMergeBills, AllowTransferCustomer and AllowChangeCustomer use the keys
	/// of that group's second through fifth children, in the same order as AddRestrictionNodes
	/// lists them.
	/// </summary>
	public static bool AllowSplitBill => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56753778)) ?? false;
	public static bool AllowMergeBills => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56753684)) ?? false;
    public static bool AllowTransferCustomer => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56753711)) ?? false;
	public static bool AllowChangeCustomer => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752584)) ?? false;
	public static bool AllowNonFinalReceipts => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752543)) ?? false;
	public static bool AllowOrders => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752568)) ?? false;
    /// <summary>
    /// Same check as the properties but as a protected method, so only this class and derived
    /// classes can call it. Its key matches the leaf registered just before the reservations node.
    /// </summary>
    protected static bool IsAccessGranted() => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752471)) ?? false;
    /// <summary>
    /// This key belongs to the node with three children; AllowReservationEdit below checks its
    /// second child.
    /// </summary>
    public static bool AllowReservations => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752501)) ?? false;
    public static bool AllowReservationEdit => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56710866)) ?? false;
    public static bool AllowRequests => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752401)) ?? false;
	public static bool AllowReturns => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56747205)) ?? false;
	/// <summary>
	/// This key belongs to the five-child reports node. AllowOrderReports checks its first child,
	/// and AllowOrderReportsManageAllLocations checks the single node nested under that child.
	/// </summary>
	public static bool AllowReports => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752433)) ?? false;
	public static bool AllowOrderReports => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752337)) ?? false;
    public static bool AllowOrderReportsManageAllLocations => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752366)) ?? false;
    /// <summary>
    /// Sale, reservation, operator end-of-day and manager end-of-day reports use the second through
    /// fifth children of the reports node, in that order.
    /// </summary>
    public static bool AllowSaleReports => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752319)) ?? false;
    public static bool AllowReservationReports => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752219)) ?? false;
	public static bool AllowOperatorEndOfDayReports => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56697408)) ?? false;
	public static bool AllowManagerEndOfDayReports => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56697598)) ?? false;
	public static bool AllowMeasureZeroWeight => BusinessDomain.RestrictionTree?.HasAccess(StringDecoder.Decode(-56752238)) ?? false;

	/// <summary>
	/// Static, so it is one flag for the whole process and not stored per configuration instance.
	/// </summary>
	public static bool LicenseLimitationWarningDisplayed { get; set; }

    /// <summary>
    /// Every property repeats this shape: the getter returns the field, and the setter passes the
    /// field by ref, the value and a decoded string to SetValueConfig. All attributes in the class
    /// set PerWorkstation = true; only the first eleven also set MigrateToDb = true.
    /// </summary>
    [ConfigurationMember("true", DbKey = "TouchScreenAutoChooseSingleLocations", MigrateToDb = true, PerWorkstation = true)]
    public bool AutoChooseSingleLocations
    {
        get => autoChooseSingleLocations;
        set => SetValueConfig(ref autoChooseSingleLocations, value, StringDecoder.Decode(-56752141));
    }

    [ConfigurationMember("true", DbKey = "TouchScreenAutoChooseSingleDefaultCustomer", MigrateToDb = true, PerWorkstation = true)]
	public bool AutoChooseSingleDefaultCustomer
	{
		get => autoChooseSingleDefaultCustomer;
		set => SetValueConfig(ref autoChooseSingleDefaultCustomer, value, StringDecoder.Decode(-56752173));
	}

	[ConfigurationMember("false", DbKey = "TouchScreenAutoChooseFirstUnusedCustomer", MigrateToDb = true, PerWorkstation = true)]
	public bool AutoChooseFirstUnusedCustomer
	{
		get => autoChooseFirstUnusedCustomer;
		set => SetValueConfig(ref autoChooseFirstUnusedCustomer, value, StringDecoder.Decode(-56753099));
	}

	[ConfigurationMember("false", DbKey = "TouchScreenAutoLogoutOnOperationSave", MigrateToDb = true, PerWorkstation = true)]
	public bool AutoLogoutOnOperationSave
	{
		get => autoLogoutOnOperationSave;
		set => SetValueConfig(ref autoLogoutOnOperationSave, value, StringDecoder.Decode(-56753127));
	}

	[ConfigurationMember("false", DbKey = "TouchScreenShowLabelWithItemIcon", MigrateToDb = true, PerWorkstation = true)]
	public bool ShowLabelWithItemIcon
	{
		get => showLabelWithItemIcon;
		set => SetValueConfig(ref showLabelWithItemIcon, value, StringDecoder.Decode(-56753031));
	}

	[ConfigurationMember("true", DbKey = "TouchScreenCombineDetailsOnOrder", MigrateToDb = true, PerWorkstation = true)]
	public bool CombineDetailsOnOrder
	{
		get => combineDetailsOnOrder;
		set => SetValueConfig(ref combineDetailsOnOrder, value, StringDecoder.Decode(-56753067));
	}

    [ConfigurationMember("true", DbKey = "TouchScreenCombineDetailsOnFinish", MigrateToDb = true, PerWorkstation = true)]
    public bool CombineDetailsOnFinish
    {
        get => combineDetailsOnFinish;
        set => SetValueConfig(ref combineDetailsOnFinish, value, StringDecoder.Decode(-56752975));
    }

    /// <summary>
    /// Unlike the settings above, this attribute leaves out MigrateToDb. So does the attribute of
    /// every setting from here to the end of the class.
    /// </summary>
    [ConfigurationMember("true", DbKey = "TouchScreenSplitQuantityIncrementsOnOrder", PerWorkstation = true)]
	public bool SplitQuantityIncrementsOnOrder
	{
		get => splitQuantityIncrementsOnOrder;
		set => SetValueConfig(ref splitQuantityIncrementsOnOrder, value, StringDecoder.Decode(-56753012));
	}

	[ConfigurationMember("false", DbKey = "TouchScreenPreserveKitchenStatusOnFinish", PerWorkstation = true)]
	public bool PreserveKitchenStatusOnFinish
	{
		get => preserveKitchenStatusOnFinish;
		set => SetValueConfig(ref preserveKitchenStatusOnFinish, value, StringDecoder.Decode(-56752905));
	}

	[ConfigurationMember("false", DbKey = "TouchScreenCheckAvailabilityOnOrder", MigrateToDb = true, PerWorkstation = true)]
	public bool CheckAvailabilityOnOrder
	{
		get => checkAvailabilityOnOrder;
		set => SetValueConfig(ref checkAvailabilityOnOrder, value, StringDecoder.Decode(-56752933));
	}

	[ConfigurationMember("false", DbKey = "TouchScreenPrintPartialCustomerReceipts", MigrateToDb = true, PerWorkstation = true)]
	public bool PrintPartialCustomerReceipts
	{
		get => printPartialCustomerReceipts;
		set => SetValueConfig(ref printPartialCustomerReceipts, value, StringDecoder.Decode(-56752844));
	}

	/// <summary>
	/// String setting, so the setter calls SetClassConfig, not SetValueConfig;
	/// LastLayoutExportFolder follows the same split.
	/// </summary>
	[ConfigurationMember("", DbKey = "TouchScreenLayoutProfile", MigrateToDb = true, PerWorkstation = true)]
	public string TouchScreenLayoutProfile
	{
		get => touchScreenLayoutProfile;
		set => SetClassConfig(ref touchScreenLayoutProfile, value, StringDecoder.Decode(-56752871));
	}

    /// <summary>
    /// The DbKey says ShowPricesForItems while the property says ShowPricesInTouchScreenItems.
    /// Search stored settings by the DbKey text.
    /// </summary>
    [ConfigurationMember("true", DbKey = "TouchScreenShowPricesForItems", MigrateToDb = true, PerWorkstation = true)]
    public bool ShowPricesInTouchScreenItems
    {
        get => showPricesInTouchScreenItems;
        set => SetValueConfig(ref showPricesInTouchScreenItems, value, StringDecoder.Decode(-56752774));
    }

    [ConfigurationMember("false", DbKey = "TouchScreenDisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction", PerWorkstation = true)]
    public bool DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction
    {
        get => disableItemButtonsWithNoAvailabilityAndDisabledAutoProduction;
        set => SetValueConfig(ref disableItemButtonsWithNoAvailabilityAndDisabledAutoProduction, value, StringDecoder.Decode(-56752801));
    }

    /// <summary>
    /// The DbKey text TouchScreenAllowFinishSale differs from the property name, and it is a stored
    /// workstation setting, not one of the RestrictionTree checks above.
    /// </summary>
    [ConfigurationMember("true", DbKey = "TouchScreenAllowFinishSale", PerWorkstation = true)]
    public bool AllowWorkstationToFinishSale
    {
        get => allowWorkstationToFinishSale;
        set => SetValueConfig(ref allowWorkstationToFinishSale, value, StringDecoder.Decode(-56752669));
    }

    [ConfigurationMember("false", DbKey ="TouchScreenAllowDuplicateItems", PerWorkstation =true)]
    public bool AllowDuplicateItems
    {
        get => allowDuplicateItems;
        set => SetValueConfig(ref allowDuplicateItems, value, StringDecoder.Decode(-56752704));
    }

    /// <summary>
    /// Declared long, like PriceCheckerLocationId, and both attributes carry "-1". This setter adds
    /// no range check of its own.
    /// </summary>
    [ConfigurationMember("-1", DbKey = "TouchScreenLimitSearchItemsByTagId", PerWorkstation = true)]
    public long LimitSearchItemsByTagId
    {
        get => limitSearchItemsByTagId;
        set => SetValueConfig(ref limitSearchItemsByTagId, value, StringDecoder.Decode(-56752674));
    }

    [ConfigurationMember("false", DbKey = "TouchScreenAskForNumberOfPeople", PerWorkstation = true)]
    public bool AskForNumberOfPeople
    {
        get => askForNumberOfPeople;
        set => SetValueConfig(ref askForNumberOfPeople, value, StringDecoder.Decode(-56751560));
    }
	
    /// <summary>
    /// Stored as int with "4" in the attribute. The setter itself does not check that the count is
    /// positive.
    /// </summary>
    [ConfigurationMember("4", DbKey = "TouchScreenDefaultNumberOfPeople", PerWorkstation = true)]
    public int DefaultNumberOfPeople
    {
        get => defaultNumberOfPeople;
        set => SetValueConfig(ref defaultNumberOfPeople, value, StringDecoder.Decode(-56751595));
    }

    [ConfigurationMember("false", DbKey = "TouchScreenOpenCashDrawerOnFinish", PerWorkstation = true)]
    public bool OpenCashDrawerOnFinish
    {
        get => openCashDrawerOnFinish;
        set => SetValueConfig(ref openCashDrawerOnFinish, value, StringDecoder.Decode(-56751503));
    }

	/// <summary>
	/// Typed AskDialogState but still routed through SetValueConfig like the bool and numeric
	/// settings. Its attribute text is "NotSaved" rather than a boolean or number.
	/// </summary>
	[ConfigurationMember("NotSaved", DbKey = "TouchScreenAskTransferCustomerOnCardScanned", PerWorkstation = true)]
	public AskDialogState AskTransferCustomerOnCardScanned
	{
		get => askTransferCustomerOnCardScanned;
		set => SetValueConfig(ref askTransferCustomerOnCardScanned, value, StringDecoder.Decode(-56751540));
	}

	[ConfigurationMember("", DbKey = "TouchScreenLastLayoutExportFolder", PerWorkstation = true)]
	public string LastLayoutExportFolder
	{
		get => lastLayoutExportFolder;
		set => SetClassConfig(ref lastLayoutExportFolder, value, StringDecoder.Decode(-56751435));
	}

    /// <summary>
    /// The DbKey names LocationsStatusRefresh while the property is StatusRefresh, so search for
    /// the DbKey text when tracing stored values.
    /// </summary>
    [ConfigurationMember("10", DbKey = "TouchScreenLocationsStatusRefresh", PerWorkstation = true)]
    public int StatusRefresh
    {
        get => statusRefresh;
        set => SetValueConfig(ref statusRefresh, value, StringDecoder.Decode(-56751472));
	}

    [ConfigurationMember("-1", DbKey = "TouchScreenPriceCheckerLocationId", PerWorkstation = true)]
    public long PriceCheckerLocationId
    {
        get => priceCheckerLocationId;
        set => SetValueConfig(ref priceCheckerLocationId, value, StringDecoder.Decode(-56751388));
    }

    [ConfigurationMember("1", DbKey = "TouchScreenPriceCheckerPriceGroup", PerWorkstation = true)]
    public int PriceCheckerPriceGroup
    {
        get => priceCheckerPriceGroup;
        set => SetValueConfig(ref priceCheckerPriceGroup, value, StringDecoder.Decode(-56751417));
    }

    /// <summary>
    /// Builds three top-level nodes and inserts them with one InsertAfter call after the node named
    /// by key. Each node gets a decoded key, a lambda that calls Translator.GetString, and a child
    /// array. Because captions come from lambdas, translation runs when the tree invokes them, not
    /// here. Some captions reuse one translation key: reservations and reservation reports share
    /// one, and the transfer and change customer captions pass the group's caption key as a second
    /// argument. Unlike the Allow... properties, this method has no null check on the tree.
    /// </summary>
    internal static void AddRestrictionNodes(string key)
    {
        var restrictionTree = BusinessDomain.RestrictionTree;
        string parentKey = key;
        // The length must match the three assignments below. Adding a top-level node means growing
        // this array, or the new index is out of range.
        RestrictionNode[] nodes = new RestrictionNode[3];
        // C# requires an array created with an explicit size to have exactly that many initializer
        // elements, so the 12 here and the nested 5, 3 and 5 must change with their lists. Nodes
        // ending in RestrictByDefaultFor(new UserLevel[1]) pass a one-element array holding the
        // default UserLevel value. Among them are the keys behind AllowOperatorsManage,
        // AllowUIEdit, AllowOrderReportsManageAllLocations and AllowManagerEndOfDayReports.
        nodes[0] = new RestrictionNode(StringDecoder.Decode(-56751326), () => Translator.GetString(StringDecoder.Decode(-56698271)), new RestrictionNode[12]
        {
            new RestrictionNode(StringDecoder.Decode(-56753852), () => Translator.GetString(StringDecoder.Decode(-56753155)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
            new RestrictionNode(StringDecoder.Decode(-56749665), () => Translator.GetString(StringDecoder.Decode(-56753194)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
            new RestrictionNode(StringDecoder.Decode(-56751303), () => Translator.GetString(StringDecoder.Decode(-56754132)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
            new RestrictionNode(StringDecoder.Decode(-56751330), () => Translator.GetString(StringDecoder.Decode(-56754162)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56751236), () => Translator.GetString(StringDecoder.Decode(-56720076)), new RestrictionNode[5]
            {
                new RestrictionNode(StringDecoder.Decode(-56753755), () => Translator.GetString(StringDecoder.Decode(-56754146)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56753778), () => Translator.GetString(StringDecoder.Decode(-56754104)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56753684), () => Translator.GetString(StringDecoder.Decode(-56754081)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56753711), () => Translator.GetString(StringDecoder.Decode(-56711962), StringDecoder.Decode(-56720076)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56752584), () => Translator.GetString(StringDecoder.Decode(-56754003), StringDecoder.Decode(-56720076)), new RestrictionNode[0]),
            }),
            new RestrictionNode(StringDecoder.Decode(-56752543), () => Translator.GetString(StringDecoder.Decode(-56753992)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56752568), () => Translator.GetString(StringDecoder.Decode(-56754023)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56752471), () => Translator.GetString(StringDecoder.Decode(-56753937)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56752501), () => Translator.GetString(StringDecoder.Decode(-56753922)), new RestrictionNode[3]
            {
                new RestrictionNode(StringDecoder.Decode(-56710971), () => Translator.GetString(StringDecoder.Decode(-56711455), StringDecoder.Decode(-56753965)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56710866), () => Translator.GetString(StringDecoder.Decode(-56721403)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56710890), () => Translator.GetString(StringDecoder.Decode(-56691907)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
            }),
            new RestrictionNode(StringDecoder.Decode(-56752401), () => Translator.GetString(StringDecoder.Decode(-56753887)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56747205), () => Translator.GetString(StringDecoder.Decode(-56753857)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56752433), () => Translator.GetString(StringDecoder.Decode(-56753908)), new RestrictionNode[5]
            {
                new RestrictionNode(StringDecoder.Decode(-56752337), () => Translator.GetString(StringDecoder.Decode(-56753890)), new[]
                {
                    new RestrictionNode(StringDecoder.Decode(-56752366), () => Translator.GetString(StringDecoder.Decode(-56753815)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
                }),
                new RestrictionNode(StringDecoder.Decode(-56752319), () => Translator.GetString(StringDecoder.Decode(-56704651)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56752219), () => Translator.GetString(StringDecoder.Decode(-56753922)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56697408), () => Translator.GetString(StringDecoder.Decode(-56711326)), new RestrictionNode[0]),
                new RestrictionNode(StringDecoder.Decode(-56697598), () => Translator.GetString(StringDecoder.Decode(-56711359)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
            }),
        });
        // Second top-level node, with one child restricted by default. None of the static checks
        // query these two keys. The child's caption uses the same translation key as the second
        // child in AddSecondaryRestrictionNodes.
        nodes[1] = new RestrictionNode(StringDecoder.Decode(-56746095), () => Translator.GetString(StringDecoder.Decode(-56695916)), new RestrictionNode[1]
        {
			new RestrictionNode(StringDecoder.Decode(-56746252), () => Translator.GetString(StringDecoder.Decode(-56691282)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1])
        });
        // Third top-level node, a leaf with an empty child array.
        nodes[2] = new RestrictionNode(StringDecoder.Decode(-56751197), () => Translator.GetString(StringDecoder.Decode(-56700735)), new RestrictionNode[0]);
        // All three nodes go in with one call. parentKey is only a copy of key.
        restrictionTree.InsertAfter(parentKey, nodes);
    }

    /// <summary>
    /// Same construction as AddRestrictionNodes on a smaller scale: one top-level node with two
    /// leaf children, the second restricted by default for the default UserLevel value, inserted
    /// after the node named by key. New node objects are built on every call.
    /// </summary>
    internal static void AddSecondaryRestrictionNodes(string key)
    {
        var restrictionTree = BusinessDomain.RestrictionTree;
        string parentKey = key;
        RestrictionNode[] nodes = new RestrictionNode[1];
        nodes[0] = new RestrictionNode(StringDecoder.Decode(-56689667), () => Translator.GetString(StringDecoder.Decode(-56690046)), new RestrictionNode[2]
        {
            new RestrictionNode(StringDecoder.Decode(-56689876), () => Translator.GetString(StringDecoder.Decode(-56689691)), new RestrictionNode[0]),
            new RestrictionNode(StringDecoder.Decode(-56689908), () => Translator.GetString(StringDecoder.Decode(-56691282)), new RestrictionNode[0]).RestrictByDefaultFor(new UserLevel[1]),
        });
        // Passes a one-element array, matching the call shape used in AddRestrictionNodes.
        restrictionTree.InsertAfter(parentKey, nodes);
    }
}
