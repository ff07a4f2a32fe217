using System;
using System.Runtime.Serialization;

namespace Flow.Data
{
    /// <summary>
    /// This is an Exception that will be thrown if an Record's ModDate property indicates that the record has been modified after retrieving it from the database.
    /// </summary>
    [Serializable]
    public sealed class RecordModifiedException : Exception
    {
        /// <summary>
        /// Standard constructor set for a serializable exception; the class is sealed, so the
        /// serialization constructor can stay public.
        /// </summary>
        public RecordModifiedException()
            : base()
        { }

        public RecordModifiedException(string message)
            : base(message)
        { }

        public RecordModifiedException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Initializes a new instance of the RecordModifiedException class with serialized data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or HResult is zero (0). </exception>
        public RecordModifiedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
