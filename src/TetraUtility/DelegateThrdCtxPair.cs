using System;
using System.Threading;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The delegate context pair.
    /// </summary>
    internal class DelegateThrdCtxPair
    {  
        /// <summary>
        /// Gets or sets the delegate.
        /// </summary>
        public Delegate Delegate { get; set; }

        /// <summary>
        /// Gets or sets the weak delegate.
        /// </summary>
        public WeakDelegate WeakDelegate { get; set; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        public SynchronizationContext Context { get; set; }
    }
}
