using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Common.Web.CustomControls
{
	public class QueryFragment
	{
		private string _expression;

		public string Expression
		{
			get { return _expression; }
			set { _expression = value; }
		}

		/// <summary>
		/// Null until set; markup gives the names as one comma-separated string that
		/// StringArrayConverter splits.
		/// </summary>
		private string[] _parameterDependencies;

		[TypeConverter(typeof(StringArrayConverter))]
		public virtual string[] ParameterDependencies
		{
			get { return _parameterDependencies; }
			set{ _parameterDependencies = value;}
		}

		private bool _enabled = true;

		/// <summary>
		/// True only if fragment should be included in query.  By binding this property to a control it
		/// can be enabled or disabled at runtime based on changing conditions.
		/// </summary>
		[DefaultValue(true)]
		public virtual bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}
	}
}
