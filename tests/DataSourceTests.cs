/*
 * Runs NHibernateDataSource through its DefaultView against the products DatabaseTest saves: Apple
 * 1.5, Apricot 2 and Banana 0.5 in Fruit, and Carrot 0.8 in Veg. Helpers build a Product source
 * from select parameters, extenders and where fragments, and turn the view's callback-based Select
 * into a plain result. Insert, Update and Delete get Done as their callback, which leaves the
 * affected count in _affected. Stored rows are then checked with Reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common.Data.Hibernate;
using Common.Web.CustomControls;
using Xunit;

namespace Tests
{
	public class DataSourceTests : DatabaseTest
	{
		private int _affected;

		private static NHibernateDataSource NewSource(params Parameter[] selectParameters)
		{
			NHibernateDataSource source = new NHibernateDataSource();
			source.DataObjectType = typeof(Product);
			foreach (Parameter parameter in selectParameters)
				source.SelectParameters.Add(parameter);
			return source;
		}

		private static ParameterExtender Extender(string name, string propertyName, string compareOperator)
		{
			ParameterExtender extender = new ParameterExtender();
			extender.Name = name;
			extender.PropertyName = propertyName;
			extender.WhereCompareOperator = compareOperator;
			return extender;
		}

		/// <summary>
		/// An empty dependency list is stored as null, so Fragment("x") yields a fragment with no
		/// dependencies at all.
		/// </summary>
		private static QueryFragment Fragment(string expression, params string[] dependencies)
		{
			QueryFragment fragment = new QueryFragment();
			fragment.Expression = expression;
			fragment.ParameterDependencies = dependencies.Length > 0 ? dependencies : null;
			return fragment;
		}

		private static DataSourceView View(NHibernateDataSource source)
		{
			return ((IDataSource)source).GetView("DefaultView");
		}

		/// <summary>
		/// The view hands its data to a callback, and the lambda captures it. The result stays null
		/// if no data is delivered, and null arguments become a default argument set.
		/// </summary>
		private static IEnumerable Select(NHibernateDataSource source, DataSourceSelectArguments arguments)
		{
			IEnumerable result = null;
			View(source).Select(arguments ?? new DataSourceSelectArguments(), data => result = data);
			return result;
		}

		private static List<string> Names(NHibernateDataSource source, DataSourceSelectArguments arguments)
		{
			List<string> names = new List<string>();
			foreach (Product product in Select(source, arguments))
				names.Add(product.Name);
			return names;
		}

		/// <summary>
		/// Returning false tells the view that an error, if any, was not handled.
		/// </summary>
		private bool Done(int affected, Exception error)
		{
			_affected = affected;
			return false;
		}

		/// <summary>
		/// Takes alternating keys and values, so the count must be even: Values("Id", 5) gives the
		/// single entry Id = 5.
		/// </summary>
		private static IDictionary Values(params object[] pairs)
		{
			IDictionary values = new Hashtable();
			for (int i = 0; i < pairs.Length; i += 2)
				values[pairs[i]] = pairs[i + 1];
			return values;
		}

		[Fact]
		public void SelectsByParametersAndSorts()
		{
			// The like extender treats * as a wildcard, so Ap* matches Apple and Apricot, and the
			// default sort Name desc puts Apricot first.
			NHibernateDataSource source = NewSource(new Parameter("name", TypeCode.String, "Ap*"));
			source.ParameterExtenders.Add(Extender("name", "Name", "like"));
			source.DefaultSortExpression = "Name desc";

			Assert.Equal(new[] { "Apricot", "Apple" }, Names(source, null));
			// A sort in the arguments replaces the default one: by Price, Apple at 1.5 comes
			// before Apricot at 2.
			Assert.Equal(new[] { "Apple", "Apricot" }, Names(source, new DataSourceSelectArguments("Price")));
			Assert.Throws<ArgumentException>(() => Select(source, new DataSourceSelectArguments("Name; delete from Product")));

			// An empty name value no longer filters, so all four products come back.
			source.SelectParameters["name"].DefaultValue = "";
			Assert.Equal(4, Names(source, null).Count);
		}

		[Fact]
		public void LeavesOutFragmentsWithUnmetDependencies()
		{
			NHibernateDataSource source = NewSource(new Parameter("name", TypeCode.String, ""),
				new Parameter("price", TypeCode.Decimal, "2"), new Parameter("cat", TypeCode.String, ""));
			source.ParameterExtenders.Add(Extender("name", "Name", "like"));
			ParameterExtender price = Extender("price", "Price", ">=");
			price.TypeCode = TypeCode.Decimal;
			price.ParameterDependencies = new[] { "name" };
			source.ParameterExtenders.Add(price);
			source.ParameterExtenders.Add(Extender("cat", "Category.Name", "="));
			source.ExcludeEmptySelectParameters = true;
			source.WhereFragments.Add(Fragment("o.Category.Name = 'Fruit'"));
			source.WhereFragments.Add(Fragment("o.Price >= 1", "!name"));
			QueryFragment disabled = Fragment("o.Name = 'Banana'");
			disabled.Enabled = false;
			source.WhereFragments.Add(disabled);
			source.DefaultSortExpression = "Name";

			// Name and cat are empty, so ExcludeEmptySelectParameters drops them, and price
			// depends on name, so it is dropped too despite its value of 2. The Fruit fragment
			// applies, "!name" applies Price >= 1 because name is empty, and the disabled Banana
			// fragment never applies, which leaves Apple and Apricot.
			Assert.Equal(new[] { "Apple", "Apricot" }, Names(source, null));

			// Now name B* applies, which also brings in price >= 0.1 and drops the "!name"
			// fragment; Fruit, B* and a price of 0.1 or more leave only Banana.
			source.SelectParameters["name"].DefaultValue = "B*";
			source.SelectParameters["price"].DefaultValue = "0.1";
			Assert.Equal(new[] { "Banana" }, Names(source, null));
		}

		[Fact]
		public void ShapesStringValuesInAnHqlQuery()
		{
			NHibernateDataSource source = NewSource(new Parameter("name", TypeCode.String, "pr"));
			source.DataObjectType = null;
			source.Query = "from Product o";
			ParameterExtender extender = Extender("name", "Name", "like");
			// A and # around pr, with # as the wildcard, match names starting with Apr, which only
			// Apricot does.
			extender.Prefix = "A";
			extender.Suffix = "#";
			source.ParameterExtenders.Add(extender);
			source.WildCard = "#";

			Assert.Equal(new[] { "Apricot" }, Names(source, null));
		}

		[Fact]
		public void PagesWithTheGeneratedCountQuery()
		{
			NHibernateDataSource source = NewSource();
			source.EnablePaging = true;
			source.DefaultSortExpression = "Name";
			// Start row 1 and two rows, over names sorted Apple, Apricot, Banana, Carrot, give
			// Apricot and Banana, while the separate count query still reports all 4.
			DataSourceSelectArguments arguments = new DataSourceSelectArguments(1, 2);
			arguments.RetrieveTotalRowCount = true;

			Assert.Equal(new[] { "Apricot", "Banana" }, Names(source, arguments));
			Assert.Equal(4, arguments.TotalRowCount);
		}

		[Fact]
		public void SelectingMayChangeOrCancelTheQueries()
		{
			NHibernateDataSource source = NewSource();
			source.EnablePaging = true;
			source.DefaultSortExpression = "Name";
			int counts = 0;
			// Selecting fires for both queries, once for the count. The row query becomes Price <
			// 1, which matches Banana and Carrot, and its first row by name is Banana; a total of
			// 1, not 2, shows the count query ran with the appended B condition.
			source.Selecting += delegate(object sender, NHibernateSelectingArgs e) {
				if (e.ExecutingSelectCount) { counts++; e.Query += " and o.Name like 'B%'"; }
				else e.Query = e.Query.Replace("from Product o", "from Product o where o.Price < 1");
			};
			DataSourceSelectArguments arguments = new DataSourceSelectArguments(0, 1);
			arguments.RetrieveTotalRowCount = true;

			Assert.Equal(new[] { "Banana" }, Names(source, arguments));
			Assert.Equal(1, arguments.TotalRowCount);
			Assert.Equal(1, counts);

			// Handlers add up: the first one still runs, then this one sets Cancel and the select
			// yields no data.
			source.Selecting += delegate(object sender, NHibernateSelectingArgs e) { e.Cancel = true; };
			Assert.Null(Select(source, null));
		}

		[Fact]
		public void SelectsIntoADataTable()
		{
			NHibernateDataSource source = NewSource();
			source.GenerateDataTable = true;
			source.DefaultSortExpression = "Name";
			Common.Web.CustomControls.PropertyColumn column = new Common.Web.CustomControls.PropertyColumn();
			column.PropertyName = "Category.Name";
			column.ColumnName = "CategoryName";
			column.Type = typeof(string);
			column.UpdatePropertyName = "Category";
			source.DataTableConfig.Columns.Add(column);
			source.DataTableConfig.PropertiesToIgnore = new[] { "IsPersisted" };

			DataView view = (DataView)Select(source, null);

			Assert.Equal(4, view.Count);
			Assert.Null(view.Table.Columns["IsPersisted"]);
			Assert.Equal(typeof(string), view.Table.Columns["CategoryName"].DataType);
			Assert.Equal("Veg", view[3]["CategoryName"]);

			// The CategoryName value is Veg's id as a string, which the update turns into the Veg
			// entity through UpdatePropertyName Category, and Price "3" becomes 3m.
			View(source).Update(Values("Id", Apple.Id), Values("CategoryName", Veg.Id.ToString(), "Price", "3"),
				Values("CategoryName", "Fruit", "Price", "1.5"), Done);
			Assert.Equal(1, _affected);
			Product saved = Reload(Apple.Id);
			Assert.Equal(Veg, saved.Category);
			Assert.Equal(3m, saved.Price);
		}

		[Fact]
		public void InsertsConvertedFormValues()
		{
			NHibernateDataSource source = NewSource();
			object created = null, inserted = null;
			source.ObjectCreated += delegate(object sender, NHibernateEntityEventArgs e) { created = e.Entity; };
			source.Inserted += delegate(object sender, NHibernateEntityEventArgs e) { inserted = e.Entity; };

			// Form values arrive as strings: an empty Price is saved as 0, and the category id
			// string becomes the Fruit entity.
			View(source).Insert(Values("Name", "Cherry", "Price", "", "Category", Fruit.Id.ToString()), Done);

			Assert.Equal(1, _affected);
			Product cherry = Assert.IsType<Product>(created);
			Assert.Same(cherry, inserted);
			Product saved = Reload(cherry.Id);
			Assert.Equal("Cherry", saved.Name);
			Assert.Equal(0m, saved.Price);
			Assert.Equal(Fruit, saved.Category);
		}

		[Fact]
		public void InsertEventsMaySupplyTheInstanceOrCancel()
		{
			NHibernateDataSource source = NewSource();
			Product supplied = NewProduct(null, 9m, Veg);
			// Because ObjectCreating supplies the entity, the insert uses that instance, so its
			// price of 9 reaches the database.
			source.ObjectCreating += delegate(object sender, NHibernateEntityEventArgs e) { e.Entity = supplied; };

			View(source).Insert(Values("Name", "Date"), Done);
			Assert.Equal(9m, Reload(supplied.Id).Price);

			source.Inserting += delegate(object sender, NHibernateEntityCancelEventArgs e) { e.Cancel = true; };
			View(source).Insert(Values("Name", "Fig"), Done);
			Assert.Equal(0, _affected);
			// The four seeded products plus the supplied one make 5, so the cancelled Fig was
			// never saved.
			Assert.Equal(5, SessionHolder.Current.CreateQuery("from Product").List().Count);
		}

		[Fact]
		public void UpdatesChangedValuesButNeverTheIdentifier()
		{
			NHibernateDataSource source = NewSource();
			bool updated = false;
			source.Updated += delegate { updated = true; };

			// The new values try Id 999, but only Name and Category change, on the row found by
			// the key.
			View(source).Update(Values("Id", Apple.Id.ToString()),
				Values("Id", "999", "Name", "Green apple", "Category", Veg.Id.ToString()),
				Values("Id", Apple.Id.ToString(), "Name", "Apple", "Category", Fruit.Id.ToString()), Done);

			Assert.Equal(1, _affected);
			Assert.True(updated);
			Product saved = Reload(Apple.Id);
			Assert.Equal("Green apple", saved.Name);
			Assert.Equal(Veg, saved.Category);
		}

		[Fact]
		public void UpdateEventsMaySupplyTheEntityOrCancel()
		{
			NHibernateDataSource source = NewSource();
			source.LoadingEntity += delegate(object sender, NHibernateEntityLoadingArgs e) {
				Product product = source.Session.Get<Product>(e.Keys["Id"]);
				product.Price = 7m;
				e.Entity = product;
			};

			// Price is 1.5 in both the old and new values, so it counts as unchanged and the 7 set
			// by the handler stays, while the changed Name is applied.
			View(source).Update(Values("Id", Apple.Id), Values("Name", "Red apple", "Price", "1.5"), Values("Name", "Apple", "Price", "1.5"), Done);
			Product saved = Reload(Apple.Id);
			Assert.Equal(7m, saved.Price);
			Assert.Equal("Red apple", saved.Name);

			source.Updating += delegate(object sender, NHibernateEntityCancelEventArgs e) { e.Cancel = true; };
			View(source).Update(Values("Id", Apple.Id), Values("Name", "Pear"), Values("Name", "Red apple"), Done);
			Assert.Equal(0, _affected);
			Assert.Equal("Red apple", Reload(Apple.Id).Name);
		}

		[Fact]
		public void DeletesUnlessDeletingCancels()
		{
			NHibernateDataSource source = NewSource();
			bool cancel = true;
			source.Deleting += delegate(object sender, NHibernateEntityCancelEventArgs e) { e.Cancel = cancel; };

			View(source).Delete(Values("Id", Carrot.Id.ToString()), Values(), Done);
			Assert.Equal(0, _affected);
			Assert.NotNull(Reload(Carrot.Id));

			cancel = false;
			View(source).Delete(Values("Id", Carrot.Id.ToString()), Values(), Done);
			Assert.Equal(1, _affected);
			Assert.Null(Reload(Carrot.Id));
		}
	}
}
