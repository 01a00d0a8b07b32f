using System;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace b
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
