/*
 * Builds small PDB files byte by byte, writes them to temporary files and checks the exact lines
 * PDBFile.Read leaves in DebugLog, or the InvalidDataException message it throws. Pdb lays out a
 * whole MSF 7.00 container around given stream contents, Data packs values little-endian, and
 * Patch overwrites one 32-bit value to provoke a refusal. Dump and Refusal go through a temporary
 * file that is deleted afterwards. Run swaps Console.Out to capture Program.Main's lines and exit
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PDB.Tests
{
    public class PDBFileTests
    {
        [Fact]
        public void StartPrintsTheDumpOrWhyTheFileIsRefused()
        {
            // Pdb(new byte[0]) is the smallest container: one empty stream in six sectors.
            string pdb = Save(Pdb(new byte[0]));
            string text = Save(Encoding.ASCII.GetBytes("not a PDB file\n"));
            try
            {
                (int code, string[] output) = Run(pdb);
                Assert.Equal(0, code);
                Assert.Equal("Header:", output[0]);
                Assert.Contains("  Sector Size:             0x200/512 bytes", output);

                (code, output) = Run(text);
                Assert.Equal(1, code);
                // Main prints DebugLog before the error, so a refusal at the signature leaves the
                // message as the only line.
                Assert.Equal(new[] { "Unexpected file header." }, output);

                (code, output) = Run();
                Assert.Equal(1, code);
                Assert.StartsWith("Usage:", Assert.Single(output));
            }
            finally
            {
                File.Delete(pdb);
                File.Delete(text);
            }
        }

        [Fact]
        public void ContainerListsTablesStreamsAndUnusedSectors()
        {
            List<string> lines = Dump(Sample());

            // Sample fills 13 sectors: header, two allocation tables, stream sectors 3 to 9, the
            // stream table in 10, the root in 11 and a free sector in 12; 13 × 512 = 6,656.
            Assert.Contains("  Sector Count:            13 (6,656 bytes, file is 6,656 bytes, 0 difference)", lines);
            Assert.Contains("  Root Sector:             11", lines);
            Assert.Contains("  0x00000000 (sector 0): USED", lines);
            Assert.Contains("  0x00001800 (sector 12): free", lines);
            Assert.Contains("Root Sector at 0x00001600 (sector 11):", lines);
            // The table holds the count, nine lengths and seven sector numbers: 17 ints × 4 = 68
            // bytes.
            Assert.Contains("  Stream Table: Stream -1 'Stream Table' (0x44/68 bytes, sectors 10)", lines);
            Assert.Contains("  Used space:     0x44/68 bytes (0 difference from header)", lines);
            // Stream 3 has length -1: it is left out, and stream 4 keeps its index.
            Assert.Contains("  Stream 2 'Data Stream 2' (0xC8/200 bytes, sectors 5)", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("  Stream 3 "));
            Assert.Contains("  Stream 4 'Data Stream 4' (0x28/40 bytes, sectors 6)", lines);
            Assert.Contains("  Stream 8 'Data Stream 8' (0x0/0 bytes)", lines);
            // Stream 0's sector is allocated, but the reader skips that stream.
            int unused = lines.IndexOf("Unused Sectors:");
            Assert.Equal("  0x00000600 (sector 3):", lines[unused + 1]);
            Assert.StartsWith("Stream 1 ", lines[unused + 2]);

            // Stream 2's sector entry, the last in the stream table in sector 5, takes stream 1's sector 3.
            Assert.Equal("Sector 3 ('Data Stream 2') is already used for 'Data Stream 1'.", Refusal(Patch(Pdb(new byte[0], new byte[1], new byte[1]), 5 * 512 + 20, 3)));
            // Offset 32 follows the 32-byte signature and holds the sector size; 3072 bytes is the
            // six-sector container.
            Assert.Equal("Invalid sector size '0' for a file of 3072 bytes.", Refusal(Patch(Pdb(new byte[0]), 32, 0)));

            // 513 sectors end one past the second interval's start, before its table copies.
            byte[] file = Patch(Pdb(new byte[0]), 40, 513);
            // Offset 40 holds the sector count, raised from 6 to 513; the file grows to match, and
            // sectors 5 to 512 get their free bits in the table at sector 1 (byte 512 + sector /
            // 8, bit sector % 8).
            Array.Resize(ref file, 513 * 512);
            for (int sector = 5; sector < 513; sector++)
                file[512 + sector / 8] |= (byte)(1 << (sector % 8));
            // 512 × 512 = 0x40000.
            Assert.Contains("  0x00040000 (sector 512): free", Dump(file));
        }

        [Fact]
        public void BuildInfoNamesTheStreams()
        {
            List<string> lines = Dump(Sample());

            Assert.Contains("Stream 1 'Build Info' (0x77/119 bytes, sectors 4):", lines);
            Assert.Contains("  Used space:  0x77/119 bytes (0 difference from stream table)", lines);
            Assert.Contains("  Build Unk1:  0x5F3759DF/1597463007", lines);
            Assert.Contains("  Build Index: 3", lines);
            // UUID bytes 0 to 15 are read as an int, two shorts and eight bytes, so the first
            // three groups appear byte-reversed.
            Assert.Contains("  Build UUID:  {03020100-0504-0706-0809-0A0B0C0D0E0F}", lines);
            int names = lines.IndexOf("    Unk7:           0x0/0");
            // The names follow Unk7 in stream-number order.
            Assert.Equal(new[] { "    Stream 4 '/names'", "    Stream 5 '/src/headerblock'", "    Stream 6 '/src/files/a.c'" }, lines.Skip(names + 1).Take(3));
            Assert.Contains("Stream 6 '/src/files/a.c' (0x94/148 bytes, sectors 8):", lines);
        }

        [Fact]
        public void TypeStreamShowsItsHeaderAndCutsTheDumpAt0x80()
        {
            List<string> lines = Dump(Sample());

            Assert.Contains("  Extra data size???: 0x90/144 bytes (0 difference from stream table)", lines);
            Assert.Contains("  Unk5a:              Stream 4 '/names'", lines);
            Assert.Contains("  Unk5b:              <3>", lines);
            int dump = lines.IndexOf("  Unk13:              <0>");
            // The dump starts at 0x38, just past the 56-byte header; eight 16-byte lines reach
            // 0x00A8, and the 0x10 bytes left become <more...>.
            Assert.Equal("  0x0038  54 54 54 54  54 54 54 54  54 54 54 54  54 54 54 54  TTTTTTTTTTTTTTTT", lines[dump + 1]);
            Assert.StartsWith("  0x00A8  ", lines[dump + 8]);
            Assert.Equal("  <more...>", lines[dump + 9]);
        }

        [Fact]
        public void TypeStreamDumpEndsWithTheStream()
        {
            // 20 bytes after the 56-byte header: one full line at 0x38 and four bytes at 0x48.
            byte[] typeStream = Data(0x0131CA0B, 56, 0x1000, 0x1000, 20, (short)-1, (short)-1, 4, 0, 0, 0, 0, 0, 0, 0, Repeat('A', 20));
            List<string> lines = Dump(Pdb(new byte[0], typeStream));

            // The short line keeps full width: three missing 11-character groups with their
            // 2-space gaps make 39 spaces, 2 more precede the text column, and the text is padded
            // to 16 characters.
            Assert.Equal("  0x0048  41 41 41 41" + new string(' ', 41) + "AAAA" + new string(' ', 12), lines.Last());
        }

        [Fact]
        public void NamesAreListedByIndexAndByOffset()
        {
            List<string> lines = Dump(Sample());

            int names = lines.IndexOf("  Names:");
            // Names are listed by index, then each with its offset in the buffer
            // "\0a.c\0C:\src\0": a.c at 1, C:\src at 5.
            Assert.Equal(new[] { "               0: a.c", "               1: C:\\src", "  Names By Offset:", "               1: a.c", "               5: C:\\src" }, lines.Skip(names + 1).Take(5));

            // Sector 6 holds '/names', whose first four bytes are its signature.
            Assert.Equal("Invalid stream type '0x12345678' for Stream 4 '/names' (0x28/40 bytes, sectors 6).", Refusal(Patch(Sample(), 6 * 512, 0x12345678)));
        }

        [Fact]
        public void HeaderBlockShowsItsItemsByNameThenTheWholeStream()
        {
            List<string> lines = Dump(Sample());

            Assert.Contains("  Item Count:     1 items (0 difference from stream table '/src/files/*')", lines);
            Assert.Contains("    Unk1:           a.c", lines);
            Assert.Contains("    Unk6:           C:\\src", lines);
            Assert.Contains("    Unk7:           <99>", lines);
            int dump = lines.IndexOf("    Unk11:          0x0/0");
            // 1B E2 30 01 and 7C are the signature 0x0130E21B and the size 124, little-endian.
            Assert.StartsWith("  0x0000  1B E2 30 01  7C 00 00 00  ", lines[dump + 1]);
            // 124 bytes are seven full lines and 12 bytes at 0x70, three groups.
            Assert.StartsWith("  0x0070  00 00 00 00  00 00 00 00  00 00 00 00     ", lines[dump + 8]);
            Assert.StartsWith("Stream 6 ", lines[dump + 9]);

            // Sector 7 holds '/src/headerblock'; offset 4 is its size field, 124.
            Assert.StartsWith("Stream size '123' does not match stream length '124' for Stream 5 '/src/headerblock'", Refusal(Patch(Sample(), 7 * 512 + 4, 123)));
        }

        [Fact]
        public void OtherStreamsAreDumpedInHex()
        {
            List<string> lines = Dump(Sample());

            // The '/src/files/' stream is dumped whole.
            int file = lines.IndexOf("Stream 6 '/src/files/a.c' (0x94/148 bytes, sectors 8):");
            // 0x3F5162F8 is stored as F8 62 51 3F; zero bytes show as dots.
            Assert.Equal("  0x0000  F8 62 51 3F  00 00 00 00  00 00 00 00  00 00 00 00  øbQ?............", lines[file + 1]);
            Assert.StartsWith("  0x0090  00 00 00 00 ", lines[file + 10]);
            // 148 bytes take ten lines, 0x00 to 0x90.
            Assert.StartsWith("Stream 7 ", lines[file + 11]);
            // Any other stream is cut at 0x80 bytes.
            Assert.Equal("  0x0070  78 78 78 78  78 78 78 78  78 78 78 78  78 78 78 78  xxxxxxxxxxxxxxxx", lines[file + 19]);
            // Stream 7's header at file + 11 and its lines at file + 12 to file + 19 cover 0x80 of
            // its 0x90 bytes.
            Assert.Equal("  <more...>", lines[file + 20]);
            Assert.Equal(new[] { "Stream 8 'Data Stream 8' (0x0/0 bytes):", "  <empty>" }, lines.Skip(file + 21));
        }

        // Streams 0 to 8: the old stream table, build info, a type stream, an absent stream,
        // '/names', '/src/headerblock', '/src/files/a.c', another stream and an empty one.
        static byte[] Sample()
        {
            // Version, Unk1, index 3, a 16-byte UUID, the 39-byte name buffer with its length,
            // then twelve ints ending in the offset/stream pairs (0, 4), (7, 5), (24, 6) and a
            // trailing 0 shown as Unk7; 28 + 39 + 48 = 119 = 0x77.
            byte[] buildInfo = Data(0x01312E94, 0x5F3759DF, 3, Enumerable.Range(0, 16).Select(b => (byte)b).ToArray(),
                39, "/names\0/src/headerblock\0/src/files/a.c\0", 3, 4, 1, 7, 0, 0, 4, 7, 5, 24, 6, 0);
            // A 56-byte header (five ints, two shorts, eight ints) whose size field 0x90 equals
            // the bytes after it: 56 + 0x90 = 200 = 0xC8.
            byte[] typeStream = Data(0x0131CA0B, 56, 0x1000, 0x1003, 0x90, (short)4, (short)3, 4, 0, 0, 0, 0, 0, 0, 0, Repeat('T', 0x90));
            // Signature, 1, buffer length 12, the buffer, count 2, offsets 1 and 5, then 2; 40
            // bytes in all.
            byte[] names = Data(0xEFFEEFFE, 1, 12, "\0a.c\0C:\\src\0", 2, 1, 5, 2);
            // 64 bytes of header, then the item count 1; the item's values start at the second 1:
            // offsets 1 and 5 in '/names' name a.c and C:\src, and 99 lies past the 12-byte
            // buffer, printing as <99>.
            byte[] headerBlock = Data(0x130E21B, 124, new byte[14 * 4], 1, 0, 0, 0, 1, 0, 0, 0, 0, 5, 99, 1, 0, 0, 0);
            return Pdb(Data("old"), buildInfo, typeStream, null, names, headerBlock, Data(0x3F5162F8, new byte[0x90]), Repeat('x', 0x90), new byte[0]);
        }

        // An MSF 7.00 file with 512-byte sectors: the header in sector 0, the allocation tables in
        // sectors 1 and 2, the streams' sectors, the stream table, the root sector and one free
        // sector. A null stream has length -1.
        static byte[] Pdb(params byte[][] streams)
        {
            // Slot 0 gets the header once the sector count is known.
            List<byte[]> sectors = new List<byte[]> { null, new byte[512], new byte[512] };
            List<object> table = new List<object> { streams.Length };
            // The table is the count, each stream's length (-1 for null), then sector numbers; a
            // 0-byte stream gets no sector.
            table.AddRange(streams.Select(s => (object)(s == null ? -1 : s.Length)));
            foreach (byte[] stream in streams.Where(s => s != null))
            {
                // Longer streams span consecutive sectors in 512-byte chunks; a short last chunk
                // is zero-padded when the file is assembled.
                for (int at = 0; at < stream.Length; at += 512)
                {
                    table.Add(sectors.Count);
                    sectors.Add(stream.Skip(at).Take(512).ToArray());
                }
            }
            byte[] tableData = Data(table.ToArray());
            sectors.Add(tableData);
            // The root sector holds the table's sector number, which is sectors.Count - 1 right
            // after the table is added.
            sectors.Add(Data(sectors.Count - 1));
            sectors.Add(new byte[0]);
            // With 13 sectors, as in Sample, the root is 11 and the free bit set below is bit 4 of
            // byte 1 in both tables, for sector 12.
            int count = sectors.Count;
            // After the signature: sector size 512, a 1, the sector count, the table's byte
            // length, a 0 and the root index count - 2.
            sectors[0] = Data("Microsoft C/C++ MSF 7.00\r\n\u001ADS\0\0\0", 512, 1, count, tableData.Length, 0, count - 2);
            // A set bit marks a free sector.
            sectors[1][(count - 1) / 8] = sectors[2][(count - 1) / 8] = (byte)(1 << ((count - 1) % 8));

            byte[] file = new byte[count * 512];
            for (int i = 0; i < count; i++)
            {
                sectors[i].CopyTo(file, i * 512);
            }
            return file;
        }

        static byte[] Data(params object[] parts)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(data);
            foreach (object part in parts)
            {
                // Ints, uints and shorts go out as 4 or 2 little-endian bytes; hex literals above
                // int.MaxValue such as 0xEFFEEFFE are uint. Strings become raw ASCII with no
                // length prefix, so terminators are written as \0; any other part must be a byte
                // array.
                if (part is int number)
                    writer.Write(number);
                else if (part is uint word)
                    writer.Write(word);
                else if (part is short half)
                    writer.Write(half);
                else if (part is string text)
                    writer.Write(Encoding.ASCII.GetBytes(text));
                else
                    writer.Write((byte[])part);
            }
            return data.ToArray();
        }

        static byte[] Repeat(char c, int count)
        {
            return Enumerable.Repeat((byte)c, count).ToArray();
        }

        static byte[] Patch(byte[] file, int offset, int value)
        {
            // Writes in place and returns the same array, so a call can wrap Pdb or Sample.
            BitConverter.GetBytes(value).CopyTo(file, offset);
            return file;
        }

        static string Save(byte[] file)
        {
            // GetTempFileName creates an empty file that WriteAllBytes overwrites; callers delete
            // it.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            return path;
        }

        static List<string> Dump(byte[] file)
        {
            string path = Save(file);
            try
            {
                PDBFile pdbFile = new PDBFile(path);
                pdbFile.Read();
                return pdbFile.DebugLog.ToList();
            }
            finally
            {
                // Runs even when Read throws, so refusals leave no file behind.
                File.Delete(path);
            }
        }

        static string Refusal(byte[] file)
        {
            // Throws<T> requires exactly InvalidDataException, not a derived type.
            return Assert.Throws<InvalidDataException>(() => Dump(file)).Message;
        }

        static (int, string[]) Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Main writes through Console.Out, so swapping it captures every line; the finally
            // restores it even if Main throws.
            Console.SetOut(output);
            try
            {
                int code = Program.Main(args);
                // Every line ends in NewLine, so Split yields an empty last element that SkipLast
                // drops.
                return (code, output.ToString().Split(Environment.NewLine).SkipLast(1).ToArray());
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
