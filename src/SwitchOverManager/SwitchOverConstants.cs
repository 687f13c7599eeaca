/*
 * Holds the reply timeout and the attempt count used by the switchover exchange.
 */
namespace Pritatro.Common.Communication.SwitchOverManager
{
    class SwitchOverConstants
    {
        public const int PcrSwitchOverAckTimeout = 25000;
        public const int PcrSwitchOverRetries = 2;
    }
}
