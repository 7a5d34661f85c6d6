/*
 * Implements an ASP.NET data source view that reads and writes NHibernate entities for an
 * NHibernateDataSource owner. ExecuteSelect copies select parameter values into a shared
 * dictionary and builds an HQL query from either the owner's query or the data object type. It
 * appends a where clause made of fragments whose parameter dependencies are met, then adds
 * ordering and paging. It returns either the entity list or a DataTable view produced by a lazily
 * created ObjectDataTableAdapter. Update, insert and delete load or create an entity, assign
 * converted property values, raise cancellable owner events, persist through the session and
 * commit when the owner's AutoCommit is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NHibernate;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.ComponentModel;
using Common.Data;
using Common.Data.Hibernate;
using System.Web;
using NHibernate.Metadata;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.Compilation;
using System.Text.RegularExpressions;
using NHibernate.Type;
using Common.Util;

namespace Common.Web.CustomControls
{
    public class NHibernateDataView : DataSourceView
    {
        NHibernateDataSource owner;

        public NHibernateDataView(NHibernateDataSource owner, string name)
            : base(owner, name)
        {
            this.owner = owner;
        }
        public override bool CanSort
        {
            get { return true; }
        }

        public override bool CanInsert
        {
            get
            {
                return true;
            }
        }

        public override bool CanUpdate
        {
            get
            {
                return true;
            }
        }

        public override bool CanDelete
        {
            get
            {
                return true;
            }
        }

        public override bool CanPage
        {
            get
            {
                return owner.EnablePaging;
            }
        }

        public override bool CanRetrieveTotalRowCount
        {
            get
            {
                // A total count can be given when paging is off, because the full result list is
                // counted. When paging is on, a count is possible only if the owner generates a
                // separate count query.
                return CanPage && owner.AutoGenerateCountQuery || !CanPage;
            }
        }

        ParameterCollection _selectParameters;
        public ParameterCollection SelectParameters
        {
            get
            {
                if (_selectParameters == null)
                {
                    _selectParameters = new ParameterCollection();
                }
                return _selectParameters;
            }
        }

        /// <summary>
        /// Holds the processed select parameter values by name. ProcessSelectParameters overwrites
        /// entries by name and never clears them. FilterUnfulfilledDependencies and
        /// CreateQueryParameters both read them.
        /// </summary>
        Dictionary<string, object> _innerParameters = new Dictionary<string, object>();

        /// <summary>
        /// return a key/value dictionary as parameters to query.
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, object> QueryParameters
        {
            get
            {
                return _innerParameters;
            }
        }

        protected virtual ISession Session
        {
            get
            {
                return owner.Session;
            }
        }

        ObjectDataTableAdapter _dataTableAdapter;

        /// <summary>
        /// Built once on first access and then shared by select and by data-table-mode property
        /// updates, which each replace its Data.
        /// </summary>
        public ObjectDataTableAdapter DataTableAdapter
        {
            get
            {
                if (_dataTableAdapter == null)
                    _dataTableAdapter = CreateDataTableAdapter();
                return _dataTableAdapter;
            }
        }

        IList _resultList;
        public IList ResultList
        {
            get
            {
                return _resultList;
            }
        }

        DataTable _resultDataTable;
        public DataTable ResultDataTable
        {
            get
            {
                return _resultDataTable;
            }
        }
        /// <summary>
        /// Turns each select parameter into an HQL comparison against the entity alias "o". The
        /// parameter's own name is always a dependency, so the fragment is dropped later when that
        /// value is missing or empty.
        /// </summary>
        private List<QueryFragment> GenerateWhereFragmentsFromSelectParameters()
        {
            List<QueryFragment> queryFrags = new List<QueryFragment>();
            foreach (Parameter p in SelectParameters)
            {
                string prop = p.Name;
                string compareOp = "=";
                ParameterExtender parameterExtender = owner.ParameterExtenders[p.Name];
                if (parameterExtender != null)
                {
                    if (!string.IsNullOrEmpty(parameterExtender.PropertyName))
                        prop = parameterExtender.PropertyName;
                    compareOp = parameterExtender.WhereCompareOperator;
                }
                QueryFragment queryFragment = new QueryFragment();
                // For example, parameter "Status" with an extender whose PropertyName is
                // "State.Code" and operator "like" gives "o.State.Code like :Status".
                queryFragment.Expression = string.Format("o.{0} {1} :{2}", prop, compareOp, p.Name);
                List<string> paramNames = new List<string>();
                paramNames.Add(p.Name);
                if (parameterExtender != null && parameterExtender.ParameterDependencies != null)
                {
                    paramNames.AddRange(parameterExtender.ParameterDependencies);
                }
                queryFragment.ParameterDependencies = paramNames.ToArray();
                queryFrags.Add(queryFragment);
            }
            return queryFrags;
        }

        /// <summary>
        /// Joins the fragments with " and " and then strips the trailing separator. For example,
        /// "o.A = :A" and "o.B &gt; :B" give " where o.A = :A and o.B &gt; :B". With no fragments
        /// it returns an empty string, so nothing is appended.
        /// </summary>
        protected virtual string BuildWhereClause(List<QueryFragment> parms)
        {
            if (parms.Count == 0)
                return "";

            StringBuilder where = new StringBuilder(" where ");
            string delim = " and ";
            foreach (QueryFragment q in parms)
            {
                where.Append(q.Expression);
                where.Append(delim);
            }
            where.Remove(where.Length - delim.Length, delim.Length);
            return where.ToString();
        }

        /// <summary>
        /// Accepts a comma-separated list of identifiers or dotted paths, each optionally followed
        /// by asc or desc, and nothing else, because the expression is pasted directly into HQL.
        /// </summary>
        private static readonly Regex SortExpressionPattern = new Regex(
            @"^\s*[A-Za-z_]\w*(\.[A-Za-z_]\w*)*(\s+(asc|desc))?\s*(,\s*[A-Za-z_]\w*(\.[A-Za-z_]\w*)*(\s+(asc|desc))?\s*)*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static bool IsValidSortExpression(string sortExpression)
        {
            return SortExpressionPattern.IsMatch(sortExpression);
        }

        /// <summary>
        /// A value counts as empty when it is null or is a value type equal to its default, such as
        /// 0, false or DateTime.MinValue. An empty string is a reference type, so it is not empty
        /// here.
        /// </summary>
        private bool IsEmpty(object paramValue)
        {
            return (paramValue == null) ||
                (paramValue is System.ValueType && paramValue.Equals(Activator.CreateInstance(paramValue.GetType())));
        }

        /// <summary>
        /// Removes disabled fragments and fragments whose dependencies are unmet. Fragments with no
        /// dependency list are kept.
        /// </summary>
        protected virtual void FilterUnfulfilledDependencies(List<QueryFragment> whereClauses)
        {
            whereClauses.RemoveAll(
                delegate(QueryFragment frag)
                {
                    if (!frag.Enabled) return true;
                    if (frag.ParameterDependencies == null) return false;
                    foreach (string dependency in frag.ParameterDependencies)
                    {
                        // A "!name" dependency is inverted: the fragment is removed when that
                        // parameter is present and non-empty. For example, "!Id" keeps the
                        // fragment only while Id is absent or 0.
                        if (dependency.StartsWith("!"))
                        {
                            var pName = dependency.Substring(1);
                            if (_innerParameters.ContainsKey(pName)
                                && !IsEmpty(_innerParameters[pName]))
                                return true;
                        }
                        else
                        {
                            // A plain dependency must be present and non-empty. Otherwise the
                            // fragment is dropped, which keeps the query from referring to a
                            // parameter that will not be bound.
                            if (!_innerParameters.ContainsKey(dependency))
                                return true;
                            if (IsEmpty(_innerParameters[dependency]))
                                return true;
                        }
                    }
                    return false;
                }
            );
        }

        /// <summary>
        /// Must run before where-clause filtering and parameter creation, because both of those
        /// read the values stored here.
        /// </summary>
        protected void ProcessSelectParameters()
        {
            //create parameterextenders for controlparameter instances.
            foreach (Parameter p in SelectParameters)
            {
                // Each ControlParameterExtender adds its extender to the owner's collection on
                // every call, so lookups by parameter name below can find it.
                if (p is ControlParameterExtender)
                {
                    ControlParameterExtender cp = (ControlParameterExtender)p;
                    owner.ParameterExtenders.Add(cp.ParameterExtender);
                }
            }

            // Values are evaluated against the current HTTP context, so this needs a live request.
            foreach (DictionaryEntry p in SelectParameters.GetValues(HttpContext.Current, owner))
            {
                string paramName = (string)p.Key;
                ParameterExtender parameterExtender = owner.ParameterExtenders[paramName];
                object paramValue = p.Value;
                string strValue = paramValue as string;
                if (strValue != null)
                {
                    if (parameterExtender != null)
                    {
                        // For example, Prefix "%", value "foo" and Suffix "%" give "%foo%". Only
                        // string values get prefix, suffix and wildcard handling.
                        strValue = parameterExtender.Prefix + strValue + parameterExtender.Suffix;
                    }
                    // Each occurrence of the owner's wildcard text becomes the HQL "%". With "*"
                    // as the wildcard, "ab*" becomes "ab%".
                    if (owner.WildCard != null)
                        strValue = strValue.Replace(owner.WildCard, "%");
                    paramValue = strValue;
                }

                _innerParameters[paramName] = paramValue;
            }
        }

        /// <summary>
        /// Builds the typed parameters that are bound to the query. When
        /// ExcludeEmptySelectParameters is set, empty values are skipped entirely.
        /// </summary>
        private NamedQueryParameterCollection CreateQueryParameters()
        {
            NamedQueryParameterCollection queryParams = new NamedQueryParameterCollection();
            foreach (KeyValuePair<string, object> param in _innerParameters)
            {
                string paramName = param.Key;
                ParameterExtender parameterExtender = owner.ParameterExtenders[paramName];
                object paramValue = param.Value;
                if (owner.ExcludeEmptySelectParameters
                    && IsEmpty(paramValue))
                    continue;
                IType paramType = null;

                if (parameterExtender != null)
                {
                    // An explicit entity type name is resolved through BuildManager, which throws
                    // if the name is unknown. Otherwise a non-empty TypeCode selects an NHibernate
                    // type.
                    if (parameterExtender.Type != null)
                        paramType = NHibernateUtil.Entity(BuildManager.GetType(parameterExtender.Type, true));
                    else if (parameterExtender.TypeCode != TypeCode.Empty)
                        paramType = NHibernateUtils.GetType(parameterExtender.TypeCode);
                }
                // A null value carries no runtime type, so the type is taken from the mapped
                // property on the data object type. That property is the extender's PropertyName
                // if set, otherwise the parameter name.
                if (paramValue == null && paramType == null)
                {
                    paramType = NHibernateUtils.GetPropertyType(Session.SessionFactory, owner.DataObjectType,
                        parameterExtender != null && !string.IsNullOrEmpty(parameterExtender.PropertyName) ? parameterExtender.PropertyName : paramName);
                }
                queryParams.Add(new QueryParameter(paramName, paramValue, paramType));
            }
            return queryParams;
        }

        /// <summary>
        /// Uses only the first value in the keys dictionary, converted to the owner's identifier
        /// type. Returns null when the dictionary is empty.
        /// </summary>
        protected virtual object GetKey(IDictionary keys)
        {
            foreach (object value in keys.Values)
            {
                return value.ChangeType(owner.IdentifierType);
            }
            return null;
        }

        /// <summary>
        /// Returns metadata only for non-primitive, non-string types that the session factory maps
        /// under their full name. Otherwise it returns null, and callers treat the value as plain
        /// data.
        /// </summary>
        protected virtual IClassMetadata GetMetadata(Type type)
        {
            if (!type.IsPrimitive && type != typeof(string)
                && Session.SessionFactory.GetAllClassMetadata().ContainsKey(type.FullName))
            {
                return Session.SessionFactory.GetClassMetadata(type);
            }
            return null;
        }

        /// <summary>
        /// Converts a posted value to a property type, and for mapped entity types it resolves an
        /// identifier to an entity.
        /// </summary>
        protected virtual object GetConvertedValue(object value, Type type)
        {
            // A null or empty string bound for a value type yields that type's default, for
            // example 0 for int, rather than a conversion.
            if (type.IsValueType
                && (value == null || value is string && string.IsNullOrEmpty((string)value)))
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                IClassMetadata metadata = GetMetadata(type);
                if (metadata != null)
                {
                    if (value == null) return null;
                    Type mappedClass = metadata.MappedClass;
                    // A value that is already an instance of the mapped class is returned
                    // unchanged.
                    if (mappedClass.IsAssignableFrom(value.GetType()))
                        return value;
                    Type idType = metadata.IdentifierType.ReturnedClass;
                    if (value is string && string.IsNullOrEmpty((string)value)) return null;
                    // The identifier is converted by recursion. For example, a Customer property
                    // with int identifier and value "42" converts "42" to 42, then returns
                    // Session.Load(Customer, 42).
                    object id = GetConvertedValue(value, idType);
                    return Session.Load(mappedClass, id);
                }
                else return value.ChangeType(type);
            }
        }

        /// <summary>
        /// Assigns one posted field either by reflection on the data object type or through the
        /// data table adapter's column mapping, depending on GenerateDataTable.
        /// </summary>
        private void SetPropertyValue(object entity, string key, object value)
        {
            if (!owner.GenerateDataTable)
            {
                Type t = owner.DataObjectType;
                // The key must name a public property of the data object type. The value is
                // converted before the CanWrite check, so read-only properties are still converted
                // and then left unset.
                PropertyInfo p = t.GetProperty(key);
                object finalValue = GetConvertedValue(value, p.PropertyType);
                if (p.CanWrite)
                {
                    p.SetValue(entity, finalValue, null);
                }
            }
            else
            {
                // The shared adapter's Data is replaced with this single entity so the adapter can
                // resolve its mapped property.
                ObjectDataTableAdapter dta = DataTableAdapter;
                dta.Data = new object[] { entity };

                // A column can redirect updates to a different property. When a column's name
                // matches the key and it has an UpdatePropertyName, that name is used instead.
                foreach (PropertyColumn col in owner.DataTableConfig.Columns)
                {
                    if (col.ColumnName == key)
                    {
                        if (!string.IsNullOrEmpty(col.UpdatePropertyName))
                        {
                            key = col.UpdatePropertyName;
                        }
                        break;
                    }
                }
                Common.Data.PropertyColumn prop = dta.GetMappedProperty(key);
                Type propType = prop != null ? prop.Type : null;

                // With no known property type, the raw value is passed to the adapter unchanged.
                if (propType != null)
                    value = GetConvertedValue(value, propType);
                dta.SetProperty(entity, key, value);
            }

        }

        /// <summary>
        /// Column types given only by name are resolved through BuildManager, which throws if a
        /// name is not found. The resolved type is stored back on the configured column, so later
        /// calls skip the lookup.
        /// </summary>
        private ObjectDataTableAdapter CreateDataTableAdapter()
        {
            ObjectDataTableAdapter dta = new ObjectDataTableAdapter();

            DataTableAdapterConfig config = owner.DataTableConfig;
            foreach (Common.Web.CustomControls.PropertyColumn p in config.Columns)
            {
                if (p.Type == null && p.TypeName != null)
                {
                    p.Type = BuildManager.GetType(p.TypeName, true, false);
                }
                dta.Columns.Add(p);
            }
            dta.AutoGenerateColumns = config.AutoGenerateColumns;
            if (config.PropertiesToIgnore != null)
                dta.PropertiesToIgnore.AddRange(config.PropertiesToIgnore);
            dta.Type = owner.DataObjectType;

            return dta;
        }

        /// <summary>
        /// Order of steps: process parameters, build the sort, choose the base query, add the where
        /// clause, create parameters, let Selecting rewrite or cancel, apply paging, run the query,
        /// then count and shape the result.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            // Throws if the arguments request sorting, paging or a total count that this view's
            // Can* properties do not allow.
            arguments.RaiseUnsupportedCapabilitiesError(this);

            bool isQuery = owner.Query != null; //supply the query directly.
            //create parameterextenders for controlparameter instances.
            ProcessSelectParameters();

            string strOrderQueryPart = null;
            string sortExp = arguments.SortExpression;
            // Only the incoming sort expression is pattern-checked, and this check runs before the
            // default sort is substituted.
            if (!string.IsNullOrEmpty(sortExp) && !IsValidSortExpression(sortExp))
                throw new ArgumentException("Invalid sort expression.", "arguments");
            if (string.IsNullOrEmpty(sortExp)) sortExp = owner.DefaultSortExpression;
            if (!string.IsNullOrEmpty(sortExp))
            {
                if (isQuery)
                {
                    strOrderQueryPart = string.Format(" order by {0}", sortExp);
                }
                else
                {
                    // For the generated query, only the first space splits field from direction.
                    // "Name desc" gives " order by o.Name desc", and "Name" gives " order by
                    // o.Name ASC".
                    string[] split = sortExp.Split(new Char[] { ' ' }, 2);
                    strOrderQueryPart = string.Format(" order by o.{0} {1}", split[0],
                        split.Length > 1 ? split[1] : "ASC");
                }

            }

            string strQuery = null;

            if (isQuery)
            {
                strQuery = owner.Query;
            }
            else
            {
                strQuery = string.Format("select o from {0} o", owner.DataObjectType.Name);
            }
            // Any existing " where " in the query, in any case, suppresses every generated
            // fragment, including the owner's WhereFragments.
            if (strQuery.IndexOf(" where ", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                var whereClauses =
                    new List<QueryFragment>(owner.WhereFragments);
                if (owner.AutoGenerateWhereClauseFromSelectParams)
                    whereClauses.AddRange(GenerateWhereFragmentsFromSelectParameters());

                FilterUnfulfilledDependencies(whereClauses);

                string strWhereQueryPart = BuildWhereClause(whereClauses);

                strQuery += strWhereQueryPart;
            }

            strQuery += strOrderQueryPart;


            // Parameters are built after filtering, but from all processed values, not only those
            // used by the kept fragments.
            NamedQueryParameterCollection queryParams = CreateQueryParameters();
            
            NHibernateSelectingArgs args = new NHibernateSelectingArgs(strQuery, queryParams, arguments, false);
            // Handlers may replace the query text or cancel. Cancelling returns null before any
            // database call.
            owner.OnSelecting(args);
            if (args.Cancel) return null;
            strQuery = args.Query;
            IQuery query = Session.CreateQuery(strQuery);

            #region Pages
            // SetFirstResult is applied only for a positive start row, so row 0 leaves the query's
            // start unchanged.
            if (CanPage)
            {
                if (arguments.MaximumRows > 0)
                    query.SetMaxResults(arguments.MaximumRows);
                if (arguments.StartRowIndex > 0)
                    query.SetFirstResult(arguments.StartRowIndex);
            }
            #endregion

            queryParams.Apply(query);

            IList result = query.List();


            #region Pages
            // When paging arguments are in use, a separate count query is needed. Otherwise the
            // fetched list already holds every row.
            if (arguments.RetrieveTotalRowCount)
            {
                if (arguments.MaximumRows > 0 || arguments.StartRowIndex > 0)
                {
                    if (owner.AutoGenerateCountQuery)
                    {
                        // The count query keeps everything from the first "from " and drops the
                        // order by. For example, "select o from Order o where o.A = :A order by
                        // o.Id ASC" becomes "select Count(*) from Order o where o.A = :A".
                        string strCountQuery = strQuery.Substring(strQuery.IndexOf("from ", StringComparison.InvariantCultureIgnoreCase));
                        int idx = strCountQuery.IndexOf(" order by ", StringComparison.InvariantCultureIgnoreCase);
                        if (idx >= 0)
                        {
                            strCountQuery = strCountQuery.Substring(0, idx);
                        }
                        strCountQuery = "select Count(*) " + strCountQuery;
                        NHibernateSelectingArgs countArgs = new NHibernateSelectingArgs(strCountQuery, queryParams, 
                            arguments, true);
                        owner.OnSelecting(countArgs);
                        strCountQuery = countArgs.Query;
                        IQuery countQuery = Session.CreateQuery(strCountQuery);
                        // A cancelled count reports -1 as the total row count. The same parameters
                        // as the main query are bound otherwise.
                        if (countArgs.Cancel)
                        {
                            arguments.TotalRowCount = -1;
                        }
                        else
                        {
                            queryParams.Apply(countQuery);
                            arguments.TotalRowCount =
                                Convert.ToInt32(countQuery.UniqueResult());
                        }
                    }
                }
                else
                {
                    // Unpaged: the count is the number of rows actually returned.
                    arguments.TotalRowCount = result.Count;
                }
            }

            #endregion
            // In data table mode, the adapter converts the entity list into a DataTable, and its
            // default view is returned. OnSelected is raised only in the list branch.
            if (owner.GenerateDataTable)
            {
                ObjectDataTableAdapter dta = DataTableAdapter;
                dta.Data = result;

                _resultDataTable = dta.GenerateDataTable();
                return _resultDataTable.DefaultView;
            }
            else
            {
                _resultList = result;

                owner.OnSelected(EventArgs.Empty);

                return _resultList;
            }
        }

        /// <summary>
        /// Loads the entity and assigns only the fields that changed. Returns 1 if anything was
        /// saved, and 0 if nothing changed or Updating was cancelled.
        /// </summary>
        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            object currentInstance = LoadEntity(keys);

            bool updated = false;
            foreach (string key in values.Keys)
            {
                // 更过滤特殊属性的情况
                if(key.Equals(owner.IdentifierProperty))
                {
                    continue;
                }
                // A field is treated as unchanged only when both old and new values are non-null
                // and equal. A null on either side counts as a change.
                if (values[key] != null && oldValues[key] != null
                    && values[key].Equals(oldValues[key]))
                    continue;

                SetPropertyValue(currentInstance, key, values[key]);
                updated = true;
            } 
            // Updating, the session update, the commit and the change notifications all run only
            // when at least one field was assigned.
            if (updated)
            {
                NHibernateEntityCancelEventArgs args = new NHibernateEntityCancelEventArgs(currentInstance);
                owner.OnUpdating(args);
                if (args.Cancel) return 0;
                Session.Update(currentInstance);
                if (owner.AutoCommit) CommitAndHandleRollback();
                owner.OnUpdated(EventArgs.Empty);
                OnDataSourceViewChanged(EventArgs.Empty);
            }
            return updated ? 1 : 0;
        }
        
        /// <summary>
        /// Lets an OnLoadingEntity handler supply the entity. Otherwise it loads by the converted
        /// key through the session. The key is computed before the handler runs in either case.
        /// </summary>
        protected virtual object LoadEntity(IDictionary keys)
        {
            Type t = owner.DataObjectType;
            object key = GetKey(keys);
            NHibernateEntityLoadingArgs args = new NHibernateEntityLoadingArgs(keys);
            owner.OnLoadingEntity(args);
            if (args.Entity != null) return args.Entity;
            return Session.Load(t, key);
        }
        /// <summary>
        /// Commits the session's transaction and begins one first if none is active. On failure it
        /// rolls back, closes the session and rethrows.
        /// </summary>
        public virtual void CommitAndHandleRollback()
        {
            try
            {
                if (!Session.Transaction.IsActive)
                    Session.BeginTransaction();
                Session.Transaction.Commit();
            }
            catch (Exception)
            {
                Session.Transaction.Rollback();
                Session.Close();
                throw;
            }
        }
        /// <summary>
        /// Loads the entity for the key, raises cancellable Deleting, then deletes it. Returns 0
        /// when cancelled and 1 otherwise.
        /// </summary>
        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
        {
            object entity = LoadEntity(keys);
            NHibernateEntityCancelEventArgs args = new NHibernateEntityCancelEventArgs(entity);
            owner.OnDeleting(args);
            if (args.Cancel)
                return 0;
            Session.Delete(entity);
            if (owner.AutoCommit) CommitAndHandleRollback();
            owner.OnDeleted(EventArgs.Empty);
            OnDataSourceViewChanged(EventArgs.Empty);
            return 1;
        }

        /// <summary>
        /// Builds a new instance from the owner and assigns every posted field, the identifier
        /// included. It then raises cancellable Inserting and saves. Returns 0 when cancelled and 1
        /// otherwise.
        /// </summary>
        protected override int ExecuteInsert(IDictionary values)
        {
            object obj = owner.CreateNewInstance();
            foreach (string key in values.Keys)
            {
                SetPropertyValue(obj, key, values[key]);
            }
            NHibernateEntityCancelEventArgs args = new NHibernateEntityCancelEventArgs(obj);
            owner.OnInserting(args);
            if (args.Cancel)
                return 0;
            Session.Save(obj);
            if (owner.AutoCommit)
                CommitAndHandleRollback();
            owner.OnInserted(new NHibernateEntityEventArgs(obj));
            OnDataSourceViewChanged(EventArgs.Empty);
            return 1;
        }
        
    }
}
