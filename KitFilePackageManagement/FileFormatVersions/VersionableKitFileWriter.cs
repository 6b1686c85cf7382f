/*
 * Writes a versionable kit file into a seekable stream as a header followed by blocks that the
 * header locates by offset and size, and also keeps a reader and builder for an older kit layout.
 * The constructor immediately writes a placeholder header, the two versioning-info dictionaries
 * and the active version name. WriteLine then feeds table text into an in-memory gzip buffer,
 * while the Set methods replace the meta dictionary and the FASTA, gene-annotation and
 * extensive-meta byte blocks. Close encrypts the buffered table, appends the remaining blocks and
 * seeks back to rewrite the header with their positions. KitFileV1 handles the older layout of two
 * length-prefixed encrypted sections, data first and meta second.
 */
using CachingFramework;
using CustomDataStructures;
using CryptoStream_NS;
using Digestion;
using ProteomicsTools.TransferObjects;
using ReaderInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using TableVersioningFramework.TableCommands;
using TransferObjects;

namespace KitFilePackageManagement.FileFormatVersions
{
    /// <summary>
    /// Members take values 0 to 7 in declaration order, so VKV1 is 0 and VKV8_ExtensiveMeta is 7;
    /// comparisons such as Version &gt;= VKV3 use these numbers.
    /// </summary>
    public enum Versions { VKV1, VKV2, VKV3, VKV4_Zipped_FASTA, VKV5_ManagedFASTA, VKV6_DigestOptions, VKV7_GeneAnnotation, VKV8_ExtensiveMeta,
        /// <summary>
        /// Aliases reuse existing values with zero-based names: VKV0 is 0 (VKV1), Kit_v3 is 2
        /// (VKV3), VKV5 is 5, VKV6 is 6 and VKV7 is 7, so each alias equals the member one number
        /// higher in its name.
        /// </summary>
        VKV0 = VKV1, Kit_v3 = VKV3, VKV5 = VKV6_DigestOptions, VKV6 = VKV7_GeneAnnotation, VKV7 = VKV8_ExtensiveMeta}

    /// <summary>
    /// Call order matters: construct, call WriteLine and any Set method as needed, then call Close
    /// once; anything set after Close is not written.
    /// </summary>
    public class VersionableKitFileWriter
    {
        /// <summary>
        /// Every block offset is measured from initialPosition, so the kit can start anywhere
        /// inside a larger stream.
        /// </summary>
        private Stream targetStream; private long initialPosition;
        private Image iconImage;

        /// <summary>
        /// Already-serialized blocks copied verbatim by Close; a null block is recorded with size
        /// 0.
        /// </summary>
        private byte[] compressedFasta;
        private byte[] geneAnnotations;
        private byte[] extensiveMeta;

        /// <summary>
        /// Written twice: once as a placeholder in init and again, with all blocks filled in, at
        /// the end of Close.
        /// </summary>
        VersionableKitFile.FileHeader header = new VersionableKitFile.FileHeader();
        /// <summary>
        /// SEED1 derives the encryption key and SEED2 the vector, both for the table data and for
        /// the serialized dictionaries and commands.
        /// </summary>
        private int SEED1;
        private int SEED2;
        private Dictionary<string, int> versionInfoData = new Dictionary<string, int>();
        private Dictionary<string, int> versionInfoMeta = new Dictionary<string, int>();
        private string activeVersion;

        private string destFile;

        /// <summary>
        /// When set, Close also closes targetStream and moves the temporary file into place.
        /// </summary>
        internal bool CloseChildStream;

        List<ATableCommand> tableHistoryCommands = new List<ATableCommand>();
        List<ATableCommand> metaHistoryCommands = new List<ATableCommand>();
        Dictionary<string, string> meta = new Dictionary<string, string>();

        /// <summary>
        /// Offset where the encrypted table data begins, captured after the active version block.
        /// </summary>
        long dataPartOffset;
        StreamWriter dataWriter;
        MemoryStream dataStreamBuffer;

        /// <summary>
        /// Writing starts inside the constructor, so targetStream must already be positioned where
        /// the kit should begin and must stay seekable until Close.
        /// </summary>
        internal VersionableKitFileWriter(Stream targetStream, string destFile, List<ATableCommand> tableHistoryCommands, List<ATableCommand> metaHistoryCommands, Dictionary<string, int> versionInfoData, Dictionary<string, int> versionInfoMeta, byte[] compressedFasta, byte[] geneAnnotations, Image iconImage, string activeVersion, int Seed1, int Seed2)
        {
            this.targetStream = targetStream;
            this.initialPosition = targetStream.Position;

            this.versionInfoData = versionInfoData;
            this.versionInfoMeta = versionInfoMeta;
            this.tableHistoryCommands = tableHistoryCommands;
            this.metaHistoryCommands = metaHistoryCommands;

            this.iconImage = iconImage;

            this.compressedFasta = compressedFasta;
            this.geneAnnotations = geneAnnotations;

            this.SEED1 = Seed1;
            this.SEED2 = Seed2;

            this.activeVersion = activeVersion;

            init();

            this.destFile = destFile;
        }

