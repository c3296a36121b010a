using IS.DaldeNia.Platform.BLL.Param;

namespace IS.DaldeNia.BLL.SpecialDocument.Param
{
    public class SpecialProductionRequestStatusChangeParamValidate : BaseParamValidate
    {
        /// <summary>
        /// Заявка, последний статус которой сравнивается с новым.
        /// </summary>
        public long SpecialProductionRequestId { get; set; }
    }
}
