using ProteomicsTools.Molecule;
using ProteomicsTools.TransferObjects.Digest;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FragLib
{
    /// <summary>
    /// Computes peptide and modification masses, with optional caching of short sequences and a
    /// process-wide default instance.
    /// </summary>
    public class PeptideMasses
    {

        #region Constants (as like as possible to 1.Sequest.cs)
        public const double MASS_H = 1.00782503207;
        public const double MASS_C = 12;
        public const double MASS_N = 14.0030740048;
        public const double MASS_S = 31.972071;
        public const double MASS_O = 15.99491461956;
        public const double MASS_PROTON = 1.007276466812;
        public const double MASS_ELECTRON = 0.00054857990946;
        /// <summary>
        /// Equals one hydrogen plus one oxygen (1.00783 + 15.99491), the OH on the C-terminus.
        /// </summary>
        public const double MASS_C_TERM = 17.002739651629998;
        public const double MASS_N_TERM = 1.00782503207;
        public const double MASS_H2O = 18.0105646837;
        public const double MASS_P = 30.973762;
        public const double MASS_PER_CHARGE = 1.007276466812;
        #endregion

        #region Transformations between peptide masses and common fragment ion types
        /// <summary>
        /// Same value as DELTA_B_ION: a B ion is the peptide mass minus one water.
        /// </summary>
        public const double DELTA_LOSS_H20 = -1 * MASS_H2O;

        public const double DELTA_A_ION = -46.00547930326;

        public const double DELTA_B_ION = -18.010564683699997;

        public const double DELTA_C_ION = -0.9840155826899988;

        public const double DELTA_X_ION = 25.97926455542;

        public const double DELTA_Y_ION = 0;

        public const double DELTA_Z_ION = -17.026549101009998;
        #endregion

        // maximum size of peptides to precalculate
        // latest tests has shown huge gains in speed up to (including) size 3.
        // 4 is neglectable, 5 looks double in size and memory usage... This should
        // be tested further
        private const short MAX_BUILDING_BLOCK_SIZE = 4;

        #region Singleton
        private static PeptideMasses defaultInstance = null;

        /// <summary>
        /// Lazy creation is not locked, so concurrent first calls can each build their own
        /// instance.
        /// </summary>
        public static PeptideMasses getInstance()
        {
            if (defaultInstance == null)
            {
                defaultInstance = new PeptideMasses();
            }
            return defaultInstance;
        }
        #endregion

        #region Input Parameters
        public bool reportInvalidAminoAcids { get; set; }
        private short maxBuildingBlockSize = MAX_BUILDING_BLOCK_SIZE;
        #endregion

        #region Instance Members
        private ConcurrentDictionary<string, double> buildingBlockMasses = null;
        private object CHANGELOCK = new object();

        private AminoAcidMasses aminoAcidMasses = null;
        private ConcurrentDictionary<string, double> _modificationMasses = new ConcurrentDictionary<string, double>();
        private object MODMASS_LOCK = new object();

        /// <summary>
        /// Constructor, initializes the amino acid masses with the default setting.
        /// </summary>
        public PeptideMasses(AminoAcidMasses aaMasses = null)
        {
            // Without an argument, each instance builds its own residue table, so residues
            // registered elsewhere are unknown here.
            if (aaMasses == null)
            {
                aaMasses = new AminoAcidMasses();
            }
            aminoAcidMasses = aaMasses;
            // set default values
            reportInvalidAminoAcids = true;
            // set all environment variables
            this.aminoAcidMasses.reportInvalidAminoAcids = reportInvalidAminoAcids;
        }

        public void setAminoAcidMasses(AminoAcidMasses aaMasses)
        {
            if (aaMasses != null)
            {
                this.aminoAcidMasses = aaMasses;
                this.aminoAcidMasses.reportInvalidAminoAcids = reportInvalidAminoAcids;
            }
        }


        public ConcurrentDictionary<string, double> getBuildingBlockMasses()
        {
            ConcurrentDictionary<string, double> result = null;
            // The first call builds the entire cache eagerly, up to maxBuildingBlockSize residues.
            if (buildingBlockMasses == null)
            {
                buildingBlockMasses = new ConcurrentDictionary<string, double>();
                initializeBuildingBlockMasses(maxBuildingBlockSize, false);
            }
            result = buildingBlockMasses;
            return result;
        }

        /// <summary>
        /// Initializes the peptide masses for Amino Acid Building Blocks (using lazy initialization).
        /// </summary>
        /// <param name="maxBuildingBlockSize">
        /// the maximum size of the building blocks which should be cached. One letter alphabet
        /// lookup (size=1), two letter combination lookup (size=2) and so on. Has impact on the size of memory consumption!
        /// </param>
        /// <param name="lazyInit">
        /// false if the initialization should be run completely otherwise true, the initialization will be done lazy with the first time a mass is requested.
        /// </param>
        public void initializeBuildingBlockMasses(short maxBuildingBlockSize = MAX_BUILDING_BLOCK_SIZE, bool lazyInit = true, bool clearBuildingBlocksBefore = false)
        {
            this.maxBuildingBlockSize = maxBuildingBlockSize;
            if (clearBuildingBlocksBefore)
            {
                // Nothing to clear if the cache has not yet been created.
                buildingBlockMasses?.Clear();
            }
            if (!lazyInit)
            {
                if (buildingBlockMasses == null)
                {
                    buildingBlockMasses = new ConcurrentDictionary<string, double>();
                }
                // A cache that is already filled is kept, even if maxBuildingBlockSize has just
                // been changed.
                if (buildingBlockMasses.Count == 0)
                {
                    for (int i = 0; i < ProteinogenicAminoAcids.proteinogenicAminoAcids.Count; i++)
                    {
                        doInitialize(ProteinogenicAminoAcids.proteinogenicAminoAcids[i].OneLetterCode.Value.ToString(), maxBuildingBlockSize);
                    }
                }
            }
        }

        public double getAminoAcidMass(char aminoAcid)
        {
            return aminoAcidMasses.getAminoAcidMass(aminoAcid);
        }

        /// <summary>
        /// Initializes masses of building blocks - recursive with depth maxBuildingBlockSize parameter
        /// </summary>
        /// <param name="seq">just splitted name</param>
        /// <param name="maxBuildingBlockSize">depth, decreased every recursion</param>
        private void doInitialize(string seq, int maxBuildingBlockSize)
        {
            // Stores every prefix length from 1 to the depth. With 20 residues and depth 4, that
            // is 20+400+8000+160000 entries.
            if (maxBuildingBlockSize > 0)
            {
                if (!buildingBlockMasses.ContainsKey(seq))
                {
                    // Cached masses are stored uncharged, and the charge is added when the mass is
                    // read.
                    buildingBlockMasses[seq] = getPepMass(seq, 0);
                }
                for (int i = 0; i < ProteinogenicAminoAcids.proteinogenicAminoAcids.Count; i++)
                {
                    doInitialize(seq + ProteinogenicAminoAcids.proteinogenicAminoAcids[i].OneLetterCode, maxBuildingBlockSize - 1);
                }
            }
        }

        public double getPeptideMass(string peptide, ushort charge = 0, bool useBuildingBlocks = false)
        {
            double result = 0.0;
            // Sequences not in the cache, including modified or longer ones, fall back to a full
            // calculation.
            if (useBuildingBlocks && getBuildingBlockMasses().TryGetValue(peptide, out result))
            {
                return applyCharge(result, charge);
            }
            else
            {
                return getPepMass(peptide, charge);
            }
        }

        /// <summary>
        /// Calculates the Peptide Mass for the given String and the given Charge.
        /// </summary>
        /// <param name="peptide">the peptide string</param>
        /// <param name="charge">the charge of this peptide, 0=no change</param>
        /// <returns>-1 if there was an undefined Amino Acid</returns>
        public double getPepMass(PeptideStringSequence peptide, ushort charge = 0)
        {
            // Starts with one water for the free termini, then adds each residue.
            double mass = MASS_H2O;
            try
            {
                for (int i = 0; i < peptide.Length; i++)
                {
                    char curChar = peptide[i];
                    // U and O give -1 before any lookup; any lookup failure also gives -1 instead
                    // of an exception.
                    if (curChar == 'U' || curChar == 'O')
                    {
                        return -1;
                    }
                    mass += getAminoAcidMass(curChar);
                }
                return applyCharge(mass, charge);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Calculates the Peptide Mass for the given String and the given Charge.
        /// </summary>
        /// <param name="peptide">the peptide string</param>
        /// <param name="charge">the charge of this peptide, 0=no change</param>
        /// <returns>-1 if there was an undefined Amino Acid</returns>
        /// <exception cref="InvalidCmidParseException">thrown if a modification's mass could not be calculated or there was a missing right bracket ']'</exception>
        public double getPepMass(string peptide, ushort charge = 0)
        {
            double mass = MASS_H2O;
            for (int i = 0; i < peptide.Length; i++)
            {
                char curChar = peptide[i];
                // Underscores are terminus markers and add no mass.
                if (curChar == '_')
                {
                    // ignore
                }
                else if (curChar == '[')
                {
                    // if parsing error
                    mass += getModificationMass(peptide, i + 1, out i);
                    // Only -1 marks a missing bracket; the message then reports position 0, not
                    // the real one.
                    if (i == -1)
                    {
                        throw new InvalidCmidParseException("Missing ']' after position " + (i + 1) + " in peptide: " + peptide);
                    }
                }
                else
                {
                    mass += getAminoAcidMass(curChar);
                }
            }
            return applyCharge(mass, charge);
        }

        public static double applyCharge(double mass, ushort charge)
        {
            // Adds one proton per charge: mass 1000 at charge 2 gives 1002.01455.
            mass += MASS_PROTON * charge;
            return mass;
        }

        public static double getMass(double mz, ushort charge)
        {
            return mz - MASS_PROTON * charge;
        }


        /// <summary>
        /// Get the mass of a modification, identified by a modification string.
        /// </summary>
        /// <param name="modificationString">string to identify the modification</param>
        /// <returns>the total mass for the modification</returns>
        public double getModificationMass(string modificationString)
        {
            double mass = double.NaN;
            // Reads the cache without the lock first, then checks again inside it, so each formula
            // is parsed only once.
            if (_modificationMasses.TryGetValue(modificationString, out mass))
            {
                return mass;
            }

            lock (MODMASS_LOCK)
            {
                if (_modificationMasses.TryGetValue(modificationString, out mass))
                {
                    return mass;
                }

                double? value = null;
                value = CanonicalLinearPolyPeptide.parseDeltaChemicalFormula(modificationString)
                       .getMonoisotopicMass();
                if (value == null)
                {
                    throw new InvalidCmidParseException("Calculating mass for [" + modificationString + "] failed.");
                }
                _modificationMasses[modificationString] = (double)value;
                mass = (double)value;
            }
            return mass;
        }


        /// <summary>
        /// converts an CMID to an generic CMID-Version - the actual composition of a modification is lost, but the monoisotopic mass is preserved.
        /// in this way we can ensure valid calculations using most of the other classes, which are not able to deal with specific compositions anyway.
        /// </summary>
        /// <param name="CMID"></param>
        /// <returns>A Modifiation representing the mass of the Composition</returns>
        public string ToGenericMID(string CMID)
        {
            string result = "";
            try
            {
                List<string> parts = CanonicalLinearPolyPeptide.identifyParts(CMID);
                for (int i = 0; i < parts.Count; i++)
                {
                    // handle possible modification
                    if (parts[i].EndsWith("]"))
                    {
                        // Each modified part has the form X[...]: the residue, then the bracketed
                        // formula, whose text starts at index 2.
                        string modificationString = parts[i].Substring(2, parts[i].Length - 3);
                        double? modificationMass = getModificationMass(modificationString);
                        result += parts[i][0] + "[" + ChemicalFormula.ToIntMidString((double)modificationMass) + "]";
                    }
                    else
                    {
                        result += parts[i][0];
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are printed and then passed on to the caller.
                System.Console.WriteLine(e);
                throw;
            }
            return result;
        }

        private double getModificationMass(string peptide, int iAfterOpeningBracket, out int iAtClosingBracket)
        {
            iAtClosingBracket = peptide.IndexOf(']', iAfterOpeningBracket);
            if (iAtClosingBracket == -1)
            {
                return 0;
            }
            return getModificationMass(peptide.Substring(iAfterOpeningBracket, iAtClosingBracket - iAfterOpeningBracket));
        }

        /// <summary>
        /// A charge of 0 divides by zero and gives infinity or NaN; getPepMass already includes the
        /// protons.
        /// </summary>
        public double getPepMz(string peptide, ushort charge) => getPepMass(peptide, charge) / charge;

        public double getPepMz(PeptideStringSequence peptide, ushort charge) => getPepMass(peptide, charge) / charge;
        #endregion
    }
}
