/*
 * Validation parameter for write-off acts that carries the SurrenderedGrz items to be written off.
 */
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Param;

namespace IS.DaldeNia.BLL.SpecialDocument.Param
{
    public class SurrenderedGrzWriteOffActParamValidate : BaseParamValidate
    {
        /// <summary>
        /// SurrenderedGrzWriteOffActBLL.IsValidate rejects the act when this is null or empty.
        /// </summary>
        public List<SurrenderedGrz> WriteOffItemDataCollection { get; set; }
    }
}
