/*
 * Tests the inspectorate waybill, its issue blocks and the issue-block checks against one
 * scenario: region stock block АА 1..20, and waybill № 15 dated yesterday whose block holds forms
 * 1..5, moved to state 2. The waybill also has a region waybill and a request with statuses 1 then
 * 2. Delete sends DeleteItem pre-answered questions, and InState reads each form's latest state
 * through a new unit of work. The tests cover block rights, the question-driven delete, waybill
 * queries, and how IssueSpecialDocumentBlockBLL validates, claims and releases ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Data.Types;
using Xunit;

namespace IS.DaldeNia.BLL.SpecialDocument.Tests
{
    /// <summary>
    /// Склад региона: блок АА 1..20; накладная района № 15 с блоком выдачи 1..5 (бланки в состоянии 2),
    /// ее накладная региона и заявка на нее со статусами 1 и 2.
    /// </summary>
    public class InspectorateWaybillTests
    {
        /// <summary>
        /// Add, edit and delete rights on five tables, shared by every test; J19 shows these rights
        /// still do not allow changing blocks of another inspectorate's waybill.
        /// </summary>
        private static readonly List<UserRights> rights = Setup.Rights("InspectorateReceiptInvoiceWaybillSet", "InspectorateSpecialDocumentBlockSet",
            "RegionReceiptInvoiceWaybillSet", "SpecialProductionRequestSet", "SpecialProductionRequestStatusSet");
        /// <summary>
        /// Each test instance gets a new Setup and with it a new store name, so no test sees
        /// another test's data.
        /// </summary>
        private readonly Setup s = new Setup();
        private readonly SpecialDocumentBlock stock;
        private readonly InspectorateReceiptInvoiceWaybill waybill;
        private readonly SpecialProductionRequest request;

        public InspectorateWaybillTests()
        {
            // The stock block is created first because the waybill's issue block refers to it.
            stock = s.Stock("АА", 1, 20);
            waybill = Waybill(s.Inspector, "15", -1, stock, 1, 5);
            // The region waybill is attached to the waybill, which is already saved and still
            // tracked. The SaveChanges inside SetState on the next line stores it together with
            // the state changes.
            waybill.RegionReceiptInvoiceWaybill = new RegionReceiptInvoiceWaybill();
            // Forms 1..5 match the waybill's block range, so only these forms are in state 2 at
            // the start of each test.
            s.SetState(stock, 2, s.Inspector, 1, 2, 3, 4, 5);
            // waybill.Id is already filled here because Waybill saved the waybill before returning
            // it.
            request = new SpecialProductionRequest { Number = 1, Inspector_Id = s.Inspector.Id, Inspectorate_Id = s.Inspector.Inspectorate_Id, InspectorateReceiptInvoiceWaybill_Id = waybill.Id };
            // The status dates differ by a day, so type 2 is the latest; after the full delete in
            // J20 only the type 1 status is expected to remain.
            request.SpecialProductionRequestStatus.Add(new SpecialProductionRequestStatus { SpecialProductionRequestStatusType_Id = 1, ChangeDate = DateTime.Now.AddDays(-2) });
            request.SpecialProductionRequestStatus.Add(new SpecialProductionRequestStatus { SpecialProductionRequestStatusType_Id = 2, ChangeDate = DateTime.Now.AddDays(-1) });
            s.Save(request);
        }

        /// <summary>
        /// Saves a waybill with one issue block start..end taken from the given stock block. days
        /// shifts the document date from today, so -1 gives yesterday, the date J23 expects in its
        /// duplicate-block question. Form states are not touched.
        /// </summary>
        private InspectorateReceiptInvoiceWaybill Waybill(Inspector inspector, string number, int days, SpecialDocumentBlock block, int start, int end)
        {
            var item = new InspectorateReceiptInvoiceWaybill { Number = number, DocumentDate = DateTime.Today.AddDays(days), Inspectorate_Id = inspector.Inspectorate_Id, Inspector = inspector };
            item.InspectorateSpecialDocumentBlock.Add(new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = block, StartNumber = start, EndNumber = end });
            return s.Save(item);
        }

        /// <summary>
        /// Deletes waybill 15 with a SpecialProductionRequestParamValidate of the given type
        /// holding one question per (id, answer) pair. Each call goes through a new unit of work,
        /// so every attempt starts from saved data. With no pairs the parameter carries no answers,
        /// which J20 uses to collect the questions.
        /// </summary>
        private ResultSave Delete(ReceiptInvoiceWayBillType type, params (int id, bool answer)[] answers)
        {
            var param = new SpecialProductionRequestParamValidate { Type = type };
            param.Questions.AddRange(answers.Select(x => new QuestionMessage(x.id, string.Empty) { QuestionResult = x.answer }));
            return new InspectorateReceiptInvoiceWayBillBLL(rights, s.NewUow()).DeleteItem(waybill.Id, param, Setup.Query);
        }

        /// <summary>
        /// Номера бланков блока склада в текущем состоянии данного типа (по сохраненным данным)
        /// </summary>
        private string InState(long stateType) => string.Join(",", s.NewUow().SpecialDocumentBlockSet.Where(x => x.Id == stock.Id)
            .SelectMany(x => x.SpecialDocument).Select(x => new { x.Number, State = x.SpecialDocumentState.OrderByDescending(e => e.ChangeDate).First().SpecialDocumentStateType_Id })
            .ToList().Where(x => x.State == stateType).Select(x => x.Number).OrderBy(x => x));

        [Fact]
        public void J19_InspectorateBlocks()
        {
            // The foreign waybill is saved directly through Setup, so it exists although the
            // logged-in inspector belongs to another inspectorate; its block is 18..20 of the same
            // stock.
            InspectorateReceiptInvoiceWaybill foreign = Waybill(s.OtherInspector, "7", -1, stock, 18, 20);
            var bll = new InspectorateSpecialDocumentBlockBLL(rights, s.NewUow());
            // Every add uses the same range 6..8; only the target waybill differs between the
            // refused call and the accepted one.
            Func<long, ResultSave> add = waybill_Id => bll.SaveWithPrepareItem(new InspectorateSpecialDocumentBlock
                { SpecialDocumentBlock_Id = stock.Id, StartNumber = 6, EndNumber = 8, InspectorateReceiptInvoiceWaybill_Id = waybill_Id }, ExecuteType.Add, Setup.Query, new BaseParamValidate());

            // Both adding a block to the other inspectorate's waybill and deleting its block are
            // expected to fail with the no-rights message for this table.
            Assert.Equal("Отсутствуют права на запись \"Блок выдачи специальных бланков инспекции\".", add(foreign.Id).Message);
            Assert.Equal("Отсутствуют права на запись \"Блок выдачи специальных бланков инспекции\".",
                bll.DeleteItem(foreign.InspectorateSpecialDocumentBlock.First().Id, new BaseParamValidate(), Setup.Query).Message);
            ResultSave saved = add(waybill.Id);
            Assert.True(saved.IsSaved, saved.Message);
            long id = ((InspectorateSpecialDocumentBlock)saved.Item).Id;
            // Read back through a new unit of work to confirm that the saved block points at
            // waybill 15.
            Assert.Equal(waybill.Id, s.NewUow().InspectorateSpecialDocumentBlockSet.Find(id).InspectorateReceiptInvoiceWaybill_Id);
            // The foreign waybill still holds only its own 18..20 block, so the refused add
            // attached nothing to it.
            Assert.Single(s.NewUow().InspectorateSpecialDocumentBlockSet.Where(x => x.InspectorateReceiptInvoiceWaybill_Id == foreign.Id));
            // The delete runs through a new BLL and unit of work, so it starts from the saved row
            // rather than from the entity tracked by bll.
            Assert.True(new InspectorateSpecialDocumentBlockBLL(rights, s.NewUow()).DeleteItem(id, new BaseParamValidate(), Setup.Query).IsSaved);
            Assert.Null(s.NewUow().InspectorateSpecialDocumentBlockSet.Find(id));
        }

        [Fact]
        public void J20_DeleteWaybillAsksThenDeletesItsBlocksAndRegionWaybill()
        {
            // Without answers, the delete is expected to stop with informational questions 1 and
            // 2, and the text of question 2 names request number 1.
            ResultSave asked = Delete(ReceiptInvoiceWayBillType.SpecialProductionList);
            Assert.Equal(new[] { 1, 2 }, asked.Questions.Select(x => x.Id));
            Assert.Equal((false, MessageType.Information), (asked.IsSaved, asked.MessageType));
            Assert.Contains("№ \"1\"", asked.Questions[1].Text);

            // Declining either of the two questions refuses the delete with an empty message and
            // the Error type.
            foreach (var answers in new[] { new[] { (1, false), (2, true) }, new[] { (1, true), (2, false) } })
            {
                ResultSave declined = Delete(ReceiptInvoiceWayBillType.SpecialProductionList, answers);
                Assert.Equal((false, string.Empty, MessageType.Error), (declined.IsSaved, declined.Message, declined.MessageType));
            }

            // A plain BaseParamValidate instead of the request parameter type is rejected as
            // invalid validation parameters, and the waybill still exists after every refusal.
            Assert.Equal("Некорректно введены параметры валидации.",
                new InspectorateReceiptInvoiceWayBillBLL(rights, s.NewUow()).DeleteItem(waybill.Id, new BaseParamValidate(), Setup.Query).Message);
            Assert.NotNull(s.NewUow().InspectorateReceiptInvoiceWaybillSet.Find(waybill.Id));

            // Only when both questions are answered yes is the waybill deleted.
            ResultSave deleted = Delete(ReceiptInvoiceWayBillType.SpecialProductionList, (1, true), (2, true));
            Assert.True(deleted.IsSaved, deleted.Message);
            UnitOfWork uow = s.NewUow();
            Assert.Null(uow.InspectorateReceiptInvoiceWaybillSet.Find(waybill.Id));
            // The full delete also removes every issue block and the region waybill. The request
            // is kept with its link cleared, and its latest status 2 is dropped so that only
            // status 1 remains.
            Assert.Empty(uow.InspectorateSpecialDocumentBlockSet);
            Assert.Empty(uow.RegionReceiptInvoiceWaybillSet);
            Assert.Null(uow.SpecialProductionRequestSet.Find(request.Id).InspectorateReceiptInvoiceWaybill_Id);
            Assert.Equal(1, uow.SpecialProductionRequestStatusSet.Single().SpecialProductionRequestStatusType_Id);
        }

        [Fact]
        public void J20_PlainWaybillKeepsItsBlocksAndBusyFormsStopTheDelete()
        {
            // Form 2 gets a newer state 3. The delete is then expected to fail with the
            // busy-blocks message and a single question with Id 0, even though questions 1 and 2
            // were answered yes.
            s.SetState(stock, 3, s.Inspector, 2);
            ResultSave busy = Delete(ReceiptInvoiceWayBillType.SpecialProductionList, (1, true), (2, true));
            Assert.Equal("Невозможно удалить, т. к. блоки из этой накладной выданы в инспекции!", busy.Message);
            Assert.Equal(0, busy.Questions.Single().Id);
            // Answering question 0 with no returns a result without questions.
            Assert.Null(Delete(ReceiptInvoiceWayBillType.SpecialProductionList, (0, false)).Questions);

            // A newer state 1 frees form 2 again. A Default-type delete then succeeds, removing
            // the waybill but leaving its issue block and the region waybill in place.
            s.SetState(stock, 1, s.Inspector, 2);
            Assert.True(Delete(ReceiptInvoiceWayBillType.Default, (1, true), (2, true)).IsSaved);
            UnitOfWork uow = s.NewUow();
            Assert.Null(uow.InspectorateReceiptInvoiceWaybillSet.Find(waybill.Id));
            Assert.Single(uow.InspectorateSpecialDocumentBlockSet);
            Assert.Single(uow.RegionReceiptInvoiceWaybillSet);
        }

        [Fact]
        public void J21_WaybillQueries()
        {
            // Forms 2 and 4 get states 3 and 4. The busy list is expected to name both forms, one
            // line each with subtype name, serie and number.
            s.SetState(stock, 3, s.Inspector, 2);
            s.SetState(stock, 4, s.Inspector, 4);
            var bll = new InspectorateReceiptInvoiceWayBillBLL(rights, s.NewUow());
            Assert.Equal($"Тип: ГРЗ, Серия: АА, №: 2{Environment.NewLine}Тип: ГРЗ, Серия: АА, №: 4{Environment.NewLine}", bll.GetSpecialDocumentBusyList(waybill.Id));
            // Expected to equal the region waybill id the waybill has held since the constructor
            // saved it.
            Assert.Equal(waybill.RegionReceiptInvoiceWaybill_Id, bll.GetRegionWayBillId(waybill.Id));

            long block_Id = waybill.InspectorateSpecialDocumentBlock.First().Id;
            // With the block id given, a newer waybill issuing from stock ББ leaves the answer
            // true, while a newer one issuing 6..7 from the same stock АА turns it false.
            Assert.True(bll.IsLastInspectorateReceiptInvoiceWayBill(waybill.Id, block_Id));
            InspectorateReceiptInvoiceWaybill later = Waybill(s.Inspector, "16", 0, s.Stock("ББ", 1, 5), 1, 5);
            Assert.True(bll.IsLastInspectorateReceiptInvoiceWayBill(waybill.Id, block_Id));
            // With no block id, the newer waybill 16 on the other stock is already enough to make
            // waybill 15 not the last.
            Assert.False(bll.IsLastInspectorateReceiptInvoiceWayBill(waybill.Id, null));
            InspectorateReceiptInvoiceWaybill last = Waybill(s.Inspector, "17", 0, stock, 6, 7);
            Assert.False(bll.IsLastInspectorateReceiptInvoiceWayBill(waybill.Id, block_Id));
            // Waybill 17 shares today's date with waybill 16 but was saved after it, and with no
            // block id it is reported as the last.
            Assert.True(bll.IsLastInspectorateReceiptInvoiceWayBill(last.Id, null));
        }

        [Fact]
        public void J22_BlocksInStockToIssue()
        {
            var bll = new IssueSpecialDocumentBlockBLL(rights, s.NewUow());
            // Only the range 6..20 is expected, because the constructor moved forms 1..5 of АА out
            // of state 1. The head inspectorate is passed because it owns the stock block.
            Assert.Equal("АА6-20", string.Join(",", bll.GetBlockForIssueInInpectorate(s.Subtype.Id, s.HeadInspector.Inspectorate_Id, null).Select(x => $"{x.Serie}{x.StartNumber}-{x.EndNumber}")));
        }

        [Fact]
        public void J23_CheckBlockToIssue()
        {
            // This BLL works on the shared Setup unit of work, so in the later tests its changes
            // reach the store only when s.Uow.SaveChanges is called.
            var bll = new IssueSpecialDocumentBlockBLL(rights, s.Uow);
            // Checks accumulate: an empty block yields both the no-stock message and the
            // missing-numbers message, joined by a new line.
            Assert.Equal("Бланки спецпродукции данного типа на складе отсутствуют!" + Environment.NewLine + "Не заполнен начальный и/или конечный номер бланка!",
                bll.IsValidate(new InspectorateSpecialDocumentBlock(), null).Message);
            // For 0..21 on stock 1..20, three messages are expected in this order: zero number,
            // start below the block's first form 1, end above its last form 20.
            Assert.Equal(new[] { "Номер бланка не может быть равен 0!", "В блоке номер начального бланка 1! Начальный номер не может быть меньше!", "В блоке номер конечного бланка 20! Конечный номер не может быть больше!" },
                bll.IsValidate(new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = 0, EndNumber = 21 }, null).Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // A start number above the end number gives the single range error.
            Assert.Equal("Ошибка начального или конечного номера бланков спецпродукции",
                bll.IsValidate(new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = 8, EndNumber = 7 }, null).Message);

            // The range 5..9 overlaps form 5 of waybill 15's block 1..5. With the same waybill id
            // the check still validates but raises question 1.
            var item = new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = 5, EndNumber = 9, InspectorateReceiptInvoiceWaybill_Id = waybill.Id };
            var param = new IssueSpecialDocumentBlockParamValidate { ReceiptInvoiceWaybill = waybill };
            ValidateResult same = bll.IsExistOtherReceiptInvoiceWaybill(item, param);
            Assert.Equal((true, 1), (same.IsValidate, same.Questions.Single().Id));
            // Waybill id 0 marks a block not yet in a waybill, which raises question 2 instead,
            // naming waybill 15 and its date in dd:MM:yyyy form.
            item.InspectorateReceiptInvoiceWaybill_Id = 0;
            ValidateResult other = bll.IsExistOtherReceiptInvoiceWaybill(item, param);
            Assert.Equal((true, 2), (other.IsValidate, other.Questions.Single().Id));
            Assert.StartsWith($"Данный блок уже есть в другой накладной (Накладная № 15 от {DateTime.Today.AddDays(-1):dd:MM:yyyy}).", other.Questions[0].Text);

            var answered = new BaseParamValidateFromParamQueryHTTP();
            answered.Questions.Add(new QuestionMessage(2, string.Empty) { QuestionResult = true });
            // Even with question 2 answered yes, one question is still returned.
            Assert.Single(bll.IsExistOtherReceiptInvoiceWaybill(item, param, answered).Questions);
            // The range 6..9 overlaps no issued form, so no questions are returned.
            Assert.Null(bll.IsExistOtherReceiptInvoiceWaybill(new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = 6, EndNumber = 9 }, param).Questions);
        }

        [Fact]
        public void J24_IssueNewRange()
        {
            var bll = new IssueSpecialDocumentBlockBLL(rights, s.Uow);
            // InsertNew claims a fresh range for the target waybill.
            var insert = new IssueSpecialDocumentBlockParamValidate { ExecuteType = ExecuteType.InsertNew, ReceiptInvoiceWaybill = waybill };
            Func<int, int, InspectorateReceiptInvoiceWaybill, ValidateResult> issue = (start, end, target) => bll.IsPossibleEdit(
                new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = start, EndNumber = end, InspectorateReceiptInvoiceWaybill = target }, insert);

            // The range 4..7 overlaps forms 4 and 5, which are already in state 2, and the message
            // names exactly 4 to 5.
            Assert.Equal("Бланки из диапазона с 4 до 5 уже выданы,списаны или испорчены!", issue(4, 7, waybill).Message);
            // Form 9 gets a state 5, and a waybill without blocks is saved as the target for the
            // next check.
            s.SetState(stock, 5, s.HeadInspector, 9);
            InspectorateReceiptInvoiceWaybill empty = s.Save(new InspectorateReceiptInvoiceWaybill { Number = "16", Inspectorate_Id = s.Inspector.Inspectorate_Id, Inspector = s.Inspector });
            // For 3..10 the message spans 3 to 9, the lowest and highest of the unavailable forms
            // 3, 4, 5 and 9, although forms 6..8 are free.
            Assert.Equal("Бланки из диапазона с 3 до 9  уже выданы,списаны или испорчены!", issue(3, 10, empty).Message);
            // The refused checks changed no form states.
            Assert.Equal("1,2,3,4,5", InState(2));

            // A free range validates, and the claimed forms show state 2 only after the shared
            // unit of work is saved.
            Assert.True(issue(6, 8, waybill).IsValidate);
            s.Uow.SaveChanges();
            Assert.Equal("1,2,3,4,5,6,7,8", InState(2));
        }

        [Fact]
        public void J24_EditRangeReleasesAndClaimsForms()
        {
            var bll = new IssueSpecialDocumentBlockBLL(rights, s.Uow);
            // The waybill's only block is tracked by the shared unit of work and is changed in
            // place.
            InspectorateSpecialDocumentBlock block = waybill.InspectorateSpecialDocumentBlock.Single();
            // OldBlockState must be copied from the block before start and end are overwritten,
            // because block is the same object that is then validated and saved.
            Func<int, int, ValidateResult> move = (start, end) =>
            {
                var param = new IssueSpecialDocumentBlockParamValidate { ExecuteType = ExecuteType.Edit, ReceiptInvoiceWaybill = waybill,
                    OldBlockState = new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = block.StartNumber, EndNumber = block.EndNumber } };
                block.StartNumber = start;
                block.EndNumber = end;
                ValidateResult result = bll.IsPossibleEdit(block, param);
                s.Uow.SaveChanges();
                return result;
            };

            // Each move releases the forms that leave the range and claims those that enter it:
            // 1..5 to 3..7 leaves 3..7 in state 2, then 2..6, then the disjoint 10..12.
            Assert.True(move(3, 7).IsValidate);
            Assert.Equal("3,4,5,6,7", InState(2));
            Assert.True(move(2, 6).IsValidate);
            Assert.Equal("2,3,4,5,6", InState(2));
            Assert.True(move(10, 12).IsValidate);
            Assert.Equal("10,11,12", InState(2));
            // Every released form, 1..9, is back in state 1 alongside the never-issued forms
            // 13..20.
            Assert.Equal("1,2,3,4,5,6,7,8,9,13,14,15,16,17,18,19,20", InState(1));

            // Form 10 gets a newer state 3. Moving to 11..14 would drop it from the range, so the
            // move is refused with a message naming form 10, and 11 and 12 remain the only forms
            // in state 2.
            s.SetState(stock, 3, s.Inspector, 10);
            Assert.Equal("Запрещено удалять бланки.Бланк №10 выдан или списан", move(11, 14).Message);
            Assert.Equal("11,12", InState(2));

            // Moving the block to stock ББ, with the old state 11..12 on АА, releases every АА
            // form and claims forms 11 and 12 of ББ.
            SpecialDocumentBlock other = s.Stock("ББ", 1, 20);
            var serie = new IssueSpecialDocumentBlockParamValidate { ExecuteType = ExecuteType.Edit, ReceiptInvoiceWaybill = waybill,
                OldBlockState = new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = 11, EndNumber = 12 } };
            block.SpecialDocumentBlock = other;
            block.EndNumber = 12;
            Assert.True(bll.IsPossibleEdit(block, serie).IsValidate);
            s.Uow.SaveChanges();
            Assert.Equal("", InState(2));
            // Read from the tracked ББ block, whose forms carry the states added through the
            // shared unit of work.
            Assert.Equal(new[] { 11, 12 }, other.SpecialDocument.Where(x => x.CurrentState.SpecialDocumentStateType_Id == 2).Select(x => x.Number).OrderBy(x => x));
        }

        [Fact]
        public void J25_AddBlockToWaybill()
        {
            var item = new InspectorateSpecialDocumentBlock { SpecialDocumentBlock = stock, StartNumber = 6, EndNumber = 8 };
            // The new block 6..8 joins waybill 15's existing 1..5 block, so the waybill has two
            // blocks after saving.
            new IssueSpecialDocumentBlockBLL(rights, s.Uow).AddSpecialDocumentBlock(item, new IssueSpecialDocumentBlockParamValidate { ReceiptInvoiceWaybill = waybill });
            s.Uow.SaveChanges();
            Assert.Equal(2, s.NewUow().InspectorateSpecialDocumentBlockSet.Count(x => x.InspectorateReceiptInvoiceWaybill_Id == waybill.Id));
        }
    }
}