        private void init()
        {
            // The header is written now only to reserve its space; its block entries are still
            // empty and get filled in by Close.
            header.Version = VersionableKitFile.FileHeader.getLatestFileVersion();
            byte[] temp = header.toByte();
            targetStream.Write(temp, 0, temp.Length);

            // Each block follows the same pattern: take the offset relative to initialPosition,
            // write the bytes, then record offset and length in the header.
            long offset = targetStream.Position - initialPosition;
            byte[] versionInfo = VersionableKitFile.writeDictionary(versionInfoData, SEED1, SEED2);
            long blockSize = versionInfo.Length;
            targetStream.Write(versionInfo, 0, versionInfo.Length);
            header.VersioningInfoTable = new MemoryBlock(offset, blockSize);

            offset = targetStream.Position - initialPosition;
            byte[] versionInfoM = VersionableKitFile.writeDictionary(versionInfoMeta, SEED1, SEED2);
            blockSize = versionInfoM.Length;
            targetStream.Write(versionInfoM, 0, versionInfoM.Length);
            header.VersioningInfoMeta = new MemoryBlock(offset, blockSize);


            offset = targetStream.Position - initialPosition;
            byte[] activeVersionByte = BinaryConverter.toByte(activeVersion);
            blockSize = activeVersionByte.Length;
            targetStream.Write(activeVersionByte, 0, activeVersionByte.Length);
            header.ActiveVersion = new MemoryBlock(offset, blockSize);

            // Nothing more is written to targetStream until Close, so the table data will start
            // exactly here.
            dataPartOffset = targetStream.Position - initialPosition;

            dataStreamBuffer = new MemoryStream();
            // The GZipStream leaves dataStreamBuffer open (last argument true), so Close can
            // dispose the writer to finish the gzip data and still read the buffer.
            dataWriter = new StreamWriter(new GZipStream(dataStreamBuffer, CompressionLevel.Optimal, true));
        }

        public void WriteLine(string line)
        {
            // The line is only compressed into memory; nothing reaches targetStream before Close.
            dataWriter.WriteLine(line);
        }

        public void Flush()
        {
            if (dataWriter != null)
            {
                dataWriter.Flush();
            }
        }

        /// <summary>
        /// Any ID-column entry already held is carried over into the new dictionary, overwriting
        /// the caller's value for that key; the dictionary passed in is modified. Because meta
        /// starts empty, the first call adopts the argument unchanged.
        /// </summary>
        public void SetMeta(Dictionary<string, string> meta)
        {
            if (this.meta.ContainsKey(VersionableKitFile.IDCOLUMNMETAKEY))
            {
                meta[VersionableKitFile.IDCOLUMNMETAKEY] = this.meta[VersionableKitFile.IDCOLUMNMETAKEY];
            }
            this.meta = meta;
        }

        public void SetFastaBock(byte[] data)
        {
            this.compressedFasta = data;
        }

        public void SetExtensiveMetaBlock(byte[] data)
        {
            this.extensiveMeta = data;
        }

        public void SetGeneAnnotationBlock(byte[] data)
        {
            this.geneAnnotations = data;
        }

        /// <summary>
        /// Ignored unless the tuple and both of its items are non-null; note that Item1 holds
        /// digest options and Item2 holds the files.
        /// </summary>
        public void SetFastaFiles(Tuple<DigestOptions[], ManagedFASTAFile[]> fastaData)
        {
            if (fastaData != null && fastaData.Item1 != null && fastaData.Item2 != null)
            {
                SetFastaFiles(fastaData.Item2, fastaData.Item1);
            }            
        }

        public void SetFastaFiles(ManagedFASTAFile[] managedFasta, DigestOptions[] digestOptions)
        {
            // Replaces any FASTA block given to the constructor or to SetFastaBock.
            this.compressedFasta = VersionableKitFile.ManagedFastaToByte(managedFasta, digestOptions);
        }

