// Stand-in for the Outlook MAPI message reader program (MAPIMessageReader / TelderaMAPIMessageReader) that
// Teldera.Utility.OutlookAccessorHelper starts. No Outlook is here: it reads the Outlook message files (.msg,
// OLE compound files) it is given as "a.msg";"b.msg", saves their attachments to a temporary folder and
// answers on the pipe "outlookaccessor" in the form OutlookPipeListener reads:
//   MAIL<tab>file<tab>subject<tab>sender, then ATTACHMENT<tab>original name<tab>saved file for each attachment.
// Without files (a drop straight from Outlook) it answers with no mails. It always answers, since the
// caller waits for the reply.
namespace MAPIMessageReader
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;

    public static class Program
    {
        private const string PIPE_NAME = "outlookaccessor";

        public static int Main(string[] args)
        {
            var reply = new StringBuilder();
            foreach (string name in string.Join(" ", args).Split(';'))
            {
                string file = name.Trim().Trim('"');
                if (file.Length == 0)
                {
                    continue;
                }
                try
                {
                    reply.Append(ReadMessage(file));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Cannot read " + file + ": " + e.Message);
                }
            }
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out))
                {
                    pipe.Connect(10000);
                    byte[] data = Encoding.UTF8.GetBytes(reply.ToString());
                    pipe.Write(data, 0, data.Length);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Nobody listens on the pipe " + PIPE_NAME + ": " + e.Message);
                return 1;
            }
            return 0;
        }

        private static string ReadMessage(string file)
        {
            var message = new CompoundFile(File.ReadAllBytes(file));
            var text = new StringBuilder();
            text.Append("MAIL\t").Append(file).Append('\t')
                .Append(Clean(message.ReadString(message.Root, "0037"))).Append('\t')
                .Append(Clean(message.ReadString(message.Root, "0C1F") ?? message.ReadString(message.Root, "5D01") ?? message.ReadString(message.Root, "0065"))).Append('\n');

            string folder = null;
            foreach (var attachment in message.Children(message.Root))
            {
                if (!attachment.Name.StartsWith("__attach_version1.0_", StringComparison.Ordinal))
                {
                    continue;
                }
                byte[] data = message.ReadStream(attachment, "__substg1.0_37010102");
                if (data == null)
                {
                    continue; // an attached message or OLE object: not a file
                }
                string original = message.ReadString(attachment, "3707") ?? message.ReadString(attachment, "3704") ?? attachment.Name;
                folder = folder ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TelderaMail_" + Guid.NewGuid().ToString("N"))).FullName;
                string saved = Path.Combine(folder, Path.GetFileName(Clean(original)));
                File.WriteAllBytes(saved, data);
                text.Append("ATTACHMENT\t").Append(Clean(original)).Append('\t').Append(saved).Append('\n');
            }
            return text.ToString();
        }

        private static string Clean(string value)
        {
            return value == null ? string.Empty : value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').TrimEnd('\0');
        }
    }

    /// <summary>
    /// Reads the streams of an OLE compound file (version 3 or 4).
    /// </summary>
    internal class CompoundFile
    {
        private const uint END_OF_CHAIN = 0xFFFFFFFE;

        private readonly byte[] data;
        private readonly int sectorSize;
        private readonly uint miniCutoff;
        private readonly List<uint> fat = new List<uint>();
        private readonly List<uint> miniFat = new List<uint>();
        private readonly List<Entry> entries = new List<Entry>();
        private readonly byte[] miniStream;

        internal class Entry
        {
            public string Name;
            public int Type;
            public uint Left, Right, Child, Start;
            public long Size;
        }

        public CompoundFile(byte[] data)
        {
            this.data = data;
            if (BitConverter.ToUInt64(data, 0) != 0xE11AB1A1E011CFD0)
            {
                throw new InvalidDataException("not an Outlook message file");
            }
            sectorSize = 1 << BitConverter.ToUInt16(data, 0x1E);
            miniCutoff = BitConverter.ToUInt32(data, 0x38);

            var fatSectors = new List<uint>();
            for (int i = 0; i < 109; i++)
            {
                fatSectors.Add(BitConverter.ToUInt32(data, 0x4C + i * 4));
            }
            uint difat = BitConverter.ToUInt32(data, 0x44);
            for (uint n = BitConverter.ToUInt32(data, 0x48); n > 0 && difat <= 0xFFFFFFFA; n--)
            {
                int offset = Offset(difat);
                for (int i = 0; i < sectorSize / 4 - 1; i++)
                {
                    fatSectors.Add(BitConverter.ToUInt32(data, offset + i * 4));
                }
                difat = BitConverter.ToUInt32(data, offset + sectorSize - 4);
            }
            int fatCount = (int)BitConverter.ToUInt32(data, 0x2C);
            foreach (uint sector in fatSectors.GetRange(0, Math.Min(fatCount, fatSectors.Count)))
            {
                ReadUInts(Offset(sector), sectorSize, fat);
            }

            byte[] directory = ReadChain(BitConverter.ToUInt32(data, 0x30), -1);
            for (int offset = 0; offset + 128 <= directory.Length; offset += 128)
            {
                int nameLength = Math.Max(0, BitConverter.ToUInt16(directory, offset + 0x40) - 2);
                entries.Add(new Entry
                {
                    Name = Encoding.Unicode.GetString(directory, offset, Math.Min(nameLength, 64)),
                    Type = directory[offset + 0x42],
                    Left = BitConverter.ToUInt32(directory, offset + 0x44),
                    Right = BitConverter.ToUInt32(directory, offset + 0x48),
                    Child = BitConverter.ToUInt32(directory, offset + 0x4C),
                    Start = BitConverter.ToUInt32(directory, offset + 0x74),
                    Size = BitConverter.ToUInt32(directory, offset + 0x78)
                });
            }

            byte[] miniFatData = ReadChain(BitConverter.ToUInt32(data, 0x3C), -1);
            ReadUInts(0, miniFatData.Length, miniFat, miniFatData);
            miniStream = ReadChain(Root.Start, Root.Size);
        }

        public Entry Root
        {
            get { return entries[0]; }
        }

        /// <summary>
        /// The entries directly inside a storage.
        /// </summary>
        public IList<Entry> Children(Entry storage)
        {
            var result = new List<Entry>();
            var pending = new Stack<uint>();
            pending.Push(storage.Child);
            while (pending.Count > 0)
            {
                uint id = pending.Pop();
                if (id >= entries.Count)
                {
                    continue;
                }
                result.Add(entries[(int)id]);
                pending.Push(entries[(int)id].Left);
                pending.Push(entries[(int)id].Right);
            }
            return result;
        }

        public byte[] ReadStream(Entry storage, string name)
        {
            foreach (Entry entry in Children(storage))
            {
                if (entry.Type == 2 && string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Size < miniCutoff ? ReadMiniChain(entry.Start, entry.Size) : ReadChain(entry.Start, entry.Size);
                }
            }
            return null;
        }

        /// <summary>
        /// A string property (Unicode 001F or 8-bit 001E) of the storage, or null.
        /// </summary>
        public string ReadString(Entry storage, string propertyId)
        {
            byte[] value = ReadStream(storage, "__substg1.0_" + propertyId + "001F");
            if (value != null)
            {
                return Encoding.Unicode.GetString(value);
            }
            value = ReadStream(storage, "__substg1.0_" + propertyId + "001E");
            return value == null ? null : Encoding.Default.GetString(value);
        }

        private int Offset(uint sector)
        {
            return (int)((sector + 1) * sectorSize);
        }

        private void ReadUInts(int offset, int length, List<uint> target, byte[] source = null)
        {
            source = source ?? data;
            for (int i = 0; i + 4 <= length && offset + i + 4 <= source.Length; i += 4)
            {
                target.Add(BitConverter.ToUInt32(source, offset + i));
            }
        }

        private byte[] ReadChain(uint sector, long size)
        {
            var result = new MemoryStream();
            for (int guard = 0; sector <= 0xFFFFFFFA && (sector < fat.Count || guard == 0) && guard <= fat.Count; guard++)
            {
                int offset = Offset(sector);
                result.Write(data, offset, Math.Min(sectorSize, data.Length - offset));
                sector = sector < fat.Count ? fat[(int)sector] : END_OF_CHAIN;
            }
            return Trim(result, size);
        }

        private byte[] ReadMiniChain(uint sector, long size)
        {
            var result = new MemoryStream();
            for (int guard = 0; sector < miniFat.Count && guard <= miniFat.Count; guard++)
            {
                int offset = (int)sector * 64;
                result.Write(miniStream, offset, Math.Min(64, miniStream.Length - offset));
                sector = miniFat[(int)sector];
            }
            return Trim(result, size);
        }

        private static byte[] Trim(MemoryStream stream, long size)
        {
            byte[] bytes = stream.ToArray();
            if (size >= 0 && size < bytes.Length)
            {
                Array.Resize(ref bytes, (int)size);
            }
            return bytes;
        }
    }
}
