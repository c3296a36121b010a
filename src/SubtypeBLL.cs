/*
 * Plain CRUD business logic for Subtype records. All behaviour comes from the base class, and the
 * DAO for it comes from the DAO factory.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Infrastructure;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class SubtypeBLL : AbstractCRUDBLL<Subtype>
    {
        public SubtypeBLL(List<UserRights> userRights, UnitOfWork uow)
            : base(userRights, uow)
        { }

        public override IAbstractDAO<Subtype> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<SubtypeDAO>();
        }
    }
}
