/*
 * Holds an immutable offset-and-length pair for a region, plus an exception that carries only a
 * message.
 */
using System;

namespace KitFilePackageManagement.FileFormatVersions {
    public class MemoryBlock {
        public readonly long Offset;
        public readonly long Length;

        public MemoryBlock(long offset, long length) {
            Offset = offset;
            Length = length;
        }

        public override string ToString() {
            // Offset 10 with length 4 yields "10|4".
            return Offset + "|" + Length;
        }
    }

    public class VersionNotSupportedException : Exception {
        public VersionNotSupportedException(string message) : base(message) {

        }
    }
}
