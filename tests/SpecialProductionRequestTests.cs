/*
 * Tests the special production request BLLs with one Setup per test instance. Store seeds requests
 * directly with three blocks of amounts 1 to 3 and statuses an hour apart, the last given being
 * the latest. Copy builds a detached request for edits that carries only the blocks passed to it,
 * and Save, Delete and Load use new units of work so assertions read stored data. The tests cover
 * numbering, block reconciliation on edit, the accepted-status rule, read-only access for the head
 * inspector, statuses, status types and the central-store option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.BLL.SpecialDocument.CreateParam;
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.BLL.SpecialDocument.Tests
{
    public class SpecialProductionRequestTests
    {
        /// <summary>
        /// Add, edit and delete rights on the four request tables used here.
        /// </summary>
        private static readonly List<UserRights> rights = Setup.Rights(
            "SpecialProductionRequestSet", "SpecialProductionRequestBlockSet", "SpecialProductionRequestStatusSet", "SpecialProductionRequestStatusTypeSet");
        /// <summary>
        /// Expected message whenever the central-store region option is off.
        /// </summary>
        private const string OptionOff = "Пользоваться заявками на спецпродукцию можно только при включенной опции \"Централизованное ведение справочника спецпродукции\".";
        /// <summary>
        /// Not readonly because J2 replaces it with a Setup whose central-store option is off.
        /// </summary>
        private Setup s = new Setup();

        /// <summary>
        /// Заявка с тремя блоками и статусами данных типов (последний - самый поздний)
        /// </summary>
        private SpecialProductionRequest Store(Inspector owner, int number, params long[] statusTypes)
        {
            // The date goes back one day per number, so request 3 is dated three days ago.
            var request = new SpecialProductionRequest { Number = number, Date = DateTime.Today.AddDays(-number), Inspector_Id = owner.Id, Inspectorate_Id = owner.Inspectorate_Id };
            // Three blocks of the Setup subtype with amounts 1, 2 and 3.
            for (int i = 1; i <= 3; i++)
                request.SpecialProductionRequestBlocks.Add(new SpecialProductionRequestBlock { Subtype_Id = s.Subtype.Id, Amount = i });
            // Status i is dated i - 10 hours from now, so types 1, 3, 2 get -10, -9 and -8 hours,
            // and type 2 is the latest.
            for (int i = 0; i < statusTypes.Length; i++)
                request.SpecialProductionRequestStatus.Add(new SpecialProductionRequestStatus { SpecialProductionRequestStatusType_Id = statusTypes[i], ChangeDate = DateTime.Now.AddHours(i - 10) });
            return s.Save(request);
        }

        /// <summary>
        /// Builds an untracked request that shares the stored Id, number, date, inspector and
        /// inspectorate but holds only the given blocks and no statuses, so an Edit save has to
        /// reconcile the stored blocks against this list.
        /// </summary>
        private static SpecialProductionRequest Copy(SpecialProductionRequest stored, params SpecialProductionRequestBlock[] blocks)
        {
            var copy = new SpecialProductionRequest { Id = stored.Id, Number = stored.Number, Date = stored.Date, Inspector_Id = stored.Inspector_Id, Inspectorate_Id = stored.Inspectorate_Id };
            foreach (var block in blocks)
            {
                // Each block passed in is changed to point at the stored request.
                block.SpecialProductionRequest_Id = stored.Id;
                copy.SpecialProductionRequestBlocks.Add(block);
            }
            return copy;
        }

        /// <summary>
        /// Id 0 gives a new block and any other Id an existing one; Subtype_Id is left unset.
        /// </summary>
        private static SpecialProductionRequestBlock Block(long id, int amount) => new SpecialProductionRequestBlock { Id = id, Amount = amount };

        /// <summary>
        /// Uses a new unit of work unless one is passed, together with the shared empty query and
        /// an unanswered validation parameter.
        /// </summary>
        private ResultSave Save(SpecialProductionRequest item, ExecuteType type, UnitOfWork uow = null) =>
            new SpecialProductionRequestBLL(rights, uow ?? s.NewUow()).SaveWithPrepareItem(item, type, Setup.Query, new BaseParamValidate());

        private ResultSave Delete(long id) => new SpecialProductionRequestBLL(rights, s.NewUow()).DeleteItem(id, new BaseParamValidate(), Setup.Query);

        /// <summary>
        /// Returns null for a missing Id; the projection loads the request's blocks and statuses in
        /// the same query, so they can be read through its collections.
        /// </summary>
        private SpecialProductionRequest Load(long id) => s.NewUow().SpecialProductionRequestSet
            .Where(x => x.Id == id).Select(x => new { x, x.SpecialProductionRequestBlocks, x.SpecialProductionRequestStatus }).ToList().Select(x => x.x).SingleOrDefault();

        [Fact]
        public void J1_PrepareRequest()
        {
            // With request 5 already stored, the next number is expected to be 6, with today's
            // date and the logged-in inspector.
            Store(s.Inspector, 5, 1);
            SpecialProductionRequest item = new SpecialProductionRequestBLL(rights, s.Uow).CreateItem();
            Assert.Equal(6, item.Number);
            Assert.Equal(DateTime.Today, item.Date.Date);
            Assert.Equal(s.Inspector.Id, item.Inspector_Id);
            Assert.Equal(s.Inspector.Inspectorate_Id, item.Inspectorate_Id);
        }

        [Fact]
        public void J2_SaveNewRequestWithBlocksAndAcceptedStatus()
        {
            var bll = new SpecialProductionRequestBLL(rights, s.Uow);
            SpecialProductionRequest item = bll.CreateItem();
            // A request without blocks is refused.
            Assert.Equal("У заявки должен быть хотя бы один блок с указанной спецпродукцией.", Save(item, ExecuteType.Add).Message);

            item.SpecialProductionRequestBlocks.Add(new SpecialProductionRequestBlock { Subtype_Id = s.Subtype.Id, Amount = 3 });
            // Saved through the BLL on the shared unit of work. The stored request is expected to
            // have one block, a single type 1 status added during the save, and the logged-in
            // inspector.
            ResultSave result = bll.SaveWithPrepareItem(item, ExecuteType.Add, Setup.Query, new BaseParamValidate());
            Assert.True(result.IsSaved, result.Message);

            SpecialProductionRequest stored = Load(((SpecialProductionRequest)result.Item).Id);
            Assert.Equal(3, stored.SpecialProductionRequestBlocks.Single().Amount);
            Assert.Equal(1, stored.SpecialProductionRequestStatus.Single().SpecialProductionRequestStatusType_Id);
            Assert.Equal(s.Inspector.Id, stored.Inspector_Id);

            // A new Setup with the option off refuses the add even though the request has a block.
            s = new Setup(centralStore: false);
            item = new SpecialProductionRequestBLL(rights, s.Uow).CreateItem();
            item.SpecialProductionRequestBlocks.Add(new SpecialProductionRequestBlock { Amount = 1 });
            Assert.Equal(OptionOff, Save(item, ExecuteType.Add).Message);
        }

        [Fact]
        public void J3_EditRequestReconcilesBlocks()
        {
            SpecialProductionRequest stored = Store(s.Inspector, 1, 1);
            long[] ids = stored.SpecialProductionRequestBlocks.Select(x => x.Id).ToArray();

            // Keeps the first block with amount 10, drops the second, keeps the third with amount
            // 3 and adds a new block with 4. The stored request is expected to end with these
            // three blocks, the new one without a subtype.
            ResultSave result = Save(Copy(stored, Block(ids[0], 10), Block(ids[2], 3), Block(0, 4)), ExecuteType.Edit);
            Assert.True(result.IsSaved, result.Message);
            Assert.Equal(new[] { (ids[0], 10), (ids[2], 3) }, Load(stored.Id).SpecialProductionRequestBlocks.Where(x => ids.Contains(x.Id)).Select(x => (x.Id, x.Amount)).OrderBy(x => x.Id));
            Assert.Equal(3, Load(stored.Id).SpecialProductionRequestBlocks.Count);
            Assert.Contains(Load(stored.Id).SpecialProductionRequestBlocks, x => x.Amount == 4 && x.Subtype_Id == null);

            // An edit with no blocks is refused and leaves all three stored blocks in place.
            Assert.Equal("У заявки должен быть хотя бы один блок с указанной спецпродукцией.", Save(Copy(stored), ExecuteType.Edit).Message);
            Assert.Equal(3, Load(stored.Id).SpecialProductionRequestBlocks.Count);
        }

        [Fact]
        public void J3_ValidateItemBranches()
        {
            // A request stored with no statuses gets the missing-status message.
            SpecialProductionRequest noStatus = Store(s.Inspector, 1);
            Assert.Equal("У заяки отсутсвует статус.", Save(Copy(noStatus, Block(0, 1)), ExecuteType.Edit).Message);

            // Statuses 1, 3, 2 make type 2 the latest, so the edit is refused by the status rule.
            SpecialProductionRequest completed = Store(s.Inspector, 2, 1, 3, 2);
            Assert.Equal("Заперещено редактировать/удалять заявку со статусом отличным от статуса \"Принято\".", Save(Copy(completed, Block(0, 1)), ExecuteType.Edit).Message);

            // The option row is changed through the tracked entity; with the option off, even a
            // request whose latest status is 1 gets the option message.
            s.Uow.RegionOptionSet.Single().Value = false;
            s.Uow.SaveChanges();
            SpecialProductionRequest accepted = Store(s.Inspector, 3, 3, 1);
            Assert.Equal(OptionOff, Save(Copy(accepted, Block(0, 1)), ExecuteType.Edit).Message);
        }

        [Fact]
        public void J4_DeleteRequestOnlyWhileAccepted()
        {
            // accepted ends with status 1 and completed with status 3, by the dates Store assigns.
            SpecialProductionRequest accepted = Store(s.Inspector, 1, 3, 1);
            SpecialProductionRequest completed = Store(s.Inspector, 2, 1, 3);

            Assert.Equal("Заперещено редактировать/удалять заявку со статусом отличным от статуса \"Принято\".", Delete(completed.Id).Message);
            // Deleting the accepted request also removes its blocks, while the refused completed
            // request stays stored.
            Assert.True(Delete(accepted.Id).IsSaved);
            Assert.Null(Load(accepted.Id));
            Assert.Empty(s.NewUow().SpecialProductionRequestBlockSet.Where(x => x.SpecialProductionRequest_Id == accepted.Id));
            Assert.NotNull(Load(completed.Id));
        }

        [Fact]
        public void J5_ListRequestsAndHeadOfficeIsReadOnly()
        {
            Store(s.Inspector, 1, 1);
            Store(s.Inspector, 3, 1);
            Store(s.OtherInspector, 2, 1);

            // The district inspector sees only its own requests, 3 and 1, in that order.
            Assert.Equal(new[] { 3, 1 }, new SpecialProductionRequestBLL(rights, s.Uow).GetAll(new BaseQueryParam()).Select(x => x.Number));

            // As head inspector all three requests are listed. Add, edit and delete each return
            // the unavailable-operation message and leave the stored request unchanged.
            Setup.LogIn(s.HeadInspector);
            Assert.Equal(new[] { 3, 2, 1 }, new SpecialProductionRequestBLL(rights, s.Uow).GetAll(new BaseQueryParam()).Select(x => x.Number));
            SpecialProductionRequest stored = Load(1);
            Assert.Equal("Операция недоступна.", Save(Copy(stored, Block(0, 1)), ExecuteType.Add).Message);
            Assert.Equal("Операция недоступна.", Save(Copy(stored, Block(0, 1)), ExecuteType.Edit).Message);
            Assert.Equal("Операция недоступна.", Delete(stored.Id).Message);
            Assert.NotNull(Load(stored.Id));

            s.Uow.RegionOptionSet.Single().Value = false;
            s.Uow.SaveChanges();
            // With the option off, listing throws an Exception that carries the option message.
            Assert.Equal(OptionOff, Assert.Throws<Exception>(() => new SpecialProductionRequestBLL(rights, s.Uow).GetAll(new BaseQueryParam())).Message);
        }

        [Fact]
        public void J6_RequestOfReceiptWaybill()
        {
            // The waybill is saved with only its number and inspectorate set.
            var waybill = s.Save(new InspectorateReceiptInvoiceWaybill { Number = "1", Inspectorate_Id = s.Inspector.Inspectorate_Id });
            SpecialProductionRequest stored = Store(s.Inspector, 1, 1, 2);
            // Linked through the tracked request and then saved.
            stored.InspectorateReceiptInvoiceWaybill_Id = waybill.Id;
            s.Uow.SaveChanges();

            var bll = new SpecialProductionRequestBLL(rights, s.NewUow());
            // The request is found by its waybill. Removing the reference clears the link and
            // leaves only the type 1 status, both checked on the same object the BLL returned.
            SpecialProductionRequest request = bll.GetByInspectorateReceiptWayBillId(waybill.Id);
            Assert.Equal(stored.Id, request.Id);
            Assert.True(bll.DeleteInspectorateReceiptInvoiceWaybillReference(waybill.Id).IsSaved);
            Assert.Null(request.InspectorateReceiptInvoiceWaybill_Id);
            Assert.Equal(1, request.SpecialProductionRequestStatus.Single().SpecialProductionRequestStatusType_Id);
        }

        [Fact]
        public void J7_RequestBlocks()
        {
            SpecialProductionRequest own = Store(s.Inspector, 1, 1);
            SpecialProductionRequest other = Store(s.OtherInspector, 2, 1);
            var bll = new SpecialProductionRequestBlockBLL(rights, s.NewUow());

            // The create parameter is given own.Id, and the new block is expected to belong to
            // that request with amount 1. A base CreateParam makes CreateItem throw.
            SpecialProductionRequestBlock block = bll.CreateItem(new SpecialProductionRequestBlockCreateParam { SpecialProductionRequestBlock_Id = own.Id });
            Assert.Equal((1, own.Id), (block.Amount, block.SpecialProductionRequest_Id));
            Assert.Equal("Параметры не являются SpecialProductionRequestBlockCreateParam.", Assert.Throws<Exception>(() => bll.CreateItem(new Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface.CreateParam())).Message);

            // The list holds all six blocks, three from each inspectorate's request.
            Assert.Equal(6, bll.GetAll(new BaseQueryParam()).Count);
            SpecialProductionRequestBlock foreign = other.SpecialProductionRequestBlocks.First();
            // Editing a block of the other inspectorate's request is refused for lack of rights.
            Assert.Equal("Отсутствуют права на запись \"Блок заявки на спецпродукцию\".",
                bll.SaveWithPrepareItem(new SpecialProductionRequestBlock { Id = foreign.Id, SpecialProductionRequest_Id = other.Id, Amount = 9 }, ExecuteType.Edit, Setup.Query, new BaseParamValidate()).Message);

            s.Uow.RegionOptionSet.Single().Value = false;
            s.Uow.SaveChanges();
            // With the option off, listing blocks throws.
            Assert.Throws<Exception>(() => new SpecialProductionRequestBlockBLL(rights, s.NewUow()).GetAll(new BaseQueryParam()));
        }

        [Fact]
        public void J8_RequestStatuses()
        {
            SpecialProductionRequest request = Store(s.Inspector, 1, 1);
            var bll = new SpecialProductionRequestStatusBLL(rights, s.Uow);
            var status = new SpecialProductionRequestStatus { SpecialProductionRequest_Id = request.Id, SpecialProductionRequestStatusType_Id = 3 };
            // A district inspector may add only the status named in the message, so type 3 is
            // refused.
            Assert.Equal("Райнный инспектор может добавлять только статус \"Принято\".", bll.SaveWithPrepareItem(status, ExecuteType.Add, Setup.Query, new BaseParamValidate()).Message);

            Setup.LogIn(s.HeadInspector);
            // As head inspector the same status is saved with a ChangeDate within a minute of now,
            // and the request then lists types 1 and 3 in date order.
            ResultSave result = new SpecialProductionRequestStatusBLL(rights, s.NewUow()).SaveWithPrepareItem(status, ExecuteType.Add, Setup.Query, new BaseParamValidate());
            Assert.True(result.IsSaved, result.Message);
            Assert.True((DateTime.Now - ((SpecialProductionRequestStatus)result.Item).ChangeDate).TotalMinutes < 1);
            Assert.Equal(new long?[] { 1, 3 }, bll.GetBySpecialProductionRequest(request.Id).OrderBy(x => x.ChangeDate).Select(x => x.SpecialProductionRequestStatusType_Id));
        }

        [Fact]
        public void J9_StatusChangeCheck()
        {
            SpecialProductionRequest completed = Store(s.Inspector, 1, 1, 3);
            SpecialProductionRequest accepted = Store(s.Inspector, 2, 1);
            var bll = new SpecialProductionRequestStatusChangeBLL(rights, s.Uow);
            // Type 4 is loaded from the store, which J10 shows holds four types before any are
            // added.
            var delete = new SpecialProductionRequestStatus { SpecialProductionRequestStatusType = s.Uow.SpecialProductionRequestStatusTypeSet.Find(4L) };

            // Against a request whose latest status is 3 the check fails with the cannot-delete
            // message. Against one whose latest status is 1 it passes, and a parameter of the
            // wrong type is rejected.
            Assert.Equal("Нельзя удалить заявку со статусом \"Выполнено\"!",
                bll.IsValidate(delete, new SpecialProductionRequestStatusChangeParamValidate { SpecialProductionRequestId = completed.Id }).Message);
            Assert.True(bll.IsValidate(delete, new SpecialProductionRequestStatusChangeParamValidate { SpecialProductionRequestId = accepted.Id }).IsValidate);
            Assert.Equal("Некорректный тип параметра в SpecialProductionRequestStatusChangeBLL!", bll.IsValidate(delete, new BaseParamValidate()).Message);
        }

        [Fact]
        public void J10_StatusTypes()
        {
            var bll = new SpecialProductionRequestStatusTypeBLL(rights, s.Uow);
            // A new type is added and read back through another unit of work, raising the count to
            // five.
            ResultSave result = bll.SaveWithPrepareItem(new SpecialProductionRequestStatusType { Name = "Отклонено" }, ExecuteType.Add, Setup.Query, new BaseParamValidate());
            Assert.True(result.IsSaved, result.Message);
            long id = ((SpecialProductionRequestStatusType)result.Item).Id;
            Assert.Equal("Отклонено", s.NewUow().SpecialProductionRequestStatusTypeSet.Find(id).Name);
            Assert.Equal(5, s.NewUow().SpecialProductionRequestStatusTypeSet.Count());

            // Deleting through a new BLL and unit of work removes the row.
            Assert.True(new SpecialProductionRequestStatusTypeBLL(rights, s.NewUow()).DeleteItem(id, new BaseParamValidate(), Setup.Query).IsSaved);
            Assert.Null(s.NewUow().SpecialProductionRequestStatusTypeSet.Find(id));
        }
    }
}
