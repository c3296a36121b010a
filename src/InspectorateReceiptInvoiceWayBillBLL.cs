/*
 * Deletes an invoice or waybill received by an inspectorate, in stages driven by questions to the
 * user. DeleteSaveContext first runs IsValidateDelete. It refuses the delete when the user lacks
 * rights or when documents from the waybill are busy. Otherwise it attaches confirmation questions
 * that are not yet among the answers in the validation parameters, and HandleQuestionResult later
 * acts on those answers. For the special production list type, the waybill's issue blocks and its
 * linked region waybill are deleted before the base delete. Child BLLs and the DAO are created on
 * first use and share this object's user rights and unit of work.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Data.Types;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.BLL.Infrastructure;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Enum;
using System.Linq;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
    /// Бизнес логика для объекта "Счет-фактура, накладная, полученные инспекцией"
    /// </summary>
    public class InspectorateReceiptInvoiceWayBillBLL : AbstractCRUDBLL<InspectorateReceiptInvoiceWaybill>, IInspectorateReceiptInvoiceWayBillBLL
    {
        #region Константы

        /// <summary>
        /// Question ids, matched against QuestionMessage.Id in the caller's answers. 0 offers the
        /// busy document list when deletion is impossible, 1 warns that a mistaken delete can break
        /// reporting, and 2 asks to drop the link to a special production request.
        /// </summary>
        protected const int deleteIsNotPossible = 0;
        protected const int erroneousDeletionQuestion = 1;
        protected const int requestReferenceQuestion = 2;

        #endregion

        #region Дочерние классы

        protected IInspectorateSpecialDocumentBlockBLL inspectorateSpecialDocumentBlockBLL;

        /// <summary>
        /// Created on first access over the same user rights and unit of work, and virtual so a
        /// subclass can supply another implementation. The region waybill and request BLLs below
        /// follow the same pattern.
        /// </summary>
        protected virtual IInspectorateSpecialDocumentBlockBLL InspectorateSpecialDocumentBlockBLL
        {
            get
            {
                if (inspectorateSpecialDocumentBlockBLL == null)
                {
                    // IsDeleteWithoutSave is set on each child BLL created here, because
                    // DeleteSaveContext calls their DeleteItem inside this object's own delete.
                    inspectorateSpecialDocumentBlockBLL = 
                        new InspectorateSpecialDocumentBlockBLL(_userRights, uow) {IsDeleteWithoutSave = true};
                }

                return inspectorateSpecialDocumentBlockBLL;
            }
        }

        protected IRegionReceiptInvoiceWaybillBLL regionReceiptInvoiceWaybillBLL;

        protected virtual IRegionReceiptInvoiceWaybillBLL RegionReceiptInvoiceWaybillBLL
        {
            get
            {
                if (regionReceiptInvoiceWaybillBLL == null)
                {
                    regionReceiptInvoiceWaybillBLL =
                        new RegionReceiptInvoiceWaybillBLL(_userRights, uow) {IsDeleteWithoutSave = true};
                }

                return regionReceiptInvoiceWaybillBLL;
            }
        }

        protected ISpecialProductionRequestBLL specialProductionRequestBLL;

        protected virtual ISpecialProductionRequestBLL SpecialProductionRequestBLL
        {
            get
            {
                if (specialProductionRequestBLL == null)
                {
                    specialProductionRequestBLL = new SpecialProductionRequestBLL(_userRights, uow) { IsDeleteWithoutSave = true };
                }

                return specialProductionRequestBLL;
            }
        }

        #endregion

        #region Вспомогательные

        protected IAbstractDAO<InspectorateReceiptInvoiceWaybill> inspectorateReceiptInvoiceWayBillDAO;
        /// <summary>
        /// Cached result of GetCRUDDAO. The methods below cast it to
        /// IInspectorateReceiptInvoiceWayBillDAO, which throws InvalidCastException if the
        /// factory's DAO does not implement that interface.
        /// </summary>
        protected IAbstractDAO<InspectorateReceiptInvoiceWaybill> InspectorateReceiptInvoiceWayBillDAO
        {
            get
            {
                if (inspectorateReceiptInvoiceWayBillDAO == null)
                {
                    inspectorateReceiptInvoiceWayBillDAO = GetCRUDDAO();
                }

                return inspectorateReceiptInvoiceWayBillDAO;
            }
        }

        #endregion
        #region Конструкторы

        public InspectorateReceiptInvoiceWayBillBLL(List<UserRights> userRights, UnitOfWork uow)
            : base(userRights, uow)
        {
        }

        public InspectorateReceiptInvoiceWayBillBLL(List<UserRights> userRights, UnitOfWork uow, ICheckRightItem checkRightItem)
            : base(userRights, uow, checkRightItem)
        {
        }

        #endregion

        #region Методы IAbstractCRUDBLL

        public override IAbstractDAO<InspectorateReceiptInvoiceWaybill> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<InspectorateReceiptInvoiceWayBillDAO>();
        }

        /// <summary>
        /// Looks up the id of the region waybill tied to this inspectorate waybill.
        /// DeleteSaveContext reads it before removing the blocks.
        /// </summary>
        public long GetRegionWayBillId(long inspectorateWayBill_Id)
        {
            return ((IInspectorateReceiptInvoiceWayBillDAO)InspectorateReceiptInvoiceWayBillDAO).GetRegionWayBillId(inspectorateWayBill_Id);
        }

        public bool IsLastInspectorateReceiptInvoiceWayBill(long id, long? inspSpecialDocumentBlock_Id)
        {
            return ((IInspectorateReceiptInvoiceWayBillDAO)InspectorateReceiptInvoiceWayBillDAO).IsLastInspectorateReceiptInvoiceWayBill(id, inspSpecialDocumentBlock_Id);
        }

        #endregion

        #region Переопределение методов BLL

        /// <summary>
        /// Any exception, including one from a child delete or from SingleOrDefault finding a
        /// duplicate question id, becomes an error on resultSave instead of propagating.
        /// </summary>
        protected override ResultSave DeleteSaveContext(PrepareItemResult<InspectorateReceiptInvoiceWaybill> prepeareItemResult, BaseParamValidate baseParamValidate, ResultSave resultSave)
        {
            try
            {
                // Only SpecialProductionRequestParamValidate carries the answered questions and
                // the waybill type used below, so any other parameter type, or null, fails here.
                if (!(baseParamValidate is SpecialProductionRequestParamValidate paramValidate))
                {
                    resultSave.SetError("Некорректно введены параметры валидации.");
                    return resultSave;
                }

                ValidateResult validateResult = IsValidateDelete(prepeareItemResult.Item, paramValidate);

                // A hard failure returns the error together with any question, so the client can
                // still be offered the busy document list.
                if (!validateResult.IsValidate)
                {
                    resultSave.SetError(validateResult.Message);
                    resultSave.Questions = validateResult.Questions;

                    return resultSave;
                }

                // Pending questions end this pass without an error and without deleting anything.
                // Deletion goes ahead only on a later call whose parameters already hold those
                // answers.
                if (validateResult.Questions != null)
                {
                    resultSave.Questions = validateResult.Questions;
                    return resultSave;
                }

                // A declined answer sets an error with an empty message. An accepted request
                // reference answer replaces resultSave with the request BLL's result, so an error
                // from it also stops the delete here.
                HandleQuestionResult(prepeareItemResult.Item, paramValidate, ref resultSave);

                if (resultSave.MessageType == MessageType.Error)
                {
                    return resultSave;
                }

                if (paramValidate.Type == ReceiptInvoiceWayBillType.SpecialProductionList)
                {
                    // Read before the blocks are removed, and used only after all of them are
                    // deleted.
                    long regionWayBillId = GetRegionWayBillId(prepeareItemResult.Item.Id);

                    // Counts down from the initial block count and always deletes whichever block
                    // is first, relying on each delete to remove that block from the collection.
                    // For example, 3 blocks give 3 calls, each on the block that is first at that
                    // moment.
                    for (int i = prepeareItemResult.Item.InspectorateSpecialDocumentBlock.Count; i > 0; i--)
                    {
                        resultSave = InspectorateSpecialDocumentBlockBLL.DeleteItem(
                            prepeareItemResult.Item.InspectorateSpecialDocumentBlock.First().Id, new BaseParamValidate(),
                            new QueryParamDeserialize(string.Empty));

                        if (resultSave.MessageType == MessageType.Error)
                        {
                            return resultSave;
                        }
                    }

                    // A block that is still present means the collection did not shrink as the
                    // loop relies on, so the delete is refused before the region waybill is
                    // touched.
                    if (prepeareItemResult.Item.InspectorateSpecialDocumentBlock.Count > 0)
                    {
                        resultSave.SetError("Ошибка при удалении блоков выдачи для спецпродукции, удалены не все записи.");
                        return resultSave;
                    }

                    if (resultSave.MessageType == MessageType.Error)
                    {
                        return resultSave;
                    }

                    // The region waybill is deleted after its blocks and before the inspectorate
                    // waybill itself, which the base delete handles with the latest resultSave.
                    resultSave = RegionReceiptInvoiceWaybillBLL.DeleteItem(regionWayBillId, new BaseParamValidate(), new QueryParamDeserialize(string.Empty));

                    if (resultSave.MessageType == MessageType.Error)
                    {
                        return resultSave;
                    }
                }

                return base.DeleteSaveContext(prepeareItemResult, baseParamValidate, resultSave);
            }
            catch(Exception ex)
            {
                resultSave.SetError(ExceptionHelper.GetFullMessage(ex));
                return resultSave;
            }
        }

        /// <summary>
        /// A missing question counts as no objection: the null-conditional yields null, and null
        /// does not equal false. SingleOrDefault throws if the same id appears twice.
        /// </summary>
        protected void HandleQuestionResult(InspectorateReceiptInvoiceWaybill item, SpecialProductionRequestParamValidate paramValidate, ref ResultSave resultSave)
        {
            if (paramValidate.Questions.SingleOrDefault(x => x.Id == erroneousDeletionQuestion)?.QuestionResult == false)
            {
                resultSave.SetError(string.Empty);
                return;
            }

            QuestionMessage questionMessage = paramValidate.Questions.SingleOrDefault(x => x.Id == requestReferenceQuestion);

            if (questionMessage != null)
            {
                // On a yes, the request link is removed and the request BLL's result becomes the
                // save result.
                if (questionMessage.QuestionResult)
                {
                    resultSave = SpecialProductionRequestBLL.DeleteInspectorateReceiptInvoiceWaybillReference(item.Id);
                }
                else
                {
                    resultSave.SetError(string.Empty);
                    return;
                }
            }
        }

        /// <summary>
        /// Starts from a valid result. Errors return at the first failing check, while questions
        /// accumulate. So a first call on a deletable waybill tied to a request yields questions 1
        /// and 2 together.
        /// </summary>
        protected ValidateResult IsValidateDelete(InspectorateReceiptInvoiceWaybill item, SpecialProductionRequestParamValidate paramValidate)
        {
            ValidateResult validateResult = new ValidateResult { IsValidate = true };

            if (!CheckRight(item, ExecuteType.Delete))
            {
                validateResult.AddError(@"Отсутствуют права на удаление записей из таблицы InspectorateReceiptInvoiceWaybillSet.", MessageType.Error);
                return validateResult;
            }

            // Busy documents from this waybill block the delete outright. Question 0 is added only
            // when it is absent, so a resent request that already holds it gets just the error.
            if (((IInspectorateReceiptInvoiceWayBillDAO)InspectorateReceiptInvoiceWayBillDAO).GetBusyList(item.Id).Count > 0)
            {
                validateResult.AddError("Невозможно удалить, т. к. блоки из этой накладной выданы в инспекции!", MessageType.Error);

                if (!paramValidate.Questions.IsExistsQuestion(deleteIsNotPossible))
                {
                    validateResult.AddQuestion(
                        deleteIsNotPossible,
                        "Невозможно удалить, т. к. из этого блока спецпродукции бланки выданы или списаны." + Environment.NewLine +
                        "Просмотреть номера бланков?",
                        false,
                        "ShowSpecialDocumentList",
                        MessageTypeIcon.Question);
                }

                return validateResult;
            }

            // Asked on every delete until it is answered, whether or not a request is linked.
            if (!paramValidate.Questions.IsExistsQuestion(erroneousDeletionQuestion))
            {
                validateResult.AddQuestion(
                    erroneousDeletionQuestion,
                    "Ошибочное удаление данного документа может привести к нарушению отчётности!" + Environment.NewLine +
                    "Продолжить?",
                    false,
                    "Validate",
                    MessageTypeIcon.Warning);
            }

            // A linked request adds question 2, which shows the request's number, but only while
            // that question is unanswered.
            SpecialProductionRequest specialProductionRequest =
                SpecialProductionRequestBLL.GetByInspectorateReceiptWayBillId(item.Id);

            if (specialProductionRequest != null
                && !paramValidate.Questions.IsExistsQuestion(requestReferenceQuestion))
            {
                validateResult.AddQuestion(
                    requestReferenceQuestion,
                    $"Данная накладная создана по заявке № \"{specialProductionRequest.Number}\". Будут удалены накладная и её связь с заявкой; заявка получит предыдущий статус." + Environment.NewLine +
                    "Продолжить?",
                    false,
                    "Validate",
                    MessageTypeIcon.Question);
            }

            return validateResult;
        }

        /// <summary>
        /// Returns one line per busy document, each ending in a newline, with the type name (blank
        /// when InternalSubtype is null), series and number. An empty list gives an empty string.
        /// </summary>
        public string GetSpecialDocumentBusyList(long wayBillId)
        {
            List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> specialDocuments =
                ((IInspectorateReceiptInvoiceWayBillDAO)InspectorateReceiptInvoiceWayBillDAO).GetBusyList(wayBillId);
            string result = string.Empty;

            foreach (IS.DaldeNia.Platform.Core.Data.SpecialDocument item in specialDocuments)
            {
                result += $"Тип: {item.SpecialDocumentBlock.InternalSubtype?.Name}, Серия: {item.SpecialDocumentBlock.Serie}, №: {item.Number}{Environment.NewLine}";
            }

            return result;
        }

        #endregion
    }
}
