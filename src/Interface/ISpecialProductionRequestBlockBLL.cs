/*
 * CRUD business contract for special production request blocks, with nothing added to the base
 * interface.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.Platform.BLL.Interface;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestBlockBLL : IAbstractCRUDBLL<SpecialProductionRequestBlock>
    {
    }
}
