/*
 * Lists serial speeds numbered 1 to 11 in rising order, after NONE at 0.
 */
using System;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    [Flags]
    internal enum BaudRates
    {
        NONE = 0,
        CS_CBR_9600 = 1,
        CS_CBR_14400,
        CS_CBR_19200,
        CS_CBR_38400,
        CS_CBR_56000,
        CS_CBR_57600,
        CS_CBR_115200,
        CS_CBR_128000,
        CS_CBR_230400,
        CS_CBR_256000,
        CS_CBR_460800
    }
}
