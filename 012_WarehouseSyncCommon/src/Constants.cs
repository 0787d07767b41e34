namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Values used for <see cref="GroupState.SyncStatus"/> property (non localized).
    /// </summary>
    public static class GroupSyncStatus
    {
        /// <summary>Group is not expecting any info from the replica.</summary>
        public const string Idle = "Idle";
        /// <summary>Group is expecting new data from the replica.</summary>
        public const string GettingData = "GettingData";
        /// <summary>Group is merging new info from the replica into its own.</summary>
        public const string MergingData = "MergingData";
        /// <summary>An error occurred while communicating with the replica.</summary>
        public const string Error = "Error";
    }

    /// <summary>
    /// Values used for <see cref="AccountingSyncState.SyncStatus"/> property (non localized).
    /// </summary>
    public static class AccountingSyncStatus
    {
        /// <summary>Accounting sync is not working, no operations pending.</summary>
        public const string Idle = "Idle";
        /// <summary>Fetching accounting configuration settings.</summary>
        public const string FetchingSettings = "FetchingSettings";
        /// <summary>Synchronizing transactions to the accounting system.</summary>
        public const string SynchronizingTransactions = "SynchronizingTransactions";
        /// <summary>Synchronizing inventory to the accounting system.</summary>
        public const string SynchronizingInventory = "SynchronizingInventory";
        /// <summary>Pulling and merging transactions from the accounting system.</summary>
        public const string MergingTransactions = "MergingTransactions";
        /// <summary>Pulling and merging inventory from the accounting system.</summary>
        public const string MergingInventory = "MergingInventory";
        /// <summary>An error occurred during accounting synchronization.</summary>
        public const string Error = "Error";
    }

    /// <summary>
    /// Values used for <see cref="WebStoreState.SyncStatus"/> property (non localized).
    /// </summary>
    public static class WebStoreStatus
    {
        /// <summary>Web Store connector is not synchronizing with a store.</summary>
        public const string Idle = "Idle";
        /// <summary>Web Store connector is expecting new info from the store.</summary>
        public const string GettingWebStoreData = "GettingWebStoreData";
        /// <summary>Web Store connector is synchronizing with the store.</summary>
        public const string MergingWebStoreData = "MergingWebStoreData";
        /// <summary>An error occurred while communicating with the store.</summary>
        public const string Error = "Error";
    }

    /// <summary>
    /// Error codes returned by the web services.
    /// </summary>
    public static class SyncError
    {
        /// <summary>Operation successful.</summary>
        public const string NoError = "OK";
        /// <summary>No session token information provided, but one is expected.</summary>
        public const string NoSessionToken = "NoSessionToken";
        /// <summary>The provided session token is not valid.</summary>
        public const string InvalidSessionToken = "InvalidSessionToken";
        /// <summary>The provided access token is not valid.</summary>
        public const string InvalidAccessToken = "InvalidAccessToken";
        /// <summary>The provided time stamp is not valid.</summary>
        public const string InvalidTimeStamp = "InvalidTimeStamp";
        /// <summary>Invalid user information provided.</summary>
        public const string InvalidUser = "InvalidUser";
        /// <summary>The provided user is not the one logged in.</summary>
        public const string InvalidLoggedInUser = "InvalidLoggedInUser";
        /// <summary>No email for a user registration provided.</summary>
        public const string NoUserEmail = "NoUserEmail";
        /// <summary>Invalid email for a user registration provided.</summary>
        public const string InvalidUserEmail = "InvalidUserEmail";
        /// <summary>An access level that's not allowed was provided.</summary>
        public const string InvalidAccessLevel = "InvalidAccessLevel";
        /// <summary>The current user doesn't have enough rights for the operation.</summary>
        public const string AccessDenied = "AccessDenied";
        /// <summary>User that should be added to a group is already a member of the group.</summary>
        public const string UserAlreadyInGroup = "UserAlreadyInGroup";
        /// <summary>User that should be removed from a group is not in the group.</summary>
        public const string UserNotInGroup = "UserNotInGroup";
        /// <summary>The email provided for a user registration is already in use.</summary>
        public const string EmailInUse = "EmailInUse";
        /// <summary>No first name for a user registration provided.</summary>
        public const string NoUserFirstName = "NoUserFirstName";
        /// <summary>No last name for a user registration provided.</summary>
        public const string NoUserLastName = "NoUserLastName";
        /// <summary>No company name for a registration in POP provided.</summary>
        public const string NoCompany = "NoCompany";
        /// <summary>No password for a registration in POP provided.</summary>
        public const string NoPassword = "NoPassword";
        /// <summary>The provided password is too weak (doesn't satisfy the password complexity rules).</summary>
        public const string WeakPassword = "WeakPassword";
        /// <summary>Confirmation code not provided, but it is required.</summary>
        public const string ConfirmationCodeRequired = "ConfirmationCodeRequired";
        /// <summary>A confirmation command with incorrect confirmation code was provided.</summary>
        public const string InvalidConfirmationCode = "InvalidConfirmationCode";
        /// <summary>No time stamp when doing PUSH operation provided.</summary>
        public const string NoTimeStamp = "NoTimeStamp";
        /// <summary>No replica ID provided.</summary>
        public const string NoReplicaId = "NoReplicaId";
        /// <summary>Replica ID that's not valid provided.</summary>
        public const string InvalidReplicaId = "InvalidReplicaId";
        /// <summary>The replica that is just being added doesn't provide in which group it will be.</summary>
        public const string ReplicaWithoutGroup = "ReplicaWithoutGroup";
        /// <summary>The replica that is just being added belongs to a non-existing user.</summary>
        public const string ReplicaWithoutOwner = "ReplicaWithoutOwner";
        /// <summary>The replica name that's not valid provided.</summary>
        public const string InvalidReplicaName = "InvalidReplicaName";
        /// <summary>An incorrect replication mode was provided.</summary>
        public const string InvalidReplicationMode = "InvalidReplicationMode";
        /// <summary>Replica synchronization is disabled.</summary>
        public const string SynchronizationDisabled = "SynchronizationDisabled";
        /// <summary>The group ID that's not valid provided.</summary>
        public const string InvalidGroupId = "InvalidGroupId";
        /// <summary>The group the client is responsible for has not been fully initialized.</summary>
        public const string GroupNotInitialized = "GroupNotInitialized";
        /// <summary>The group name that's not valid provided.</summary>
        public const string InvalidGroupName = "InvalidGroupName";
        /// <summary>The group name that's provided is already taken by another group.</summary>
        public const string GroupNameInUse = "GroupNameInUse";
        /// <summary>Service type that's not valid provided.</summary>
        public const string InvalidServiceType = "InvalidServiceType";
        /// <summary>Service state that's not valid provided.</summary>
        public const string InvalidServiceState = "InvalidServiceState";
        /// <summary>A service for the given replica ID and service type doesn't exist.</summary>
        public const string InvalidService = "InvalidService";
        /// <summary>Machine that's not known to the server provided.</summary>
        public const string InvalidMachine = "InvalidMachine";
        /// <summary>The provided machine ID is already used for another machine.</summary>
        public const string MachineIdInUse = "MachineIdInUse";
        /// <summary>A partner ID that's not valid provided.</summary>
        public const string InvalidPartner = "InvalidPartner";
        /// <summary>The operation provided is not valid.</summary>
        public const string InvalidOperation = "InvalidOperation";
        /// <summary>A Web Store ID if not valid provided.</summary>
        public const string InvalidWebStore = "InvalidWebStore";
        /// <summary>Request from a Web Store connector too early.</summary>
        public const string WebStoreCommunicationThrottled = "WebStoreCommunicationThrottled";
        /// <summary>A document ID if not valid provided.</summary>
        public const string InvalidDocumentId = "InvalidDocumentId";
        /// <summary>Invalid parameter value provided.</summary>
        public const string InvalidParameter = "InvalidParameter";
        /// <summary>No value provided for a required parameter.</summary>
        public const string MissingParameter = "MissingParameter";
        /// <summary>Sent file exceeds the maximum allowed size.</summary>
        public const string FileTooLarge = "FileTooLarge";
        /// <summary>The daily or monthly usage limit has been reached.</summary>
        public const string UsageLimitReached = "UsageLimitReached";
        /// <summary>One or more of the provided settings is incompatible to another one.</summary>
        public const string IncompatibleSettings = "IncompatibleSettings";
        /// <summary>
        /// Setting something that is not part of the license, for example, attempting to
        /// synchronize with a replica on another computer in the online version of the client.
        /// </summary>
        public const string LicenseLimitationReached = "LicenseLimitationReached";
        /// <summary>Attempting to start a trial license that was already in use.</summary>
        public const string TrialAlreadyStarted = "TrialAlreadyStarted";
        /// <summary>An invalid type of license is provided.</summary>
        public const string InvalidLicenseType = "InvalidLicenseType";
        /// <summary>An invalid activation code is provided.</summary>
        public const string InvalidLicenseCode = "InvalidLicenseCode";
        /// <summary>Deprovision of the replica was requested.</summary>
        public const string ScheduledDeprovision = "ScheduledDeprovision";
        /// <summary>The number of changes specified when sending data during sync doesn't match the number of changes stored on the server.</summary>
        public const string LastSyncCountMismatch = "LastSyncCountMismatch";
        /// <summary>The client database version is below the one supported by SQL servers.</summary>
        public const string OldClientSchema = "OldClientSchema";
        /// <summary>The client version is too old to sync data correctly.</summary>
        public const string ClientUpdateRquired = "ClientUpdateRquired";
        /// <summary>No license activation code provided.</summary>
        public const string NoCode = "NoCode";
        /// <summary>Stripe Transaction Id or Client ID were not found.</summary>
        public const string ActivationTimeout = "ActivationTimeout";
        /// <summary>An error occurred during the activation process.</summary>
        public const string ActivationError = "ActivationError";
        /// All price lists mismatch. Should use STANDARD price list.
        public const string PriceListMismatchError = "PriceListMismatchError";
        /// <summary>Provided sync method is not allowed (in the affected client version).</summary>
        public const string SyncMethodNotAllowed = "SyncMethodNotAllowed";
        /// <summary>Provided query that can be executed by support.</summary>
        public const string NoQuery = "NoQuery";
        /// <summary>Provided query didn't match any matches.</summary>
        public const string NoMatchFound = "NoMatchFound";
        /// <summary>The requested operation should be done on a different hub (in the affected client version).</summary>
        public const string HubRedirect = "HubRedirect";
    }

    /// <summary>
    /// Values of the last optimization type.
    /// </summary>
    public enum OptimizationResultType
    {
        /// <summary>Optimizations haven't been executed yet</summary>
        NeverStarted,
        /// <summary>Optimizations were successfully completed.</summary>
        Success,
        /// <summary>Optimization not supported by the replica.</summary>
        CommandNotSupported,
        /// <summary>An error occurred during the optimizations.</summary>
        Error,
        /// <summary>Optimizations reached a license limitation.</summary>
        LicenseLimitationReached,
        /// <summary>Recipes optimizations were successfully completed.</summary>
        SuccessRecipesOnly
    }

    /// <summary>
    /// Values of the optimization period type.
    /// </summary>
    public enum OptimizationPeriodType
    {
        /// <summary>Optimizations occur every number of days.</summary>
        Days,
        /// <summary>Optimizations occur every number of weeks.</summary>
        Weeks,
        /// <summary>Optimizations occur every number of months.</summary>
        Months,
        /// <summary>Optimizations occur every number of years.</summary>
        Years
    }

    /// <summary>
    /// Stages of the server side optimizations.
    /// </summary>
    public enum OptimizationStatus
    {
        /// <summary>No server optimizations are in progress.</summary>
        Active = 0,
        /// <summary>Server optimizations were requested.</summary>
        ServerOptimizationsRequested = 1,
        /// <summary>Server optimizations were scheduled.</summary>
        ServerOptimizationsScheduled = 2,
        /// <summary>Server optimizations are ready.</summary>
        ServerOptimizationsReady = 3,
        /// <summary>Cleanup after the server optimizations was scheduled.</summary>
        ServerOptimizationsCleanupScheduled = 4
    }

    /// <summary>
    /// Possible group access levels.
    /// </summary>
    public enum GroupAccessLevel
    {
        /// <summary>Administrator access.</summary>
        Administrator,
        /// <summary>Manager access.</summary>
        Manager,
        /// <summary>Read-Write access.</summary>
        ReadWrite,
        /// <summary>Read-only access.</summary>
        ReadOnly,
        /// <summary>Local data access only.</summary>
        LocalDataOnly,
        /// <summary>Local Read-Only access.</summary>
        ReadOnlyLocalDataOnly,
        /// <summary>No access.</summary>
        NoAccess
    }

    /// <summary>
    /// Amazon web store types.
    /// </summary>
    public enum WebStoreType
    {
        /// <summary>Amazon US location code.</summary>
        Amazon,
        /// <summary>Amazon UK location code.</summary>
        AmazonCOUK,
        /// <summary>Amazon DE location code.</summary>
        AmazonDE,
        /// <summary>Amazon FR location code.</summary>
        AmazonFR,
        /// <summary>Amazon JP location code.</summary>
        AmazonJP,
        /// <summary>Amazon CN location code.</summary>
        AmazonCN,
        /// <summary>Amazon CA location code.</summary>
        AmazonCA,
        /// <summary>Amazon IT location code.</summary>
        AmazonIT,
        /// <summary>OpenCart.</summary>
        OpenCart,
        /// <summary>Magento.</summary>
        Magento,
        /// <summary>WooCommerce.</summary>
        WooCommerce
    }

    /// <summary>
    /// Types of web servers hosting a web store.
    /// </summary>
    public enum WebServerType
    {
        /// <summary>Nginx.</summary>
        Nginx,
        /// <summary>Apache.</summary>
        Apache,
        /// <summary>Another web server.</summary>
        Other,
        /// <summary>The web server is not known.</summary>
        Unknown
    }

    /// <summary>
    /// Replication mode used by a replica.
    /// </summary>
    public enum ReplicationMode
    {
        /// <summary>A replica can both send and receive info.</summary>
        FullSync,
        /// <summary>A replica can only receive info.</summary>
        ReadOnly
    }

    /// <summary>
    /// Status of a <see cref="GroupState" /> or a <see cref="ClientConfiguration" /> instance.
    /// </summary>
    [System.Flags]
    public enum ReplicaStatus
    {
        /// <summary>No changes have been sent or received.</summary>
        NeverSynced = 0,
        /// <summary>Group/replica is fully active.</summary>
        Active = 1,
        /// <summary>Synchronization has been disabled on the group/replica.</summary>
        DisableSynchronization = 2,
        /// <summary>Changes sent from the client are not processed (only changes from other replicas), effectively read-only mode.</summary>
        DisableClientChangesSynchronization = 4,
        /// <summary>Archived PRO clients that were updated before the switch to the new file format.</summary>
        AllowOldVersionSync = 8
    }

    /// <summary>
    /// Priority of a synchronization.
    /// </summary>
    public enum SyncPriority
    {
        /// <summary>Low priority.</summary>
        Low = -1,
        /// <summary>Normal priority.</summary>
        Normal = 0,
        /// <summary>High priority.</summary>
        High = 1
    }

    /// <summary>
    /// Priority of an item in the synchronization queue.
    /// </summary>
    public enum SyncQueuePriority
    {
        /// <summary>Low priority.</summary>
        Low = 0,
        /// <summary>Slow priority.</summary>
        Slow = 1,
        /// <summary>Normal priority.</summary>
        Normal = 2,
        /// <summary>High priority.</summary>
        High = 3,
        /// <summary>Urgent priority.</summary>
        Urgent = 4
    }

    /// <summary>
    /// Types of POP services that might be running.
    /// </summary>
    public enum ServiceType
    {
        /// <summary>Vending connector.</summary>
        VendingConnector,
        /// <summary>Web Store connector.</summary>
        WebStoreConnector,
        /// <summary>Getti connector.</summary>
        GettiConnector,
        /// <summary>QuickBooks connector.</summary>
        QuickBooksConnector,
        /// <summary>RS.ge connector.</summary>
        RsGeConnector,
        /// <summary>Web Access.</summary>
        WebAccess,
        /// <summary>QuickOrders connector.</summary>
        QuickOrdersConnector,
        /// <summary>Database optimizer.</summary>
        DatabaseOptimizer,
        /// <summary>Web API.</summary>
        WebApi,
        /// <summary>GDPR compliance.</summary>
        GDPRCompliance,
        /// <summary>Group Sync.</summary>
        GroupSync,
        /// <summary>License Distribution.</summary>
        LicenseDistribution,
        /// <summary>Email Report.</summary>
        EmailReport,
        /// <summary>Delivery Connector (Wolt).</summary>
        DeliveryConnector,
        /// <summary>Cloud Exchange.</summary>
        CloudExchange,
        /// <summary>MetroMars Connector.</summary>
        MetroMarsConnector,
        /// <summary>Dynamics 365 Business Central (Navision) Connector.</summary>
        NavisionConnector,
        /// <summary>AI Document Importer.</summary>
        AiDocumentImporter,
        /// <summary>FINA Connector.</summary>
        FinaConnector
    }

    /// <summary>
    /// Cloud connection types.
    /// </summary>
    public enum CloudConnectionType
    {
        /// <summary>RS.ge.</summary>
        RsGe
    }

    /// <summary>
    /// Delivery types supported by the Delivery Connector.
    /// </summary>
    public enum DeliveryType
    {
        /// <summary>Wolt.</summary>
        Wolt
    }

    /// <summary>
    /// Wolt environment.
    /// </summary>
    public enum WoltEnvironment
    {
        /// <summary>Production environment.</summary>
        Production,
        /// <summary>Test/sandbox environment.</summary>
        Test
    }

    /// <summary>
    /// Possible working modes of a MissingEntity action type.
    /// </summary>
    public enum MissingEntityAction {
        /// <summary>The working mode isn't set.</summary>
        NotSet = 0,
        /// <summary>Skip any entity not found.</summary>
        Skip = 1,
        /// <summary>Allow the new entity to be created in the target DB.</summary>
        Create = 2,
        /// <summary>Use the default entity in the target DB.</summary>
        UseDefault = 3
    }

    /// <summary>
    /// ChangeType values.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>Insert of a new Entity</summary>
        Insert,

        /// <summary>Update to an existing Entity</summary>
        Update,

        /// <summary>Delete of an existing Entity</summary>
        Delete,

        /// <summary>Either Update or Delete of an existing Entity (used for the negative IDs in the offline demo)</summary>
        UpdateOrDelete
    }

    /// <summary>
    /// Item fields of an external system.
    /// </summary>
    public static class ExternalItemField
    {
        /// <summary>Stock keeping unit.</summary>
        public const string SKU = "SKU";
        /// <summary>Amazon standard identification number.</summary>
        public const string ASIN = "ASIN";
        /// <summary>Product ID.</summary>
        public const string ProductId = "ProductId";
        /// <summary>Name.</summary>
        public const string Name = "Name";
        /// <summary>Description.</summary>
        public const string Description = "Description";
    }

    /// <summary>
    /// Partner fields of an external system.
    /// </summary>
    public static class ExternalPartnerField
    {
        /// <summary>Name.</summary>
        public const string Name = "Name";
        /// <summary>Contact name.</summary>
        public const string ContactName = "ContactName";
        /// <summary>Email.</summary>
        public const string Email = "Email";
        /// <summary>Phone.</summary>
        public const string Phone = "Phone";
        /// <summary>Country.</summary>
        public const string Country = "Country";
        /// <summary>City.</summary>
        public const string City = "City";
        /// <summary>Postal code.</summary>
        public const string PostalCode = "PostalCode";
        /// <summary>First address line.</summary>
        public const string AddressLine1 = "AddressLine1";
        /// <summary>Second address line.</summary>
        public const string AddressLine2 = "AddressLine2";
        /// <summary>Third address line.</summary>
        public const string AddressLine3 = "AddressLine3";
    }

    /// <summary>
    /// Item fields of SeldaNex.
    /// </summary>
    public static class SeldaNexItemField
    {
        /// <summary>Code.</summary>
        public const string Code = "Code";
        /// <summary>Name.</summary>
        public const string Name = "Name";
        /// <summary>Barcode.</summary>
        public const string Barcode = "Barcode";
        /// <summary>Catalog.</summary>
        public const string Catalog = "Catalog";
        /// <summary>Description.</summary>
        public const string Description = "Description";
    }

    /// <summary>
    /// Partner fields of SeldaNex.
    /// </summary>
    public static class SeldaNexPartnerField
    {
        /// <summary>Code.</summary>
        public const string Code = "Code";
        /// <summary>Name.</summary>
        public const string Name = "Name";
        /// <summary>Unified identification code.</summary>
        public const string UIC = "UIC";
        /// <summary>VAT ID.</summary>
        public const string VATID = "VATID";
        /// <summary>Contact name.</summary>
        public const string ContactName = "ContactName";
        /// <summary>Email.</summary>
        public const string Email = "Email";
        /// <summary>Phone.</summary>
        public const string Phone = "Phone";
        /// <summary>City.</summary>
        public const string City = "City";
        /// <summary>Address.</summary>
        public const string Address = "Address";
    }

    /// <summary>
    /// User fields of SeldaNex.
    /// </summary>
    public static class SeldaNexUserField
    {
        /// <summary>Code.</summary>
        public const string Code = "Code";
        /// <summary>Name.</summary>
        public const string Name = "Name";
        /// <summary>Card.</summary>
        public const string Card = "Card";
    }
}
