/*
 * Defines the stored entity model for special products. Every entity derives from Entity and is
 * identified by a long Id. Foreign keys are plain _Id properties, and ForeignKey attributes pair
 * them with their navigation properties. Blocks hold documents, and each document holds a history
 * of states from which CurrentState picks the current one in memory. ExecuteType lists the
 * operations; some of its names are aliases that share a value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Enum;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// Базовый класс хранимых сущностей
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// 0 marks an object that has not been saved yet. ChangeChildListInDomainObject relies on
        /// this to choose Add.
        /// </summary>
        public long Id { get; set; }
    }

    /// <summary>
    /// Право пользователя на операцию с таблицей (например "SurrenderedGrzSet")
    /// </summary>
    public class UserRights
    {
        public string TableName { get; set; }
        public ExecuteType ExecuteType { get; set; }
    }

    /// <summary>
    /// Подразделение; код 0 - центральный аппарат (ЦА)
    /// </summary>
    public class Inspectorate : Entity
    {
        public int Code { get; set; }
    }

    public class Inspector : Entity
    {
        /// <summary>
        /// Not nullable, so every inspector must have an inspectorate key.
        /// </summary>
        public long Inspectorate_Id { get; set; }
        [ForeignKey(nameof(Inspectorate_Id))]
        public Inspectorate Inspectorate { get; set; }
    }

    /// <summary>
    /// Вид спецпродукции
    /// </summary>
    public class Subtype : Entity
    {
        public string Name { get; set; }
        public long? SpecialDocumentType_Id { get; set; }
    }

    /// <summary>
    /// Блок бланков спецпродукции на складе региона
    /// </summary>
    public class SpecialDocumentBlock : Entity
    {
        /// <summary>
        /// The collection starts empty, so callers can add to it without a null check.
        /// </summary>
        public SpecialDocumentBlock() { SpecialDocument = new List<SpecialDocument>(); }
        public string Serie { get; set; }
        public int StartNumber { get; set; }
        public int EndNumber { get; set; }
        public long? Subtype_Id { get; set; }
        [ForeignKey(nameof(Subtype_Id))]
        public Subtype InternalSubtype { get; set; }
        public long Inspectorate_Id { get; set; }
        /// <summary>
        /// The attribute names the key that sits on the SpecialDocument side,
        /// SpecialDocumentBlock_Id.
        /// </summary>
        [ForeignKey(nameof(Data.SpecialDocument.SpecialDocumentBlock_Id))]
        public ICollection<SpecialDocument> SpecialDocument { get; set; }
    }

    /// <summary>
    /// Бланк спецпродукции
    /// </summary>
    public class SpecialDocument : Entity
    {
        /// <summary>
        /// The state history starts empty. CurrentState then gives null until a state is added.
        /// </summary>
        public SpecialDocument() { SpecialDocumentState = new List<SpecialDocumentState>(); }
        public int Number { get; set; }
        public long SpecialDocumentBlock_Id { get; set; }
        public SpecialDocumentBlock SpecialDocumentBlock { get; set; }
        /// <summary>
        /// CurrentState reads this history newest ChangeDate first and breaks ties by the higher
        /// Level. A state whose type is not loaded has a null Level, which sorts last in descending
        /// order.
        /// </summary>
        [ForeignKey(nameof(Data.SpecialDocumentState.SpecialDocument_Id))]
        public ICollection<SpecialDocumentState> SpecialDocumentState { get; set; }

        /// <summary>
        /// Текущее состояние: последнее по дате изменения, затем по уровню типа состояния
        /// </summary>
        [NotMapped]
        public SpecialDocumentState CurrentState => SpecialDocumentState.OrderByDescending(x => x.ChangeDate)
            .ThenByDescending(x => x.SpecialDocumentStateType?.Level).FirstOrDefault();
    }

    public class SpecialDocumentState : Entity
    {
        /// <summary>
        /// Two states with the same ChangeDate are ranked by their type's Level in CurrentState.
        /// </summary>
        public DateTime ChangeDate { get; set; }
        public long? Inspector_Id { get; set; }
        [ForeignKey(nameof(Inspector_Id))]
        public Inspector Inspector { get; set; }
        public long SpecialDocumentStateType_Id { get; set; }
        [ForeignKey(nameof(SpecialDocumentStateType_Id))]
        public SpecialDocumentStateType SpecialDocumentStateType { get; set; }
        public long SpecialDocument_Id { get; set; }
    }

    public class SpecialDocumentStateType : Entity
    {
        public string Name { get; set; }
        /// <summary>
        /// On a ChangeDate tie the higher Level wins, so with Levels 1 and 3 on the same date the
        /// Level 3 state is current.
        /// </summary>
        public int Level { get; set; }
    }

    /// <summary>
    /// Накладная (счет-фактура), полученная инспекцией
    /// </summary>
    public class InspectorateReceiptInvoiceWaybill : Entity
    {
        public InspectorateReceiptInvoiceWaybill() { InspectorateSpecialDocumentBlock = new List<InspectorateSpecialDocumentBlock>(); }
        public string Number { get; set; }
        public DateTime? DocumentDate { get; set; }
        public long Inspectorate_Id { get; set; }
        public long? Inspector_Id { get; set; }
        [ForeignKey(nameof(Inspector_Id))]
        public Inspector Inspector { get; set; }
        public long? RegionReceiptInvoiceWaybill_Id { get; set; }
        [ForeignKey(nameof(RegionReceiptInvoiceWaybill_Id))]
        public RegionReceiptInvoiceWaybill RegionReceiptInvoiceWaybill { get; set; }
        public ICollection<InspectorateSpecialDocumentBlock> InspectorateSpecialDocumentBlock { get; set; }
    }

    /// <summary>
    /// Блок выдачи специальных бланков инспекции (часть блока склада в накладной)
    /// </summary>
    public class InspectorateSpecialDocumentBlock : Entity
    {
        /// <summary>
        /// Both bounds are nullable, so a range may be left open at either end.
        /// </summary>
        public int? StartNumber { get; set; }
        public int? EndNumber { get; set; }
        public long SpecialDocumentBlock_Id { get; set; }
        [ForeignKey(nameof(SpecialDocumentBlock_Id))]
        public SpecialDocumentBlock SpecialDocumentBlock { get; set; }
        public long? InspectorateReceiptInvoiceWaybill_Id { get; set; }
        [ForeignKey(nameof(InspectorateReceiptInvoiceWaybill_Id))]
        public InspectorateReceiptInvoiceWaybill InspectorateReceiptInvoiceWaybill { get; set; }
    }

    /// <summary>
    /// Накладная региона по той же поставке
    /// </summary>
    public class RegionReceiptInvoiceWaybill : Entity
    {
    }

    /// <summary>
    /// Опция региона (Id - значение enumRegionOptions)
    /// </summary>
    public class RegionOption : Entity
    {
        public bool Value { get; set; }
    }
}

namespace IS.DaldeNia.Platform.Core.Data.Enum
{
    /// <summary>
    /// Операция; Add и Create, Edit и SaveEdit - одна и та же операция
    /// </summary>
    public enum ExecuteType
    {
        /// <summary>
        /// Add is first, so it is the default value 0. Create is also 0, Edit and SaveEdit are 1,
        /// Delete is 2 and InsertNew is 3.
        /// </summary>
        Add,
        Create = Add,
        Edit,
        SaveEdit = Edit,
        Delete,
        InsertNew
    }
}

namespace IS.DaldeNia.Platform.Data.Types
{
    public enum ReceiptInvoiceWayBillType
    {
        Default,
        SpecialProductionList
    }
}
