/*
 * Keeps query parameters keyed by name, so that adding a name again replaces the earlier entry.
 * Apply copies onto a query only the parameters that the query actually declares.
 */
using System;
using System.Collections.ObjectModel;
using NHibernate;
using NHibernate.Type;

namespace Common.Data.Hibernate
{
    public class NamedQueryParameterCollection : KeyedCollection<string, QueryParameter>
    {
        protected override void InsertItem(int index, QueryParameter item)
        {
            // Removing an entry with the same name can shrink Count below the requested index.
            // Example: appending at index 3 to a list of three items that already holds the name
            // leaves Count at 2, so the index is clamped to 2.
            var existingItemKey = GetKeyForItem(item);
            if (existingItemKey != null)
                Remove(existingItemKey);
            if (index > Count)
                index = Count;

            base.InsertItem(index, item);
        }

        public void Add(string name, object value)
        {
            Add(name, value, null);
        }

        public void Add(string name, object value, IType type)
        {
            Add(new QueryParameter(name, value, type));
        }

        protected override string GetKeyForItem(QueryParameter item)
        {
            return item.Name;
        }

        public void Apply(IQuery query)
        {
            foreach (QueryParameter param in this)
            {
                // Parameters the query does not declare are skipped, so one collection can serve
                // several queries.
                if (Array.IndexOf(query.NamedParameters, param.Name) < 0)
                    continue;
                // Without an explicit type, NHibernate infers the parameter type from the value.
                if (param.Type == null)
                    query.SetParameter(param.Name, param.Value);
                else
                    query.SetParameter(param.Name, param.Value, param.Type);
            }
        }
    }
} 
