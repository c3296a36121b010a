/*
 * Validates a change to a special production request status against that request's latest stored
 * status. The caller must pass a SpecialProductionRequestStatusChangeParamValidate, because it
 * supplies the request Id used to fetch the last status. Any other parameter type produces an
 * error instead of the check. The DAO is created directly with the given unit of work in the
 * constructor rather than through the DAO factory.
 */
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class SpecialProductionRequestStatusChangeBLL : BaseBLL<SpecialProductionRequestStatus>
    {
        public ISpecialProductionRequestStatusDAO specialProductionRequestStatusDAO { get; protected set; }

        public SpecialProductionRequestStatusChangeBLL(List<UserRights> userRights, UnitOfWork uow)
            : base(userRights, uow)
        {
            // The DAO is bound to the same unit of work as this BLL, so the last-status query runs
            // in the same context as the change.
            specialProductionRequestStatusDAO = new SpecialProductionRequestStatusDAO(uow);
        }

        public override ValidateResult IsValidate(SpecialProductionRequestStatus item, BaseParamValidate specialProductionRequestChangeParamValidate)
        {
            ValidateResult result = base.IsValidate(item, specialProductionRequestChangeParamValidate);
            if (specialProductionRequestChangeParamValidate is SpecialProductionRequestStatusChangeParamValidate)
            {
                // The latest status of the request is fetched so the new status can be compared
                // with the current one.
                SpecialProductionRequestStatus lastStatus = specialProductionRequestStatusDAO.GetLastStatusByRequestId((specialProductionRequestChangeParamValidate as SpecialProductionRequestStatusChangeParamValidate).SpecialProductionRequestId);
                // The error is raised only for this pair of type Ids: the new status type is 4 and
                // the last stored type is 3, and every other combination passes.
                if (item.SpecialProductionRequestStatusType.Id == 4 && 
                    lastStatus.SpecialProductionRequestStatusType.Id == 3)
                    result.AddError("Нельзя удалить заявку со статусом \"Выполнено\"!");
            }
            else
                result.AddError("Некорректный тип параметра в SpecialProductionRequestStatusChangeBLL!");
            return result;
        }
    }
}
