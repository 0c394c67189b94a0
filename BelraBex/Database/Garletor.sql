-- Garletor database schema (SQL Server): the tables and columns that the libraries SQL names.
-- Statements are separated by semicolons, money is decimal(18,2), booleans are bit.

CREATE TABLE SdUsers (
	UserID int NOT NULL PRIMARY KEY,
	Username nvarchar(50),
	FirstName nvarchar(100),
	LastName nvarchar(100)
);

CREATE TABLE SdAccounts (
	AccountID int NOT NULL PRIMARY KEY,
	Name nvarchar(200),
	AccountNumber varchar(50)
);

CREATE TABLE SdContacts (
	ContactID int NOT NULL PRIMARY KEY,
	FirstName nvarchar(100),
	LastName nvarchar(100)
);

CREATE TABLE GarletorVenues (
	VenueID int NOT NULL PRIMARY KEY,
	PostSummary bit NOT NULL DEFAULT 0,
	PostPaymentsSummary bit NOT NULL DEFAULT 0,
	AccountingSystem int NOT NULL DEFAULT 0,
	PastelGuestControlID int,
	PastelCashSaleID int,
	PastelCreateItemID int,
	PastelDebtorControlGuid uniqueidentifier,
	PastelCashSaleGuid uniqueidentifier,
	PastelCreateItemGuid uniqueidentifier,
	PastelDepositCode varchar(50),
	SuppliersGLCode varchar(50)
);

CREATE TABLE GarletorPOSRevenueCentres (
	POSRevenueId int NOT NULL PRIMARY KEY,
	Name nvarchar(100)
);

CREATE TABLE SdPOSTerminals (
	TerminalNo varchar(50) NOT NULL PRIMARY KEY,
	RevGroup int
);

CREATE TABLE GarletorProductTypes (
	ProductTypeID int NOT NULL PRIMARY KEY,
	Name nvarchar(100),
	ProductTypeType int NOT NULL DEFAULT 1,
	IsConference bit NOT NULL DEFAULT 0,
	IsConferenceRoom bit NOT NULL DEFAULT 0
);

CREATE TABLE GarletorSubCategories (
	SubCategoryID int NOT NULL PRIMARY KEY,
	Name nvarchar(100)
);

CREATE TABLE GarletorMeasurementTypes (
	MeasurementTypeID int NOT NULL PRIMARY KEY,
	Name nvarchar(50),
	Unit nvarchar(20)
);

CREATE TABLE GarletorProducts (
	ProductID int NOT NULL PRIMARY KEY,
	Name nvarchar(100),
	Description nvarchar(500),
	ProductTypeID int,
	SubCategoryID int,
	MeasurementTypeID int,
	NeverSold bit NOT NULL DEFAULT 0,
	StockItem bit NOT NULL DEFAULT 0,
	CanBePurchased bit NOT NULL DEFAULT 0,
	IsBulkProduct bit NOT NULL DEFAULT 0,
	IsRecipe bit NOT NULL DEFAULT 0,
	IsSmallProduct bit NOT NULL DEFAULT 0,
	IsActive bit NOT NULL DEFAULT 1,
	NeverIssued bit NOT NULL DEFAULT 0,
	SalesQuantity decimal(18,3),
	MasterProductID int
);

CREATE TABLE GarletorLevies (
	LevyID int NOT NULL PRIMARY KEY,
	Name nvarchar(100)
);

CREATE TABLE GarletorExpenseTypes (
	ExpenseTypeID int NOT NULL PRIMARY KEY,
	ShowRefund bit NOT NULL DEFAULT 0
);

CREATE TABLE GarletorGLCodes (
	VenueID int,
	GLAccount varchar(50),
	GLAccountDescription nvarchar(200),
	ProductID int,
	ExpenseTypeID int,
	LevyID int,
	POSRevenueID int
);

CREATE TABLE SdSalesRecon (
	SalesReconID int NOT NULL PRIMARY KEY,
	SalesReconDate datetime,
	DayEndTotal decimal(18,2),
	CreatedUserID int,
	CreatedDate datetime
);

CREATE TABLE SdPosTabs (
	PosTabID int NOT NULL PRIMARY KEY,
	Name nvarchar(100),
	Open_POSTerminalID varchar(50),
	DateCreated datetime,
	Covers int,
	UserID int,
	IsDeleted bit NOT NULL DEFAULT 0,
	Closed bit NOT NULL DEFAULT 0
);

CREATE TABLE SdTransactions (
	TransactionID int NOT NULL PRIMARY KEY,
	PosTabID int,
	ProductID int,
	ExpenseTypeID int,
	PaymentTypeID int,
	LevyID int,
	AccountID int,
	ContactID int,
	ReservationID int,
	Amount decimal(18,2),
	Tax1 decimal(18,2),
	UnitPrice decimal(18,2),
	Tax1Perc float,
	Tax1_TaxID int,
	TaxTypeID int,
	Quantity smallint,
	Cancel_TransactionID int,
	POSTerminalIDs varchar(50),
	TerminalID varchar(50),
	SalesReconID int,
	Reversed_SalesReconID int,
	MealCategoryTimeID int,
	DateCreated datetime,
	DateEffective datetime,
	BankDate datetime,
	ReturnedDate datetime,
	Comments nvarchar(1000)
);

CREATE TABLE SdInvoices (
	InvoiceID int NOT NULL PRIMARY KEY,
	DateCreated datetime,
	IssueDate datetime,
	Comments nvarchar(1000),
	AccountID int,
	ReservationID int,
	ContactID int,
	Pastel_ExportID int
);

CREATE TABLE SxInvoiceTransaction (
	InvoiceID int NOT NULL,
	TransactionID int NOT NULL,
	Amount decimal(18,2),
	IsCancelled bit NOT NULL DEFAULT 0,
	IsAllocated bit NOT NULL DEFAULT 0,
	DateCreated datetime,
	Pastel_ExportID int
);

CREATE TABLE GarletorPastelMappings (
	MappingID int IDENTITY(1,1) PRIMARY KEY,
	Pastel_InternalID int,
	InternalGuid uniqueidentifier,
	InternalCode varchar(50),
	AccountID int,
	ReservationID int,
	ContactID int,
	InvoiceID int,
	ExpenseTypeID int,
	ProductID int,
	LevyID int,
	TaxID int,
	GLAccount varchar(50),
	CloseID int
);

CREATE TABLE GarletorAccountingCloses (
	CloseID int IDENTITY(1,1) PRIMARY KEY,
	Report int NOT NULL,
	AccountingSystem int NOT NULL,
	CloseDate datetime NOT NULL
);

CREATE VIEW Sdlproducts AS SELECT * FROM GarletorProducts;
