using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// The presence-notification connection of a client of the discovery service, by its address
    /// and port; the devices a client registers for are kept per connection.
    /// </summary>
    [DataContract]
    public class PNConnectionInfo
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public int Port { get; set; }
    }
}
