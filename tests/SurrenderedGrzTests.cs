using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data.Enum;
using Xunit;

namespace IS.DaldeNia.BLL.SpecialDocument.Tests
{
    public class SurrenderedGrzTests
    {
        private readonly Setup s = new Setup();

        private ResultSave Register(SurrenderedGrzBLL bll, string serie, int number, long? subtype_Id)
        {
            SurrenderedGrz item = bll.CreateItem();
            item.Serie = serie;
            item.Number = number;
            item.Subtype_Id = subtype_Id;
            return bll.SaveWithPrepareItem(item, ExecuteType.Create, Setup.Query, new BaseParamValidate());
        }

        [Fact]
        public void J11_RegisterPlate()
        {
            var bll = new SurrenderedGrzBLL(Setup.Rights("SurrenderedGrzSet"), s.Uow);
            Assert.True((DateTime.Now - bll.CreateItem().SurrenderDate).TotalMinutes < 1);

            ResultSave saved = Register(bll, "А", 1, s.Subtype.Id);
            Assert.True(saved.IsSaved, saved.Message);
            var plate = (SurrenderedGrz)saved.Item;
            Assert.Equal(7, plate.SpecialDocumentType_Id);
            Assert.Equal(s.Inspector.Inspectorate_Id, plate.Inspectorate_Id);

            Assert.Equal("Знак А 1 уже есть в реестре сданных ГРЗ!", Register(bll, "А", 1, s.Subtype.Id).Message);
            Assert.Equal("Не заполнено поле Тип", Register(bll, "Б", 2, null).Message);
        }
    }
}
