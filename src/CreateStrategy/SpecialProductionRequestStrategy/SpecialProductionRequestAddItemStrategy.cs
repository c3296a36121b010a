/*
 * Saves a new SpecialProductionRequest and gives it a starting status in the same step. After the
 * base strategy creates the entity, the header fields are copied onto it. A status record is then
 * built, saved through the injected status BLL and appended to the request's status collection.
 */
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL.GetItemStrategy;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using IS.DaldeNia.Platform.BLL.Param;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestStrategy
{
    public class SpecialProductionRequestAddItemStrategy : AddItemStrategy<SpecialProductionRequest>
    {
        /// <summary>
        /// Used to create and save the starting status record.
        /// </summary>
        protected ISpecialProductionRequestStatusBLL statusBLL;

        public SpecialProductionRequestAddItemStrategy(IAbstractDAO<SpecialProductionRequest> dao, UnitOfWorkBase uow, ISpecialProductionRequestStatusBLL statusBLL) :
            base(dao, uow)
        {
            this.statusBLL = statusBLL;
        }
        
        protected override SpecialProductionRequest CreateItem(SpecialProductionRequest item)
        {
            // The base entity does not carry these header fields, so Date, Inspector_Id and Number
            // are copied from item after it is created.
            var entity = base.CreateItem(item);

            entity.Date = item.Date;
            entity.Inspector_Id = item.Inspector_Id;
            entity.Number = item.Number;

            // The status points to entity.Id, so it must be built after base.CreateItem.
            var status = statusBLL.CreateItem();
            status.SpecialProductionRequest_Id = entity.Id;
            status.SpecialProductionRequestStatusType_Id = 1;
            // Saved as a Create with an empty query parameter and base validation.
            var statusSaveResult = statusBLL.SaveWithPrepareItem(status, Platform.Core.Data.Enum.ExecuteType.Create,
                new QueryParamDeserialize(string.Empty), new BaseParamValidate());

            // The cast through object is checked at runtime and throws InvalidCastException if the
            // saved item is not a SpecialProductionRequestStatus.
            entity.SpecialProductionRequestStatus.Add((SpecialProductionRequestStatus)(object)statusSaveResult.Item);

            return entity;
        }
    }
}
