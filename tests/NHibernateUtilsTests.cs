/*
 * Checks configuration loading, property type lookup, schema export and the transaction helper
 * against the seeded database.
 */
using System;
using Common.Data.Hibernate;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Mapping.Attributes;
using Xunit;

namespace Tests
{
	public class NHibernateUtilsTests : DatabaseTest
	{
		[Fact]
		public void LoadsConfigurationFromAppSettingsWithAttributeMappings()
		{
			Configuration configuration = NHibernateUtils.LoadDefaultConfiguration();

			Assert.NotNull(configuration.GetClassMapping(typeof(Product)));
			// Loading the configuration also sets the default serializer from the assembly's
			// HibernateMapping attribute.
			Assert.Equal("property", HbmSerializer.Default.HbmDefaultAccess);
			Assert.Equal("Tests", HbmSerializer.Default.HbmNamespace);
		}

		[Fact]
		public void ResolvesTypesAlongPathsAndTypeCodes()
		{
			ISessionFactory factory = SessionHolder.SessionFactory;
			Assert.Equal(NHibernateUtil.Decimal, NHibernateUtils.GetPropertyType(factory, typeof(Product), "Price"));
			Assert.Equal(NHibernateUtil.String, NHibernateUtils.GetPropertyType(factory, typeof(Product), "Category.Name"));
			// The lowercase id in the path resolves to the identifier's Int32 type.
			Assert.Equal(NHibernateUtil.Int32, NHibernateUtils.GetPropertyType(factory, typeof(Product), "Category.id"));
			Assert.Equal(NHibernateUtil.DateTime, NHibernateUtils.GetType(TypeCode.DateTime));
			// TypeCode.Object has no NHibernate type, so the lookup yields null.
			Assert.Null(NHibernateUtils.GetType(TypeCode.Object));
		}

		[Fact]
		public void CreateDatabaseExportsAnEmptySchema()
		{
			// Exporting the schema again drops the rows the constructor saved, which leaves
			// Product empty.
			NHibernateUtils.CreateDatabase(NHibernateUtils.LoadDefaultConfiguration());

			Assert.Empty(SessionHolder.Current.CreateQuery("from Product").List());
		}

		[Fact]
		public void DoInTransactionCommitsOrRollsBackAndRethrows()
		{
			ISession session = SessionHolder.Current;
			NHibernateUtils.DoInTransaction(session, s => s.Save(NewCategory("Nuts")));

			Exception error = new InvalidOperationException("stop");
			Assert.Same(error, Assert.Throws<InvalidOperationException>(() =>
				NHibernateUtils.DoInTransaction(session, s => { s.Save(NewCategory("Seeds")); s.Flush(); throw error; })));

			// A separate session sees only what was committed.
			using (ISession check = SessionHolder.OpenSession())
			{
				Assert.Single(check.CreateQuery("from Category where Name = 'Nuts'").List());
				Assert.Empty(check.CreateQuery("from Category where Name = 'Seeds'").List());
			}
		}
	}
}
