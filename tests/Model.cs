/*
 * Mapped test entities. The assembly attributes set property access and the Tests namespace for
 * attribute mappings, and run tests one at a time because they share one database.
 */
using Common.Model;
using Xunit;

[assembly: Common.Attributes.HibernateMapping(DefaultAccess = "property", Namespace = "Tests")]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class Category : NamedOjbect<int>
	{
	}

	public class Product : NamedOjbect<int>
	{
		private decimal _price;
		private Category _category;

		public virtual decimal Price
		{
			get { return _price; }
			set { _price = value; }
		}

		public virtual Category Category
		{
			get { return _category; }
			set { _category = value; }
		}
	}
}
