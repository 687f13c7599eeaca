using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Radio product families. A flag set: the creators' [Initializer] attributes and the discovery
    /// start take several families at once, and PMR is the set of the PCR-platform families.
    /// Names must stay as they are: PcrProductFamily parses the family name from its metadata.
    /// </summary>
    [Flags]
    public enum ProductFamily
    {
        ASTRO = 1 << 0,
        Astro = ASTRO,
        ASTRO_T7_SERIES = 1 << 1,
        Amp = 1 << 2,
        XTL5000 = 1 << 3,
        XTL2500PP25 = 1 << 4,
        ELITE_STAR = 1 << 5,
        NGCH = 1 << 6,
        TETRA = 1 << 7,
        FRODO = 1 << 8,
        DM1000 = 1 << 9,
        DM4000 = 1 << 10,
        GEMSTONE_BMP_GSM = 1 << 11,
        MXU1000 = 1 << 12,
        MXU4000 = 1 << 13,
        MASS_STORAGE = 1 << 14,
        PBB = 1 << 15,
        PCR = 1 << 16,
        PCR500 = 1 << 17,
        Paradise = 1 << 18,
        CEDEC = 1 << 19,
        Montreal = 1 << 20,
        BeijingSeries = 1 << 21,
        CrownMedia_Mag_One_BPlus = 1 << 22,
        XPR8000Series = 1 << 23,
        Pronto = 1 << 24,
        MTX = 1 << 25,
        PA = 1 << 26,
        MOTOTRBO_ION = 1 << 27,
        MACKENZIE = 1 << 28,

        /// <summary>
        /// The PCR-platform families, tested as a set with (family &amp; PMR) == family.
        /// </summary>
        PMR = PCR | PCR500 | Paradise | CEDEC | Montreal | BeijingSeries | CrownMedia_Mag_One_BPlus
              | XPR8000Series | Pronto | MTX | PA | MOTOTRBO_ION | MACKENZIE
    }
}
