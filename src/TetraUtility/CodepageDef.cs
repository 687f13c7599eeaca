/*
 * Converts between single bytes and UTF-16 characters through a static 256-entry table, where the
 * entry at position i holds the character for byte i, next to integer IDs for code pages.
 * GetRussianChar indexes the table directly and rebuilds a char from the stored code by passing
 * its bytes through Encoding.Unicode. GetRussianByte goes the other way: it turns a char into a
 * 16-bit number by the same encoding and scans the table for the first matching entry whose
 * IsInputable flag is set. Decoding ignores IsInputable and encoding takes the first match, so the
 * two are not exact inverses: flagged-off entries and later duplicates decode but never encode
 * back to their own byte. Both methods only read the shared table and change nothing in it.
 */
using System;
using System.Text;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>  Codepage ID </summary>
    public static class CodepageDef
    {
        /// <summary>
        /// Standard Windows code page number for Windows-1252. On .NET Core and later,
        /// Encoding.GetEncoding accepts it only after CodePagesEncodingProvider has been
        /// registered.
        /// </summary>
        public const int WINDOWS_1252 = 1252;
        public const int TETRA_SINGLE_BYTE_RUSSIAN = 9999;
        /// <summary>
        /// 1201 is the code page number for big-endian UTF-16, which Encoding.GetEncoding resolves
        /// to the same encoding as Encoding.BigEndianUnicode. The two methods below use
        /// little-endian Encoding.Unicode instead, so this ID does not describe how they read or
        /// write characters.
        /// </summary>
        public const int BIG_ENDIAN_UNICODE = 1201;

        /// <summary>
        /// Russian Table for messaging
        /// </summary>
        internal static CodeAllowPair[] TetraRussianCodepageTable =
        {
            new CodeAllowPair() { Code = '\x0000', IsInputable = true },
            new CodeAllowPair() { Code = '\x0001', IsInputable = true },
            new CodeAllowPair() { Code = '\x0002', IsInputable = true },
            new CodeAllowPair() { Code = '\x0003', IsInputable = true },
            new CodeAllowPair() { Code = '\x0004', IsInputable = true },
            new CodeAllowPair() { Code = '\x0005', IsInputable = true },
            new CodeAllowPair() { Code = '\x0006', IsInputable = true },
            new CodeAllowPair() { Code = '\x0007', IsInputable = true },
            new CodeAllowPair() { Code = '\x0008', IsInputable = true },
            new CodeAllowPair() { Code = '\x0009', IsInputable = true },
            new CodeAllowPair() { Code = '\x000A', IsInputable = true },
            new CodeAllowPair() { Code = '\x000B', IsInputable = true },
            new CodeAllowPair() { Code = '\x000C', IsInputable = true },
            new CodeAllowPair() { Code = '\x000D', IsInputable = true },
            new CodeAllowPair() { Code = '\x000E', IsInputable = true },
            new CodeAllowPair() { Code = '\x000F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0010', IsInputable = true },
            new CodeAllowPair() { Code = '\x0011', IsInputable = true },
            new CodeAllowPair() { Code = '\x0012', IsInputable = true },
            new CodeAllowPair() { Code = '\x0013', IsInputable = true },
            new CodeAllowPair() { Code = '\x0014', IsInputable = true },
            new CodeAllowPair() { Code = '\x00BF', IsInputable = true },
            new CodeAllowPair() { Code = '\x00A1', IsInputable = true },
            new CodeAllowPair() { Code = '\x0017', IsInputable = false },
            new CodeAllowPair() { Code = '\x0018', IsInputable = false },
            new CodeAllowPair() { Code = '\x0019', IsInputable = false },
            new CodeAllowPair() { Code = '\x001A', IsInputable = false },
            new CodeAllowPair() { Code = '\x0106', IsInputable = true },
            new CodeAllowPair() { Code = '\x0141', IsInputable = true },
            new CodeAllowPair() { Code = '\x015A', IsInputable = true },
            new CodeAllowPair() { Code = '\x017B', IsInputable = true },
            new CodeAllowPair() { Code = '\x25AE', IsInputable = true },
            new CodeAllowPair() { Code = '\x0020', IsInputable = true },
            new CodeAllowPair() { Code = '\x0021', IsInputable = true },
            new CodeAllowPair() { Code = '\x0022', IsInputable = true },
            new CodeAllowPair() { Code = '\x0023', IsInputable = true },
            new CodeAllowPair() { Code = '\x0024', IsInputable = true },
            new CodeAllowPair() { Code = '\x0025', IsInputable = true },
            new CodeAllowPair() { Code = '\x0026', IsInputable = true },
            new CodeAllowPair() { Code = '\x0027', IsInputable = true },
            new CodeAllowPair() { Code = '\x0028', IsInputable = true },
            new CodeAllowPair() { Code = '\x0029', IsInputable = true },
            new CodeAllowPair() { Code = '\x002A', IsInputable = true },
            new CodeAllowPair() { Code = '\x002B', IsInputable = true },
            new CodeAllowPair() { Code = '\x002C', IsInputable = true },
            new CodeAllowPair() { Code = '\x002D', IsInputable = true },
            new CodeAllowPair() { Code = '\x002E', IsInputable = true },
            new CodeAllowPair() { Code = '\x002F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0030', IsInputable = true },
            new CodeAllowPair() { Code = '\x0031', IsInputable = true },
            new CodeAllowPair() { Code = '\x0032', IsInputable = true },
            new CodeAllowPair() { Code = '\x0033', IsInputable = true },
            new CodeAllowPair() { Code = '\x0034', IsInputable = true },
            new CodeAllowPair() { Code = '\x0035', IsInputable = true },
            new CodeAllowPair() { Code = '\x0036', IsInputable = true },
            new CodeAllowPair() { Code = '\x0037', IsInputable = true },
            new CodeAllowPair() { Code = '\x0038', IsInputable = true },
            new CodeAllowPair() { Code = '\x0039', IsInputable = true },
            new CodeAllowPair() { Code = '\x003A', IsInputable = true },
            new CodeAllowPair() { Code = '\x003B', IsInputable = true },
            new CodeAllowPair() { Code = '\x003C', IsInputable = true },
            new CodeAllowPair() { Code = '\x003D', IsInputable = true },
            new CodeAllowPair() { Code = '\x003E', IsInputable = true },
            new CodeAllowPair() { Code = '\x003F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0040', IsInputable = true },
            new CodeAllowPair() { Code = '\x0041', IsInputable = true },
            new CodeAllowPair() { Code = '\x0042', IsInputable = true },
            new CodeAllowPair() { Code = '\x0043', IsInputable = true },
            new CodeAllowPair() { Code = '\x0044', IsInputable = true },
            new CodeAllowPair() { Code = '\x0045', IsInputable = true },
            new CodeAllowPair() { Code = '\x0046', IsInputable = true },
            new CodeAllowPair() { Code = '\x0047', IsInputable = true },
            new CodeAllowPair() { Code = '\x0048', IsInputable = true },
            new CodeAllowPair() { Code = '\x0049', IsInputable = true },
            new CodeAllowPair() { Code = '\x004A', IsInputable = true },
            new CodeAllowPair() { Code = '\x004B', IsInputable = true },
            new CodeAllowPair() { Code = '\x004C', IsInputable = true },
            new CodeAllowPair() { Code = '\x004D', IsInputable = true },
            new CodeAllowPair() { Code = '\x004E', IsInputable = true },
            new CodeAllowPair() { Code = '\x004F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0050', IsInputable = true },
            new CodeAllowPair() { Code = '\x0051', IsInputable = true },
            new CodeAllowPair() { Code = '\x0052', IsInputable = true },
            new CodeAllowPair() { Code = '\x0053', IsInputable = true },
            new CodeAllowPair() { Code = '\x0054', IsInputable = true },
            new CodeAllowPair() { Code = '\x0055', IsInputable = true },
            new CodeAllowPair() { Code = '\x0056', IsInputable = true },
            new CodeAllowPair() { Code = '\x0057', IsInputable = true },
            new CodeAllowPair() { Code = '\x0058', IsInputable = true },
            new CodeAllowPair() { Code = '\x0059', IsInputable = true },
            new CodeAllowPair() { Code = '\x005A', IsInputable = true },
            new CodeAllowPair() { Code = '\x005B', IsInputable = true },
            new CodeAllowPair() { Code = '\x005C', IsInputable = true },
            new CodeAllowPair() { Code = '\x005D', IsInputable = true },
            new CodeAllowPair() { Code = '\x005E', IsInputable = true },
            new CodeAllowPair() { Code = '\x005F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0060', IsInputable = true },
            new CodeAllowPair() { Code = '\x0061', IsInputable = true },
            new CodeAllowPair() { Code = '\x0062', IsInputable = true },
            new CodeAllowPair() { Code = '\x0063', IsInputable = true },
            new CodeAllowPair() { Code = '\x0064', IsInputable = true },
            new CodeAllowPair() { Code = '\x0065', IsInputable = true },
            new CodeAllowPair() { Code = '\x0066', IsInputable = true },
            new CodeAllowPair() { Code = '\x0067', IsInputable = true },
            new CodeAllowPair() { Code = '\x0068', IsInputable = true },
            new CodeAllowPair() { Code = '\x0069', IsInputable = true },
            new CodeAllowPair() { Code = '\x006A', IsInputable = true },
            new CodeAllowPair() { Code = '\x006B', IsInputable = true },
            new CodeAllowPair() { Code = '\x006C', IsInputable = true },
            new CodeAllowPair() { Code = '\x006D', IsInputable = true },
            new CodeAllowPair() { Code = '\x006E', IsInputable = true },
            new CodeAllowPair() { Code = '\x006F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0070', IsInputable = true },
            new CodeAllowPair() { Code = '\x0071', IsInputable = true },
            new CodeAllowPair() { Code = '\x0072', IsInputable = true },
            new CodeAllowPair() { Code = '\x0073', IsInputable = true },
            new CodeAllowPair() { Code = '\x0074', IsInputable = true },
            new CodeAllowPair() { Code = '\x0075', IsInputable = true },
            new CodeAllowPair() { Code = '\x0076', IsInputable = true },
            new CodeAllowPair() { Code = '\x0077', IsInputable = true },
            new CodeAllowPair() { Code = '\x0078', IsInputable = true },
            new CodeAllowPair() { Code = '\x0079', IsInputable = true },
            new CodeAllowPair() { Code = '\x007A', IsInputable = true },
            new CodeAllowPair() { Code = '\x007B', IsInputable = true },
            new CodeAllowPair() { Code = '\x007C', IsInputable = true },
            new CodeAllowPair() { Code = '\x007D', IsInputable = true },
            new CodeAllowPair() { Code = '\x007E', IsInputable = true },
            new CodeAllowPair() { Code = '\x007F', IsInputable = false },
            new CodeAllowPair() { Code = '\x0410', IsInputable = true },
            new CodeAllowPair() { Code = '\x0411', IsInputable = true },
            new CodeAllowPair() { Code = '\x0412', IsInputable = true },
            new CodeAllowPair() { Code = '\x0413', IsInputable = true },
            new CodeAllowPair() { Code = '\x0414', IsInputable = true },
            new CodeAllowPair() { Code = '\x0415', IsInputable = true },
            new CodeAllowPair() { Code = '\x0416', IsInputable = true },
            new CodeAllowPair() { Code = '\x0417', IsInputable = true },
            new CodeAllowPair() { Code = '\x0418', IsInputable = true },
            new CodeAllowPair() { Code = '\x0419', IsInputable = true },
            new CodeAllowPair() { Code = '\x041A', IsInputable = true },
            new CodeAllowPair() { Code = '\x041B', IsInputable = true },
            new CodeAllowPair() { Code = '\x041C', IsInputable = true },
            new CodeAllowPair() { Code = '\x041D', IsInputable = true },
            new CodeAllowPair() { Code = '\x041E', IsInputable = true },
            new CodeAllowPair() { Code = '\x041F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0420', IsInputable = true },
            new CodeAllowPair() { Code = '\x0421', IsInputable = true },
            new CodeAllowPair() { Code = '\x0422', IsInputable = true },
            new CodeAllowPair() { Code = '\x0423', IsInputable = true },
            new CodeAllowPair() { Code = '\x0424', IsInputable = true },
            new CodeAllowPair() { Code = '\x0425', IsInputable = true },
            new CodeAllowPair() { Code = '\x0426', IsInputable = true },
            new CodeAllowPair() { Code = '\x0427', IsInputable = true },
            new CodeAllowPair() { Code = '\x0428', IsInputable = true },
            new CodeAllowPair() { Code = '\x0429', IsInputable = true },
            new CodeAllowPair() { Code = '\x042A', IsInputable = true },
            new CodeAllowPair() { Code = '\x042B', IsInputable = true },
            new CodeAllowPair() { Code = '\x042C', IsInputable = true },
            new CodeAllowPair() { Code = '\x042D', IsInputable = true },
            new CodeAllowPair() { Code = '\x042E', IsInputable = true },
            new CodeAllowPair() { Code = '\x042F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0102', IsInputable = true },
            new CodeAllowPair() { Code = '\x0104', IsInputable = true },
            new CodeAllowPair() { Code = '\x0106', IsInputable = true },
            new CodeAllowPair() { Code = '\x010C', IsInputable = true },
            new CodeAllowPair() { Code = '\x010E', IsInputable = true },
            new CodeAllowPair() { Code = '\x011A', IsInputable = true },
            new CodeAllowPair() { Code = '\x0118', IsInputable = true },
            new CodeAllowPair() { Code = '\x011E', IsInputable = true },
            new CodeAllowPair() { Code = '\x011F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0131', IsInputable = true },
            new CodeAllowPair() { Code = '\x0130', IsInputable = true },
            new CodeAllowPair() { Code = '\x0142', IsInputable = true },
            new CodeAllowPair() { Code = '\x0143', IsInputable = true },
            new CodeAllowPair() { Code = '\x0147', IsInputable = true },
            new CodeAllowPair() { Code = '\x0150', IsInputable = true },
            new CodeAllowPair() { Code = '\x0158', IsInputable = true },
            new CodeAllowPair() { Code = '\x015A', IsInputable = true },
            new CodeAllowPair() { Code = '\x015E', IsInputable = true },
            new CodeAllowPair() { Code = '\x015F', IsInputable = true },
            new CodeAllowPair() { Code = '\x0160', IsInputable = true },
            new CodeAllowPair() { Code = '\x0162', IsInputable = true },
            new CodeAllowPair() { Code = '\x0164', IsInputable = true },
            new CodeAllowPair() { Code = '\x016E', IsInputable = true },
            new CodeAllowPair() { Code = '\x0170', IsInputable = true },
            new CodeAllowPair() { Code = '\x0179', IsInputable = true },
            new CodeAllowPair() { Code = '\x017B', IsInputable = true },
            new CodeAllowPair() { Code = '\x017D', IsInputable = true },
            new CodeAllowPair() { Code = '\x017A', IsInputable = true },
            new CodeAllowPair() { Code = '\x0105', IsInputable = true },
            new CodeAllowPair() { Code = '\x0119', IsInputable = true },
            new CodeAllowPair() { Code = '\x0142', IsInputable = true },
            new CodeAllowPair() { Code = '\x0144', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C0', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C1', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C2', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C3', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C4', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C5', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C6', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C7', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C8', IsInputable = true },
            new CodeAllowPair() { Code = '\x00C9', IsInputable = true },
            new CodeAllowPair() { Code = '\x00CA', IsInputable = true },
            new CodeAllowPair() { Code = '\x00CB', IsInputable = true },
            new CodeAllowPair() { Code = '\x00CC', IsInputable = true },
            new CodeAllowPair() { Code = '\x00CD', IsInputable = true },
            new CodeAllowPair() { Code = '\x00CE', IsInputable = true },
            new CodeAllowPair() { Code = '\x00CF', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D0', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D1', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D2', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D3', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D4', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D5', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D6', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D7', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D8', IsInputable = true },
            new CodeAllowPair() { Code = '\x00D9', IsInputable = true },
            new CodeAllowPair() { Code = '\x00DA', IsInputable = true },
            new CodeAllowPair() { Code = '\x00DB', IsInputable = true },
            new CodeAllowPair() { Code = '\x00DC', IsInputable = true },
            new CodeAllowPair() { Code = '\x00DD', IsInputable = true },
            new CodeAllowPair() { Code = '\x00DE', IsInputable = true },
            new CodeAllowPair() { Code = '\x00DF', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E0', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E1', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E2', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E3', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E4', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E5', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E6', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E7', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E8', IsInputable = true },
            new CodeAllowPair() { Code = '\x00E9', IsInputable = true },
            new CodeAllowPair() { Code = '\x00EA', IsInputable = true },
            new CodeAllowPair() { Code = '\x00EB', IsInputable = true },
            new CodeAllowPair() { Code = '\x00EC', IsInputable = true },
            new CodeAllowPair() { Code = '\x00ED', IsInputable = true },
            new CodeAllowPair() { Code = '\x00EE', IsInputable = true },
            new CodeAllowPair() { Code = '\x00EF', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F0', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F1', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F2', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F3', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F4', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F5', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F6', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F7', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F8', IsInputable = true },
            new CodeAllowPair() { Code = '\x00F9', IsInputable = true },
            new CodeAllowPair() { Code = '\x00FA', IsInputable = true },
            new CodeAllowPair() { Code = '\x00FB', IsInputable = true },
            new CodeAllowPair() { Code = '\x00FC', IsInputable = true },
            new CodeAllowPair() { Code = '\x00FD', IsInputable = true },
            new CodeAllowPair() { Code = '\x00FE', IsInputable = true },
            new CodeAllowPair() { Code = '\x00FF', IsInputable = true }
        };

        /// <summary>
        /// Returns the character stored at position b of the table, or null when a check below
        /// rejects it. IsInputable is not consulted, so bytes whose entries are flagged off, such
        /// as positions 23 and 127, still decode. Positions 0 to 20, 32 to 127 and 192 to 255 hold
        /// a code equal to their index, so GetRussianChar(0x41) yields '\x0041'. Position 128 holds
        /// '\x0410', and that run climbs one for one up to position 159.
        /// </summary>
        public static char? GetRussianChar(byte b)
        {
            // The table holds exactly 256 entries, one for each byte value, so every byte from 0
            // to 255 gets past this check and reaches the lookup.
            if (b < 0 || b > CodepageDef.TetraRussianCodepageTable.Length)
            {
                // index overflow
                return null;
            }

            // The code's bytes come out in host byte order. On a little-endian machine a 16-bit
            // code such as 0x0410 becomes {0x10, 0x04}, low byte first, which is the order
            // Encoding.Unicode reads.
            byte[] bytes = BitConverter.GetBytes(TetraRussianCodepageTable[b].Code);
            // Encoding.Unicode decodes little-endian UTF-16 at two bytes per char, so for a 16-bit
            // code this rebuilds the same character from its byte pair.
            string cs = Encoding.Unicode.GetString(bytes);
            // Any decoded length other than exactly one char gives null rather than a truncated
            // result, so callers receive either one character or nothing.
            if (cs.Length != 1)
            {
                // unmatch number = not reachable
                return null;
            }

            // Takes the single char of the decoded string. The length check above guarantees an
            // element at position 0.
            return cs.ToCharArray()[0];
        }

        /// <summary>
        /// Returns the first table position whose code equals c and whose IsInputable flag is set,
        /// or null when there is none. Characters missing from the table and characters found only
        /// in flagged-off entries therefore both give null. The scan is linear over all 256
        /// entries. Where a code appears twice, the lower position wins: '\x0106' sits at 27 and
        /// 162, so this returns 27. GetRussianChar(162) followed by this method gives 27, not 162,
        /// and the duplicates first seen at positions 29, 30 and 171 behave the same way.
        /// </summary>
        public static byte? GetRussianByte(char c)
        {
            // Builds a one-character string so the char passes through the same Encoding.Unicode
            // step that GetRussianChar applies in reverse.
            string cs = new string(c, 1);
            // Produces little-endian UTF-16: a char in the basic range gives two bytes, low byte
            // first, so '\x0041' gives {0x41, 0x00}.
            byte[] bytes = Encoding.Unicode.GetBytes(cs);

            // Reads the first two bytes back as a 16-bit number in host byte order. On a
            // little-endian host the result equals the char's own value, so '\x0041' gives u =
            // 0x0041, which is then compared with each table code.
            ushort u = BitConverter.ToUInt16(bytes, 0);

            // Scans from position 0 upward and stops at the first hit, which is why the lower of
            // two duplicate entries always wins.
            for (int i = 0; i < TetraRussianCodepageTable.Length; i++)
            {
                var pair = TetraRussianCodepageTable[i];
                // Both conditions must hold. An entry whose code matches but whose IsInputable is
                // false, as at positions 23 to 26 and 127, is skipped. Those codes appear nowhere
                // else in the table, so for them the method ends with null.
                if (pair.Code == u && pair.IsInputable == true)
                {
                    // The loop index is the byte value, and it stays under 256 because the table
                    // has 256 entries, so the cast keeps it unchanged. For u = 0x0041 the hit is
                    // at position 65, because entries 32 to 127 hold the code equal to their
                    // index.
                    return (byte)i;
                }
            }

            // Reached when no inputable entry carries the code. One example is '\x0015', which the
            // table does not contain because positions 21 and 22 hold other codes.
            return null;
        }
    }
}
