using System.Linq;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Values after UNDEFINED start at 100 and rise by one in declaration order, so inserting or
    /// reordering members changes the numbers of those that follow.
    /// </summary>
    internal enum ATCommand
    {
        UNDEFINED = 0,
        AT_COMMAND_REQUEST_RADIO_INFORMAION = 100,
        AT_COMMAND_SET_FC_HW,           /* sets flow control to H/W */
        AT_COMMAND_SET_FC_SW,           /* sets flow control to S/W */
        AT_COMMAND_SET_FC_NONE,          /* sets flow control to none */
        AT_COMMAND_SET_BR,                  /* sets baudrate to 9600, 19200, 115200 */
        AT_COMMAND_SET_IP_HOST,         /* sets IP to 10.1.1.2/255.255.255.0  */
        AT_COMMAND_SET_IP_CLIENT,        /* sets IP to 10.1.1.3/255.255.255.0 */
        AT_COMMAND_CONTEXT_ACT,         /* activates PDP context with APN name and allocates IP address from cellular provider */
    }
}
