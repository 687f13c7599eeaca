using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Describe a DNS question
    /// </summary>
    public class Question
    {
        /// <summary>
        /// Query name
        /// </summary>
        public String QNAME { get; set; }

        /// <summary>
        /// Query Type
        /// </summary>
        public ushort QTYPE { get; set; }

        /// <summary>
        /// Query Class
        /// </summary>
        public ushort QClass { get; set; }
    }
}
