/*
 * Saves a new SpecialProductionRequestStatus through the base add strategy and stamps the time of
 * the change on it.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.GetItemStrategy;
using IS.DaldeNia.Platform.DAL.Common;
using System;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestStatusStrategy
{
    public class SpecialProductionRequestStatusAddItemStrategy : AddItemStrategy<SpecialProductionRequestStatus>
    {
        public SpecialProductionRequestStatusAddItemStrategy(IAbstractDAO<SpecialProductionRequestStatus> dao, UnitOfWorkBase uow) :
            base(dao, uow)
        {
        }
        
        protected override SpecialProductionRequestStatus CreateItem(SpecialProductionRequestStatus item)
        {
            var entity = base.CreateItem(item);

            // Uses server local time from DateTime.Now. Both the saved entity and the caller's
            // item get the same value.
            item.ChangeDate = entity.ChangeDate = DateTime.Now;

            return entity;
        }
    }
}
