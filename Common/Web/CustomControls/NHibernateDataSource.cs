/*
 * ASP.NET data source control for NHibernate entities. It holds the HQL query, entity type, select
 * parameters, paging, WHERE fragment and DataTable settings, and hands them to a single
 * NHibernateDataView created in its constructor. It resolves the entity Type from TypeName on
 * demand and reads the identifier's name and type from the session factory's class metadata.
 * Sessions are supplied lazily: a CreatingSession handler may provide one before the control falls
 * back to SessionHolder.Current. The internal On* methods raise the control's events, and
 * CreateNewInstance lets an ObjectCreating handler supply an entity before falling back to
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using NHibernate;
using NHibernate.Metadata;
using log4net;
using Common.Util;
using System.Web.UI.WebControls;
using System.Web.Compilation;
using System.Data;
using Common.Data.Hibernate;
using Common.Data;

namespace Common.Web.CustomControls
{
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class NHibernateDataSource : DataSourceControl
	{
		private string typeName;
		private NHibernateDataView dataView;
		
		/// <summary>
		/// Every instance has exactly one view, named by the first entry of viewNames; GetView and
		/// SelectParameters both rely on this field being set here.
		/// </summary>
		public NHibernateDataSource()
		{
			this.dataView = new NHibernateDataView(this, viewNames[0]);
		}


		[Browsable(false)]
		public NHibernateDataView DataView
		{
			get { return dataView; }
		}

		#region Hibernate Properties

		private string _query;
		[DefaultValue((string) null)]
		[Description("The HQL query (without ORDER BY -- use DefaultSortExpression)")]
		[Category("Data")]
		public string Query
		{
			get
			{
				return _query;
			}
			set
			{
				// Only a real change raises DataSourceChanged, so bound controls rebind once;
				// assigning the same string again, or null over null, does nothing.
				if (!String.Equals(value, _query))
				{
					_query = value;
					RaiseDataSourceChangedEvent(EventArgs.Empty);
				}
			}
		}

		[Category("Data")]
		[DefaultValue("")]
		[Description("The NHibernate entity Type to be queried and bound to")]
		public string TypeName
		{
			get
			{
				return typeName;
			}
			set
			{
				if (!String.Equals(value, typeName))
				{
					typeName = value;
					RaiseDataSourceChangedEvent(EventArgs.Empty);
				}
			}
		}

		private bool _excludeEmptySelectParameters;
		[DefaultValue(false)]
		[Description("Do not generate Where clause fragments for parameters with empty values")]
		[Category("Behavior")]
		public bool ExcludeEmptySelectParameters
		{
			get { return _excludeEmptySelectParameters; }
			set { _excludeEmptySelectParameters = value; }
		}

		private Type dataObjectType;
		[Browsable(false)]
		[Description("The Type corresponding to TypeName")]
		public Type DataObjectType
		{
			get
			{
				// Resolved through BuildManager.GetType with throwOnError true and case-sensitive
				// matching, so an unknown name throws instead of returning null. The result is
				// cached, so a later TypeName change is not re-resolved unless DataObjectType is
				// first set to null. An empty TypeName leaves the result null.
				if (dataObjectType == null && !String.IsNullOrEmpty(TypeName)) {
					dataObjectType = BuildManager.GetType(TypeName, true, false);
				}
				return dataObjectType;
			}
			set
			{
				dataObjectType = value;
			}
		}

		private Type _identifierType;
		private string _identifierProperty;

		/// <summary>
		/// Loads identifier metadata once. _identifierProperty doubles as the already-loaded flag,
		/// and a null DataObjectType leaves both fields null, so the next call tries again.
		/// </summary>
		private void EnsureTypeInfo()
		{
			if (_identifierProperty != null) return;
			if (DataObjectType == null) return;

			// Reading Session here may create a session and raise CreatingSession. For an entity
			// with an int identifier mapped as Id, this sets _identifierType to typeof(int) and
			// _identifierProperty to "Id".
			IClassMetadata cmd = Session.SessionFactory.GetClassMetadata(DataObjectType);
			_identifierType = cmd.IdentifierType.ReturnedClass;
			_identifierProperty = cmd.IdentifierPropertyName;


		}

		[Browsable(false)]
		[Category("Data")]
		[Description("The Type of the entity's identifier")]
		internal Type IdentifierType
		{
			get
			{
				EnsureTypeInfo();
				return _identifierType;
			}
		}

		[Browsable(false)]
		[Category("Data")]
		internal string IdentifierProperty
		{
			get
			{
				EnsureTypeInfo();
				return _identifierProperty;
			}
		}

		[Category("Data")]
		[DefaultValue((string) null)]
		[Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ParameterCollection SelectParameters
		{
			get
			{
				// The collection belongs to the view, so parameters declared on the control and
				// those the view works with are the same instances.
				return dataView.SelectParameters;
			}
		}


		private bool _enablePaging;
		[DefaultValue(false)]
		[Description("Enable NHibernate paging, which will disable total count retrieval unless AutoGenerateCountQuery is enabled.")]
		[Category("Behavior")]
		public virtual bool EnablePaging
		{
			get { return _enablePaging; }
			set { _enablePaging = value; }
		}

		/// <summary>
		/// Created with the control and exposed without a setter, so markup adds fragments to this
		/// same instance and it is never null.
		/// </summary>
		private Collection<QueryFragment> _whereFragments = new Collection<QueryFragment>();

		[DefaultValue((object) null)]
		[Category("Data")]
		[Description("QueryFragments which may be added to the WHERE clause at runtime")]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public virtual Collection<QueryFragment> WhereFragments
		{
			get { return _whereFragments; }
		}

		private bool _autoGenerateWhereClauseFromSelectParams = true;
		
		[DefaultValue(true)]
		[Description("Generate a WHERE clause fragment for each SelectParameter")]
		[Category("Behavior")]
		public virtual bool AutoGenerateWhereClauseFromSelectParams
		{
			get { return _autoGenerateWhereClauseFromSelectParams; }
			set { _autoGenerateWhereClauseFromSelectParams = value; }
		}

		private string _defaultSortExpression;

		[Category("Behavior")]
		[Description("The sort expression that will be used if none are specified in the select arguments")]
		public virtual string DefaultSortExpression
		{
			get { return _defaultSortExpression; }
			set { _defaultSortExpression = value; }
		}
		
		private string _wildCardCharacter = "*";
		
		[Description("The character that will be replaced with the corresponding database wildcard (usually \"%\")")]
		[DefaultValue("*")]
		public virtual string WildCard
		{
			get { return _wildCardCharacter; }
			set { _wildCardCharacter = value; }
		}

		/// <summary>
		/// Like WhereFragments, this is a single instance that markup fills in place.
		/// </summary>
		private ParameterExtenderCollection _parameterExtenders = new ParameterExtenderCollection();

		[DefaultValue((object)null)]
		[Category("Data")]
		[Description("Extra configuration about how SelectParameters should be handled")]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ParameterExtenderCollection ParameterExtenders
		{
			get { return _parameterExtenders; }
		}

		private bool _generateDataTable = false;

		[Category("Behavior"), DefaultValue(false), Description("Put the returned result set into a DataTable")]
		public bool GenerateDataTable
		{
			get { return _generateDataTable; }
			set { _generateDataTable = value; }
		}

		private DataTableAdapterConfig _dataTableConfig = new DataTableAdapterConfig();

		[PersistenceMode(PersistenceMode.InnerProperty), Description("Extra configuration about how to generate a DataTable from the results"), Category("Behavior"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), TypeConverter(typeof(ExpandableObjectConverter)), DefaultValue((string)null)]
		public DataTableAdapterConfig DataTableConfig
		{
			get { return _dataTableConfig; }
		}

		private bool _autoGenerateCountQuery = true;
		/// <summary>
		/// Generates a total count HQL Query from the Query. Requires EnablePaging
		/// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Used with EnablePaging, generate a Select Count(*) query from the original query")]
		public virtual bool AutoGenerateCountQuery
		{
			get { return _autoGenerateCountQuery; }
			set { _autoGenerateCountQuery = value; }
		}

		#endregion

		#region Session handling

		private bool _autoCommit = true;

		[Category("Behavior"), Description("Automatically commit any updates, inserts, or deletions"), DefaultValue(true)]
		public bool AutoCommit
		{
			get { return _autoCommit; }
			set { _autoCommit = value; }
		}
		
		[Browsable(false)]
		public virtual ISession Session
		{
			get
			{
				// A new session is obtained when none is held or the held one has been closed, so
				// this getter never returns a closed session; the result is kept for reuse.
				if (_session == null || !_session.IsOpen)
				{
					_session = CreateSession();
				}
				return _session;
			}
			// A session assigned here, for example by a CreatingSession handler, is used as is
			// until it is closed.
			set { _session = value; }
		}

		private ISession _session;

		[Category("Behavior"), Description("FlushMode to use with all newly created sessions"), DefaultValue(typeof(FlushMode), "Commit")]
		public FlushMode FlushMode
		{
			get { return _flushMode; }
			set { _flushMode = value; }
		}

		/// <summary>
		/// Commit by default; FlushMode.Unspecified tells CreateSession to leave the session's own
		/// flush mode untouched.
		/// </summary>
		private FlushMode _flushMode = FlushMode.Commit;
		#endregion

		#region Events

		public event EventHandler Deleted;
		
		/// <summary>
		/// Each On* method raises its event only when there are subscribers. The methods taking
		/// cancel args do not read Cancel afterwards.
		/// </summary>
		internal virtual void OnDeleted(EventArgs e)
		{
			if (Deleted != null)
				Deleted(this, e);
		}

		public event EventHandler<NHibernateEntityCancelEventArgs> Deleting;

		internal virtual void OnDeleting(NHibernateEntityCancelEventArgs e)
		{
			if (Deleting != null)
				Deleting(this, e);
		}

		public event EventHandler<NHibernateEntityEventArgs> Inserted;

		internal virtual void OnInserted(NHibernateEntityEventArgs e)
		{
			if (Inserted != null)
				Inserted(this, e);
		}

		public event EventHandler<NHibernateEntityCancelEventArgs> Inserting;

		internal virtual void OnInserting(NHibernateEntityCancelEventArgs e)
		{
			if (Inserting != null)
				Inserting(this, e);
		}

		public event EventHandler<NHibernateEntityEventArgs> ObjectCreated;

		internal virtual void OnObjectCreated(NHibernateEntityEventArgs e)
		{
			if (ObjectCreated != null)
				ObjectCreated(this, e);
		}

		public event EventHandler<NHibernateEntityEventArgs> ObjectCreating;

		internal virtual void OnObjectCreating(NHibernateEntityEventArgs e)
		{
			if (ObjectCreating != null)
				ObjectCreating(this, e);
		}

		public event EventHandler Selected;

		internal virtual void OnSelected(EventArgs e)
		{
			if (Selected != null)
				Selected(this, e);
		}

		public event EventHandler<NHibernateSelectingArgs> Selecting;

		internal virtual void OnSelecting(NHibernateSelectingArgs e)
		{
			if (Selecting != null)
				Selecting(this, e);
		}

		public event EventHandler Updated;

		internal virtual void OnUpdated(EventArgs e)
		{
			if (Updated != null)
				Updated(this, e);
		}

		public event EventHandler<NHibernateEntityCancelEventArgs> Updating;

		internal virtual void OnUpdating(NHibernateEntityCancelEventArgs e)
		{
			if (Updating != null)
				Updating(this, e);
		}

		public event EventHandler<NHibernateEntityLoadingArgs> LoadingEntity;

		internal virtual void OnLoadingEntity(NHibernateEntityLoadingArgs e)
		{
			if (LoadingEntity != null)
				LoadingEntity(this, e);
		}

		public event EventHandler CreatingSession;

		internal virtual void OnCreatingSession(EventArgs e)
		{
			if (CreatingSession != null)
				CreatingSession(this, e);
		}

		#endregion
		
		protected virtual ISession CreateSession()
		{
			// Cleared first so that a CreatingSession handler's assignment to Session can be
			// detected. A handler should set Session rather than read it, because reading it while
			// _session is null calls CreateSession again.
			_session = null;

			OnCreatingSession(EventArgs.Empty);

			// A handler-supplied session is returned without applying FlushMode.
			if (_session != null)
				return _session;
			else
			{
				ISession session = SessionHolder.Current;

				if (this.FlushMode != FlushMode.Unspecified)
					session.FlushMode = this.FlushMode;

				return session;
			}
		}

		public virtual object CreateNewInstance()
		{
			// Starts with a null entity so an ObjectCreating handler can supply a prebuilt
			// instance.
			NHibernateEntityEventArgs args = new NHibernateEntityEventArgs(null);

			OnObjectCreating(args);

			object result = null;

			// Without a supplied entity, Activator.CreateInstance needs DataObjectType to be
			// non-null and to have a public parameterless constructor. ObjectCreated then receives
			// whichever object is returned.
			if (args.Entity != null)
				result = args.Entity;
			else
				result = Activator.CreateInstance(DataObjectType);
			
			
			OnObjectCreated(new NHibernateEntityEventArgs(result));
			
			return result;

		}

		/// <summary>
		/// Single view name shared by all instances; both the constructor and GetViewNames read it.
		/// </summary>
		private static readonly string[] viewNames = new string[] {"DefaultView"};

		protected override DataSourceView GetView(string viewName)
		{
			// viewName is ignored; every name yields the one dataView.
			return this.dataView;
		}

		protected override ICollection GetViewNames()
		{
			return viewNames;
		}

	}

	/// <summary>
	/// Event data for LoadingEntity: Keys is fixed at construction, while Entity starts null and
	/// handlers may assign it.
	/// </summary>
	public class NHibernateEntityLoadingArgs : EventArgs
	{
		public NHibernateEntityLoadingArgs(IDictionary keys)
		{
			_keys = keys;
		}

		IDictionary _keys;

		public IDictionary Keys
		{
			get { return _keys; }
		}

		object _entity;

		public object Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}
	}
}
