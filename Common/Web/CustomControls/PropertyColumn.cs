/*
 * Markup-facing variant of Common.Data.PropertyColumn, used in DataTableAdapterConfig.Columns. It
 * hides the inherited Type from the property browser and adds string TypeName and
 * UpdatePropertyName settings.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using NHibernate.Metadata;
using NHibernate.Type;

namespace Common.Web.CustomControls
{
	public class PropertyColumn : Common.Data.PropertyColumn
	{
		
		[Browsable(false)]
		public new Type Type
		{
			get { return base.Type; }
			set { base.Type = value; }
		}

		private string _typeName;

		[NotifyParentProperty(true)]
		public virtual string TypeName
		{
			get { return _typeName; }
			set { _typeName = value; }
		}

		private string _updatePropertyName;

		[NotifyParentProperty(true)]
		public virtual string UpdatePropertyName
		{
			get { return _updatePropertyName; }
			set { _updatePropertyName = value; }
		}
	}
}
