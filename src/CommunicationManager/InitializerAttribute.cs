/*
 * Attribute that tags a pipe creator class with the connection types, families, operations and
 * storages it serves, each as a flags value; several may sit on one class.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class InitializerAttribute: Attribute
    {
        public InitializerAttribute(ConnectionType connectionType, ProductFamily family, RadioStorage storage, RadioOperation operation)
        {
            ConnectionType = connectionType;
            Family = family;
            Operation = operation;
            Storage = storage;
        }

        public ConnectionType ConnectionType { get; }
        public ProductFamily Family { get; }
        public RadioOperation Operation { get; }
        public RadioStorage Storage { get; }

        public override bool Match(object obj)
        {
            var attr = obj as InitializerAttribute;

            if (attr == null)
                return false;

            // This is flag containment, not equality: this instance must hold every bit of the
            // requested value, so 0b0110 matches a request of 0b0010 but not 0b0011, and a request
            // of zero matches anything.
            if (!ConnectionType.HasFlag(attr.ConnectionType))
                return false;
            if (!Family.HasFlag(attr.Family))
                return false;
            if (!Operation.HasFlag(attr.Operation))
                return false;
            if (!Storage.HasFlag(attr.Storage))
                return false;

            return true;
        }
    }
}
