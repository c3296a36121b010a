/*
 * Holds the business rules for surrendered GRZ records. These include validation, list filtering,
 * mapping checks and the default values given to new items. A lazily cached DAO serves the
 * write-off queries. DeleteSurrenderedGrzWriteOffActReference is called by
 * SurrenderedGrzWriteOffActBLL before an act is deleted, and it detaches the act's items.
 * GetNewItemWithMapping blocks edits and deletes of items that belong to a write-off act. It also
 * derives the special document type from the chosen subtype. New items are built through
 * SurrenderedGrzGetItemForCreateStrategyFactory, which pre-fills the surrender date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SurrenderedGrzStrategy;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.Infrastructure;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery.Filter;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
    /// Класс бизнес-логики для сданных ГРЗ
    /// </summary>
    public class SurrenderedGrzBLL : AbstractCRUDBLL<SurrenderedGrz, SurrenderedGrzQueryParam>, ISurrenderedGrzBLL
    {
        protected IAbstractDAO<SurrenderedGrz> surrenderedGrzDAO;
        /// <summary>
        /// Lazy getter: the first access stores the DAO from GetCRUDDAO, and later accesses reuse
        /// it.
        /// </summary>
        protected virtual IAbstractDAO<SurrenderedGrz> SurrenderedGrzDAO { get { return surrenderedGrzDAO ?? (surrenderedGrzDAO = GetCRUDDAO()); } }

        public SurrenderedGrzBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        { }

        public override IAbstractDAO<SurrenderedGrz> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<SurrenderedGrzDAO, IAbstractDAO<SurrenderedGrz>>();
        }

        /// <summary>
        /// Проверка загружаемых данных приложением
        /// </summary>
        public override ValidateResult IsValidate(SurrenderedGrz item, BaseParamValidate baseParamValidate)
        {
            // Base validation errors are kept, and the checks below add to them instead of
            // replacing them.
            ValidateResult result = base.IsValidate(item, baseParamValidate);
            if (item.Subtype == null)
            {
                result.AddError("Не заполнено поле Тип");
            }

            //Проверка наличия в реестре сданных гостовских знаков с такими же значениями серии и номера
            if ((GetCRUDDAO() as ISurrenderedGrzDAO).ContainsSameSerieNumber(item))
            {
                // Duplicate detection is left to the DAO; the message quotes the item's serie and
                // number.
                result.AddError(string.Format("Знак {0} {1} уже есть в реестре сданных ГРЗ!", item.Serie, item.Number));
            }

            return result;
        }

        /// <summary>
        /// Удаление ссылки на акт списания из сданных ГРЗ
        /// </summary>
        public ResultSave DeleteSurrenderedGrzWriteOffActReference(long writeOffAct_Id)
        {
            // The result starts as saved, and only a rights failure or an exception switches it to
            // an error.
            ResultSave resultSave = new ResultSave() { IsSaved = true };
            try
            {
                // Only items linked to this write-off act are loaded; nothing is saved here, so
                // clearing the link takes effect only when the caller's unit of work saves.
                IEnumerable<SurrenderedGrz> surrenderedGrzCollection = (SurrenderedGrzDAO as ISurrenderedGrzDAO).GetByWriteOffAct(writeOffAct_Id);
                foreach (var item in surrenderedGrzCollection)
                {
                    // The loop stops at the first item without edit rights; items before it have
                    // already had their link cleared in memory.
                    if (CheckRight(item, ExecuteType.SaveEdit) == false)
                    {
                        resultSave.SetError("Отсутствуют права на редактирование таблицы \"SurrenderedGrzSet\".");
                        return resultSave;
                    }
                    item.WriteOffAct_Id = null;
                }

                return resultSave;
            }
            catch (Exception ex)
            {
                // Exceptions are not passed on; they come back to the caller as an error result
                // built from the full exception message.
                resultSave.SetError(ex.GetFullMessage());
                return resultSave;
            }
        }

        protected override IAbstractGetAllDAO GetAllDAO()
        {
            return GetDAOFactory().GetDAO<SurrenderedGrzDAO, IAbstractGetAllDAO>();
        }

        /// <summary>
        /// Перегруженный метод для задания условий поиска всех сданных ГРЗ
        /// </summary>
        protected override BaseQueryParam SetDefaultValuesBaseQueryParamForGetAll(BaseQueryParam param)
        {
            // The base defaults are applied first, and then the search fields on param are
            // rewritten.
            BaseQueryParam result = base.SetDefaultValuesBaseQueryParamForGetAll(param);

            //Замена наименования поля на учетный номер
            param.ReplaceSearchByField("NumberWithMask", "Number");
            // Leading zeros are removed from the searched number, so "000123" is searched as
            // "123"; when there is no Number value, the null-conditional passes null.
            param.ReplaceValueSearchByField("Number", param.GetValue("Number")?.Value.TrimStart(new char[] { '0' }));

            //Фильтр по статусу
            if (param.GetValue("State")?.Value.ToLower().IndexOf("сд") == -1)
            {
                param.ReplaceSearchByField("State", "WriteOffAct_Id");
                param.ReplaceValueSearchByField("WriteOffAct_Id", "*");
            }
            else
            {
                param.RemoveSearchByField("State");
            }

            // A non-zero inspectorate code limits the list to the current user's inspectorate, and
            // a zero code clears the limit.
            if (CurrentUserInspectorate.Code != 0)
            {
                result.inspectorate_Id = CurrentUserInspectorate.Id;
            }
            else
            {
                result.inspectorate_Id = null;
            }

            return result;
        }

        /// <summary>
        /// Проверка прав на редактирование и удаление списанных ГРЗ
        /// </summary>
        protected override PrepareItemResult<SurrenderedGrz> GetNewItemWithMapping(SurrenderedGrz jsonItem, ExecuteType executeType, QueryParamDeserialize queryParamDeserialize)
        {
            PrepareItemResult<SurrenderedGrz> result = base.GetNewItemWithMapping(jsonItem, executeType, queryParamDeserialize);
            // Only edits and deletes are blocked for items that already have a write-off act;
            // creation is not checked here.
            if (executeType == ExecuteType.SaveEdit || executeType == ExecuteType.Delete)
            {
                if (result.IsSuccessPrepare)
                {
                    if (result.Item.WriteOffAct_Id.HasValue)
                    {
                        string actionName = executeType == ExecuteType.SaveEdit ? "редактировать" : "удалять";
                        result.AddError("Нельзя " + actionName + " списанные ГРЗ!");
                    }
                }
            }

            //По виду спецпродукции определяется тип спецпродукции
            if (result.IsSuccessPrepare)
            {
                if (executeType == ExecuteType.SaveEdit || executeType == ExecuteType.Create)
                {
                    // The subtype Id is read from the incoming JSON item, and the type Id is
                    // copied from the stored Subtype record.
                    if (jsonItem.Subtype_Id.HasValue)
                    {
                        result.Item.SpecialDocumentType_Id = ((IAbstractGetIdDAO<Subtype>)GetDAOFactory().GetDAO<SubtypeDAO, IAbstractDAO<Subtype>>()).GetById(jsonItem.Subtype_Id.Value).SpecialDocumentType_Id;
                    }
                }
            }

            return result;
        }

        protected override IGetItemForCreateStrategyFactory<SurrenderedGrz> GetCreateItemStrategyFactory(ICreateParam param)
        {
            // The current inspector and inspectorate are passed to the create factory along with
            // the unit of work.
            return new SurrenderedGrzGetItemForCreateStrategyFactory(uow, param, CurrentUserInspector, CurrentUserInspectorate);
        }
    }
}
