// Stub: a small working replacement for the parts of Spring.NET (Spring.Core) that ObjectDataTableAdapter calls.
// Spring.NET is not served by the package registry; property paths and "[i]" indexes are resolved by reflection.
using System;
using System.Collections;
using System.Reflection;

namespace Spring.Core
{
	public class NullValueInNestedPathException : Exception
	{
		public NullValueInNestedPathException(string path) : base("Null value in nested property path '" + path + "'") { }
	}
}

namespace Spring.Expressions
{
	public static class ExpressionEvaluator
	{
		/// <summary>
		/// Only a bracketed integer index into an IList is understood here, so "[2]" gives root[2];
		/// Spring.NET evaluates full expressions, such as property paths, method calls and
		/// operators, against the root.
		/// </summary>
		public static object GetValue(object root, string expression)
		{
			return ((IList)root)[Index(expression)];
		}

		public static void SetValue(object root, string expression, object newValue)
		{
			((IList)root)[Index(expression)] = newValue;
		}

		private static int Index(string expression)
		{
			return int.Parse(expression.Trim().TrimStart('[').TrimEnd(']'));
		}
	}
}

namespace Spring.Objects
{
	public class PropertyValue
	{
		private string _name;
		private object _value;

		public PropertyValue(string name, object value)
		{
			_name = name;
			_value = value;
		}

		public string Name { get { return _name; } }

		public object Value { get { return _value; } }
	}

	public interface IObjectWrapper
	{
		object WrappedInstance { get; }
		object GetPropertyValue(string propertyName);
		Type GetPropertyType(string propertyName);
		void SetPropertyValue(PropertyValue pv);
	}

	public class ObjectWrapper : IObjectWrapper
	{
		private object _wrappedInstance;

		public ObjectWrapper() { }

		public ObjectWrapper(object instance)
		{
			_wrappedInstance = instance;
		}

		public object WrappedInstance { get { return _wrappedInstance; } }

		public object GetPropertyValue(string propertyName)
		{
			object value = _wrappedInstance;
			foreach (string part in propertyName.Split('.'))
				value = Get(NotNull(value, propertyName), part);
			return value;
		}

		public Type GetPropertyType(string propertyName)
		{
			Type type = _wrappedInstance.GetType();
			foreach (string part in propertyName.Split('.'))
			{
				if (part.StartsWith("["))
					type = type.IsArray ? type.GetElementType() : type.GetProperty("Item").PropertyType;
				else
					type = Property(type, part).PropertyType;
			}
			return type;
		}

		public void SetPropertyValue(PropertyValue pv)
		{
			int dot = pv.Name.LastIndexOf('.');
			object target = dot < 0 ? _wrappedInstance : GetPropertyValue(pv.Name.Substring(0, dot));
			string part = pv.Name.Substring(dot + 1);
			target = NotNull(target, pv.Name);
			if (part.StartsWith("["))
				Expressions.ExpressionEvaluator.SetValue(target, part, pv.Value);
			else
				Property(target.GetType(), part).SetValue(target, pv.Value, null);
		}

		private static object NotNull(object value, string path)
		{
			if (value == null) throw new Core.NullValueInNestedPathException(path);
			return value;
		}

		private static object Get(object target, string part)
		{
			if (part.StartsWith("["))
				return Expressions.ExpressionEvaluator.GetValue(target, part);
			return Property(target.GetType(), part).GetValue(target, null);
		}

		private static PropertyInfo Property(Type type, string name)
		{
			PropertyInfo property = type.GetProperty(name);
			if (property == null)
				throw new ArgumentException("No property '" + name + "' on " + type.FullName);
			return property;
		}
	}
}
