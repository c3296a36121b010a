/*
 * Parameter for creating a SpecialProductionRequestBlock, read by
 * SpecialProductionRequestBlockGetItemStrategy when it fills a new block.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateParam
{
    public class SpecialProductionRequestBlockCreateParam : Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface.CreateParam
    {
        /// <summary>
        /// The block strategy copies this value into the new block's SpecialProductionRequest_Id,
        /// so it carries the parent request's id.
        /// </summary>
        public long SpecialProductionRequestBlock_Id { get; set; }
    }
}