        public void Close()
        {
            if (dataWriter != null)
            {
                // Closing the writer flushes the StreamWriter and ends the gzip stream, so the
                // buffer holds complete compressed data before it is copied.
                dataWriter.Close();
                dataStreamBuffer.Position = 0;
                // An empty buffer writes nothing, leaving the table block with size 0.
                if (dataStreamBuffer.Length > 0)
                {
                    MemoryStream encryptedDataStreamBuffer = new MemoryStream();
                    // The compressed bytes are encrypted in memory with the key and vector derived
                    // from SEED1 and SEED2, and only afterwards copied to targetStream.
                    CryptoStream encryptedDataWriter = (CryptoStream)CryptoWriter.getCreatingCryptoStream(VersionableKitFile.getKey(SEED1), VersionableKitFile.getVector(SEED2), encryptedDataStreamBuffer);
                    dataStreamBuffer.CopyTo(encryptedDataWriter);
                    // FlushFinalBlock pads and emits the last cipher block; without it the
                    // encrypted data would end short.
                    encryptedDataWriter.FlushFinalBlock();
                    encryptedDataStreamBuffer.Position = 0;
                    encryptedDataStreamBuffer.CopyTo(targetStream);
                    encryptedDataWriter.Close();
                }

                dataStreamBuffer.Close(); dataStreamBuffer = null;
                // write Meta table
                long dataPartSize = targetStream.Position - initialPosition - dataPartOffset;
                // The table size is measured from how far targetStream advanced, so it covers
                // exactly the encrypted bytes.
                header.Table = new MemoryBlock(dataPartOffset, dataPartSize);

                long offset = targetStream.Position - initialPosition;
                byte[] metaB = VersionableKitFile.writeDictionary(meta, SEED1, SEED2);
                long blockSize = metaB.Length;
                targetStream.Write(metaB, 0, metaB.Length);
                header.BasicMeta = new MemoryBlock(offset, blockSize);

                // write History
                offset = targetStream.Position - initialPosition;
                byte[] command = VersionableKitFile.writeCommands(tableHistoryCommands, SEED1, SEED2);
                blockSize = command.Length;
                targetStream.Write(command, 0, command.Length);
                header.TableHistory = new MemoryBlock(offset, blockSize);

                // write History
                offset = targetStream.Position - initialPosition;
                byte[] metaCommands = VersionableKitFile.writeCommands(metaHistoryCommands, SEED1, SEED2);
                blockSize = metaCommands.Length;
                targetStream.Write(metaCommands, 0, metaCommands.Length);
                header.MetaHistory = new MemoryBlock(offset, blockSize);

                // The icon block is recorded only for header versions at or above VKV3 (value 2);
                // a missing image still records a block of size 0.
                if (header.Version >= Versions.VKV3)
                {
                    offset = targetStream.Position - initialPosition;
                    blockSize = 0;
                    if (iconImage != null)
                    {
                        MemoryStream imageStream = new MemoryStream();
                        // The icon is always stored as PNG, whatever format the image was loaded
                        // from.
                        iconImage.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                        byte[] imageBytes = imageStream.ToArray();
                        blockSize = imageBytes.Length;
                        targetStream.Write(imageBytes, 0, imageBytes.Length);
                    }
                    header.IconFile = new MemoryBlock(offset, blockSize);
                }

                // FASTA, gene annotations and extensive meta follow in this fixed order, each
                // recorded with size 0 when absent.
                offset = targetStream.Position - initialPosition;
                blockSize = 0;
                if (compressedFasta != null)
                {
                    blockSize = compressedFasta.Length;
                    targetStream.Write(compressedFasta, 0, compressedFasta.Length);
                }
                header.FASTAFile = new MemoryBlock(offset, blockSize);

                offset = targetStream.Position - initialPosition;
                blockSize = 0;
                if (geneAnnotations != null)
                {
                    blockSize = geneAnnotations.Length;
                    targetStream.Write(geneAnnotations, 0, geneAnnotations.Length);
                }
                header.GeneAnnotation = new MemoryBlock(offset, blockSize);

                offset = targetStream.Position - initialPosition;
                blockSize = 0;
                if (extensiveMeta != null)
                {
                    blockSize = extensiveMeta.Length;
                    targetStream.Write(extensiveMeta, 0, extensiveMeta.Length);
                }
                header.ExtensiveMeta = new MemoryBlock(offset, blockSize);

                // write Header
                targetStream.Seek(initialPosition, SeekOrigin.Begin);
                // The rewrite assumes toByte produces the same length as the placeholder written
                // in init; a longer header would overwrite the versioning-info block.
                byte[] temp = header.toByte();
                targetStream.Write(temp, 0, temp.Length);

                if (CloseChildStream)
                {
                    targetStream.Close();
                    if (destFile != null)
                    {
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }
                        // The file named by destFile plus the suffix tmp replaces destFile, and
                        // any existing destFile is deleted first because File.Move will not
                        // overwrite.
                        File.Move(destFile + "tmp", destFile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Older kit layout: an 8-byte length and the encrypted tab-separated table, followed by an
    /// 8-byte length and the encrypted key=value meta lines.
    /// </summary>
    class KitFileV1
    {

        internal static readonly int SEED1 = -709099972;
        internal static readonly int SEED2 = 1908397704;
        /// <summary>
        /// Newlines in meta values are replaced by this character so that each entry stays on one
        /// encrypted line; getDictionary restores them.
        /// </summary>
        internal static readonly char NLCHAR = (char)0x1C;

        /// <summary>
        /// Reads the meta of test.kit, then prints each decrypted line of its data section.
        /// </summary>
        static void Main()
        {
            string[] lines = new string[] { "col1,col2,col3", "cell1,cell2,cell3" };

            Dictionary<string, string> meta = new Dictionary<string, string>(); ;
            meta.Add(KitFileManager.STATUS, "DEPRECATED");

            // crypto test
            getDictionary("test.kit");

            AReader reader = getKitReader("test.kit");
            string line = "";
            while ((line = reader.ReadLine()) != null)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// The first written line joins the column names with tabs; each following line joins a
        /// row's values converted with ToString, so cells containing tabs would shift columns.
        /// </summary>
        internal static void build(DataTable data, Dictionary<string, string> meta, string destination)
        {
            MemoryStream data_stream = new MemoryStream();
            MemoryStream meta_stream = new MemoryStream();
            // Write table content
            CryptoWriter data_writer = new CryptoWriter(getKey(SEED1), getVector(SEED2), data_stream);
            string line = "";
            for (int i = 0; i < data.Columns.Count; i++)
            {
                line += (i > 0 ? "\t" : "");
                line += data.Columns[i].ColumnName;
            }
            data_writer.WriteLine(line);
            for (int i = 0; i < data.Rows.Count; i++)
            {
                line = "";
                for (int j = 0; j < data.Rows[i].ItemArray.Length; j++)
                {
                    line += (j > 0 ? "\t" : "");
                    line += data.Rows[i].ItemArray[j].ToString();
                }
                data_writer.WriteLine(line);
            }
            // Finishes the encrypted data so that data_stream holds the complete section before
            // StreamToFile reads its length.
            data_writer.FlushFinal();


            // Write meta
            CryptoWriter meta_writer = new CryptoWriter(getKey(SEED1), getVector(SEED2), meta_stream);
            foreach (KeyValuePair<string, string> pair in meta)
            {
                string value = pair.Value.Replace('\n', NLCHAR);
                meta_writer.WriteLine(pair.Key + "=" + value);
            }
            meta_writer.FlushFinal();

            // FileMode.Create truncates any existing file at the destination.
            Stream destination_file = File.Open(destination, FileMode.Create);
            StreamToFile(data_stream, destination_file);
            StreamToFile(meta_stream, destination_file);
            meta_stream.Close();
            data_stream.Close();
            data_writer.Close();
            meta_writer.Close();
            destination_file.Close();
        }

        internal static Dictionary<string, string> getDictionary(string destination)
        {
            Dictionary<string, string> meta = new Dictionary<string, string>();
            Stream destination_file = null;
            try
            {
                MemoryStream meta_stream = new MemoryStream();
                destination_file = File.Open(destination, FileMode.Open);

                // The first 8 bytes give the data section's length, which is skipped to reach the
                // meta section's length prefix.
                long data_size = readLong(read(destination_file, 8));
                destination_file.Seek(data_size, SeekOrigin.Current);

                long meta_size = readLong(read(destination_file, 8));
                byte[] meta_data = new byte[meta_size];
                destination_file.Read(meta_data, 0, meta_data.Length);
                meta_stream.Write(meta_data, 0, meta_data.Length);
                meta_stream.Seek(0, SeekOrigin.Begin);

                CryptoReader meta_reader = new CryptoReader(getKey(SEED1), getVector(SEED2), meta_stream);
                string line = "";
                while ((line = meta_reader.ReadLine()) != null)
                {
                    // The key ends at the first equals sign, so values may contain '=' while keys
                    // may not; a line without one makes Substring throw and lands in the catch
                    // block.
                    int indexOfEqual = line.IndexOf('=');
                    string key = line.Substring(0, indexOfEqual);
                    string value = line.Substring(indexOfEqual + 1, line.Length - indexOfEqual - 1);
                    value = value.Replace(NLCHAR, '\n');
                    meta.Add(key, value);
                }
                meta_stream.Close();
                destination_file.Close();
                meta_reader.Close();
            }
            catch (Exception)
            {
                // Any failure, including a missing file or undecryptable meta, yields a dictionary
                // holding only STATUS set to DEPRECATED.
                if (destination_file != null) { destination_file.Close(); }
                meta = new Dictionary<string, string>();
                meta.Add(KitFileManager.STATUS, "DEPRECATED");
            }
            return meta;
        }

        internal static AReader getKitReader(string destination)
        {
            MemoryStream data_stream = null;
            Stream destination_file = null;
            CryptoReader data_reader = null;
            try
            {
                data_stream = new MemoryStream();
                destination_file = File.Open(destination, FileMode.Open, FileAccess.Read, FileShare.Read);
                long data_size = readLong(read(destination_file, 8));
                byte[] data_data = new byte[data_size];
                destination_file.Read(data_data, 0, data_data.Length);
                data_stream.Write(data_data, 0, data_data.Length);
                data_stream.Seek(0, SeekOrigin.Begin);
                destination_file.Close();

                // The ReadLine acts as a probe: if the data section cannot be decrypted it throws
                // and the older single-stream format is tried next.
                data_reader = new CryptoReader(getKey(SEED1), getVector(SEED2), data_stream);
                data_reader.ReadLine();
                // The probe has advanced the reader, so a fresh reader over a copy of the bytes is
                // returned to start again from the header line.
                MemoryStream resettedMemStream = new MemoryStream(data_stream.ToArray());
                data_reader.Close();
                data_reader = new CryptoReader(getKey(SEED1), getVector(SEED2), resettedMemStream);
                return data_reader;
            }
            catch
            {
                data_stream.Close();
                if (destination_file != null) { destination_file.Close(); }
                if (data_reader != null) { data_reader.Close(); }
            }
            try
            {
                // for compatibility (first file format had no meta)
                data_reader = new CryptoReader(getKey(SEED1), getVector(SEED2), destination);
                data_reader.ReadLine();
                data_reader.Reset();
                return data_reader;
            }
            catch
            {
                if (data_reader != null) { data_reader.Close(); }
            }
            return null;
        }

        /// <summary>
        /// Writes the stream's length as an 8-byte prefix, then its whole content from the start.
        /// </summary>
        private static void StreamToFile(MemoryStream stream, Stream fileStream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            byte[] metaSizeBytes = toByte(stream.Length);
            long metaSize = readLong(metaSizeBytes);
            fileStream.Write(metaSizeBytes, 0, metaSizeBytes.Length);
            byte[] metaBytes = new byte[metaSize];
            stream.Read(metaBytes, 0, metaBytes.Length);
            fileStream.Write(metaBytes, 0, metaBytes.Length);
        }

        /// <summary>
        /// Derives a 32-byte (256-bit) key from a seeded Random, so the same seed reproduces the
        /// same key for reading and writing.
        /// </summary>
        private static byte[] getKey(int seed)
        {
            byte[] b = new byte[256 / 8];
            Random r = new Random(seed);
            for (byte i = 1; i <= b.Length; i++)
            {
                b[i - 1] = (byte)r.Next(255);
            }
            return b;
        }
        /// <summary>
        /// Same derivation as getKey, but 16 bytes (128 bits) long, matching an AES block.
        /// </summary>
        private static byte[] getVector(int seed)
        {
            byte[] b = new byte[128 / 8];
            Random r = new Random(seed);
            for (byte i = 1; i <= b.Length; i++)
            {
                b[i - 1] = (byte)r.Next(255);
            }
            return b;
        }

        private static byte[] read(Stream stream, int size)
        {
            byte[] b = new byte[size];
            // A single Read call is made; any bytes it does not deliver stay zero.
            stream.Read(b, 0, b.Length);
            return b;
        }

        private static byte[] toByte(long i)
        {
            byte[] b = new byte[sizeof(long)];
            // Copies the long's in-memory bytes, so the order follows the machine's byte order;
            // readLong reverses it the same way.
            Buffer.BlockCopy(new long[] { i }, 0, b, 0, b.Length);
            return b;
        }

        private static long readLong(byte[] b)
        {
            int size = sizeof(long);
            long[] l = new long[1];
            Buffer.BlockCopy(b, 0, l, 0, size);
            return l[0];
        }

}
}
