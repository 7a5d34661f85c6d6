/*
 * Checks how ObjectDataTableAdapter turns objects, primitives and arrays into DataTable columns
 * and rows, and how it reads and writes values by column name.
 */
using System.Collections;
using System.Data;
using Common.Data;
using Xunit;

namespace Tests
{
	public class ObjectDataTableAdapterTests
	{
		[Fact]
		public void ObjectsBecomeRowsWithNestedAndIgnoredProperties()
		{
			Category fruit = DatabaseTest.NewCategory("Fruit");
			ObjectDataTableAdapter adapter = new ObjectDataTableAdapter(new object[] { DatabaseTest.NewProduct("Apple", 2.5m, fruit), DatabaseTest.NewProduct("Rock", 1m, null) });
			adapter.PropertiesToIgnore.Add("IsPersisted");
			adapter.Columns.Add(new PropertyColumn("Category.Name", "CategoryName"));

			DataTable table = adapter.GenerateDataTable();

			// IsPersisted is left out and the CategoryName path column is added, which leaves five
			// columns.
			Assert.Equal(5, table.Columns.Count);
			Assert.Null(table.Columns["IsPersisted"]);
			Assert.Equal(typeof(decimal), table.Columns["Price"].DataType);
			Assert.Equal("Apple", table.Rows[0]["Name"]);
			// The Category column holds the very same object, not a string.
			Assert.Same(fruit, table.Rows[0]["Category"]);
			Assert.Equal("Fruit", table.Rows[0]["CategoryName"]);
			// A null Category along the path gives DBNull rather than an error.
			Assert.Equal(System.DBNull.Value, table.Rows[1]["CategoryName"]);
		}

		[Fact]
		public void PrimitivesAndArraysBecomeValueAndIndexColumns()
		{
			// Primitives fill a single column named Column0.
			DataTable values = new ObjectDataTableAdapter(new[] { "a", "b" }).GenerateDataTable();
			Assert.Equal("Column0", values.Columns[0].ColumnName);
			Assert.Equal("b", values.Rows[1][0]);

			DataTable arrays = new ObjectDataTableAdapter(new object[] { new object[] { null, "x" }, new object[] { 2, "y" } }).GenerateDataTable();
			Assert.Equal(2, arrays.Columns.Count);
			// The first array's slot 0 is null, yet the column is still typed int, taken from the
			// second row's 2.
			Assert.Equal(typeof(int), arrays.Columns[0].DataType);
			Assert.Equal(2, arrays.Rows[1]["Column0"]);
			Assert.Equal("y", arrays.Rows[1]["Column1"]);
		}

		[Fact]
		public void GetsAndSetsPropertiesByColumnName()
		{
			Category fruit = DatabaseTest.NewCategory("Fruit");
			Product apple = DatabaseTest.NewProduct("Apple", 2.5m, fruit);
			ObjectDataTableAdapter adapter = new ObjectDataTableAdapter(new object[] { apple });
			adapter.Columns.Add(new PropertyColumn("Category.Name", "CategoryName"));
			// Reflection errors surface here instead of being swallowed.
			adapter.IgnoreAllReflectionExceptions = false;

			adapter.SetProperty(apple, "Name", "Pear");
			// Setting the path column writes Name on the category object itself, so fruit changes.
			adapter.SetProperty(apple, "CategoryName", "Pome");

			Assert.Equal("Pear", adapter.GetProperty(apple, "Name"));
			Assert.Equal("Pome", fruit.Name);
			Assert.Null(adapter.GetProperty(DatabaseTest.NewProduct("Rock", 1m, null), "CategoryName"));

			object[] pair = new object[] { 1, "x" };
			ObjectDataTableAdapter arrays = new ObjectDataTableAdapter(new object[] { pair });
			// Array rows are addressed by index column names, Column1 being slot 1.
			arrays.SetProperty(pair, "Column1", "z");
			Assert.Equal("z", arrays.GetProperty(pair, "Column1"));
		}
	}
}
