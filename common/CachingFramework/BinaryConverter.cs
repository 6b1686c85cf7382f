using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace CachingFramework
{
    /// <summary>
    /// Converts values to and from bytes for the binary file formats and caches: numbers in
    /// little-endian order, strings as UTF-16, other objects by binary serialisation. Every read loops
    /// until all asked bytes have arrived, since streams such as GZipStream return short counts, and
    /// throws EndOfStreamException when the stream ends first.
    /// </summary>
    public static class BinaryConverter
    {
        private static readonly Encoding STRINGENCODING = Encoding.Unicode;

        #region to bytes

        public static byte[] toByte(this int value)
        {
            return littleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] toByte(this uint value)
        {
            return littleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] toByte(this ushort value)
        {
            return littleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] toByte(this long value)
        {
            return littleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] toByte(this byte value)
        {
            return new byte[] { value };
        }

        public static byte[] toByte(this bool value)
        {
            return new byte[] { value ? (byte)1 : (byte)0 };
        }

        /// <summary>
        /// The UTF-16 bytes of the text; empty for null.
        /// </summary>
        public static byte[] toByte(this string value)
        {
            return value == null ? new byte[0] : STRINGENCODING.GetBytes(value);
        }

        /// <summary>
        /// The object in the binary serialisation format; readObject gives it back.
        /// </summary>
        public static byte[] objectToByte(this object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static void write(this Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        #endregion

        #region from bytes

        public static int readInt(this byte[] data)
        {
            return BitConverter.ToInt32(littleEndian(data, 4), 0);
        }

        public static long readLong(this byte[] data)
        {
            return BitConverter.ToInt64(littleEndian(data, 8), 0);
        }

        /// <summary>
        /// Decodes the first byteCount bytes as UTF-16.
        /// </summary>
        public static string readString(this byte[] data, int byteCount)
        {
            return STRINGENCODING.GetString(data, 0, byteCount);
        }

        public static string readString(this byte[] data)
        {
            return STRINGENCODING.GetString(data);
        }

        public static object readObject(this byte[] data, Type type)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return readObject(stream, type);
            }
        }

        #endregion

        #region from streams

        /// <summary>
        /// Reads exactly count bytes into buffer, which is replaced by a new array when it is too
        /// short, and returns the buffer.
        /// </summary>
        public static byte[] read(this Stream stream, ref byte[] buffer, int count)
        {
            if (buffer == null || buffer.Length < count)
            {
                buffer = new byte[count];
            }
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    throw new EndOfStreamException("Expected " + count + " bytes, the stream ended after " + done + ".");
                }
                done += n;
            }
            return buffer;
        }

        private static byte[] read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            return read(stream, ref buffer, count);
        }

        public static int readInt(this Stream stream)
        {
            return read(stream, 4).readInt();
        }

        public static uint readUInt(this Stream stream)
        {
            return BitConverter.ToUInt32(littleEndian(read(stream, 4), 4), 0);
        }

        public static ushort readUShort(this Stream stream)
        {
            return BitConverter.ToUInt16(littleEndian(read(stream, 2), 2), 0);
        }

        public static long readLong(this Stream stream)
        {
            return read(stream, 8).readLong();
        }

        public static byte readByte(this Stream stream)
        {
            return read(stream, 1)[0];
        }

        public static bool readBool(this Stream stream)
        {
            return read(stream, 1)[0] != 0;
        }

        /// <summary>
        /// Reads byteCount bytes and decodes them as UTF-16.
        /// </summary>
        public static string readString(this Stream stream, int byteCount)
        {
            return read(stream, byteCount).readString(byteCount);
        }

        /// <summary>
        /// Reads byteCount bytes and deserialises the object they hold.
        /// </summary>
        public static object readObject(this Stream stream, int byteCount, Type type)
        {
            return read(stream, byteCount).readObject(type);
        }

        /// <summary>
        /// Deserialises the object at the stream's position; it must be of the given type.
        /// </summary>
        public static object readObject(this Stream stream, Type type)
        {
            object result = new BinaryFormatter().Deserialize(stream);
            if (result != null && !type.IsInstanceOfType(result))
            {
                throw new InvalidDataException("Expected " + type + ", found " + result.GetType() + ".");
            }
            return result;
        }

        #endregion

        private static byte[] littleEndian(byte[] data)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return data;
        }

        private static byte[] littleEndian(byte[] data, int size)
        {
            if (BitConverter.IsLittleEndian)
            {
                return data;
            }
            byte[] copy = new byte[size];
            Array.Copy(data, copy, size);
            Array.Reverse(copy);
            return copy;
        }
    }
}
