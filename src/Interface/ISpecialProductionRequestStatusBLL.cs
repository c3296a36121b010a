/*
 * Declares the CRUD contract for SpecialProductionRequestStatus.
 * SpecialProductionRequestAddItemStrategy relies on its CreateItem and SaveWithPrepareItem.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Collections.Generic;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestStatusBLL : IAbstractCRUDBLL<SpecialProductionRequestStatus, BaseQueryParam>
    {   
        /// <summary>
        /// Returns the statuses of one request as a list.
        /// </summary>
        List<SpecialProductionRequestStatus> GetBySpecialProductionRequest(long specialProductionRequest_Id);
    }
}
