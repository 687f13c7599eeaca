namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Leading digits of the Wi-Fi manifest object IDs (in hex) of payloads that come in one
    /// piece: the codeplug (0x10xxxx) and the network database (0x11xxxx).
    /// </summary>
    public enum DataPayLoadSplitIDEnum
    {
        Code_Plug = 10,
        Netwok_Database = 11
    }
}
