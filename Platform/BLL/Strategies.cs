/*
 * Supplies entity objects for business operations. GetItemForCreateStrategyFactory takes a fresh
 * object from its strategy, which by default is an untracked new T. It then uses reflection to
 * write the Ids of the given inspector and inspectorate into properties named Inspector_Id and
 * Inspectorate_Id, when T has them. ItemStrategyFactory maps Add, Edit and Delete to strategies
 * that copy the client's simple values onto an object that the DAO has created or loaded in the
 * context; callers can replace or remove any entry. ChangeChildListInDomainObject drives a child
 * BLL to delete and save a parent's children, and collects the failures in a PrepareItemResult.
 */
using System.Collections.Generic;
using System.Reflection;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.Strategies;
using IS.DaldeNia.Platform.BLL.GetItemStrategy.Interface;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface
{
    /// <summary>
    /// Параметры подготовки нового объекта
    /// </summary>
    public interface ICreateParam
    {
    }

    public class CreateParam : ICreateParam
    {
    }
}

namespace IS.DaldeNia.Platform.BLL.CreateItemStrategy
{
    public interface IGetItemForCreateStrategy<T>
    {
        T Get();
    }

    public interface IGetItemForCreateStrategyFactory<T>
    {
        T GetItem();
    }

    /// <summary>
    /// Выдает новый объект своей стратегии и проставляет ему инспектора и подразделение
    /// </summary>
    public class GetItemForCreateStrategyFactory<T> : IGetItemForCreateStrategyFactory<T> where T : Entity, new()
    {
        protected UnitOfWorkBase uow;
        protected ICreateParam param;
        protected Inspector inspector;
        protected Inspectorate inspectorate;

        public GetItemForCreateStrategyFactory(UnitOfWorkBase uow, ICreateParam param, Inspector inspector, Inspectorate inspectorate)
        {
            this.uow = uow;
            this.param = param;
            this.inspector = inspector;
            this.inspectorate = inspectorate;
        }

        /// <summary>
        /// Overriding this is how a derived factory supplies a different creation strategy. The Id
        /// stamping in GetItem still runs afterwards.
        /// </summary>
        protected virtual IGetItemForCreateStrategy<T> GetStrategy()
        {
            return new DefaultItemStrategy<T>(uow, param);
        }

        public T GetItem()
        {
            T item = GetStrategy().Get();
            // Stamping runs after the strategy has built the object, so any value the strategy put
            // in these two properties is overwritten when the matching entity is non-null.
            SetId(item, "Inspector_Id", inspector);
            SetId(item, "Inspectorate_Id", inspectorate);
            return item;
        }

