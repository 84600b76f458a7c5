/*
 * Immutable pair of a property name and its error message for one validation failure.
 */
namespace Calbenex.Common.Exceptions
{
    #region Using Directives

    #endregion

    public class ValidationError
    {
        public readonly string Error;


        public readonly string Property;

        /// <summary>
        /// Stores both values as given, unchecked.
        /// </summary>
        public ValidationError(string property, string error)
        {
            this.Property = property;
            this.Error = error;
        }
    }
}
