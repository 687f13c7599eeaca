/*
 * Exception raised when a module fails to load; it has message, message-plus-inner and
 * serialization constructors, and Nested holds the message text for a failure that follows the
 * first one.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security;

namespace ModuleLoading
{
    [Serializable]
    class ModuleLoadException : System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Serialization constructor, used when an instance is rebuilt from SerializationInfo, as
        /// the Serializable attribute requires.
        /// </summary>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }
        public ModuleLoadException(string text, Exception inner) : 
            base (text, inner)
        {
        }
        public ModuleLoadException(string message) : base(message)
        {
        }
    }
}
