/*
 * Checks which exception each ArgumentCheck guard throws on bad input, and that valid or boundary
 * input passes.
 */
using System;
using Torleren.Common;
using Xunit;

namespace Torleren.Common.Tests
{
    public class ArgumentCheckTests
    {
        [Fact]
        public void NullEmptyAndRangeChecksThrowTheDocumentedExceptions()
        {
            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => ArgumentCheck.IsNotNullOrEmpty((string)null, "name")).ParamName);
            // An empty string gives ArgumentEmptyStringException, while an empty array gives a
            // plain ArgumentException.
            Assert.Throws<ArgumentEmptyStringException>(() => ArgumentCheck.IsNotNullOrEmpty("", "name"));
            Assert.Throws<ArgumentException>(() => ArgumentCheck.IsNotNullOrEmpty(new int[0], "list"));
            Assert.Throws<ArgumentException>(() => ArgumentCheck.IsNotEmpty(Guid.Empty, "id"));
            Assert.Throws<System.ComponentModel.InvalidEnumArgumentException>(() => ArgumentCheck.IsEnumDefined(42, "option", typeof(DayOfWeek)));
            Assert.Throws<ArgumentException>(() => ArgumentCheck.IsInstanceOfType(typeof(string), 3, "value"));
            // Greater rejects equal values, whereas GreaterOrEqual(1, 1) below passes.
            Assert.Throws<ArgumentOutOfRangeException>(() => ArgumentCheck.Greater(1, 1, "count"));

            ArgumentCheck.IsNotNullOrEmpty("x", "name");
            ArgumentCheck.IsNotNullOrEmpty(new[] { 1 }, "list");
            // Unlike IsNotNullOrEmpty, IsNotEmpty lets a null string through.
            ArgumentCheck.IsNotEmpty((string)null, "name");
            ArgumentCheck.IsEnumDefined((int)DayOfWeek.Monday, "option", typeof(DayOfWeek));
            ArgumentCheck.GreaterOrEqual(1, 1, "count");
        }
    }
}
