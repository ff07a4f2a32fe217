/*
 * Application exception type with only a default constructor and a message constructor, and no
 * members of its own.
 */
using System;


namespace Flow.Common
{
    public class SerialInvalidException : System.ApplicationException
    {
        public SerialInvalidException() { }

        public SerialInvalidException(String message) : base(message) { }
    }

} // end namespace Flow.Common
