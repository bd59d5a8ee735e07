using System;

namespace Node.DEAdapter.NodeBase.XML
{
    /// <summary>
    /// A plain exception type for XML handling errors; it adds nothing to the base Exception and
    /// only forwards the message and inner exception.
    /// </summary>
    public class XmlExceptionHandler : Exception

    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public XmlExceptionHandler()
            : base()
        {
        }

        /// <summary>
        /// Constructor using the exception message.
        /// </summary>
        /// <param name="message">Exception Message.</param>
        public XmlExceptionHandler(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor using the exception message and the inner exception.
        /// </summary>
        /// <param name="message">Exception Message.</param>
        /// <param name="innerException">Inner Exception.</param>
        public XmlExceptionHandler(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
