using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.Interface;
using IS.DaldeNia.Platform.BLL.Validate;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.BLL.SpecialDocument.Consts;

namespace IS.DaldeNia.BLL.SpecialDocument.Validate
{
    /// <summary>
    /// Класс, определяющий ошибку по правам доступа
    /// </summary>
    public class SpecialProductionRequestBlockValidateRightItem : ICheckRightItem
    {
        /// <summary>
        /// Сообщение об ошибке прав доступа
        /// </summary>
        public string GetErrorMessage()
        {
            return "Отсутствуют права на запись \"Блок заявки на спецпродукцию\".";
        }

        /// <summary>
        /// Проверка прав для редактирования и удаления табличных значений в таблице. 
        /// </summary>
        /// <param name="inspector">
        /// Инспектор, добавляющий запись
        /// </param>
        /// <param name="item">
        /// Объект первичного ключа
        /// </param>
        public bool CheckInspectorateCRUDRights<T>(Inspector inspector, T item, out long? itemInspectorate_Id)
        {
            itemInspectorate_Id = null;
            SpecialProductionRequestBlock specialProductionRequestBlock = item as SpecialProductionRequestBlock;
            if (specialProductionRequestBlock == null)
                throw new Exception("Объект для проверки прав не является типом \"Блок заявки на спецпродукцию\".");

            if (specialProductionRequestBlock.SpecialProductionRequest == null)
                throw new Exception("У объекта проверки отсутствует данные о заявлении на выдачу спецпродукции.");

            return new BaseValidateRightItem().CheckInspectorateCRUDRights<SpecialProductionRequest>(inspector, specialProductionRequestBlock.SpecialProductionRequest, out itemInspectorate_Id);
        }
    }
}
