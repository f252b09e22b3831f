/*
 * Creates the first database schema on SQL Server: eight tables, each keyed by a Guid column
 * UniqueIdentifier, and six unique indexes that allow only one row per business key. Up creates
 * every table before any index, since an index needs its table to exist. Down drops the eight
 * tables again, which also removes their indexes. No foreign keys are declared, so the tables are
 * independent of each other. Most tables carry CreateDate, UpdateDate and the nullable DeleteDate
 * and DeletedBy pair; ConversationHistory and PdfImport have none of these four columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelreTia.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PeriodType and ContractType are stored as plain int values, and the database puts no
            // range on them. BonusAmount as decimal(18,2) keeps at most 16 digits before the point
            // and 2 after it, so 1500 is stored as 1500.00.
            migrationBuilder.CreateTable(
                name: "BonusTarget",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PeriodStart = table.Column<DateOnly>(type: "date", nullable: false),
                    PeriodType = table.Column<int>(type: "int", nullable: false),
                    ContractType = table.Column<int>(type: "int", nullable: false),
                    TargetValue = table.Column<int>(type: "int", nullable: false),
                    BonusAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeleteDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // The key has no server-side default in this migration, so each insert has to
                    // bring its own UniqueIdentifier value.
                    table.PrimaryKey("PK_BonusTarget", x => x.UniqueIdentifier);
                });

            // Besides the key, Id, CustomerId, ProvisionClass and the two timestamps are the only
            // required columns. Every other column accepts null, so a contract whose dates, tariff
            // or number are unknown can still be saved. CustomerId is a plain int with no
            // constraint to the Customer table, so the database does not check that the customer
            // exists.
            migrationBuilder.CreateTable(
                name: "Contract",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Id = table.Column<int>(type: "int", nullable: false),
                    ContractType = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    ContractDate = table.Column<DateOnly>(type: "date", nullable: true),
                    StartDate = table.Column<DateOnly>(type: "date", nullable: true),
                    EndDate = table.Column<DateOnly>(type: "date", nullable: true),
                    ExtensionDate = table.Column<DateOnly>(type: "date", nullable: true),
                    MobilNumberOrImei = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ContractName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Tariff = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ImportPdfFileName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PerformedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SubscriptionId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ContractDetails = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeviceDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeviceNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ContractOptions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProvisionClass = table.Column<int>(type: "int", nullable: false),
                    NetRevenuePerMonth = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeleteDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is the Guid; Id is an ordinary int column with no index or
                    // uniqueness in this migration.
                    table.PrimaryKey("PK_Contract", x => x.UniqueIdentifier);
                });

            // CustomerId and CustomerName are both nullable, so an entry can exist with only a
            // PhoneNumber and no linked customer. CallDurationTime and Done are required, so every
            // row needs a duration and a done flag, even when it is 0 or false.
            migrationBuilder.CreateTable(
                name: "ConversationHistory",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ConversationHistoryType = table.Column<int>(type: "int", nullable: false),
                    PhoneNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: true),
                    CustomerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreateDateTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CallDurationTime = table.Column<int>(type: "int", nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Done = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // This table has no soft-delete or update columns, so rows are only
                    // distinguished by their Guid.
                    table.PrimaryKey("PK_ConversationHistory", x => x.UniqueIdentifier);
                });

            // Zip and all phone numbers are text columns, so leading zeros such as in 01067 are
            // kept as written. Every column except the key, Id and the two timestamps is nullable,
            // including BirthDate.
            migrationBuilder.CreateTable(
                name: "Customer",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FirstName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Street = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StreetNo = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Zip = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    City = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Mail = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PKK = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MobilNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PrivateNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OfficeNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BirthDate = table.Column<DateOnly>(type: "date", nullable: true),
                    TradeRegisterNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeleteDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // As in Contract, the key is the Guid, and Id has no index or uniqueness here.
                    table.PrimaryKey("PK_Customer", x => x.UniqueIdentifier);
                });

            // Key is limited to 255 characters, Value to 4000 and Scope to 100. Scope has the
            // database default 'Default', the same value the KeyValue model starts with, so a row
            // inserted without a scope lands in that scope. Value may be null, and LastUpdated is
            // kept apart from the UpdateDate column.
            migrationBuilder.CreateTable(
                name: "KeyValue",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Key = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Value = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    Scope = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false, defaultValue: "Default"),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeleteDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Key alone is not unique; the pair of Key and Scope is made unique by
                    // IX_KeyValue_Key_Scope further down.
                    table.PrimaryKey("PK_KeyValue", x => x.UniqueIdentifier);
                });

            // PdfDate and ImportedAt are required datetime2 values. OcrText and OcrTextJson are
            // nvarchar(max), so the stored text has no length limit.
            migrationBuilder.CreateTable(
                name: "PdfImport",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PdfName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PdfDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ImportedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    OcrText = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OcrTextJson = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PdfImport", x => x.UniqueIdentifier);
                });

            // Same layout as BonusTarget, with ProvisionStart, ContractType and ProvisionType
            // forming the business key that IX_Provision_Start_ContractType_ProvisionType_Unique
            // makes unique.
            migrationBuilder.CreateTable(
                name: "Provision",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProvisionStart = table.Column<DateOnly>(type: "date", nullable: false),
                    ContractType = table.Column<int>(type: "int", nullable: false),
                    ProvisionType = table.Column<int>(type: "int", nullable: false),
                    BonusAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeleteDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Provision", x => x.UniqueIdentifier);
                });

            // Unlike the other tables, most text columns here have explicit length limits:
            // UserName, FirstName and LastName 100, Title, SalesNumber and MobileNumber 50, Email
            // 256, Note 2000, AccessToken 100. A longer value does not fit its column. UserName,
            // BirthDate and HiredDate are required, while DismissedDate stays null for a user
            // still employed.
            migrationBuilder.CreateTable(
                name: "User",
                columns: table => new
                {
                    UniqueIdentifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    FirstName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    LastName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    BirthDate = table.Column<DateOnly>(type: "date", nullable: false),
                    UserName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    IsLocked = table.Column<bool>(type: "bit", nullable: false),
                    SalesNumber = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Email = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    IsEmailConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    MobileNumber = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    IsMobileNumberConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    PrivateNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InitPassword = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InitPasswordCreateDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    HiredDate = table.Column<DateOnly>(type: "date", nullable: false),
                    DismissedDate = table.Column<DateOnly>(type: "date", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: true),
                    AccessToken = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    AccessTokenCreateDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastMobileAccessDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeleteDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_User", x => x.UniqueIdentifier);
                });

            // Only one bonus target may exist per combination of period start, period type and
            // contract type. A second row with all three equal to an existing one is rejected;
            // changing the contract type alone makes it a new, allowed combination. The index has
            // no filter, so a soft-deleted row with DeleteDate set still occupies its combination.
            migrationBuilder.CreateIndex(
                name: "IX_BonusTarget_Period_ContractType_Unique",
                table: "BonusTarget",
                columns: new[] { "PeriodStart", "PeriodType", "ContractType" },
                unique: true);

            // A key may appear once per scope. Two rows with the same Key, one in scope Default
            // and one in another scope, are allowed; a second row for the same Key in Default is
            // rejected. Code reading a setting can therefore expect at most one row per key and
            // scope, and soft-deleted rows still count.
            migrationBuilder.CreateIndex(
                name: "IX_KeyValue_Key_Scope",
                table: "KeyValue",
                columns: new[] { "Key", "Scope" },
                unique: true);

            // Same rule as for BonusTarget: one row per provision start, contract type and
            // provision type, with soft-deleted rows included.
            migrationBuilder.CreateIndex(
                name: "IX_Provision_Start_ContractType_ProvisionType_Unique",
                table: "Provision",
                columns: new[] { "ProvisionStart", "ContractType", "ProvisionType" },
                unique: true);

            // The filter uses SQL Server syntax and exempts rows whose AccessToken is NULL or
            // empty. Any number of users may have no token, but a non-empty token can belong to
            // only one user, so a token identifies its user.
            migrationBuilder.CreateIndex(
                name: "IX_User_AccessToken_Unique",
                table: "User",
                column: "AccessToken",
                unique: true,
                filter: "[AccessToken] IS NOT NULL AND [AccessToken] != ''");

            // Same filtered rule for SalesNumber: two users without a sales number, or with an
            // empty one, are both allowed, while two users with the same non-empty number are
            // rejected.
            migrationBuilder.CreateIndex(
                name: "IX_User_SalesNumber_Unique",
                table: "User",
                column: "SalesNumber",
                unique: true,
                filter: "[SalesNumber] IS NOT NULL AND [SalesNumber] != ''");

            // UserName is required and the index has no filter, so every row needs a distinct
            // name, and a soft-deleted user keeps its name reserved.
            migrationBuilder.CreateIndex(
                name: "IX_User_UserName_Unique",
                table: "User",
                column: "UserName",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes each of the eight tables created in Up together with all data and indexes.
            // With no foreign keys between them, the drop order does not matter.
            migrationBuilder.DropTable(
                name: "BonusTarget");

            migrationBuilder.DropTable(
                name: "Contract");

            migrationBuilder.DropTable(
                name: "ConversationHistory");

            migrationBuilder.DropTable(
                name: "Customer");

            migrationBuilder.DropTable(
                name: "KeyValue");

            migrationBuilder.DropTable(
                name: "PdfImport");

            migrationBuilder.DropTable(
                name: "Provision");

            migrationBuilder.DropTable(
                name: "User");
        }
    }
}
