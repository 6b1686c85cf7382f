using System;
using System.Linq;

namespace ProteomicsTools.TransferObjects.Digest
{
    public interface IDigestHash
    {
        /// <summary>
        /// Calculates a long hash value from the given protein sequence.
        /// A good hash function will fulfull the condition that only in a small number of times
        /// the same hash does not imply that two sequences are identical.
        /// e.g. computeHash(sequence1) = computeHash(sequence2) implies that sequence1 = sequence2
        /// in (100 - e)% of the times e.g. in 99.9% of the times
        /// </summary>
        /// <param name="proteinSequence">The sequence for which a hash value is to be computed.</param>
        /// <param name="offset">The index within proteinSequence at which to start computing a hash value.</param>
        /// <param name="length">The number of sunsequent characters to include in the evaluation.</param>
        /// <returns>The calculated hash value of the subsequence of proteinSequence</returns>
        long computeHash(String proteinSequence, int offset, int length);

        /// <summary>
        /// Calculates a long hash value from the given protein sequence.
        /// A good hash function will fulfull the condition that only in a small number of times
        /// the same hash does not imply that two sequences are identical.
        /// e.g. computeHash(sequence1) = computeHash(sequence2) implies that sequence1 = sequence2
        /// in (100 - e)% of the times e.g. in 99.9% of the times
        /// </summary>
        /// <param name="proteinSequence">The sequence for which a hash value is to be computed.</param>
        /// <returns>The calculated hash value of the subsequence of proteinSequence</returns>
        long computeHash(String proteinSequence);
    }

    /// <summary>
    /// Uses string.GetHashCode, which on .NET Framework is not guaranteed stable across runtimes or
    /// processes, so these values should not be persisted.
    /// </summary>
    public class DefaultHash : IDigestHash
    {
        #region IDigestHash Members

        public long computeHash(string sequence)
        {
            return sequence.GetHashCode();
        }

        public long computeHash(string proteinSequence, int offset, int length)
        {
            return computeHash(proteinSequence.Substring(offset, length));
        }

        #endregion
    }

    public class ProteinHash : IDigestHash
    {
        #region IDigestHash Members

        /// <summary>
        /// Characters are shifted by '@', which maps 'A' to 1.
        /// </summary>
        private static readonly UInt64 charOffset = '@';

        public long computeHash(string proteinSequence, int offset, int length)
        {
            long hash = long.MaxValue;
            for (int i = offset; i < offset + length; i++)
            {
                // Shifting by 2 per residue pushes early residues out of the 64 bits, so for long
                // peptides only roughly the last 32 residues affect the hash.
                hash ^= (int)(proteinSequence[i] - charOffset);
                hash <<= 2;
            }
            return hash;
        }

        public long computeHash(string peptideSequence)
        {
            return computeHash(peptideSequence, 0, peptideSequence.Length);
        }

        #endregion
    }

    public class FNV1 : IDigestHash
    {

        /// <summary>
        /// 64-bit FNV-1 constants: multiply after XOR. Overflow wraps, because the project does not
        /// enable checked arithmetic here.
        /// </summary>
        private static readonly UInt64 fnv_basis = 0xcbf29ce484222325; //14695981039346656037
        private static readonly UInt64 fnv_prime = 0x100000001b3;

        private static readonly UInt64 charOffset = '@';

        #region IDigestHash Members

        public long computeHash(string proteinSequence, int offset, int length)
        {
            UInt64 hash = fnv_basis;
            for (int i = offset; i < offset + length; i++)
            {
                hash ^= proteinSequence[i] - charOffset;
                hash *= fnv_prime;
            }
            return (long)hash;
        }

        public long computeHash(string peptideSequence)
        {
            return computeHash(peptideSequence, 0, peptideSequence.Length);
        }

        #endregion
    }

    /// <summary>
    /// DJB2 with hash * 33 + c; long overflow wraps silently.
    /// </summary>
    public class DJB2 : IDigestHash
    {

