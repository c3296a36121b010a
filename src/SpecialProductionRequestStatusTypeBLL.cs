/*
 * Serves special production request status types through the platform's generic CRUD layer, with
 * data access supplied by their own DAO.
 */
using System.Collections.Generic;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
    /// Plain CRUD over request status types with no extra rules.
    /// </summary>
    public class SpecialProductionRequestStatusTypeBLL : AbstractCRUDBLL<SpecialProductionRequestStatusType>, ISpecialProductionRequestStatusTypeBLL
    {
        /// <summary>
        /// Rights and the unit of work go straight to the base class; J10 uses this to add and
        /// delete a status type.
        /// </summary>
        public SpecialProductionRequestStatusTypeBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        { }

        /// <summary>
        /// Every base CRUD operation works through the DAO returned here, which comes from the base
        /// class's factory.
        /// </summary>
        public override IAbstractDAO<SpecialProductionRequestStatusType> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<SpecialProductionRequestStatusTypeDAO>();
        }
    }
}
