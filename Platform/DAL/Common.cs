/*
 * Provides the data layer: a DbContext-based unit of work, a generic DAO over it and a factory
 * that builds DAOs for one context. All DAOs built on one UnitOfWorkBase share its change tracker,
 * so objects created, edited or deleted through them are saved together, and RejectChanges
 * discards them together. The static Current class holds the signed-in inspector and inspectorate,
 * and one value serves the whole process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.BLL.Infrastructure.Enum;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Microsoft.EntityFrameworkCore;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Текущий пользователь: его инспектор и подразделение (задаются хостом при входе)
    /// </summary>
    public static class Current
    {
        public static long Inspector_Id { get; set; }
        public static long Inspectorate_Id { get; set; }
    }

    /// <summary>
    /// Контекст данных одной единицы работы; сохранение фиксирует все накопленные изменения сразу
    /// </summary>
    public abstract class UnitOfWorkBase : DbContext
    {
        protected UnitOfWorkBase(DbContextOptions options) : base(options)
        {
        }

        /// <summary>
        /// Включает и выключает автоматическое отслеживание изменений
        /// </summary>
        public void TrackerEnabled(bool enabled)
        {
            // With this off, EF Core no longer runs DetectChanges on its own before queries and
            // saves, so edits to tracked objects can go unnoticed until DetectChanges is called.
            ChangeTracker.AutoDetectChangesEnabled = enabled;
        }

        /// <summary>
        /// Удаляет объект и сразу убирает его из загруженных коллекций, в которых он находится
        /// </summary>
        public void DeleteItem(object item)
        {
            // Remove marks the entity Deleted, or detaches it if it was Added. The loaded
            // collections of other tracked entities still hold it until the next step.
            Remove(item);
            RemoveFromLoadedCollections(item);
        }

        private void RemoveFromLoadedCollections(object item)
        {
            // Scans the collection navigations of every tracked entry; ToList takes a snapshot of
            // the entries first. A collection that is not an IList is skipped.
            foreach (var collection in ChangeTracker.Entries().ToList().SelectMany(x => x.Collections))
                (collection.CurrentValue as IList)?.Remove(item);
        }

        /// <summary>
        /// Отменяет все накопленные и не сохраненные изменения: новые объекты убираются из контекста
        /// и загруженных коллекций, измененные и удаленные возвращаются к сохраненным значениям
        /// </summary>
        public void RejectChanges()
        {
            // Called explicitly so that entry states reflect edits even when automatic detection
            // is off.
            ChangeTracker.DetectChanges();
            var entries = ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList();
            // Added entities are listed before any state changes, because once they are detached
            // below they can no longer be told apart.
            var added = entries.Where(x => x.State == EntityState.Added).Select(x => x.Entity).ToList();
            foreach (var entry in entries)
            {
                bool isAdded = added.Contains(entry.Entity);
                if (!isAdded)
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                entry.State = EntityState.Detached;
                if (!isAdded)
                    entry.State = EntityState.Unchanged;
            }

            // The added objects are detached by now, but loaded collections could still hold them,
            // so they are removed here.
            foreach (object item in added)
                RemoveFromLoadedCollections(item);
        }

        /// <summary>
        /// Приводит ссылки объекта в соответствие со значениями его внешних ключей (_Id)
        /// </summary>
        public void FollowReferences(object item)
        {
            var entry = Entry(item);
            // Only references where this entity holds the foreign key are considered, and only the
            // first key property is read.
            foreach (var reference in entry.References.Where(x => x.Metadata.IsDependentToPrincipal()))
            {
                object key = entry.Property(reference.Metadata.ForeignKey.Properties[0].Name).CurrentValue;
                // A null key, or a key equal to the current target's Id, leaves the reference
                // alone. Otherwise Find loads the target: Subtype_Id 5 with InternalSubtype
                // holding Id 3 gives the Subtype with Id 5.
                if (key != null && !key.Equals((reference.CurrentValue as Entity)?.Id))
                    reference.CurrentValue = Find(reference.Metadata.GetTargetType().ClrType, key);
            }
        }
    }

    public interface IAbstractGetIdDAO<T>
    {
        T GetById(long id);
    }

    public interface IAbstractDAO<T> : IAbstractGetIdDAO<T>
    {
        /// <summary>
        /// Новый объект, уже добавленный в контекст
        /// </summary>
        T Create();
        void Delete(T item);
    }

    public interface IAbstractGetAllDAO
    {
        IEnumerable<object> GetAll(BaseQueryParam param);
    }

    public class AbstractDAO<T> : IAbstractDAO<T>, IAbstractGetAllDAO where T : Entity, new()
    {
        protected readonly UnitOfWorkBase uow;

        public AbstractDAO(UnitOfWorkBase uow)
        {
            this.uow = uow;
        }

        /// <summary>
        /// Выборка с загрузкой навигационных свойств, которые читают вызывающие
        /// </summary>
        protected virtual IQueryable<T> Query => uow.Set<T>();

        public T GetById(long id)
        {
            // Gives null when no row has this Id.
            return Query.FirstOrDefault(x => x.Id == id);
        }

        public T Create()
        {
            // The new object is tracked as Added at once, so the next SaveChanges inserts it.
            T item = new T();
            uow.Add(item);
            return item;
        }

        public void Delete(T item)
        {
            uow.DeleteItem(item);
        }

        public IEnumerable<object> GetAll(BaseQueryParam param)
        {
            // Loads the whole set and then filters it in memory with reflection. Every Search key
            // must be a public property name of T.
            IEnumerable<T> items = Query.ToList();
            foreach (var search in param.Search)
            {
                var property = typeof(T).GetProperty(search.Key);
                // "*" keeps rows whose value is not null. Any other value is compared with the
                // property's ToString, ignoring case, so Search["Number"] = "77" matches Number
                // 77.
                items = items.Where(x => search.Value == "*"
                    ? property.GetValue(x) != null
                    : string.Equals(property.GetValue(x)?.ToString(), search.Value, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            if (param.inspectorate_Id.HasValue)
                items = items.Where(x => param.inspectorate_Id.Equals(typeof(T).GetProperty("Inspectorate_Id").GetValue(x)));

            if (param.Sort != null)
            {
                var property = typeof(T).GetProperty(param.Sort.Field);
                // Sorts on the boxed property value using the default comparer. LINQ ordering is
                // stable, so rows with equal values keep their order.
                items = param.Sort.OrderType == OrderType.Asc
                    ? items.OrderBy(x => property.GetValue(x))
                    : items.OrderByDescending(x => property.GetValue(x));
            }

            return items.ToList();
        }
    }

    public class DAOFactory
    {
        private readonly UnitOfWorkBase uow;

        public DAOFactory(UnitOfWorkBase uow)
        {
            this.uow = uow;
        }

        public TDAO GetDAO<TDAO>() where TDAO : class
        {
            // Builds TDAO through a constructor that takes the unit of work, so every DAO from one
            // factory shares that context. A type without such a constructor fails at run time.
            return (TDAO)Activator.CreateInstance(typeof(TDAO), uow);
        }

        public TInterface GetDAO<TDAO, TInterface>() where TDAO : class, TInterface
        {
            // TInterface lets callers keep the interface type while the concrete TDAO is what gets
            // built.
            return GetDAO<TDAO>();
        }
    }
}

namespace IS.DaldeNia.Platform.DAL.Common.DAL.SpecialDocument.Interface
{
    using Document = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

    public interface ISpecialDocumentBlockDAO : IAbstractGetIdDAO<SpecialDocumentBlock>
    {
        /// <summary>
        /// Бланки, текущее состояние которых установлено в данном подразделении
        /// </summary>
        List<Document> GetActiveSpecialDocument(List<long?> stateTypes, long subtype_Id, long inspectorate_Id, long? block_Id);

        /// <summary>
        /// Бланки блоков, принадлежащих данному подразделению
        /// </summary>
        List<Document> GetAcviteSpecialDocumentForRegion(List<long?> stateTypes, long subtype_Id, long inspectorate_Id, long? block_Id);
    }

    public interface ISpecialDocumentDAO
    {
        List<Document> GetBusy(long block_Id, long inspectorate_Id, bool withSpoiled, bool withWrittenOff, int? start, int? end);
        void UndoIssueBeforeState(Document specialDocument);
    }

    public interface ISpecialDocumentStateTypeDAO
    {
        SpecialDocumentStateType GetByIdWithoutItems(long id);
    }
}
