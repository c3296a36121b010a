/*
 * Create, read, update and delete logic for an inspectorate's special document issue blocks,
 * overriding only the DAO selection. The constructor always installs an
 * InspectorateSpecialDocumentBlockValidateRightItem as the rights check. The DAO is fetched
 * through the factory once and then cached.
 */
using System.Collections.Generic;
using IS.DaldeNia.BLL.SpecialDocument.Interface;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.BLL.Validate;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    /// <summary>
	/// Бизнес логика для объекта "Блок выдачи специальных бланков инспекции"
    /// </summary>
    public class InspectorateSpecialDocumentBlockBLL : AbstractCRUDBLL<InspectorateSpecialDocumentBlock>, IInspectorateSpecialDocumentBlockBLL
    {

        #region Вспомогательные

        protected IAbstractDAO<InspectorateSpecialDocumentBlock> inspectorateSpecialDocumentBlockDAO;
        /// <summary>
        /// Built on first access and reused for the life of this object.
        /// </summary>
        protected IAbstractDAO<InspectorateSpecialDocumentBlock> InspectorateSpecialDocumentBlockDAO
        {
            get
            {
                if (inspectorateSpecialDocumentBlockDAO == null)
				{
                    inspectorateSpecialDocumentBlockDAO = GetCRUDDAO();
                }

                return inspectorateSpecialDocumentBlockDAO;
            }
        }

        #endregion
        #region Конструкторы
        public InspectorateSpecialDocumentBlockBLL(List<UserRights> userRights, UnitOfWorkBase uow) : 
            base(userRights, uow, new InspectorateSpecialDocumentBlockValidateRightItem())
        {
        }

        #endregion

        #region Переопределение методов BLL

        public override IAbstractDAO<InspectorateSpecialDocumentBlock> GetCRUDDAO()
        {
            // Uses the factory overload that takes both the concrete DAO class and the interface
            // it is returned as.
            return GetDAOFactory().GetDAO<InspectorateSpecialDocumentBlockDAO, IAbstractDAO<InspectorateSpecialDocumentBlock>>();
        }

        #endregion
    }
}
