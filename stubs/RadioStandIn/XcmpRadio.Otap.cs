// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's over-the-air codeplug side: a codeplug component read that names its items
    /// (by partitions, types or type-ID pairs) makes the component file 1_instance_1.cmp under
    /// /otap from the ISH items the radio holds, with the items or their types' change counters;
    /// the delta codeplug file written to 2_2_1.cmp is applied to the items when a session is
    /// deployed. A type's change counter is the CRC-32 of its items, so it moves whenever they
    /// change.
    /// </summary>
    public partial class XcmpRadio
    {
        private const string OtapFolder = "/otap";
        private const string DeltaFile = "0:/2_2_1.cmp";
        private const ushort DeployAction = 0x0020;
        private const byte ListTypes = 0x01, ListTypeIds = 0x03, ListPartitions = 0x04;
        private const byte ListStarts = 0x40, ListContinues = 0x80;

        // The list of a component read sent in several requests, gathered until its last one
        private MemoryStream componentList = new MemoryStream();

        /// <summary>
        /// The items of the delta codeplug last deployed, as partition:type:ID in hex.
        /// </summary>
        public List<string> LastDelta { get; private set; } = new List<string>();

        /// <summary>
        /// Answers a component read of the codeplug that carries a list; null for one without,
        /// which asks for the component file itself.
        /// </summary>
        private byte[] ReadCodeplugComponent(Frame request, ushort instance)
        {
            byte level = request.Byte(), listType = request.Byte();
            byte[] list = request.Bytes(request.Word());
            if (list.Length == 0 && componentList.Length == 0)
            {
                return null;
            }
            componentList.Write(list, 0, list.Length);
            byte mode = (byte)(listType & 0xC0);
            if (mode == ListStarts || mode == ListContinues)
            {
                return Reply(request.Opcode, Success, Fields((ushort)0));
            }
            byte[] whole = componentList.ToArray();
            componentList = new MemoryStream();

            var named = new HashSet<uint>();
            int entryLength = (listType & 0x3F) == ListTypeIds ? 4 : 2;
            for (int at = 0; at + entryLength <= whole.Length; at += entryLength)
            {
                named.Add(entryLength == 4 ? ((uint)Word(whole, at) << 16) | Word(whole, at + 2) : Word(whole, at));
            }
            Func<Tuple<byte, ushort, ushort>, bool> isNamed;
            switch (listType & 0x3F)
            {
                case ListTypes:
                    isNamed = key => named.Contains(key.Item2);
                    break;
                case ListTypeIds:
                    isNamed = key => named.Contains(((uint)key.Item2 << 16) | key.Item3);
                    break;
                case ListPartitions:
                    isNamed = key => named.Contains(key.Item1);
                    break;
                default:
                    return Reply(request.Opcode, UnrecognizedValue);
            }

            var selected = items.Where(item => isNamed(item.Key)).ToList();
            IEnumerable<KeyValuePair<Tuple<byte, ushort, ushort>, byte[]>> entries;
            if (level == ComponentFile.CodeplugData)
            {
                entries = selected;
            }
            else if (level == ComponentFile.TypeCounters)
            {
                entries = selected.GroupBy(item => Tuple.Create(item.Key.Item1, item.Key.Item2)).Select(type =>
                    new KeyValuePair<Tuple<byte, ushort, ushort>, byte[]>(Tuple.Create(type.Key.Item1, type.Key.Item2, (ushort)0),
                        BitConverter.GetBytes(ComponentFile.Crc32(type.SelectMany(item => Fields(item.Key.Item3).Concat(item.Value)).ToArray()))));
            }
            else
            {
                return Reply(request.Opcode, UnrecognizedValue);
            }
            files["0:" + OtapFolder + "/1_" + instance + "_1.cmp"] = ComponentFile.Write(level, entries);
            return Reply(request.Opcode, Success, Fields((ushort)1), Encoding.UTF8.GetBytes(OtapFolder));
        }

        /// <summary>
        /// Puts the items of a delta codeplug file written for the session into the codeplug; false
        /// when the file is no codeplug file.
        /// </summary>
        private bool DeployDelta()
        {
            byte[] delta;
            if (!files.TryGetValue(DeltaFile, out delta))
            {
                return true;
            }
            files.Remove(DeltaFile);
            var written = ComponentFile.ReadItems(delta);
            if (written == null)
            {
                return false;
            }
            written.ForEach(item => items[item.Key] = item.Value);
            LastDelta = written.Select(item => string.Format("{0:X2}:{1:X4}:{2:X4}", item.Key.Item1, item.Key.Item2, item.Key.Item3)).ToList();
            return true;
        }
    }
}
