/*
 * Exception type that adds no members; the protected constructor passes SerializationInfo and
 * StreamingContext to the base so the [Serializable] type can be rebuilt on deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace CrtImplementationDetails
{
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        #region Public Methods Declaration

        protected OpenMPWithMultipleAppdomainsException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
            
        {
        }

        #endregion
    }
}
