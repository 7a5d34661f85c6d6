/*
 * Assembly-level subclass of NHibernate's mapping-attributes HibernateMappingAttribute that allows
 * one use per assembly and adds no members.
 */
using System;
using System.Reflection;
using log4net;

namespace Common.Attributes
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public class HibernateMappingAttribute : NHibernate.Mapping.Attributes.HibernateMappingAttribute
	{
		public HibernateMappingAttribute() : base()
		{

		}
	}
}
