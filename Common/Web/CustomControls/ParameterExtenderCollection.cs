/*
 * A list of ParameterExtender with lookup by name. The lookup returns the first exact,
 * case-sensitive match, or null.
 */
using System.Collections.Generic;

namespace Common.Web.CustomControls {
    public class ParameterExtenderCollection : List<ParameterExtender> {
    	public ParameterExtender this[string name] {
			get {
				foreach (ParameterExtender parameterExtender in this) {
					if (parameterExtender.Name == name) return parameterExtender;
				}
				return null;
			}
    	}
	}

}
