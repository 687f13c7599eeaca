/*
 * Defines two radio creator states, IDLE and INIT.
 */
namespace Pritatro.Common.Communication.CommunicationManager
{
    public enum RadioCreatorState
    {
        IDLE,
        INIT
    };  
}
