/*
 * Handles the business rules for putting ranges of blank forms from a stock block onto an
 * inspectorate receipt waybill, and for changing those ranges later. IsValidate checks a range
 * against its block. IsExistOtherReceiptInvoiceWaybill asks the user to confirm when a waybill
 * already holds the range. IsPossibleEdit runs IsCheckEditBlock and then, for edits,
 * CheckAndAddStatus. Both rely on AddSpecialDocument, which refuses overlaps with sibling blocks
 * and appends a transfer state to each form in range, and on DeleteFromModel, which strips the
 * latest state from forms that leave the range. Every state change happens while the unit of
 * work's tracker is switched off, and it is switched back on afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using System.Windows;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.BLL.Data;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
    /// Класс работы с бизнес логикой накладной
    /// </summary>
    public class IssueSpecialDocumentBlockBLL : BaseBLL<InspectorateSpecialDocumentBlock>
    {
        /// <summary>
        /// константа определяет что диапозон блока в накладной уже находится
        /// </summary>
        protected const int blockExsistsInThisWaybill = 0;
        /// <summary>
        /// константа определяет что диапозон блока в другой накладной уже находится
        /// </summary>
        protected const int blockExsistsInOtherWaybill = 1;
        /// <summary>
        /// ДАО по работе с блоком
        /// </summary>
        protected IS.DaldeNia.Platform.DAL.Common.DAL.SpecialDocument.Interface.ISpecialDocumentBlockDAO daoSpecialDocumentBlock;
        /// <summary>
        /// ДАО для работы с спецдокументом
        /// </summary>
        protected IS.DaldeNia.Platform.DAL.Common.DAL.SpecialDocument.Interface.ISpecialDocumentDAO iSpecialDocumentDAO;
        /// <summary>
        /// ДАО для работы с типом статуса
        /// </summary>
        protected IS.DaldeNia.Platform.DAL.Common.DAL.SpecialDocument.Interface.ISpecialDocumentStateTypeDAO specialDocumentStateTypeDAO;
        /// <summary>
        /// Код вопроса: блок уже есть в этой накладной
        /// </summary>
        private const byte isBlockAlreadyExistInThisWaybill = 1;
        /// <summary>
        /// Код вопроса: блок уже есть в другой накладной
        /// </summary>
        private const byte isBlockAlreadyExistInOtherWaybill = 2;
        /// <summary>
        /// Реализация DAO для работы с накладной
        /// </summary>
        public IS.DaldeNia.DAL.SpecialDocument.IInspectorateSpecialDocumentBlockDAO inspectorateSpecialDocumentBlockDAO { get; protected set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="uow">ЕоФ</param>
        public IssueSpecialDocumentBlockBLL(List<UserRights> userRights, IS.DaldeNia.Platform.DAL.Common.UnitOfWorkBase uow)
            : base(userRights, uow)
        {
            // Three DAOs come from the factory. The waybill-block DAO is built directly over the
            // same unit of work that the base class receives.
            daoSpecialDocumentBlock = GetDAOFactory().GetDAO<SpecialDocumentBlockDAO>();
            inspectorateSpecialDocumentBlockDAO = new InspectorateSpecialDocumentBlockDAO(uow);
            iSpecialDocumentDAO = this.GetDAOFactory().GetDAO<SpecialDocumentDAO>();
            specialDocumentStateTypeDAO = GetDAOFactory().GetDAO<SpecialDocumentStateTypeDAO>();
        }
        /// <summary>
        /// Метод загружает блоки бланков находяшиеся на складе
        /// </summary>
        /// <param name="id">id специального документа</param>
        /// <param name="inspectorate_Id">подразделение по которому необходимо просмотреть блоки бланков на складе</param>
        /// <param name="block_Id">id блока</param>
        /// <returns>Список блоков на складе</returns>
        public List<SpecialDocumentBlock> GetBlockForIssueInInpectorate(long id, long inspectorate_Id, long? block_Id)
        {
            // The forms are requested with a one-element list of state ids, InInspectorate, plus
            // the document, inspectorate and optional block ids. SpecialDocumentBlockCreation then
            // turns the returned forms into the list of blocks.
            List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> list = new List<IS.DaldeNia.Platform.Core.Data.SpecialDocument>();
            list = daoSpecialDocumentBlock.GetAcviteSpecialDocumentForRegion(new List<long?> { ((long)StateSpecialDocumentPlatform.InInspectorate) }, id, inspectorate_Id, block_Id);
            SpecialDocumentBlockCreation specialDocumentBlockCreation = new SpecialDocumentBlockCreation();
            return specialDocumentBlockCreation.GetBlockFromListSpecialDocument(list);
        }
        /// <summary>
        /// Метод для валидации сущности
        /// Выполняем проверку корректности введенных данных
        /// </summary>
        /// <param name="item">Сущность InspectorateSpecialDocumentBlock</param>
        public override Platform.BLL.Common.ValidateResult IsValidate(InspectorateSpecialDocumentBlock item, BaseParamValidate paramValidate)
        {
            // Each check adds its error to the same result and none of them returns early, so
            // every problem with the item is reported together.
            ValidateResult result = new ValidateResult { IsValidate = true, Message = "" };

            if (item.SpecialDocumentBlock == null)
                result.AddError("Бланки спецпродукции данного типа на складе отсутствуют!", MessageType.Error);
            if (!item.StartNumber.HasValue || !item.EndNumber.HasValue) result.AddError("Не заполнен начальный и/или конечный номер бланка!", MessageType.Error);
            // With nullable numbers, a missing StartNumber or EndNumber makes the comparisons here
            // and below false. A range with no start therefore reports only the missing-number
            // error.
            if (item.StartNumber == 0 || item.EndNumber == 0)
                result.AddError("Номер бланка не может быть равен 0!", MessageType.Error);
            if (item.StartNumber > item.EndNumber)
                result.AddError("Ошибка начального или конечного номера бланков спецпродукции", MessageType.Error);
            // The range must lie inside the stock block. For block 100..199, an item of 90..150
            // gets the start error and an item of 120..210 gets the end error.
            if (item.SpecialDocumentBlock != null && item.StartNumber < item.SpecialDocumentBlock.StartNumber)
                result.AddError(string.Format("В блоке номер начального бланка {0}! Начальный номер не может быть меньше!", item.SpecialDocumentBlock.StartNumber), MessageType.Error);
            if (item.SpecialDocumentBlock != null && item.EndNumber > item.SpecialDocumentBlock.EndNumber)
                result.AddError(string.Format("В блоке номер конечного бланка {0}! Конечный номер не может быть больше!", item.SpecialDocumentBlock.EndNumber), MessageType.Error);

            return result;
        }

        /// <summary>
        /// Метод для проверки наличия в других накладных блоков, номера которых входят в диапазон номеров  создоваемого блока
        /// </summary>
        /// <param name="item"> Сущность Блока</param>
        /// <param name="paramValidate">Параметры проверки</param>
        /// <returns>Результат проверки</returns>
        public IS.DaldeNia.Platform.BLL.Common.ValidateResult IsExistOtherReceiptInvoiceWaybill(IS.DaldeNia.Platform.Core.Data.InspectorateSpecialDocumentBlock item, IssueSpecialDocumentBlockParamValidate paramValidate,
            IS.DaldeNia.Platform.BLL.Param.BaseParamValidateFromParamQueryHTTP baseParamValidateFromParamQueryHTTP = null)
        {
            // Questions from the HTTP parameter, if one is given, are copied into the result, so
            // IsTrueAnswerOrAddQuestion works against them. Without that parameter they are null.
            IS.DaldeNia.Platform.BLL.Common.ValidateResult result = new IS.DaldeNia.Platform.BLL.Common.ValidateResult() { IsValidate = true, Questions = baseParamValidateFromParamQueryHTTP?.Questions };

            // Needs StartNumber, EndNumber and SpecialDocumentBlock to be set, which IsValidate
            // checks. Calling .Value on a missing number throws. The item's own Id is passed
            // together with the block id and the range.
            IS.DaldeNia.Platform.Core.Data.InspectorateReceiptInvoiceWaybill receiptInvoiceWaybill = inspectorateSpecialDocumentBlockDAO.GetOtherReceiptInvoiceWaybill(
                item.StartNumber.Value, item.EndNumber.Value,
                item.SpecialDocumentBlock.Id, item.Id);
            if (receiptInvoiceWaybill != null)
            {
                result.IsValidate = true;
                // The "this waybill" question (code 1) is chosen only when paramValidate carries a
                // waybill and the item already belongs to the waybill that was found. Any other
                // match gets the code 2 question, which shows that waybill's number and date in
                // dd:MM:yyyy form. In both cases IsValidate stays true and the outcome goes
                // through the question.
                if (paramValidate?.ReceiptInvoiceWaybill != null && item.InspectorateReceiptInvoiceWaybill_Id == receiptInvoiceWaybill.Id)
                    ValidateResultCheckQuery.IsTrueAnswerOrAddQuestion(result, new QuestionMessage(isBlockAlreadyExistInThisWaybill, "Данный блок уже есть в этой накладной." + Environment.NewLine + "Продолжить?"));
                else
                    ValidateResultCheckQuery.IsTrueAnswerOrAddQuestion(result, new QuestionMessage(isBlockAlreadyExistInOtherWaybill, "Данный блок уже есть в другой накладной (Накладная № " + receiptInvoiceWaybill.Number + " от " + receiptInvoiceWaybill.DocumentDate.Value.ToString("dd:MM:yyyy") + ")." + Environment.NewLine + "Продолжить?"));
            }
            return result;
        }

        /// <summary>
        /// Decides whether a block may be created or edited. For an insert it goes straight to
        /// AddSpecialDocument. For an edit it refuses to change the series, or to shrink the range,
        /// while GetBusy reports forms that are already taken.
        /// </summary>
        public ValidateResult IsCheckEditBlock(InspectorateSpecialDocumentBlock item,
         IssueSpecialDocumentBlockParamValidate paramValidate)
        {
            ValidateResult result = new ValidateResult() { IsValidate = true, Message = "" };
            //проверка на создание блока в режиме "Создать"
            if (paramValidate.ExecuteType == IS.DaldeNia.Platform.Core.Data.Enum.ExecuteType.InsertNew)
            {
                // On insert, the overlap check and the new states are both handled here.
                // IsPossibleEdit then skips CheckAndAddStatus for inserts.
                return AddSpecialDocument(item, item.StartNumber.Value, item.EndNumber.Value);
            }
            InspectorateSpecialDocumentBlock oldBlockState = null;

            //получение старого блока, если блок редактируется, а не создается
            if (item.Id > 0)
            {
                oldBlockState = inspectorateSpecialDocumentBlockDAO.GetById(item.Id);
            }

            //проверка, идет ли редактирование серии указанного блока 
            // или начального и/или конечного номера
            List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> list_sp = iSpecialDocumentDAO.GetBusy(item.SpecialDocumentBlock.Id, IS.DaldeNia.Platform.DAL.Common.Current.Inspectorate_Id, false, true, item.StartNumber, item.EndNumber);            
            // GetBusy is queried for the new block, the current inspectorate and the new range. A
            // series change is refused only when that list is not empty and the stored block
            // points to a different SpecialDocumentBlock.
            if (list_sp.Count != 0 && oldBlockState != null &&
                oldBlockState.SpecialDocumentBlock.Id !=
                item.SpecialDocumentBlock.Id)
            {
                //если идет редактирование серии 
                result.AddError(
                    "Невозможно изменить серию,так как уже выдана или списана\nспецпродукция из этого блока",
                    MessageType.Error);
                return result;
            }
            //если идет редактирование номера блока
            string list = String.Empty;
            // Collects the busy forms whose numbers lie outside the new range. For a new range of
            // 10..20 with busy forms 8 and 15, the list holds "№ 8" and the edit is refused.
            foreach (var speDoc in list_sp)
            {
                if (speDoc.Number > item.EndNumber || speDoc.Number < item.StartNumber)
                    list += $"№ {speDoc.Number}\n";
            }
            if (!string.IsNullOrWhiteSpace(list))
            {
                result.AddError(
             "Невозможно изменить номер,так как уже выдана или списана\nспецпродукция из начально диапазона номеров. Номера выданных бланков " + list,
             MessageType.Error);
                return result;

            }
            // The result is valid when no busy form falls outside the range.
            return result;
        }

        /// <summary>
        /// Applies the state changes for an edited block by comparing it with
        /// paramValidate.OldBlockState. Forms that leave the range are released and forms that
        /// enter it are claimed. With no old state, the result is valid and nothing changes.
        /// </summary>
        public ValidateResult CheckAndAddStatus(InspectorateSpecialDocumentBlock item, IssueSpecialDocumentBlockParamValidate paramValidate)
        {
            ValidateResult result = new ValidateResult() { IsValidate = true, Message = "" };
            InspectorateSpecialDocumentBlock oldBlockState = paramValidate.OldBlockState;
            if (oldBlockState != null)
            {
                // The block's series changed, or the new range lies entirely above or entirely
                // below the old one with no shared numbers, e.g. old 1..10 and new 20..30. Every
                // form of the old range is released, and then the whole new range is claimed.
                if (oldBlockState.SpecialDocumentBlock.Id != item.SpecialDocumentBlock.Id ||
                    (oldBlockState.StartNumber < item.StartNumber &&
                     oldBlockState.EndNumber < item.EndNumber &&
                     oldBlockState.EndNumber < item.StartNumber) ||
                    (oldBlockState.StartNumber > item.StartNumber &&
                     oldBlockState.EndNumber > item.EndNumber &&
                     oldBlockState.StartNumber > item.EndNumber))
                {
                    // The forms are taken from the old block, limited to the old range, because
                    // the new series or range may refer to different forms altogether.
                    List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> listSpecialDocument =
                        oldBlockState.SpecialDocumentBlock.SpecialDocument.ToList().Where(
                            x =>
                                x.Number >= oldBlockState.StartNumber &&
                                x.Number <= oldBlockState.EndNumber).ToList();

                    // Release runs first. Only if it succeeds is the whole new range claimed, so a
                    // failed release returns its error and claims nothing.
                    result = DeleteFromModel(item, listSpecialDocument);
                    if (result.IsValidate)
                        result = AddSpecialDocument(item, item.StartNumber.Value, item.EndNumber.Value);
                    return result;
                }
                // Handles partly overlapping edits edge by edge. For old 10..20 and new 15..25,
                // forms 10..14 are released here and 21..25 are claimed at the end edge. For old
                // 10..20 and new 6..20, AddSpecialDocument gets 6..9.
                if (oldBlockState.StartNumber != item.StartNumber)
                    if (oldBlockState.StartNumber < item.StartNumber)
                    {
                        List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> listSpecialDocument =
                            item.SpecialDocumentBlock.SpecialDocument.Where(
                                x =>
                                    x.Number >= oldBlockState.StartNumber &&
                                    x.Number <= oldBlockState.EndNumber).Where(x => x.Number < item.StartNumber).
                            ToList();

                        result = DeleteFromModel(item, listSpecialDocument);
                    }
                    else
                        if (oldBlockState.StartNumber > item.StartNumber)
                    {
                        // The overlap test inside AddSpecialDocument still uses the item's full
                        // range. Begin and end only limit which forms receive a new state.
                        result = AddSpecialDocument(item, item.StartNumber.Value, oldBlockState.StartNumber.Value - 1);
                    }
                // The end edge is checked separately, and only when the start edge succeeded, so
                // an error from the start edge is the result.
                if (result.IsValidate && oldBlockState.EndNumber != item.EndNumber)
                    if (oldBlockState.EndNumber > item.EndNumber)
                    {
                        // For old 10..20 and new 10..16, forms 17..20 from the old range are
                        // released.
                        List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> listSpecialDocument =
                            item.SpecialDocumentBlock.SpecialDocument.Where(
                                x =>
                                    x.Number >= oldBlockState.StartNumber &&
                                    x.Number <= oldBlockState.EndNumber).Where(x => x.Number > item.EndNumber).
                            ToList();

                        result = DeleteFromModel(item, listSpecialDocument);

                    }
                    else
                        if (oldBlockState.EndNumber < item.EndNumber)
                        result = AddSpecialDocument(item, oldBlockState.EndNumber.Value + 1, item.EndNumber.Value);

            }

            // When neither edge moved, the result is the initial valid one.
            return result;
        }
        /// <summary>
        /// Метод для проверки возможности редактирования блока и изменения состояний бланков
        /// </summary>
        /// <param name="item"> Сущность Блока</param>
        /// <returns>Результат проверки</returns>
        public IS.DaldeNia.Platform.BLL.Common.ValidateResult IsPossibleEdit(IS.DaldeNia.Platform.Core.Data.InspectorateSpecialDocumentBlock item, IssueSpecialDocumentBlockParamValidate paramValidate)
        {
            // IsCheckEditBlock loads its own copy of the old block from the DAO, but
            // CheckAndAddStatus uses paramValidate.OldBlockState. Both must describe the same
            // earlier state.
            ValidateResult vr = IsCheckEditBlock(item, paramValidate);
            if (vr.IsValidate && paramValidate.ExecuteType != IS.DaldeNia.Platform.Core.Data.Enum.ExecuteType.InsertNew)
                vr = this.CheckAndAddStatus(item, paramValidate);
            return vr;
        }

        /// <summary>
        /// Метод добавляет блок специального документа в накладную
        /// </summary>
        /// <param name="item">Блок созданный в ViewModel</param>
        /// <param name="paramValidate">Параметры проверки</param>
        public void AddSpecialDocumentBlock(IS.DaldeNia.Platform.Core.Data.InspectorateSpecialDocumentBlock item, IssueSpecialDocumentBlockParamValidate paramValidate)
        {

            // Only appends the item to the waybill's collection, with no checks.
            // paramValidate.ReceiptInvoiceWaybill must be set.
            paramValidate.ReceiptInvoiceWaybill.InspectorateSpecialDocumentBlock.Add(item);


        }

        /// <summary>
        /// Метод проверяет, не пересекается ли диапазон номеров с другими блоками накладной той же серии,
        /// и добавляет бланкам из диапазона состояние передачи в инспекцию.
        /// </summary>
        /// <param name="item">Блок созданный в ViewModel</param>
        /// <param name="begin">Начальный номер бланка</param>
        /// <param name="end">Конечный номер бланка</param>
        /// <returns>Результат проверки</returns>
        private ValidateResult AddSpecialDocument(InspectorateSpecialDocumentBlock item, int begin, int end)
        {
            ValidateResult result = new ValidateResult { IsValidate = true, Message = "" };
            if (item.SpecialDocumentBlock != null)
            {
                // Needs item.InspectorateReceiptInvoiceWaybill to be set. Comparing Ids keeps the
                // item from being tested against its own entry in the collection.
                foreach (InspectorateSpecialDocumentBlock sp in item.InspectorateReceiptInvoiceWaybill.InspectorateSpecialDocumentBlock)
                {
                    if (sp.SpecialDocumentBlock.Subtype_Id == item.SpecialDocumentBlock.Subtype_Id &&
                        String.Equals(sp.SpecialDocumentBlock.Serie, item.SpecialDocumentBlock.Serie,
                            StringComparison.InvariantCultureIgnoreCase) && item.Id != sp.Id)
                    {
                        // The overlap test looks at whether either end of the new range falls
                        // inside another block on the same waybill with the same subtype and serie
                        // (serie compared ignoring case), or the new range fully encloses it.
                        if ((item.StartNumber >= sp.StartNumber && item.StartNumber <= sp.EndNumber) ||
                            (item.EndNumber <= sp.EndNumber && item.EndNumber >= sp.StartNumber) ||
                            (item.StartNumber < sp.StartNumber && item.EndNumber > sp.EndNumber))
                        {
                            // The message gives the intersection of the two ranges. For an item of
                            // 15..30 and a sibling of 10..20 it reads 15 to 20. The first conflict
                            // found ends the method.
                            result.AddError(
                                String.Format(
                                    "Бланки из диапазона с {0} до {1} уже выданы,списаны или испорчены!",
                                    (item.StartNumber.Value > sp.StartNumber) ? item.StartNumber.Value : sp.StartNumber
                                    , (item.EndNumber > sp.EndNumber) ? sp.EndNumber : item.EndNumber)
                                , MessageType.Error);
                            return result;
                        }
                    }
                }
                // The block is reloaded through the DAO. Only forms whose latest state has state
                // type id 1 are kept. "Latest" means the newest ChangeDate, and on equal dates the
                // state whose type has the higher Level.
                var lstSpecialDocumentState =
                    daoSpecialDocumentBlock.GetById(item.SpecialDocumentBlock.Id)
                        .SpecialDocument.ToList()
                        .Where(
                            x =>
                                //Получаем список спец продукций для одного блока, которые принялгежат инспекторату
                                x.SpecialDocumentState.Any(
                                    e =>
                                        e.SpecialDocumentStateType_Id == 1 &&
                                        e.Id ==
                                        x.SpecialDocumentState.OrderByDescending(u => u.ChangeDate)
                                            .ThenByDescending(a => a.SpecialDocumentStateType.Level)
                                            .FirstOrDefault()
                                            .Id)).ToList();
                List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> listCurrentStateSpecialDocuments =
                    new List<IS.DaldeNia.Platform.Core.Data.SpecialDocument>();
                // Holds the first and last numbers in begin..end that have no eligible form, with
                // -1 meaning none found yet. SingleOrDefault throws if two eligible forms share a
                // number.
                List<int> minmaxSpecialDocument = new List<int>(2) { -1, -1 };
                for (int i = begin; i <= end; i++)
                {
                    var specialDocument = lstSpecialDocumentState.SingleOrDefault(x => x.Number == i);
                    //Если был найден спец.продукция с определнным номером, но она попадает в диапазон для проиведении операции
                    if (specialDocument != null)
                    {
                        listCurrentStateSpecialDocuments.Add(specialDocument);
                    }
                    else
                    {
                        if (minmaxSpecialDocument[0] < 0)
                            minmaxSpecialDocument[0] = i;
                        // The message spans from the first gap to the last. For range 1..10 with
                        // gaps at 4 and 7 it says 4 to 7, even when 5 and 6 are fine.
                        minmaxSpecialDocument[1] = i;
                        result.IsValidate = false;
                    }
                }
                // The message and type are set directly on the result here rather than through
                // AddError.
                if (!result.IsValidate)
                {
                    result.Message =
                        String.Format("Бланки из диапазона с {0} до {1}  уже выданы,списаны или испорчены!",
                         minmaxSpecialDocument[0], minmaxSpecialDocument[1]);
                    result.MessageType = MessageType.Error;
                }
                // States are added only if every number in begin..end has an eligible form, so a
                // range is never half-claimed. If begin is greater than end, the loop does nothing
                // and the result stays valid.
                if (result.IsValidate)
                {
                    SpecialDocumentStateDAO iSpecialDocumentStateDAO = GetDAOFactory().GetDAO<SpecialDocumentStateDAO>();
                    uow.TrackerEnabled(false);

                    foreach (IS.DaldeNia.Platform.Core.Data.SpecialDocument x in listCurrentStateSpecialDocuments)
                    {
                        var specialDocState = iSpecialDocumentStateDAO.Create();
                        // Each new state takes the current time, the waybill's inspector and the
                        // TransferedToInspectorate type, set both as the navigation and as its id.
                        specialDocState.ChangeDate = System.DateTime.Now;
                        specialDocState.Inspector = item.InspectorateReceiptInvoiceWaybill.Inspector;
                        specialDocState.SpecialDocumentStateType = specialDocumentStateTypeDAO.GetByIdWithoutItems((long)StateSpecialDocumentPlatform.TransferedToInspectorate);
                        specialDocState.SpecialDocumentStateType_Id = (long)StateSpecialDocumentPlatform.TransferedToInspectorate;
                        x.SpecialDocumentState.Add(specialDocState);
                    }
                    // The tracker is switched back on only on this path. Failing paths above
                    // return before it was switched off.
                    uow.TrackerEnabled(true);
                }
                return result;
            }
            else
            {
                // Without a SpecialDocumentBlock nothing else is checked, and the method reports
                // that no forms of this type are in stock.
                result.IsValidate = false;
                result.MessageType = MessageType.Error;
                result.Message = "На складе отсутствуют бланки данного типа";
                return result;
            }
        }

        /// <summary>
        /// Метод для удаления списка бланков с состояниями или без
        /// </summary>
        /// <param name="item">Блок специальных документов</param>
        /// <param name="listSpecialDocument">Список бланков для удаления</param>
        private ValidateResult DeleteFromModel(InspectorateSpecialDocumentBlock item, List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> listSpecialDocument)
        {
            // One form whose current state type id is not 2 blocks the whole list, and the message
            // names the first such form.
            var deleleted_sp_is_forbidden =
                        listSpecialDocument.FirstOrDefault(x => x.CurrentState.SpecialDocumentStateType_Id != 2);
            // The tracker stays off for both the refusal and the removal, and is switched back on
            // before returning in either case. An empty list changes nothing and stays valid.
            uow.TrackerEnabled(false);
            ValidateResult result = new ValidateResult { IsValidate = true, Message = "" };
            if (deleleted_sp_is_forbidden == null)
            {

                foreach (var sp in listSpecialDocument)
                {

                    // A current state that is already stored (non-zero Id) goes through
                    // UndoIssueBeforeState and is then removed from the form's collection.
                    if (sp.CurrentState != null && sp.CurrentState.Id != 0)
                    {
                        SpecialDocumentState spState = sp.CurrentState;

                        SpecialDocumentDAO iSpecialDocumentDAO = this.GetDAOFactory().GetDAO<SpecialDocumentDAO>();
                        iSpecialDocumentDAO.UndoIssueBeforeState(sp);

                        sp.SpecialDocumentState.Remove(spState);
                    }
                    else
                        if (sp.CurrentState != null)
                        {
                            // A state that exists only in memory (Id 0) is found through the same
                            // form in the item's block, which must hold exactly one form with that
                            // Id. It is then discarded with DeleteFromLocal and removed from the
                            // collection.
                            IS.DaldeNia.Platform.Core.Data.SpecialDocument spDoc = item.SpecialDocumentBlock.SpecialDocument.Single(
                                x => x.Id == sp.Id);
                            var spDoc_curr_state = spDoc.CurrentState;
                            var iSpecialDocumentStateDAO = GetDAOFactory().GetDAO<SpecialDocumentStateDAO>();
                            iSpecialDocumentStateDAO.DeleteFromLocal(spDoc_curr_state);
                            spDoc.SpecialDocumentState.Remove(spDoc_curr_state);
                        }

                }
            }
            else
            {
                result.IsValidate = false;
                result.MessageType = MessageType.Error;
                result.Message = $"Запрещено удалять бланки.Бланк №{deleleted_sp_is_forbidden.Number} выдан или списан";
            }
            uow.TrackerEnabled(true);

            return result;
        }
    }
}
