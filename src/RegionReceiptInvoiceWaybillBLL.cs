using System.Collections.Generic;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
    /// Plain CRUD over the region's receipt waybill; InspectorateReceiptInvoiceWayBillBLL deletes it
    /// together with a special-production-list waybill.
    /// </summary>
    public class RegionReceiptInvoiceWaybillBLL : AbstractCRUDBLL<RegionReceiptInvoiceWaybill>, IRegionReceiptInvoiceWaybillBLL
    {
        public RegionReceiptInvoiceWaybillBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        { }

        public override IAbstractDAO<RegionReceiptInvoiceWaybill> GetCRUDDAO()
        {
            return GetDAOFactory().GetDAO<RegionReceiptInvoiceWaybillDAO>();
        }
    }
}
