-- The schema a new database is created with. {AUTO_ID} is each provider's auto-increment primary key.
CREATE TABLE system (
  ID {AUTO_ID},
  ProductID INT NOT NULL DEFAULT 1,
  Version VARCHAR(50) NOT NULL,
  LastBackup DATETIME NULL
);

CREATE TABLE configuration (
  ID {AUTO_ID},
  `Key` VARCHAR(255) NOT NULL,
  Value TEXT NULL,
  UserID BIGINT NOT NULL DEFAULT -1
);

CREATE TABLE customconfig (
  ID {AUTO_ID},
  Category VARCHAR(255) NOT NULL DEFAULT '',
  Profile VARCHAR(255) NOT NULL DEFAULT '',
  ConfigKey VARCHAR(255) NOT NULL DEFAULT '',
  SubKey VARCHAR(255) NOT NULL DEFAULT '',
  Format VARCHAR(50) NOT NULL DEFAULT '',
  Data LONGBLOB NULL,
  UserID BIGINT NULL
);

CREATE TABLE objects (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  Name2 VARCHAR(255) NOT NULL DEFAULT '',
  PriceGroup INT NOT NULL DEFAULT 0,
  IsVeryUsed INT NOT NULL DEFAULT 0,
  GroupID BIGINT NOT NULL DEFAULT 1,
  Deleted INT NOT NULL DEFAULT 0,
  Guid VARCHAR(64) NULL
);

CREATE TABLE partners (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Company VARCHAR(255) NOT NULL DEFAULT '',
  MOL VARCHAR(255) NOT NULL DEFAULT '',
  City VARCHAR(255) NOT NULL DEFAULT '',
  Address VARCHAR(255) NOT NULL DEFAULT '',
  Phone VARCHAR(255) NOT NULL DEFAULT '',
  eMail VARCHAR(255) NOT NULL DEFAULT '',
  TaxNo VARCHAR(255) NOT NULL DEFAULT '',
  Bulstat VARCHAR(255) NOT NULL DEFAULT '',
  PriceGroup INT NOT NULL DEFAULT 0,
  GroupID BIGINT NOT NULL DEFAULT 1,
  Deleted INT NOT NULL DEFAULT 0,
  Guid VARCHAR(64) NULL
);

