/*
 * Checks WebUtils hour conversion, VistA date formatting and list-to-DataTable conversion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WebAppUtils;
using Xunit;

namespace Tests
{
	public class WebUtilsTests
	{
		[Fact]
		public void ConvertsHoursVistADatesAndListsToTables()
		{
			// Hours 0 and 12 both show as 12, and hour 13 as 1.
			Assert.Equal("12", WebUtils.convert24hourTo12(0));
			Assert.Equal("12", WebUtils.convert24hourTo12(12));
			Assert.Equal("1", WebUtils.convert24hourTo12(13));
			Assert.Equal("11", WebUtils.convert24hourTo12(11));

			DateTime date = new DateTime(2024, 3, 7, 14, 5, 9);
			Assert.Equal("20240307", WebUtils.ConvertDateToVistAFormat(date));
			// The time part follows a dot, in 24-hour HHmmss form.
			Assert.Equal("20240307.140509", WebUtils.ConvertDateAndTimeToVistAFormat(date));

			Category category = new Category();
			category.Id = 4;
			category.Name = "Fruit";
			DataTable table = WebUtils.DataTableFromIList<Category>(new List<Category> { category });
			Assert.Equal("Fruit", table.Rows[0]["Name"]);
			Assert.Equal(4, table.Rows[0]["Id"]);
			// Public properties become typed columns, with IsPersisted included as bool.
			Assert.Equal(typeof(bool), table.Columns["IsPersisted"].DataType);
		}
	}
}
