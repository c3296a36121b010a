/*
 * The application's EF Core context, backed by a named in-memory database, exposes one DbSet per
 * entity and seeds the blank-state types and the production-request status types. The DbSet
 * property names are what the BLL rights checks look up: GetRightError builds the table name as
 * the entity type name plus "Set", so SurrenderedGrz is checked against "SurrenderedGrzSet".
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Microsoft.EntityFrameworkCore;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// Контекст данных приложения. Вместо сервера БД - база EF Core InMemory с именем, заданным вызывающим.
    /// </summary>
    public class UnitOfWork : UnitOfWorkBase
    {
        /// <summary>
        /// The options are built for this context type and passed to the base constructor, so the
        /// database name is the only setting callers supply.
        /// </summary>
        public UnitOfWork(string databaseName)
            : base(new DbContextOptionsBuilder<UnitOfWork>().UseInMemoryDatabase(databaseName).Options)
        {
            // EnsureCreated is what inserts the HasData rows into the in-memory store; contexts
            // opened with the same databaseName in one process share that store.
            Database.EnsureCreated();
        }

        public DbSet<Inspectorate> InspectorateSet { get; set; }
        public DbSet<Inspector> InspectorSet { get; set; }
        public DbSet<RegionOption> RegionOptionSet { get; set; }
        public DbSet<Subtype> SubtypeSet { get; set; }
        public DbSet<SpecialDocumentBlock> SpecialDocumentBlockSet { get; set; }
        public DbSet<Platform.Core.Data.SpecialDocument> SpecialDocumentSet { get; set; }
        public DbSet<SpecialDocumentState> SpecialDocumentStateSet { get; set; }
        public DbSet<SpecialDocumentStateType> SpecialDocumentStateTypeSet { get; set; }
        public DbSet<RegionReceiptInvoiceWaybill> RegionReceiptInvoiceWaybillSet { get; set; }
        public DbSet<InspectorateReceiptInvoiceWaybill> InspectorateReceiptInvoiceWaybillSet { get; set; }
        public DbSet<InspectorateSpecialDocumentBlock> InspectorateSpecialDocumentBlockSet { get; set; }
        public DbSet<SpecialProductionRequest> SpecialProductionRequestSet { get; set; }
        public DbSet<SpecialProductionRequestBlock> SpecialProductionRequestBlockSet { get; set; }
        public DbSet<SpecialProductionRequestStatus> SpecialProductionRequestStatusSet { get; set; }
        public DbSet<SpecialProductionRequestStatusType> SpecialProductionRequestStatusTypeSet { get; set; }
        public DbSet<SurrenderedGrz> SurrenderedGrzSet { get; set; }
        public DbSet<SurrenderedGrzWriteOffAct> SurrenderedGrzWriteOffActSet { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // SpecialDocumentDAO.GetBusy refers to Ids 3, 4 and 5 directly, so these Ids must not
            // change; Level equals Id on every row.
            modelBuilder.Entity<SpecialDocumentStateType>().HasData(
                new SpecialDocumentStateType { Id = 1, Name = "На складе", Level = 1 },
                new SpecialDocumentStateType { Id = 2, Name = "Передан в инспекцию", Level = 2 },
                new SpecialDocumentStateType { Id = 3, Name = "Выдан", Level = 3 },
                new SpecialDocumentStateType { Id = 4, Name = "Списан", Level = 4 },
                new SpecialDocumentStateType { Id = 5, Name = "Испорчен", Level = 5 });
            // Id 1 matches enSpecialProductionRequestStatusTypeCode.Accept.
            modelBuilder.Entity<SpecialProductionRequestStatusType>().HasData(
                new SpecialProductionRequestStatusType { Id = 1, Name = "Принято" },
                new SpecialProductionRequestStatusType { Id = 2, Name = "В работе" },
                new SpecialProductionRequestStatusType { Id = 3, Name = "Выполнено" },
                new SpecialProductionRequestStatusType { Id = 4, Name = "Удалено" });
        }
    }
}
