/*
 * Builds the default SurrenderedGrz for a new record by taking the base strategy's item and
 * stamping it with the current local time as its surrender date. It is the strategy returned by
 * SurrenderedGrzGetItemForCreateStrategyFactory, so every form created through that factory starts
 * with today's date.
 */
using System;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.Strategies;
using IS.DaldeNia.Platform.BLL.CreateItemStrategy.CreateParamTypes.Interface;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.BLL.SpecialDocument.CreateStrategy.SurrenderedGrzStrategy
{
    internal class SurrenderedGrzDefaultItemStrategy <T>:DefaultItemStrategy<SurrenderedGrz>
    {
        public SurrenderedGrzDefaultItemStrategy(UnitOfWorkBase uow, ICreateParam createParam) : base(uow, createParam)
        { }
        /// <summary>
        /// Перегруженный метод для задания даты сдачи при создании нового бланка
        /// </summary>
        public override SurrenderedGrz Get()
        {
            // The base strategy builds and initialises the item first, so the date set below
            // overrides any surrender date the base may have put there.
            SurrenderedGrz surrenderedGrz = base.Get();
            surrenderedGrz.SurrenderDate =DateTime.Now;

            return surrenderedGrz;
        }
    }
}
