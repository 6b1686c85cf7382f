/*
 * Converts the digest options to and from a compact binary record. ToByte writes the fields in a
 * fixed order with a UTF-8 BinaryWriter: the enzyme type names, the numeric and flag settings, the
 * charges, the amino acid modifications and the sequence modification type names. Parse reads them
 * back in exactly that order, so a change to one method must be mirrored in the other. Enzymes and
 * sequence modifications are stored only by their full type name and are rebuilt with Activator,
 * so any state they hold beyond their type is lost.
 */
using FragLib.Digest;
using FragLib.Digest.Modifications;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Digestion
{
    /// <summary>
    /// FragLib's digest options under the name that the kit files use, with the byte form in which a
    /// kit stores them beside its FASTA files: the enzymes and sequence modifications by type, the
    /// numeric settings, the charges and the amino acid modifications, read back by Parse.
    /// </summary>
    public class DigestOptions : FragLib.Digest.DigestOptions
    {
        public byte[] ToByte()
        {
            // ToArray is called after the writer is disposed; disposing flushes the writer, and a
            // closed MemoryStream still returns its bytes.
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // Each list is preceded by its Int32 count so that Parse knows how many entries
                // follow; an empty list writes only a 0.
                writer.Write(this.Enzymes.Count);
                foreach (AbstractEnzyme enzyme in this.Enzymes)
                {
                    // BinaryWriter prefixes each string with its length, which ReadString relies
                    // on.
                    writer.Write(enzyme.GetType().FullName);
                }
                writer.Write(this.MaxMissedCleavageSites);
                writer.Write(this.IncludeSemiCleavedPeptides);
                writer.Write(this.CalculatePeptideMasses);
                writer.Write(this.KeepUnmodifiedPeptides);
                writer.Write(this.MinMass);
                writer.Write(this.MaxMass);
                writer.Write(this.MinMz);
                writer.Write(this.MaxMz);
                writer.Write(this.MinPeptideLength);
                writer.Write(this.MaxPeptideLength);
                List<ushort> charges = this.Charges;
                writer.Write(charges.Count);
                foreach (ushort charge in charges)
                {
                    // Each charge takes two bytes, which ReadUInt16 reads back.
                    writer.Write(charge);
                }
                writer.Write(this.AminoAcidModifications.Count);
                foreach (AminoAcidModification modification in this.AminoAcidModifications)
                {
                    // Parse reads these five values as char, string, char, bool and Int32, so the
                    // properties must keep types that write in those forms.
                    writer.Write(modification.ModifiedAminoAcid);
                    writer.Write(modification.ModificationString);
                    writer.Write(modification.ModificationCharacter);
                    writer.Write(modification.IsFixedModification);
                    // The limit is written even for fixed modifications, whose constructor in
                    // Parse ignores it.
                    writer.Write(modification.MaxVariableModificationsPerPeptide);
                }
                writer.Write(this.SequenceModifications.Count);
                foreach (AbstractSequenceModification modification in this.SequenceModifications)
                {
                    writer.Write(modification.GetType().FullName);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Reads options written by ToByte from the stream's position, leaving the stream open after them.
        /// </summary>
        public static DigestOptions Parse(Stream stream)
        {
            DigestOptions options = new DigestOptions();
            // The reader is told to leave the stream open, so the caller can keep reading the data
            // that follows the options.
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                int count = reader.ReadInt32();
                HashSet<AbstractEnzyme> enzymes = new HashSet<AbstractEnzyme>();
                for (int i = 0; i < count; i++)
                {
                    // Names are resolved in the assembly that declares AbstractEnzyme; with
                    // throwOnError set, an unknown name throws rather than yielding null.
                    enzymes.Add((AbstractEnzyme)Activator.CreateInstance(typeof(AbstractEnzyme).Assembly.GetType(reader.ReadString(), true)));
                }
                options.Enzymes = enzymes;
                options.MaxMissedCleavageSites = reader.ReadInt32();
                options.IncludeSemiCleavedPeptides = reader.ReadBoolean();
                options.CalculatePeptideMasses = reader.ReadBoolean();
                options.KeepUnmodifiedPeptides = reader.ReadBoolean();
                options.MinMass = reader.ReadDouble();
                options.MaxMass = reader.ReadDouble();
                options.MinMz = reader.ReadDouble();
                options.MaxMz = reader.ReadDouble();
                options.MinPeptideLength = reader.ReadInt32();
                options.MaxPeptideLength = reader.ReadInt32();
                count = reader.ReadInt32();
                List<ushort> charges = new List<ushort>();
                for (int i = 0; i < count; i++)
                {
                    charges.Add(reader.ReadUInt16());
                }
                options.Charges = charges;
                count = reader.ReadInt32();
                List<AminoAcidModification> modifications = new List<AminoAcidModification>();
                for (int i = 0; i < count; i++)
                {
                    char aminoAcid = reader.ReadChar();
                    string name = reader.ReadString();
                    char character = reader.ReadChar();
                    bool isFixed = reader.ReadBoolean();
                    int maxVariable = reader.ReadInt32();
                    // A fixed modification is rebuilt with the three-argument constructor, and a
                    // variable one with true and its stored limit.
                    modifications.Add(isFixed ? new AminoAcidModification(aminoAcid, name, character) : new AminoAcidModification(aminoAcid, name, character, true, maxVariable));
                }
                options.AminoAcidModifications = modifications;
                count = reader.ReadInt32();
                List<AbstractSequenceModification> sequenceModifications = new List<AbstractSequenceModification>();
                for (int i = 0; i < count; i++)
                {
                    // Sequence modification type names are also looked up in the assembly that
                    // declares AbstractEnzyme.
                    sequenceModifications.Add((AbstractSequenceModification)Activator.CreateInstance(typeof(AbstractEnzyme).Assembly.GetType(reader.ReadString(), true)));
                }
                options.SequenceModifications = sequenceModifications;
            }
            return options;
        }
    }
}

namespace Digestion.DigestTransferObject
{
}
