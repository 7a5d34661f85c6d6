/*
 * Maps an entity property name to a column name, with an optional Type. The shorter constructors
 * fill in the gaps, so new PropertyColumn("Name") gives PropertyName "Name", ColumnName "Name" and
 * a null Type.
 */
using System;

namespace Common.Data
{
	public class PropertyColumn
	{
		public PropertyColumn()
		{
		}

		public PropertyColumn(string propertyName, string columnName, Type type)
		{
			_sourceProperty = propertyName;
			_columnName = columnName;
			_type = type;
		}

		public PropertyColumn(string propertyName, string columnName) : this(propertyName, columnName, null)
		{
		}

		public PropertyColumn(string propertyName) : this(propertyName, propertyName)
		{
		}

		private string _sourceProperty;

		public string PropertyName
		{
			get { return _sourceProperty; }
			set { _sourceProperty = value; }
		}

		private string _columnName;

		public string ColumnName
		{
			get { return _columnName; }
			set { _columnName = value; }
		}

		private Type _type;

		public Type Type
		{
			get { return _type; }
			set { _type = value; }
		}

	}
}