        private static void SetId(T item, string propertyName, Entity value)
        {
            // Looks up a public property by its exact name. If T has no such property, or the
            // entity is null, the item is left as it is. A long Id is written, so the property
            // must accept a long; a long? also works.
            PropertyInfo property = typeof(T).GetProperty(propertyName);
            if (property != null && value != null)
                property.SetValue(item, value.Id);
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.CreateItemStrategy.Strategies
{
    /// <summary>
    /// Новый пустой объект, еще не добавленный в контекст
    /// </summary>
    public class DefaultItemStrategy<T> : IGetItemForCreateStrategy<T> where T : Entity, new()
    {
        protected UnitOfWorkBase uow;
        protected ICreateParam createParam;

        public DefaultItemStrategy(UnitOfWorkBase uow, ICreateParam createParam)
        {
            this.uow = uow;
            this.createParam = createParam;
        }

        /// <summary>
        /// Each call builds a new DAOFactory over the same unit of work.
        /// </summary>
        protected DAOFactory GetDAOFactory()
        {
            return new DAOFactory(uow);
        }

        public virtual T Get()
        {
            // A plain new T that is not added to the context, unlike the object from
            // IAbstractDAO.Create.
            return new T();
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.GetItemStrategy.Interface
{
    /// <summary>
    /// Дает объект единицы работы для операции над пришедшим объектом
    /// </summary>
    public interface IGetItemStrategy<T>
    {
        T GetItem(T item);
    }
}

namespace IS.DaldeNia.Platform.BLL.GetItemStrategy
{
    public abstract class BaseItemStrategy<T> : IGetItemStrategy<T> where T : Entity
    {
        protected IAbstractDAO<T> dao;
        protected UnitOfWorkBase uow;

        protected BaseItemStrategy(IAbstractDAO<T> dao, UnitOfWorkBase uow)
        {
            this.dao = dao;
            this.uow = uow;
        }

        public abstract T GetItem(T item);

        /// <summary>
        /// Переносит простые значения (кроме Id) пришедшего объекта на объект контекста
        /// </summary>
        protected T MapItem(T item, T entity)
        {
            // A null entity, such as an Edit whose Id was not found, gives null. Nothing is copied
            // and no references are fixed.
            if (entity == null)
                return null;
            // Only writable properties of value type or string are copied, and Id is skipped.
            // Scalars, enums, DateTime and nullable keys such as Subtype_Id go across, but the
            // client object's navigation properties and collections do not.
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                if (property.CanWrite && property.Name != nameof(Entity.Id)
                    && (property.PropertyType.IsValueType || property.PropertyType == typeof(string)))
                    property.SetValue(entity, property.GetValue(item));
            }

            // Foreign keys were copied but references were not. This call reloads each reference
            // from its new key, so the key and the navigation agree again.
            uow.FollowReferences(entity);
            return entity;
        }
    }

    public class AddItemStrategy<T> : BaseItemStrategy<T> where T : Entity
    {
        public AddItemStrategy(IAbstractDAO<T> dao, UnitOfWorkBase uow) : base(dao, uow)
        {
        }

        public override T GetItem(T item)
        {
            return CreateItem(item);
        }

        protected virtual T CreateItem(T item)
        {
            // dao.Create has already added the new object to the context, so the mapped values
            // land on a tracked Added entity. The incoming item itself never becomes tracked.
            return MapItem(item, dao.Create());
        }
    }

    public class EditItemStrategy<T> : BaseItemStrategy<T> where T : Entity
    {
        public EditItemStrategy(IAbstractDAO<T> dao, UnitOfWorkBase uow) : base(dao, uow)
        {
        }

        public override T GetItem(T item)
        {
            // Loads the stored object by the incoming Id and overwrites its scalars. An unknown Id
            // gives null through MapItem.
            return MapItem(item, dao.GetById(item.Id));
        }
    }

    public class DeleteItemStrategy<T> : BaseItemStrategy<T> where T : Entity
    {
        public DeleteItemStrategy(IAbstractDAO<T> dao, UnitOfWorkBase uow) : base(dao, uow)
        {
        }

        public override T GetItem(T item)
        {
            // Only loads the stored object; nothing is copied and nothing is removed here.
            return dao.GetById(item.Id);
        }
    }

    /// <summary>
    /// Стратегии получения объекта по операциям
    /// </summary>
    public class ItemStrategyFactory<T> where T : Entity
    {
        /// <summary>
        /// Create and SaveEdit share their values with Add and Edit, so they find the same entries.
        /// </summary>
        private readonly Dictionary<ExecuteType, IGetItemStrategy<T>> strategies;

        public ItemStrategyFactory(IAbstractDAO<T> dao, UnitOfWorkBase uow)
        {
            strategies = new Dictionary<ExecuteType, IGetItemStrategy<T>>
            {
                { ExecuteType.Add, new AddItemStrategy<T>(dao, uow) },
                { ExecuteType.Edit, new EditItemStrategy<T>(dao, uow) },
                { ExecuteType.Delete, new DeleteItemStrategy<T>(dao, uow) }
            };
        }

        public IGetItemStrategy<T> GetStrategy(ExecuteType executeType)
        {
            // An operation with no entry, such as InsertNew or one that was removed, gives null
            // rather than an exception.
            strategies.TryGetValue(executeType, out IGetItemStrategy<T> strategy);
            return strategy;
        }

        public void ReplaceStrategy(ExecuteType executeType, IGetItemStrategy<T> strategy)
        {
            // The indexer adds the entry or overwrites it, so replacing a missing operation also
            // works.
            strategies[executeType] = strategy;
        }

        public void DeleteStrategy(ExecuteType executeType)
        {
            strategies.Remove(executeType);
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.Infrastructure
{
    using IS.DaldeNia.Platform.BLL.Interface;

    public class PrepareItemResult<T>
    {
        public T Item { get; set; }
        /// <summary>
        /// Starts as success. Only AddError sets it to false, and nothing sets it back.
        /// </summary>
        public bool IsSuccessPrepare { get; private set; } = true;
        public string Message { get; private set; }

        public void AddError(string message)
        {
            IsSuccessPrepare = false;
            // Messages are joined with newlines, in the same way as ValidateResult.AddError.
            Message = string.IsNullOrEmpty(Message) ? message : Message + System.Environment.NewLine + message;
        }
    }

    /// <summary>
    /// Изменение списка дочерних объектов: новые (Id = 0) добавляются, остальные редактируются,
    /// перечисленные удаляются через BLL дочернего объекта
    /// </summary>
    public class ChangeChildListInDomainObject<TChild, TParent> where TChild : Entity
    {
        private readonly List<TChild> addOrEditList;
        private readonly List<long> deleteIdList;
        private readonly IAbstractCRUDBLL<TChild> childBLL;
        private readonly QueryParamDeserialize queryParamDeserialize;

        public ChangeChildListInDomainObject(List<TChild> addOrEditList, List<long> deleteIdList, IAbstractCRUDBLL<TChild> childBLL, QueryParamDeserialize queryParamDeserialize)
        {
            this.addOrEditList = addOrEditList;
            this.deleteIdList = deleteIdList;
            this.childBLL = childBLL;
            this.queryParamDeserialize = queryParamDeserialize;
        }

        public void ChangeChildren(PrepareItemResult<TParent> prepareResult, ICollection<TChild> children, string parentPropertyName)
        {
            // Deletes run first. Each one gets a fresh BaseParamValidate with no answers. A failed
            // delete records its message and the loop goes on.
            foreach (long id in deleteIdList)
            {
                ResultSave deleteResult = childBLL.DeleteItem(id, new BaseParamValidate(), queryParamDeserialize);
                if (!deleteResult.IsSaved)
                    prepareResult.AddError(deleteResult.Message);
            }

            // parentPropertyName must name a property of TChild that accepts TParent. Otherwise
            // parentProperty is null, and SetValue throws on the first child.
            PropertyInfo parentProperty = typeof(TChild).GetProperty(parentPropertyName);
            foreach (TChild child in addOrEditList)
            {
                // Sets the child's parent reference to prepareResult.Item before the save.
                parentProperty.SetValue(child, prepareResult.Item);
                // An Id of 0 marks a new child and is saved as Add; any other Id is saved as Edit.
                ResultSave saveResult = childBLL.SaveWithPrepareItem(child, child.Id == 0 ? ExecuteType.Add : ExecuteType.Edit,
                    queryParamDeserialize, new BaseParamValidate());
                if (!saveResult.IsSaved)
                    prepareResult.AddError(saveResult.Message);
                else if (!children.Contains((TChild)saveResult.Item))
                    children.Add((TChild)saveResult.Item);
            }
        }
    }
}
