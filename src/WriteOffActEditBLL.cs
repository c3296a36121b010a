/*
 * Validates a write-off act before editing, using the list of written-off blocks kept in
 * DataCollection. The caller must assign DataCollection before calling IsValidate, because its
 * Count is read first. The checks stop at the first error.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class WriteOffActEditBLL : BaseBLL<WriteOffAct>
    {
        /// <summary>
        /// DataCollection is a public field assigned from outside this class and read by
        /// IsValidate.
        /// </summary>
        public ListCollectionView DataCollection;
        public WriteOffActEditBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
        }

        public override ValidateResult IsValidate(WriteOffAct item, BaseParamValidate baseParamValidate)
        {

            ValidateResult result = base.IsValidate(item, baseParamValidate);
            if (DataCollection.Count == 0)
            {
                result.AddError("Список списанных блоков не может быть пустым!");
                return result;
            }

    
            // Both bounds are inclusive: dates equal to the fixed lower bound or to the current
            // moment pass, and only dates strictly outside them fail.
            if (item.OperationDate < new DateTime(1958, 4, 18) || item.OperationDate > DateTime.Now) 
            {
                result.AddError(
                    "Дата списания не должна быть меньше 18.04.1958 или большей текущей даты.");
                return result;
            }

            // The document date gets the same range check and the same message as the operation
            // date.
            if (item.DocumentDate < new DateTime(1958, 4, 18) || item.DocumentDate > DateTime.Now)
            {
                result.AddError(
                    "Дата списания не должна быть меньше 18.04.1958 или большей текущей даты.");
                return result;
            }

            // When every check passes, the returned result comes from a new call to base
            // validation, not from result.
            return base.IsValidate(item, baseParamValidate);
        }
    }
}
