using System;

namespace Pritatro.Common.Communication.TetraUtility
{
    using System.Reflection;

    /// <summary>
    /// The weak delegate class records target state, method, etc.
    /// </summary>
    internal class WeakDelegate
    {
        private MethodInfo _method;
        private WeakReference _target;
        private Type _delType;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakDelegate"/> class.
        /// </summary>
        /// <param name="del">Delegate.</param>
        public WeakDelegate(Delegate del)
        {
            if (del == null)
            {
                // A null delegate leaves every field null. Target would then throw and IsValid
                // returns false.
                return;
            }

            this._method = del.Method;
            // Holds the target weakly so that subscribing does not keep the subscriber alive.
            // Static handlers have a null target.
            this._target = new WeakReference(del.Target);
            this._delType = del.GetType();
        }

        /// <summary>
        /// Gets the target.
        /// </summary>
        public object Target { get { return this._target.Target; } }

        /// <summary>
        /// Gets the method.
        /// </summary>
        public MethodInfo Method { get { return this._method; } }

        /// <summary>
        /// gets the delegate type.
        /// </summary>
        public Type DelegateType { get { return this._delType; } }

        /// <summary>
        /// Gets a value indicating whether target object is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.Method == null)
                {
                    return false;
                }

                // static
                if (this.Method.IsStatic)
                {
                    // Static methods have no target, so they stay valid for ever.
                    return true;
                }
                else if (this.Target == null) // target is disposed
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The equals method determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>Boolean.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            WeakDelegate other = obj as WeakDelegate;
            // Compares targets by reference. Two collected targets both read as null and so
            // compare equal.
            return this.Target == other.Target && this.Method.Equals(other.Method) && this.DelegateType.Equals(other.DelegateType);
        }

        /// <summary>
        /// Get the hash code.
        /// </summary>
        /// <returns>An Int32 hash code value.</returns>
        public override int GetHashCode()
        {
            // Uses reference identity even though Equals compares by value, so equal instances can
            // hash differently. Only Equals is used for lookups here.
            return base.GetHashCode();
        }
    }
}
