/*
 * Adds a Name to IdentifiedObject; ToString returns that name, so it yields null while Name is
 * unset.
 */
using System;

namespace Common.Model
{
	[Serializable]
	public class NamedOjbect<IDType> : IdentifiedObject<IDType>
	{
		private string _name;

		virtual public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
