/*
 * Lets callers add a validation failure to any collection of ValidationError by passing the
 * property and message directly.
 */
namespace Calbenex.Common.Exceptions
{
    #region Using Directives

    using System.Collections.Generic;

    #endregion

    public static class ValidationErrorExtensions
    {
        public static void Add(this ICollection<ValidationError> collection, string property, string error)
        {
            collection.Add(new ValidationError(property, error));
        }
    }
}
