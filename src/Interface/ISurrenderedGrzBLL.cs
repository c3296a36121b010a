/*
 * Declares the CRUD contract for SurrenderedGrz with BaseQueryParam.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.BLL.SpecialDocument.Interface
{
    public interface ISurrenderedGrzBLL : IAbstractCRUDBLL<SurrenderedGrz, BaseQueryParam>
    {
        /// <summary>
        /// Reports the outcome in a ResultSave rather than by throwing.
        /// </summary>
        ResultSave DeleteSurrenderedGrzWriteOffActReference(long writeOffAct_Id);
    }
}
