/*
 * Business-logic base classes. BaseBLL holds the caller's rights and the unit of work and resolves
 * the current user's inspector and inspectorate. AbstractCRUDBLL runs create, list, save and
 * delete through a pluggable item strategy, a table-rights check, an optional per-record check and
 * validation. Save and delete collect changes in the unit of work, then either save or reject
 * them, unless the caller asks to keep them unsaved. The file also reads boolean region options,
 * joins documents into consecutive number blocks, and holds the per-record right checks based on
 * the inspectorate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.GetItemStrategy;
using IS.DaldeNia.Platform.BLL.Infrastructure;
using IS.DaldeNia.Platform.BLL.Infrastructure.Enum;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.Platform.BLL
{
    public abstract class BaseBLL<T> where T : class
    {
        protected List<UserRights> _userRights;
        /// <summary>
        /// Shared by every DAO the BLL creates, so changes made through any of them are saved or
        /// rejected together.
        /// </summary>
        protected UnitOfWorkBase uow;

        protected BaseBLL(List<UserRights> userRights, UnitOfWorkBase uow)
        {
            _userRights = userRights;
            this.uow = uow;
        }

        protected DAOFactory GetDAOFactory()
        {
            // A new factory on each call, over the same unit of work.
            return new DAOFactory(uow);
        }

        public virtual ValidateResult IsValidate(T item, BaseParamValidate baseParamValidate)
        {
            // Accepts everything by default; subclasses override it to add checks, and
            // SaveWithPrepareItem stops when IsValidate is false.
            return new ValidateResult { IsValidate = true };
        }

        /// <summary>
        /// Инспектор текущего пользователя вместе с его подразделением
        /// </summary>
        protected Inspector CurrentUserInspector
        {
            get
            {
                // The second Find loads the inspector's inspectorate into the context so EF Core
                // fixes up inspector.Inspectorate, which BaseValidateRightItem reads as
                // Inspectorate.Code. The result is null when Current.Inspector_Id matches no
                // inspector.
                Inspector inspector = uow.Find<Inspector>(Current.Inspector_Id);
                if (inspector != null)
                    uow.Find<Inspectorate>(inspector.Inspectorate_Id);
                return inspector;
            }
        }

        protected Inspectorate CurrentUserInspectorate => uow.Find<Inspectorate>(Current.Inspectorate_Id);
    }

    /// <summary>
    /// Базовая бизнес-логика создания, сохранения, удаления и выборки объектов
    /// </summary>
    public abstract class AbstractCRUDBLL<T, TQueryParam> : BaseBLL<T>, IAbstractCRUDBLL<T, TQueryParam>
        where T : Entity, new()
        where TQueryParam : BaseQueryParam
    {
        /// <summary>
        /// Null when the two-argument constructor is used; only table rights are checked then.
        /// </summary>
        private readonly ICheckRightItem checkRightItem;
        /// <summary>
        /// Created on first use and reused for the life of this BLL.
        /// </summary>
        private ItemStrategyFactory<T> itemStrategyFactory;

        protected AbstractCRUDBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
        }

        protected AbstractCRUDBLL(List<UserRights> userRights, UnitOfWorkBase uow, ICheckRightItem checkRightItem)
            : base(userRights, uow)
        {
            this.checkRightItem = checkRightItem;
        }

        /// <summary>
        /// Изменения только накапливаются в единице работы, сохраняет их вызывающий
        /// </summary>
        public bool IsChangeWithoutSave { get; set; }
        /// <summary>
        /// The delete counterpart of IsChangeWithoutSave: when set, DeleteItem neither saves nor
        /// rejects changes.
        /// </summary>
        public bool IsDeleteWithoutSave { get; set; }

        public abstract IAbstractDAO<T> GetCRUDDAO();

        protected virtual IAbstractGetAllDAO GetAllDAO()
        {
            // Unless this method is overridden, the DAO from GetCRUDDAO must also implement
            // IAbstractGetAllDAO, or the cast throws.
            return (IAbstractGetAllDAO)GetCRUDDAO();
        }

        protected virtual IGetItemForCreateStrategyFactory<T> GetCreateItemStrategyFactory(ICreateParam param)
        {
            return new GetItemForCreateStrategyFactory<T>(uow, param, CurrentUserInspector, CurrentUserInspectorate);
        }

        protected ItemStrategyFactory<T> GetItemStrategyFactory()
        {
            return itemStrategyFactory ?? (itemStrategyFactory = new ItemStrategyFactory<T>(GetCRUDDAO(), uow));
        }

        protected virtual BaseQueryParam SetDefaultValuesBaseQueryParamForGetAll(BaseQueryParam param)
        {
            return param;
        }

        protected virtual SortingValue DefaultSortGetAll()
        {
            return new SortingValue(nameof(Entity.Id), OrderType.Asc);
        }

        public T CreateItem(ICreateParam param = null)
        {
            return GetCreateItemStrategyFactory(param).GetItem();
        }

        public List<T> GetAll(BaseQueryParam param)
        {
            param = SetDefaultValuesBaseQueryParamForGetAll(param);
            // param must not be null; a sort that is already set is kept, otherwise results are
            // ordered by Id ascending.
            param.Sort = param.Sort ?? DefaultSortGetAll();
            return GetAllDAO().GetAll(param).Cast<T>().ToList();
        }

        /// <summary>
        /// Объект единицы работы для операции: стратегия операции дает его, затем на него переносятся
        /// простые значения пришедшего объекта
        /// </summary>
        protected virtual PrepareItemResult<T> GetNewItemWithMapping(T jsonItem, ExecuteType executeType, QueryParamDeserialize queryParamDeserialize)
        {
            // Item starts as the incoming object, so on failure the result carries what the caller
            // sent.
            var result = new PrepareItemResult<T> { Item = jsonItem };
            var strategy = GetItemStrategyFactory().GetStrategy(executeType);
            T item = strategy?.GetItem(jsonItem);
            // Checked in this order, so an unsupported operation is reported before a missing
            // record.
            if (strategy == null)
                result.AddError("Операция недоступна.");
            else if (item == null)
                result.AddError("Запись не найдена.");
            else
                result.Item = item;
            return result;
        }

        protected bool CheckRight(T item, ExecuteType executeType)
        {
            return GetRightError(item, executeType) == null;
        }

        private string GetRightError(T item, ExecuteType executeType)
        {
            // The table name is the entity type name plus "Set", matching the UnitOfWork DbSet
            // property names; for example, a missing Delete right on SurrenderedGrz yields the
            // message about deleting from "SurrenderedGrzSet". Any execute type other than Delete
            // or Edit gets the wording for adding.
            string tableName = typeof(T).Name + "Set";
            if (!_userRights.Any(x => x.TableName == tableName && x.ExecuteType == executeType))
            {
                string operation = executeType == ExecuteType.Delete ? "удаление записей из таблицы"
                    : executeType == ExecuteType.Edit ? "редактирование таблицы" : "добавление записей в таблицу";
                return $"Отсутствуют права на {operation} \"{tableName}\".";
            }

            // The per-record check runs only after the table right passes and only when a checker
            // was supplied; the out value is discarded.
            if (checkRightItem != null && !checkRightItem.CheckInspectorateCRUDRights(CurrentUserInspector, item, out long? _))
                return checkRightItem.GetErrorMessage();
            return null;
        }

        public ResultSave SaveWithPrepareItem(T item, ExecuteType executeType, QueryParamDeserialize queryParamDeserialize, BaseParamValidate baseParamValidate)
        {
            var resultSave = new ResultSave { Item = item };
            try
            {
                // Order matters: the item comes from the strategy first, rights are checked on
                // that loaded item rather than the incoming one, validation runs next, and only
                // then are changes saved.
                PrepareItemResult<T> prepareItemResult = GetNewItemWithMapping(item, executeType, queryParamDeserialize);
                if (!prepareItemResult.IsSuccessPrepare)
                {
                    resultSave.SetError(prepareItemResult.Message);
                    return resultSave;
                }

                string rightError = GetRightError(prepareItemResult.Item, executeType);
                if (rightError != null)
                {
                    resultSave.SetError(rightError);
                    return resultSave;
                }

                ValidateResult validateResult = IsValidate(prepareItemResult.Item, baseParamValidate);
                // Questions are copied even when validation fails, so the caller sees them
                // alongside the error.
                resultSave.Questions = validateResult.Questions;
                if (!validateResult.IsValidate)
                {
                    resultSave.SetError(validateResult.Message);
                    return resultSave;
                }

                if (!IsChangeWithoutSave)
                    uow.SaveChanges();
                resultSave.IsSaved = true;
                resultSave.Item = prepareItemResult.Item;
            }
            catch (Exception ex)
            {
                // Exceptions, including those thrown by SaveChanges, become the error message
                // instead of propagating.
                resultSave.SetError(ex.GetFullMessage());
            }
            finally
            {
                // Runs on every failure path, exceptions included, unless IsChangeWithoutSave
                // leaves change handling to the caller.
                if (!resultSave.IsSaved && !IsChangeWithoutSave)
                    uow.RejectChanges();
            }

            return resultSave;
        }

        public ResultSave DeleteItem(long id, BaseParamValidate baseParamValidate, QueryParamDeserialize queryParamDeserialize)
        {
            var resultSave = new ResultSave();
            try
            {
                // The stub carries only the Id; GetNewItemWithMapping replaces it with the item
                // the Delete strategy returns, or reports that none was found.
                resultSave = DeleteSaveContext(GetNewItemWithMapping(new T { Id = id }, ExecuteType.Delete, queryParamDeserialize), baseParamValidate, resultSave);
            }
            catch (Exception ex)
            {
                resultSave.SetError(ex.GetFullMessage());
            }

            // Runs after the catch, so a failed delete is rolled back whether it failed with an
            // error message or an exception.
            if (!resultSave.IsSaved && !IsDeleteWithoutSave)
                uow.RejectChanges();
            return resultSave;
        }

        protected virtual ResultSave DeleteSaveContext(PrepareItemResult<T> prepareItemResult, BaseParamValidate baseParamValidate, ResultSave resultSave)
        {
            // Rights are checked only when preparation succeeded; otherwise the preparation
            // message becomes the error.
            string error = prepareItemResult.IsSuccessPrepare ? GetRightError(prepareItemResult.Item, ExecuteType.Delete) : prepareItemResult.Message;
            if (error != null)
            {
                resultSave.SetError(error);
                return resultSave;
            }

            GetCRUDDAO().Delete(prepareItemResult.Item);
            if (!IsDeleteWithoutSave)
                uow.SaveChanges();
            resultSave.IsSaved = true;
            resultSave.Item = prepareItemResult.Item;
            return resultSave;
        }
    }

    public abstract class AbstractCRUDBLL<T> : AbstractCRUDBLL<T, BaseQueryParam> where T : Entity, new()
    {
        protected AbstractCRUDBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
        }

        protected AbstractCRUDBLL(List<UserRights> userRights, UnitOfWorkBase uow, ICheckRightItem checkRightItem)
            : base(userRights, uow, checkRightItem)
        {
        }
    }

    public interface IGetOption
    {
        bool GetOptionBoolean(long optionId);
    }

    /// <summary>
    /// Чтение опций региона
    /// </summary>
    public class RegionOptionBLL : BaseBLL<RegionOption>, IGetOption
    {
        public RegionOptionBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
        }

        public bool GetOptionBoolean(long optionId)
        {
            // A missing option reads as false.
            return uow.Find<RegionOption>(optionId)?.Value ?? false;
        }
    }

    /// <summary>
    /// Составление блоков из бланков с последовательными номерами одного блока склада
    /// </summary>
    public class SpecialDocumentBlockCreation
    {
        public List<SpecialDocumentBlock> GetBlockFromListSpecialDocument(List<SpecialDocument> listSpecialDocument)
        {
            var result = new List<SpecialDocumentBlock>();
            // Sorting by block Id and then by Number puts the consecutive numbers of one block
            // next to each other, which the extend-the-last-block test below needs.
            foreach (SpecialDocument document in listSpecialDocument.OrderBy(x => x.SpecialDocumentBlock_Id).ThenBy(x => x.Number))
            {
                SpecialDocumentBlock last = result.LastOrDefault();
                // Each built block carries its source block's Id, which is compared with the
                // document's SpecialDocumentBlock_Id. For block 7 with numbers 5, 6, 7 and 9, the
                // result is 7: 5..7 and 7: 9..9; a repeated number starts a new single-number
                // block because it is not EndNumber + 1.
                if (last != null && last.Id == document.SpecialDocumentBlock_Id && last.EndNumber + 1 == document.Number)
                {
                    last.EndNumber = document.Number;
                    continue;
                }

                // The document's SpecialDocumentBlock navigation must be loaded, since its fields
                // are copied into the new block.
                SpecialDocumentBlock block = document.SpecialDocumentBlock;
                result.Add(new SpecialDocumentBlock
                {
                    Id = block.Id,
                    Serie = block.Serie,
                    Subtype_Id = block.Subtype_Id,
                    InternalSubtype = block.InternalSubtype,
                    Inspectorate_Id = block.Inspectorate_Id,
                    StartNumber = document.Number,
                    EndNumber = document.Number
                });
            }

            return result;
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.Interface
{
    public interface IAbstractCRUDBLL<T>
    {
        T CreateItem(ICreateParam param = null);
        ResultSave SaveWithPrepareItem(T item, ExecuteType executeType, QueryParamDeserialize queryParamDeserialize, BaseParamValidate baseParamValidate);
        ResultSave DeleteItem(long id, BaseParamValidate baseParamValidate, QueryParamDeserialize queryParamDeserialize);
    }

    public interface IAbstractCRUDBLL<T, TQueryParam> : IAbstractCRUDBLL<T>
    {
    }

    /// <summary>
    /// Проверка прав на конкретную запись (по подразделению)
    /// </summary>
    public interface ICheckRightItem
    {
        string GetErrorMessage();
        /// <summary>
        /// itemInspectorate_Id returns the inspectorate found on the item, or null.
        /// </summary>
        bool CheckInspectorateCRUDRights<T>(Inspector inspector, T item, out long? itemInspectorate_Id);
    }
}

namespace IS.DaldeNia.Platform.BLL.Validate
{
    /// <summary>
    /// ЦА может изменять любые записи, остальные - только записи своего подразделения или без подразделения
    /// </summary>
    public class BaseValidateRightItem : ICheckRightItem
    {
        public string GetErrorMessage()
        {
            return "Отсутствуют права на запись другого подразделения.";
        }

        public bool CheckInspectorateCRUDRights<T>(Inspector inspector, T item, out long? itemInspectorate_Id)
        {
            // Read by reflection so any entity type works; a type without an Inspectorate_Id
            // property, or with a null value, gives null, which passes as a record without an
            // inspectorate.
            itemInspectorate_Id = item == null ? null : (long?)item.GetType().GetProperty("Inspectorate_Id")?.GetValue(item);
            // inspector and its Inspectorate must be loaded, as CurrentUserInspector does. For an
            // inspector of inspectorate 12 and a record of inspectorate 15, the result is false
            // unless the inspectorate's Code is 0.
            return inspector.Inspectorate.Code == 0 || itemInspectorate_Id == null || itemInspectorate_Id == inspector.Inspectorate_Id;
        }
    }

    /// <summary>
    /// Права на блок выдачи проверяются по подразделению его накладной
    /// </summary>
    public class InspectorateSpecialDocumentBlockValidateRightItem : ICheckRightItem
    {
        public string GetErrorMessage()
        {
            return "Отсутствуют права на запись \"Блок выдачи специальных бланков инспекции\".";
        }

        public bool CheckInspectorateCRUDRights<T>(Inspector inspector, T item, out long? itemInspectorate_Id)
        {
            // The issue block is judged by the Inspectorate_Id of its
            // InspectorateReceiptInvoiceWaybill, so that navigation has to be loaded on the item.
            return new BaseValidateRightItem().CheckInspectorateCRUDRights(inspector, (item as InspectorateSpecialDocumentBlock)?.InspectorateReceiptInvoiceWaybill, out itemInspectorate_Id);
        }
    }
}
