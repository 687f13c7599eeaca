/*
 * Single-byte Encoding registered as code page 9999: each char maps to one byte and back through
 * CodepageDef's lookups, so every count method returns its input count. A character without a
 * mapping is written as the byte for '?', and a byte without a mapping decodes to '?'.
 */
using System.Text;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// TETRA Russian Encoding
    /// </summary>
	internal class TetraRussianEncoding : Encoding
	{
		#region IEncoding Members

		public override int CodePage
		{
			get
			{
				return 9999;
			}
		}

		public override int GetByteCount(char[] chars, int index, int count)
		{
			return count;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			for (int i = 0; i < charCount; i++)
			{
                byte? sdsCode = CodepageDef.GetRussianByte(chars[i + charIndex]);

                if (!sdsCode.HasValue)
                {
                    // Relies on CodepageDef mapping '?' itself; otherwise Value below throws
                    // InvalidOperationException.
                    sdsCode = CodepageDef.GetRussianByte(this.FallbackCharacter);
                }

                // The caller's array must have room for charCount bytes from byteIndex; Encoding's
                // own helpers size it through GetByteCount.
                bytes[byteIndex + i] = sdsCode.Value;
			}

			return charCount;
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return count;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			for (int i = 0; i < byteCount; i++)
			{
                char? sdsChar = CodepageDef.GetRussianChar(bytes[i + byteIndex]);

                if (!sdsChar.HasValue)
                {
                    sdsChar = FallbackCharacter;
                }

                chars[charIndex + i] = sdsChar.Value;
			}

			return byteCount;
		}

		public override int GetMaxByteCount(int charCount)
		{
			return charCount;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return byteCount;
		}

		#endregion

		#region Interface

		char FallbackCharacter
		{
			get
			{
				return '?';
			}
		}

        #endregion
    }
}
