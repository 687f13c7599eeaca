/*
 * Adds disposal and a receive that accepts data from any IP address.
 */
using System;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    public interface ISwitchOverPipe : ICommunicationPipe, IDisposable
    {
        byte[] ReceiveDataFromAnyIp(int timeout);
    }
}
