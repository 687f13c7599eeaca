/*
 * Declares the FXP exchange message codes, randomization modes, protocol version and ack statuses.
 * It also defines the contract for enabling and disabling a feature code from a firmware version,
 * serial number, hash input and feature code id.
 */
namespace fxpcommunication
{
    /// <summary>
    /// Request codes are odd, and each ack is its request plus one.
    /// </summary>
    enum OperationEnum : ushort
    {
        eDiscard = 0x1,
        eDiscardAck = 0x2,
        eFeatureSessionRequest = 0x3,
        eFeatureSessionRequestAck = 0x4,
        eFeatureCodeTransfer = 0x5,
        eFeatureCodeTransferAck = 0x6,
        eFeatureLockRequest = 0x7,
        eFeatureLockRequestAck = 0x8,
        eFeatureUnlockRequest = 0x9,
        eFeatureUnlockRequestAck = 0xA
    }

    enum RandomizationEnum : ushort
    {
        eNoRandom = 0x50,
        exKxK = 0x69,
        eKxKx = 0xd1,
        eKxxKxx = 0x2bf,
        exxKxxK = 0x385,
        eKxxxKxxx = 0x57b,
        exxxKxxxK = 0x2a1e,
        e128xK = 0xdad0
    }

    enum ProtocolVersionEnum : ushort
    {        
        eAes256 = 0x1
    }

    /// <summary>
    /// Numbers repeat across ack kinds, so 0x1 is success for each of them. A raw status must be
    /// read against the ack it came with, and ToString may show any of the names sharing its value.
    /// </summary>
    enum FxpAckStatus
    {
        FeatureSessionRequestSuccess = 0x01,
        FeatureSessionRequestInProgress = 0x02,

        FeatureCodeTransferSuccess = 0x1,
        FeatureCodeTransferError = 0x2,

        FeatureLockUnlockSuccess = 0x1,
        FeatureLockUnlockError = 0x2
    }

    interface IExchangeCommunication 
    {
        void Enable(string fwVersion, string radioSN, byte[] hashInput, byte[] featureCodeID);
        void Disable(string radioSN, byte[] hashInput, byte[] featureCodeID);
        byte[] CreateHashInput(string xmlInputBuffer);
    }
}
