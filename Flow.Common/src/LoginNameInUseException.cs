/*
 * Exception for a login name that is already in use, optionally carrying that name. It is marked
 * serializable and has the usual exception constructors plus two that record the name.
 */
using System;
using System.Runtime.Serialization;

namespace Flow.Common
{
    [Serializable]
    public class LoginNameInUseException : Exception
    {
        private readonly string _loginName;

        public LoginNameInUseException()
        {
        }

        public LoginNameInUseException(String message)
            : base(message)
        {
        }

        public LoginNameInUseException(String message, Exception inner)
            : base(message, inner)
        {
        }

        protected LoginNameInUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LoginNameInUseException(string message, string loginName)
            : base(message)
        {
            this._loginName = loginName;
        }

        public LoginNameInUseException(string message, string loginName, Exception inner)
            : base(message, inner)
        {
            this._loginName = loginName;
        }

        /// <summary>
        /// Null unless one of the two constructors taking loginName was used.
        /// </summary>
        public string LoginName
        {
            get { return _loginName; }
        }
    }
}
