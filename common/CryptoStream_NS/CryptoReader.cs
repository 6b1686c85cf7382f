using ReaderInterface;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptoStream_NS
{
    /// <summary>
    /// Reads the text lines of an AES-256 (CBC, PKCS7) encrypted stream or file, as written by CryptoWriter
    /// with the same 32-byte key and 16-byte vector. Reset starts reading again from the beginning.
    /// </summary>
    public class CryptoReader : AReader
    {
        private byte[] key;
        private byte[] vector;
        private Stream source;
        private long sourceStart;
        private string sourcePath;
        private StreamReader reader;

        /// <summary>
        /// When true, closing the reader also closes the stream it was given; a reader opened on a path
        /// always closes its file.
        /// </summary>
        public bool CloseSourceStreamOnClosing { get; set; }

        public CryptoReader(byte[] key, byte[] vector, Stream source)
        {
            this.key = key;
            this.vector = vector;
            this.source = source;
            this.sourceStart = source.CanSeek ? source.Position : 0;
            this.open();
        }

        public CryptoReader(byte[] key, byte[] vector, string path)
        {
            this.key = key;
            this.vector = vector;
            this.sourcePath = path;
            this.CloseSourceStreamOnClosing = true;
            this.open();
        }

        private void open()
        {
            if (this.sourcePath != null)
            {
                this.source = File.Open(this.sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                this.sourceStart = 0;
            }
            else if (this.source.CanSeek)
            {
                this.source.Position = this.sourceStart;
            }
            this.reader = new StreamReader(new CryptoStream(this.source, CryptoWriter.createAlgorithm(this.key, this.vector).CreateDecryptor(), CryptoStreamMode.Read, true), Encoding.UTF8);
        }

        /// <summary>
        /// A stream that decrypts what it reads from the given stream; closing it closes that stream.
        /// </summary>
        public static Stream getReadingCryptoStream(byte[] key, byte[] vector, Stream source)
        {
            return new CryptoStream(source, CryptoWriter.createAlgorithm(key, vector).CreateDecryptor(), CryptoStreamMode.Read);
        }

        public override void Reset()
        {
            this.closeReader();
            if (this.sourcePath != null)
            {
                this.source.Close();
            }
            this.open();
        }

        public override int Peek()
        {
            return this.reader.Peek();
        }

        public override int Read()
        {
            return this.reader.Read();
        }

        public override int Read(char[] buffer, int index, int count)
        {
            return this.reader.Read(buffer, index, count);
        }

        public override string ReadLine()
        {
            return this.reader.ReadLine();
        }

        public override string ReadToEnd()
        {
            return this.reader.ReadToEnd();
        }

        private void closeReader()
        {
            if (this.reader != null)
            {
                try
                {
                    this.reader.Close();
                }
                catch (CryptographicException)
                {
                    // a reader closed before the end of the data has no final block to check
                }
                this.reader = null;
            }
        }

        public override void Close()
        {
            this.closeReader();
            if (this.CloseSourceStreamOnClosing && this.source != null)
            {
                this.source.Close();
            }
        }
    }
}
