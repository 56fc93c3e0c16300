/*
 * Runs a list of field validators in order over one request and stops at the first failure,
 * returning that validator's error text.
 */
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap
{
    internal class FieldsValidator : IFieldsValidator
    {
        private IFieldValidator[] validators;

        #region Constructors
        public FieldsValidator(IFieldValidator[] fieldValidators)
        {
            // A null array is treated as empty, so Validate then returns true with an empty error.
            validators = fieldValidators ?? new IFieldValidator[0];
        }
        #endregion Constructors

        #region Methods
        public bool Validate(JObject request, out string error)
        {
            error = string.Empty;

            foreach (IFieldValidator fieldValidator in validators)
            {
                // Each validator overwrites error, so on failure the caller gets the message from
                // the one that failed.
                if (!fieldValidator.Validate(request, out error))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion Methods
    }
}
