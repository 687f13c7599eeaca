/*
 * Immutable bundle of connection type, family, operation and storage with value equality, usable
 * as a dictionary or set key, plus a flag-containment test. Its constructor takes operation before
 * storage, unlike InitializerAttribute.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public sealed class ParametersSet : IEquatable<ParametersSet>
    {
        public ParametersSet(ConnectionType connectionType, ProductFamily family, RadioOperation operation, RadioStorage storage)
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

        public bool Supports(ConnectionType connectionType, ProductFamily family, RadioOperation operation, RadioStorage storage)
        {
            // Same rule as InitializerAttribute.Match: each stored flags value must contain every
            // bit asked for, so a zero argument always passes.
            return ConnectionType.HasFlag(connectionType) && Family.HasFlag(family) && Operation.HasFlag(operation) && Storage.HasFlag(storage);
        }

        public bool Equals(ParametersSet other)
        {
                if (other == null)
                    return false;

            if (ReferenceEquals(this, other))
                return true;

            return ConnectionType == other.ConnectionType &&
                   Family == other.Family &&
                   Operation == other.Operation &&
                   Storage == other.Storage;
        }

        /// <summary>
        /// Objects that are not a ParametersSet give false; others reuse the typed comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            return obj is ParametersSet && Equals((ParametersSet)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the four fields with the multiplier 397, and unchecked lets the products wrap
            // instead of throwing. With connection type 1 and family 2, the first step gives 397 ^
            // 2 = 399.
            unchecked
            {
                var hashCode = (int)ConnectionType;
                hashCode = (hashCode * 397) ^ (int)Family;
                hashCode = (hashCode * 397) ^ Operation.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Storage;
                return hashCode;
            }
        }
    }
}
