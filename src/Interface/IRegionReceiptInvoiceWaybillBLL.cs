/*
 * Contract for the generic CRUD operations on region receipt invoice waybills.
 */
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface IRegionReceiptInvoiceWaybillBLL : IAbstractCRUDBLL<RegionReceiptInvoiceWaybill>
    {
    }
}
