/*
 * Finds the special document blocks that can be written off for a given Id and inspectorate,
 * optionally narrowed to one block. The isMain flag chooses between two DAO queries that use
 * different type lists. The documents they return are grouped into blocks by
 * SpecialDocumentBlockCreation.
 */
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common.DAL.SpecialDocument.Interface;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class WriteOffItemBLL : BaseBLL<WriteOffItem>
    {
        protected ISpecialDocumentBlockDAO _daoSpecialDocument;
        public WriteOffItemBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
            // The block DAO is fetched once from the factory when the BLL is created and is reused
            // by every call.
            _daoSpecialDocument = GetDAOFactory().GetDAO<SpecialDocumentBlockDAO>();
        }

        public List<SpecialDocumentBlock> GetBlockForWriteOff(long id, long inspectorate_Id, long? block_Id, bool isMain)
        {
            // The fully qualified name is needed because SpecialDocument is also the name of this
            // namespace.
            List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> listSpecialDocument = new List<IS.DaldeNia.Platform.Core.Data.SpecialDocument>();
            if (isMain == true)
            {
                // With isMain set, the region query runs with type list {1, 5}; otherwise the
                // active-document query runs with {2, 5}.
                listSpecialDocument = (_daoSpecialDocument.GetAcviteSpecialDocumentForRegion(new List<long?>() { 1, 5 }, id, inspectorate_Id, block_Id));
            }
            else
            {
                listSpecialDocument = (_daoSpecialDocument.GetActiveSpecialDocument(new List<long?>() { 2, 5 }, id, inspectorate_Id, block_Id));
            }
            // The flat list of documents becomes a list of blocks; with isMain false, a block
            // comes only from the active-document query.
            return new SpecialDocumentBlockCreation().GetBlockFromListSpecialDocument(listSpecialDocument);
        }
    }
}
