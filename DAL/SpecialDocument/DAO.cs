/*
 * Data-access classes for special blank documents, their blocks, states and state types,
 * inspectorate issue blocks and receipt waybills, production requests and surrendered GRZ, each
 * built on AbstractDAO over a shared UnitOfWorkBase. Each DAO's Query property fixes which
 * navigations are loaded, and the custom methods filter that query. Several DAOs create a
 * SpecialDocumentDAO on the same unit of work to reuse its state-based filtering, so their results
 * come from that same context. The state lookups depend on the type Ids seeded in UnitOfWork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common.DAL.SpecialDocument.Interface;
using Microsoft.EntityFrameworkCore;
using Document = IS.DaldeNia.Platform.Core.Data.SpecialDocument;

namespace IS.DaldeNia.DAL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestDAO
    {
        /// <summary>
        /// Следующий номер заявки: наибольший номер + 1
        /// </summary>
        int GetNewNumber();
        SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id);
    }

    public interface ISpecialProductionRequestStatusDAO
    {
        List<SpecialProductionRequestStatus> GetBySpecialProductionRequest(long specialProductionRequest_Id);
        SpecialProductionRequestStatus GetLastStatusByRequestId(long specialProductionRequest_Id);
    }

    public interface ISurrenderedGrzDAO
    {
        /// <summary>
        /// Есть ли в реестре другой ГРЗ с той же серией и номером
        /// </summary>
        bool ContainsSameSerieNumber(SurrenderedGrz item);
        List<SurrenderedGrz> GetByWriteOffAct(long writeOffAct_Id);
    }

    public interface IInspectorateReceiptInvoiceWayBillDAO
    {
        long GetRegionWayBillId(long inspectorateWayBill_Id);

        /// <summary>
        /// Нет ли у подразделения более поздней накладной с тем же блоком склада (с любым блоком, если блок не задан)
        /// </summary>
        bool IsLastInspectorateReceiptInvoiceWayBill(long id, long? inspSpecialDocumentBlock_Id);

        /// <summary>
        /// Выданные и списанные бланки из диапазонов блоков накладной
        /// </summary>
        List<Document> GetBusyList(long id);
    }
}

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public interface IInspectorateSpecialDocumentBlockDAO : IAbstractGetIdDAO<InspectorateSpecialDocumentBlock>
    {
        /// <summary>
        /// Накладная, в которой другой блок выдачи того же блока склада пересекается с диапазоном start..end
        /// </summary>
        InspectorateReceiptInvoiceWaybill GetOtherReceiptInvoiceWaybill(int start, int end, long specialDocumentBlock_Id, long id);
    }

    public class SpecialProductionRequestDAO : AbstractDAO<SpecialProductionRequest>, ISpecialProductionRequestDAO
    {
        public SpecialProductionRequestDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        /// <summary>
        /// Loads blocks and statuses with each request, so callers of
        /// GetByInspectorateReceiptWayBillId get both collections filled.
        /// </summary>
        protected override IQueryable<SpecialProductionRequest> Query =>
            uow.Set<SpecialProductionRequest>().Include(x => x.SpecialProductionRequestBlocks).Include(x => x.SpecialProductionRequestStatus);

        public int GetNewNumber()
        {
            // The cast to int? makes Max return null instead of throwing on an empty table, so the
            // first request gets 1; with a highest number of 41 the result is 42. It reads the
            // whole table, not one inspectorate's requests.
            return (uow.Set<SpecialProductionRequest>().Max(x => (int?)x.Number) ?? 0) + 1;
        }

        public SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id)
        {
            // Returns the first matching request or null; when several requests share one waybill,
            // no ordering decides which comes first.
            return Query.FirstOrDefault(x => x.InspectorateReceiptInvoiceWaybill_Id == inspectorateReceiptWayBill_Id);
        }
    }

    public class SpecialProductionRequestBlockDAO : AbstractDAO<SpecialProductionRequestBlock>
    {
        public SpecialProductionRequestBlockDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        protected override IQueryable<SpecialProductionRequestBlock> Query =>
            uow.Set<SpecialProductionRequestBlock>().Include(x => x.SpecialProductionRequest);
    }

    public class SpecialProductionRequestStatusDAO : AbstractDAO<SpecialProductionRequestStatus>, ISpecialProductionRequestStatusDAO
    {
        public SpecialProductionRequestStatusDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        protected override IQueryable<SpecialProductionRequestStatus> Query =>
            uow.Set<SpecialProductionRequestStatus>().Include(x => x.SpecialProductionRequestStatusType);

        public List<SpecialProductionRequestStatus> GetBySpecialProductionRequest(long specialProductionRequest_Id)
        {
            return Query.Where(x => x.SpecialProductionRequest_Id == specialProductionRequest_Id).ToList();
        }

        public SpecialProductionRequestStatus GetLastStatusByRequestId(long specialProductionRequest_Id)
        {
            // Null when the request has no statuses; Query loads the status type for the caller.
            return Query.Where(x => x.SpecialProductionRequest_Id == specialProductionRequest_Id)
                .OrderByDescending(x => x.ChangeDate).FirstOrDefault();
        }
    }

    public class SpecialProductionRequestStatusTypeDAO : AbstractDAO<SpecialProductionRequestStatusType>
    {
        public SpecialProductionRequestStatusTypeDAO(UnitOfWorkBase uow) : base(uow)
        {
        }
    }

    public class SurrenderedGrzDAO : AbstractDAO<SurrenderedGrz>, ISurrenderedGrzDAO
    {
        public SurrenderedGrzDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        protected override IQueryable<SurrenderedGrz> Query => uow.Set<SurrenderedGrz>().Include(x => x.Subtype);

        public bool ContainsSameSerieNumber(SurrenderedGrz item)
        {
            // Excluding the item's own Id lets an edited record keep its serie and number, while a
            // new record with the default Id is compared against all rows. Matching uses the exact
            // serie string and the number.
            return uow.Set<SurrenderedGrz>().Any(x => x.Serie == item.Serie && x.Number == item.Number && x.Id != item.Id);
        }

        public List<SurrenderedGrz> GetByWriteOffAct(long writeOffAct_Id)
        {
            return Query.Where(x => x.WriteOffAct_Id == writeOffAct_Id).ToList();
        }
    }

    public class SurrenderedGrzWriteOffActDAO : AbstractDAO<SurrenderedGrzWriteOffAct>
    {
        public SurrenderedGrzWriteOffActDAO(UnitOfWorkBase uow) : base(uow)
        {
        }
    }

    public class SubtypeDAO : AbstractDAO<Subtype>
    {
        public SubtypeDAO(UnitOfWorkBase uow) : base(uow)
        {
        }
    }

    public class RegionReceiptInvoiceWaybillDAO : AbstractDAO<RegionReceiptInvoiceWaybill>
    {
        public RegionReceiptInvoiceWaybillDAO(UnitOfWorkBase uow) : base(uow)
        {
        }
    }

    public class SpecialDocumentDAO : AbstractDAO<Document>, ISpecialDocumentDAO
    {
        public SpecialDocumentDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        /// <summary>
        /// The string Includes load each document's state collection with state types and
        /// inspectors, which the CurrentState checks below rely on.
        /// </summary>
        protected override IQueryable<Document> Query => uow.Set<Document>()
            .Include(x => x.SpecialDocumentBlock.InternalSubtype)
            .Include("SpecialDocumentState.SpecialDocumentStateType")
            .Include("SpecialDocumentState.Inspector");

        /// <summary>
        /// Бланки по условию, текущее состояние которых одного из данных типов
        /// </summary>
        internal List<Document> GetByCurrentState(Expression<Func<Document, bool>> filter, List<long?> stateTypes)
        {
            // The filter runs in the query, then the state-type test runs in memory on the loaded
            // documents. A document with no current state has a null type Id and passes only if
            // stateTypes contains null. Results are ordered by Number.
            return Query.Where(filter).ToList()
                .Where(x => stateTypes.Contains(x.CurrentState?.SpecialDocumentStateType_Id)).OrderBy(x => x.Number).ToList();
        }

        public List<Document> GetBusy(long block_Id, long inspectorate_Id, bool withSpoiled, bool withWrittenOff, int? start, int? end)
        {
            // UnitOfWork seeds Ids 3, 4 and 5 as the issued, written-off and spoiled state types;
            // for example, withWrittenOff true and withSpoiled false gives {3, 4}.
            var stateTypes = new List<long?> { 3 };
            if (withWrittenOff)
                stateTypes.Add(4);
            if (withSpoiled)
                stateTypes.Add(5);
            // A null start or end leaves that side open, and both bounds are inclusive. Because
            // stateTypes never holds null here, every remaining document has a current state, so
            // the inspector test never meets a null CurrentState; documents whose current state
            // has no inspector drop out.
            return GetByCurrentState(x => x.SpecialDocumentBlock_Id == block_Id && (start == null || x.Number >= start) && (end == null || x.Number <= end), stateTypes)
                .Where(x => x.CurrentState.Inspector?.Inspectorate_Id == inspectorate_Id).ToList();
        }

        /// <summary>
        /// Удаляет текущее состояние бланка
        /// </summary>
        public void UndoIssueBeforeState(Document specialDocument)
        {
            uow.DeleteItem(specialDocument.CurrentState);
        }
    }

    public class SpecialDocumentBlockDAO : AbstractDAO<SpecialDocumentBlock>, ISpecialDocumentBlockDAO
    {
        public SpecialDocumentBlockDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        protected override IQueryable<SpecialDocumentBlock> Query => uow.Set<SpecialDocumentBlock>()
            .Include(x => x.InternalSubtype)
            .Include("SpecialDocument.SpecialDocumentState.SpecialDocumentStateType");

        public List<Document> GetActiveSpecialDocument(List<long?> stateTypes, long subtype_Id, long inspectorate_Id, long? block_Id)
        {
            // Filters by the inspectorate of the inspector on the current state, while
            // GetAcviteSpecialDocumentForRegion below filters by the inspectorate recorded on the
            // document's block.
            return GetBySubtype(stateTypes, subtype_Id, block_Id).Where(x => x.CurrentState.Inspector?.Inspectorate_Id == inspectorate_Id).ToList();
        }

        public List<Document> GetAcviteSpecialDocumentForRegion(List<long?> stateTypes, long subtype_Id, long inspectorate_Id, long? block_Id)
        {
            return GetBySubtype(stateTypes, subtype_Id, block_Id).Where(x => x.SpecialDocumentBlock.Inspectorate_Id == inspectorate_Id).ToList();
        }

        private List<Document> GetBySubtype(List<long?> stateTypes, long subtype_Id, long? block_Id)
        {
            // A new SpecialDocumentDAO on the same unit of work reuses its Includes and the
            // internal GetByCurrentState; a null block_Id takes every block of the subtype.
            return new SpecialDocumentDAO(uow).GetByCurrentState(
                x => x.SpecialDocumentBlock.Subtype_Id == subtype_Id && (block_Id == null || x.SpecialDocumentBlock_Id == block_Id), stateTypes);
        }
    }

    public class SpecialDocumentStateDAO : AbstractDAO<SpecialDocumentState>
    {
        public SpecialDocumentStateDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        /// <summary>
        /// Убирает состояние из контекста (несохраненное - отсоединяет)
        /// </summary>
        public void DeleteFromLocal(SpecialDocumentState state)
        {
            uow.DeleteItem(state);
        }
    }

    public class SpecialDocumentStateTypeDAO : AbstractDAO<SpecialDocumentStateType>, ISpecialDocumentStateTypeDAO
    {
        public SpecialDocumentStateTypeDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        public SpecialDocumentStateType GetByIdWithoutItems(long id)
        {
            // Find returns an already tracked state type without running a query, and it loads no
            // related data.
            return uow.Find<SpecialDocumentStateType>(id);
        }
    }

    public class InspectorateSpecialDocumentBlockDAO : AbstractDAO<InspectorateSpecialDocumentBlock>, IInspectorateSpecialDocumentBlockDAO
    {
        public InspectorateSpecialDocumentBlockDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        protected override IQueryable<InspectorateSpecialDocumentBlock> Query => uow.Set<InspectorateSpecialDocumentBlock>()
            .Include(x => x.InspectorateReceiptInvoiceWaybill)
            .Include("SpecialDocumentBlock.SpecialDocument.SpecialDocumentState.SpecialDocumentStateType");

        public InspectorateReceiptInvoiceWaybill GetOtherReceiptInvoiceWaybill(int start, int end, long specialDocumentBlock_Id, long id)
        {
            // Two inclusive ranges overlap when each starts no later than the other ends: for
            // start 10 and end 20, an issue block 20..30 matches and 21..30 does not. Excluding id
            // keeps the block being edited from matching itself; the result is null when nothing
            // overlaps.
            return Query.Where(x => x.SpecialDocumentBlock_Id == specialDocumentBlock_Id && x.Id != id && x.StartNumber <= end && x.EndNumber >= start)
                .Select(x => x.InspectorateReceiptInvoiceWaybill).FirstOrDefault();
        }
    }

    public class InspectorateReceiptInvoiceWayBillDAO : AbstractDAO<InspectorateReceiptInvoiceWaybill>, IInspectorateReceiptInvoiceWayBillDAO
    {
        public InspectorateReceiptInvoiceWayBillDAO(UnitOfWorkBase uow) : base(uow)
        {
        }

        protected override IQueryable<InspectorateReceiptInvoiceWaybill> Query => uow.Set<InspectorateReceiptInvoiceWaybill>()
            .Include(x => x.Inspector)
            .Include(x => x.InspectorateSpecialDocumentBlock);

        public long GetRegionWayBillId(long inspectorateWayBill_Id)
        {
            // A waybill without a region waybill yields 0.
            return GetById(inspectorateWayBill_Id).RegionReceiptInvoiceWaybill_Id.GetValueOrDefault();
        }

        public bool IsLastInspectorateReceiptInvoiceWayBill(long id, long? inspSpecialDocumentBlock_Id)
        {
            InspectorateReceiptInvoiceWaybill waybill = GetById(id);
            // Turns the inspectorate issue block into its warehouse block Id; if the issue block
            // is not found, this stays null and any later waybill counts.
            long? specialDocumentBlock_Id = inspSpecialDocumentBlock_Id.HasValue
                ? uow.Find<InspectorateSpecialDocumentBlock>(inspSpecialDocumentBlock_Id.Value)?.SpecialDocumentBlock_Id
                : null;
            // Later means a greater DocumentDate or, on equal dates, a greater Id: for two
            // waybills dated the same day with Ids 8 and 9, waybill 8 is not last but 9 is. The
            // comparison runs after ToList and uses the issue blocks that Query loads.
            return !Query.Where(x => x.Inspectorate_Id == waybill.Inspectorate_Id && x.Id != id).ToList()
                .Any(x => (x.DocumentDate > waybill.DocumentDate || x.DocumentDate == waybill.DocumentDate && x.Id > id)
                          && (specialDocumentBlock_Id == null || x.InspectorateSpecialDocumentBlock.Any(b => b.SpecialDocumentBlock_Id == specialDocumentBlock_Id)));
        }

        public List<Document> GetBusyList(long id)
        {
            InspectorateReceiptInvoiceWaybill waybill = GetById(id);
            var specialDocumentDAO = new SpecialDocumentDAO(uow);
            // Collects, for each issue block on the waybill, the documents in its number range
            // that are issued or written off (spoiled ones excluded) and whose current inspector
            // belongs to the waybill's inspectorate.
            return waybill.InspectorateSpecialDocumentBlock
                .SelectMany(x => specialDocumentDAO.GetBusy(x.SpecialDocumentBlock_Id, waybill.Inspectorate_Id, false, true, x.StartNumber, x.EndNumber))
                .ToList();
        }
    }
}
