/*
 * Produces a draft SpecialProductionRequest. It starts with the default item from the base
 * strategy, then asks the request DAO for the next number and sets the date to now.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.Strategies;
using IS.DaldeNia.Platform.DAL.Common;
using System;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestStrategy
{
    public class SpecialProductionRequestGetItemStrategy : DefaultItemStrategy<SpecialProductionRequest>
    {
        public SpecialProductionRequestGetItemStrategy(UnitOfWorkBase uow, ICreateParam createParam)
            : base(uow, createParam)
        {
        }

        public override SpecialProductionRequest  Get() {
            SpecialProductionRequest item = base.Get();

            // The number comes from the DAO when the draft is prepared, so it is fixed before any
            // save happens.
            item.Number = GetDAOFactory().GetDAO<SpecialProductionRequestDAO, ISpecialProductionRequestDAO>().GetNewNumber();
            // Local server time, taken when the draft is built rather than when it is saved.
            item.Date = DateTime.Now;

            return item;
        }
    }
}
