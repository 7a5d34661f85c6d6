/*
 * Checks NHibernateTemplate, its generic form and the obsolete NHibernateHelper against the seeded
 * products, reading results back through Reload or the current session.
 */
using System.Collections;
using Common.Data.Hibernate;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Type;
using Xunit;

namespace Tests
{
	public class TemplateTests : DatabaseTest
	{
		[Fact]
		public void TemplateSavesUpdatesAndDeletesInTransactions()
		{
			NHibernateTemplate template = SessionHolder.Template;
			Product cherry = NewProduct("Cherry", 3m, Fruit);
			template.Save(cherry);
			// Reload uses a new session, so each check shows that the template's change was
			// committed.
			Assert.Equal("Cherry", Reload(cherry.Id).Name);

			cherry.Price = 4m;
			template.Update(cherry);
			Assert.Equal(4m, Reload(cherry.Id).Price);

			cherry.Name = "Sour cherry";
			template.SaveOrUpdate(cherry);
			Assert.Equal("Sour cherry", Reload(cherry.Id).Name);

			template.Delete(cherry);
			Assert.Null(Reload(cherry.Id));
			// After the delete, only the four seeded products remain.
			Assert.Equal(4, template.LoadAll(typeof(Product)).Count);
		}

		[Fact]
		public void GenericTemplateLoadsAndCreatesCriteria()
		{
			NHibernateTemplate<Product> template = SessionHolder.CreateTemplate<Product>();

			Assert.Equal("Banana", template.Load(Banana.Id).Name);
			Assert.Equal(4, template.LoadAll().Count);
			// Joining Category under alias c, three products are in Fruit: Apple, Apricot and
			// Banana.
			Assert.Equal(3, template.CreateCriteria("p").CreateAlias("p.Category", "c")
				.Add(Restrictions.Eq("c.Name", "Fruit")).List().Count);
		}

#pragma warning disable 618
		[Fact]
		public void ObsoleteHelperReachesTheCurrentSession()
		{
			Assert.Same(SessionHolder.Current, NHibernateHelper.Session);
			Assert.Equal("Apple", ((Product)NHibernateHelper.Load(typeof(Product), Apple.Id)).Name);
			Assert.Equal("Carrot", ((Product)NHibernateHelper.Get(typeof(Product), Carrot.Id)).Name);
			Assert.Equal(4, NHibernateHelper.LoadAll(typeof(Product)).Count);

			Assert.Equal(4, NHibernateHelper.Find("from Product").Count);
			// Positional ? parameters take their values together with NHibernate types; priced
			// under 1 are Banana at 0.5 and Carrot at 0.8.
			IList cheap = NHibernateHelper.Find("from Product p where p.Price < ?", 1m, NHibernateUtil.Decimal);
			Assert.Equal(2, cheap.Count);
			// Fruit products priced over 1 are Apple and Apricot.
			IList fruit = NHibernateHelper.Find("from Product p where p.Category.Name = ? and p.Price > ?",
				new object[] { "Fruit", 1m }, new IType[] { NHibernateUtil.String, NHibernateUtil.Decimal });
			Assert.Equal(2, fruit.Count);

			NHibernateHelper.Save(NewCategory("Nuts"));
			NHibernateHelper.CloseSession();
			// Three categories, Fruit, Veg and Nuts, show the save reached the database before the
			// session was closed.
			Assert.Equal(3, NHibernateHelper.LoadAll(typeof(Category)).Count);
		}
#pragma warning restore 618
	}
}
