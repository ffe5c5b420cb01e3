/*
 * Reports whether something passed validation, along with a message.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ValidationResult
    {
        /// <summary>
        /// The parameterless constructor leaves IsValid false and Message null.
        /// </summary>
        public ValidationResult()
        {
        }

        /// <summary>
        /// Without a message, Message is set to an empty string rather than to null.
        /// </summary>
        public ValidationResult(bool validationState) : this(validationState, string.Empty)
        {
        }

        public ValidationResult(bool validationState, string message)
        {
            IsValid = validationState;
            Message = message;
        }

        [DataMember]
        public bool IsValid { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
