/*
 * Reads a text file through a StreamReader that Reset opens anew at the file's start; the
 * constructor calls Reset, and each read call goes to the current reader.
 */
using System.IO;

namespace ReaderInterface
{
    /// <summary>
    /// Reads the lines of a text file; Reset opens the file again.
    /// </summary>
    public class FileReader : AReader
    {
        private readonly string path;
        private StreamReader reader;

        public FileReader(string path)
        {
            this.path = path;
            Reset();
        }

        public override void Reset()
        {
            // Releases the previous pass's handle; from the constructor the reader is still null
            // and nothing closes.
            Close();
            // ReadWrite sharing lets the file open while another process writes it.
            reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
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
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
        }
    }
}
