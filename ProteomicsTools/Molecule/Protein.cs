/*
 * Holds a protein's sequence and FASTA-derived identifiers and exposes them through IMolecule. The
 * constructors intern the identifier strings and the sequence. Mass, canonical ID and chemical
 * formula are derived on demand by wrapping the sequence in underscores and parsing it as a
 * CanonicalLinearPolyPeptide; the mass is computed once and cached.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ProteomicsTools.Parser;

namespace ProteomicsTools.Molecule
{
    public class Protein : IMolecule
    {
        public enum EDecoyTypes
        {
            NONE = 0,
            REVERSED_PROTEIN_SEQUENCE = 1
        }
        /// <summary>
        /// Set once getMass has run, even when the result was NaN, so the stored mass is reused.
        /// Changing ProteinSeq afterwards does not reset it.
        /// </summary>
        private bool massCalculated;
        public int Charge { get; set; }
        public bool Decoy { get; set; }

        public string ProteinSeq { get; set; }
        public string AccessionId { get; set; }
        public string UniprotId { get; set; }

        public string FastaId { get; set; }
        public string ProteinDesc { get; set; }
        public string GeneName { get; set; }
        public string InferenceId { get; set; }

        public string ProteinName { get; set; }
        public string Organism { get; set; }

        public EDecoyTypes DecoyType { get; set; }
        
        /// <summary>
        /// Create a Fasta protein from a protein header id, description and the sequence
        /// </summary>
        /// <param name="proteinId">Id from the protein header</param>
        /// <param name="proteinDesc">description from the protein header</param>
        /// <param name="proteinSeq">sequence</param>
        public Protein(string proteinId, string proteinDesc, string proteinSeq, bool decoy = false, EDecoyTypes decoyType = EDecoyTypes.NONE)
        {
            // string.Intern returns one shared instance per distinct value, so proteins with
            // repeated ids or sequences hold a single copy. Interned strings stay alive for the
            // life of the process.
            AccessionId = proteinId != null ? string.Intern(proteinId) : null;
            ProteinDesc = proteinDesc != null ? string.Intern(proteinDesc) : null;
            ProteinSeq = proteinSeq != null ? string.Intern(proteinSeq) : null;
            Decoy = decoy;
            DecoyType = decoyType;
        }

        public Protein(string accessionId, string uniprotId, string geneName, string proteinDesc, string proteinSeq, string fastaHeader, bool decoy = false, EDecoyTypes decoyType = EDecoyTypes.NONE)
        {
            AccessionId = accessionId != null ? string.Intern(accessionId) : null;
            UniprotId = uniprotId != null ? string.Intern(uniprotId) : null;
            GeneName = geneName != null ? string.Intern(geneName) : null;
            ProteinDesc = proteinDesc != null ? string.Intern(proteinDesc) : null;
            ProteinSeq = proteinSeq != null ? string.Intern(proteinSeq) : null;
            Decoy = decoy;
            DecoyType = decoyType;
            // FastaHeader is stored as given, without interning.
            FastaHeader = fastaHeader;
        }

        /// <summary>
        /// Purely alphabetic sequences skip parsing, so PEPTIDE becomes _PEPTIDE_. Anything else,
        /// including an empty sequence, is parsed and its CLPPIDString returned, with null on a
        /// parse failure.
        /// </summary>
        public string getCanonicalID()
        {
            if (ProteinSeq == null) return null;
            if (Regex.Match(ProteinSeq, "^[A-Za-z]+$").Success)  // Contains only characters
                return "_" + ProteinSeq + "_";
            try
            {
                var cPP = new CanonicalLinearPolyPeptide("_" + ProteinSeq + "_");
                return cPP.CLPPIDString;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns NaN when the sequence is null, when the parser reports no monoisotopic mass, or
        /// when parsing throws.
        /// </summary>
        public double getMass()
        {
            if (!massCalculated)
            {
                if (ProteinSeq == null)
                    mass = double.NaN;
                else
                    try
                    {
                        var cPP = new CanonicalLinearPolyPeptide("_" + ProteinSeq + "_");
                        var m = cPP.getMonoisotopicMass();
                        mass = m.HasValue ? m.Value : double.NaN;
                    }
                    catch (Exception)
                    {
                        mass = double.NaN;
                    }

                massCalculated = true;
            }
            return mass;
        }
        private double mass = double.NaN;

        /// <summary>
        /// For every occurrence of strippedSequence in the protein, labels each modification as its
        /// residue letter plus p + offset, where p is the 1-based position in the peptide. For TIDE
        /// in PEPTIDE at offset 3, p = 2 gives I5. No occurrence gives an empty list.
        /// </summary>
        public List<List<string>> getModificationPosition(string strippedSequence, List<int> modPositions)
        {
            var indexes = ParserUtil.allIndexesOf(ProteinSeq, strippedSequence);
            var l = new List<List<string>>();
            if (indexes.Count >= 0)
                //is subset of protein, identify the actuall modificaiton positions in the proteins
                foreach (var offset in indexes)
                {
                    var m = new List<string>();
                    foreach (var p in modPositions)
                        m.Add(strippedSequence[p - 1] + "" + (p + offset));
                    l.Add(m);
                }

            return l;
        }

        public ChemicalFormula getChemicalFormula()
        {
            // A null sequence throws MissingFieldException, and parser exceptions are rethrown to
            // the caller.
            if (ProteinSeq == null) throw new System.MissingFieldException("Chemical formula of protein cannot be determined!");
            try
            {
                var cPP = new CanonicalLinearPolyPeptide("_" + ProteinSeq + "_");
                return cPP.getChemicalFormula();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string getAminoAcidSequence()
        {
            return ProteinSeq;
        }

        public bool isDecoy()
        {
            return Decoy;
        }

        public string FastaHeader { get; set; }
    }
}
