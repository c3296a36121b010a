/*
 * Builds the strategy that prepares a new, unsaved SpecialProductionRequest. The base factory
 * keeps the unit of work and the create parameter. Its inspector and inspectorate arguments are
 * passed to the base only.
 */
using IS.DaldeNia.BLL.SpecialDocument.CreateParam;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.Core;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestStrategy
{
    public class SpecialProductionRequestGetItemForCreateStrategyFactory : GetItemForCreateStrategyFactory<SpecialProductionRequest>
    {
        public SpecialProductionRequestGetItemForCreateStrategyFactory(UnitOfWorkBase uow, ICreateParam param, Inspector inspector, Inspectorate inspectorate)
            : base(uow, param, inspector, inspectorate)
        {
        }

        /// <summary>
        /// Passes only the unit of work and parameter on. The request strategy does not check the
        /// parameter's type.
        /// </summary>
        protected override IGetItemForCreateStrategy<SpecialProductionRequest> GetStrategy()
        {
            return new SpecialProductionRequestGetItemStrategy(uow, param);
        }
    }
}
