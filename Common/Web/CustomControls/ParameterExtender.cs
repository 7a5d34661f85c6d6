/*
 * Settings for one named parameter: optional prefix and suffix text, whether to exclude it when
 * empty, the property and compare operator for a WHERE clause, an optional type, and the
 * parameters it depends on. Nothing here acts on these values.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Common.Web.CustomControls {
	public class ParameterExtender {
		private String _name;
		private String _prefix;
		private String _suffix;
		/// <summary>
		/// The DefaultValue attributes only describe defaults to designers and serializers. The
		/// field initializers are what actually set these starting values.
		/// </summary>
		private bool _excludeIfEmpty = true;
		private String _propertyName;
		private String _whereCompareOperator = "=";
		/// <summary>
		/// TypeCode.Empty here means no type was given.
		/// </summary>
		private System.TypeCode _typeCode = TypeCode.Empty;
		private String _type;
		private String[] _parameterDependencies;

		public ParameterExtender() { }

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		[Description("Text to prepend to a string parameter value")]
		public string Prefix {
			get { return _prefix; }
			set { _prefix = value; }
		}

		[Description("Text to append to a string parameter value")]
		public string Suffix {
			get { return _suffix; }
			set { _suffix = value; }
		}

		[DefaultValue(true)]
		public bool ExcludeIfEmpty {
			get { return _excludeIfEmpty; }
			set { _excludeIfEmpty = value; }
		}

		[Description("The property that should be used when generating the WHERE clause, if different than the parameter name"), DefaultValue(null)]
		public virtual string PropertyName {
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		[DefaultValue("=")]
		public string WhereCompareOperator {
			get { return _whereCompareOperator; }
			set { _whereCompareOperator = value; }
		}

		[DefaultValue(TypeCode.Empty), Description("Shorthand alternative to Type")]
		public virtual TypeCode TypeCode {
			get { return _typeCode; }
			set { _typeCode = value; }
		}

		[Description("The parameter type (not required)")]
		public virtual string Type {
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// StringArrayConverter lets markup supply this list as one comma-separated string.
		/// </summary>
		[Description("Names of parameters that must be set in order for the where clause to be included")]
		[TypeConverter(typeof (StringArrayConverter))]
		public virtual string[] ParameterDependencies {
			get { return _parameterDependencies; }
			set { _parameterDependencies = value; }
		}
	}
}
