using System;
using System.Resources;
using System.Runtime.Serialization;



namespace BugzScout
{
    /// <summary>
    /// Is thrown when there is a problems while submitting a bug report.
    /// </summary>
    [Serializable]
    public class BugReportSubmitException : SystemException
    {
        /// <summary>
        /// This constructor can be used to load an exception from an XML/SOAP string.
        /// </summary>
        /// <param name="info">Data for de-serializing the exception object.</param>
        /// <param name="context">Operation context to de-serialize/</param>
        protected BugReportSubmitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Nothing to do here.
        }

        /// <summary>
        /// Exception constructor when no sub exceptions are thrown
        /// </summary>
        /// <param name="resourceSource">Type of resource manager</param>
        /// <param name="resourceName">Name of the resource string</param>
        public BugReportSubmitException(Type resourceSource, string resourceName)
            : base(new ResourceManager(resourceSource).GetString(resourceName))
        {
            // Nothing to do here
        }

        /// <summary>
        /// Exception constructor with an inner exception
        /// </summary>
        /// <param name="resourceSource">Type of resource manager</param>
        /// <param name="resourceName">Name of the resource string</param>
        /// <param name="innerException">Inner exception</param>
        public BugReportSubmitException(Type resourceSource, string resourceName, Exception innerException)
            : base(new ResourceManager(resourceSource).GetString(resourceName), innerException)
        {
            // Nothing to do here
        }

        /// <summary>
        /// Exception constructor with a message and an inner exception
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="innerException">Inner exception</param>
        public BugReportSubmitException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Exception constructor with a message
        /// </summary>
        /// <param name="message">Error message</param>
        public BugReportSubmitException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Default exception constructor
        /// </summary>
        public BugReportSubmitException()
        {
        }
    }
}
