/*
 * Holds a fixed table of the 20 standard amino acids and derives residue chemical formulas and
 * monoisotopic masses from it by one-letter code. Each lookup scans the list through getAminoAcid,
 * which throws for a code it does not find. getAminoAcidMassMap fills a shared static mass cache
 * on its first call and hands out copies of it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// One standard amino acid: its names and the chemical formula of its residue (the amino acid
    /// less one water, as it stands inside a peptide chain).
    /// </summary>
    public class ProteinogenicAminoAcid
    {
        public string Name { get; private set; }
        public string ThreeLetterCode { get; private set; }
        /// <summary>
        /// Nullable in type, but the only constructor always sets it, so the .Value reads in
        /// ProteinogenicAminoAcids succeed for every listed entry.
        /// </summary>
        public char? OneLetterCode { get; private set; }
        public string ResidueFormula { get; private set; }

        public ProteinogenicAminoAcid(string name, string threeLetterCode, char oneLetterCode, string residueFormula)
        {
            Name = name;
            ThreeLetterCode = threeLetterCode;
            OneLetterCode = oneLetterCode;
            ResidueFormula = residueFormula;
        }
    }

    /// <summary>
    /// The 20 standard proteinogenic amino acids with their residue formulas and masses.
    /// </summary>
    public static class ProteinogenicAminoAcids
    {
        /// <summary>
        /// Entries added to or removed from this list after getAminoAcidMassMap has first run do
        /// not show up in its cached masses.
        /// </summary>
        public static readonly List<ProteinogenicAminoAcid> proteinogenicAminoAcids = new List<ProteinogenicAminoAcid>
        {
            new ProteinogenicAminoAcid("Alanine", "Ala", 'A', "C3H5NO"),
            new ProteinogenicAminoAcid("Arginine", "Arg", 'R', "C6H12N4O"),
            new ProteinogenicAminoAcid("Asparagine", "Asn", 'N', "C4H6N2O2"),
            new ProteinogenicAminoAcid("Aspartic acid", "Asp", 'D', "C4H5NO3"),
            new ProteinogenicAminoAcid("Cysteine", "Cys", 'C', "C3H5NOS"),
            new ProteinogenicAminoAcid("Glutamic acid", "Glu", 'E', "C5H7NO3"),
            new ProteinogenicAminoAcid("Glutamine", "Gln", 'Q', "C5H8N2O2"),
            new ProteinogenicAminoAcid("Glycine", "Gly", 'G', "C2H3NO"),
            new ProteinogenicAminoAcid("Histidine", "His", 'H', "C6H7N3O"),
            new ProteinogenicAminoAcid("Isoleucine", "Ile", 'I', "C6H11NO"),
            new ProteinogenicAminoAcid("Leucine", "Leu", 'L', "C6H11NO"),
            new ProteinogenicAminoAcid("Lysine", "Lys", 'K', "C6H12N2O"),
            new ProteinogenicAminoAcid("Methionine", "Met", 'M', "C5H9NOS"),
            new ProteinogenicAminoAcid("Phenylalanine", "Phe", 'F', "C9H9NO"),
            new ProteinogenicAminoAcid("Proline", "Pro", 'P', "C5H7NO"),
            new ProteinogenicAminoAcid("Serine", "Ser", 'S', "C3H5NO2"),
            new ProteinogenicAminoAcid("Threonine", "Thr", 'T', "C4H7NO2"),
            new ProteinogenicAminoAcid("Tryptophan", "Trp", 'W', "C11H10N2O"),
            new ProteinogenicAminoAcid("Tyrosine", "Tyr", 'Y', "C9H9NO2"),
            new ProteinogenicAminoAcid("Valine", "Val", 'V', "C5H9NO")
        };

        /// <summary>
        /// Stays null until the first getAminoAcidMassMap call fills it; callers only ever get
        /// copies of it.
        /// </summary>
        private static Dictionary<char, double> residueMasses;

        private static ProteinogenicAminoAcid getAminoAcid(char oneLetterCode)
        {
            // A linear scan of the list; the char is lifted to char? for the comparison, and
            // matching is case-sensitive, so 'a' does not find Alanine.
            ProteinogenicAminoAcid aminoAcid = proteinogenicAminoAcids.FirstOrDefault(x => x.OneLetterCode == oneLetterCode);
            if (aminoAcid == null)
            {
                // Codes outside the table, such as 'X' or lower-case letters, end here.
                throw new ArgumentException("'" + oneLetterCode + "' is not a standard proteinogenic amino acid");
            }
            return aminoAcid;
        }

        /// <summary>
        /// A new formula on every call, so the caller may change it.
        /// </summary>
        public static ChemicalFormula getResidueChemicalFormula(char oneLetterCode)
        {
            // Throws ArgumentException through getAminoAcid for any code not in the table.
            return new ChemicalFormula(getAminoAcid(oneLetterCode).ResidueFormula);
        }

        /// <summary>
        /// Monoisotopic residue mass per one-letter code, in a new dictionary on every call.
        /// </summary>
        public static Dictionary<char, double> getAminoAcidMassMap()
        {
            if (residueMasses == null)
            {
                Dictionary<char, double> masses = new Dictionary<char, double>();
                foreach (ProteinogenicAminoAcid aminoAcid in proteinogenicAminoAcids)
                {
                    // Each mass comes from parsing the residue formula anew; Isoleucine and
                    // Leucine share C6H11NO and so get the same mass.
                    masses[aminoAcid.OneLetterCode.Value] = getResidueChemicalFormula(aminoAcid.OneLetterCode.Value).getMonoisotopicMass().Value;
                }
                // Set only after the loop finishes, so an exception while computing leaves the
                // cache null and the next call tries again.
                residueMasses = masses;
            }
            // The caller gets its own copy, so changes to the returned dictionary never reach the
            // cache.
            return new Dictionary<char, double>(residueMasses);
        }

        public static HashSet<string> getUniqueStandardProteinogenicAminoAcidOneLetterSymbols()
        {
            // One-character strings, 20 of them, since every code in the table differs.
            return new HashSet<string>(proteinogenicAminoAcids.Select(x => x.OneLetterCode.Value.ToString()));
        }
    }
}
