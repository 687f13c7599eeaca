// Stand-in for the LZMA SDK (outside code, not served by a registry): the coder property ids that
// the common-file compressor passes to the encoder.
namespace SevenZip
{
    /// <summary>
    /// Names the encoder properties set through Encoder.SetCoderProperties.
    /// </summary>
    public enum CoderPropID
    {
        DictionarySize,
        PosStateBits,
        LitContextBits,
        LitPosBits,
        Algorithm,
        NumFastBytes,
        MatchFinder,
        EndMarker
    }
}
