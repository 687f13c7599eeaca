/*
 * Holds a raw message byte array together with the remote IP endpoint tied to it.
 */
using System.Net;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    public class RawMDNSMessage
    {
       public byte[] Message
       {
          get; set;
       }
       public IPEndPoint RemotePoint
       {
          get; set;
       }
    }

}
