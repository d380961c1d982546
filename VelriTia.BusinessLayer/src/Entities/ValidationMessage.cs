namespace VelriTia.BusinessLayer.Entities
{
    /// <summary>
    /// This class (validation message) represents an error that was raised during the validation process
    /// when uploading a transaction file.
    /// </summary>
    public class ValidationMessage : Galvelin.Connect.ValidationErrorMessage
    {
        /// <summary>
        /// This property represents the transaction file name whose validation failed with this error. 
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// This property contains additional reference information about the transaction object 
        /// (Encounter, Activity, ...) whose validation cause the current error.
        /// This additional information will help the user to identify the object in which the error was thrown. 
        /// </summary>
        public string AdditionalReference { get; set; }

        /// <summary>
        /// This property returns the transaction type this error belongs to.
        /// </summary>
        public Galvelin.Connect.TransactionTypeEnum TransactionType { get; set; }


        /// <summary>
        /// class constructor.
        /// </summary>
        public ValidationMessage(Galvelin.Connect.ErrorTypeEnum errorType, string errorDescription,
                                  string ownerObjectName, string ownerObjectPropertyName, object ownerObjectPropertyValue)
                : base(errorType, errorDescription, ownerObjectName, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }

        /// <summary>
        /// class constructor.
        /// </summary>
        public ValidationMessage(Galvelin.Connect.ErrorTypeEnum errorType, string errorDescription, string ownerObjectName, string ownerObjectPropertyName, object ownerObjectPropertyValue, string title)
             : base(errorType, errorDescription, ownerObjectName, ownerObjectPropertyName, ownerObjectPropertyValue, title)
        {
        }

        /// <summary>
        /// class constructor.
        /// </summary>
        public ValidationMessage(string validationRuleId, Galvelin.Connect.ErrorTypeEnum errorType, string errorDescription,
                                  string ownerObjectName, string ownerObjectPropertyName, object ownerObjectPropertyValue)
                : base(validationRuleId, errorType, errorDescription, ownerObjectName, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }

        /// <summary>
        /// class constructor.
        /// </summary>
        public ValidationMessage(Galvelin.Connect.ErrorTypeEnum errorType, string errorDescription,
                                  Galvelin.Connect.TransactionObjectBase ownerObject, string ownerObjectPropertyName, object ownerObjectPropertyValue)
                : base(errorType, errorDescription, ownerObject, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }

        /// <summary>
        /// class constructor.
        /// </summary>
        public ValidationMessage(string validationRuleId, Galvelin.Connect.ErrorTypeEnum errorType, string errorDescription,
                                  Galvelin.Connect.TransactionObjectBase ownerObject, string ownerObjectPropertyName, object ownerObjectPropertyValue)
                : base(validationRuleId, errorType, errorDescription, ownerObject, ownerObjectPropertyName, ownerObjectPropertyValue)
        {
        }
    }
}
