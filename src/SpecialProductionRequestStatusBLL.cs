/*
 * Provides CRUD business logic for special production request statuses, with one extra validation
 * rule and a lookup of statuses by request. The DAO is created lazily from the DAO factory and
 * cached in a protected field. The constructor forces that creation so that it can swap the
 * platform's Create strategy for SpecialProductionRequestStatusAddItemStrategy. From then on, new
 * statuses are built by that strategy with the same DAO and unit of work. IsValidate adds a
 * restriction based on the current user's inspectorate code. GetBySpecialProductionRequest
 * delegates to the status DAO's own interface.
 */
using IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestStatusStrategy;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class SpecialProductionRequestStatusBLL : AbstractCRUDBLL<SpecialProductionRequestStatus>, ISpecialProductionRequestStatusBLL
    {
        protected IAbstractDAO<SpecialProductionRequestStatus> specialProductionRequestStatusDAO;
        /// <summary>
        /// Lazy getter: the first access calls GetCRUDDAO and stores the result, and later accesses
        /// reuse that same DAO instance.
        /// </summary>
        protected virtual IAbstractDAO<SpecialProductionRequestStatus> SpecialProductionRequestStatusDAO { get { return specialProductionRequestStatusDAO ?? (specialProductionRequestStatusDAO = GetCRUDDAO()); } }
        public SpecialProductionRequestStatusBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
            // Reading the DAO property here creates the DAO during construction, so the
            // replacement strategy and the BLL share one DAO.
            base.GetItemStrategyFactory().ReplaceStrategy(ExecuteType.Create, new SpecialProductionRequestStatusAddItemStrategy(this.SpecialProductionRequestStatusDAO, uow));
        }

        public override IAbstractDAO<SpecialProductionRequestStatus> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<SpecialProductionRequestStatusDAO, IAbstractDAO<SpecialProductionRequestStatus>>();
        }

        public override ValidateResult IsValidate(SpecialProductionRequestStatus item, BaseParamValidate baseParamValidate)
        {
            ValidateResult result = base.IsValidate(item, baseParamValidate);
            // When the inspectorate code is non-zero, any status type Id other than 1 fails
            // validation, and the errors from base validation are kept.
            if (CurrentUserInspectorate.Code != 0 && item.SpecialProductionRequestStatusType_Id != 1)
            {
                result.AddError("Райнный инспектор может добавлять только статус \"Принято\".");
            }
            return result;
        }

        public List<SpecialProductionRequestStatus> GetBySpecialProductionRequest(long specialProductionRequest_Id)
        {
            // The cached DAO is cast to ISpecialProductionRequestStatusDAO to reach the query by
            // request Id, which the generic CRUD interface does not expose.
            return (this.SpecialProductionRequestStatusDAO as ISpecialProductionRequestStatusDAO).GetBySpecialProductionRequest(specialProductionRequest_Id);
        }
    }
}
