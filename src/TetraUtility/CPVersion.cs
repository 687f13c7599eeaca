/*
 * Represents a version made of a structure byte, a definition byte and an optional private build
 * byte, parsed from hex strings such as "7401" or "7401-0A" or built from integers or raw byte
 * pairs. Every constructor fills the same two 2-byte arrays, and the private byte properties pick
 * fields out of them, so ToString, the integer conversions, GetBytes and the comparison operators
 * all read one layout. Compare(string, string) and GetBaseFormalVersion work on the text directly
 * instead of building an instance.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Pritatro.Common.Communication.TetraUtility
{
    public class CPVersion
    {
        /// <summary>
        /// Each array is stored high byte first: _structVer[1] is the structure byte, _defVer[1]
        /// the definition byte and _defVer[0] the private build byte. _structVer[0] is set only by
        /// the byte-array and integer constructors and is read only by GetBytes.
        /// </summary>
        private byte[] _structVer = new byte[2];
        private byte[] _defVer = new byte[2];

        private const char MinVerFlag = '-';

        public CPVersion(string hexCpVer)
        {
            //hex format FF,is 255
            Init(hexCpVer, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Copies the first two bytes of each array, high byte first; an array shorter than two
        /// bytes makes Array.Copy throw.
        /// </summary>
        public CPVersion(byte[] binStructVer, byte[] binDefVer)
        {
            Init(binStructVer, binDefVer);
        }

        /// <summary>
        /// Only the low 16 bits of each argument are kept: structVer 0x74 gives structure byte
        /// 0x74, and defVer 0x0A01 gives private byte 0x0A and definition byte 0x01.
        /// </summary>
        public CPVersion(uint structVer,uint defVer)
        {
            byte[] binStructVer = BitConverter.GetBytes((ushort)structVer);
            byte[] binDefVer = BitConverter.GetBytes((ushort)defVer);

            // BitConverter returns bytes in machine order, so they are reversed on little-endian
            // hosts to put the high byte at index 0, as the accessors expect.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(binStructVer);
                Array.Reverse(binDefVer);
            }

            Init(binStructVer, binDefVer);
        }

        public override string ToString()
        {
            // A zero private byte prints only the four-digit form, so "7401-00" parses and then
            // prints back as "7401".
            if (PrivateVer == 0)
            {
                //keep eight bits,and translate to hex string
                return string.Format("{0:X2}{1:X2}", StructVerMajorPart, DefVerMajorPart);
            }
            else
            {
                // The private build is printed in hex with two digits, and the string constructor
                // parses it as hex, so the string round-trips: private 10 prints "-0A".
                return string.Format("{0:X2}{1:X2}{2}{3:X2}", StructVerMajorPart, DefVerMajorPart, MinVerFlag, PrivateVer);
            }
        }

        /// <summary>
        /// Length of the longest form ToString produces: four hex digits, the flag and a two-digit
        /// private build, which is 7.
        /// </summary>
        public static ushort GetStringMaxLength()
        {
            return (ushort)("7401-01".Length);
        }

        /// <summary>
        /// Drops the private build: "7401-0A" gives 0x74 * 0x100 + 0x01 = 0x7401 (29697).
        /// </summary>
        public uint ToUInt32()
        {
            return (uint)StructVerMajorPart * 0x100 + DefVerMajorPart;
        }

        /// <summary>
        /// Both parts are single bytes, so the value never exceeds 0xFFFF and the conversion cannot
        /// overflow.
        /// </summary>
        public ushort ToUInt16()
        {
            return Convert.ToUInt16(StructVerMajorPart * 0x100 + DefVerMajorPart);
        }

        public byte[] GetBytes()  
        {
            //[StructVer(2 bytes)|DefVer(2 bytes)]
            byte[] theBytes = new byte[4];

            // The raw arrays are copied in order, so "7401-0A" yields 00 74 0A 01, with the
            // private byte before the definition byte.
            Array.Copy(_structVer, theBytes, 2);
            Array.Copy(_defVer, 0, theBytes, 2, 2);
            
            return theBytes;
        }

        public static uint ToUInt32(string hexVersion)
        {
            return new CPVersion(hexVersion).ToUInt32();
        }

        public static ushort ToUint16(string hexVersion)
        {
            return new CPVersion(hexVersion).ToUInt16();
        }

        public static byte[] GetBytes(string hexVersion)
        {
            return GetBytes(hexVersion, ByteOrder.BigEndian);
        }
        
        public static byte[] GetBytes(string hexVersion, ByteOrder byteOrder)
        {
            byte[] theBytes = new CPVersion(hexVersion).GetBytes();
            // Little-endian reverses all four bytes as one block, turning 00 74 0A 01 into 01 0A
            // 74 00.
            if (byteOrder == ByteOrder.LittleEndian)
            {
                Array.Reverse(theBytes);
            }
            return theBytes;
        }

        /// <summary>
        /// Pads to four uppercase hex digits, so 0x0101 prints "0101", the same form ToString gives
        /// for a formal version.
        /// </summary>
        public static string ToHexString(ushort usCpVersion)
        {
            return string.Format("{0:X4}", usCpVersion);
        }

        /// <summary>
        /// The part before the flag is read as one hex number and the suffix as a second one. For
        /// "7401-02" against "7401", the majors are both 0x7401, so private 2 is compared with 0
        /// and the result is positive.
        /// </summary>
        public static int Compare(string hexVersion1, string hexVersion2)
        {
            uint verMajorPart1,verMajorPart2;
            ushort verMinorPart1 = 0, verMinorPart2 = 0;

            ParseVerString(hexVersion1, out verMajorPart1, out verMinorPart1);
            ParseVerString(hexVersion2, out verMajorPart2, out verMinorPart2);

            if (verMajorPart1 == verMajorPart2)
            {
                return verMinorPart1.CompareTo(verMinorPart2);
            }
            else
            {
                return verMajorPart1.CompareTo(verMajorPart2);
            }
        }

        /// <summary>
        /// The relational operators rank by structure byte, then definition byte, then private
        /// byte, through the private Compare.
        /// </summary>
        public static bool operator >(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            return Compare(cpVersion1, cpVersion2) > 0;
        }
        public static bool operator >=(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            return Compare(cpVersion1, cpVersion2) >= 0;
        }
        public static bool operator <(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            return Compare(cpVersion1, cpVersion2) < 0;
        }
        public static bool operator <=(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            return Compare(cpVersion1, cpVersion2) <= 0;
        }
        public static bool operator ==(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            // Equals is reference equality here, so two distinct objects fall through to a field
            // comparison. A null operand equals only another null.
            if (ReferenceEquals(cpVersion1, null) || ReferenceEquals(cpVersion2, null))
            {
                return ReferenceEquals(cpVersion1, cpVersion2);
            }
            if (cpVersion1.Equals(cpVersion2))
            {
                return true;
            }

            return Compare(cpVersion1, cpVersion2) == 0;
        }
        public static bool operator !=(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            return !(cpVersion1 == cpVersion2);
        }

        /// <summary>
        /// Equals and GetHashCode keep object identity semantics; only == and != compare version
        /// fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        { 
            return base.GetHashCode();
        }

        public static bool IsPrivateVersion(string cpVersion)
        {
            return new CPVersion(cpVersion).IsPrivateVersion();
        }

        /// <summary>
        /// A zero suffix, as in "7401-00", counts as a formal version.
        /// </summary>
        public bool IsPrivateVersion()
        {
            return PrivateVer!=0;
        }

        //7401-02 and it will return 7401
        public static string GetBaseFormalVersion(string privateCpVersion)
        {
            // Works on the text only: everything from the first flag onward is dropped, and a
            // string without the flag comes back unchanged, with no hex check.
            if (privateCpVersion.Contains(MinVerFlag))
            {
                return privateCpVersion.Split(MinVerFlag)[0];
            }

            return privateCpVersion;
        }

        private string Init(string cpVer, NumberStyles style)
        {
            cpVer = cpVer.Trim();

            //is private version
            if (cpVer.Contains(MinVerFlag))
            {
                // Only the first two parts are read, so anything after a second flag is ignored;
                // an empty suffix such as "7401-" makes byte.Parse throw.
                string[] verParts=cpVer.Split(MinVerFlag);

                // The formal part must fit in 16 bits: "7401" becomes 0x7401, and more than four
                // significant hex digits overflow ushort.Parse.
                byte[] tempVersion = BitConverter.GetBytes(ushort.Parse(verParts[0], style));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tempVersion);
                }

                // The high byte becomes the structure byte and the low byte the definition byte;
                // for string input _structVer[0] stays zero.
                StructVerMajorPart = tempVersion[0];
                DefVerMajorPart = tempVersion[1];

                // The suffix is parsed as hex in the range 0-FF, as Compare reads it.
                PrivateVer = byte.Parse(verParts[1], style);
            }
            else
            {
                byte[] tempVersion = BitConverter.GetBytes(ushort.Parse(cpVer, style));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tempVersion);
                }

                StructVerMajorPart = tempVersion[0];
                DefVerMajorPart = tempVersion[1];
            }

            return cpVer;
        }

        private void Init(byte[] binStructVer, byte[] binDefVer)
        {
            Array.Copy(binStructVer, _structVer,2);
            Array.Copy(binDefVer, _defVer, 2);
        }

        private byte StructVerMajorPart
        {
            get
            {
                return _structVer[1];
            }
            set
            {
                _structVer[1] = value;
            }
        }

        private byte DefVerMajorPart
        {
            get
            {
                return _defVer[1];
            }
            set
            {
                _defVer[1] = value;
            }
        }
        
        private byte PrivateVer
        {
            get
            {
                return _defVer[0];
            }
            set 
            {
                _defVer[0] = value;
            }
        }

        /// <summary>
        /// The formal part is parsed as a uint and the suffix as a ushort, so this path accepts
        /// wider values than an instance can hold.
        /// </summary>
        private static void ParseVerString(string hexVer, out uint version,out ushort privateVer)
        {
            string[] parts = hexVer.Split(MinVerFlag);
            version = uint.Parse(parts[0], NumberStyles.HexNumber);

            if (parts.Length > 1)
            {
                privateVer = ushort.Parse(parts[1], NumberStyles.HexNumber);
            }
            else
            {
                privateVer = 0;
            }
        }

        /// <summary>
        /// The result is a byte difference and only its sign matters; for example, structure bytes
        /// 0x74 and 0x73 give 1. _structVer[0] is not compared.
        /// </summary>
        private static int Compare(CPVersion cpVersion1, CPVersion cpVersion2)
        {
            //Compare major version
            if (cpVersion1.StructVerMajorPart == cpVersion2.StructVerMajorPart)
            {
                if (cpVersion1.DefVerMajorPart == cpVersion2.DefVerMajorPart)
                {
                    return cpVersion1.PrivateVer - cpVersion2.PrivateVer;
                }
                else
                {
                    return cpVersion1.DefVerMajorPart - cpVersion2.DefVerMajorPart;
                }
            }
            else
            {
                return cpVersion1.StructVerMajorPart - cpVersion2.StructVerMajorPart;
            }
        }
    }
}
