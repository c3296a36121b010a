/*
 * Saves a new SpecialProductionRequestBlock through the base add strategy and links the saved
 * entity to the same parent request that the incoming item references.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.GetItemStrategy;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestBlockStrategy
{
    public class SpecialProductionRequestBlockAddItemStrategy : AddItemStrategy<SpecialProductionRequestBlock>
    {
        public SpecialProductionRequestBlockAddItemStrategy(IAbstractDAO<SpecialProductionRequestBlock> dao, UnitOfWorkBase uow) :
            base(dao, uow)
        {
        }
        
        protected override SpecialProductionRequestBlock CreateItem(SpecialProductionRequestBlock item)
        {
            // Later steps read the navigation property from the incoming item but write to both
            // objects.
            var entity = base.CreateItem(item);

            // The chained assignment runs right to left, so entity gets the parent id first and
            // then item. It throws if item.SpecialProductionRequest is null.
            item.SpecialProductionRequest_Id = entity.SpecialProductionRequest_Id = item.SpecialProductionRequest.Id;
            entity.SpecialProductionRequest = item.SpecialProductionRequest;
            return entity;
        }
    }
}
