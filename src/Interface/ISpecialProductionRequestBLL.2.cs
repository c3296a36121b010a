using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    /// <summary>
    /// Service contract for special production requests, including lookup and unlinking by receipt
    /// waybill.
    /// </summary>
    public interface ISpecialProductionRequestBLL : IAbstractCRUDBLL<SpecialProductionRequest, BaseQueryParam>
    {
        ResultSave DeleteInspectorateReceiptInvoiceWaybillReference(long inspectorateReceiptInvoiceWaybill_Id);
        SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id);
    }
}
