/*
 * Builds isolated test data per instance. Every unit of work it opens gets the same per-instance
 * GUID name, so the tests read back through NewUow what Uow saved. The constructor seeds three
 * inspectors with inspectorate codes 12, 13 and 0, a subtype and the central-store region option,
 * then logs in the district inspector. Stock creates stock forms, SetState appends later-dated
 * states, and Rights builds right lists. Parallel runs are disabled for the assembly, so the login
 * one test writes to Current is not changed by another test during its run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL.Infrastructure.Enum;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IS.DaldeNia.BLL.SpecialDocument.Tests
{
    /// <summary>
    /// Общие данные: район (код 12), другой район (13), ЦА (0), их инспекторы, вид спецпродукции;
    /// вход выполнен инспектором района.
    /// </summary>
    public class Setup
    {
        /// <summary>
        /// Shared empty query parameter passed to every BLL save and delete in the tests.
        /// </summary>
        public static readonly QueryParamDeserialize Query = new QueryParamDeserialize(string.Empty);
        /// <summary>
        /// New for each Setup, so tests never share stored data.
        /// </summary>
        private readonly string name = Guid.NewGuid().ToString();
        /// <summary>
        /// Long-lived unit of work used by seeding, Save and SetState; tests change the entities it
        /// tracks and call its SaveChanges.
        /// </summary>
        public readonly UnitOfWork Uow;
        public readonly Inspector Inspector = new Inspector { Inspectorate = new Inspectorate { Code = 12 } };
        public readonly Inspector OtherInspector = new Inspector { Inspectorate = new Inspectorate { Code = 13 } };
        /// <summary>
        /// Code 0 inspectorate; it owns every stock block that Stock creates.
        /// </summary>
        public readonly Inspector HeadInspector = new Inspector { Inspectorate = new Inspectorate { Code = 0 } };
        /// <summary>
        /// Its Name is the type text that GetSpecialDocumentBusyList prints in J21.
        /// </summary>
        public readonly Subtype Subtype = new Subtype { Name = "ГРЗ", SpecialDocumentType_Id = 7 };

        /// <summary>
        /// Increments for every state SetState adds, so each added state is dated at least one
        /// millisecond after the previous one.
        /// </summary>
        private int changes;

        /// <summary>
        /// Passing false turns the central-store option off, which the request tests expect to
        /// produce their option message.
        /// </summary>
        public Setup(bool centralStore = true)
        {
            Uow = NewUow();
            Uow.AddRange(Inspector, OtherInspector, HeadInspector, Subtype,
                new RegionOption { Id = (long)enumRegionOptions.SpecialDocumentCentralStore, Value = centralStore });
            // Saving comes before LogIn because LogIn copies the inspector's Id and
            // Inspectorate_Id, which are filled when the seeded entities are saved.
            Uow.SaveChanges();
            LogIn(Inspector);
        }

        public UnitOfWork NewUow() => new UnitOfWork(name);

        public static void LogIn(Inspector inspector)
        {
            Current.Inspector_Id = inspector.Id;
            Current.Inspectorate_Id = inspector.Inspectorate_Id;
        }

        /// <summary>
        /// Adds to the shared unit of work and saves immediately, returning the same instance so
        /// its generated Id can be read.
        /// </summary>
        public T Save<T>(T item) where T : class
        {
            Uow.Add(item);
            Uow.SaveChanges();
            return item;
        }

        /// <summary>
        /// Блок склада региона (ЦА) с бланками start..end в состоянии 1 "на складе"
        /// </summary>
        public SpecialDocumentBlock Stock(string serie, int start, int end)
        {
            var block = new SpecialDocumentBlock { Serie = serie, StartNumber = start, EndNumber = end, InternalSubtype = Subtype, Inspectorate_Id = HeadInspector.Inspectorate_Id };
            // The end number is inclusive, so Stock("АА", 1, 20) creates 20 forms.
            for (int number = start; number <= end; number++)
            {
                var form = new Platform.Core.Data.SpecialDocument { Number = number };
                // The initial state is dated ten days back, so any state SetState adds later is
                // newer.
                form.SpecialDocumentState.Add(new SpecialDocumentState { SpecialDocumentStateType_Id = 1, Inspector = HeadInspector, ChangeDate = DateTime.Now.AddDays(-10) });
                block.SpecialDocument.Add(form);
            }

            return Save(block);
        }

        /// <summary>
        /// Новое (более позднее) состояние бланков с данными номерами
        /// </summary>
        public void SetState(SpecialDocumentBlock block, long stateType, Inspector inspector, params int[] numbers)
        {
            // Numbers outside the block are ignored. States are appended and never removed, so the
            // current state is the one with the latest ChangeDate.
            foreach (var form in block.SpecialDocument.Where(x => numbers.Contains(x.Number)))
                form.SpecialDocumentState.Add(new SpecialDocumentState { SpecialDocumentStateType_Id = stateType, Inspector = inspector, ChangeDate = DateTime.Now.AddMilliseconds(++changes) });
            Uow.SaveChanges();
        }

        /// <summary>
        /// Права на добавление, редактирование и удаление записей перечисленных таблиц
        /// </summary>
        public static List<UserRights> Rights(params string[] tables) =>
            tables.SelectMany(t => new[] { ExecuteType.Add, ExecuteType.Edit, ExecuteType.Delete }
                .Select(e => new UserRights { TableName = t, ExecuteType = e })).ToList();
    }
}
