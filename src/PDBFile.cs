/*
 * Parses a debug-symbol container laid out in fixed-size sectors and writes a readable dump of it,
 * line by line, into DebugLog. Read(Stream) runs the steps in order: the header sets the sector
 * size and count, and the allocation bitmap marks the free sectors. The root sector then lists the
 * sectors of the stream table, and the stream table gives each stream's length and sector list.
 * Each stream's sectors are copied into a MemoryStream and decoded by a switch on its name or on
 * its first four bytes. A shared per-sector ownership list makes any sector that is claimed twice,
 * or lies outside the file, raise InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace PDB
{
    /*
     * Reference:
     * https://code.google.com/p/pdbparser/ 
     * http://llvm.org/docs/PDB/index.html
     * 
     * A poor man's facsimile file system. Sort of.
     * Also see: "PDB Format" in llvm.
     * 
     * - Basics: Layout of a FAT 16 file system.
     * 
     * ## "Header"
     * 
     * Loaded from the first byte of the file.
     * 
     * ## "Sectors"
     * 
     * Each sector is SectorSize bytes in size.
     * 
     * ## "Allocation Table Sector(s)"
     * 
     * The contents of the allocation tables are read for all sectors and read into a memory block. Each sector is represented by one bit. If the bit is set to 0, the sector is allocated. If the bit is set to 1, the sector is unallocated.
     * 
     * Allocation tables are duplicated between sectors 1 and 2.
     * 
     * ## "Stream Table"
     * 
     * - Stream Table (accessed via SectorIndices (plural))
     *   - Stream Index Count
     *   - Stream Lengths[]
     *   - Arrays of indexes to the SectorIndices[] map (currently unknown).
     *     - First array index list length == Index Count
     *     - *Second array index list length == Stream size (?) == sum(length(first[i]))
     * 
     * ## Remainder streams
     * 
     * - "Description Stream" in llvm
     *   - Unknown 32-bit value (probably a version or flags; set to 20 00 00 01 in all samples)
     *   - (unnamed)
     *     - "Named Streams List" in llvm
     *     - 32-bit size of the remainder of this stream.
     *   - (unnamed)
     *     - "Named Streams" in llvm
     *     - 32-bit stream index refering to a named stream.
     *   - (unnamed)
     *     - Unknown 32-bit value; set to zero in all samples.
     *     - Unknown 32-bit value (named "Length" in llvm); set to 160 in all samples, has no illustrated purpose
     *   - Identifier for file type? 128-bit GUID with {0002E516-0000-0000-C000-000000000046} aka {000516}. In all samples.
     *   - Everything after this in not covered by llvm; llvm's documentation was not perfectly in sync, on the version of MSVC/etc versions that are interesting for debug symbols.
     *   - 32-bit stream index
     *   - Arrays of 32-bit stream indexes.
     */

    public class PDBFile
    {
        public readonly string FileName;

        // Populated by reading the file.
        public IEnumerable<string> DebugLog { get { return debugLog; } }
        /// <summary>
        /// Backing list for DebugLog. Nothing clears it, so calling Read() a second time appends a
        /// second dump after the first.
        /// </summary>
        List<string> debugLog = new List<string>();

        // Construct with a path to open.
        public PDBFile(string fileName)
        {
            // Only stores the path. Nothing is opened or checked until Read() is called.
            FileName = fileName;
        }

        // Reads the file into DebugLog.
        public void Read()
        {
            // Open from the file name and create a stream reader
            using (BufferedStream pdbStream = new BufferedStream(new FileStream(FileName, FileMode.Open, FileAccess.Read)))
            {
                // Read from the stream
                Read(pdbStream);
            }
        }

        /// <summary>
        /// Splitting on '\n' turns a multi-line string into several DebugLog entries; a trailing
        /// newline adds an empty final entry.
        /// </summary>
        void LogDebugLine(string text)
        {
            debugLog.AddRange(text.Split('\n'));
        }

        /// <summary>
        /// Formats before splitting, so argument values that contain newlines also become separate
        /// entries.
        /// </summary>
        void LogDebugLine(string format, params object[] args)
        {
            debugLog.AddRange(string.Format(format, args).Split('\n'));
        }

        /// <summary>
        /// Dumps everything from the reader's current position up to streamLength, with no extra
        /// cap.
        /// </summary>
        void LogDebugData(string indent, BinaryReader reader, int streamLength)
        {
            LogDebugData(indent, reader, streamLength, streamLength);
        }

        /// <summary>
        /// Writes a hex dump of at most maxLength bytes, starting at the reader's current position
        /// and stopping at streamLength. The streamLength limit matters because the backing
        /// MemoryStream holds whole sectors, so it is usually longer than the stream itself.
        /// </summary>
        void LogDebugData(string indent, BinaryReader reader, int streamLength, int maxLength)
        {
            // Example: the default case rewinds to 0, and with streamLength 300 and maxLength
            // 0x80, readLength is min(128, 300) = 128, which gives 8 rows. If the position is
            // already past streamLength the value is negative and no rows are written.
            long readLength = Math.Min(maxLength, streamLength - reader.BaseStream.Position);
            // Steps by 16 bytes, and the last row takes only what is left. For example, 20 bytes
            // give one 16-byte row and one 4-byte row.
            for (int i = 0; i < readLength; i += 16)
            {
                // Offset -
                long offsetAt = reader.BaseStream.Position;
                // Contents -
                byte[] readBytes = reader.ReadBytes((int)Math.Min(16, readLength - i));
                // Each byte becomes two hex digits, with an extra space after every fourth byte. A
                // full row is therefore 12×2 + 4×3 characters plus 15 joining spaces, which is 51
                // and explains the padding to 51. In the text column, bytes below 0x20 print as
                // '.' and the others are cast to char unchanged.
                string forHex = string.Join(" ", readBytes.Select((b, i2) => b.ToString("X2") + (i2 % 4 == 3 ? " " : "")));
                // String -
                string forString = string.Join<char>("", readBytes.Select(b => b < 0x20 ? '.' : (char)b));
                // Output
                LogDebugLine("{0}0x{1:X4}  {2,-51} {3,-16}", indent, offsetAt, forHex, forString);
            }
            // In the example above, the position ends at 128, which is below 300, so '<more...>'
            // shows that the dump was cut short.
            if (reader.BaseStream.Position < streamLength)
            {
                LogDebugLine("{0}<more...>", indent);
            }
        }

        /// <summary>
        /// The order of steps matters. Sector 0 and every free sector are claimed before any
        /// stream's sectors. So a stream whose sector list points at the header or at a free sector
        /// fails in MarkSectorUsed instead of being accepted.
        /// </summary>
        void Read(Stream pdbStream)
        {
            // Read the file as a PDB
            using (BinaryReader pdbReader = new BinaryReader(pdbStream, Encoding.ASCII))
            {
                // Read the header
                PDBHeader header = ReadPDBHeader(pdbReader);

                // Ownership table (a list of sectors with who wants it)
                List<string> sectorsUsed = new List<string>(new string[header.SectorCount]);

                // Dump header information in PDB fields
                {
                    LogDebugLine("Header:");
                    LogDebugLine("  Sector Size:             0x{0:X}/{0} bytes", header.SectorSize);
                    LogDebugLine("  Allocation Table Sector: {0:N0}", header.AllocationTableSector);
                    // The last figure is the size implied by the header minus the real file
                    // length. With SectorSize 4096, SectorCount 3 and a 10,000-byte file, it is
                    // 12,288 − 10,000 = 2,288.
                    LogDebugLine("  Sector Count:            {0:N0} ({1:N0} bytes, file is {2:N0} bytes, {3:N0} difference)", header.SectorCount, header.SectorSize * header.SectorCount, pdbReader.BaseStream.Length, (header.SectorSize * header.SectorCount) - pdbReader.BaseStream.Length);
                    LogDebugLine("  Stream Table Size:       0x{0:X}/{0} bytes", header.StreamTableSize);
                    LogDebugLine("  Unk5:                    {0:N0}", header.Unk5);
                    LogDebugLine("  Root Sector:             {0:N0}", header.RootSector);
                    LogDebugLine("  Unk7:                    {0:N0}", header.Unk7);
                    LogDebugLine("  Unk8:                    {0:N0}", header.Unk8);
                }

                // Sector 0 holds the header. Claiming it here makes any later structure that lists
                // sector 0 throw.
                MarkSectorUsed(sectorsUsed, 0, "Header");

                // Read the allocation tables
                IList<bool> sectorsAllocated = ReadPDBAllocationTable(pdbReader, sectorsUsed, header);

                // Dump allocation table
                {
                    LogDebugLine("Allocation Table (using table {0}):", header.AllocationTableSector);
                    // Prints one line per bit read by ReadPDBAllocationTable; true prints as USED.
                    for (int sector = 0; sector < header.SectorCount; sector++)
                    {
                        LogDebugLine("  {0}: {1}", FormatSector(sector, header), sectorsAllocated[sector] ? "USED" : "free");
                    }
                    // Free sectors are claimed under 'Free sector' before the root sector and the
                    // streams are read, which turns a reference to a free sector into an
                    // InvalidDataException.
                    foreach (int sector in sectorsAllocated.Select((s, i) => i).Where(i => !sectorsAllocated[i]))
                    {
                        MarkSectorUsed(sectorsUsed, sector, "Free sector");
                    }
                }

                // Read the root sector
                PDBStream streamTableStream = ReadPDBRootSector(pdbReader, sectorsUsed, header);
                LogDebugLine("Root Sector at {0}:", FormatSector(header.RootSector, header));
                LogDebugLine("  Stream Table: {0}", FormatPDBStream(streamTableStream));

                // Read the actual stream table
                PDBStreams streamTable = ReadPDBStreamTable(streamTableStream, pdbReader, sectorsUsed, header);
                LogDebugLine(FormatPDBStream(streamTableStream));
                // TotalTableSize is the number of bytes ReadPDBStreamTable consumed. A non-zero
                // difference means the header's StreamTableSize and the table's own counts
                // disagree.
                LogDebugLine("  Used space:     0x{0:X}/{0} bytes ({1} difference from header)", streamTable.TotalTableSize, streamTable.TotalTableSize - header.StreamTableSize);
                LogDebugLine("  1st Table Size: {0:N0} items", streamTable.FirstTableSize);
                LogDebugLine("  2st Table Size: {0:N0} items", streamTable.SecondTableSize);
                foreach (PDBStream stream in streamTable.Streams)
                {
                    LogDebugLine("  {0}", FormatPDBStream(stream));
                }
                // Sectors still null here were not claimed as header, allocation table, root,
                // stream table, free sector or listed stream. The sectors of the first existing
                // stream, which ReadPDBStreamTable drops, also appear here unless they are free.
                if (sectorsUsed.Any(s => s == null))
                {
                    LogDebugLine("Unused Sectors:");
                    foreach (int sector in sectorsUsed.Select((s, i) => i).Where(i => sectorsUsed[i] == null))
                    {
                        LogDebugLine("  {0}:", FormatSector(sector, header));
                    }
                }

                // Replaced when the '/names' stream is decoded, and read by the '/src/headerblock'
                // case. If '/src/headerblock' comes earlier in stream order, its lookups find
                // nothing and print raw offsets.
                IDictionary<int, string> fileNamesByOffset = new Dictionary<int, string>();

                // Dump the remainder of the streams
                foreach (PDBStream stream in streamTable.Streams)
                {
                    LogDebugLine("{0}:", FormatPDBStream(stream));
                    // A zero-length stream has no sectors, so not even the four-byte type value
                    // can be read.
                    if (stream.Length == 0)
                    {
                        LogDebugLine("  <empty>");
                        continue;
                    }
                    // GetStream builds a new MemoryStream from the stream's sectors in listed
                    // order. Its length is a whole number of sectors, so it can run past
                    // stream.Length.
                    using (BinaryReader reader = new BinaryReader(stream.GetStream(this, pdbStream, header)))
                    {
                        // The first four bytes are read little-endian. For example, bytes 94 2E 31
                        // 01 give 0x01312E94, which X8 prints as '01312E94'.
                        uint streamType = reader.ReadUInt32();
                        // Only names set by the build-info case start with '/', so a renamed
                        // stream is matched by name. Streams still named 'Data Stream n', or
                        // renamed 'Build Info', are matched by the hex text of their first value.
                        string streamName = (stream.Name.StartsWith("/") ? stream.Name : streamType.ToString("X8"));
                        switch (streamName)
                        {
                            case "01312E94":
                                {
                                    // The type value is already consumed, so the build-info fields
                                    // start at byte 4 of the stream.
                                    PDBStreamBuildInfo buildInfo = ReadBuildInfoStream(reader);
                                    stream.Name = "Build Info";
                                    LogDebugLine("{0}:", FormatPDBStream(stream));
                                    // Used space is the position after the last parsed field. The
                                    // difference from stream.Length is negative when bytes are
                                    // left unread.
                                    LogDebugLine("  Used space:  0x{0:X}/{0} bytes ({1} difference from stream table)", reader.BaseStream.Position, reader.BaseStream.Position - stream.Length);
                                    LogDebugLine("  Build Unk1:  0x{0:X}/{0}", buildInfo.Unk1);
                                    LogDebugLine("  Build Index: {0:N0}", buildInfo.BuildIndex);
                                    // The first three UUID groups list their bytes reversed
                                    // (3,2,1,0, then 5,4, then 7,6) and the last two in stored
                                    // order. This matches the usual text form of a GUID stored
                                    // little-endian.
                                    LogDebugLine("  Build UUID:  {{{3}{2}{1}{0}-{5}{4}-{7}{6}-{8}{9}-{10}{11}{12}{13}{14}{15}}}", buildInfo.BuildUUID.Select(b => b.ToString("X2")).ToArray());
                                    LogDebugLine("  Stream Name Table:");
                                    LogDebugLine("    Name Data Size: 0x{0:X}/{0} bytes", buildInfo.Table.NameDataSize);
                                    LogDebugLine("    Name Count:     {0} items", buildInfo.Table.NameCount);
                                    LogDebugLine("    Unk3:           0x{0:X}/{0}", buildInfo.Table.Unk3);
                                    LogDebugLine("    Unk5 Count:     {0} items", buildInfo.Table.Unk5Count);
                                    LogDebugLine("    Unk5:           {0}", string.Join(" ", buildInfo.Table.Unk5.Select(i => string.Format("0x{0:X}/{0}", i))));
                                    LogDebugLine("    Unk6:           0x{0:X}/{0}", buildInfo.Table.Unk6);
                                    LogDebugLine("    Unk7:           0x{0:X}/{0}", buildInfo.Table.Unk7);
                                    // Streams are renamed in place, and the list holds the same
                                    // objects the outer loop iterates. Streams visited after this
                                    // one therefore reach the switch under their new '/...' names,
                                    // which is how the '/names' and '/src/...' cases can match.
                                    foreach (PDBStreamBuildInfoTableEntry entry in buildInfo.Table.Names.OrderBy(e => e.Stream))
                                    {
                                        // First throws InvalidOperationException when no listed
                                        // stream has that Index. That covers an index whose length
                                        // entry was −1 and the first existing stream, which
                                        // ReadPDBStreamTable removed.
                                        PDBStream namedStream = streamTable.Streams.First(s => s.Index == entry.Stream);
                                        namedStream.Name = entry.Name;
                                        LogDebugLine("    {0}", FormatPDBStreamShort(namedStream));
                                    }
                                }
                                break;

                            case "0131CA0B":
                                {
                                    // ReadUnkStream2 reads 52 bytes after the 4-byte type, so the
                                    // reader ends at 56.
                                    PDBUnkStream2 unk2 = ReadUnkStream2(reader);
                                    LogDebugLine("  Used space:         0x{0:X}/{0} bytes ({1} difference from stream table)", reader.BaseStream.Position, reader.BaseStream.Position - stream.Length);
                                    LogDebugLine("  Unk1:               0x{0:X}/{0}", unk2.Unk1);
                                    LogDebugLine("  Unk2:               0x{0:X}/{0}", unk2.Unk2);
                                    LogDebugLine("  Unk3:               0x{0:X}/{0}", unk2.Unk3);
                                    // Unk4 is compared with the bytes after the 56 consumed so
                                    // far. For example, a 200-byte stream with Unk4 = 144 gives
                                    // 144 + 56 − 200 = 0.
                                    LogDebugLine("  Extra data size???: 0x{0:X}/{0} bytes ({1} difference from stream table)", unk2.Unk4, unk2.Unk4 + 56 - stream.Length);
                                    // FormatPDBStreamIndex turns the value into the stream with
                                    // that Index, or '<n>' when no such stream is listed.
                                    LogDebugLine("  Unk5a:              {0}", FormatPDBStreamIndex(streamTable, unk2.Unk5a));
                                    LogDebugLine("  Unk5b:              {0}", FormatPDBStreamIndex(streamTable, unk2.Unk5b));
                                    LogDebugLine("  Unk6:               {0}", FormatPDBStreamIndex(streamTable, unk2.Unk6));
                                    LogDebugLine("  Unk7:               0x{0:X}/{0}", unk2.Unk7);
                                    LogDebugLine("  Unk8:               0x{0:X}/{0}", unk2.Unk8);
                                    LogDebugLine("  Unk9:               0x{0:X}/{0}", unk2.Unk9);
                                    LogDebugLine("  Unk10:              0x{0:X}/{0}", unk2.Unk10);
                                    LogDebugLine("  Unk11:              0x{0:X}/{0}", unk2.Unk11);
                                    LogDebugLine("  Unk12:              0x{0:X}/{0}", unk2.Unk12);
                                    LogDebugLine("  Unk13:              {0}", FormatPDBStreamIndex(streamTable, unk2.Unk13));

                                    // The position is not reset, so this dumps up to 0x80 bytes
                                    // following the 56 already parsed.
                                    LogDebugData("  ", reader, stream.Length, 0x80);
                                }
                                break;

                            case "/names":
                                // A stream named '/names' must start with this exact value. Any
                                // other value stops the whole read with InvalidDataException.
                                if (streamType != 0xEFFEEFFE)
                                    throw new InvalidDataException(string.Format("Invalid stream type '0x{0:X8}' for {1}.", streamType, FormatPDBStream(stream)));

                                {
                                    PDBNamesStream names = ReadNamesStream(reader);
                                    // Replaces the empty dictionary. If several streams carried
                                    // this name, the one decoded last is used.
                                    fileNamesByOffset = names.NamesByOffset;

                                    LogDebugLine("  Used space:     0x{0:X}/{0} bytes ({1} difference from stream table)", reader.BaseStream.Position, reader.BaseStream.Position - stream.Length);
                                    LogDebugLine("  Unk1:           0x{0:X}/{0}", names.Unk1);
                                    LogDebugLine("  Name Data Size: 0x{0:X}/{0}", names.NameDataSize);
                                    LogDebugLine("  Name Count:     0x{0:X}/{0}", names.NameCount);
                                    LogDebugLine("  Unk6:           0x{0:X}/{0}", names.Unk6);

                                    LogDebugLine("  Names:");
                                    foreach (var entry in names.Names.Select((n, i) => new { Name = n, Index = i }))
                                    {
                                        LogDebugLine("            {0,4}: {1}", entry.Index, entry.Name);
                                    }

                                    LogDebugLine("  Names By Offset:");
                                    foreach (int offset in names.NamesByOffset.Keys.OrderBy(o => o))
                                    {
                                        LogDebugLine("            {0,4}: {1}", offset, names.NamesByOffset[offset]);
                                    }
                                }
                                break;

                            case "/src/headerblock":
                                // Same rule as for '/names': the first value must match this
                                // constant, or the read stops.
                                if (streamType != 0x130E21B)
                                    throw new InvalidDataException(string.Format("Invalid stream type '0x{0:X8}' for {1}.", streamType, FormatPDBStream(stream)));

                                {
                                    PDBHeaderBlockStream table = ReadHeaderBlockStream(reader);
                                    // The block's first int after the type must equal the length
                                    // given in the stream table, or the read is aborted.
                                    if (table.StreamSize != stream.Length)
                                        throw new InvalidDataException(string.Format("Stream size '{0}' does not match stream length '{1}' for {2}", table.StreamSize, stream.Length, FormatPDBStream(stream)));

                                    LogDebugLine("  Used space:     0x{0:X}/{0} bytes ({1} difference from stream table)", reader.BaseStream.Position, reader.BaseStream.Position - stream.Length);
                                    LogDebugLine("  Stream Size:    0x{0:X}/{0} bytes", table.StreamSize);
                                    LogDebugLine("  Unk2:           0x{0:X}/{0}", table.Unk2);
                                    LogDebugLine("  Unk3:           0x{0:X}/{0}", table.Unk3);
                                    LogDebugLine("  Unk4:           0x{0:X}/{0}", table.Unk4);
                                    LogDebugLine("  Unk5:           0x{0:X}/{0}", table.Unk5);
                                    LogDebugLine("  Unk6:           0x{0:X}/{0}", table.Unk6);
                                    LogDebugLine("  Unk7:           0x{0:X}/{0}", table.Unk7);
                                    LogDebugLine("  Unk8:           0x{0:X}/{0}", table.Unk8);
                                    LogDebugLine("  Unk9:           0x{0:X}/{0}", table.Unk9);
                                    LogDebugLine("  Unk10:          0x{0:X}/{0}", table.Unk10);
                                    LogDebugLine("  Unk11:          0x{0:X}/{0}", table.Unk11);
                                    LogDebugLine("  Unk12:          0x{0:X}/{0}", table.Unk12);
                                    LogDebugLine("  Unk13:          0x{0:X}/{0}", table.Unk13);
                                    LogDebugLine("  Unk14:          0x{0:X}/{0}", table.Unk14);
                                    LogDebugLine("  Unk15:          0x{0:X}/{0}", table.Unk15);
                                    // Compares ItemCount with the number of streams whose names
                                    // currently start with '/src/files/'. Those names exist only
                                    // once the build-info stream has been decoded.
                                    LogDebugLine("  Item Count:     {0} items ({1} difference from stream table '/src/files/*')", table.ItemCount, table.ItemCount - streamTable.Streams.Count(s => s.Name.StartsWith("/src/files/")));
                                    LogDebugLine("  Unk17:          0x{0:X}/{0}", table.Unk17);
                                    LogDebugLine("  Unk19 Count:    {0} items", table.Unk19Count);
                                    LogDebugLine("  Unk19:          {0}", string.Join(" ", table.Unk19.Select(i => string.Format("0x{0:X}/{0}", i))));
                                    LogDebugLine("  Unk20:          0x{0:X}/{0}", table.Unk20);

                                    foreach (PDBHeaderBlockStreamItem item in table.Items)
                                    {
                                        LogDebugLine("  Item:");
                                        // Unk1, Unk6, Unk7 and Unk8 are looked up as offsets into
                                        // the '/names' data. Each prints the string found there,
                                        // or '<n>' when the offset was not the start of a name.
                                        LogDebugLine("    Unk1:           {0}", FormatPDBNamedItem(fileNamesByOffset, item.Unk1));
                                        LogDebugLine("    Unk2:           0x{0:X}/{0}", item.Unk2);
                                        LogDebugLine("    Unk3:           0x{0:X}/{0}", item.Unk3);
                                        LogDebugLine("    Unk4:           0x{0:X}/{0}", item.Unk4);
                                        LogDebugLine("    Unk5:           0x{0:X}/{0}", item.Unk5);
                                        LogDebugLine("    Unk6:           {0}", FormatPDBNamedItem(fileNamesByOffset, item.Unk6));
                                        LogDebugLine("    Unk7:           {0}", FormatPDBNamedItem(fileNamesByOffset, item.Unk7));
                                        LogDebugLine("    Unk8:           {0}", FormatPDBNamedItem(fileNamesByOffset, item.Unk8));
                                        LogDebugLine("    Unk9:           0x{0:X}/{0}", item.Unk9);
                                        LogDebugLine("    Unk10:          0x{0:X}/{0}", item.Unk10);
                                        LogDebugLine("    Unk11:          0x{0:X}/{0}", item.Unk11);
                                    }

                                    // Rewinds so the dump covers the whole stream from offset 0,
                                    // including the fields parsed above.
                                    reader.BaseStream.Position = 0;
                                    LogDebugData("  ", reader, stream.Length);
                                }
                                break;

                            // Matches every stream whose name has this prefix. Each such stream
                            // must start with the given value.
                            case string s when s.StartsWith("/src/files/"):
                                if (streamType != 0x3F5162F8)
                                    throw new InvalidDataException(string.Format("Invalid stream type '0x{0:X8}' for {1}.", streamType, FormatPDBStream(stream)));

                                // These streams are dumped in full, without the 0x80 cap used for
                                // unknown types.
                                reader.BaseStream.Position = 0;
                                LogDebugData("  ", reader, stream.Length);
                                break;

                            // Unknown type values and unmatched '/...' names get only their first
                            // 0x80 bytes, dumped from offset 0.
                            default:
                                reader.BaseStream.Position = 0;
                                LogDebugData("  ", reader, stream.Length, 0x80);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Integer division rounds down: offset 5000 with 4096-byte sectors falls in sector 1.
        /// </summary>
        int GetSectorFromOffset(int offset, PDBHeader header)
        {
            return offset / header.SectorSize;
        }

        /// <summary>
        /// Ceiling division: with 4096-byte sectors, length 5000 needs 2 sectors, length 4096 needs
        /// 1 and length 0 needs none.
        /// </summary>
        int GetSectorCountFromLength(int length, PDBHeader header)
        {
            return (length + header.SectorSize - 1) / header.SectorSize;
        }

        /// <summary>
        /// Example: sector 3 with 4096-byte sectors starts at byte 12,288.
        /// </summary>
        int GetOffsetFromSector(int block, PDBHeader header)
        {
            return block * header.SectorSize;
        }

        /// <summary>
        /// The central consistency check: each sector may have one owner. The reason text is stored
        /// so that a second claim can name both owners. Negative, past-the-end and repeated sector
        /// numbers all throw InvalidDataException.
        /// </summary>
        void MarkSectorUsed(IList<string> sectorsUsed, int sector, string reason)
        {
            if (sector < 0)
                throw new InvalidDataException(string.Format("Sector {0} ('{1}') is before the first sector.", sector, reason));
            if (sector >= sectorsUsed.Count)
                throw new InvalidDataException(string.Format("Sector {0} ('{1}') is after the last sector.", sector, reason));
            // A sector claimed first as 'Free sector' or 'Allocation Table' also trips this check
            // when a stream later lists it.
            if (sectorsUsed[sector] != null)
                throw new InvalidDataException(string.Format("Sector {0} ('{1}') is already used for '{2}'.", sector, reason, sectorsUsed[sector]));
            sectorsUsed[sector] = reason;
        }

        /// <summary>
        /// Concatenates the given sectors in list order, copying each as a full SectorSize block.
        /// The result is therefore the sector count times SectorSize long, even when the stream's
        /// real length is shorter. An empty list gives an empty stream.
        /// </summary>
        Stream GetMemoryStream(Stream baseStream, IEnumerable<int> sectors, PDBHeader header)
        {
            // Create a base memory buffer (with an initial estimated size)
            MemoryStream pdbMemory = new MemoryStream(sectors.Count() * header.SectorSize);
            // Copy in the sector blocks
            byte[] sectorCopyBuffer = new byte[header.SectorSize];
            foreach (int sector in sectors)
            {
                // Seeks the shared file stream, so afterwards its position is wherever the last
                // sector copy ended.
                baseStream.Seek(GetOffsetFromSector(sector, header), SeekOrigin.Begin);
                baseStream.Read(sectorCopyBuffer, 0, header.SectorSize);
                pdbMemory.Write(sectorCopyBuffer, 0, header.SectorSize);
            }
            // Reset position (like a file stream)
            pdbMemory.Seek(0, SeekOrigin.Begin);
            // Stream's ready
            return pdbMemory;
        }

        /// <summary>
        /// Example: sector 3 with 4096-byte sectors formats as '0x00003000 (sector 3)'.
        /// </summary>
        string FormatSector(int sector, PDBHeader header)
        {
            return string.Format("0x{0:X8} (sector {1:N0})", GetOffsetFromSector(sector, header), sector);
        }

        string FormatPDBStream(PDBStream stream)
        {
            if (stream == null)
                return "<none>";
            if (stream.Length == 0)
                return string.Format("Stream {0:N0} '{1}' (0x{2:X}/{2} bytes)", stream.Index, stream.Name, stream.Length);
            else
                return string.Format("Stream {0:N0} '{1}' (0x{2:X}/{2} bytes, sectors {3})", stream.Index, stream.Name, stream.Length, string.Join(" ", stream.Sectors.Select(s => s.ToString("D0"))));
        }

        string FormatPDBStreamShort(PDBStream stream)
        {
            if (stream == null)
                return "<none>";
            return string.Format("Stream {0:N0} '{1}'", stream.Index, stream.Name);
        }

        /// <summary>
        /// Searches by each stream's Index field, not its list position, because −1 entries and the
        /// first stream are missing from the list.
        /// </summary>
        string FormatPDBStreamIndex(PDBStreams streamTable, int index)
        {
            PDBStream stream = streamTable.Streams.FirstOrDefault(s => s.Index == index);
            if (stream == null)
                return string.Format("<{0}>", index);
            return FormatPDBStreamShort(stream);
        }

        /// <summary>
        /// Falls back to '&lt;n&gt;' so that offsets absent from the '/names' data still print, as
        /// does every offset when no '/names' stream was decoded.
        /// </summary>
        string FormatPDBNamedItem(IDictionary<int, string> names, int item)
        {
            if (!names.ContainsKey(item))
                return string.Format("<{0}>", item);
            return names[item];
        }

        /// <summary>
        /// Fields in the order ReadPDBHeader reads them: eight Int32 values after the 32 signature
        /// bytes.
        /// </summary>
        class PDBHeader
        {
            /// <summary>
            /// Bytes per sector. Every position in the file is a sector number times this value.
            /// </summary>
            public int SectorSize;
            /// <summary>
            /// Sector 1 or 2, as the assertion in ReadPDBAllocationTable expects. It holds the
            /// allocation bitmap that is read, and the other sector of the pair is claimed as
            /// unused.
            /// </summary>
            public int AllocationTableSector;
            public int SectorCount;
            /// <summary>
            /// Byte length of the stream table. It sets how many sector numbers the root sector
            /// lists.
            /// </summary>
            public int StreamTableSize;
            public int Unk5;
            public int RootSector; // index to sector of stream table sector IDs
            public int Unk7;
            public int Unk8;
        }

        /// <summary>
        /// Checks the 32-byte signature and reads the eight header values. It then checks them
        /// against the file length and leaves the reader at the start of sector 1.
        /// </summary>
        PDBHeader ReadPDBHeader(BinaryReader reader)
        {
            PDBHeader pdbHeader = new PDBHeader();

            // Verify magic header bytes
            string magicMSF = string.Join("", reader.ReadBytes(32).Select(b => b.ToString("X2")));
            // Compared as uppercase hex text of the 32 bytes. Any difference throws before any
            // other field is read.
            if (magicMSF != "4D6963726F736F667420432F432B2B204D534620372E30300D0A1A4453000000")
                throw new InvalidDataException("Unexpected file header.");


            pdbHeader.SectorSize = reader.ReadInt32();
            pdbHeader.AllocationTableSector = reader.ReadInt32(); // We only care about reading one, 1 and 2 are identical
            pdbHeader.SectorCount = reader.ReadInt32();
            pdbHeader.StreamTableSize = reader.ReadInt32(); // aka NumDirectoryBytes
            pdbHeader.Unk5 = reader.ReadInt32();
            pdbHeader.RootSector = reader.ReadInt32(); // sector of streamTableSize __INDICES OF SECTORS TO READ__ (each index is Int32)
            pdbHeader.Unk7 = reader.ReadInt32();
            pdbHeader.Unk8 = reader.ReadInt32();

            // Sector layout has to fit in the file
            long fileLength = reader.BaseStream.Length;
            // SectorSize is checked first because the next check divides by it.
            if (pdbHeader.SectorSize <= 0 || pdbHeader.SectorSize > fileLength)
                throw new InvalidDataException(string.Format("Invalid sector size '{0}' for a file of {1} bytes.", pdbHeader.SectorSize, fileLength));
            // The count may not exceed the number of sectors needed to cover the file. For a
            // 10,000-byte file with 4096-byte sectors, the maximum is (10,000 + 4095) / 4096 = 3.
            if (pdbHeader.SectorCount < 0 || pdbHeader.SectorCount > (fileLength + pdbHeader.SectorSize - 1) / pdbHeader.SectorSize)
                throw new InvalidDataException(string.Format("Invalid sector count '{0}' for a file of {1} bytes.", pdbHeader.SectorCount, fileLength));

            // Adjust the position for the remainder of the file
            reader.BaseStream.Position = 0;
            // Skipping a full SectorSize from byte 0 places the reader at the start of sector 1,
            // however many header bytes were parsed.
            reader.ReadBytes(pdbHeader.SectorSize);
            return pdbHeader;
        }

        /// <summary>
        /// Builds one bool per sector, where true means allocated, and claims the allocation-table
        /// sectors in the ownership list as it goes.
        /// </summary>
        IList<bool> ReadPDBAllocationTable(BinaryReader reader, IList<string> sectorsUsed, PDBHeader header)
        {
            Debug.Assert(header.AllocationTableSector == 1 || header.AllocationTableSector == 2, "PDB Header AllocationTableSector is not 1 or 2!");
            byte[] sectorBuffer = new byte[0];
            List<bool> sectorsAllocated = new List<bool>(header.SectorCount);
            for (int i = 0; i < header.SectorCount; i++)
            {
                // For every 32k sectors, read the next 4k for the allocation table
                // Why 32k? (4k * 8b == 32k, one bit in the allocation table marks ownership of a 4k sector)
                if (i % (header.SectorSize * 8) == 0)
                {
                    // When i is a multiple of SectorSize × 8, i / 8 equals k × SectorSize for
                    // interval k, so the bitmap read is at sector k × SectorSize +
                    // AllocationTableSector. With 4096-byte sectors, i = 32,768 reads sector 4097
                    // or 4098.
                    reader.BaseStream.Seek(GetOffsetFromSector(header.AllocationTableSector + (i / 8), header), SeekOrigin.Begin);
                    sectorBuffer = reader.ReadBytes(header.SectorSize);
                    MarkSectorUsed(sectorsUsed, header.AllocationTableSector + (i / 8), "Allocation Table");
                    // 3 − AllocationTableSector picks the other sector of the pair: 1 gives 2 and
                    // 2 gives 1.
                    MarkSectorUsed(sectorsUsed, 3 - header.AllocationTableSector + (i / 8), "UNUSED Allocation Table");
                }
                // Bytes are allocated in a "bit per sector of memory used"
                int allocationByte = (i / 8) % header.SectorSize;
                // Example: sector 10 is bit 2 of byte 1.
                int allocationBit = i % 8;
                // A clear bit means allocated. So if byte 1 is 0x04, sector 10 is free.
                sectorsAllocated.Add((sectorBuffer[allocationByte] & (1 << allocationBit)) == 0);
            }
            // The copies of the later intervals (sectors k * SectorSize + 1 and + 2) are claimed
            // only where they lie below SectorCount: a file may end before its last interval's pair.
            foreach (int unusedSector in Enumerable.Range((header.SectorCount / (header.SectorSize * 8) + 1) * 2, ((header.SectorCount / header.SectorSize - header.SectorCount / (header.SectorSize * 8)) * 2)).Select(s => s / 2 * header.SectorSize + s % 2 + 1).Where(s => s < header.SectorCount))
                MarkSectorUsed(sectorsUsed, unusedSector, "UNUSED Allocation Table");
            // Before this returns, the Range loop above has claimed the later pairs. With
            // 4096-byte sectors and SectorCount 10,000, the main loop claimed only interval 0's
            // pair (1 and 2). The range starts at s = 2 with count (2 − 0) × 2 = 4, and maps s =
            // 2..5 to sectors 4097, 4098, 8193 and 8194, all below 10,000.
            return sectorsAllocated;
        }

        /// <summary>
        /// The root sector holds Int32 sector numbers, one per stream-table sector. Their count is
        /// the table length rounded up to whole sectors, so StreamTableSize 9,000 with 4096-byte
        /// sectors gives 3. Each listed sector is claimed as 'Stream Table'.
        /// </summary>
        PDBStream ReadPDBRootSector(BinaryReader reader, IList<string> sectorsUsed, PDBHeader header)
        {
            // Read the root frame, contains the table sector IDs for the stream table
            List<int> streamTableSectors = new List<int>();
            reader.BaseStream.Seek(GetOffsetFromSector(header.RootSector, header), SeekOrigin.Begin);
            MarkSectorUsed(sectorsUsed, header.RootSector, "Root Sector");
            for (int i = 0; i < GetSectorCountFromLength(header.StreamTableSize, header); i++)
            {
                int streamFilesSector = reader.ReadInt32();
                streamTableSectors.Add(streamFilesSector);
                MarkSectorUsed(sectorsUsed, streamFilesSector, "Stream Table");
            }
            // Index −1 keeps this pseudo-stream apart from the real streams, which are numbered
            // from 0.
            return new PDBStream() { Index = -1, Name = "Stream Table", Length = header.StreamTableSize, Sectors = streamTableSectors };
        }

        class PDBStreams
        {
            /// <summary>
            /// Number of length entries read, including −1 entries that produce no stream.
            /// </summary>
            public int FirstTableSize;
            /// <summary>
            /// Total number of sector numbers read for all existing streams, including the one
            /// removed afterwards.
            /// </summary>
            public int SecondTableSize;
            /// <summary>
            /// Bytes of the stream table consumed, for comparison with the header's
            /// StreamTableSize.
            /// </summary>
            public int TotalTableSize;
            /// <summary>
            /// Streams whose length is not −1, minus the first of them, in index order.
            /// </summary>
            public IEnumerable<PDBStream> Streams;
        }

        /// <summary>
        /// Reads the stream table from its own sector copy. The layout is a count, then that many
        /// lengths, then the sector numbers of each existing stream back to back in the same order.
        /// It then claims every listed sector except those of the first existing stream.
        /// </summary>
        PDBStreams ReadPDBStreamTable(PDBStream stream, BinaryReader reader, IList<string> sectorsUsed, PDBHeader header)
        {
            PDBStreams streamTable = new PDBStreams();
            List<PDBStream> files = new List<PDBStream>();
            using (BinaryReader streamTableReader = new BinaryReader(stream.GetStream(this, reader.BaseStream, header)))
            {
                #region Read data into memory
                {
                    // Layout: First Table Size + [Table Size] * [Stream Sector Count] + [First Table Size] * [Array of IDs for blocks in stream]
                    // First section: Each stream's length
                    streamTable.FirstTableSize = streamTableReader.ReadInt32();
                    for (int i = 0; i < streamTable.FirstTableSize; i++)
                    {
                        int fileSize = streamTableReader.ReadInt32();
                        // A −1 entry adds no stream, so the next loop reads no sector numbers for
                        // it. Its index is still used up, so Index values can have gaps.
                        if (fileSize != -1) // We skip the contents of the file if it doesn't exist, but still can be referenced by other means (sigh).
                        {
                            files.Add(new PDBStream() { Index = i, Name = "Data Stream " + i, Length = fileSize });
                        }
                    }
                    // Second section: List of sectors on disk that have each stream's list of contents
                    foreach (PDBStream file in files)
                    {
                        List<int> sectors = new List<int>();
                        // Example: a 5,000-byte stream with 4096-byte sectors takes 2 sector
                        // numbers. A zero-length stream takes none and gets an empty list.
                        for (int i = 0; i < GetSectorCountFromLength(file.Length, header); i++)
                        {
                            sectors.Add(streamTableReader.ReadInt32());
                        }
                        file.Sectors = sectors;
                    }
                    // Number of used items in the table...?
                    streamTable.SecondTableSize = files.Sum(s => s.Sectors.Count());
                }
                #endregion

                // Skip the first 'stream'; it's the length of all the other streams... which we already know...
                // Sigh.
                files.RemoveAt(0);
                // The first existing stream was removed just above, so its sectors are never
                // claimed. If every length entry was −1, that removal throws
                // ArgumentOutOfRangeException.
                foreach (PDBStream file in files)
                {
                    foreach (int filePart in file.Sectors)
                    {
                        MarkSectorUsed(sectorsUsed, filePart, file.Name);
                    }
                }

                // End position of the stream table
                streamTable.TotalTableSize = (int)streamTableReader.BaseStream.Position;

            }
            streamTable.Streams = files;
            return streamTable;
        }

        /// <summary>
        /// A stream as listed in the stream table. Name starts as 'Data Stream n' and can be
        /// replaced while the streams are decoded.
        /// </summary>
        class PDBStream
        {
            public int Index;
            public string Name;
            public int Length;
            public IEnumerable<int> Sectors;
            /// <summary>
            /// Builds a new sector copy on every call, and the caller disposes it.
            /// </summary>
            public Stream GetStream(PDBFile pdbFile, Stream pdbStream, PDBHeader header)
            {
                return pdbFile.GetMemoryStream(pdbStream, Sectors, header);
            }
        }

        /// <summary>
        /// Values that follow the 0x01312E94 type value in its stream.
        /// </summary>
        class PDBStreamBuildInfo
        {
            public int Unk1;
            public int BuildIndex;
            public byte[] BuildUUID;
            public PDBStreamBuildInfoTable Table;
        }
        /// <summary>
        /// Read in this order: NameDataSize and the name bytes, NameCount, Unk3, Unk5Count and its
        /// ints, Unk6, the entries, then Unk7.
        /// </summary>
        class PDBStreamBuildInfoTable
        {
            public int NameDataSize;
            public int NameCount; // "NumStreamsEntry" in llvm
            public int Unk3;
            public int Unk5Count;
            public IEnumerable<int> Unk5;
            public int Unk6;

            public IEnumerable<PDBStreamBuildInfoTableEntry> Names;
            public int Unk7;
        }
        /// <summary>
        /// Pairs one name with the stream Index it is given to.
        /// </summary>
        class PDBStreamBuildInfoTableEntry
        {
            public string Name;
            public int Stream;
        }
        /// <summary>
        /// The two shorts make the parsed part 52 bytes: four ints, two shorts and eight ints.
        /// </summary>
        class PDBUnkStream2
        {
            public int Unk1;
            public int Unk2;
            public int Unk3;
            public int Unk4;
            public short Unk5a;
            public short Unk5b;
            public int Unk6;
            public int Unk7;
            public int Unk8;
            public int Unk9;
            public int Unk10;
            public int Unk11;
            public int Unk12;
            public int Unk13;
        }
        /// <summary>
        /// Names keeps every entry in offset-list order, duplicates included. NamesByOffset keeps
        /// the first name for each offset, for lookups.
        /// </summary>
        class PDBNamesStream
        {
            public int Unk1;
            public int NameDataSize;
            public int NameCount;
            public int Unk6;

            public IEnumerable<string> Names;
            public IDictionary<int, string> NamesByOffset;
        }
        class PDBHeaderBlockStream
        {
            public int StreamSize;
            public int Unk2;
            public int Unk3;
            public int Unk4;
            public int Unk5;
            public int Unk6;
            public int Unk7;
            public int Unk8;
            public int Unk9;
            public int Unk10;
            public int Unk11;
            public int Unk12;
            public int Unk13;
            public int Unk14;
            public int Unk15;
            public int ItemCount;
            public int Unk17;
            public int Unk19Count;
            public IEnumerable<int> Unk19;
            public int Unk20;
            public IEnumerable<PDBHeaderBlockStreamItem> Items;
        }
        /// <summary>
        /// Eleven Int32 values, so each item is 44 bytes.
        /// </summary>
        class PDBHeaderBlockStreamItem
        {
            public int Unk1;
            public int Unk2;
            public int Unk3;
            public int Unk4;
            public int Unk5;
            public int Unk6;
            public int Unk7;
            public int Unk8;
            public int Unk9;
            public int Unk10;
            public int Unk11;
        }
        /// <summary>
        /// Reads in field order: two ints, 16 raw UUID bytes, then the name table.
        /// </summary>
        PDBStreamBuildInfo ReadBuildInfoStream(BinaryReader reader)
        {
            return new PDBStreamBuildInfo()
            {
                Unk1 = reader.ReadInt32(),
                BuildIndex = reader.ReadInt32(),
                BuildUUID = reader.ReadBytes(16),
                Table = ReadBuildInfoStreamTable(reader)
            };
        }
        PDBStreamBuildInfoTable ReadBuildInfoStreamTable(BinaryReader reader)
        {
            PDBStreamBuildInfoTable streamNameTable = new PDBStreamBuildInfoTable();

            streamNameTable.NameDataSize = reader.ReadInt32();
            // Each byte becomes one char without decoding, so the offsets read below index
            // directly into this string.
            string names = new string(reader.ReadBytes(streamNameTable.NameDataSize).Select(b => (char)b).ToArray());

            streamNameTable.NameCount = reader.ReadInt32();
            streamNameTable.Unk3 = reader.ReadInt32();
            streamNameTable.Unk5Count = reader.ReadInt32();
            streamNameTable.Unk5 = Enumerable.Range(0, streamNameTable.Unk5Count).Select(i => reader.ReadInt32()).ToArray();
            streamNameTable.Unk6 = reader.ReadInt32();

            List<PDBStreamBuildInfoTableEntry> nameTable = new List<PDBStreamBuildInfoTableEntry>();
            // Each entry is a name offset followed by a stream index, 8 bytes per entry.
            for (int i = 0; i < streamNameTable.NameCount; i++)
            {
                PDBStreamBuildInfoTableEntry nameEntry = new PDBStreamBuildInfoTableEntry();
                int nameOffset = reader.ReadInt32();
                nameEntry.Stream = reader.ReadInt32();
                // Example: with names 'ab\0cd\0' and offset 3, the '\0' is found at 5, giving
                // 'cd'. An offset with no '\0' after it makes IndexOf return −1, and Substring
                // then throws.
                nameEntry.Name = names.Substring(nameOffset, names.IndexOf('\0', nameOffset) - nameOffset);
                nameTable.Add(nameEntry);
            }
            streamNameTable.Names = nameTable;
            // Read after the entries, so its position depends on NameCount.
            streamNameTable.Unk7 = reader.ReadInt32();

            return streamNameTable;
        }
        /// <summary>
        /// Four ints, two shorts, then eight ints, in field order, for 52 bytes in total.
        /// </summary>
        PDBUnkStream2 ReadUnkStream2(BinaryReader reader)
        {
            return new PDBUnkStream2()
            {
                Unk1 = reader.ReadInt32(),
                Unk2 = reader.ReadInt32(),
                Unk3 = reader.ReadInt32(),
                Unk4 = reader.ReadInt32(),
                Unk5a = reader.ReadInt16(),
                Unk5b = reader.ReadInt16(),
                Unk6 = reader.ReadInt32(),
                Unk7 = reader.ReadInt32(),
                Unk8 = reader.ReadInt32(),
                Unk9 = reader.ReadInt32(),
                Unk10 = reader.ReadInt32(),
                Unk11 = reader.ReadInt32(),
                Unk12 = reader.ReadInt32(),
                Unk13 = reader.ReadInt32(),
            };
        }
        /// <summary>
        /// Reads the name data first, then a counted list of offsets into it, then Unk6. Each name
        /// runs from its offset to the next '\0'.
        /// </summary>
        PDBNamesStream ReadNamesStream(BinaryReader reader)
        {
            PDBNamesStream content = new PDBNamesStream();
            content.Unk1 = reader.ReadInt32();
            content.NameDataSize = reader.ReadInt32();
            // One char per byte, so the offsets index straight into this string.
            string nameData = new string(reader.ReadBytes(content.NameDataSize).Select(b => (char)b).ToArray());
            content.NameCount = reader.ReadInt32();
            List<int> nameOffsets = new List<int>();
            foreach (int i in Enumerable.Range(0, content.NameCount))
                nameOffsets.Add(reader.ReadInt32());
            content.Unk6 = reader.ReadInt32();

            var names = new List<string>();
            var namesByOffset = new Dictionary<int, string>();
            foreach (int offset in nameOffsets)
            {
                string name = nameData.Substring(offset, nameData.IndexOf('\0', offset) - offset);
                names.Add(name);
                // An offset listed twice keeps its first name. For example, offsets [1, 5, 1] give
                // three Names and two dictionary keys.
                if (!namesByOffset.ContainsKey(offset))
                    namesByOffset.Add(offset, name);
            }
            content.Names = names;
            content.NamesByOffset = namesByOffset;
            return content;
        }
        /// <summary>
        /// Reads fifteen ints, ItemCount, Unk17, a counted list of ints, Unk20, then ItemCount
        /// items, all in this fixed order.
        /// </summary>
        PDBHeaderBlockStream ReadHeaderBlockStream(BinaryReader reader)
        {
            PDBHeaderBlockStream header = new PDBHeaderBlockStream();

            header.StreamSize = reader.ReadInt32();
            header.Unk2 = reader.ReadInt32();
            header.Unk3 = reader.ReadInt32();
            header.Unk4 = reader.ReadInt32();
            header.Unk5 = reader.ReadInt32();
            header.Unk6 = reader.ReadInt32();
            header.Unk7 = reader.ReadInt32();
            header.Unk8 = reader.ReadInt32();
            header.Unk9 = reader.ReadInt32();
            header.Unk10 = reader.ReadInt32();
            header.Unk11 = reader.ReadInt32();
            header.Unk12 = reader.ReadInt32();
            header.Unk13 = reader.ReadInt32();
            header.Unk14 = reader.ReadInt32();
            header.Unk15 = reader.ReadInt32();

            header.ItemCount = reader.ReadInt32();
            header.Unk17 = reader.ReadInt32();

            // Unk19Count ints follow directly, so the positions of Unk20 and of the items depend
            // on this count.
            header.Unk19Count = reader.ReadInt32();
            List<int> unk19 = new List<int>();
            for (int i = 0; i < header.Unk19Count; i++)
                unk19.Add(reader.ReadInt32());
            header.Unk19 = unk19;
            header.Unk20 = reader.ReadInt32();

            var items = new List<PDBHeaderBlockStreamItem>();
            // Each item takes 44 bytes, so with ItemCount 3 the items fill the 132 bytes after
            // Unk20.
            foreach (int i in Enumerable.Range(0, header.ItemCount))
            { 
                PDBHeaderBlockStreamItem block = new PDBHeaderBlockStreamItem();
                block.Unk1 = reader.ReadInt32();
                block.Unk2 = reader.ReadInt32();
                block.Unk3 = reader.ReadInt32();
                block.Unk4 = reader.ReadInt32();
                block.Unk5 = reader.ReadInt32();
                block.Unk6 = reader.ReadInt32();
                block.Unk7 = reader.ReadInt32();
                block.Unk8 = reader.ReadInt32();
                block.Unk9 = reader.ReadInt32();
                block.Unk10 = reader.ReadInt32();
                block.Unk11 = reader.ReadInt32();
                items.Add(block);
            }
            header.Items = items;
            return header;
        }
    }
}
