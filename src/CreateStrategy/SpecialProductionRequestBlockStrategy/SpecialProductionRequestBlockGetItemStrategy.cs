/*
 * Produces a draft SpecialProductionRequestBlock from a SpecialProductionRequestBlockCreateParam.
 * It starts with the default item from the base strategy, attaches it to the parent request whose
 * id the parameter carries, and sets a starting amount.
 */
using IS.DaldeNia.BLL.SpecialDocument.CreateParam;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.Strategies;
using IS.DaldeNia.Platform.DAL.Common;
using System;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestBlockStrategy
{
    public class SpecialProductionRequestBlockGetItemStrategy : DefaultItemStrategy<SpecialProductionRequestBlock>
    {
        public SpecialProductionRequestBlockGetItemStrategy(UnitOfWorkBase uow, ICreateParam createParam)
            : base(uow, createParam)
        {
        }

        public override SpecialProductionRequestBlock Get()
        {
            // The type is checked before base.Get runs, so a wrong parameter type builds no item
            // and throws a plain Exception.
            if (!(createParam is SpecialProductionRequestBlockCreateParam)) {
                throw new Exception("Параметры не являются SpecialProductionRequestBlockCreateParam.");
            }

            SpecialProductionRequestBlock item = base.Get();
            // The parameter's SpecialProductionRequestBlock_Id becomes the block's parent request
            // id.
            item.SpecialProductionRequest_Id = ((SpecialProductionRequestBlockCreateParam)createParam).SpecialProductionRequestBlock_Id;
            // Every new block starts with an amount of one.
            item.Amount = 1;

            return item;
        }
    }
}