        private int shiftwidth = 5;

        private static readonly long charOffset = '@';

        #region IDigestHash Members

        public long computeHash(string proteinSequence, int offset, int length)
        {
            long hash = 5381;
            for (int i = offset; i < offset + length; i++)
            {
                hash = (hash << shiftwidth) + hash + (proteinSequence[i] - charOffset);
            }
            return hash;
        }

        public long computeHash(string peptideSequence)
        {
            return computeHash(peptideSequence, 0, peptideSequence.Length);
        }

        #endregion
    }

    public class RollingHash : IDigestHash
    {

        private static readonly long charOffset = '@';

        /// <summary>
        /// rollingMasks[i] has the low i+1 bits set, so index 0 is 1 and index 63 is -1.
        /// </summary>
        private static long[] rollingMasks;

        static RollingHash()
        {
            long rollingMask = 0;
            rollingMasks = new long[64];
            for (int i = 0; i < rollingMasks.Length; i++)
            {
                rollingMask = (rollingMask << 1) | 1;
                rollingMasks[i] = rollingMask;
            }
        }

        private long rollingMask = -1;
        private int shiftwidth = 1;

        public RollingHash() { }

        public RollingHash(int rollingLength)
        {
            this.shiftwidth = getShiftWidth(rollingLength);
            this.rollingMask = getRollingMask(rollingLength * this.shiftwidth);
        }


        public long getRollingMask(int length)
        {
            // The length is clamped to 1..64 before lookup; length 3 gives the mask 0b111.
            length = Math.Min(rollingMasks.Length - 1, Math.Max(0, length - 1));
            return rollingMasks[length];
        }

        public int getShiftWidth(int length)
        {
            // 64 / length, at least 1; for example length 10 gives a shift of 6. Length 0 divides
            // to infinity and gives int.MinValue, so the result is 1.
            return Math.Max(1, (int)(rollingMasks.Length / (double)length));
        }

        #region IDigestHash Members

        /// <summary>
        /// The mask and shift depend on length, so a span's hash only equals the rollingHash chain
        /// of an instance built with that same length.
        /// </summary>
        public long computeHash(string proteinSequence, int offset, int length)
        {
            long hash = 0;
            int iShiftwidth = getShiftWidth(length);
            long iRollingMask = getRollingMask(length * iShiftwidth);
            for (int i = offset; i < offset + length; i++)
            {
                hash = doRollingHash(hash, proteinSequence[i], iRollingMask, iShiftwidth);
            }
            return hash;
        }

        /// <summary>
        /// Continues a hash by one character using this instance's mask and shift; the default
        /// instance keeps all 64 bits and shifts by 1.
        /// </summary>
        public long rollingHash(long lastHash, char nextChar)
        {
            return doRollingHash(lastHash, nextChar, this.rollingMask, this.shiftwidth);
        }

        private static long doRollingHash(long lastHash, char nextChar, long mask, int shiftwidth)
        {
            return ((lastHash << shiftwidth) ^ (nextChar - charOffset)) & mask;
        }

        public long computeHash(string peptideSequence)
        {
            return computeHash(peptideSequence, 0, peptideSequence.Length);
        }

        #endregion
    }

    /// <summary>
    /// SDBM: c + (h&lt;&lt;6) + (h&lt;&lt;16) - h, which equals h*65599 + c modulo 2^64.
    /// </summary>
    public class SDBM : IDigestHash
    {

        private static readonly UInt64 charOffset = '@';

        #region IDigestHash Members

        public long computeHash(string proteinSequence, int offset, int length)
        {
            UInt64 hash = 0;
            for (int i = offset; i < offset + length; i++)
            {
                hash = (proteinSequence[i] - charOffset) + (hash << 6) + (hash << 16) - hash;
            }
            return (long)hash;
        }

        public long computeHash(string peptideSequence)
        {
            return computeHash(peptideSequence, 0, peptideSequence.Length);
        }

        #endregion
    }
}
