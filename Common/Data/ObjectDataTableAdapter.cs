/*
 * Turns a list of objects into a DataTable, with one row per list item and columns mapped to
 * properties. Columns come from the item type when AutoGenerateColumns is on, minus
 * PropertiesToIgnore, followed by the explicit Columns. Mappings are built once by
 * EnsureInitialized and rebuilt after Data is reassigned. Values are read through Spring's object
 * wrapper or, for "[i]" paths, Spring expressions; SetProperty writes values back the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using Spring.Expressions;
using Spring.Objects;

namespace Common.Data {
	public class ObjectDataTableAdapter {
		public const string ValueKey = "_Value_";

		private IList _data;
		private Collection<PropertyColumn> _columns = new Collection<PropertyColumn>();
		private bool _autoGenerateColumns = true;
		private StringCollection _propertiesToIgnore = new StringCollection();
	    private List<PropertyColumn> _internalMappings;
		private bool _initialized = false;
	    private Type _type;
		private string _anonymousColumnPrefix = "Column";
		private bool _ignoreAllReflectionExceptions = true;

		public ObjectDataTableAdapter() { }
		public ObjectDataTableAdapter(IList data) {
			_data = data;
		}

		public Collection<PropertyColumn> Columns {
			get { return _columns; }
		}

		public IList Data {
			get { return _data; }
			set {
				_data = value;
				_initialized = false;
			}
		}

		[DefaultValue(true)]
		public bool AutoGenerateColumns {
			get { return _autoGenerateColumns; }
			set { _autoGenerateColumns = value; }
		}

		public StringCollection PropertiesToIgnore {
			get { return _propertiesToIgnore; }
		}

		[DefaultValue("Column")]
		public string AnonymousColumnPrefix {
			get { return _anonymousColumnPrefix; }
			set { _anonymousColumnPrefix = value; }
		}

		private void EnsureInitialized() {
			if (_initialized) return;

			// Primitive and string items become one column holding the item itself. Array items
			// become columns "[0]", "[1]" and so on, counted from the first element. Other items
			// become one column per public property.
			_internalMappings = new List<PropertyColumn>();
			
			if (AutoGenerateColumns) {
				Type type = GetDataObjectType();

				if (type != null) {
					if (type.IsPrimitive || type == typeof(String)) {
						_internalMappings.Add(new PropertyColumn(ValueKey, AnonymousColumnPrefix + "0", type));
					} else if (type.IsArray && _data.Count > 0) {
						// These index columns have no type; GenerateDataTable fixes their type
						// from the first non-null value found.
						int elementCount = ((IList) _data[0]).Count;
						for (int i = 0; i < elementCount; i++) {
							_internalMappings.Add(new PropertyColumn("[" + i + "]", AnonymousColumnPrefix + i));
						}
					} else {
						PropertyInfo[] properties = type.GetProperties();
						foreach (PropertyInfo property in properties) {
							_internalMappings.Add(new PropertyColumn(property.Name, property.Name, property.PropertyType));
						}
					}
				}
			}

		    // Filtering runs before the explicit columns are added, so PropertiesToIgnore never
		    // removes those.
		    _internalMappings.RemoveAll(delegate(PropertyColumn mapping) {
		    	return PropertiesToIgnore.Contains(mapping.ColumnName);
		    });

			_internalMappings.AddRange(_columns);

			_initialized = true;
		}

		private Type GetDataObjectType() {
			return Type ?? GuessType();
		}

		/// <summary>
		/// Keeps the first non-null item's type and widens it only to a later item's type that is a
		/// base of it. Example: [Dog, Animal] gives Animal, but [Dog, Cat] stays Dog. Gives null if
		/// every item is null.
		/// </summary>
		private Type GuessType() {
			Type type = null;
			foreach (object obj in _data) {
				if (obj == null) {
					continue;
				}

				Type objType = obj.GetType();
				if (type == null)
					type = objType;
				else if (objType.IsAssignableFrom(type))
					type = objType;
			}
			return type;
		}

		public PropertyColumn GetMappedProperty(string name) {
			EnsureInitialized();

			foreach (PropertyColumn column in _internalMappings) {
				if (column.ColumnName == name) return column;
			}

			return null;
		}

		public object GetProperty(object obj, string name) {
			EnsureInitialized();
			return GetProperty(new ObjectWrapper(obj), GetMappedProperty(name));
        }

		public object GetProperty(IObjectWrapper wrapper, PropertyColumn mapping) {
			string p = mapping.PropertyName;

			// A ValueKey mapping returns the item itself.
			if (p == ValueKey) return wrapper.WrappedInstance;

			try {
				// A path starting with "[" is evaluated as a Spring indexer expression; anything
				// else is read as a property path.
				return p.StartsWith("[") ? ExpressionEvaluator.GetValue(wrapper.WrappedInstance, p) : wrapper.GetPropertyValue(p);
			}
			catch (Spring.Core.NullValueInNestedPathException) {
				// A null step inside a nested path always yields null. Other exceptions yield null
				// only while IgnoreAllReflectionExceptions is true.
				return null;
			}
			catch (Exception) {
				if (!IgnoreAllReflectionExceptions) throw;
				return null;
			}
		}

		[DefaultValue(true)]
		public virtual bool IgnoreAllReflectionExceptions { get { return _ignoreAllReflectionExceptions; } set { _ignoreAllReflectionExceptions = value; } }

		public bool IsNullable(Type type) {
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof (Nullable<>);
		}

		public void SetProperty(object obj, string name, object value) {
			EnsureInitialized();
			SetProperty(new ObjectWrapper(obj), GetMappedProperty(name), value);
		}

		private void SetProperty(IObjectWrapper wrapper, PropertyColumn mapping, object value) {
			string name = mapping.PropertyName;
			Type type = wrapper.GetPropertyType(name);

			// DBNull becomes null for Nullable<T> properties, so the wrapper gets a value it can
			// assign.
			if (IsNullable(type) && value == DBNull.Value) value = null;

			PropertyValue pv = new PropertyValue(name, value);
			try {
				if (name.StartsWith("[")) {
					ExpressionEvaluator.SetValue(wrapper.WrappedInstance, name, value);
				}
				else {
					wrapper.SetPropertyValue(pv);
				}
			}
			catch (Exception) {
			}
		}

		private Type GetDataTableStorageType(Type type) {
			// DataTable columns take the underlying type, so int? is stored as int.
			return IsNullable(type) ? Nullable.GetUnderlyingType(type) : type;
		}

		public DataTable GenerateDataTable() {
			EnsureInitialized();

			DataTable dt = new DataTable();

			foreach (PropertyColumn mapping in _internalMappings) {
				// An untyped mapping gets a default column here; its type is set from data below.
				if (mapping.Type == null)
					dt.Columns.Add(mapping.ColumnName);
				else {
					Type type = GetDataTableStorageType(mapping.Type);

					dt.Columns.Add(mapping.ColumnName, type);
				}
			}

			// Populate the DataTable once the untyped columns have their types
			List<object[]> rows = new List<object[]>();
			foreach (object obj in _data) {
				IObjectWrapper wrapper = obj != null ? new ObjectWrapper(obj) : new ObjectWrapper();
				object[] row = new object[_internalMappings.Count];
				int columnCount = 0;
				foreach (PropertyColumn mapping in _internalMappings) {
					object value = GetProperty(wrapper, mapping);

					// If the column was undefined and we have a value,
					// then set the column type
					if (mapping.Type == null && value != null) {
						dt.Columns[columnCount].DataType = GetDataTableStorageType(value.GetType());
					}

					row[columnCount++] = value;
				}
				rows.Add(row);
			}
			// Rows are added only after every value has been read, because a DataTable rejects
			// changing a column's DataType once it has rows.
			foreach (object[] row in rows)
				dt.Rows.Add(row);

			return dt;
		}

		private void dt_ColumnChanging(object sender, DataColumnChangeEventArgs e) {
			// The row's position in the table is used as the index into Data, so table and list
			// must keep the same order.
			int rowIndex = e.Row.Table.Rows.IndexOf(e.Row);

			PropertyColumn mapping = GetMappedProperty(e.Column.ColumnName);

			object obj = Data[rowIndex];

			// For the value column the list element itself is replaced; otherwise the property on
			// the element is set.
			if (mapping.ColumnName == ValueKey) {
				Data[rowIndex] = e.ProposedValue;
			}
			else 
				SetProperty(obj, e.Column.ColumnName, e.ProposedValue);
		}

		public virtual Type Type { get { return _type; } set { _type = value; } }
	}
}
