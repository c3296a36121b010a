/*
 * Supplies the create strategy for SurrenderedGrz records, and SurrenderedGrzBLL asks for it when
 * a new item is prepared. The inspector and inspectorate go only to the base factory. GetStrategy
 * always returns the default strategy, which pre-fills the surrender date.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SurrenderedGrzStrategy
{
    public class SurrenderedGrzGetItemForCreateStrategyFactory : GetItemForCreateStrategyFactory<SurrenderedGrz>
    {
        public SurrenderedGrzGetItemForCreateStrategyFactory(UnitOfWorkBase uow, ICreateParam param, Inspector inspector, Inspectorate inspectorate)
            : base(uow, param, inspector, inspectorate)
        {
        }

        /// <summary>
        /// Only the unit of work and the create parameters are passed on, and the strategy builds
        /// the item from them.
        /// </summary>
        protected override IGetItemForCreateStrategy<SurrenderedGrz> GetStrategy()
        {
            return new SurrenderedGrzDefaultItemStrategy<SurrenderedGrz>(uow, param);
        }
    }
}
