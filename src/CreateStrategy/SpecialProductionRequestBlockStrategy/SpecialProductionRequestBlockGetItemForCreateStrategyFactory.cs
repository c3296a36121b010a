/*
 * Builds the strategy that prepares a new, unsaved SpecialProductionRequestBlock. The base factory
 * keeps the unit of work and the create parameter, and its inspector and inspectorate arguments
 * are passed through unchanged.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.Core;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestBlockStrategy
{
    public class SpecialProductionRequestBlockGetItemForCreateStrategyFactory : GetItemForCreateStrategyFactory<SpecialProductionRequestBlock>
    {
        public SpecialProductionRequestBlockGetItemForCreateStrategyFactory(UnitOfWorkBase uow, ICreateParam param, Inspector inspector, Inspectorate inspectorate)
            : base(uow, param, inspector, inspectorate)
        {
        }

        /// <summary>
        /// Passes only the unit of work and parameter on, so the block strategy works without
        /// inspector or inspectorate data. Any ICreateParam is accepted here, and the type is
        /// checked later.
        /// </summary>
        protected override IGetItemForCreateStrategy<SpecialProductionRequestBlock> GetStrategy()
        {
            return new SpecialProductionRequestBlockGetItemStrategy(uow, param);
        }
    }
}
