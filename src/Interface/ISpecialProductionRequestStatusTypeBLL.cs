/*
 * Contract for the generic CRUD operations on special production request status types.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Interface;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestStatusTypeBLL : IAbstractCRUDBLL<SpecialProductionRequestStatusType>
    {
    }
}
