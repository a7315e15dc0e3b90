/*
 * Exception raised by ProductCertificateInstallation when a certificate it expects to find in the
 * end-entity store is absent; it follows the standard serializable exception pattern.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace deploylib.Https
{
    [Serializable]
    public class MissingCertificateException : Exception
    {
        public MissingCertificateException()
        {
        }

        public MissingCertificateException(string message) : base(message)
        {
        }

        public MissingCertificateException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        protected MissingCertificateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null info, then lets the base class write the
        /// standard fields; callers must hold serialization-formatter permission.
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
