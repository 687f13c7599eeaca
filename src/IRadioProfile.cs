/*
 * Describes a radio's identity, location and mode, and lists the radio types it can have.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    public interface IRadioProfile
    {
        byte[] RadioId { get; set; }

        string RadioIdString { get; }

        string PhysicalLocation { get; set; }

        DeviceMode DeviceMode { get; set; }

        string PID { get; set; }

        string VID { get; set; }

        string UniqueLocation { get; set; }

        RadioType RadioType { get; set; }
    }

    public enum RadioType
    {
        ASTRO,
        PCR,
        TETRA,
        PBB,
        WIFI,
        BLUETOOTH,
        IP,
        TetraPaired,
        XTS,
        HPD,
        /// <summary>
        /// Both aliases reuse earlier values, so Tetra equals TETRA and the last member equals
        /// ASTRO.
        /// </summary>
        Tetra = TETRA,
        ASTRO_MOTOTRBO = ASTRO
    };
}
