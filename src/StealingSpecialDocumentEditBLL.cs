/*
 * Checks a stealing special document before editing: it gathers every missing required field into
 * one message and then checks that the number range is ordered. Processing stops at the first
 * failing stage.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.BLL.SpecialDocument
{
    public class StealingSpecialDocumentEditBLL : BaseBLL<StealingSpecialDocument>
    {
        public StealingSpecialDocumentEditBLL(List<UserRights> userRights, UnitOfWorkBase uow)
            : base(userRights, uow)
        {
        }

        public override ValidateResult IsValidate(StealingSpecialDocument item, BaseParamValidate baseParamValidate)
        {
            ValidateResult result = base.IsValidate(item, baseParamValidate);

            // Names of missing fields are gathered so the user sees all of them at once; for
            // example, an empty Serie and an empty Region give one error listing "Серия, Регион".
            List<string> listErrorFields = new List<string>();

            if (item.Subtype == null)
                listErrorFields.Add("Вид спецпродукции");

            if (string.IsNullOrEmpty(item.Serie))
                listErrorFields.Add("Серия");

            if (item.StartNumber == null)
                listErrorFields.Add("Номер от");

            if (item.EndNumber == null)
                listErrorFields.Add("Номер до");

            if (item.DateStealing == null)
                listErrorFields.Add("Дата хищения");

            if (string.IsNullOrEmpty(item.Region))
                listErrorFields.Add("Регион");

            if (item.IsMSHLost == null)
                listErrorFields.Add("Признак МСХ");

            // Any missing field returns at once, so the range check below never runs with a null
            // StartNumber or EndNumber.
            if (listErrorFields.Count > 0)
            {
                result.AddError("Не заполнены следующие поля: " + string.Join(", ", listErrorFields) + ".");
                return result;
            }

            // Equal start and end numbers pass, so a one-number range is valid; only start greater
            // than end fails.
            if (item.StartNumber > item.EndNumber)
            {
                result.AddError("Конечный номер должен быть больше начального.");
                return result;
            }
            
            // When every check passes, the returned result comes from a new call to base
            // validation, not from result.
            return base.IsValidate(item, baseParamValidate);
        }
    }
}
