using System.Collections.Generic;

using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Holds the four DNS message sections; every list may be null unless a subclass fills it.
    /// </summary>
    public abstract class DnsBaseMessage : BaseMessage
    {
        /// <summary>
        /// To get or set Dns Header.
        /// </summary>
        public Header Header { get; set; }

        /// <summary>
        /// To get or set the DNS questions.
        /// </summary>
        public List<Question> Questions { get; set; }

        /// <summary>
        /// To get or set the DNS answers.
        /// </summary>
        public List<ResourceRecord> Answers { get; set; }

        /// <summary>
        /// To get or set the DNS authorities.
        /// </summary>
        public List<ResourceRecord> Authorities { get; set; }

        /// <summary>
        /// To get or set the DNS additionals.
        /// </summary>
        public List<ResourceRecord> Additionals { get; set; }
    }
}
