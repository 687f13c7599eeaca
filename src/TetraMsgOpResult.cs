namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Result codes of SBEP, RP and AT message operations
    /// </summary>
    public enum TetraMsgOpResult : short
    {
        /// <summary>
        /// Time out
        /// </summary>
        SBEP_TIMEOUT,
        /// <summary>
        /// No acknowledgement
        /// </summary>
        SBEP_NOACKNOWLEDGE,
        /// <summary>
        /// Ack
        /// </summary>
        SBEP_ACK,
        /// <summary>
        /// Nack
        /// </summary>
        SBEP_NACK,
        /// <summary>
        /// Generic error
        /// </summary>
        SBEP_ERROR,
        /// <summary>
        /// Wrong message format to SBP comm driver
        /// </summary>
        SBEP_MSG_WRONG_FORMAT,
        /// <summary>
        /// Checksum error
        /// </summary>
        SBEP_MSG_CHECKSUM_ERROR,
        /// <summary>
        /// Message was successfully sent to SBP comm driver
        /// </summary>
        SBEP_SUCCESS,
        /// <summary>
        /// Not enough space in buffer
        /// </summary>
        SBEP_INSUFFICIENT_BUFFER,
        /// <summary>
        /// Wrong parameter passed to SBP comm driver
        /// </summary>
        SBEP_WRONG_PARAMETER,
        /// <summary>
        /// Error on send message
        /// </summary>
        SBEP_SEND_MESSAGE_ERROR,
        /// <summary>
        /// Error on receive message
        /// </summary>
        SBEP_RECEIVE_MESSAGE_ERROR,
        /// <summary>
        /// Unsupported type
        /// </summary>
        SBEP_UNSUPPORTED_TYPE,
        /// <summary>
        /// Unsupported reply type
        /// </summary>
        SBEP_UNSUPPORTED_REPLY,
        /// <summary>
        /// Unknown reply type
        /// </summary>
        SBEP_UNKNOWN_REPLY,
        /// <summary>
        /// Error on pipe
        /// </summary>
        SBEP_CANNOT_OPEN_PIPE,
        /// <summary>
        /// Can not write on comm
        /// </summary>
        SBEP_WRITE_COMM_ERROR,
        /// <summary>
        /// Write time out
        /// </summary>
        SBEP_WRITE_TIMEOUT,
        /// <summary>
        /// Can not read on comm
        /// </summary>
        SBEP_READ_COMM_ERROR,
        /// <summary>
        /// Read time out
        /// </summary>
        SBEP_READ_TIMEOUT,
        /// <summary>
        /// Wrong write reply
        /// </summary>
        SBEP_BAD_WRITE_REPLY,
        /// <summary>
        /// Undefined write reply
        /// </summary>
        SBEP_UNDEFINED_WRITE_REPLY,
        /// <summary>
        /// Write ACK
        /// </summary>
        SBEP_WRITE_ACK,
        /// <summary>
        /// Write NACK
        /// </summary>
        SBEP_WRITE_NACK,
        /// <summary>
        /// Write no acknowledgement
        /// </summary>
        SBEP_WRITE_NOACKNOWLEDGE,
        /// <summary>
        /// No comm exist by pipe ID
        /// </summary>
        SBEP_NONE_COMM_PIPE,
        /// <summary>
        /// SP message from SBP comm driver
        /// </summary>
        RP_SUCCESS,
        /// <summary>
        /// Wrong format of SP message from SBP comm driver
        /// </summary>
        RP_MSG_WRONG_FORMAT,
        /// <summary>
        /// Wrong parameter passed from SBP comm driver
        /// </summary>
        RP_WRONG_PARAMETER,
        /// <summary>
        /// Can not write to SBP comm driver
        /// </summary>
        RP_WRITE_COMM_ERROR,
        /// <summary>
        /// Time out writting to SBP comm driver
        /// </summary>
        RP_WRITE_TIMEOUT,
        /// <summary>
        /// Can not read from SBP comm driver
        /// </summary>
        RP_READ_COMM_ERROR,
        /// <summary>
        /// Time out reading from SBP comm driver
        /// </summary>
        RP_READ_TIMEOUT,
        /// <summary>
        /// No comm exist by pipe ID
        /// </summary>
        RP_NONE_COMM_PIPE,
        /// <summary>
        /// SP message is rejected
        /// </summary>
        RP_MSG_REJECTED,
        /// <summary>
        /// Rejected Bad Battery
        /// </summary>
        RP_REJCT_BAD_BATTERY,
        /// <summary>
        /// Rejcted RP emergency
        /// </summary>
        RP_REJCT_RP_EMERGENCY,
        /// <summary>
        /// Invalid ID
        /// </summary>
        RP_INVALID_ID,
        /// <summary>
        /// Error in receiving message
        /// </summary>
        RP_RECEIVE_MESSAGE_ERROR,
        /// <summary>
        /// Invalid ID format
        /// </summary>
        RP_INVALID_ID_FORMAT,
        /// <summary>
        /// Invalid mode
        /// </summary>
        RP_INVALID_MODE,
        /// <summary>
        /// Unsupported protocol
        /// </summary>
        RP_UNSUPPORTED_PROTOCOL,
        /// <summary>
        /// Not enough length to parse opcode
        /// </summary>
        SBEP_NOT_ENOUGH_LENGTH_TO_PARSE_OPCODE,
        /// <summary>
        /// RP received an unexpected indication
        /// </summary>
        RP_RECEIVED_UNEXPECTED_INDICATION,   

        //AT return status codes, used by AT command manager   
        /// <summary>
        /// AT wrong parameter passed from SBP comm driver
        /// </summary>
        AT_WRONG_PARAMETER,
        /// <summary>
        /// no comm exist by pipe ID for AT command manager
        /// </summary>
        AT_NONE_COMM_PIPE,
        /// <summary>
        /// Can not write to SBP comm driver for AT command manager
        /// </summary>
        AT_WRITE_COMM_ERROR,
        /// <summary>
        /// Time out writting to SBP comm driver for AT command manager
        /// </summary>
        AT_WRITE_TIMEOUT,
        /// <summary>
        /// successfully returned for AT command manager
        /// </summary>
        AT_SUCCESS,
        /// <summary>
        /// Time out reading from SBP comm driver for AT command manager
        /// </summary>
        AT_READ_TIMEOUT,
        /// <summary>
        /// Can not receive message due to unexpected reply from SBP comm driver for AT command manager
        /// </summary>
        AT_RECEIVE_MESSAGE_ERROR,
        /// <summary>
        /// Device is busy for AT command manager
        /// </summary>
        AT_DEVICE_BUSY,
        /// <summary>
        /// Can not parse unexpected reply from SBP comm driver for AT command manager
        /// </summary>
        AT_PARSE_REPLY_ERROR,
        /// <summary>
        /// Operation is not allowed for AT command manager
        /// </summary>
        AT_OPERATION_NOT_ALLOWED,
        /// <summary>
        /// Low battery may lost service for AT command manager
        /// </summary>
        AT_LOW_BATTERY,
        /// <summary>
        /// MS emergency may lost service for AT command manager
        /// </summary>
        AT_MS_IN_EMERGENCY,
        /// <summary>
        /// General error for AT command manager
        /// </summary>
        AT_GENERAL_ERROR,
        /// <summary>
        /// Password required for AT command manager
        /// </summary>
        AT_PASSWORD_REQUIRED,
        /// <summary>
        /// Wrong Password for AT command manager
        /// </summary>
        AT_WRONG_PASSWORD,
        /// <summary>
        /// Undefined error
        /// </summary>
        Undefined,
        /// <summary>
        /// The spellings of success and failure the callers of SBEP messages use
        /// </summary>
        Success = SBEP_SUCCESS,
        OpSuccess = SBEP_SUCCESS,
        Fail = SBEP_ERROR
    }
}
