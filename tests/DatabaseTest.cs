/*
 * Every test class that derives from it starts from a schema created once per run and from freshly
 * saved rows, and Dispose ends each test by closing the thread's current session.
 */
using System;
using Common.Data.Hibernate;
using NHibernate;

namespace Tests
{
	// Recreates the test model's schema once, then gives each test the same four products in two categories.
	public abstract class DatabaseTest : IDisposable
	{
		/// <summary>
		/// The flag is static, so all derived test classes share it, and only the first constructor
		/// to run exports the schema.
		/// </summary>
		private static bool _schemaCreated;

		protected Category Fruit = NewCategory("Fruit");
		protected Category Veg = NewCategory("Veg");
		protected Product Apple, Apricot, Banana, Carrot;

		protected DatabaseTest()
		{
			if (!_schemaCreated)
				NHibernateUtils.CreateDatabase(NHibernateUtils.LoadDefaultConfiguration());
			_schemaCreated = true;

			Apple = NewProduct("Apple", 1.5m, Fruit);
			Apricot = NewProduct("Apricot", 2m, Fruit);
			Banana = NewProduct("Banana", 0.5m, Fruit);
			Carrot = NewProduct("Carrot", 0.8m, Veg);
			using (ISession session = SessionHolder.OpenSession())
			{
				// Products are deleted before categories because they reference them, and saving
				// follows the reverse order for the same reason.
				NHibernateUtils.DoInTransaction(session, s => {
					s.CreateQuery("delete from Product").ExecuteUpdate();
					s.CreateQuery("delete from Category").ExecuteUpdate();
					foreach (object o in new object[] { Fruit, Veg, Apple, Apricot, Banana, Carrot })
						s.Save(o);
				});
			}
		}

		public void Dispose()
		{
			SessionHolder.CloseCurrentSession();
		}

		internal static Category NewCategory(string name)
		{
			Category category = new Category();
			category.Name = name;
			return category;
		}

		internal static Product NewProduct(string name, decimal price, Category category)
		{
			Product product = new Product();
			product.Name = name;
			product.Price = price;
			product.Category = category;
			return product;
		}

		// Reads a product back in a session of its own, past any session the test used.
		protected static Product Reload(int id)
		{
			using (ISession session = SessionHolder.OpenSession())
			{
				Product product = session.Get<Product>(id);
				// Loads the category before the session closes, so tests can still compare it once
				// the session is gone.
				if (product != null) NHibernateUtil.Initialize(product.Category);
				return product;
			}
		}
	}
}
