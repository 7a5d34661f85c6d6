/*
 * Checks identity-based equality of model objects and the ChangeType conversion extension.
 */
using System;
using System.Collections.Generic;
using Common.Model;
using Common.Util;
using Xunit;

namespace Tests
{
	public class ModelTests
	{
		[Fact]
		public void IdentifiedObjectsAreEqualByIdAndType()
		{
			Product a = new Product();
			Product b = new Product();
			Assert.False(a.IsPersisted);
			Assert.NotEqual(a, b);
			// Two unsaved objects stay distinct, even in a set, while objects sharing Id 3 compare
			// equal.
			Assert.Equal(2, new HashSet<IdentifiedObject<string>> { new IdentifiedObject<string>(), new IdentifiedObject<string>() }.Count);

			a.Id = 3;
			b.Id = 3;
			Assert.True(a.IsPersisted);
			Assert.Equal(a, b);
			Assert.Equal(a.GetHashCode(), b.GetHashCode());

			b.Id = 4;
			Assert.NotEqual(a, b);

			Category c = new Category();
			c.Id = 3;
			// The same Id 3 on a different type is not equal.
			Assert.False(a.Equals(c));
			Assert.False(a.Equals(null));

			a.Name = "Apple";
			Assert.Equal("Apple", a.ToString());
		}

		[Fact]
		public void ChangeTypeConvertsAndKeepsNullForNullables()
		{
			Assert.Equal(42, "42".ChangeType(typeof(int)));
			Assert.Equal(42, "42".ChangeType(typeof(int?)));
			// Null converts to null only for a nullable target; for int it throws.
			Assert.Null(((object)null).ChangeType(typeof(int?)));
			Assert.Throws<InvalidCastException>(() => ((object)null).ChangeType(typeof(int)));
			Assert.Throws<ArgumentNullException>(() => "42".ChangeType(null));
		}
	}
}
