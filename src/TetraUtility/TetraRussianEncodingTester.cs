/*
 * Test harness for code page 9999. BuildMap writes every entry of
 * CodepageDef.TetraRussianCodepageTable to __codepage_9999.txt in BinDir and keeps the inputable
 * codes in map. Run then sends each 16-bit code from 0x0000 to 0xFFFE through an encode and a
 * decode with that encoding.
 */
using System;

namespace Pritatro.Common.Communication.TetraUtility
{
	/// <summary>
	/// Round-trips every 16-bit code through the TETRA Russian encoding.
	/// </summary>
	public class TetraRussianEncodingTester
	{
		#region Members
		System.Collections.Generic.Dictionary<UInt16, CodeAllowPair> map = new System.Collections.Generic.Dictionary<ushort, CodeAllowPair>();
		#endregion

		public void Run()
		{
			this.BuildMap();

			System.Text.Encoding encoding = CodepageUtil.GetEncoding(9999);
			int total = UInt16.MaxValue;

			for (UInt16 i = 0; i < total; i++)
			{
				DoTest(encoding, i, map.ContainsKey(i));
			}
		}

		void DoTest(System.Text.Encoding encoding, UInt16 i, bool isValid)
		{
			// BitConverter uses the machine's byte order, little-endian on common hardware, and
			// Encoding.Unicode reads that as UTF-16LE, giving the single char with code i.
			// Surrogate codes 0xD800-0xDFFF decode to U+FFFD instead.
			string inputString = System.Text.Encoding.Unicode.GetString(System.BitConverter.GetBytes(i));
			byte[] buffer = encoding.GetBytes(inputString);
			string unicodeString = encoding.GetString(buffer);
			byte[] outBuffer = System.Text.Encoding.Unicode.GetBytes(unicodeString);

			return;
		}

		void BuildMap()
		{
			lock (this.map)
			{
				// The file is written only while map is empty, so a second Run reuses the map
				// without rewriting the file.
				if (this.map.Count > 0)
				{
					return;
				}

				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(FileSystem.BinDir, "__codepage_9999.txt")))
				{
					foreach (Pritatro.Common.Communication.TetraUtility.CodeAllowPair pair in Pritatro.Common.Communication.TetraUtility.CodepageDef.TetraRussianCodepageTable)
					{
						sw.WriteLine(string.Format("Code:[0x{0:X4}], Char[{1}]", pair.Code, System.Text.Encoding.Unicode.GetString(System.BitConverter.GetBytes(pair.Code))));

						// When a code appears more than once, the first inputable entry is kept.
						if (pair.IsInputable && !this.map.ContainsKey(pair.Code))
						{
							this.map[pair.Code] = pair;
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// All allowed char code for sending SDS
    /// </summary>
    class CodeAllowPair
    {
        public UInt16 Code { get; set; }
        public bool IsInputable { get; set; }
    }
}
