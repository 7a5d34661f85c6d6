/*
 * A NamedOjbect<int> with a settable virtual decimal Price.
 */
using Common.Model;

namespace WebExample
{
	public class Fruit : NamedOjbect<int>
	{
		private decimal _price;

		public virtual decimal Price
		{
			get { return _price; }
			set { _price = value; }
		}
	}
}
