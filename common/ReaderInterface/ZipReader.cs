using System.IO;
using System.IO.Compression;

namespace ReaderInterface
{
    /// <summary>
    /// Reads the text lines of gzip-compressed data. Reset starts again from the stream's first
    /// byte, so the stream must be seekable for it. Close closes the stream.
    /// </summary>
    public class ZipReader : AReader
    {
        private readonly Stream source;
        private StreamReader reader;

        public ZipReader(Stream source)
        {
            this.source = source;
            reader = new StreamReader(new GZipStream(source, CompressionMode.Decompress, true));
        }

        public override void Reset()
        {
            reader.Dispose();
            source.Seek(0, SeekOrigin.Begin);
            reader = new StreamReader(new GZipStream(source, CompressionMode.Decompress, true));
        }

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

        public override string ReadLine()
        {
            return reader.ReadLine();
        }

        public override void Close()
        {
            reader.Dispose();
            source.Dispose();
        }
    }
}
