/*
 * Entity models for special production requests with their blocks and status history, for
 * surrendered GRZ records and their write-off acts, plus plain form models, a request status code
 * enum and empty query-parameter types. The Entity-derived classes are the ones UnitOfWork exposes
 * as DbSets and the DAOs read. A request owns its blocks and statuses through
 * SpecialProductionRequest_Id, and its latest status is the status row with the newest ChangeDate.
 * WriteOffAct, WriteOffItem and StealingSpecialDocument do not derive from Entity and have no
 * DbSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Заявка инспекции на спецпродукцию
    /// </summary>
    public class SpecialProductionRequest : Entity
    {
        /// <summary>
        /// Both collections start empty, so a new request can receive blocks and statuses before it
        /// is saved; loaded requests get them filled through the Includes in
        /// SpecialProductionRequestDAO.Query.
        /// </summary>
        public SpecialProductionRequest()
        {
            SpecialProductionRequestBlocks = new List<SpecialProductionRequestBlock>();
            SpecialProductionRequestStatus = new List<SpecialProductionRequestStatus>();
        }

        /// <summary>
        /// SpecialProductionRequestDAO.GetNewNumber supplies the next value: the highest stored
        /// number plus one.
        /// </summary>
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public long Inspector_Id { get; set; }
        public long Inspectorate_Id { get; set; }
        /// <summary>
        /// Null when the request is not tied to an inspectorate receipt waybill;
        /// GetByInspectorateReceiptWayBillId looks requests up by this value.
        /// </summary>
        public long? InspectorateReceiptInvoiceWaybill_Id { get; set; }
        [ForeignKey(nameof(InspectorateReceiptInvoiceWaybill_Id))]
        public InspectorateReceiptInvoiceWaybill InspectorateReceiptInvoiceWaybill { get; set; }
        public ICollection<SpecialProductionRequestBlock> SpecialProductionRequestBlocks { get; set; }
        /// <summary>
        /// A history rather than a single value: each change adds a row, and
        /// GetLastStatusByRequestId picks the one with the latest ChangeDate.
        /// </summary>
        public ICollection<SpecialProductionRequestStatus> SpecialProductionRequestStatus { get; set; }
    }

    public class SpecialProductionRequestBlock : Entity
    {
        public long SpecialProductionRequest_Id { get; set; }
        [ForeignKey(nameof(SpecialProductionRequest_Id))]
        public SpecialProductionRequest SpecialProductionRequest { get; set; }
        public long? Subtype_Id { get; set; }
        public int Amount { get; set; }
    }

    public class SpecialProductionRequestStatus : Entity
    {
        public DateTime ChangeDate { get; set; }
        public long SpecialProductionRequest_Id { get; set; }
        [ForeignKey(nameof(SpecialProductionRequest_Id))]
        public SpecialProductionRequest SpecialProductionRequest { get; set; }
        public long? SpecialProductionRequestStatusType_Id { get; set; }
        [ForeignKey(nameof(SpecialProductionRequestStatusType_Id))]
        public SpecialProductionRequestStatusType SpecialProductionRequestStatusType { get; set; }
    }

    public class SpecialProductionRequestStatusType : Entity
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Сданный ГРЗ
    /// </summary>
    public class SurrenderedGrz : Entity
    {
        /// <summary>
        /// Together with Number, checked for duplicates across all surrendered GRZ by
        /// SurrenderedGrzDAO.ContainsSameSerieNumber, which ignores the record's own Id.
        /// </summary>
        public string Serie { get; set; }
        public int Number { get; set; }
        public DateTime SurrenderDate { get; set; }
        public long? Subtype_Id { get; set; }
        [ForeignKey(nameof(Subtype_Id))]
        public Subtype Subtype { get; set; }
        public long? SpecialDocumentType_Id { get; set; }
        /// <summary>
        /// SurrenderedGrzDAO.GetByWriteOffAct filters on this value; a record with null here
        /// matches no act.
        /// </summary>
        public long? WriteOffAct_Id { get; set; }
        public long Inspectorate_Id { get; set; }
    }

    /// <summary>
    /// Акт списания сданных ГРЗ
    /// </summary>
    public class SurrenderedGrzWriteOffAct : Entity
    {
        public DateTime WriteOffDate { get; set; }
    }

    /// <summary>
    /// Акт списания бланков (форма редактирования)
    /// </summary>
    public class WriteOffAct
    {
        public DateTime OperationDate { get; set; }
        public DateTime DocumentDate { get; set; }
    }

    /// <summary>
    /// Списываемый блок бланков (форма списания)
    /// </summary>
    public class WriteOffItem
    {
    }

    /// <summary>
    /// Похищенные бланки (форма редактирования)
    /// </summary>
    public class StealingSpecialDocument
    {
        public Subtype Subtype { get; set; }
        public string Serie { get; set; }
        public int? StartNumber { get; set; }
        public int? EndNumber { get; set; }
        public DateTime? DateStealing { get; set; }
        public string Region { get; set; }
        public bool? IsMSHLost { get; set; }
    }
}

namespace IS.DaldeNia.Core.Data.Enum.SpecialDocument
{
    /// <summary>
    /// The value 1 matches the Id of the status type seeded as "Принято" in
    /// UnitOfWork.OnModelCreating.
    /// </summary>
    public enum enSpecialProductionRequestStatusTypeCode
    {
        /// <summary>
        /// Принято
        /// </summary>
        Accept = 1
    }
}

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument
{
    /// <summary>
    /// Adds no fields, so queries over surrendered GRZ use only the base query parameters.
    /// </summary>
    public class SurrenderedGrzQueryParam : BaseQueryParam
    {
    }

    public class SpecialProductionRequestBlockQueryParam : BaseQueryParam
    {
    }
}
