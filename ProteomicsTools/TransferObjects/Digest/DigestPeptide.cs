/*
 * Describes one peptide as a window into a protein: protein index, start offset and length, plus a
 * sequence hash and three flags packed into the single byte boolmap. The flags are read and
 * written through Util helpers keyed by a bit index. The byte[] constructor and ToByte handle the
 * same five fields in the same order. Equals, GetHashCode and ToString rest only on protein index,
 * offset and length, so two peptides with different hashes or flags still count as the same
 * peptide.
 */
using EnvironmentVariables;
using System.Linq;

namespace ProteomicsTools.TransferObjects.Digest
{
    public class DigestPeptide
    {
        /// <summary>
        /// The static constructor overwrites this with the serialised length; -1 only shows before
        /// that runs.
        /// </summary>
        public static readonly int BYTE_SIZE = -1;
        
        /// <summary>
        /// Bit positions inside boolmap; each flag property passes its own index, so the three
        /// values must stay distinct.
        /// </summary>
        private static readonly int SPECIFIC_N_INDEX = 0;
        private static readonly int SPECIFIC_C_INDEX = 1;
        private static readonly int TOGGLE_M_PEPTIDE_INDEX = 2; 
        private int proteinIndex;
        private ushort offset;
        private ushort length;
        private long sequenceHash;
        private byte boolmap;

        /// <summary>
        /// Static field initialisers run before this body, so the flag indices are already set when
        /// the dummy peptide stores its flags. The result equals ToByte's length for every other
        /// instance as long as each BinaryConverter write has a size that does not depend on the
        /// value.
        /// </summary>
        static DigestPeptide()
        {
            BYTE_SIZE = new DigestPeptide(0, 0, 0, 0, false, false).ToByte().Length;
        }

        public DigestPeptide(int proteinIndex, ushort offset, ushort length, long sequenceHash, bool specificN = false, bool specificC = false, bool isToggleMPeptide = false)
        {
            this.proteinIndex = proteinIndex;
            this.offset = offset;
            this.length = length;
            this.sequenceHash = sequenceHash;
            IsSpecificC = specificC;
            IsSpecificN = specificN;
            IsToggleMPeptide = isToggleMPeptide;
        }

        /// <summary>
        /// Copies boolmap as a whole, so all three flags carry over without going through the
        /// properties.
        /// </summary>
        public DigestPeptide(DigestPeptide digestPept)
        {
            this.proteinIndex = digestPept.proteinIndex;
            this.offset = digestPept.offset;
            this.length = digestPept.length;
            this.sequenceHash = digestPept.sequenceHash;
            this.boolmap = digestPept.boolmap;
        }

        public int ProteinIndex
        {
            get { return this.proteinIndex; }
        }


        public bool IsSpecificN
        {
            get
            {
                return Util.getBSP1Flag(SPECIFIC_N_INDEX, boolmap);
            }
            set
            {
                Util.setBSP1Flag(value, SPECIFIC_N_INDEX, ref boolmap);
            }
        }

        public bool IsSpecificC
        {
            get
            {
                return Util.getBSP1Flag(SPECIFIC_C_INDEX, boolmap);
            }
            set
            {
                Util.setBSP1Flag(value, SPECIFIC_C_INDEX, ref boolmap);
            }
        }

        public bool IsToggleMPeptide
        {
            get
            {
                return Util.getBSP1Flag(TOGGLE_M_PEPTIDE_INDEX, boolmap);
            }
            set
            {
                Util.setBSP1Flag(value, TOGGLE_M_PEPTIDE_INDEX, ref boolmap);
            }
        }

        /// <summary>
        /// True for a peptide that starts at the first residue, or for any peptide flagged
        /// IsToggleMPeptide whatever its offset.
        /// </summary>
        public bool IsProteinNTerm
        {
            get
            {
                return offset == 0 || this.IsToggleMPeptide;
            }
        }

        public ushort Offset
        {
            get { return this.offset; }
        }

        public ushort Length
        {
            get { return this.length; }
        }

        public long SequenceHash
        {
            get { return this.sequenceHash; }
        }

        /// <summary>
        /// Uses only offset, length and protein index, which matches Equals. Example: offset 3,
        /// length 7 and protein 5 give ((69 + 7) * 31) + 5 = 2361.
        /// </summary>
        public override int GetHashCode()
        {
            return ((23 * offset) + this.Length) * 31 + proteinIndex;
        }

        /// <summary>
        /// sequenceHash and the flags are ignored, so a peptide with other flags counts as equal
        /// and collapses into one entry of a hash set.
        /// </summary>
        public override bool Equals(object obj)
        {
            DigestPeptide digPep = obj as DigestPeptide;
            return digPep != null && (this.proteinIndex == digPep.proteinIndex) && (this.offset == digPep.offset) && (this.length == digPep.length);
        }

        /// <summary>
        /// The field order here must match the byte[] constructor: proteinIndex, offset, length,
        /// sequenceHash, boolmap.
        /// </summary>
        public byte[] ToByte()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            CachingFramework.BinaryConverter.write(stream, CachingFramework.BinaryConverter.toByte(proteinIndex));
            CachingFramework.BinaryConverter.write(stream, CachingFramework.BinaryConverter.toByte(offset));
            CachingFramework.BinaryConverter.write(stream, CachingFramework.BinaryConverter.toByte(length));
            CachingFramework.BinaryConverter.write(stream, CachingFramework.BinaryConverter.toByte(sequenceHash));
            CachingFramework.BinaryConverter.write(stream, CachingFramework.BinaryConverter.toByte(boolmap));
            byte[] buffer = stream.ToArray();
            stream.Close();
            return buffer;
        }

        /// <summary>
        /// Reads the five fields back in the order ToByte wrote them, starting at the beginning of
        /// the array; any bytes after them are not read.
        /// </summary>
        public DigestPeptide(byte[] fromBytes)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream(fromBytes);
            int tmpProteinIndex = CachingFramework.BinaryConverter.readInt(stream);
            ushort tmpOffset = CachingFramework.BinaryConverter.readUShort(stream);
            ushort tmpLength = CachingFramework.BinaryConverter.readUShort(stream);
            long tmpSeqHash = CachingFramework.BinaryConverter.readLong(stream);
            byte tmpMap = CachingFramework.BinaryConverter.readByte(stream);
            this.proteinIndex = tmpProteinIndex;
            this.offset = tmpOffset;
            this.length = tmpLength;
            this.sequenceHash = tmpSeqHash;
            this.boolmap = tmpMap;
        }

        public override string ToString()
        {
            // Example: protein 5, offset 3, length 7 gives "5_3_7"; the flags and hash are not
            // shown.
            return proteinIndex.ToString() + "_" + offset.ToString() + "_" + length.ToString();
        }
    }
}
