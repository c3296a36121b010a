/*
 * CRUD business logic for special production request blocks, used directly and by the request
 * business object's block reconciliation. The base gets a right-check object, and the constructor
 * installs a custom Add strategy built on the lazily created block DAO. Listing is allowed only
 * while the centralized special production catalogue region option is on, and it sorts by subtype.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.DAL.SpecialDocument.Interface;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.Infrastructure.Enum;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SpecialProductionRequestBlockStrategy;
using IS.DaldeNia.BLL.SpecialDocument.Validate;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class SpecialProductionRequestBlockBLL : AbstractCRUDBLL<SpecialProductionRequestBlock, SpecialProductionRequestBlockQueryParam>, ISpecialProductionRequestBlockBLL
    {
        /// <summary>
        /// Lazily created from _userRights and uow on first read, then reused.
        /// </summary>
        protected IGetOption regionOptionBLL;

        protected virtual IGetOption RegionOptionBLL
        {
            get
            {
                if (regionOptionBLL == null)
                {
                    regionOptionBLL = new RegionOptionBLL(_userRights, uow);
                }

                return regionOptionBLL;
            }
        }

        /// <summary>
        /// Cached result of GetCRUDDAO, filled on the first read of the property below.
        /// </summary>
        protected IAbstractDAO<SpecialProductionRequestBlock> specialProductionRequestBlockDAO;

        protected IAbstractDAO<SpecialProductionRequestBlock> SpecialProductionRequestBlockDAO
        {
            get
            {
                if (specialProductionRequestBlockDAO == null)
                {
                    specialProductionRequestBlockDAO = GetCRUDDAO();
                }
                return specialProductionRequestBlockDAO;
            }
        }

        /// <summary>
        /// SpecialProductionRequestBlockValidateRightItem goes to the base as this object's right
        /// check. Unlike the request business object, this class removes no strategies for
        /// inspectorate Code 0.
        /// </summary>
        public SpecialProductionRequestBlockBLL(List<Platform.Core.Data.UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow, 
            new SpecialProductionRequestBlockValidateRightItem())
        {
            // Reading SpecialProductionRequestBlockDAO here creates the DAO during construction.
            GetItemStrategyFactory().ReplaceStrategy(Platform.Core.Data.Enum.ExecuteType.Add,
                new SpecialProductionRequestBlockAddItemStrategy(SpecialProductionRequestBlockDAO, uow));
        }

        protected override IAbstractGetAllDAO GetAllDAO()
        {
            return this.GetDAOFactory().GetDAO<SpecialProductionRequestBlockDAO, IAbstractGetAllDAO>();
        }

        protected override IGetItemForCreateStrategyFactory<SpecialProductionRequestBlock> GetCreateItemStrategyFactory(ICreateParam param)
        {
            return new SpecialProductionRequestBlockGetItemForCreateStrategyFactory(uow, param,
                CurrentUserInspector, CurrentUserInspectorate);
        }

        public override IAbstractDAO<SpecialProductionRequestBlock> GetCRUDDAO()
        {
            return this.GetDAOFactory().GetDAO<SpecialProductionRequestBlockDAO, IAbstractDAO<SpecialProductionRequestBlock>>();
        }


        /// <summary>
        /// Same option check and message as the request business object. No inspectorate filter is
        /// set here, so the query gets only the base defaults.
        /// </summary>
        protected override BaseQueryParam SetDefaultValuesBaseQueryParamForGetAll(BaseQueryParam param)
        {
            if (!RegionOptionBLL.GetOptionBoolean((long)enumRegionOptions.SpecialDocumentCentralStore))
            {
                throw new Exception($"Пользоваться заявками на спецпродукцию можно только при включенной опции \"Централизованное ведение справочника спецпродукции\".");
            }

            return base.SetDefaultValuesBaseQueryParamForGetAll(param);
        }


        protected override SortingValue DefaultSortGetAll()
        {
            // The default listing order is Subtype_Id ascending.
            return new SortingValue(nameof(SpecialProductionRequestBlock.Subtype_Id), Platform.BLL.Infrastructure.Enum.OrderType.Asc);
        }

    }
}
