/*
 * Checks that a ValidationException message has one "key: text" line per error, joined by \r\n,
 * and that it keeps the same error list it was given.
 */
using System.Collections.Generic;
using Calbenex.Common.Exceptions;
using Xunit;

namespace Calbenex.Tests
{
    public class ValidationExceptionTests
    {
        [Fact]
        public void MessageHasOneLinePerError()
        {
            var errors = new List<ValidationError>();
            errors.Add("Name", "is required");
            errors.Add(null, "no source");

            var ex = new ValidationException(errors);

            // The null key yields an empty prefix, so the second line begins with ": ".
            Assert.Equal("Name: is required\r\n: no source", ex.Message);
            Assert.Same(errors, ex.Errors);
        }
    }
}
