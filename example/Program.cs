/*
 * Runs an example end to end. It saves an inspector together with its inspectorate and a subtype,
 * sets them as the current user, registers three surrendered plates through the business layer the
 * way a client would, and prints the register. Each registration gets a new object from
 * CreateItem, fills in the plate fields and saves it with ExecuteType.Create, then prints either
 * the new Id or the message returned with the refusal.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.BLL.SpecialDocument;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.Example
{
    /// <summary>
    /// Регистрация сданных ГРЗ так, как это делает клиент
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var uow = new UnitOfWork("example");
            var inspectorate = new Inspectorate { Code = 12 };
            var inspector = new Inspector { Inspectorate = inspectorate };
            var subtype = new Subtype { Name = "ГРЗ легкового автомобиля", SpecialDocumentType_Id = 1 };
            // Adding the inspector also adds its inspectorate through the reference, so one
            // SaveChanges assigns both Ids before they are copied into Current.
            uow.AddRange(inspector, subtype);
            uow.SaveChanges();
            Current.Inspector_Id = inspector.Id;
            Current.Inspectorate_Id = inspectorate.Id;

            // Only these two operations are listed. Create and SaveEdit have the same values as
            // Add and Edit.
            var rights = new List<UserRights>
            {
                new UserRights { TableName = "SurrenderedGrzSet", ExecuteType = ExecuteType.Create },
                new UserRights { TableName = "SurrenderedGrzSet", ExecuteType = ExecuteType.SaveEdit },
            };
            var bll = new SurrenderedGrzBLL(rights, uow);

            Register(bll, subtype, "А123ВС", 77);
            Register(bll, subtype, "Е456КХ", 150);
            // Repeats the first plate's serie and number; the printed line shows how the BLL
            // handles the repeat.
            Register(bll, subtype, "А123ВС", 77);

            // An empty BaseQueryParam carries no filters, no inspectorate and no sort.
            List<SurrenderedGrz> list = bll.GetAll(new BaseQueryParam());
            Console.WriteLine($"В реестре сданных ГРЗ: {list.Count}");
            foreach (SurrenderedGrz item in list)
                Console.WriteLine($"  {item.Serie} {item.Number}, тип {item.Subtype.Name}, сдан {item.SurrenderDate:dd.MM.yyyy}");
        }

        private static void Register(SurrenderedGrzBLL bll, Subtype subtype, string serie, int number)
        {
            SurrenderedGrz item = bll.CreateItem();
            item.Serie = serie;
            item.Number = number;
            item.Subtype_Id = subtype.Id;
            // An empty query string and a parameter with no answers are passed, so no question
            // raised during the save is answered here.
            ResultSave result = bll.SaveWithPrepareItem(item, ExecuteType.Create, new QueryParamDeserialize(string.Empty), new BaseParamValidate());
            // result.Item is cast to SurrenderedGrz only when the save succeeded.
            Console.WriteLine(result.IsSaved
                ? $"Сохранен ГРЗ {serie} {number} (Id {((SurrenderedGrz)result.Item).Id})"
                : $"Отказ для ГРЗ {serie} {number}: {result.Message}");
        }
    }
}
