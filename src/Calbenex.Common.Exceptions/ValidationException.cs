namespace Calbenex.Common.Exceptions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    /// <summary>
    ///     Provides means to describe model validation issues.
    /// </summary>
    public class ValidationException : Exception
    {
        /// <summary>
        ///     Gets validation errors that contributed to <see cref="ValidationException" />.
        /// </summary>

        public readonly IEnumerable<ValidationError> Errors;

        public ValidationException(IEnumerable<ValidationError> errors)
            : base(BuildErrorMessage(errors))
        {
            // The same sequence is kept, not copied; a lazy query is enumerated again on each read
            // of Errors.
            this.Errors = errors;
        }

        private static string BuildErrorMessage(IEnumerable<ValidationError> errors)
        {
            // Each entry renders as "Property: Error"; a null property or error is concatenated as
            // an empty string, so an entry may show as ": message".
            IEnumerable<string> asStrings = errors.Select(e => e.Property + ": " + e.Error);
            // Joined with CRLF, so two errors give two lines; an empty sequence yields an empty
            // message.
            return string.Join("\r\n", asStrings);
        }
    }
}
