/*
 * Exception that carries a field-validation message and adds nothing beyond the message
 * constructor.
 */
using System;

namespace NetConnectors.Communication.FieldsMap
{
    public class FieldValidationException : Exception
    {
        #region Constructors
        public FieldValidationException(string message) :
            base(message)
        {
        }
        #endregion Constructors
    }
}
