/*
 * Business logic for special production requests on the generic CRUD base. The constructor
 * installs a custom Add strategy and, for users whose inspectorate Code is 0, removes the Add,
 * Edit and Delete strategies. Except on delete, GetNewItemWithMapping reconciles the stored blocks
 * with the incoming JSON through the block business object, which shares this object's uow, as the
 * status business object does. Validation, deletion and get-all check the centralized special
 * production catalogue region option, and validation and deletion also require the newest status
 * to be Accept. A waybill path clears a request's waybill link and deletes its current status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Core.Data.Enum.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL.GetItemStrategy.Interface;
using IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.BLL.Infrastructure;
using IS.DaldeNia.Platform.BLL.Infrastructure.Enum;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.BLL.SpecialDocument.Validate;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class SpecialProductionRequestBLL : AbstractCRUDBLL<SpecialProductionRequest>, ISpecialProductionRequestBLL
    {
        /// <summary>
        /// Backing fields for the lazily built properties below. Each property creates its object
        /// on first access and returns the same one afterwards.
        /// </summary>
        protected IGetOption regionOptionBLL;
        protected ISpecialProductionRequestBlockBLL specialProductionRequestBlockBLL;
        protected ISpecialProductionRequestStatusBLL specialProductionRequestStatusBLL;
        protected ISpecialProductionRequestStatusTypeBLL specialProductionRequestStatusTypeBLL;
        protected IAbstractDAO<SpecialProductionRequest> specialProductionRequestDAO;

        /// <summary>
        /// Built with the same _userRights and uow as this object. The property is virtual, so a
        /// subclass can supply another option source.
        /// </summary>
        protected virtual IGetOption RegionOptionBLL
        {
            get
            {
                if (regionOptionBLL == null)
                {
                    regionOptionBLL = new RegionOptionBLL(_userRights, uow);
                }

                return regionOptionBLL;
            }
        }

        /// <summary>
        /// Created with IsChangeWithoutSave and IsDeleteWithoutSave set, like the status and status
        /// type objects below, and sharing this object's uow. GetNewItemWithMapping passes it to
        /// the child-list helper.
        /// </summary>
        protected virtual ISpecialProductionRequestBlockBLL SpecialProductionRequestBlockBLL
        {
            get
            {
                if (specialProductionRequestBlockBLL == null)
                {
                    specialProductionRequestBlockBLL = new SpecialProductionRequestBlockBLL(_userRights, uow)
                    {
                        IsChangeWithoutSave = true,
                        IsDeleteWithoutSave = true
                    };
                }
                return specialProductionRequestBlockBLL;
            }
        }

        protected virtual ISpecialProductionRequestStatusBLL SpecialProductionRequestStatusBLL
        {
            get
            {
                if (specialProductionRequestStatusBLL == null)
                {
                    // Used by the custom Add strategy and by
                    // DeleteInspectorateReceiptInvoiceWaybillReference to delete the current
                    // status.
                    specialProductionRequestStatusBLL = new SpecialProductionRequestStatusBLL(_userRights, uow)
                    {
                        IsChangeWithoutSave = true,
                        IsDeleteWithoutSave = true
                    };
                }
                return specialProductionRequestStatusBLL;
            }
        }

        protected virtual ISpecialProductionRequestStatusTypeBLL SpecialProductionRequestStatusTypeBLL
        {
            get
            {
                if (specialProductionRequestStatusTypeBLL == null)
                {
                    specialProductionRequestStatusTypeBLL = new SpecialProductionRequestStatusTypeBLL(_userRights, uow)
                    {
                        IsChangeWithoutSave = true,
                        IsDeleteWithoutSave = true
                    };
                }
                return specialProductionRequestStatusTypeBLL;
            }
        }

        protected IAbstractDAO<SpecialProductionRequest> SpecialProductionRequestDAO
        {
            get
            {
                if (specialProductionRequestDAO == null)
                {
                    // Resolved once through GetCRUDDAO and cached.
                    // GetByInspectorateReceiptWayBillId casts this value to
                    // ISpecialProductionRequestDAO.
                    specialProductionRequestDAO = GetCRUDDAO();
                }
                return specialProductionRequestDAO;
            }
        }

        public SpecialProductionRequestBLL(List<Platform.Core.Data.UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
            // Reading SpecialProductionRequestDAO and SpecialProductionRequestStatusBLL here
            // creates both during construction. The replacement happens before the Code 0 check,
            // so for those users the removal below also takes out this custom strategy, and no Add
            // strategy remains.
            GetItemStrategyFactory().ReplaceStrategy(Platform.Core.Data.Enum.ExecuteType.Add,
                new SpecialProductionRequestAddItemStrategy(SpecialProductionRequestDAO, uow, SpecialProductionRequestStatusBLL));


            if (CurrentUserInspectorate.Code == 0)
            {
                //Для ЦА запрещаем любые операции с заявками...
                GetItemStrategyFactory().DeleteStrategy(Platform.Core.Data.Enum.ExecuteType.Add);
                GetItemStrategyFactory().DeleteStrategy(Platform.Core.Data.Enum.ExecuteType.Edit);
                GetItemStrategyFactory().DeleteStrategy(Platform.Core.Data.Enum.ExecuteType.Delete);
            }
        }

        protected override IAbstractGetAllDAO GetAllDAO()
        {
            // Both DAO getters ask the factory for SpecialProductionRequestDAO: one is typed for
            // listing and the other for item CRUD.
            return this.GetDAOFactory().GetDAO<SpecialProductionRequestDAO, IAbstractGetAllDAO>();
        }

        protected override IGetItemForCreateStrategyFactory<SpecialProductionRequest> GetCreateItemStrategyFactory(ICreateParam param)
        {
            // The create-strategy factory receives the current inspector and inspectorate along
            // with the create parameters.
            return new SpecialProductionRequestGetItemForCreateStrategyFactory(uow, param,
                CurrentUserInspector, CurrentUserInspectorate);
        }

        public override IAbstractDAO<SpecialProductionRequest> GetCRUDDAO()
        {
            return this.GetDAOFactory().GetDAO<SpecialProductionRequestDAO, IAbstractDAO<SpecialProductionRequest>>();
        }

        protected override Platform.BLL.Infrastructure.PrepareItemResult<SpecialProductionRequest> GetNewItemWithMapping(SpecialProductionRequest jsonItem,
           Platform.Core.Data.Enum.ExecuteType executeType,
           Platform.BLL.Param.QueryParamDeserialize queryParamDeserialize)
        {
            // The base result is returned untouched when preparation failed or the operation is a
            // delete. Block reconciliation therefore runs only for successful non-delete
            // preparations.
            var prepareRes = base.GetNewItemWithMapping(jsonItem, executeType, queryParamDeserialize);

            if (!prepareRes.IsSuccessPrepare || executeType == Platform.Core.Data.Enum.ExecuteType.Delete)
            {
                return prepareRes;
            }

            // Stored blocks whose Id matches no block in the JSON are marked for deletion.
            // Example: stored Ids 1, 2 and 3, with JSON Ids 2 and 3 plus a new block with Id 0,
            // give a delete list of {1}.
            var deleteBlockList = new List<SpecialProductionRequestBlock>();
            deleteBlockList.AddRange(prepareRes.Item.SpecialProductionRequestBlocks.Where(x =>
                                !jsonItem.SpecialProductionRequestBlocks.Any(y => y.Id == x.Id)
                                    ).ToList());

            // Every JSON block is kept for add or edit, so the example gives {2, 3, 0}. A null
            // JSON block list makes LINQ throw ArgumentNullException. An empty list marks every
            // stored block for deletion.
            var addOrEditBlockList = new List<SpecialProductionRequestBlock>();
            addOrEditBlockList.AddRange(jsonItem.SpecialProductionRequestBlocks.ToList());
            addOrEditBlockList.AddRange(prepareRes.Item.SpecialProductionRequestBlocks.Where(x =>
                                !deleteBlockList.Any(y => y.Id == x.Id)
                                && !addOrEditBlockList.Any(y => y.Id == x.Id)).ToList());

            //изменяем список блоков в заявке
            new ChangeChildListInDomainObject<SpecialProductionRequestBlock, SpecialProductionRequest>(
                addOrEditBlockList,
                deleteBlockList.Select(x => x.Id).ToList(),
                SpecialProductionRequestBlockBLL, queryParamDeserialize)
                    .ChangeChildren(prepareRes, prepareRes.Item.SpecialProductionRequestBlocks, nameof(SpecialProductionRequestBlock.SpecialProductionRequest));
                    

            // The helper was given prepareRes and its item's block collection, with the block's
            // SpecialProductionRequest property name as the link back to the request. The same
            // result object is therefore returned.
            return prepareRes;
        }

      
        /// <summary>
        /// Shared by IsValidate and DeleteSaveContext. The newest status is the one with the latest
        /// ChangeDate. Among equal dates, the first in collection order wins, because
        /// OrderByDescending is stable.
        /// </summary>
        protected void ValidateItem(SpecialProductionRequest item, ValidateResult result)
        {
            var lastStatus = item.SpecialProductionRequestStatus.OrderByDescending(x => x.ChangeDate).FirstOrDefault();

            // With no status, only this error is added and the later checks are skipped.
            if (lastStatus == null)
            {
                result.AddError($"У заяки отсутсвует статус.", MessageType.platformControl);
                return;
            }

            // A status with no type Id also fails this check.
            if (!lastStatus.SpecialProductionRequestStatusType_Id.HasValue || lastStatus.SpecialProductionRequestStatusType_Id != (long)enSpecialProductionRequestStatusTypeCode.Accept) //Только для статуса "Принято"
            {
                result.AddError($"Заперещено редактировать/удалять заявку со статусом отличным от статуса \"Принято\".", MessageType.platformControl);
            }

            string errMsg;
            // Errors accumulate in result instead of stopping at the first one. A non-Accept
            // request with the option off therefore gets both messages.
            if (!IsSpecialDocumentCentralStore(out errMsg))
            {
                result.AddError(errMsg, MessageType.platformControl);
            }
        }

        /// <summary>
        /// The message is set whether or not the option is on. Callers use it only when this
        /// returns false.
        /// </summary>
        protected bool IsSpecialDocumentCentralStore(out string errorMessage)
        {
            errorMessage = $"Пользоваться заявками на спецпродукцию можно только при включенной опции \"Централизованное ведение справочника спецпродукции\".";
            return RegionOptionBLL.GetOptionBoolean((long)enumRegionOptions.SpecialDocumentCentralStore);
        }

        public override Platform.BLL.Common.ValidateResult IsValidate(SpecialProductionRequest item, BaseParamValidate baseParamValidate)
        {
            // Base checks run first, then the status and option checks, then the block count. All
            // errors land in one result.
            var result = base.IsValidate(item, baseParamValidate);
            ValidateItem(item, result);

            // An empty block list fails validation. A null one would make Any throw
            // ArgumentNullException.
            if (!item.SpecialProductionRequestBlocks.Any())
            {
                result.AddError($"У заявки должен быть хотя бы один блок с указанной спецпродукцией.", MessageType.platformControl);
            }

            return result;
        }

        protected override ResultSave DeleteSaveContext(PrepareItemResult<SpecialProductionRequest> prepareItemResult, BaseParamValidate baseParamValidate, ResultSave resultSave)
        {
            //Удалить из БД можно только в статусе "Принят".
            var resV = new Platform.BLL.Common.ValidateResult { IsValidate = true };
            // Validation starts from a fresh passing result, so only ValidateItem's errors can
            // stop the delete.
            ValidateItem(prepareItemResult.Item, resV);

            // A failed preparation goes to the base delete unchanged, whatever the status check
            // reported.
            if (prepareItemResult.IsSuccessPrepare && !resV.IsValidate)
            {
                resultSave.SetError(resV.Message);
            }
            else
            {
                base.DeleteSaveContext(prepareItemResult, baseParamValidate, resultSave);
            }

            return resultSave;
        }

      

        /// <summary>
        /// Listing is refused with a plain Exception while the centralized catalogue option is off.
        /// </summary>
        protected override BaseQueryParam SetDefaultValuesBaseQueryParamForGetAll(BaseQueryParam param)
        {
            string errMsg;
            if (!IsSpecialDocumentCentralStore(out errMsg))
            {
                throw new Exception(errMsg);
            }

            // For inspectorate Code 0, inspectorate_Id stays null. Any other user's inspectorate
            // Id, for example 15, is set as the filter value.
            param.inspectorate_Id = CurrentUserInspectorate.Code == 0 ? null : (long?)CurrentUserInspectorate.Id;
            return base.SetDefaultValuesBaseQueryParamForGetAll(param);
        }


        protected override SortingValue DefaultSortGetAll()
        {
            // The default listing order is by request Date, oldest first.
            return new SortingValue(nameof(SpecialProductionRequest.Date), Platform.BLL.Infrastructure.Enum.OrderType.Asc);
        }


        /// <summary>
        /// Удаляем ссылку в заявке на блок выдачи сертификата (при удалении блока)
        /// и удаляем текущий (последний) статус заявки
        /// </summary>
        /// <param name="inspectorateReceiptInvoiceWaybill_Id">Блок выдачи сертификата</param>
        public ResultSave DeleteInspectorateReceiptInvoiceWaybillReference(long inspectorateReceiptInvoiceWaybill_Id)
        {
            // The request is looked up through the DAO cast in GetByInspectorateReceiptWayBillId.
            var item = GetByInspectorateReceiptWayBillId(inspectorateReceiptInvoiceWaybill_Id);

            // Both the navigation property and its foreign key are nulled, so the two stay
            // consistent.
            item.InspectorateReceiptInvoiceWaybill = null;
            item.InspectorateReceiptInvoiceWaybill_Id = null;

            // The null-conditional operator makes a missing status collection and an empty one end
            // in the same failure result below.
            var curStatus = item.SpecialProductionRequestStatus?.OrderByDescending(x => x.ChangeDate).FirstOrDefault();

            if (curStatus == null)
            {
                return new ResultSave { IsSaved = false, Message = $"У заявки отсутствуют статусы.", MessageType = MessageType.platformControl };
            }

            // The status is deleted through the status business object with default validation
            // parameters and an empty query string. Its ResultSave is returned as is.
            return SpecialProductionRequestStatusBLL.DeleteItem(curStatus.Id, new BaseParamValidate(), new QueryParamDeserialize(String.Empty));
        }

        public SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id)
        {
            // The cast relies on the cached DAO also implementing ISpecialProductionRequestDAO. If
            // it does not, an InvalidCastException is thrown.
            return ((ISpecialProductionRequestDAO)SpecialProductionRequestDAO).GetByInspectorateReceiptWayBillId(inspectorateReceiptWayBill_Id);
        }
    }
}