CREATE TABLE vatgroups (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  VATValue DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE goods (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  BarCode1 VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  Name2 VARCHAR(255) NOT NULL DEFAULT '',
  Measure1 VARCHAR(255) NOT NULL DEFAULT '',
  Ratio DOUBLE NOT NULL DEFAULT 1,
  PriceIn DOUBLE NOT NULL DEFAULT 0,
  PriceOut1 DOUBLE NOT NULL DEFAULT 0,
  TaxGroup BIGINT NOT NULL DEFAULT 1,
  Type INT NOT NULL DEFAULT 0,
  GroupID BIGINT NOT NULL DEFAULT 1,
  Deleted INT NOT NULL DEFAULT 0,
  Guid VARCHAR(64) NULL
);

CREATE TABLE users (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  Password VARCHAR(255) NOT NULL DEFAULT '',
  UserLevel INT NOT NULL DEFAULT 0,
  GroupID BIGINT NOT NULL DEFAULT 1,
  Deleted INT NOT NULL DEFAULT 0
);

CREATE TABLE operations (
  ID {AUTO_ID},
  OperType INT NOT NULL,
  Acct BIGINT NOT NULL DEFAULT 0,
  GoodID BIGINT NOT NULL DEFAULT 0,
  PartnerID BIGINT NOT NULL DEFAULT 0,
  ObjectID BIGINT NOT NULL DEFAULT 0,
  OperatorID BIGINT NOT NULL DEFAULT 0,
  Qtty DOUBLE NOT NULL DEFAULT 0,
  Sign INT NOT NULL DEFAULT 0,
  PriceIn DOUBLE NOT NULL DEFAULT 0,
  PriceOut DOUBLE NOT NULL DEFAULT 0,
  VATIn DOUBLE NOT NULL DEFAULT 0,
  VATOut DOUBLE NOT NULL DEFAULT 0,
  Discount DOUBLE NOT NULL DEFAULT 0,
  CurrencyID BIGINT NOT NULL DEFAULT 1,
  CurrencyRate DOUBLE NOT NULL DEFAULT 1,
  Date DATETIME NULL,
  Lot VARCHAR(255) NOT NULL DEFAULT 'NA',
  LotID BIGINT NOT NULL DEFAULT 1,
  Note TEXT NULL,
  SrcDocID BIGINT NOT NULL DEFAULT 0,
  UserID BIGINT NOT NULL DEFAULT 0,
  UserRealTime DATETIME NULL,
  ShiftID BIGINT NULL,
  OrderId VARCHAR(255) NULL,
  UnitItemID BIGINT NULL,
  UnitRatio DOUBLE NULL,
  ParentDetailID BIGINT NULL,
  ComboOptionID BIGINT NULL,
  CheckPriceRules INT NOT NULL DEFAULT 0
);

CREATE TABLE operationstemp (
  ID {AUTO_ID},
  OperType INT NOT NULL,
  Acct BIGINT NOT NULL DEFAULT 0,
  GoodID BIGINT NOT NULL DEFAULT 0,
  PartnerID BIGINT NOT NULL DEFAULT 0,
  ObjectID BIGINT NOT NULL DEFAULT 0,
  OperatorID BIGINT NOT NULL DEFAULT 0,
  Qtty DOUBLE NOT NULL DEFAULT 0,
  Sign INT NOT NULL DEFAULT 0,
  PriceIn DOUBLE NOT NULL DEFAULT 0,
  PriceOut DOUBLE NOT NULL DEFAULT 0,
  VATIn DOUBLE NOT NULL DEFAULT 0,
  VATOut DOUBLE NOT NULL DEFAULT 0,
  Discount DOUBLE NOT NULL DEFAULT 0,
  CurrencyID BIGINT NOT NULL DEFAULT 1,
  CurrencyRate DOUBLE NOT NULL DEFAULT 1,
  Date DATETIME NULL,
  Lot VARCHAR(255) NOT NULL DEFAULT 'NA',
  LotID BIGINT NOT NULL DEFAULT 1,
  Note TEXT NULL,
  SrcDocID BIGINT NOT NULL DEFAULT 0,
  UserID BIGINT NOT NULL DEFAULT 0,
  UserRealTime DATETIME NULL,
  OrderId VARCHAR(255) NULL,
  UnitItemID BIGINT NULL,
  UnitRatio DOUBLE NULL,
  ParentDetailID BIGINT NULL,
  ComboOptionID BIGINT NULL,
  CheckPriceRules INT NOT NULL DEFAULT 0
);

CREATE TABLE payments (
  ID {AUTO_ID},
  Acct BIGINT NOT NULL DEFAULT 0,
  OperType INT NOT NULL,
  PartnerID BIGINT NOT NULL DEFAULT 0,
  ObjectID BIGINT NOT NULL DEFAULT 0,
  Qtty DOUBLE NOT NULL DEFAULT 0,
  Mode INT NOT NULL DEFAULT 0,
  Sign INT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  EndDate DATETIME NULL,
  UserID BIGINT NOT NULL DEFAULT 0,
  UserRealTime DATETIME NULL,
  Type BIGINT NOT NULL DEFAULT 1,
  TransactionNumber VARCHAR(255) NULL,
  OperatorID BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE kds_lines (
  ID {AUTO_ID},
  OperType INT NOT NULL,
  DetailID BIGINT NOT NULL,
  State INT NOT NULL DEFAULT 0,
  ChangedAt DATETIME NULL,
  UserID BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE goodsgroups (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  ParentCode VARCHAR(255) NOT NULL DEFAULT '',
  Guid VARCHAR(64) NULL
);

CREATE TABLE partnersgroups (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  ParentCode VARCHAR(255) NOT NULL DEFAULT '',
  Guid VARCHAR(64) NULL
);

CREATE TABLE objectsgroups (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  ParentCode VARCHAR(255) NOT NULL DEFAULT '',
  Guid VARCHAR(64) NULL
);

-- Human resources: the employee's file.
CREATE TABLE hr_audit (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  UserID BIGINT NOT NULL DEFAULT 0,
  Operation VARCHAR(255) NOT NULL DEFAULT '',
  Section VARCHAR(255) NOT NULL DEFAULT '',
  Field VARCHAR(255) NULL,
  OldValue TEXT NULL,
  NewValue TEXT NULL,
  At DATETIME NOT NULL
);

CREATE TABLE hr_contract_types (
  ID {AUTO_ID},
  Name VARCHAR(255) NOT NULL DEFAULT '',
  IsActive INT NOT NULL DEFAULT 1
);

CREATE TABLE hr_deduction_plans (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  ComponentID BIGINT NULL,
  Concept VARCHAR(255) NOT NULL DEFAULT '',
  TotalAmount DOUBLE NOT NULL DEFAULT 0,
  Instalments INT NOT NULL DEFAULT 1,
  MonthlyAmount DOUBLE NOT NULL DEFAULT 0,
  FinalAmount DOUBLE NOT NULL DEFAULT 0,
  StartDate DATETIME NULL,
  Note TEXT NULL,
  IsActive INT NOT NULL DEFAULT 1,
  UserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_discipline (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  Cause TEXT NULL,
  DocumentNumber VARCHAR(255) NULL,
  Status INT NOT NULL DEFAULT 1,
  AppealFiled INT NOT NULL DEFAULT 0,
  AppealResult TEXT NULL,
  Note TEXT NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_education (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Level INT NOT NULL DEFAULT 0,
  Title VARCHAR(255) NOT NULL DEFAULT '',
  Specialty VARCHAR(255) NULL,
  Institution VARCHAR(255) NULL,
  GraduationYear INT NOT NULL DEFAULT 0,
  TitleNumber VARCHAR(255) NULL,
  IssueDate DATETIME NULL,
  Note TEXT NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_evaluations (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Period VARCHAR(255) NOT NULL DEFAULT '',
  Date DATETIME NULL,
  EvaluatorID BIGINT NULL,
  Result INT NOT NULL DEFAULT 0,
  Score DOUBLE NULL,
  Note TEXT NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_pay_authorisations (
  ID {AUTO_ID},
  RunID BIGINT NOT NULL DEFAULT 0,
  EmployeeID BIGINT NOT NULL,
  Number INT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  BearerName VARCHAR(255) NULL,
  BearerIdCard VARCHAR(255) NULL,
  Amount DOUBLE NOT NULL DEFAULT 0,
  Note TEXT NULL,
  UserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_recognitions (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  Description TEXT NULL,
  Date DATETIME NULL,
  GrantedBy VARCHAR(255) NULL,
  DocumentNumber VARCHAR(255) NULL,
  Note TEXT NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_training (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  CourseName VARCHAR(255) NOT NULL DEFAULT '',
  Institution VARCHAR(255) NULL,
  Kind INT NOT NULL DEFAULT 0,
  DateFrom DATETIME NULL,
  DateTo DATETIME NULL,
  Hours INT NOT NULL DEFAULT 0,
  Result INT NOT NULL DEFAULT 0,
  Note TEXT NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

-- Attendance terminals: commands waiting for a device, its users and their fingerprints.
CREATE TABLE bio_commands (
  ID {AUTO_ID},
  DeviceID BIGINT NOT NULL,
  Command TEXT NOT NULL,
  State INT NOT NULL DEFAULT 0,
  ReturnCode INT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL,
  SentAt DATETIME NULL,
  DoneAt DATETIME NULL
);

CREATE TABLE bio_device_users (
  ID {AUTO_ID},
  DeviceID BIGINT NOT NULL,
  DeviceUserID VARCHAR(255) NOT NULL,
  Hash VARCHAR(255) NOT NULL DEFAULT '',
  UpdatedAt DATETIME NULL
);

CREATE TABLE bio_templates (
  ID {AUTO_ID},
  DeviceUserID VARCHAR(255) NOT NULL,
  Finger INT NOT NULL DEFAULT 0,
  Format VARCHAR(255) NOT NULL DEFAULT '',
  Data TEXT NULL,
  UpdatedAt DATETIME NULL
);

-- Investigations of inventory differences, with their board and documents.
CREATE TABLE acc_investigations (
  ID {AUTO_ID},
  Kind INT NOT NULL DEFAULT 0,
  SourceOperType INT NOT NULL DEFAULT 0,
  SourceAcct BIGINT NOT NULL DEFAULT 0,
  LocationID BIGINT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  Amount DOUBLE NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  DetectionEntryID BIGINT NULL,
  ResolutionKind INT NULL,
  ResolutionPartnerID BIGINT NULL,
  ResolutionNote TEXT NULL,
  ResolutionEntryID BIGINT NULL,
  ResolvedAt DATETIME NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL,
  Number INT NULL,
  Year INT NULL,
  Subject INT NULL,
  AreaName VARCHAR(255) NULL,
  Description TEXT NULL,
  Circumstance TEXT NULL,
  Units DOUBLE NULL,
  ComplaintNumber VARCHAR(255) NULL,
  ComplaintDate DATETIME NULL,
  Findings TEXT NULL,
  Observations TEXT NULL,
  Measures TEXT NULL,
  BoardMinute TEXT NULL,
  BoardDate DATETIME NULL,
  DueDate DATETIME NULL,
  ApprovalState INT NULL,
  RegisteredAccount VARCHAR(255) NULL,
  OriginAccount VARCHAR(255) NULL
);

CREATE TABLE acc_investigation_members (
  ID {AUTO_ID},
  InvestigationID BIGINT NOT NULL,
  Name VARCHAR(255) NOT NULL DEFAULT '',
  Position VARCHAR(255) NOT NULL DEFAULT '',
  IsChair INT NOT NULL DEFAULT 0
);

CREATE TABLE acc_investigation_documents (
  ID {AUTO_ID},
  InvestigationID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  FileName VARCHAR(255) NOT NULL DEFAULT '',
  ContentType VARCHAR(255) NULL,
  Size BIGINT NOT NULL DEFAULT 0,
  Data LONGBLOB NULL,
  Hash VARCHAR(255) NOT NULL DEFAULT '',
  Version INT NOT NULL DEFAULT 1,
  DocumentDate DATETIME NULL,
  Status INT NOT NULL DEFAULT 1,
  Note TEXT NULL,
  UploadedByUserID BIGINT NOT NULL DEFAULT 0,
  UploadedAt DATETIME NULL
);

-- Requests that restaurant guests send from their table.
CREATE TABLE rt_guest_requests (
  ID {AUTO_ID},
  ObjectID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  State INT NOT NULL DEFAULT 0,
  ClientRef VARCHAR(255) NULL,
  ClientIp VARCHAR(64) NULL,
  Payload TEXT NULL,
  Note TEXT NULL,
  CreatedAt DATETIME NULL,
  HandledAt DATETIME NULL,
  HandledBy BIGINT NOT NULL DEFAULT 0,
  HandledNote TEXT NULL
);

-- The fixed assets register, the depreciation of each month and the movements of the assets.
CREATE TABLE fixed_assets (
  ID {AUTO_ID},
  Code VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '',
  AcquisitionDate DATETIME NULL,
  AcquisitionCost DOUBLE NOT NULL DEFAULT 0,
  SalvageValue DOUBLE NOT NULL DEFAULT 0,
  UsefulLifeMonths INT NOT NULL DEFAULT 0,
  Method INT NOT NULL DEFAULT 0,
  DecliningFactor DOUBLE NOT NULL DEFAULT 0,
  InServiceDate DATETIME NULL,
  Status INT NOT NULL DEFAULT 0,
  DisposalDate DATETIME NULL,
  DisposalAmount DOUBLE NOT NULL DEFAULT 0,
  LocationID BIGINT NOT NULL DEFAULT 0,
  AreaName VARCHAR(255) NOT NULL DEFAULT '',
  CustodianName VARCHAR(255) NOT NULL DEFAULT '',
  PartnerID BIGINT NOT NULL DEFAULT 0,
  UserID BIGINT NOT NULL DEFAULT 0,
  UpdatedAt DATETIME NULL
);

CREATE TABLE fixed_asset_depreciation (
  ID {AUTO_ID},
  AssetID BIGINT NOT NULL,
  Year INT NOT NULL,
  Month INT NOT NULL,
  Date DATETIME NULL,
  Amount DOUBLE NOT NULL DEFAULT 0,
  AccumulatedAfter DOUBLE NOT NULL DEFAULT 0,
  UserID BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE fixed_asset_movements (
  ID {AUTO_ID},
  AssetID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  FromLocationID BIGINT NOT NULL DEFAULT 0,
  FromArea VARCHAR(255) NOT NULL DEFAULT '',
  FromCustodian VARCHAR(255) NOT NULL DEFAULT '',
  ToLocationID BIGINT NOT NULL DEFAULT 0,
  ToArea VARCHAR(255) NOT NULL DEFAULT '',
  ToCustodian VARCHAR(255) NOT NULL DEFAULT '',
  Amount DOUBLE NOT NULL DEFAULT 0,
  Reason TEXT NULL,
  Status INT NOT NULL DEFAULT 0,
  UserID BIGINT NOT NULL DEFAULT 0,
  ApprovedBy BIGINT NOT NULL DEFAULT 0,
  ApprovedAt DATETIME NULL,
  AppliedAt DATETIME NULL
);

-- Documents
-- The printable document templates, their columns named after the templates' fields.
CREATE TABLE doc_templates (
  ID {AUTO_ID},
  Kind INT NOT NULL DEFAULT 0,
  Name VARCHAR(255) NOT NULL DEFAULT '',
  Mode INT NOT NULL DEFAULT 0,
  DataAsXML TEXT NULL,
  Html TEXT NULL,
  PageSize VARCHAR(16) NOT NULL DEFAULT 'A4',
  Orientation VARCHAR(16) NOT NULL DEFAULT 'portrait',
  Scope INT NOT NULL DEFAULT 0,
  ScopeId BIGINT NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 1,
  DataAsJSON TEXT NULL,
  LastUpdateDate DATETIME NULL,
  UserId BIGINT NOT NULL DEFAULT 0
);

-- Manufacturing
-- Work centres, work orders with their lines and steps, shop-floor time, quality, planning, MRP runs and lot genealogy, the columns named after their fields.
CREATE TABLE mfg_work_centers (
  ID {AUTO_ID},
  ManufacturingWorkCenterCode VARCHAR(50) NULL,
  ManufacturingWorkCenterName VARCHAR(255) NULL,
  ManufacturingWorkCenterCapacityHoursPerDay DOUBLE NOT NULL DEFAULT 0,
  ManufacturingWorkCenterCostPerHour DOUBLE NOT NULL DEFAULT 0,
  ManufacturingWorkCenterOverheadPerHour DOUBLE NOT NULL DEFAULT 0,
  ManufacturingWorkCenterActive INT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_work_orders (
  ID {AUTO_ID},
  ManufacturingWorkOrderCode VARCHAR(50) NULL,
  ManufacturingWorkOrderItem BIGINT NOT NULL DEFAULT 0,
  ManufacturingWorkOrderWorkCenter BIGINT NULL,
  ManufacturingWorkOrderLocation BIGINT NULL,
  ManufacturingWorkOrderQuantity DOUBLE NOT NULL DEFAULT 0,
  ManufacturingWorkOrderProduced DOUBLE NOT NULL DEFAULT 0,
  ManufacturingWorkOrderScrap DOUBLE NOT NULL DEFAULT 0,
  ManufacturingScrapReason VARCHAR(255) NULL,
  ManufacturingWorkOrderDueDate DATETIME NULL,
  ManufacturingWorkOrderStatus INT NOT NULL DEFAULT 0,
  ManufacturingWorkOrderProductionAcct BIGINT NULL,
  ManufacturingWorkOrderReleasedAt DATETIME NULL,
  ManufacturingWorkOrderNote VARCHAR(1000) NULL,
  ManufacturingWorkOrderCreatedAt DATETIME NULL,
  ManufacturingWorkOrderCreatedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_work_order_lines (
  ID {AUTO_ID},
  MfgWorkOrderId BIGINT NOT NULL DEFAULT 0,
  MfgItemId BIGINT NOT NULL DEFAULT 0,
  MfgPlannedQuantity DOUBLE NOT NULL DEFAULT 0,
  MfgIssuedQuantity DOUBLE NOT NULL DEFAULT 0,
  MfgScrapQuantity DOUBLE NOT NULL DEFAULT 0,
  MfgUnitCost DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE mfg_routing_operations (
  ID {AUTO_ID},
  RoutingOperationItemId BIGINT NOT NULL DEFAULT 0,
  RoutingOperationSequence INT NOT NULL DEFAULT 0,
  RoutingOperationWorkCenterId BIGINT NULL,
  RoutingOperationName VARCHAR(255) NULL,
  RoutingOperationSetupHours DOUBLE NOT NULL DEFAULT 0,
  RoutingOperationHoursPerUnit DOUBLE NOT NULL DEFAULT 0,
  RoutingOperationIsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_work_order_operations (
  ID {AUTO_ID},
  WorkOrderOperationWorkOrderId BIGINT NOT NULL DEFAULT 0,
  WorkOrderOperationSequence INT NOT NULL DEFAULT 0,
  WorkOrderOperationWorkCenterId BIGINT NULL,
  WorkOrderOperationCostPerHour DOUBLE NOT NULL DEFAULT 0,
  WorkOrderOperationName VARCHAR(255) NULL,
  WorkOrderOperationPlannedHours DOUBLE NOT NULL DEFAULT 0,
  WorkOrderOperationActualHours DOUBLE NOT NULL DEFAULT 0,
  WorkOrderOperationStatus INT NOT NULL DEFAULT 0,
  WorkOrderOperationStartedAt DATETIME NULL,
  WorkOrderOperationFinishedAt DATETIME NULL,
  WorkOrderOperationCompletedQuantity DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE mfg_operation_time (
  ID {AUTO_ID},
  MfgOperationId BIGINT NOT NULL DEFAULT 0,
  MfgEmployeeId BIGINT NOT NULL DEFAULT 0,
  MfgStartedAt DATETIME NULL,
  MfgFinishedAt DATETIME NULL,
  MfgHours DOUBLE NOT NULL DEFAULT 0,
  MfgQuantity DOUBLE NOT NULL DEFAULT 0,
  MfgNote VARCHAR(255) NULL
);

CREATE TABLE mfg_inspections (
  ID {AUTO_ID},
  MfgInspectionOperType INT NOT NULL DEFAULT 0,
  MfgInspectionAcct BIGINT NOT NULL DEFAULT 0,
  MfgInspectionItemId BIGINT NOT NULL DEFAULT 0,
  MfgInspectionLotId BIGINT NOT NULL DEFAULT 0,
  MfgInspectionQuantity DOUBLE NOT NULL DEFAULT 0,
  MfgInspectionSampled DOUBLE NOT NULL DEFAULT 0,
  MfgInspectionDefective DOUBLE NOT NULL DEFAULT 0,
  MfgInspectionStatus INT NOT NULL DEFAULT 0,
  MfgInspectionInspectedAt DATETIME NULL,
  MfgInspectionInspectedBy BIGINT NOT NULL DEFAULT 0,
  MfgInspectionNote VARCHAR(1000) NULL
);

CREATE TABLE mfg_inspection_plans (
  ID {AUTO_ID},
  MfgInspectionPlanItemId BIGINT NOT NULL DEFAULT 0,
  MfgInspectionPlanCharacteristic VARCHAR(255) NULL,
  MfgInspectionPlanMinValue DOUBLE NULL,
  MfgInspectionPlanMaxValue DOUBLE NULL,
  MfgInspectionPlanSampleSize DOUBLE NOT NULL DEFAULT 0,
  MfgInspectionPlanIsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_nonconformances (
  ID {AUTO_ID},
  MfgNonconformanceInspectionId BIGINT NOT NULL DEFAULT 0,
  MfgNonconformanceItemId BIGINT NOT NULL DEFAULT 0,
  MfgNonconformanceLotId BIGINT NOT NULL DEFAULT 0,
  MfgNonconformanceQuantity DOUBLE NOT NULL DEFAULT 0,
  MfgNonconformanceReason VARCHAR(255) NULL,
  MfgNonconformanceDisposition INT NOT NULL DEFAULT 0,
  MfgNonconformanceNote VARCHAR(1000) NULL,
  MfgNonconformanceCreatedAt DATETIME NULL,
  MfgNonconformanceCreatedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_item_planning (
  ID {AUTO_ID},
  MfgItemPlanningItemId BIGINT NOT NULL DEFAULT 0,
  MfgItemPlanningSupplierId BIGINT NOT NULL DEFAULT 0,
  MfgItemPlanningPlannerCode VARCHAR(50) NULL,
  MfgItemPlanningLeadTimeDays INT NOT NULL DEFAULT 0,
  MfgItemPlanningSafetyStock DOUBLE NOT NULL DEFAULT 0,
  MfgItemPlanningReorderPoint DOUBLE NOT NULL DEFAULT 0,
  MfgItemPlanningLotMultiple DOUBLE NOT NULL DEFAULT 0,
  MfgItemPlanningMinOrderQty DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE mfg_mrp_runs (
  ID {AUTO_ID},
  ManufacturingMrpHorizon DATETIME NULL,
  ManufacturingMrpBucketDays INT NOT NULL DEFAULT 0,
  ManufacturingMrpCreatedAt DATETIME NULL,
  ManufacturingMrpShortages INT NOT NULL DEFAULT 0,
  ManufacturingMrpCreatedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_mrp_lines (
  ID {AUTO_ID},
  ManufacturingMrpRunLineRun BIGINT NOT NULL DEFAULT 0,
  ManufacturingMrpLineItem BIGINT NOT NULL DEFAULT 0,
  ManufacturingMrpLineBucketStart DATETIME NULL,
  ManufacturingMrpLineGross DOUBLE NOT NULL DEFAULT 0,
  ManufacturingMrpLineOnHand DOUBLE NOT NULL DEFAULT 0,
  ManufacturingMrpLineOnOrder DOUBLE NOT NULL DEFAULT 0,
  ManufacturingMrpLineInProduction DOUBLE NOT NULL DEFAULT 0,
  ManufacturingMrpLineNet DOUBLE NOT NULL DEFAULT 0,
  ManufacturingMrpLineQuantity DOUBLE NOT NULL DEFAULT 0,
  ManufacturingMrpLineAction INT NOT NULL DEFAULT 0,
  ManufacturingMrpLineReleaseDate DATETIME NULL,
  ManufacturingMrpLineSupplier BIGINT NOT NULL DEFAULT 0,
  ManufacturingMrpLineOrderedAcct BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE mfg_lot_genealogy (
  ID {AUTO_ID},
  ManufacturingLotProductionAcct BIGINT NOT NULL DEFAULT 0,
  ManufacturingLotProducedItem BIGINT NOT NULL DEFAULT 0,
  ManufacturingLotProducedLot BIGINT NOT NULL DEFAULT 0,
  ManufacturingLotConsumedItem BIGINT NOT NULL DEFAULT 0,
  ManufacturingLotConsumedLot BIGINT NOT NULL DEFAULT 0,
  ManufacturingLotQuantity DOUBLE NOT NULL DEFAULT 0,
  ManufacturingLotAt DATETIME NULL
);

-- Human resources: the organisation, employees, leave, attendance, contracts, payroll and the punch clock.
CREATE TABLE hr_attendance (
  ID {AUTO_ID},
  EmployeeId BIGINT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  Status INT NOT NULL DEFAULT 0,
  Hours DOUBLE NOT NULL DEFAULT 0,
  OvertimeHours DOUBLE NOT NULL DEFAULT 0,
  Note TEXT NULL,
  Origin INT NOT NULL DEFAULT 0,
  OpenDay INT NOT NULL DEFAULT 0,
  MinutesLate INT NOT NULL DEFAULT 0,
  ProposedOvertimeHours DOUBLE NOT NULL DEFAULT 0,
  MorningIn VARCHAR(5) NULL,
  MorningOut VARCHAR(5) NULL,
  AfternoonIn VARCHAR(5) NULL,
  AfternoonOut VARCHAR(5) NULL,
  OvertimeIn VARCHAR(5) NULL,
  OvertimeOut VARCHAR(5) NULL
);

CREATE TABLE hr_contracts (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  EmployeeId BIGINT NOT NULL DEFAULT 0,
  ContractType INT NOT NULL DEFAULT 0,
  ContractTypeId BIGINT NULL,
  DateFrom DATETIME NULL,
  DateTo DATETIME NULL,
  BaseSalary DOUBLE NOT NULL DEFAULT 0,
  PayFrequency INT NOT NULL DEFAULT 0,
  WorkingHours DOUBLE NOT NULL DEFAULT 0,
  Note TEXT NULL,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_contract_components (
  ID {AUTO_ID},
  ContractId BIGINT NOT NULL DEFAULT 0,
  ComponentId BIGINT NOT NULL DEFAULT 0,
  Amount DOUBLE NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_departments (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  Name VARCHAR(255) NULL,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_employees (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  FirstName VARCHAR(255) NULL,
  LastName VARCHAR(255) NULL,
  IdentityCard VARCHAR(50) NULL,
  DepartmentId BIGINT NULL,
  PositionId BIGINT NULL,
  UserId BIGINT NULL,
  HireDate DATETIME NULL,
  EndDate DATETIME NULL,
  Email VARCHAR(255) NULL,
  Phone VARCHAR(50) NULL,
  Note TEXT NULL,
  IsActive INT NOT NULL DEFAULT 0,
  ShiftId BIGINT NULL,
  BirthDate DATETIME NULL,
  BirthPlace VARCHAR(255) NULL,
  Nationality VARCHAR(100) NULL,
  Gender INT NOT NULL DEFAULT 0,
  CivilStatus INT NOT NULL DEFAULT 0,
  Address VARCHAR(255) NULL,
  Province VARCHAR(100) NULL,
  Municipality VARCHAR(100) NULL,
  OccupationalCategory INT NOT NULL DEFAULT 0,
  WorkSchedule INT NOT NULL DEFAULT 0,
  ReportsToId BIGINT NULL,
  LocationId BIGINT NULL,
  TerminationType INT NOT NULL DEFAULT 0,
  TerminationReason VARCHAR(255) NULL,
  TerminationDocument VARCHAR(100) NULL,
  PinHash VARCHAR(255) NULL
);

CREATE TABLE hr_leave (
  ID {AUTO_ID},
  EmployeeId BIGINT NOT NULL DEFAULT 0,
  LeaveTypeId BIGINT NOT NULL DEFAULT 0,
  DateFrom DATETIME NULL,
  DateTo DATETIME NULL,
  Days DOUBLE NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  Note TEXT NULL
);

CREATE TABLE hr_leave_types (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  Name VARCHAR(255) NULL,
  IsPaid INT NOT NULL DEFAULT 0,
  CountsAsVacation INT NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_payroll_runs (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  PeriodFrom DATETIME NULL,
  PeriodTo DATETIME NULL,
  PayDate DATETIME NULL,
  Status INT NOT NULL DEFAULT 0,
  TotalGross DOUBLE NOT NULL DEFAULT 0,
  TotalDeductions DOUBLE NOT NULL DEFAULT 0,
  TotalNet DOUBLE NOT NULL DEFAULT 0,
  TotalEmployerCost DOUBLE NOT NULL DEFAULT 0,
  JournalEntryId BIGINT NULL,
  CreatedAt DATETIME NULL,
  CreatedBy BIGINT NOT NULL DEFAULT 0,
  Note TEXT NULL,
  PayrollType INT NOT NULL DEFAULT 0,
  PaidByCard INT NOT NULL DEFAULT 0,
  ChequeInstrumentId BIGINT NULL,
  ReturnNumber VARCHAR(50) NULL,
  ReturnDate DATETIME NULL
);

CREATE TABLE hr_payslips (
  ID {AUTO_ID},
  RunId BIGINT NOT NULL DEFAULT 0,
  EmployeeId BIGINT NOT NULL DEFAULT 0,
  ContractId BIGINT NOT NULL DEFAULT 0,
  Gross DOUBLE NOT NULL DEFAULT 0,
  Deductions DOUBLE NOT NULL DEFAULT 0,
  Net DOUBLE NOT NULL DEFAULT 0,
  EmployerCost DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE hr_payslip_lines (
  ID {AUTO_ID},
  PayslipId BIGINT NOT NULL DEFAULT 0,
  LineNo INT NOT NULL DEFAULT 0,
  ComponentId BIGINT NULL,
  Kind INT NOT NULL DEFAULT 0,
  Description VARCHAR(255) NULL,
  Amount DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE hr_positions (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  Name VARCHAR(255) NULL,
  IsActive INT NOT NULL DEFAULT 0,
  ApprovedSlots INT NOT NULL DEFAULT 0,
  Requirements TEXT NULL,
  OccupationalCategory INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_punches (
  ID {AUTO_ID},
  EmployeeId BIGINT NOT NULL DEFAULT 0,
  PointId BIGINT NOT NULL DEFAULT 0,
  Direction INT NOT NULL DEFAULT 0,
  Moment DATETIME NULL,
  Ip VARCHAR(45) NULL,
  UserAgent VARCHAR(255) NULL,
  Latitude DOUBLE NULL,
  Longitude DOUBLE NULL
);

CREATE TABLE hr_punch_points (
  ID {AUTO_ID},
  Name VARCHAR(255) NULL,
  Token VARCHAR(64) NULL,
  IsActive INT NOT NULL DEFAULT 0,
  AllowedIps TEXT NULL,
  RequireLocation INT NOT NULL DEFAULT 0,
  CenterLat DOUBLE NULL,
  CenterLng DOUBLE NULL,
  RadiusMeters INT NOT NULL DEFAULT 0,
  RequirePhoto INT NOT NULL DEFAULT 0,
  EntryOnly INT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_salary_components (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  Name VARCHAR(255) NULL,
  Kind INT NOT NULL DEFAULT 0,
  Method INT NOT NULL DEFAULT 0,
  Rate DOUBLE NOT NULL DEFAULT 0,
  IsBase INT NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 0,
  Role INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_shifts (
  ID {AUTO_ID},
  Name VARCHAR(255) NULL,
  StartMinutes INT NOT NULL DEFAULT 0,
  EndMinutes INT NOT NULL DEFAULT 0,
  DaysOfWeek INT NOT NULL DEFAULT 0,
  ToleranceMinutes INT NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE hr_punch_photos (
  ID {AUTO_ID},
  PunchId BIGINT NOT NULL,
  Photo LONGBLOB NULL,
  CreatedAt DATETIME NULL
);

CREATE TABLE hr_documents (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  FileName VARCHAR(255) NOT NULL DEFAULT '',
  ContentType VARCHAR(255) NULL,
  Size BIGINT NOT NULL DEFAULT 0,
  Data LONGBLOB NULL,
  Hash VARCHAR(255) NOT NULL DEFAULT '',
  Version INT NOT NULL DEFAULT 1,
  DocumentDate DATETIME NULL,
  Status INT NOT NULL DEFAULT 1,
  Note TEXT NULL,
  UploadedByUserID BIGINT NOT NULL DEFAULT 0,
  UploadedAt DATETIME NULL
);

CREATE TABLE hr_movements (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Kind INT NOT NULL DEFAULT 0,
  Date DATETIME NULL,
  FromPosition VARCHAR(255) NULL,
  ToPosition VARCHAR(255) NULL,
  FromDepartment VARCHAR(255) NULL,
  ToDepartment VARCHAR(255) NULL,
  Reason TEXT NULL,
  DocumentNumber VARCHAR(255) NULL,
  DocumentDate DATETIME NULL,
  Note TEXT NULL,
  CreatedByUserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL,
  StructureChangedOn DATETIME NULL,
  FromStructureJson TEXT NULL,
  ToStructureJson TEXT NULL
);

CREATE TABLE hr_vacation_ledger (
  ID {AUTO_ID},
  EmployeeID BIGINT NOT NULL,
  Date DATETIME NULL,
  Kind INT NOT NULL DEFAULT 0,
  RunID BIGINT NULL,
  Reference VARCHAR(255) NULL,
  Days DOUBLE NOT NULL DEFAULT 0,
  Amount DOUBLE NOT NULL DEFAULT 0,
  BalanceDays DOUBLE NOT NULL DEFAULT 0,
  BalanceAmount DOUBLE NOT NULL DEFAULT 0,
  Note TEXT NULL,
  UserID BIGINT NOT NULL DEFAULT 0,
  CreatedAt DATETIME NULL
);

-- Customer relations.
CREATE TABLE crm_pipelines (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  Name VARCHAR(255) NULL,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE crm_stages (
  ID {AUTO_ID},
  PipelineId BIGINT NOT NULL DEFAULT 0,
  Name VARCHAR(255) NULL,
  Ordinal INT NOT NULL DEFAULT 0,
  Probability DOUBLE NOT NULL DEFAULT 0,
  IsWon INT NOT NULL DEFAULT 0,
  IsLost INT NOT NULL DEFAULT 0
);

CREATE TABLE crm_lost_reasons (
  ID {AUTO_ID},
  Name VARCHAR(255) NULL,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE crm_contacts (
  ID {AUTO_ID},
  PartnerId BIGINT NOT NULL DEFAULT 0,
  Name VARCHAR(255) NULL,
  Position VARCHAR(255) NULL,
  Email VARCHAR(255) NULL,
  Phone VARCHAR(50) NULL,
  IsPrimary INT NOT NULL DEFAULT 0,
  Note TEXT NULL,
  IsActive INT NOT NULL DEFAULT 0
);

CREATE TABLE crm_opportunities (
  ID {AUTO_ID},
  Code VARCHAR(50) NULL,
  PartnerId BIGINT NULL,
  ContactId BIGINT NULL,
  Title VARCHAR(255) NULL,
  PipelineId BIGINT NOT NULL DEFAULT 0,
  StageId BIGINT NOT NULL DEFAULT 0,
  Amount DOUBLE NOT NULL DEFAULT 0,
  Probability DOUBLE NOT NULL DEFAULT 0,
  ExpectedClose DATETIME NULL,
  OwnerUserId BIGINT NULL,
  Status INT NOT NULL DEFAULT 0,
  Source VARCHAR(255) NULL,
  OfferAcct BIGINT NULL,
  SalesOrderAcct BIGINT NULL,
  SaleAcct BIGINT NULL,
  LeadCompany VARCHAR(255) NULL,
  LeadName VARCHAR(255) NULL,
  LeadPhone VARCHAR(50) NULL,
  LeadEmail VARCHAR(255) NULL,
  Note TEXT NULL,
  LostReason VARCHAR(255) NULL,
  LostReasonId BIGINT NULL,
  CreatedAt DATETIME NULL,
  ClosedAt DATETIME NULL
);

CREATE TABLE crm_stage_changes (
  ID {AUTO_ID},
  OpportunityId BIGINT NOT NULL DEFAULT 0,
  FromStageId BIGINT NULL,
  ToStageId BIGINT NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  ChangedAt DATETIME NULL,
  ChangedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE crm_activities (
  ID {AUTO_ID},
  OpportunityId BIGINT NULL,
  PartnerId BIGINT NULL,
  DueDate DATETIME NULL,
  CompletedAt DATETIME NULL,
  OwnerUserId BIGINT NULL,
  Type INT NOT NULL DEFAULT 0,
  Subject VARCHAR(255) NULL,
  Note TEXT NULL
);

-- Approval rules with their steps, the requests raised under them and the decisions taken.
CREATE TABLE approval_definitions (
  ID {AUTO_ID},
  Name VARCHAR(255) NOT NULL DEFAULT '',
  TargetType VARCHAR(100) NOT NULL DEFAULT '',
  Threshold DOUBLE NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 1
);

CREATE TABLE approval_steps (
  ID {AUTO_ID},
  DefinitionID BIGINT NOT NULL,
  Sequence INT NOT NULL DEFAULT 0,
  Name VARCHAR(255) NOT NULL DEFAULT '',
  SpecificUserID BIGINT NOT NULL DEFAULT 0,
  MinAccessLevel INT NOT NULL DEFAULT 0,
  IsActive INT NOT NULL DEFAULT 1
);

CREATE TABLE approval_instances (
  ID {AUTO_ID},
  DefinitionID BIGINT NOT NULL DEFAULT 0,
  TargetType VARCHAR(100) NOT NULL DEFAULT '',
  TargetID BIGINT NOT NULL DEFAULT 0,
  TargetDescription VARCHAR(255) NOT NULL DEFAULT '',
  Amount DOUBLE NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  CurrentStep INT NOT NULL DEFAULT 0,
  StartedAt DATETIME NULL,
  StartedBy BIGINT NOT NULL DEFAULT 0,
  CompletedAt DATETIME NULL
);

CREATE TABLE approval_actions (
  ID {AUTO_ID},
  InstanceID BIGINT NOT NULL,
  StepSequence INT NOT NULL DEFAULT 0,
  StepName VARCHAR(255) NOT NULL DEFAULT '',
  Action INT NOT NULL DEFAULT 0,
  UserID BIGINT NOT NULL DEFAULT 0,
  ActedAt DATETIME NULL,
  Note TEXT NULL
);
