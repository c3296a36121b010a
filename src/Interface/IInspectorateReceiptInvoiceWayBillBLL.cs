/*
 * Declares the CRUD contract for InspectorateReceiptInvoiceWaybill with BaseQueryParam, plus two
 * lookups keyed by id.
 */
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface IInspectorateReceiptInvoiceWayBillBLL : IAbstractCRUDBLL<InspectorateReceiptInvoiceWaybill, BaseQueryParam>
    {   
        long GetRegionWayBillId(long inspectorateWayBill_Id);

        /// <summary>
        /// The block id is nullable, so callers may pass null.
        /// </summary>
        bool IsLastInspectorateReceiptInvoiceWayBill(long id, long? inspSpecialDocumentBlock_Id);
    }
}
