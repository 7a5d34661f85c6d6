/*
 * Settings for turning results into a DataTable, declared as nested markup. ParseChildren(true)
 * maps child elements to its properties, and ExpandableObjectConverter lets designers expand it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Common.Web.CustomControls
{
	[ParseChildren(true), TypeConverter( typeof( ExpandableObjectConverter ) ), PersistChildren(false)]
	public class DataTableAdapterConfig
	{
		/// <summary>
		/// Defaults to true, matching the DefaultValue attribute, so designers leave it out of
		/// markup unless it is switched off.
		/// </summary>
		private bool _autoGenerateColumns = true;

		[NotifyParentProperty(true), DefaultValue(true)]
		public bool AutoGenerateColumns
		{
			get { return _autoGenerateColumns; }
			set { _autoGenerateColumns = value; }
		}
		
		/// <summary>
		/// Created eagerly and never replaced, so column elements in markup are added to this
		/// instance. The elements are the PropertyColumn type from this namespace.
		/// </summary>
		private Collection<PropertyColumn> _columns = new Collection<PropertyColumn>();

		[Description("List of columns"), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), DefaultValue((Collection<PropertyColumn>) null)]
		public Collection<PropertyColumn> Columns
		{
			get { return _columns; }
		}	

		/// <summary>
		/// Null until set; StringArrayConverter turns a comma-separated markup value into the
		/// array.
		/// </summary>
		private string[] _propertiesToIgnore;

		[NotifyParentProperty(true)]
		[TypeConverter(typeof(StringArrayConverter))]
		public string[] PropertiesToIgnore
		{
			get { return _propertiesToIgnore; }
			set { _propertiesToIgnore = value; }
		}
		
	}
}
