/*
 * ControlParameter subclass that gives each parameter its own ParameterExtender instance. The
 * instance is exposed without a setter, so markup configures it in place as an inner property.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Common.Web.CustomControls
{
	public class ControlParameterExtender : ControlParameter
	{
		private ParameterExtender _parameterExtender = new ParameterExtender();

		[Category("Behavior"), PersistenceMode(PersistenceMode.InnerProperty), DefaultValue((string)null), TypeConverter(typeof(ExpandableObjectConverter)), Description("Extra configuration about how select parameters should be handled")]
		public ParameterExtender ParameterExtender
		{
			get { return _parameterExtender; }
		}
	}
}
