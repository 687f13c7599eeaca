using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// Presence of the devices a connection registered for: the ids of those connected now and of
    /// those that are not.
    /// </summary>
    [DataContract]
    public class PresenceNotification
    {
        public PresenceNotification()
        {
            PresentDevices = new List<string>();
            AbsentDevices = new List<string>();
        }

        [DataMember]
        public List<string> PresentDevices { get; set; }

        [DataMember]
        public List<string> AbsentDevices { get; set; }
    }
}
