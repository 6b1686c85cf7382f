/*
 * Holds the settings of a protein digest: enzymes, missed cleavages, semi-cleaved peptides,
 * length, mass and m/z bounds, charges and modifications. It also answers the range checks run on
 * each peptide. Constructor arguments and setters replace a default only when they pass simple
 * checks, and every change to a mass or m/z bound recomputes one cached flag, so the range checks
 * can return true at once when no bound is set. Registering amino acid modifications builds one
 * AminoAcidMasses table, assigns each modification its character from it, and hands the table to
 * every enzyme and to the instance's own PeptideMasses. isInAnyMzAndMassRange combines these
 * parts: it computes a peptide mass at each configured charge and keeps the charges whose m/z and
 * mass both fit.
 */
using FragLib.Digest.Modifications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FragLib.Digest
{
    public class DigestOptions
    {
        
        /// <summary>
        /// _minPeptideLength, _maxPeptideLength and the default charge array use the same numbers
        /// as literals and do not read these constants, so changing a constant alone leaves the
        /// defaults unchanged.
        /// </summary>
        public const int DEFAULT_MIN_PEP_LENGTH = 6;
        public const int DEFAULT_MAX_PEP_LENGTH = 25;
        public const int DEFAULT_CHARGE = 1;

        /// <summary>
        /// A set, so adding an enzyme equal to one already held keeps just one.
        /// </summary>
        private HashSet<AbstractEnzyme> _enzymes = new HashSet<AbstractEnzyme>();
        private int _maxMissedCleavageSites = 0;
        private bool _includeSemiCleavedPeptides = false;

        /// <summary>
        /// 0 and double.MaxValue mean no bound; updateMassOrMzChecksRequirement treats only these
        /// exact values as unset.
        /// </summary>
        private double _minMass = 0;
        private double _maxMass = double.MaxValue;

        /// <summary>
        /// When false, isInMassRange and both isInMzRange overloads return true without comparing,
        /// and isInAnyMzAndMassRange skips filtering.
        /// </summary>
        private bool _massOrMzChecksRequired = false;
        private double _minMz = 0;
        private double _maxMz = double.MaxValue;

        private int _minPeptideLength = 6;
        private int _maxPeptideLength = 25;

        private bool _calculatePeptideMasses = true;

        /// <summary>
        /// Kept ascending, without duplicates and never empty: both constructors and the Charges
        /// setter leave at least the single charge 1.
        /// </summary>
        private ushort[] _charges = null;
        /// <summary>
        /// Tells isInAnyMzAndMassRange whether the middle charge of its inward walk has no partner.
        /// </summary>
        private bool _isOddNrOfCharges = true;

        private bool _keepUnmodifiedPeptides = true;
        private List<AminoAcidModification> _aminoAcidModifications = new List<AminoAcidModification>();
        private List<AbstractSequenceModification> _sequenceModifications = new List<AbstractSequenceModification>();

        /// <summary>
        /// Enzymes stay empty here; only the other constructor falls back to Trypsin.
        /// </summary>
        public DigestOptions()
        {
            _charges = new ushort[1];
            _charges[0] = 1;

        }
        /// <summary>
        /// Each argument replaces its default only when it passes the check below; for example
        /// maxPeptideLength 5 with minPeptideLength 6 fails the comparison, so the maximum stays
        /// 25.
        /// </summary>
        public DigestOptions(List<AbstractEnzyme> enzymes, List<AminoAcidModification> aminoAcidModifications, int maxMissedCleavageSites = 0, int minPeptideLength = 6, int maxPeptideLength = 25, double minMass = 0, double maxMass = double.MaxValue, double minMz = 0, double maxMz = double.MaxValue, bool includeSemiCleavedPeptides = false, params int[] charges) : this()
        {
            if (enzymes == null || enzymes.Count == 0)
            {
                _enzymes.Add(new Trypsin());
            }
            else
            {
                foreach (AbstractEnzyme enzyme in enzymes)
                {
                    _enzymes.Add(enzyme);
                }
            }
            // The caller's list itself is kept, not a copy. Registration runs after the enzymes
            // are added so that each of them receives the new mass table.
            if(aminoAcidModifications != null)
            {
                _aminoAcidModifications = aminoAcidModifications;
                registerModifications();
            }
            // Zero or negative values leave the default of 0.
            if (maxMissedCleavageSites > 0)
            {
                _maxMissedCleavageSites = maxMissedCleavageSites;
            }
            if (minPeptideLength > 0)
            {
                _minPeptideLength = minPeptideLength;
            }
            // Compared against the minimum just set, so the maximum must exceed the final minimum;
            // the mass and m/z bounds below follow the same rule.
            if (maxPeptideLength > _minPeptideLength)
            {
                _maxPeptideLength = maxPeptideLength;
            }
            if (minMass > 0)
            {
                _minMass = minMass;
            }
            if (maxMass > _minMass)
            {
                _maxMass = maxMass;
            }
            if (minMz > 0)
            {
                _minMz = minMz;
            }
            if (maxMz > _minMz)
            {
                _maxMz = maxMz;
            }
            _includeSemiCleavedPeptides = includeSemiCleavedPeptides;
            // Each int is cast to ushort and duplicates are dropped in first-seen order, e.g. (2,
            // 1, 2) gives {2, 1}, which the sort below turns into {1, 2}. With no charges given,
            // the {1} from the parameterless constructor stays.
            if (charges != null && charges.Length != 0)
            {
                List<ushort> newCharges = new List<ushort>();
                foreach (int charge in charges)
                {
                    ushort newCharge = (ushort)charge;
                    if (!newCharges.Contains(newCharge))
                    {
                        newCharges.Add(newCharge);
                    }
                }
                _charges = newCharges.ToArray();
            }
            Array.Sort(_charges);
            _isOddNrOfCharges = _charges.Length % 2 != 0;
            // Runs last so the flag sees every bound assigned above.
            updateMassOrMzChecksRequirement();
        }

        /// <summary>
        /// Each instance keeps the amino acid masses of its own modifications.
        /// </summary>
        private readonly PeptideMasses _masses = new PeptideMasses(null);

        

        /// <summary>
        /// True when any bound differs from its unset value; e.g. setting only MinMz = 400 makes it
        /// true, and then all four bounds are compared, with the unset ones passing every value.
        /// </summary>
        private void updateMassOrMzChecksRequirement()
        {
            _massOrMzChecksRequired = _minMass > 0 || _maxMass < double.MaxValue || _minMz > 0 || _maxMz < double.MaxValue;
        }

        /// <summary>
        /// Creates a fresh AminoAcidMasses on each call and overwrites each modification's
        /// ModificationCharacter with the code returned for its FullModificationString, so
        /// characters given to the AminoAcidModification constructors are replaced. The same table
        /// goes to every enzyme currently in _enzymes and to _masses.
        /// </summary>
        private void registerModifications()
        {
            AminoAcidMasses masses = new AminoAcidMasses();
            foreach(AminoAcidModification modification in _aminoAcidModifications)
            {
                modification.ModificationCharacter = masses.registerModificationAsOneLetterCode(modification.FullModificationString);
            }
            foreach (AbstractEnzyme enzyme in _enzymes)
            {
                enzyme.setAminoAcidMasses(masses);
            }
            _masses.setAminoAcidMasses(masses);
        }

        #region gettersetter

        public HashSet<AbstractEnzyme> Enzymes
        {
            get { return _enzymes; }
            // Null is ignored. Enzymes in a new set receive the modification mass table only if
            // AminoAcidModifications is assigned afterwards.
            set { if (value != null) _enzymes = value; }
        }

        public bool IncludeSemiCleavedPeptides
        {
            get { return _includeSemiCleavedPeptides; }
            set { _includeSemiCleavedPeptides = value; }
        }

        public bool CalculatePeptideMasses
        {
            get { return _calculatePeptideMasses; }
            set { _calculatePeptideMasses = value; }
        }

        public bool KeepUnmodifiedPeptides
        {
            get { return _keepUnmodifiedPeptides; }
            set { _keepUnmodifiedPeptides = value; }
        }

        /// <summary>
        /// Unlike the constructor, stores any value without a check; the two length setters below
        /// behave the same way.
        /// </summary>
        public int MaxMissedCleavageSites
        {
            get { return _maxMissedCleavageSites; }
            set { _maxMissedCleavageSites = value; }
        }

        public double MaxMass
        {
            get { return _maxMass; }
            // double.MaxValue is ignored, so once lowered, the bound cannot be made unbounded
            // again here; the flag is recomputed either way, and no comparison with MinMass is
            // made.
            set
            {
                if (value < double.MaxValue) _maxMass = value;
                updateMassOrMzChecksRequirement();
            }
        }
        public double MinMass
        {
            get { return _minMass; }
            // Values of zero or less are ignored, so the lower bound cannot be reset to 0 here.
            set
            {
                if (value > 0) _minMass = value;
                updateMassOrMzChecksRequirement();
            }
        }
        public double MaxMz
        {
            get { return _maxMz; }
            set
            {
                if (value < double.MaxValue) _maxMz = value;
                updateMassOrMzChecksRequirement();
            }
        }
        public double MinMz
        {
            get { return _minMz; }
            set
            {
                if (value > 0) _minMz = value;
                updateMassOrMzChecksRequirement();
            }
        }

        public int MaxPeptideLength
        {
            get { return _maxPeptideLength; }
            set { _maxPeptideLength = value; }
        }

        public int MinPeptideLength
        {
            get { return _minPeptideLength; }
            set { _minPeptideLength = value; }
        }

        public List<ushort> Charges
        {
            // Returns a copy, so edits to the list do not change the options.
            get { return new List<ushort>(_charges); }
            // Null or empty falls back to {1}. Other lists are sorted, and duplicates are dropped
            // as the constructor drops them.
            set
            {
                if (value == null || value.Count == 0)
                {
                    _charges = new ushort[1];
                    _charges[0] = 1;
                }
                else
                {
                    _charges = value.Distinct().ToArray();
                    Array.Sort(_charges);
                }
                // Parity must follow every change of _charges.
                _isOddNrOfCharges = _charges.Length % 2 != 0;
            }
        }

        /// <summary>
        /// Transfers the amino acid modifications to the options instance and registers them.
        /// </summary>
        public List<AminoAcidModification> AminoAcidModifications
        {
            get { return _aminoAcidModifications; }
            // Null is ignored; each assignment re-registers with a fresh table, so every
            // modification gets a newly assigned character.
            set
            {
                if (value != null)
                {
                    _aminoAcidModifications = value;
                    registerModifications();
                }
            }
        }

        /// <summary>
        /// Transfers the sequence modifications to the options instance.
        /// </summary>
        public List<AbstractSequenceModification> SequenceModifications
        {
            get { return _sequenceModifications; }
            set
            {
                if (value != null)
                {
                    _sequenceModifications = value;
                }
            }
        }
        #endregion

        #region utilityMethods
        /// <summary>
        /// Bounds are inclusive.
        /// </summary>
        public bool isInMassRange(double mass)
        {
            if (_massOrMzChecksRequired)
            {
                return _minMass <= mass && mass <= _maxMass;
            }
            return true;
        }

        /// <summary>
        /// Divides mass by charge to get m/z, e.g. 1500 at charge 2 gives 750, and checks that
        /// against the m/z bounds.
        /// </summary>
        public bool isInMzRange(double mass, int charge)
        {
            if (_massOrMzChecksRequired)
            {
                return isInMzRange(mass / charge);
            }
            return true;
        }

        public bool isInMzRange(double mz)
        {
            if (_massOrMzChecksRequired)
            {
                return _minMz <= mz && mz <= _maxMz;
            }
            return true;
        }

        /// <summary>
        /// A null sequence fails.
        /// </summary>
        public bool isPeptideLengthOk(string sequence)
        {
            if (sequence != null)
            {
                return isPeptideLengthOk(sequence.Length);
            }
            return false;
        }

        /// <summary>
        /// Inclusive; with the defaults, lengths 6 through 25 pass.
        /// </summary>
        public bool isPeptideLengthOk(int peptideLength)
        {
            return _minPeptideLength <= peptideLength && peptideLength <= _maxPeptideLength;
        }

        /// <summary>
        /// With bounds set and masses enabled, walks _charges from both ends toward the middle and
        /// computes each charge's mass once. A charge is kept when both its m/z and the mass
        /// PeptideMasses.getMass derives from it pass. Otherwise every charge is returned and the
        /// result is true.
        /// </summary>
        public bool isInAnyMzAndMassRange(string peptide, out ushort[] matchingCharges, out double[] matchingMasses)
        {
            if (_massOrMzChecksRequired && _calculatePeptideMasses)
            {
                // Number of outer steps: 3 charges give 2 steps, and 4 charges also give 2.
                int iterateOverHalfCount = (_charges.Length + 1) / 2;
                int matchingCount = 0;

                ushort[] chargesArray = new ushort[_charges.Length];
                double[] massesArray = new double[_charges.Length];
                for (int chargeIdx = 0; chargeIdx < iterateOverHalfCount; ++chargeIdx)
                {
                    // mzFactor divides the mass by the charge; a charge of 0 leaves it equal to
                    // the mass.
                    double mass = _masses.getPeptideMass(peptide, _charges[chargeIdx], false);
                    double mzFactor = mass;
                    if (_charges[chargeIdx] > 0)
                    {
                        mzFactor = mass / _charges[chargeIdx];
                    }

                    // Both the m/z and the mass bounds must hold; a hit is written at
                    // matchingCount, which counts hits only.
                    if (isInMzRange(mzFactor) && isInMassRange(PeptideMasses.getMass(mass, _charges[chargeIdx])))
                    {

                        chargesArray[matchingCount] = _charges[chargeIdx];
                        massesArray[matchingCount++] = mass;
                    }

                    // Pairs chargeIdx with its mirror n - 1 - chargeIdx. On the last step with an
                    // odd count both are the middle charge, so the mirror check is skipped: for
                    // {1, 2, 3}, step 0 checks 1 and 3, and step 1 checks only 2.
                    if (chargeIdx < iterateOverHalfCount - 1 || !_isOddNrOfCharges)
                    {
                        mass = _masses.getPeptideMass(peptide, _charges[_charges.Length - chargeIdx - 1], false);
                        if (_charges[_charges.Length - chargeIdx - 1] > 0)
                        {
                            mzFactor = mass / _charges[_charges.Length - chargeIdx - 1];
                        }

                        if (isInMzRange(mzFactor) && isInMassRange(PeptideMasses.getMass(mass, _charges[_charges.Length - chargeIdx - 1])))
                        {
                            chargesArray[matchingCount] = _charges[_charges.Length - chargeIdx - 1];
                            massesArray[matchingCount++] = mass;
                        }
                    }
                }
                // Hits keep walk order, not ascending order: if all of {1, 2, 3} fit, the result
                // is {1, 3, 2}. The arrays are trimmed to the hit count.
                if (matchingCount > 0)
                {
                    matchingCharges = new ushort[matchingCount];
                    Array.Copy(chargesArray, 0, matchingCharges, 0, matchingCount);
                    chargesArray = null;

                    matchingMasses = new double[matchingCount];
                    Array.Copy(massesArray, 0, matchingMasses, 0, matchingCount);
                    massesArray = null;
                }
                else
                {
                    // Both outputs are null when nothing fits, so callers must check the return
                    // value before reading them.
                    matchingCharges = null;
                    matchingMasses = null;
                }
                return matchingCount > 0;
            }
            else
            {
                if (_calculatePeptideMasses)
                {
                    // No filtering: each charge is reported with its computed mass.
                    matchingCharges = new ushort[_charges.Length];
                    matchingMasses = new double[_charges.Length];
                    for (int idx = 0; idx < matchingCharges.Length; ++idx)
                    {
                        double mass = 0;
                        double mzFactor = mass = _masses.getPeptideMass(peptide, _charges[idx], false);
                        if (_charges[idx] > 0)
                        {
                            mzFactor = mass / _charges[idx];
                        }

                        matchingCharges[idx] = _charges[idx];
                        matchingMasses[idx] = mass;
                    }
                }
                else
                {
                    // Masses are left at 0. BlockCopy counts bytes, so the length is the charge
                    // count times sizeof(ushort).
                    matchingCharges = new ushort[_charges.Length];
                    matchingMasses = new double[_charges.Length];
                    Buffer.BlockCopy(_charges, 0, matchingCharges, 0, _charges.Length * sizeof(ushort));
                }
                return true;
            }
        }

    


    #endregion
}


}
