namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The memory an SBEP read or write addresses. MEMORY_TYPE_COUNT (255) ends a flash session and
    /// returns the radio to its embedded EEPROM data.
    /// </summary>
    public enum MEMORY_TYPE : byte
    {
        MEMORY_TYPE_FLASH = 0,
        MEMORY_TYPE_COUNT = 255
    }
}
