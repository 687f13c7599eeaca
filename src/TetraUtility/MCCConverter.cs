using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Provides translation between a country MCC code and ISO 3166-1 3-character code.
    /// </summary>
    public static class MCCConverter
    {
        /// <summary>
        /// The home MCC that IsHomeMccEncrypted always treats as plain.
        /// </summary>
        public static readonly UInt32 Milan2HomeMcc = 753;

        /// <summary>
        /// Converts decimal MCC value to ISO 3166-1 3-character code.
        /// </summary>
        /// <param name="mcc"></param>
        /// <returns>translated string</returns>
        public static string ToString(UInt32 mcc)
        {
            switch (mcc)
            {
                case 412: return "AFG";// Afghanistan
                case 276: return "ALB";// Albania
                case 603: return "DZA";// Algeria
                case 544: return "ASM";// American Samoa
                case 213: return "AND";// Andorra
                case 631: return "AGO";// Angola
                case 365: return "AIA";// Anguilla
                case 344: return "ATG";// Antigua and Barbuda
                case 722: return "ARG";// Argentina
                case 283: return "ARM";// Armenia
                case 363: return "ABW";// Aruba
                case 505: return "AUS";// Australia
                case 232: return "AUT";// Austria
                case 400: return "AZE";// Azerbaijan
                case 364: return "BHS";// Bahamas
                case 426: return "BHR";// Bahrain
                case 470: return "BGD";// Bangladesh
                case 342: return "BRB";// Barbados
                case 257: return "BLR";// Belarus
                case 206: return "BEL";// Belgium
                case 702: return "BLZ";// Belize
                case 616: return "BEN";// Benin
                case 350: return "BMU";// Bermuda
                case 736: return "BOL";// Bolivia
                case 218: return "BIH";// Bosnia
                case 652: return "BWA";// Botswana
                case 724: return "BRA";// Brazil
                case 348: return "VGB";// British Virgin Islands
                case 528: return "BRN";// Brunei
                case 284: return "BGR";// Bulgaria
                case 613: return "BFA";// Burkina Faso
                case 642: return "BDI";// Burundi
                case 456: return "KHM";// Cambodia (Kampuchea)
                case 624: return "CMR";// Cameroon
                case 302: return "CAN";// Canada
                case 625: return "CPV";// Cape Verde
                case 346: return "CYM";// Cayman Islands
                case 623: return "CAF";// Central African Republic
                case 622: return "TCD";// Chad
                case 730: return "CHL";// Chile
                case 460: return "CHN";// China
                case 732: return "COL";// Colombia
                case 654: return "COM";// Comoros
                case 629: return "ZAR";// Congo, Democratic Republic of the (Zaire)
                case 548: return "COK";// Cook Islands
                case 712: return "CRI";// Costa Rica
                case 612: return "CIV";// Cote d'Ivoire
                case 219: return "HRV";// Croatia
                case 368: return "CUB";// Cuba
                case 280: return "CYP";// Cyprus
                case 230: return "CZE";// Czech Republic
                case 238: return "DNK";// Denmark
                case 638: return "DJI";// Djibouti
                case 366: return "DMA";// Dominica
                case 370: return "DOM";// Dominican Republic
                case 740: return "ECU";// Ecuador
                case 602: return "EGY";// Egypt
                case 706: return "SLV";// El Salvador
                case 627: return "GNQ";// Equatorial Guinea
                case 248: return "EST";// Estonia
                case 636: return "ETH";// Ethiopia
                case 288: return "FRO";// Faroe Islands
                case 542: return "FJI";// Fiji
                case 244: return "FIN";// Finland
                case 208: return "FRA";// France
                case 547: return "PYF";// French Polynesia
                case 628: return "GAB";// Gabon
                case 607: return "GMB";// Gambia
                case 282: return "GEO";// Georgia
                case 262: return "DEU";// Germany
                case 620: return "GHA";// Ghana
                case 266: return "GIB";// Gibraltar
                case 202: return "GRC";// Greece
                case 290: return "GRL";// Greenland
                case 352: return "GRD";// Grenada
                case 340: return "GLP";// Guadeloupe
                case 535: return "GUM";// Guam
                case 704: return "GTM";// Guatemala
                case 611: return "GIN";// Guinea
                case 632: return "GNB";// Guinea-Bissau
                case 738: return "GUY";// Guyana
                case 372: return "HTI";// Haiti
                case 708: return "HND";// Honduras
                case 453: return "HKG";// Hong Kong
                case 216: return "HUN";// Hungary
                case 274: return "ISL";// Iceland
                case 404: return "IND";// India
                case 510: return "IDN";// Indonesia
                case 432: return "IRN";// Iran
                case 418: return "IRQ";// Iraq
                case 272: return "IRL";// Ireland
                case 425: return "ISR";// Israel
                case 222: return "ITA";// Italy
                case 338: return "JAM";// Jamaica
                case 440: return "JPN";// Japan
                case 416: return "JOR";// Jordan
                case 401: return "KAZ";// Kazakhstan
                case 639: return "KEN";// Kenya
                case 545: return "KIR";// Kiribati
                case 450: return "PRK";// Korea, North
                case 480: return "KOR";// Korea, Republic of (South)
                case 419: return "KWT";// Kuwait
                case 437: return "KGZ";// Kyrgyzstan
                case 457: return "LAO";// Lao People's Democratic Republic
                case 247: return "LVA";// Latvia
                case 415: return "LBN";// Lebanon
                case 651: return "LSO";// Lesotho
                case 618: return "LBR";// Liberia
                case 606: return "LBY";// Libyan Arab Jamahiriya
                case 295: return "LIE";// Liechtenstein
                case 246: return "LTU";// Lithuania
                case 270: return "LUX";// Luxembourg
                case 455: return "MAC";// Macao
                case 646: return "MDG";// Madagascar
                case 650: return "MWI";// Malawi
                case 502: return "MYS";// Malaysia
                case 472: return "MDV";// Maldives
                case 610: return "MLI";// Mali
                case 278: return "MLT";// Malta
                case 609: return "MRT";// Mauritania
                case 617: return "MUS";// Mauritius
                case 334: return "MEX";// Mexico
                case 550: return "FSM";// Micronesia, Federated States of
                case 259: return "MDA";// Moldova
                case 212: return "MCO";// Monaco
                case 428: return "MNG";// Mongolia
                case 354: return "MSR";// Montserrat
                case 604: return "MAR";// Morocco
                case 643: return "MOZ";// Mozambique
                case 414: return "MMR";// Myanmar
                case 649: return "NAM";// Namibia
                case 536: return "NRU";// Nauru
                case 429: return "NPL";// Nepal
                case 204: return "NLD";// Netherlands (Holland)
                case 362: return "ANT";// Netherlands Antilles
                case 546: return "NCL";// New Caledonia
                case 530: return "NZL";// New Zealand
                case 710: return "NIC";// Nicaragua
                case 614: return "NER";// Niger
                case 621: return "NGA";// Nigeria
                case 534: return "MNP";// Northern Mariana Islands
                case 242: return "NOR";// Norway
                case 422: return "OMN";// Oman
                case 410: return "PAK";// Pakistan
                case 714: return "PAN";// Panama
                case 537: return "PNG";// Papua New Guinea
                case 744: return "PRY";// Paraguay
                case 716: return "PER";// Peru
                case 515: return "PHL";// Philippines
                case 260: return "POL";// Poland
                case 268: return "PRT";// Portugal
                case 330: return "PRI";// Puerto Rico
                case 427: return "QAT";// Qatar
                case 647: return "REU";// Reunion
                case 226: return "ROM";// Romania
                case 250: return "RUS";// Russian Federation
                case 635: return "RWA";// Rwanda
                case 356: return "KNA";// Saint Kitts and Nevis
                case 358: return "LCA";// Saint Lucia
                case 308: return "SPM";// Saint Pierre and Miquelon
                case 360: return "VCT";// Saint Vincent and the Grenadines
                case 292: return "SMR";// San Marino
                case 626: return "STP";// Sao Tome and Principe
                case 420: return "SAU";// Saudi Arabia
                case 608: return "SEN";// Senegal
                case 633: return "SYC";// Seychelles
                case 619: return "SLE";// Sierra Leone
                case 525: return "SGP";// Singapore
                case 231: return "SVK";// Slovakia
                case 293: return "SVN";// Slovenia
                case 540: return "SLB";// Solomon Islands
                case 637: return "SOM";// Somalia
                case 655: return "ZAF";// South Africa
                case 214: return "ESP";// Spain
                case 413: return "LKA";// Sri Lanka
                case 634: return "SDN";// Sudan
                case 746: return "SUR";// Suriname
                case 653: return "SWZ";// Swaziland
                case 240: return "SWE";// Sweden
                case 228: return "CHE";// Switzerland
                case 417: return "SYR";// Syrian Arab Republic
                case 466: return "TWN";// Taiwan
                case 436: return "TJK";// Tajikistan
                case 640: return "TZA";// Tanzania, United Republic of
                case 520: return "THA";// Thailand
                case 615: return "TGO";// Togo
                case 539: return "TON";// Tonga
                case 374: return "TTO";// Trinidad and Tobago
                case 605: return "TUN";// Tunisia
                case 286: return "TUR";// Turkey
                case 438: return "TKM";// Turkmenistan
                case 376: return "TCA";// Turks and Caicos Islands
                case 641: return "UGA";// Uganda
                case 255: return "UKR";// Ukraine
                case 424: return "ARE";// United Arab Emirates
                case 234: return "GBR";// United Kingdom
                case 310: return "USA";// United States B41
                case 332: return "VIR";// United States Virgin Islands
                case 748: return "URY";// Uruguay
                case 434: return "UZB";// Uzbekistan
                case 541: return "VUT";// Vanuatu
                case 734: return "VEN";// Venezuela
                case 452: return "VNM";// Vietnam
                case 543: return "WLF";// Wallis and Futuna
                case 549: return "WSM";// Western Samoa
                case 421: return "YEM";// Yemen
                case 220: return "YUG";// Yugoslavia
                case 630: return "COG";// Zaire
                case 645: return "ZWB";// Zambia
                case 648: return "ZWE";// Zimbabwe
                // Pritatro Specific Codes
                case 65000: return "UNI";// System Specific Code Start
                case 65001: return "UCS";// China US Specific Code :UCS
                case 65002: return "UN1";// Unspecified standard Tetra Decoder MCC :UN1 CEPT136/PMR/TET
                case 65003: return "UN2";// Unspecified standard Tetra Encoder MCC :UN2 CEPT136/PMR/TET
                // for every other value
                default: return "ccc";
                    }
                }

        /// <summary>
        /// Decrypte home Mcc if POD protection is deployed.
        /// </summary>
        /// <param name="inHomeMcc"></param>
        /// <returns>Decrypted home Mcc for encrypted value; inHomeMcc for non-encrypted value</returns>
        public static uint DecrypteHomeMcc(uint inHomeMcc)
        {
            if (IsHomeMccEncrypted(inHomeMcc))
            {
                if (inHomeMcc == 412)
                {
                    return Milan2HomeMcc;
                }
                else
                {
                    return ushort.MaxValue - inHomeMcc;
                }
            }
            else
            {
                return inHomeMcc;
            }
        }

        /// <summary>
        /// Only 753, uint.MaxValue and 65000..65535 count as plain. Every other value, including
        /// real country codes such as 262, counts as encrypted.
        /// </summary>
        public static bool IsHomeMccEncrypted(uint inHomeMcc)
        {
            if ((inHomeMcc == Milan2HomeMcc)
                ||(inHomeMcc == uint.MaxValue)            // UNAVAILABLE_VALUE
                ||(inHomeMcc >= 65000 && inHomeMcc <= 65535)) // Pritatro reserved area
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
