/*
 * Maps each TetraMsgOpResult from the SBEP, RP and AT message layers to one CommRC through a
 * single switch in an extension method, so callers write result.Covert(). It holds no state and
 * needs no call order. Outcomes with the same meaning in different protocols share one code:
 * successes and acknowledgements give NO_ERROR, a missing pipe gives NO_CONNECTION, and a wrong
 * parameter gives INVALID_PARAM. Any value not named in a case falls to GENERIC_ERROR.
 */
namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Turns the outcome of an SBEP, RP or AT message into the result code the sequence managers
    /// raise. A radio that does not answer at all reads as SBEP_SERIAL_PORT_INACTIVE; a broken
    /// line as SBEP_COMM_ERROR and a garbled reply as SBEP_INVALID_MSG (both retried by the
    /// managers); an opcode the radio does not know as SBEP_INVALID_COMMAND.
    /// </summary>
    public static class SbepOpResultToCommRC
    {
        /// <summary>
        /// A pure mapping with no side effects: each input value matches at most one case label.
        /// </summary>
        public static CommRC Covert(this TetraMsgOpResult result)
        {
            switch (result)
            {
                // Every success and every acknowledgement, write acknowledgements included, counts
                // as NO_ERROR. For example, SBEP_WRITE_ACK gives NO_ERROR.
                case TetraMsgOpResult.SBEP_SUCCESS:
                case TetraMsgOpResult.SBEP_ACK:
                case TetraMsgOpResult.SBEP_WRITE_ACK:
                case TetraMsgOpResult.RP_SUCCESS:
                case TetraMsgOpResult.AT_SUCCESS:
                    return CommRC.NO_ERROR;

                // Only the SBEP read timeouts and missing acknowledgements land here.
                // SBEP_WRITE_TIMEOUT is listed with the comm errors below.
                case TetraMsgOpResult.SBEP_TIMEOUT:
                case TetraMsgOpResult.SBEP_READ_TIMEOUT:
                case TetraMsgOpResult.SBEP_NOACKNOWLEDGE:
                case TetraMsgOpResult.SBEP_WRITE_NOACKNOWLEDGE:
                    return CommRC.SBEP_SERIAL_PORT_INACTIVE;

                // A write timeout gives SBEP_COMM_ERROR here, not SBEP_SERIAL_PORT_INACTIVE.
                case TetraMsgOpResult.SBEP_SEND_MESSAGE_ERROR:
                case TetraMsgOpResult.SBEP_RECEIVE_MESSAGE_ERROR:
                case TetraMsgOpResult.SBEP_WRITE_COMM_ERROR:
                case TetraMsgOpResult.SBEP_WRITE_TIMEOUT:
                case TetraMsgOpResult.SBEP_READ_COMM_ERROR:
                    return CommRC.SBEP_COMM_ERROR;

                // Framing, checksum, length and parse failures from all three protocols share
                // SBEP_INVALID_MSG, even those from RP and AT.
                case TetraMsgOpResult.SBEP_MSG_WRONG_FORMAT:
                case TetraMsgOpResult.SBEP_MSG_CHECKSUM_ERROR:
                case TetraMsgOpResult.SBEP_UNKNOWN_REPLY:
                case TetraMsgOpResult.SBEP_BAD_WRITE_REPLY:
                case TetraMsgOpResult.SBEP_UNDEFINED_WRITE_REPLY:
                case TetraMsgOpResult.SBEP_NOT_ENOUGH_LENGTH_TO_PARSE_OPCODE:
                case TetraMsgOpResult.SBEP_INSUFFICIENT_BUFFER:
                case TetraMsgOpResult.RP_MSG_WRONG_FORMAT:
                case TetraMsgOpResult.RP_RECEIVED_UNEXPECTED_INDICATION:
                case TetraMsgOpResult.AT_PARSE_REPLY_ERROR:
                    return CommRC.SBEP_INVALID_MSG;

                case TetraMsgOpResult.SBEP_UNSUPPORTED_TYPE:
                case TetraMsgOpResult.SBEP_UNSUPPORTED_REPLY:
                    return CommRC.SBEP_INVALID_COMMAND;

                // An explicit refusal (NACK, error or rejection) gives the generic COMM_ERROR, not
                // one of the SBEP codes.
                case TetraMsgOpResult.SBEP_NACK:
                case TetraMsgOpResult.SBEP_WRITE_NACK:
                case TetraMsgOpResult.SBEP_ERROR:
                case TetraMsgOpResult.RP_MSG_REJECTED:
                    return CommRC.COMM_ERROR;

                case TetraMsgOpResult.SBEP_WRONG_PARAMETER:
                case TetraMsgOpResult.RP_WRONG_PARAMETER:
                case TetraMsgOpResult.AT_WRONG_PARAMETER:
                    return CommRC.INVALID_PARAM;

                case TetraMsgOpResult.SBEP_CANNOT_OPEN_PIPE:
                case TetraMsgOpResult.SBEP_NONE_COMM_PIPE:
                case TetraMsgOpResult.RP_NONE_COMM_PIPE:
                case TetraMsgOpResult.AT_NONE_COMM_PIPE:
                    return CommRC.NO_CONNECTION;

                // RP and AT line failures and timeouts also give COMM_ERROR. The matching SBEP
                // results give SBEP_COMM_ERROR or SBEP_SERIAL_PORT_INACTIVE instead.
                case TetraMsgOpResult.RP_WRITE_COMM_ERROR:
                case TetraMsgOpResult.RP_WRITE_TIMEOUT:
                case TetraMsgOpResult.RP_READ_COMM_ERROR:
                case TetraMsgOpResult.RP_READ_TIMEOUT:
                case TetraMsgOpResult.RP_RECEIVE_MESSAGE_ERROR:
                case TetraMsgOpResult.AT_WRITE_COMM_ERROR:
                case TetraMsgOpResult.AT_WRITE_TIMEOUT:
                case TetraMsgOpResult.AT_READ_TIMEOUT:
                case TetraMsgOpResult.AT_RECEIVE_MESSAGE_ERROR:
                    return CommRC.COMM_ERROR;

                // Refusals caused by the radio's own state, such as low battery or emergency, map
                // to their own codes rather than to a transport error.
                case TetraMsgOpResult.RP_REJCT_BAD_BATTERY:
                case TetraMsgOpResult.AT_LOW_BATTERY:
                    return CommRC.TERMINAL_DEVICE_RT_LOW_BATTERY;

                case TetraMsgOpResult.RP_REJCT_RP_EMERGENCY:
                case TetraMsgOpResult.AT_MS_IN_EMERGENCY:
                    return CommRC._KEASA_EMERGENCY_ON;

                case TetraMsgOpResult.RP_INVALID_ID:
                case TetraMsgOpResult.RP_INVALID_ID_FORMAT:
                    return CommRC.INVALID_TEI_INFO;

                case TetraMsgOpResult.RP_INVALID_MODE:
                    return CommRC.INVALID_DEVICE_STATE;

                case TetraMsgOpResult.RP_UNSUPPORTED_PROTOCOL:
                    return CommRC.RP_NOT_SUPPORTED;

                case TetraMsgOpResult.AT_DEVICE_BUSY:
                    return CommRC.RADIO_BUSY;

                case TetraMsgOpResult.AT_OPERATION_NOT_ALLOWED:
                    return CommRC.UNSUPPORTED_OPERATION;

                // A missing password and a wrong password both give SecurityInvalid.
                case TetraMsgOpResult.AT_PASSWORD_REQUIRED:
                case TetraMsgOpResult.AT_WRONG_PASSWORD:
                    return CommRC.SecurityInvalid;

                // Any result not named above gives GENERIC_ERROR. For example, an RP or AT code
                // with no case of its own ends up here.
                default:
                    return CommRC.GENERIC_ERROR;
            }
        }
    }
}
