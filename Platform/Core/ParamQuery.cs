/*
 * Describes a list query: filters keyed by field name, an optional inspectorate restriction and an
 * optional sort, all applied by AbstractDAO.GetAll. The helper methods let business code rename,
 * overwrite or drop a client filter before the query runs.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.BLL.Infrastructure.Enum;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery.Filter;

namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>
    /// Параметры выборки списка: значения поиска по именам полей, подразделение и сортировка.
    /// Значение "*" означает любое непустое значение поля.
    /// </summary>
    public class BaseQueryParam
    {
        public Dictionary<string, string> Search { get; } = new Dictionary<string, string>();
        /// <summary>
        /// When set, GetAll keeps only rows whose Inspectorate_Id equals this value.
        /// </summary>
        public long? inspectorate_Id { get; set; }
        public SortingValue Sort { get; set; }

        public FilterValue GetValue(string field)
        {
            // A missing field gives null, so callers can tell "no filter" apart from a filter with
            // an empty value.
            return Search.TryGetValue(field, out string value) ? new FilterValue { Value = value } : null;
        }

        public void ReplaceSearchByField(string oldField, string newField)
        {
            // Does nothing when oldField is absent. If newField already exists, the old field's
            // value overwrites it.
            if (Search.TryGetValue(oldField, out string value))
            {
                Search.Remove(oldField);
                Search[newField] = value;
            }
        }

        public void ReplaceValueSearchByField(string field, string value)
        {
            // Only overwrites an existing filter and never adds a new one.
            if (Search.ContainsKey(field))
                Search[field] = value;
        }

        public void RemoveSearchByField(string field)
        {
            Search.Remove(field);
        }
    }

    public class SortingValue
    {
        public SortingValue(string field, OrderType orderType)
        {
            Field = field;
            OrderType = orderType;
        }

        public string Field { get; }
        public OrderType OrderType { get; }
    }
}

namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery.Filter
{
    public class FilterValue
    {
        public string Value { get; set; }
    }
}

namespace IS.DaldeNia.Platform.BLL.Infrastructure.Enum
{
    public enum OrderType
    {
        Asc,
        Desc
    }

    public enum enumRegionOptions : long
    {
        /// <summary>
        /// Централизованное ведение справочника спецпродукции
        /// </summary>
        SpecialDocumentCentralStore = 1
    }
}
