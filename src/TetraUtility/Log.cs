/*
 * Writes raw communication buffers to a dedicated log as hex dumps and tags each one with an SBEP
 * command name, found by matching the buffer against a schema read from an embedded resource.
 * SbepParser's static constructor parses that resource once into SbepSchemItem entries. Each entry
 * is a run of contiguous sections, and each section is either fixed bytes or a reserved length.
 * The entries are sorted so those with the most fixed bytes are tried first. TransportLogger.Write
 * checks the Enable option, asks SbepParser for a name, then formats the requested slice 16 bytes
 * per line with a printable-character column. The enable, truncate and filter options are fetched
 * from the options database again on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.TetraUtility
{
    internal static class SbepParser
    {
        /// <summary>
        /// Filled only by the static constructor and sorted by Rank, highest first; GetSbepName
        /// locks it while scanning.
        /// </summary>
        private static List<SbepSchemItem> SbepSchemaList;

        static SbepParser()
        {
            SbepSchemaList = new List<SbepSchemItem>();
            try
            {
                // If the resource is absent the stream is null, so the StreamReader constructor
                // throws and the catch below leaves the list empty.
                using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TetraUtility.Log.SbepCmdSchema.dat")))
                {
                    string name = @"Unkown SBEP Command";
                    // Lines that come before the first header are collected too and are stored
                    // under the default name.
                    List<string> itemList = new List<string>();
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if(string.IsNullOrEmpty(line.Trim()))
                        {
                            continue;
                        }
                        // A header line such as "[SBEP]:Name" closes the item being collected and
                        // starts a new one; only the text between the first and second colon
                        // becomes the name, and a header without a name keeps the default.
                        if (line.StartsWith(@"[SBEP]", StringComparison.Ordinal))
                        {
                            // A header followed by no schema lines adds nothing, so its name is
                            // lost.
                            if (itemList.Count > 0)
                            {
                                SbepSchemaList.Add(new SbepSchemItem(name, itemList.ToArray()));
                                itemList.Clear();
                            }

                            string[] section = line.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                            name = @"Unkown SBEP Command";
                            if (section.Length > 1)
                            {
                                name = section[1].Trim();
                            }
                        }
                        else
                        {
                            itemList.Add(line);
                        }
                    }
                    
                    if (itemList.Count > 0)
                    {
                        SbepSchemaList.Add(new SbepSchemItem(name, itemList.ToArray()));
                        itemList.Clear();
                    }

                    // Descending Rank means a buffer that fits several schemas gets the name of
                    // the one that pins down the most bytes.
                    SbepSchemaList.Sort(new SchemItemComparer());
                }
            }
            catch (Exception exception)
            {
                // Clearing discards any partly built schema, so every later lookup returns an
                // empty name.
                LogManager.GetLogger("").Error(exception, "SbepParser error");
                SbepSchemaList.Clear();
            }
        }

        /// <summary>
        /// Returns the name of the first entry in rank order that matches the whole buffer starting
        /// at index 0, or String.Empty when nothing matches.
        /// </summary>
        public static string GetSbepName(byte[] buffer)
        {
            lock (SbepSchemaList)
            {
                foreach (SbepSchemItem item in SbepSchemaList)
                {
                    if (item.IsMatch(buffer))
                    {
                        return item.Name;
                    }
                }
            }

            return String.Empty;
        }
    }

    internal class SbepSchemItem
    {
        public SbepSchemItem(string name, string[] items)
        {
            Name = name;
            Items = items;
            
            Init();
        }

        public string Name { get; private set; }

        /// <summary>
        /// Sections are laid end to end, so the last section's end is the schema's total length.
        /// The buffer must be at least that long, and extra trailing bytes are ignored. Reserved
        /// sections (Data null) accept any content, so only fixed bytes are compared.
        /// </summary>
        public bool IsMatch(byte[] buffer)
        {
            if (buffer == null || schemaSectionList.Count == 0)
            {
                return false;
            }

            SchemaSection lastSection = schemaSectionList[schemaSectionList.Count - 1];
            if (buffer.Length < lastSection.Offset + lastSection.Len)
            {
                return false;
            }
            
            foreach (SchemaSection section in schemaSectionList)
            {
                if (section.Data != null)
                {
                    for (int i = 0; i < section.Len; i++)
                    {
                        if (section.Data[i] != buffer[section.Offset + i])
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private string[] Items { get; set; }

        private List<SchemaSection> schemaSectionList = new List<SchemaSection>();

        private class SchemaSection
        {
            public string Desc { get; set; }

            public int Offset { get; set; }

            /// <summary>
            /// Length of section
            /// </summary>
            public int Len { get; set; }

            /// <summary>
            /// If null, the len is reserved length, or else the data should be same int data
            /// </summary>
            public byte[] Data { get; set; }
        }

        /// <summary>
        /// Counts only fixed bytes: "Cmd: 01 A0" followed by "Pad: (3)" scores 2, because reserved
        /// lengths add nothing.
        /// </summary>
        public int Rank
        {
            get
            {
                int score = 0;
                foreach (SchemaSection section in schemaSectionList)
                {
                    if (section.Data != null)
                    {
                        score += section.Len;
                    }
                }

                return score;
            }
        }

        private void Init()
        {
            if (Items == null)
            {
                return;
            }

            // Each section starts where the previous one ended; the first starts at 0.
            int offset = 0;
            foreach (string item in Items)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                SchemaSection section = new SchemaSection() {Offset = offset};
                
                // Each schema line has the form "description: value".
                string[] desValue = item.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                if (desValue.Length < 2)
                {
                    // A line without a value stops parsing of this item, but the sections already
                    // built are kept.
                    return;
                }

                section.Desc = desValue[0].Trim();
                string value = desValue[1].Trim();
                // A value such as "(3)" reserves 3 bytes of any content at the current offset.
                Match match = Regex.Match(value, @"\(\s*(?<data>\d+)\s*\)");
                if (match.Success)
                {
                    section.Len = Convert.ToInt32(match.Groups["data"].Value);

                    offset = offset + section.Len;
                    schemaSectionList.Add(section);
                }
                else
                {
                    // Otherwise each two-character pair becomes one fixed byte: "01 A0" gives Len
                    // 2 and Data {0x01, 0xA0}.
                    MatchCollection matches = Regex.Matches(value, @"[\d|(a-f)]{2}", RegexOptions.IgnoreCase);
                    section.Len = matches.Count;
                    section.Data = new byte[matches.Count];
                    for (int i = 0; i < matches.Count; i++)
                    {
                        section.Data[i] = Convert.ToByte(matches[i].Value, 16);
                    }

                    offset = offset + section.Len;
                    schemaSectionList.Add(section);
                }
            }
        }
    }

    internal class SchemItemComparer : IComparer<SbepSchemItem>
    {
        public int Compare(SbepSchemItem x, SbepSchemItem y)
        {
            // The arguments are reversed so that a higher Rank sorts first.
            return y.Rank - x.Rank;
        }
    }

    public static class TransportLogger
    {
        #region Const Define
        private const string OPTIONS_COM_LOG_SECTION = "Com_Raw_Data_Log";
        private const string OPTIONS_COM_LOG_FILTER = "Filter";
        private const string OPTIONS_COM_LOG_ENABLE = "Enable";
        private const string OPTIONS_COM_LOG_TRUNCATE = "Truncate";
        /// <summary>
        /// Bytes shown on each dump line.
        /// </summary>
        private const int MaxLineLen = 16;

        #endregion

        /// <summary>
        /// With truncation on, the dump stops after 64 / 16 = 4 full lines.
        /// </summary>
        private const int TruncateThreshold = 64;

        private static ILog MyLogger
        {
            get
            {
                return LogManager.GetLogger("Com_Raw_Data_Logger");
            }
        }

        /// <summary>
        /// The SBEP name is matched against the whole buffer, while the dump covers only
        /// offset..offset+len, which the caller must keep inside the buffer.
        /// </summary>
        public static void Write(string logFileSuffix, byte[] buffer, int offset, int len, string format, params object[] message)
        {
            if (!Enable)
            {
                return;
            }
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(FilterHeader + string.Format(format, message));
            string sbepName = SbepParser.GetSbepName(buffer);
            if (!string.IsNullOrEmpty(sbepName))
            {
                builder.AppendLine(string.Format("SBEP DESC: [{0}]", sbepName));
            }
            builder.Append(FormatBuffer(buffer, offset, len));

            MyLogger.UserOperationEx(logFileSuffix, builder.ToString());
        }

        /// <summary>
        /// Unlike Write, this and the overloads below log whether or not the Enable option is set.
        /// </summary>
        public static void WriteInfo(string logFileSuffix, string format, params object[] message)
        {
            MyLogger.UserOperationEx(logFileSuffix, format, message);
        }

        public static void WriteInfo(string logFileSuffix, string log)
        {
            MyLogger.UserOperationEx(logFileSuffix, log);
        }

        public static void Error(Exception e, string logFileSuffix, string format, params object[] message)
        {
            MyLogger.ErrorEx(e, logFileSuffix, format, message);
        }

        private static string FormatBuffer(byte[] buffer, int offset, int len)
        {
            if (buffer == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            StringBuilder bufferDescBuilder = null;
            // Full 16-byte lines come first. For len 40 that is two lines covering bytes 0 to 31,
            // and the remaining 8 bytes are written after the loop.
            for (int i = 0; i < len / MaxLineLen; i++)
            {
                // After the "..." lines the loop stops, but the partial last line below is still
                // written. For len 100 that is 4 full lines, the dots, then bytes 96 to 99.
                if (TruncateData && i == TruncateThreshold / MaxLineLen)
                {
                    builder.AppendLine(FilterHeader + @"...");
                    builder.AppendLine(FilterHeader + @"...");
                    builder.AppendLine(FilterHeader + @"...");
                    break;
                }

                builder.Append(FilterHeader);
                // The 10 spaces separate the hex column from the character column.
                bufferDescBuilder = new StringBuilder(new string(' ', 10));
                for (int j = 0; j < MaxLineLen; j++)
                {
                    byte b = buffer[offset + i*MaxLineLen + j];
                    builder.AppendFormat(@"{0:X2} ", b);
                    bufferDescBuilder.Append(Convert2Char(b));
                }

                builder.Append(bufferDescBuilder);
                builder.AppendLine();
            }

            int modValue = len%MaxLineLen;
            builder.Append(FilterHeader);
            // Each missing byte would have taken 3 characters ("XX "), so for 8 leftover bytes the
            // gap is 10 + 8 * 3 = 34 spaces and the character column stays aligned. When len is a
            // multiple of 16 this still writes a line holding only the header and padding.
            bufferDescBuilder = new StringBuilder(new string(' ', 10 + (MaxLineLen - modValue) * 3));
            for (int i = 0; i < modValue; i++)
            {
                byte b = buffer[offset + len / MaxLineLen * MaxLineLen + i];
                builder.AppendFormat(@"{0:X2} ", b);
                bufferDescBuilder.Append(Convert2Char(b));
            }

            builder.Append(bufferDescBuilder);
            builder.AppendLine();

            return builder.ToString();
        }

        private static char Convert2Char(byte b)
        {
            // Bytes 32 to 127 are shown as characters; all other bytes are shown as '.'.
            if (b < 32 || b > 127)
            {
                return '.';
            }
            
            return Convert.ToChar(b);
        }

        /// <summary>
        /// The trimmed Filter option is used as a prefix on every dump line so the lines can be
        /// picked out; it is empty when the option is unset.
        /// </summary>
        private static string FilterHeader
        {
            get
            {
                if (Filter != null)
                {
                    return Filter.Trim();
                }

                return string.Empty;
            }
        }

        private static bool Enable
        {
            get
            {
                string enable = OptionsDatabaseSingleton.Instance.GetValue(OPTIONS_COM_LOG_SECTION, OPTIONS_COM_LOG_ENABLE);
                if (string.IsNullOrEmpty(enable))
                {
                    return false;
                }

                // Any value other than "true" or "false" (case-insensitive) means disabled.
                bool isEnabled;
                return bool.TryParse(enable, out isEnabled) && isEnabled;
            }
        }

        /// <summary>
        /// Truncation is on only when the option parses as true; a missing or unparsable value
        /// leaves it off.
        /// </summary>
        private static bool TruncateData
        {
            get
            {
                string enable = OptionsDatabaseSingleton.Instance.GetValue(OPTIONS_COM_LOG_SECTION, OPTIONS_COM_LOG_TRUNCATE);
                if (string.IsNullOrEmpty(enable))
                {
                    return false;
                }

                bool isTruncated;
                return bool.TryParse(enable, out isTruncated) && isTruncated;
            }
        }

        private static string Filter
        {
            get
            {
                return OptionsDatabaseSingleton.Instance.GetValue(OPTIONS_COM_LOG_SECTION, OPTIONS_COM_LOG_FILTER);
            }
        }
        
    }
}
