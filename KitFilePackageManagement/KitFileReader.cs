/*
 * Reads a text table stored as one byte range inside a kit file and serves it through the AReader
 * text-reader interface. The constructor records the file path, format version and the table's
 * offset and length. It asks a SpeclibMetaManager for the precursor and fragment counts, then
 * calls Reset to open the reader. Each read method passes through to the current StreamReader.
 * After Close, Reset must run again before reading.
 */
using System;
using System.IO;
using System.IO.Compression;
using ReaderInterface;
using CryptoStream_NS;
using CustomDataStructures;
using KitFilePackageManagement.FileFormatVersions;
using KitFilePackageManagement.SpecLib;

namespace KitFilePackageManagement
{
    public class KitFileReader : AReader
    {
        private string kitFilePath;

        private Versions version;
        private long tableOffset;
        private long tableLength;

        private StreamReader reader;

        private int precursorCount;
        private int fragmentCount;

        internal KitFileReader(string kitFilePath,
                               Versions version,
                               long tableOffset,
                               long tableLength)
        {
            this.kitFilePath = kitFilePath;
            this.version = version;
            this.tableLength = tableLength;
            this.tableOffset = tableOffset;

            try
            {
                SpeclibMetaManager sm = new SpeclibMetaManager(new KitFileManager(kitFilePath));

                precursorCount = sm.getKitPrecursorCount();
                fragmentCount = sm.getKitActivePlusInactiveFragmentIonCount();
            }
            catch (Exception)
            {
                // A value of -1 marks counts whose metadata could not be read; the reader is still
                // opened below, so the table text stays readable.
                precursorCount = -1;
                fragmentCount = -1;
            }

            Reset();
        }

        public int FragmentCount
        {
            get { return fragmentCount; }
        }

        /// <summary>
        /// Returns the fragment count, so callers get -1 when the metadata lookup in the
        /// constructor failed.
        /// </summary>
        public override int getKnownLinesCount()
        {
            return fragmentCount;
        }

        public int PrecursorCount
        {
            get { return precursorCount; }
        }

        /// <summary>
        /// Close errors are swallowed and the field is cleared, so Close can be called repeatedly,
        /// including from Reset before any reader exists.
        /// </summary>
        public override void Close()
        {
            if (reader != null)
            {
                try
                {
                    reader.Close();
                }
                catch
                {
                }

                reader = null;
            }
        }

        /// <summary>
        /// This and the read methods below continue from wherever the previous call stopped in the
        /// decoded table text.
        /// </summary>
        public override int Peek()
        {
            return reader.Peek();
        }

        public override int Read()
        {
            return reader.Read();
        }

        public override int Read(char[] buffer, int index, int count)
        {
            return reader.Read(buffer, index, count);
        }

        public override int ReadBlock(char[] buffer, int index, int count)
        {
            return reader.ReadBlock(buffer, index, count);
        }

        public override string ReadLine()
        {
            return reader.ReadLine();
        }

        public override string ReadToEnd()
        {
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Closes any open reader and reopens the file, so reading restarts at the table's first
        /// byte.
        /// </summary>
        public override void Reset()
        {
            Close();

            // FileShare.Read lets other readers open the file at the same time.
            Stream stream = File.Open(kitFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            stream.Seek(tableOffset, SeekOrigin.Begin);
            // Reading is capped at tableLength bytes from the seek position; with offset 100 and
            // length 50, only bytes 100 to 149 are exposed.
            stream = new FixedLengthReadStream(stream, tableLength, false);

            // From Kit_v3 on, the decrypted bytes are gzip data and are decompressed before text
            // decoding, while earlier versions decode them directly. Both paths use the key and
            // vector derived from the same two seeds.
            if (version >= Versions.Kit_v3)
                reader = new StreamReader(new GZipStream(CryptoReader.getReadingCryptoStream(VersionableKitFile.getKey(VersionableKitFile._seed1),
                                                                                             VersionableKitFile.getVector(VersionableKitFile._seed2),
                                                                                             stream),
                                                         CompressionMode.Decompress));
            else
                reader = new StreamReader(CryptoReader.getReadingCryptoStream(VersionableKitFile.getKey(VersionableKitFile._seed1),
                                                                              VersionableKitFile.getVector(VersionableKitFile._seed2),
                                                                              stream));
        }
    }
}
