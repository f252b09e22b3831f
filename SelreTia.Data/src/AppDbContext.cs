/*
 * Maps the SelreTia entity types onto a SQL Server schema with EF Core. Each of the eight entity
 * sets is keyed by a Guid UniqueIdentifier that is generated on insert. Contract and Customer also
 * carry an Id that the caller supplies. Unique indexes on KeyValue, User, BonusTarget and
 * Provision enforce business rules in the database, and two money columns get a fixed decimal
 * type. ConfigureConventions runs before OnModelCreating, so the explicit IsRequired calls there
 * are what mark string columns NOT NULL.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SelreTia.Common.Models;
using System;

namespace SelreTia.Data
{
    /// <summary>
    /// EF Core-Datenbankkontext für SelreTia
    /// </summary>
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// Standard-Connection-String für SQL Server Express.
        /// </summary>
        public const string DefaultConnectionString =
            "Server=.\\SQLEXPRESS;Database=SelreTia;Trusted_Connection=True;TrustServerCertificate=True";

        /// <summary>
        /// DbContext Konstruktor
        /// </summary>
        /// <param name="options">DbContext-Optionen</param>
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Verträge Tabelle
        /// </summary>
        public DbSet<Contract> Contract { get; set; }

        /// <summary>
        /// Kunden Tabelle
        /// </summary>
        public DbSet<Customer> Customer { get; set; }

        /// <summary>
        /// PDF-Importe Tabelle
        /// </summary>
        public DbSet<PdfImport> PdfImport { get; set; }

        /// <summary>
        /// Gesprächshistorie Tabelle
        /// </summary>
        public DbSet<ConversationHistory> ConversationHistory { get; set; }
        /// <summary>
        /// Einzelwert-Einstellungen (z.B. ContractExtensionMonthTime)
        /// </summary>
        public DbSet<KeyValue> KeyValue { get; set; }
        /// <summary>
        /// Benutzer Tabelle
        /// </summary>
        public DbSet<User> User { get; set; }
        /// <summary>
        /// Bonusziele Tabelle
        /// </summary>
        public DbSet<BonusTarget> BonusTarget { get; set; }
        /// <summary>
        /// Provisionen Tabelle
        /// </summary>
        public DbSet<Provision> Provision { get; set; }

        /// <summary>
        /// The models carry no nullable annotations that the schema may follow: a string column
        /// stays optional unless OnModelCreating makes it required (BaseEntity.DeletedBy, for
        /// one, is never set).
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // With this convention removed, a non-nullable string property no longer becomes a NOT
            // NULL column by itself, which is why KeyValue.Key, KeyValue.Scope and User.UserName
            // are made required explicitly further down.
            configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
        }

        /// <summary>
        /// Wird zur Modellkonfiguration aufgerufen
        /// </summary>
        /// <param name="modelBuilder">ModelBuilder</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Contract-Konfiguration
            modelBuilder.Entity<Contract>()
                .HasKey(c => c.UniqueIdentifier);

            // For a Guid key, EF Core supplies a value on insert when the property still holds
            // Guid.Empty, and a non-empty Guid set by the caller is kept. Contract.Id, configured
            // next, is never generated, so a contract added with Id 0 is saved with Id 0.
            modelBuilder.Entity<Contract>()
                .Property(c => c.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // Contract.Id -> nie auto-generieren
            modelBuilder.Entity<Contract>()
                .Property(c => c.Id)
                .ValueGeneratedNever();

            // Customer follows the Contract pattern of a generated Guid key plus an Id stored
            // exactly as given. CustomerService.AddCustomerAsync turns away an Id that the
            // repository already reports as existing.
            modelBuilder.Entity<Customer>()
                .HasKey(c => c.UniqueIdentifier);

            // Same generation rule as Contract.UniqueIdentifier: a value is created only when the
            // key is still Guid.Empty at insert.
            modelBuilder.Entity<Customer>()
                .Property(c => c.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // Customer.Id -> nie auto-generieren
            modelBuilder.Entity<Customer>()
                .Property(c => c.Id)
                .ValueGeneratedNever();

            // PdfImport-Konfiguration
            modelBuilder.Entity<PdfImport>()
                .HasKey(c => c.UniqueIdentifier);

            // PdfImport and ConversationHistory get only the generated Guid key here, and their
            // other columns follow EF Core's default mapping.
            modelBuilder.Entity<PdfImport>()
                .Property(c => c.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // ConversationHistory-Konfiguration
            modelBuilder.Entity<ConversationHistory>()
                .HasKey(c => c.UniqueIdentifier);

            // Same key generation rule as PdfImport.
            modelBuilder.Entity<ConversationHistory>()
                .Property(c => c.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // KeyValue-Konfiguration (Einzelwert-Einstellungen)
            modelBuilder.Entity<KeyValue>()
                .HasKey(k => k.UniqueIdentifier);

            // KeyValue rows are addressed through the Key/Scope pair below, so this generated Guid
            // is only the physical key.
            modelBuilder.Entity<KeyValue>()
                .Property(k => k.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // Uniqueness covers the pair, so one Key may appear once per Scope. Key A in scope
            // Default and Key A in scope B are two valid rows, while a second A/Default row is
            // refused by the database.
            modelBuilder.Entity<KeyValue>()
                .HasIndex(k => new { k.Key, k.Scope }).IsUnique();

            // Key is NOT NULL and limited to 255 characters, which also keeps it within the index
            // key size of the unique index above.
            modelBuilder.Entity<KeyValue>()
                .Property(k => k.Key).IsRequired().HasMaxLength(255);

            // With a default value configured, EF leaves Scope out of the INSERT when it is null,
            // so SQL Server writes Default. An explicitly set value is sent as given.
            modelBuilder.Entity<KeyValue>()
                .Property(k => k.Scope).IsRequired().HasMaxLength(100).HasDefaultValue("Default");

            // Value is not marked required, so it maps to a nullable column of at most 4000
            // characters.
            modelBuilder.Entity<KeyValue>()
                .Property(k => k.Value).HasMaxLength(4000);

            // User-Konfiguration
            modelBuilder.Entity<User>()
                .HasKey(c => c.UniqueIdentifier);

            // User keys follow the same generated Guid pattern as the other entities.
            modelBuilder.Entity<User>()
                .Property(c => c.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // Lengths and indexes for User are grouped in one builder lambda. The HasDatabaseName
            // values become the index names in generated migrations.
            modelBuilder.Entity<User>(b =>
            {
                b.Property(x => x.Title).HasMaxLength(50);
                b.Property(x => x.FirstName).HasMaxLength(100);
                b.Property(x => x.LastName).HasMaxLength(100);

                // UserName is required and backed by an unfiltered unique index, so each non-null
                // name occurs at most once across all rows.
                b.Property(x => x.UserName).HasMaxLength(100).IsRequired();
                b.HasIndex(x => x.UserName)
                    .IsUnique()
                    .HasDatabaseName("IX_User_UserName_Unique");

                b.Property(x => x.Email).HasMaxLength(256);
                b.Property(x => x.MobileNumber).HasMaxLength(50);

                b.Property(x => x.SalesNumber).HasMaxLength(50);
                // The filter leaves NULL and empty strings out of the unique index. Any number of
                // users may have no sales number, while each non-empty SalesNumber must be unique.
                // The bracketed filter text is SQL Server syntax.
                b.HasIndex(x => x.SalesNumber)
                    .IsUnique()
                    .HasDatabaseName("IX_User_SalesNumber_Unique")
                    .HasFilter("[SalesNumber] IS NOT NULL AND [SalesNumber] != ''");

                b.Property(x => x.Note).HasMaxLength(2000);

                // AccessToken is made optional explicitly and gets the same filtered unique index
                // as SalesNumber, so a token that is set belongs to exactly one user.
                b.Property(x => x.AccessToken).HasMaxLength(100).IsRequired(false);
                b.HasIndex(x => x.AccessToken)
                    .IsUnique()
                    .HasDatabaseName("IX_User_AccessToken_Unique")
                    .HasFilter("[AccessToken] IS NOT NULL AND [AccessToken] != ''");
            });

            // BonusTarget-Konfiguration
            modelBuilder.Entity<BonusTarget>()
                .HasKey(b => b.UniqueIdentifier);

            modelBuilder.Entity<BonusTarget>()
                .Property(b => b.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // decimal(18,2) holds up to 16 digits before and 2 after the decimal point, in place
            // of the provider default for decimal properties.
            modelBuilder.Entity<BonusTarget>()
                .Property(b => b.BonusAmount)
                .HasColumnType("decimal(18,2)");

            // Eindeutigkeit auf (PeriodStart, PeriodType, ContractType).
            // Damit kann pro Zeitraum & Typ genau ein Bonus-Ziel definiert werden.
            modelBuilder.Entity<BonusTarget>()
                .HasIndex(b => new { b.PeriodStart, b.PeriodType, b.ContractType })
                .IsUnique()
                .HasDatabaseName("IX_BonusTarget_Period_ContractType_Unique");

            // Provision-Konfiguration
            modelBuilder.Entity<Provision>()
                .HasKey(p => p.UniqueIdentifier);

            // Provision uses the same generated Guid key as the other entities.
            modelBuilder.Entity<Provision>()
                .Property(p => p.UniqueIdentifier)
                .ValueGeneratedOnAdd();

            // Same precision and scale as BonusTarget.BonusAmount.
            modelBuilder.Entity<Provision>()
                .Property(p => p.BonusAmount)
                .HasColumnType("decimal(18,2)");

            // Eindeutigkeit auf (ProvisionStart, ContractType, ProvisionType).
            modelBuilder.Entity<Provision>()
                .HasIndex(p => new { p.ProvisionStart, p.ContractType, p.ProvisionType })
                .IsUnique()
                .HasDatabaseName("IX_Provision_Start_ContractType_ProvisionType_Unique");
        }
    }
}
