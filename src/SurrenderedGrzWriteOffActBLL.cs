/*
 * Provides business logic for write-off acts of surrendered GRZ. It checks an act against the GRZ
 * items passed in the validation parameter. When an act is deleted, it first detaches those items
 * from it. Deletion goes through a lazily created SurrenderedGrzBLL that shares this unit of work
 * and has IsDeleteWithoutSave set. The links are cleared through that shared context, and the base
 * delete then removes the act. If detaching fails, the act is not deleted.
 */
using System.Collections.Generic;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Infrastructure;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class SurrenderedGrzWriteOffActBLL : AbstractCRUDBLL<SurrenderedGrzWriteOffAct>
    {
        protected ISurrenderedGrzBLL surrenderedGrzBLL;
        /// <summary>
        /// The nested BLL reuses this BLL's rights and unit of work, so its changes land in the
        /// same context; the unit of work is cast to UnitOfWork.
        /// </summary>
        protected virtual ISurrenderedGrzBLL SurrenderedGrzBLL { get { return surrenderedGrzBLL ?? (surrenderedGrzBLL = new SurrenderedGrzBLL(_userRights, (UnitOfWork)uow) { IsDeleteWithoutSave = true }); } }
        protected IAbstractDAO<SurrenderedGrzWriteOffAct> surrenderedGrzWriteOffActDAO;
        protected IAbstractDAO<SurrenderedGrzWriteOffAct> SurrenderedGrzWriteOffActDAO { get { return surrenderedGrzWriteOffActDAO ?? (surrenderedGrzWriteOffActDAO = GetCRUDDAO()); } }

        public SurrenderedGrzWriteOffActBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        { }

        /// <summary>
        /// Получение CRUD DAO обьекта из factory
        /// </summary>
        public override IAbstractDAO<SurrenderedGrzWriteOffAct> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<SurrenderedGrzWriteOffActDAO, IAbstractDAO<SurrenderedGrzWriteOffAct>>();
        }

        /// <summary>
        /// Метод проверки введенных данных в акте сдачи ГРЗ для списания
        /// </summary>
        public override ValidateResult IsValidate(SurrenderedGrzWriteOffAct item, BaseParamValidate baseParamValidate)
        {
            // The base errors are kept, and each failing check below either adds to them or
            // returns early.
            ValidateResult result = base.IsValidate(item, baseParamValidate);
            SurrenderedGrzWriteOffActParamValidate param = baseParamValidate as SurrenderedGrzWriteOffActParamValidate;
            // A missing or wrongly typed parameter stops validation, because the item list is read
            // from it.
            if (param == null)
            {
                result.AddError("Некорректно введены параметры валидации.");
                return result;
            }

            if (param.WriteOffItemDataCollection == null || param.WriteOffItemDataCollection.Count == 0)
            {
                result.AddError("Нельзя сохранить акт списания без бланков.");
                return result;
            }

            // Each item surrendered after the act's write-off date adds the same error once. For
            // example, an item surrendered on the 10th fails against a write-off dated the 9th,
            // while a surrender on the 9th itself passes.
            foreach (var writeOffItemData in param.WriteOffItemDataCollection)
            {
                if (writeOffItemData.SurrenderDate > item.WriteOffDate)
                {
                    result.AddError("В акте присутствуют ГРЗ, сданные позже даты списания.");
                }
            }

            return result;
        }

        protected override ResultSave DeleteSaveContext(PrepareItemResult<SurrenderedGrzWriteOffAct> prepeareItemResult, BaseParamValidate baseParamValidate, ResultSave resultSave)
        {
            // The incoming resultSave is replaced by the result of clearing the links, so a rights
            // or exception failure there is what the caller receives.
            resultSave = SurrenderedGrzBLL.DeleteSurrenderedGrzWriteOffActReference(prepeareItemResult.Item.Id);
            if (resultSave.IsSaved == false)
            {
                return resultSave;
            }

            // The base delete runs only after every item linked to the act has had its link
            // cleared.
            return base.DeleteSaveContext(prepeareItemResult, baseParamValidate, resultSave);
        }
    }
}
