/*
 * Stores residue masses keyed by one-letter code, starting from the proteinogenic amino acid
 * table, and a parallel map from each code to the text it stands for. Modifications can be
 * registered at run time. Each new modification gets a fresh character code from 128 upward, gets
 * a mass entry, and gets a mapping back to its modification string. Lookups for unknown codes
 * either throw InvalidAminoAcidException or fall back quietly to a default, depending on
 * reportInvalidAminoAcids. Initialization and registration share one lock, so codes are handed out
 * one at a time.
 */
using ProteomicsTools.Molecule;
using System.Collections.Generic;
using System.Linq;


namespace FragLib
{
    public class AminoAcidMasses
    {
        /// <summary>
        /// Codes for registered modifications start at 128, past the single-byte ASCII range used
        /// by the built-in one-letter codes.
        /// </summary>
        private const int FIRST_CHAR_CODE_EXTERNAL = 128;

        public bool reportInvalidAminoAcids { get; set; }

        /// <summary>
        /// Guards both the initial fill and every registration, so two threads cannot claim the
        /// same new character code.
        /// </summary>
        private object REGISTRATION_LOCK = new object();
        private Dictionary<char, double> aminoAcidMasses = new Dictionary<char, double>();
        /// <summary>
        /// Incremented only under REGISTRATION_LOCK. The first registered modification gets
        /// (char)128, the second (char)129, and so on.
        /// </summary>
        private int nextCharCodeExternal = FIRST_CHAR_CODE_EXTERNAL;
        /// <summary>
        /// Maps each code to its text: built-in codes map to themselves (for example 'K' to "K"),
        /// registered codes map to the modification string exactly as it was passed in.
        /// </summary>
        public Dictionary<char, string> mappings = new Dictionary<char, string>();

        public AminoAcidMasses()
        {
            reportInvalidAminoAcids = true;
            initializeAminoAcidMasses();
        }
        /// <summary>
        /// Gets the given amino acid's mass.
        /// </summary>
        /// <param name="aminoAcid">The One-letter-code for an Amino Acid</param>
        /// <returns>The amino acid's mass</returns>
        public double getAminoAcidMass(char aminoAcid)
        {
            try
            {
                // A missing key makes the indexer throw, and the catch below turns that into
                // either an InvalidAminoAcidException or a result of 0.
                return aminoAcidMasses[aminoAcid];
            }
            catch (System.Exception ex)
            {
                if (reportInvalidAminoAcids)
                {
                    throw new InvalidAminoAcidException($"No mass for amino acid '{aminoAcid}' available.", ex);
                }
            }
            // Reached only when reportInvalidAminoAcids is false, so an unknown code adds nothing
            // to a summed mass.
            return 0;
        }

        public void setAminoAcidMass(char aminoAcid, double mass)
        {
            // Overwrites an existing entry or adds a new one, without touching mappings.
            aminoAcidMasses[aminoAcid] = mass;
        }

        public string getMapping(char oneLetterCode)
        {
            try
            {
                return mappings[oneLetterCode];
            }
            catch (System.Exception ex)
            {
                #region if-block: reportInvalidAminoAcids
                if (reportInvalidAminoAcids)
                {
                    throw new InvalidAminoAcidException($"No mapping for amino acid '{oneLetterCode}' found.", ex);
                }
                #endregion
            }
            // When not reporting, an unknown code maps to itself, for example 'X' to "X".
            return oneLetterCode.ToString();
        }

        public Dictionary<char, double> getAll()
        {
            // Returns the live dictionary rather than a copy, so changes made by callers affect
            // every later lookup.
            return aminoAcidMasses;
        }


        /// <summary>
        /// Tries to register the given programmatic modification.
        /// </summary>
        /// <param name="modificationString">the String "_Ox_" as defined by SEQUEST.net</param>
        public char registerModificationAsOneLetterCode(string modificationString)
        {
            char result;
            lock (REGISTRATION_LOCK)
            {
                // A string that was already registered returns its earlier code, so repeated
                // registrations do not use up new codes.
                if (mappings.Values.Contains(modificationString))
                {
                    result = mappings.Keys.Where(key => mappings[key].Equals(modificationString)).First();
                }
                else
                {
                    // The string is wrapped in underscores, for example "Ox" becomes "_Ox_",
                    // before it is parsed as a peptide. The unwrapped form is the one stored in
                    // mappings.
                    string wellFormedModificationString = modificationString;
                    if (!wellFormedModificationString.StartsWith("_"))
                    {
                        wellFormedModificationString = "_" + wellFormedModificationString;
                    }
                    if (!wellFormedModificationString.EndsWith("_"))
                    {
                        wellFormedModificationString += "_";
                    }
                    double? mass = new CanonicalLinearPolyPeptide(wellFormedModificationString).getMonoisotopicMass();
                    if (mass != null)
                    {
                        char newCharCode = (char)nextCharCodeExternal++;
                        // Subtracts one water mass, the same amount PeptideMasses.getPepMass adds
                        // once per peptide. This lets the stored value be summed like any other
                        // residue.
                        aminoAcidMasses.Add(newCharCode, (double)mass - 18.01056468370);
                        mappings.Add(newCharCode, modificationString);
                        result = newCharCode;
                    }
                    else
                    {
                        throw new InvalidCmidParseException("Given modification string could not be parsed properly: " + wellFormedModificationString);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Initializes the amino acids and their masses.
        /// </summary>
        private void initializeAminoAcidMasses()
        {
            lock (REGISTRATION_LOCK)
            {
                // The dictionary is empty when the constructor calls this, so the table is loaded
                // once. Its keys also seed mappings.
                if (aminoAcidMasses.Count == 0)
                {
                    aminoAcidMasses = ProteinogenicAminoAcids.getAminoAcidMassMap();
                    foreach (char oneLetterCode in aminoAcidMasses.Keys)
                    {
                        mappings.Add(oneLetterCode, oneLetterCode.ToString());
                    }
                }
            }
        }
    }
}
