/*
 * Tests the business layer for surrendered licence plates, their write-off acts, subtypes, the
 * blocks offered for write-off, and the validation of stolen forms. Each test starts from a fresh
 * Setup. Rows are seeded either through the business classes or directly through Setup. Results
 * are then checked by reading back through a new unit of work from s.NewUow(), so the checks see
 * what was saved rather than cached entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.BLL.SpecialDocument.Param;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.Platform.BLL;
using IS.DaldeNia.Platform.BLL.Param;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.BLL.SpecialDocument.Tests
{
    public class SurrenderedGrzTests
    {
        /// <summary>
        /// Shared by all tests. It grants the plate, write-off act and subtype sets that every
        /// business class here is built with.
        /// </summary>
        private static readonly List<UserRights> rights = Setup.Rights("SurrenderedGrzSet", "SurrenderedGrzWriteOffActSet", "SubtypeSet");
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own Setup and
        /// unit of work.
        /// </summary>
        private readonly Setup s = new Setup();

        /// <summary>
        /// Goes through the business layer's create path. The item comes from CreateItem, so its
        /// defaults apply, such as the surrender date checked in J11.
        /// </summary>
        private ResultSave Register(SurrenderedGrzBLL bll, string serie, int number, long? subtype_Id)
        {
            SurrenderedGrz item = bll.CreateItem();
            item.Serie = serie;
            item.Number = number;
            item.Subtype_Id = subtype_Id;
            return bll.SaveWithPrepareItem(item, ExecuteType.Create, Setup.Query, new BaseParamValidate());
        }

        /// <summary>
        /// Writes directly through Setup and skips business validation. SurrenderDate is today
        /// minus number days, so plate 3 counts as surrendered three days ago; J14 relies on this.
        /// </summary>
        private SurrenderedGrz Store(string serie, int number, Inspector owner, long? writeOffAct_Id = null) =>
            s.Save(new SurrenderedGrz { Serie = serie, Number = number, Subtype = s.Subtype, Inspectorate_Id = owner.Inspectorate_Id, WriteOffAct_Id = writeOffAct_Id, SurrenderDate = DateTime.Today.AddDays(-number) });

        /// <summary>
        /// Builds a detached edit with the stored Id, so SaveEdit targets the existing row while
        /// changing only the number and subtype.
        /// </summary>
        private static SurrenderedGrz Copy(SurrenderedGrz plate, int number, long subtype_Id) =>
            new SurrenderedGrz { Id = plate.Id, Serie = plate.Serie, Number = number, Subtype_Id = subtype_Id, SurrenderDate = plate.SurrenderDate, Inspectorate_Id = plate.Inspectorate_Id, WriteOffAct_Id = plate.WriteOffAct_Id };

        [Fact]
        public void J11_RegisterPlate()
        {
            var bll = new SurrenderedGrzBLL(rights, s.Uow);
            Assert.True((DateTime.Now - bll.CreateItem().SurrenderDate).TotalMinutes < 1);

            ResultSave saved = Register(bll, "А", 1, s.Subtype.Id);
            Assert.True(saved.IsSaved, saved.Message);
            var plate = (SurrenderedGrz)saved.Item;
            // Saving fills in the type id and the current inspector's inspectorate, even though
            // Register never sets either of them.
            Assert.Equal(7, plate.SpecialDocumentType_Id);
            Assert.Equal(s.Inspector.Inspectorate_Id, plate.Inspectorate_Id);

            // Registering the same serie and number again is rejected, and a null subtype is
            // rejected as a missing field.
            Assert.Equal("Знак А 1 уже есть в реестре сданных ГРЗ!", Register(bll, "А", 1, s.Subtype.Id).Message);
            Assert.Equal("Не заполнено поле Тип", Register(bll, "Б", 2, null).Message);
            Assert.True(Register(bll, "В", 3, s.Subtype.Id).IsSaved);
            // Only А and В were stored; the two rejected attempts left nothing behind.
            Assert.Equal("А,В", string.Join(",", s.NewUow().SurrenderedGrzSet.Select(x => x.Serie).OrderBy(x => x)));
        }

        [Fact]
        public void J12_WrittenOffPlateIsLocked()
        {
            SurrenderedGrz written = Store("А", 1, s.Inspector, writeOffAct_Id: 5);
            SurrenderedGrz plate = Store("А", 2, s.Inspector);
            Subtype other = s.Save(new Subtype { Name = "ГРЗ мотоцикла", SpecialDocumentType_Id = 8 });
            var bll = new SurrenderedGrzBLL(rights, s.NewUow());

            // A plate with a write-off act cannot be edited, even when its number is unchanged,
            // and it cannot be deleted.
            Assert.Equal("Нельзя редактировать списанные ГРЗ!", bll.SaveWithPrepareItem(Copy(written, 1, s.Subtype.Id), ExecuteType.SaveEdit, Setup.Query, new BaseParamValidate()).Message);
            Assert.Equal("Нельзя удалять списанные ГРЗ!", bll.DeleteItem(written.Id, new BaseParamValidate(), Setup.Query).Message);

            ResultSave edited = bll.SaveWithPrepareItem(Copy(plate, 2, other.Id), ExecuteType.SaveEdit, Setup.Query, new BaseParamValidate());
            Assert.True(edited.IsSaved, edited.Message);
            // The stored type id follows the new subtype, taking that subtype's value of 8.
            Assert.Equal(8, s.NewUow().SurrenderedGrzSet.Find(plate.Id).SpecialDocumentType_Id);
            // The duplicate check also covers written-off plates: renumbering plate 2 to 1 clashes
            // with the written-off А 1.
            Assert.Equal("Знак А 1 уже есть в реестре сданных ГРЗ!", bll.SaveWithPrepareItem(Copy(plate, 1, other.Id), ExecuteType.SaveEdit, Setup.Query, new BaseParamValidate()).Message);
            Assert.True(bll.DeleteItem(plate.Id, new BaseParamValidate(), Setup.Query).IsSaved);
            Assert.Null(s.NewUow().SurrenderedGrzSet.Find(plate.Id));
        }

        [Fact]
        public void J13_ListPlates()
        {
            Store("А", 12, s.Inspector, writeOffAct_Id: 5);
            Store("Б", 12, s.OtherInspector);
            Store("В", 3, s.Inspector);
            // Lists series for an optional single search field, using a new unit of work for each
            // call.
            Func<string, string, string> list = (field, value) =>
            {
                var param = new SurrenderedGrzQueryParam();
                if (field != null)
                    param.Search[field] = value;
                return string.Join(",", new SurrenderedGrzBLL(rights, s.NewUow()).GetAll(param).Select(x => x.Serie));
            };

            // Only А matches here, because Б belongs to OtherInspector's inspectorate and is not
            // listed before LogIn.
            Assert.Equal("А", list("NumberWithMask", "00012"));
            Assert.Equal("А", list("State", "Списанные"));
            Assert.Equal("А,В", list("State", "Сданные"));
            // With no filter, written-off and surrendered plates both appear, but only for this
            // inspector's inspectorate.
            Assert.Equal("А,В", list(null, null));
            Setup.LogIn(s.HeadInspector);
            // After logging in as HeadInspector, Б from the other inspectorate becomes visible.
            Assert.Equal("А,Б", list("NumberWithMask", "012"));
        }

        [Fact]
        public void J14_PlateWriteOffAct()
        {
            var bll = new SurrenderedGrzWriteOffActBLL(rights, s.Uow);
            var act = new SurrenderedGrzWriteOffAct { WriteOffDate = DateTime.Today.AddDays(-2) };
            Func<List<SurrenderedGrz>, ResultSave> save = plates => bll.SaveWithPrepareItem(act, ExecuteType.Add, Setup.Query,
                new SurrenderedGrzWriteOffActParamValidate { WriteOffItemDataCollection = plates });

            // A plain BaseParamValidate is refused; the act needs the act-specific parameter
            // carrying its plates.
            Assert.Equal("Некорректно введены параметры валидации.", bll.SaveWithPrepareItem(act, ExecuteType.Add, Setup.Query, new BaseParamValidate()).Message);
            Assert.Equal("Нельзя сохранить акт списания без бланков.", save(new List<SurrenderedGrz>()).Message);
            // The act date is today-2. Plate 1 was surrendered at today-1, which is later, so the
            // act is rejected.
            Assert.Equal("В акте присутствуют ГРЗ, сданные позже даты списания.", save(new List<SurrenderedGrz> { Store("А", 1, s.Inspector), Store("А", 3, s.Inspector) }).Message);
            // Plates 2 and 4 were surrendered at today-2 and today-4. A surrender date equal to
            // the write-off date is therefore accepted.
            ResultSave saved = save(new List<SurrenderedGrz> { Store("А", 2, s.Inspector), Store("А", 4, s.Inspector) });
            Assert.True(saved.IsSaved, saved.Message);

            long act_Id = ((SurrenderedGrzWriteOffAct)saved.Item).Id;
            // Links the even-numbered plates 2 and 4 to the act; plates 1 and 3 from the rejected
            // attempt stay unlinked.
            foreach (SurrenderedGrz plate in s.Uow.SurrenderedGrzSet.Where(x => x.Number % 2 == 0))
                plate.WriteOffAct_Id = act_Id;
            s.Uow.SaveChanges();

            var noPlateRights = new SurrenderedGrzWriteOffActBLL(Setup.Rights("SurrenderedGrzWriteOffActSet"), s.NewUow());
            // Deleting an act also needs rights on the plate set. The failed delete leaves both
            // links in place.
            Assert.Equal("Отсутствуют права на редактирование таблицы \"SurrenderedGrzSet\".", noPlateRights.DeleteItem(act_Id, new BaseParamValidate(), Setup.Query).Message);
            Assert.Equal(2, s.NewUow().SurrenderedGrzSet.Count(x => x.WriteOffAct_Id == act_Id));

            Assert.True(new SurrenderedGrzWriteOffActBLL(rights, s.NewUow()).DeleteItem(act_Id, new BaseParamValidate(), Setup.Query).IsSaved);
            Assert.Null(s.NewUow().SurrenderedGrzWriteOffActSet.Find(act_Id));
            // After a successful delete, no plate is linked to any act.
            Assert.Equal(0, s.NewUow().SurrenderedGrzSet.Count(x => x.WriteOffAct_Id != null));
        }

        [Fact]
        public void J15_Subtypes()
        {
            var bll = new SubtypeBLL(rights, s.Uow);
            ResultSave saved = bll.SaveWithPrepareItem(new Subtype { Name = "Бланк ПТС", SpecialDocumentType_Id = 2 }, ExecuteType.Add, Setup.Query, new BaseParamValidate());
            Assert.True(saved.IsSaved, saved.Message);
            long id = ((Subtype)saved.Item).Id;
            // The listing returns the existing subtype first, then the added one.
            Assert.Equal(new[] { "ГРЗ", "Бланк ПТС" }, new SubtypeBLL(rights, s.NewUow()).GetAll(new BaseQueryParam()).Select(x => x.Name));

            Assert.True(new SubtypeBLL(rights, s.NewUow()).DeleteItem(id, new BaseParamValidate(), Setup.Query).IsSaved);
            Assert.Null(s.NewUow().SubtypeSet.Find(id));
        }

        [Fact]
        public void J16_BlocksToWriteOff()
        {
            // The stock block runs from АА1 to АА10, and parts of it are given different states
            // and owners below.
            SpecialDocumentBlock block = s.Stock("АА", 1, 10);
            // Numbers 1–4 are never changed. Number 5 goes to HeadInspector, and 6–10 go to
            // Inspector, after which 9 and 10 are changed again.
            s.SetState(block, 5, s.HeadInspector, 5);
            s.SetState(block, 2, s.Inspector, 6, 7, 8, 9, 10);
            s.SetState(block, 3, s.Inspector, 9);
            s.SetState(block, 5, s.Inspector, 10);
            var bll = new WriteOffItemBLL(rights, s.NewUow());
            Func<long, bool, string> blocks = (inspectorate_Id, isMain) =>
                string.Join(",", bll.GetBlockForWriteOff(s.Subtype.Id, inspectorate_Id, null, isMain).Select(x => $"{x.Serie}{x.StartNumber}-{x.EndNumber}"));

            // For the main inspectorate the result is 1–5 plus 10. For Inspector it is 6–8 plus
            // 10, so 9 drops out after its change to state 3.
            Assert.Equal("АА1-5,АА10-10", blocks(s.HeadInspector.Inspectorate_Id, true));
            Assert.Equal("АА6-8,АА10-10", blocks(s.Inspector.Inspectorate_Id, false));
            Assert.Equal("", blocks(s.OtherInspector.Inspectorate_Id, false));
            // Passing an id other than this block's filters everything out.
            Assert.Empty(bll.GetBlockForWriteOff(s.Subtype.Id, s.HeadInspector.Inspectorate_Id, block.Id + 1, true));
        }

        [Fact]
        public void J18_StolenFormsCheck()
        {
            var bll = new StealingSpecialDocumentEditBLL(rights, s.Uow);
            // An empty document reports all of its missing required fields in a single message.
            Assert.Equal("Не заполнены следующие поля: Вид спецпродукции, Серия, Номер от, Номер до, Дата хищения, Регион, Признак МСХ.",
                bll.IsValidate(new StealingSpecialDocument(), new BaseParamValidate()).Message);

            var item = new StealingSpecialDocument { Subtype = s.Subtype, Serie = "АА", StartNumber = 5, EndNumber = 4, DateStealing = DateTime.Today, Region = "77", IsMSHLost = false };
            // An end number below the start number is refused, while an equal start and end (5–5)
            // passes.
            Assert.Equal("Конечный номер должен быть больше начального.", bll.IsValidate(item, new BaseParamValidate()).Message);
            item.EndNumber = 5;
            Assert.True(bll.IsValidate(item, new BaseParamValidate()).IsValidate);
        }
    }
}
