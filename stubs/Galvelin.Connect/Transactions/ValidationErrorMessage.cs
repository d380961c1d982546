// Stand-in for the Galvelin.Connect transaction model: ValidationErrorMessage, one message of a
// transaction validation (the base of VelriTia's ValidationMessage).
namespace Galvelin.Connect
{
    public class ValidationErrorMessage
    {
        public ValidationErrorMessage(ErrorTypeEnum errorType, string errorDescription,
                                      string ownerObjectName, string ownerObjectPropertyName, object ownerObjectPropertyValue)
            : this(null, errorType, errorDescription, ownerObjectName, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }

        public ValidationErrorMessage(ErrorTypeEnum errorType, string errorDescription,
                                      string ownerObjectName, string ownerObjectPropertyName, object ownerObjectPropertyValue, string title)
            : this(null, errorType, errorDescription, ownerObjectName, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
            Title = title;
        }

        public ValidationErrorMessage(string validationRuleId, ErrorTypeEnum errorType, string errorDescription,
                                      string ownerObjectName, string ownerObjectPropertyName, object ownerObjectPropertyValue)
        {
            ValidationRuleId = validationRuleId;
            ErrorType = errorType;
            ErrorDescription = errorDescription;
            OwnerObjectName = ownerObjectName;
            OwnerObjectPropertyName = ownerObjectPropertyName;
            OwnerObjectPropertyValue = ownerObjectPropertyValue;
        }

        public ValidationErrorMessage(ErrorTypeEnum errorType, string errorDescription,
                                      TransactionObjectBase ownerObject, string ownerObjectPropertyName, object ownerObjectPropertyValue)
            : this(null, errorType, errorDescription, ownerObject?.ObjectName, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }

        public ValidationErrorMessage(string validationRuleId, ErrorTypeEnum errorType, string errorDescription,
                                      TransactionObjectBase ownerObject, string ownerObjectPropertyName, object ownerObjectPropertyValue)
            : this(validationRuleId, errorType, errorDescription, ownerObject?.ObjectName, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }

        public ErrorTypeEnum ErrorType { get; set; }

        public string ErrorDescription { get; set; }

        public string ValidationRuleId { get; set; }

        /// <summary>Name of the object the message is about (for example "Claim" or "Activity").</summary>
        public string OwnerObjectName { get; set; }

        public string OwnerObjectPropertyName { get; set; }

        public object OwnerObjectPropertyValue { get; set; }

        public string Title { get; set; }
    }
}
