using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptoStream_NS
{
    /// <summary>
    /// Writes text lines (UTF-8) encrypted with AES-256 (CBC, PKCS7) under a 32-byte key and a 16-byte
    /// vector; CryptoReader reads them back. FlushFinal writes the last, padded block.
    /// </summary>
    public class CryptoWriter
    {
        private CryptoStream cryptoStream;
        private StreamWriter writer;
        private bool finalFlushed = false;

        public CryptoWriter(byte[] key, byte[] vector, Stream target)
        {
            this.cryptoStream = (CryptoStream)CryptoWriter.getCreatingCryptoStream(key, vector, target);
            this.writer = new StreamWriter(this.cryptoStream, new UTF8Encoding(false));
        }

        internal static SymmetricAlgorithm createAlgorithm(byte[] key, byte[] vector)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = vector;
            return aes;
        }

        /// <summary>
        /// A CryptoStream that encrypts what is written to it into the given stream.
        /// </summary>
        public static Stream getCreatingCryptoStream(byte[] key, byte[] vector, Stream target)
        {
            return new CryptoStream(target, CryptoWriter.createAlgorithm(key, vector).CreateEncryptor(), CryptoStreamMode.Write);
        }

        public void WriteLine(string line)
        {
            this.writer.WriteLine(line);
        }

        public void Flush()
        {
            this.writer.Flush();
        }

        /// <summary>
        /// Writes the buffered text and the final padded block; nothing may be written afterwards.
        /// </summary>
        public void FlushFinal()
        {
            if (!this.finalFlushed)
            {
                this.writer.Flush();
                this.cryptoStream.FlushFinalBlock();
                this.finalFlushed = true;
            }
        }

        /// <summary>
        /// Finishes the encrypted data and closes the target stream.
        /// </summary>
        public void Close()
        {
            this.FlushFinal();
            this.writer.Close();
        }
    }
}
