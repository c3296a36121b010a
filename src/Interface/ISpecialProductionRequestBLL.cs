/*
 * Contract for the special production request business layer: CRUD over requests, plus lookup by
 * an inspectorate receipt waybill Id and removal of that waybill reference.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface ISpecialProductionRequestBLL : IAbstractCRUDBLL<SpecialProductionRequest, BaseQueryParam>
    {
        ResultSave DeleteInspectorateReceiptInvoiceWaybillReference(long inspectorateReceiptInvoiceWaybill_Id);
        SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id);
    }
}
