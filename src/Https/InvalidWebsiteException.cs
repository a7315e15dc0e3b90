/*
 * Exception thrown by WebServer when a named website does not exist on the server; it follows the
 * standard serializable exception pattern.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace deploylib.Https
{
    [Serializable]
    public class InvalidWebsiteException : Exception
    {
        public InvalidWebsiteException()
        {
        }

        public InvalidWebsiteException(string message) : base(message)
        {
        }

        public InvalidWebsiteException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used when the exception is deserialized, for example across an application domain
        /// boundary.
        /// </summary>
        protected InvalidWebsiteException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Rejects a null info before handing off to the base class; the attribute demands
        /// serialization-formatter permission from callers.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            base.GetObjectData(info, context);
        }
    }
}
