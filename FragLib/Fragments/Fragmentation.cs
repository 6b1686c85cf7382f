/*
 * Computes theoretical fragment-ion m/z values for a peptide, given either as plain residues or as
 * a sequence with underscore termini and bracketed modification names. The public getFragments
 * entry points normalize input and route to getFragmentsFromStrippedSequence or
 * getFragmentsFromCmid. Both walk the sequence from both ends at once, keep running N- and
 * C-terminal neutral masses, and call doGetFragments once per fragment number. That step either
 * builds new ions per selected type, charge and modification loss (plus precursor ions at the last
 * position) and then adds neutral-loss variants through getAllLossyFragmentIons, or, in the ref
 * overload, rewrites the Mz of ions already in the caller's list. Residue and modification masses
 * come from a PeptideMasses object owned by each instance, and ion-type offsets come from a static
 * table filled once by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FragLib.TransferObjects;
using FragLib.Fragments.Settings;

using ProteomicsTools.Molecule;
using ProteomicsTools.Parser.CustomModificationParsing;
using ProteomicsTools.MSAlgorithms.Interfaces;
using System.Collections.Concurrent;
using EnvironmentVariables;

namespace FragLib.Fragments
{
    /// <summary>
    /// Instances keep no per-call state in fields: each call works on local running masses and on
    /// the list it is given or returns, while the fields are only read after construction.
    /// </summary>
    public class Fragmentation : IFragmentCalculator
    {
        /// <summary>
        /// Starting value of both running neutral sums. The b-ion offset in DELTA_IONTYPE_MASSES is
        /// almost exactly its negative, so a b ion's neutral mass is close to the bare residue sum,
        /// while a y ion (offset 0) keeps this base in full.
        /// </summary>
        private const double ION_BASE_MASS = 18.0105646837;
        /// <summary>
        /// Added once after dividing by charge in getMz: mass/charge + PROTON_MASS equals (mass +
        /// charge·PROTON_MASS)/charge, i.e. one proton per charge.
        /// </summary>
        private const double PROTON_MASS = 1.007276466812;

        /// <summary>
        /// Per-ion-type offset added to the neutral running sum in getMz, indexed by the integer
        /// value of the IonTypes member.
        /// </summary>
        private static double[] DELTA_IONTYPE_MASSES;

        static Fragmentation()
        {
            // Sized to the count of IonTypes values; each assignment below indexes by the enum's
            // integer, so that integer must be below this count or the static constructor throws.
            // Any type not assigned below keeps offset 0.
            DELTA_IONTYPE_MASSES = new double[Enum.GetValues(typeof(IonTypes)).Length];

            DELTA_IONTYPE_MASSES[(int)(IonTypes.a)] = -46.00547930326;
            DELTA_IONTYPE_MASSES[(int)(IonTypes.b)] = -18.010564683699997;
            DELTA_IONTYPE_MASSES[(int)(IonTypes.c)] = -0.9840155826899988;
            DELTA_IONTYPE_MASSES[(int)(IonTypes.x)] = 25.97926455542;
            // y and precursor both add nothing, so the same neutral mass and charge give the same
            // m/z for either type.
            DELTA_IONTYPE_MASSES[(int)(IonTypes.y)] = 0d;
            DELTA_IONTYPE_MASSES[(int)(IonTypes.z)] = -17.026549101009998;
            DELTA_IONTYPE_MASSES[(int)(IonTypes.precursor)] = 0d;
        }

        /// <summary>
        /// Shared instance built with no AminoAcidMasses argument.
        /// </summary>
        public static readonly Fragmentation DefaultInstance = new Fragmentation();

        #region members
        /// <summary>
        /// Replaced in the constructor body; this initializer only gives the field a value before
        /// that runs.
        /// </summary>
        private PeptideMasses pMs = new PeptideMasses(null);
        /// <summary>
        /// Placeholder options for the ref overload of getFragments; that path rewrites existing
        /// ions and never reads them.
        /// </summary>
        private FragmentationOptions fOptions = new FragmentationOptions(null, null, 0d, double.MaxValue, int.MaxValue, 0, true);
        /// <summary>
        /// The no-loss type: plain ions carry it, and its formula string keys the precursor entry
        /// added in doGetFragments.
        /// </summary>
        private LossType noloss = CommonFragmentLossTypesFactory.getInstance().getNoLossLossType();
        #endregion

        #region constructors

        /// <summary>
        /// aaMasses is handed to PeptideMasses, which supplies every residue and modification mass
        /// used by this instance.
        /// </summary>
        public Fragmentation(AminoAcidMasses aaMasses = null)
        {
            this.pMs = new PeptideMasses(aaMasses);
        }

        #endregion

        #region public functions

        /// <summary>
        /// Returns a new list; a null or empty peptide gives an empty list. When the options name
        /// no ion types, b and y are added to the caller's options object itself, so that change
        /// persists after the call.
        /// </summary>
        public List<FragmentIon> getFragments(
            string                      peptide,
            int                         peptideCharge,
            FragmentationOptions        fragmentationOptions,
            ModificationOptions         modificationOptions      = null
            )
        {
            List<FragmentIon> frgms = new List<FragmentIon>();

            if (peptide == null || peptide.Length == 0)
                return frgms;

            peptide = peptide.ToUpperPeptideSequence();

            //this is just an additional level of failsafety -> even if user tries to call with ion_type = none
            if (fragmentationOptions.IonTypeCount == 0)
                fragmentationOptions.AddIonTypes( new IonTypes[] { IonTypes.b, IonTypes.y } );

            // false selects building new ions from the options rather than rewriting existing
            // ones.
            getFragmentsNoParamCheck(peptide, peptideCharge, frgms, fragmentationOptions, false, modificationOptions);

            return frgms;
        }

        /// <summary>
        /// Rewrites the Mz of the ions already in fragmentIons, matching each ion to a fragment
        /// number by its Position; no ions are added or removed. Nothing happens when the peptide
        /// or the list is null or empty, and the same list reference is returned.
        /// </summary>
        public List<FragmentIon> getFragments(
           string                       peptide,
           ref List<FragmentIon>        fragmentIons,
           ModificationOptions          modificationOptions = null
           )
        {
            if (peptide != null && peptide.Length > 0 && fragmentIons != null && fragmentIons.Count > 0)
            {
                peptide = peptide.ToUpperPeptideSequence();

                getFragmentsNoParamCheck(peptide,
                    0,//doesn't play a role anyways in this case
                    fragmentIons,
                    fOptions,//doesn't play a role anyways in this case
                    true,
                    modificationOptions);
            }

            return fragmentIons;
        }

        /// <summary>
        /// Skips the null/empty check, the upper-casing and the default-ion fallback of
        /// getFragments, so peptide must be non-empty. The capacity of one slot per residue and ion
        /// type is only a start, since charges and losses add more ions.
        /// </summary>
        public List<FragmentIon> getFragmentsNoParamCheck(
            string peptide,
            int peptideCharge,
            FragmentationOptions fragmentationOptions,
            ModificationOptions modificationOptions = null
            )
        {
            List<FragmentIon> frgms = new List<FragmentIon>(peptide.Length * fragmentationOptions.IonTypeCount);

            getFragmentsNoParamCheck(peptide, peptideCharge, frgms, fragmentationOptions, false, modificationOptions);

            return frgms;
        }

        /// <summary>
        /// Forwards to the owned PeptideMasses; nothing here depends on fragmentation options.
        /// </summary>
        public string ToGenericMID(string CMID)
        {
            return this.pMs.ToGenericMID(CMID);
        }

        public double getPepMass(string peptide, ushort charge)
        {
            return pMs.getPepMass(peptide, charge);
        }
        
        /// <summary>
        /// Always parses peptide as a modified sequence, without the underscore test of the private
        /// dispatcher; the stripped sequence gives n, the number of fragment positions, and the
        /// residues used for loss positions.
        /// </summary>
        public List<FragmentIon> getFragmentsFromCMIDNoParamCheck(
            string peptide,
            int peptideCharge,
            FragmentationOptions fragmentationOptions,
            ModificationOptions modificationOptions = null
            )
        {
            string strippedSequence = getStrippedSequence(peptide);
            
            List<FragmentIon> frgms = new List<FragmentIon>(peptide.Length * fragmentationOptions.IonTypeCount);

            getFragmentsFromCmid(peptide, peptideCharge, fragmentationOptions, modificationOptions, ref frgms, false, strippedSequence);

            return frgms;
        }

        #endregion

        #region private functions
      
        /// <summary>
        /// A sequence starting with '_' and ending with '_' or ']' (a bracketed group after the
        /// C-terminal marker) is read as modified; anything else is read as plain residues. Reading
        /// index 0 needs a non-empty peptide.
        /// </summary>
        private void getFragmentsNoParamCheck(
            string                      peptide,
            int                         peptideCharge,
            List<FragmentIon>           frgms,
            FragmentationOptions        fragmentationOptions,
            bool                        useGivenFragmentListInsteadOfOptions,
            ModificationOptions         modificationOptions
            )
        {
            //maybe we are dealing with a custom modified peptide!
            if (peptide[0] == '_' && (peptide[peptide.Length - 1] == '_' || peptide[peptide.Length - 1] == ']'))
            {
                string strippedSequence = getStrippedSequence(peptide);

                getFragmentsFromCmid(peptide, peptideCharge, fragmentationOptions, modificationOptions, ref frgms, useGivenFragmentListInsteadOfOptions, strippedSequence);
            }
            else
            {
                getFragmentsFromStrippedSequence(peptide, peptideCharge, fragmentationOptions, modificationOptions, frgms, useGivenFragmentListInsteadOfOptions);
            }
        }

        /// <summary>
        /// For one terminus, holds the 1-based fragment number at which the first NH3-loss and the
        /// first H2O-loss residue occur counting from that end, so a fragment may take such a loss
        /// only if it contains that residue.
        /// </summary>
        public class CommonLossTypePositionInfo
        {
            private int nh3MinPosition;
            private int h2oMinPosition;
            private int sequenceLength;
            private bool nh3Set = false;
            private bool h2oSet = false;

            public CommonLossTypePositionInfo(int sequenceLength)
            {
                // Until set, the minima equal the full length, but the Allow methods also require
                // the flag, so an unset loss is never allowed.
                nh3MinPosition = sequenceLength;
                h2oMinPosition = sequenceLength;
                this.sequenceLength = sequenceLength;
            }

            private void setNH3Position(int ionPosition)
            {
                // First call wins, so the earliest position found by the scan is kept.
                if(!nh3Set)
                {
                    nh3MinPosition = ionPosition;
                    nh3Set = true;
                }
            }

            private void setH2OPosition(int ionPosition)
            {
                if (!h2oSet)
                {
                    h2oMinPosition = ionPosition;
                    h2oSet = true;
                }
            }

            public bool AllSet
            {
                get
                {
                    return h2oSet && nh3Set;
                }
            }

            public bool AnySet
            {
                get
                {
                    return h2oSet || nh3Set;
                }
            }

            public bool NH3Set
            {
                get
                {
                    return nh3Set;
                }
            }

            public bool H2OSet
            {
                get
                {
                    return h2oSet;
                }
            }

            public bool AllowNH3(int ionPosition)
            {
                // Example: length 10 with the first NH3 residue at position 4 from this end allows
                // positions 4 to 10 and rejects 1 to 3.
                return nh3Set && ionPosition >= nh3MinPosition && ionPosition <= sequenceLength;
            }

            public bool AllowH2O(int ionPosition)
            {
                return h2oSet && ionPosition >= h2oMinPosition && ionPosition <= sequenceLength;
            }

            #region static functions

            /// <summary>
            /// Step i reads residue i for the N side and residue length-1-i for the C side,
            /// recording i+1 as the fragment number from that end. Example: in 6 residues whose
            /// only H2O residue is at index 1, the N-side minimum is 2 and the C-side minimum is 5
            /// (reached at i=4). Returns true when any loss residue was found on either side.
            /// </summary>
            public static bool BuildLossInfo(string strippedSequence, out CommonLossTypePositionInfo nTermInfo, out CommonLossTypePositionInfo cTermInfo)
            {
                nTermInfo = new CommonLossTypePositionInfo(strippedSequence.Length);
                cTermInfo = new CommonLossTypePositionInfo(strippedSequence.Length);

                int maxIndexSequence = strippedSequence.Length - 1;

                for (int i = 0; i < strippedSequence.Length; i++)
                {
                    int revIndex = maxIndexSequence - i;
                    char aminoAcidAtFragRootPositionNTerminal = strippedSequence[i];
                    char aminoAcidAtFragRootPositionCTerminal = strippedSequence[revIndex];
                    int fragRootPositionHuman = i + 1;

                    //if all losses can be found in the sequence we quit brute force computation
                    if (!nTermInfo.NH3Set && CommonFragmentLossTypesFactory.IsNH3LossAA(aminoAcidAtFragRootPositionNTerminal))
                        nTermInfo.setNH3Position(fragRootPositionHuman);

                    if (!nTermInfo.H2OSet && CommonFragmentLossTypesFactory.IsH2OLossAA(aminoAcidAtFragRootPositionNTerminal))
                        nTermInfo.setH2OPosition(fragRootPositionHuman);

                    if (!cTermInfo.NH3Set && CommonFragmentLossTypesFactory.IsNH3LossAA(aminoAcidAtFragRootPositionCTerminal))
                        cTermInfo.setNH3Position(fragRootPositionHuman);

                    if (!cTermInfo.H2OSet && CommonFragmentLossTypesFactory.IsH2OLossAA(aminoAcidAtFragRootPositionCTerminal))
                        cTermInfo.setH2OPosition(fragRootPositionHuman);

                    // Later residues can't lower a position already found, so scanning on would
                    // change nothing.
                    if (nTermInfo.AllSet && cTermInfo.AllSet)
                        break;
                }

                // An empty sequence skips the loop, leaves both infos unset and returns false.
                return nTermInfo.AnySet || cTermInfo.AnySet;
            }

            #endregion
        }

        /// <summary>
        /// Returns only the residues: StrippedCMID with every underscore removed. Its length is the
        /// number of fragment positions. A new parser is built on each call.
        /// </summary>
        private string getStrippedSequence(string peptide)
        {
            CustomModifiedSequenceParser cMIDParser = new CustomModifiedSequenceParser(false);

            ParsingResult parseResult = cMIDParser.Parse(peptide);

            return parseResult.StrippedCMID.Replace("_", string.Empty);
        }

        /// <summary>
        /// Moves i over the N-terminal marker and one bracketed group, adding the group's mass to
        /// mnN. shift 0 looks for '[' at i itself and leaves i on the character after ']'; shift 1
        /// looks for '[' right after the residue at i and leaves i on ']', so the caller's ++i
        /// moves past it.
        /// </summary>
        private void TryMovePnterNtoCdirection(string peptide, ref int i, ref double mnN, int shift, ref string modBuf)
        {
            if (peptide[i] == '_')
                i ++;

            if (peptide[i + shift] == '[')
            {
                modBuf = "";
                // Example '_M[Ox]K_' with i on M (index 1): i moves to '[' at 2, the loop reads
                // 'Ox', and i stops on ']' at 5.
                if (shift > 0)
                    i++;
                while (peptide[++i] != ']')
                    modBuf = modBuf + peptide[i].ToString();
                if (shift == 0)
                    i++;
                mnN += this.pMs.getModificationMass(modBuf);
            }
        }

        /// <summary>
        /// Moves j leftwards over '_' markers and bracketed groups, prepending characters to
        /// rebuild each name and adding its mass to mnC. It recurses while another ']' follows, so
        /// adjacent groups are all counted, and j ends on a residue.
        /// </summary>
        private void TryMovePntrCtoNDirection(string peptide, ref int j, ref double mnC, int shift, ref string modBuf)
        {
            if (peptide[j] == '_')
                j--;

            if (peptide[j] == ']')
            {
                modBuf = "";
                while (peptide[--j] != '[')
                    modBuf = peptide[j].ToString() + modBuf;
                // Steps off '[' onto the character before the group.
                j--;
                mnC += this.pMs.getModificationMass(modBuf);
            }

            if (peptide[j] == '_')
                j--;

            if (peptide[j] == ']')
            {
                TryMovePntrCtoNDirection(peptide, ref j, ref mnC, shift, ref modBuf);
            }
        }
                
        /// <summary>
        /// i from the start collects residues and modifications into mnN, and j from the end
        /// collects them into mnC. Each pass adds one residue to each sum and emits fragment number
        /// i_N, so fragment k holds the first k residues on the N side and the last k on the C
        /// side. A modification is counted with the residue it follows, and an N-terminal one with
        /// the first residue.
        /// </summary>
        private void getFragmentsFromCmid(
            string                      peptide,
            int                         peptideCharge,
            FragmentationOptions        options,
            ModificationOptions         modificationOptions,
            ref List<FragmentIon>       frgms,
            bool                        useGivenFragmentListInsteadOfOptions,
            string                      strippedSequence
            )
        {
            int n = strippedSequence.Length;

            double mnN = ION_BASE_MASS;
            double mnC = ION_BASE_MASS;

            //get the aa number of the current ion series starting from N or C term
            int i_N = 0;
            string modBuf = "";

            try
            {
                // Example '_M[Ox]K_' (stripped 'MK', n=2): pass 1 gives mnN = base+M+Ox and mnC =
                // base+K; pass 2 adds K to mnN and Ox+M to mnC, and i_N reaches 2, the last
                // fragment.
                for (int i = 0, j = peptide.Length - 1; i < peptide.Length - 1; ++i, --j)
                {
                    //move the pointers in N/C terminal direction and collect all. possible steps there into the modification lists
                    TryMovePnterNtoCdirection(peptide, ref i, ref mnN, 0, ref modBuf);

                    // Skipping a trailing marker or group can push i to the end, as after K in
                    // '_PEK_[X]'; the guard then drops that pass so no extra fragment is made.
                    if (i < peptide.Length)
                    {
                        mnN += this.pMs.getAminoAcidMass(peptide[i]);

                        TryMovePnterNtoCdirection(peptide, ref i, ref mnN, 1, ref modBuf);

                        //we start backwards from position j in the AA and modification list
                        TryMovePntrCtoNDirection(peptide, ref j, ref mnC, 0, ref modBuf);

                        mnC += this.pMs.getAminoAcidMass(peptide[j]);

                        i_N++;

                        // n comes from the stripped sequence, so bracket and marker characters
                        // never count toward the fragment number.
                        bool isLastFragment = (i_N == n);

                        // On the last fragment the C-side sum also takes an N-terminal modification
                        // that sits before the first residue.
                        if (isLastFragment && j > 0 && peptide[j - 1] == ']')
                        {
                            // k starts on the ']' of the N-terminal group and walks back to '[' to
                            // rebuild the name.
                            int k = j - 1;
                            modBuf = "";
                            while (peptide[--k] != '[')
                                modBuf = peptide[k].ToString() + modBuf;
                            mnC += this.pMs.getModificationMass(modBuf);
                        }

                        doGetFragments(frgms, options, modificationOptions, peptideCharge, mnN, mnC, i_N, isLastFragment, useGivenFragmentListInsteadOfOptions, strippedSequence);
                    }
                }
            }
            catch (InvalidAminoAcidException exc)
            {
                // Rewraps with the whole peptide in the message and keeps the original as the
                // inner exception.
                throw new InvalidAminoAcidException("The given peptide ('" + peptide + "') contains an invalid amino acid.", exc);
            }
        }

        /// <summary>
        /// Pass i adds residue i-1 to mnN and residue Length-i to mnC, so both sums hold i residues
        /// plus the base. Example 'PEK': pass 1 gives N=P and C=K, pass 2 gives N=PE and C=EK, and
        /// pass 3 gives PEK for both, marked as the last fragment.
        /// </summary>
        private void getFragmentsFromStrippedSequence(
            string                  peptide,
            int                     peptideCharge,
            FragmentationOptions    options,
            ModificationOptions     modificationOptions,
            List<FragmentIon>       frgms,
            bool                    useGivenFragmentListInsteadOfOptions
            )
        {
            double mnN = ION_BASE_MASS;
            double mnC = ION_BASE_MASS;

            for (int i = 1; i <= peptide.Length; i++)
            {
                try
                {
                    mnN += this.pMs.getAminoAcidMass(peptide[i - 1]);
                    mnC += this.pMs.getAminoAcidMass(peptide[peptide.Length - i]);

                    doGetFragments(frgms, options, modificationOptions, peptideCharge, mnN, mnC, i, (i == peptide.Length), useGivenFragmentListInsteadOfOptions, peptide);
                }
                catch (InvalidAminoAcidException exc)
                {
                    throw new InvalidAminoAcidException("The given peptide ('" + peptide + "') contains an invalid amino acid.", exc);
                }
            }
        }

        /// <summary>
        /// The list-rewrite path ignores options, modifications, charge and sequence.
        /// </summary>
        private void doGetFragments(
            List<FragmentIon>           frgms,
            FragmentationOptions        options,
            ModificationOptions         modificationOptions,
            int                         peptideCharge,
            double                      baseMassN, 
            double                      baseMassC, 
            int                         fragmentNr, 
            bool                        isLastFragment,
            bool                        useGivenFragmentListInsteadOfOptions,
            string                      strippedSequence
            )
        {
            //if a list was given we want to find out the m/z or mod mass for the missing ones
            if (useGivenFragmentListInsteadOfOptions)
                doGetFragments(frgms, baseMassN, baseMassC, fragmentNr, isLastFragment);
            else
                doGetFragments(frgms, options, modificationOptions, peptideCharge, baseMassN, baseMassC, fragmentNr, isLastFragment, strippedSequence);
        }

        public double getPepMz(string cmid, ushort charge)
        {
            return this.pMs.getPepMz(cmid, charge);
        }

        /// <summary>
        /// Builds every new ion for one fragment number: plain and modification-loss ions of the
        /// selected types before the last position, or precursor ions at the last. It then appends
        /// them and their neutral-loss variants to frgms.
        /// </summary>
        private void doGetFragments(
            List<FragmentIon>           frgms,            
            FragmentationOptions        options,
            ModificationOptions         modificationOptions,
            int                         peptideCharge,
            double                      baseMassN, 
            double                      baseMassC, 
            int                         fragmentNr, 
            bool                        isLastFragment,
            string                      strippedSequence
            )
        {
            // Fragment numbers outside the min/max window give nothing, and this includes the
            // precursor at the last position. Losses below the minimum are still collected,
            // because the later fragments hold their residues.
            if (fragmentNr > options.MaxFragmentNumber || (fragmentNr < options.MinFragmentNumber))
            {
                if (modificationOptions != null)
                    modificationOptions.getFragmentNumberSpecificLossType(fragmentNr);
                return;
            }

            IonTypeSide ionSideRef = IonTypeSide.getInstance();

            // The 'nt' lists hold all non-precursor ions whatever their side (y, x and z
            // included), and the 'ct' lists hold only precursor ions; 'common' means no loss and
            // 'custom' means a modification-specific loss.
            List<FragmentIon> common_nt_frags = new List<FragmentIon>(6);
            List<FragmentIon> common_ct_frags = new List<FragmentIon>(6);

            List<FragmentIon> custom_nt_frags = new List<FragmentIon>(6);
            List<FragmentIon> custom_ct_frags = new List<FragmentIon>(6);

            // Loss types for this fragment number, keyed by formula string, each with the
            // direction it applies to; empty without modification options.
            Dictionary<string, LossTypeWithDirection> ntermCustomModsWithDirection = new Dictionary<string,LossTypeWithDirection>();

            if (modificationOptions != null)
                ntermCustomModsWithDirection = modificationOptions.getFragmentNumberSpecificLossType(fragmentNr);
                        
            // At the last position without allowPrecursorIon neither branch runs, so that position
            // yields no ions.
            if (isLastFragment && options.allowPrecursorIon)//for the last fragment optionally a precursor ion is allowed
            {
                // Writing by key replaces any entry with the same formula, so the loop below sees
                // the plain precursor once.
                ntermCustomModsWithDirection[noloss.LossChemicalFormulaString] = new LossTypeWithDirection(noloss, FragmentDirection.CT);
                                
                if (options.generateAllPrecursorIonLossCombinations)
                {
                    foreach (KeyValuePair<string, LossTypeWithDirection> modWithDirection in ntermCustomModsWithDirection)
                    {
                        LossType lType = modWithDirection.Value.lType;
                        FragmentDirection modDirection = modWithDirection.Value.direction;

                        // The C-side sum is used because at the last position it holds the whole
                        // peptide, N-terminal modification included.
                        if (ionSideRef.validForGivenDirection(IonTypes.precursor, modDirection))
                        {
                            double species_mass = Fragmentation.getMassAfterLoss(baseMassC, lType);
                            // Precursors are made only at the peptide charge itself, not at each
                            // lower charge.
                            double mz = getMz(species_mass, IonTypes.precursor, (ushort)peptideCharge);

                            if (options.isInMzRange(mz))
                            {
                                FragmentIon f = new FragmentIon(IonTypes.precursor, fragmentNr, mz, (ushort)peptideCharge, lType);

                                // The no-loss precursor goes to the common list, so generateNoLoss
                                // and the later loss step treat it like other plain ions.
                                if (f.LossType.CommonLossType == CommonLossTypes.None)
                                    common_ct_frags.Add(f);
                                else
                                    custom_ct_frags.Add(f);
                            }
                        }
                    }
                }
                else
                {
                    List<LossType> ntermCustomMods = new List<LossType>();
                    if(modificationOptions != null)
                        ntermCustomMods.AddRange(modificationOptions.getallUniqueModificationSpecificLossTypes());
                    ntermCustomMods.Add(noloss);

                    double species_mass = Fragmentation.getMassAfterLoss(baseMassC, noloss);
                    double mz = getMz(species_mass, IonTypes.precursor, (ushort)peptideCharge);

                    // The plain precursor is added without checking the m/z range. The noloss
                    // entry in ntermCustomMods is skipped below, so it is not added twice.
                    FragmentIon f = new FragmentIon(IonTypes.precursor, fragmentNr, mz, (ushort)peptideCharge, noloss);

                    common_ct_frags.Add(f);

                    foreach (LossType modType in ntermCustomMods)
                    {
                        if (modType == noloss)
                            continue;

                        species_mass = Fragmentation.getMassAfterLoss(baseMassC, modType);
                        mz = getMz(species_mass, IonTypes.precursor, (ushort)peptideCharge);

                        if (options.isInMzRange(mz))
                        {
                            f = new FragmentIon(IonTypes.precursor, fragmentNr, mz, (ushort)peptideCharge, modType);

                            custom_ct_frags.Add(f);
                        }
                    }
                }
            }
            else if (!isLastFragment)
            {
                // Each selected type is made at every charge from 1 up to peptideCharge; a charge
                // below 1 yields none.
                foreach (IonTypes ionRootType in options.SelectedIons)
                {
                    // y, x and z are counted from the C terminus and take the C-side sum; every
                    // other type takes the N side.
                    double base_mass = ((ionRootType == IonTypes.y || ionRootType == IonTypes.x || ionRootType == IonTypes.z) ? baseMassC : baseMassN);

                    for (ushort curCharge = 1; curCharge <= peptideCharge; curCharge++)
                    {
                        double mz = getMz(base_mass, ionRootType, curCharge);

                        //1. add the fragmentIon itself
                        if (options.isInMzRange(mz))
                        {
                            FragmentIon wo_custom_modLoss = new FragmentIon(ionRootType, fragmentNr, mz, curCharge, noloss);
                            
                            common_nt_frags.Add(wo_custom_modLoss);
                        }

                        //2. add all modification specific fragments
                        foreach (KeyValuePair<string, LossTypeWithDirection> modWithDirection in ntermCustomModsWithDirection)
                        {
                            LossType lType = modWithDirection.Value.lType;
                            FragmentDirection modDirection = modWithDirection.Value.direction;

                            double species_mass = getMassAfterLoss(base_mass, lType);

                            // A modification loss is applied only to ion types on the side its
                            // direction names.
                            if (ionSideRef.validForGivenDirection(ionRootType, modDirection))
                            {
                                mz = getMz(species_mass, ionRootType, curCharge);

                                if (options.isInMzRange(mz))
                                {
                                    FragmentIon intType_frag = new FragmentIon(ionRootType, fragmentNr, mz, curCharge, lType);

                                    custom_nt_frags.Add(intType_frag);
                                }                               
                            }
                        }
                    }
                }
            }

            // Output order: plain ions, modification-loss ions, plain precursors,
            // modification-loss precursors, then the loss variants. generateNoLoss only hides the
            // plain ions themselves; their loss variants below are still added.
            if(options.generateNoLoss)
                frgms.AddRange(common_nt_frags);

            frgms.AddRange(custom_nt_frags);

            if (options.generateNoLoss)
                frgms.AddRange(common_ct_frags);

            frgms.AddRange(custom_ct_frags);

            // Loss variants of modification-loss precursors are added only in the all-combinations
            // mode; the other groups get them whenever losses are configured.
            if (options.LossTypes.Length > 0)
            {
                frgms.AddRange(getAllLossyFragmentIons(common_nt_frags, options.LossTypes, strippedSequence));
                frgms.AddRange(getAllLossyFragmentIons(custom_nt_frags, options.LossTypes, strippedSequence));
                frgms.AddRange(getAllLossyFragmentIons(common_ct_frags, options.LossTypes, strippedSequence));

                if(options.generateAllPrecursorIonLossCombinations)
                    frgms.AddRange(getAllLossyFragmentIons(custom_ct_frags, options.LossTypes, strippedSequence));
            }
        }

        /// <summary>
        /// The set merges duplicate loss types, so each variant is made once; an empty array
        /// returns an empty list without scanning the sequence.
        /// </summary>
        public List<FragmentIon> getAllLossyFragmentIons(List<FragmentIon> fragmentIonsToEnrich, LossType[] nonModificationSpecificLosses, string strippedSequence, bool noCheck = false)
        {
            if (nonModificationSpecificLosses.Length > 0)
            {
                HashSet<LossType> nonModificationSpecificLossesSet = new HashSet<LossType>(nonModificationSpecificLosses);
                return getAllLossyFragmentIons(fragmentIonsToEnrich, nonModificationSpecificLossesSet, strippedSequence, noCheck);
            }
            else
                return new List<FragmentIon>();
        }

        /// <summary>
        /// Returns only new ions and leaves the inputs unchanged. Each ion gets one variant per
        /// allowed loss in the set, and each variant carries the ion's own loss combined with the
        /// extra one.
        /// </summary>
        public List<FragmentIon> getAllLossyFragmentIons(List<FragmentIon> fragmentIonsToEnrich, HashSet<LossType> nonModificationSpecificLosses, string strippedSequence, bool noCheck = false)
        {
            CommonLossTypePositionInfo nTermLossInfo;
            CommonLossTypePositionInfo cTermLossInfo;

            // With noCheck set, the position scan always runs. Otherwise it runs only when NH3 or
            // H2O is in the set. With neither, the unset info makes AnySet false, and only the
            // other losses in the set are made.
            if (noCheck)
            {
                // noCheck builds the positions whatever losses the set holds.
                CommonLossTypePositionInfo.BuildLossInfo(strippedSequence, out nTermLossInfo, out cTermLossInfo);
            }
            else
            {
                LossType lt_h2o_loss = CommonFragmentLossTypesFactory.getInstance().getCommonLossType(CommonLossTypes.H2O);
                LossType lt_nh3_loss = CommonFragmentLossTypesFactory.getInstance().getCommonLossType(CommonLossTypes.NH3);

                if (nonModificationSpecificLosses.Contains(lt_nh3_loss) || nonModificationSpecificLosses.Contains(lt_h2o_loss))
                {
                    CommonLossTypePositionInfo.BuildLossInfo(strippedSequence, out nTermLossInfo, out cTermLossInfo);
                }
                else
                {
                    nTermLossInfo = new CommonLossTypePositionInfo(strippedSequence.Length);
                    cTermLossInfo = new CommonLossTypePositionInfo(strippedSequence.Length);
                }
            }

            List<FragmentIon> lossyFragments = new List<FragmentIon>(fragmentIonsToEnrich.Count * nonModificationSpecificLosses.Count);

            // True when the set holds a loss that doesn't depend on specific residues; such a loss
            // can apply even when no NH3 or H2O residue occurs.
            bool hasResidueIndependentLoss = nonModificationSpecificLosses.Any(l => l != null && l.CommonLossType != CommonLossTypes.NH3 && l.CommonLossType != CommonLossTypes.H2O);

            foreach (FragmentIon baseFragment in fragmentIonsToEnrich)
            {
                // Picks the info counted from the ion's own terminus, so Position is compared with
                // positions from the same end.
                CommonLossTypePositionInfo currentPositionInfo = (baseFragment.IsAnyCTermIon() ? cTermLossInfo : nTermLossInfo);

                // If neither loss-producing residue occurs at all and the set holds no other kind
                // of loss, no lossy ions are made for this fragment.
                if (currentPositionInfo.AnySet || hasResidueIndependentLoss)
                {
                    // generate all possible lossyIons
                    foreach (LossType extraCommonLoss in nonModificationSpecificLosses)
                    {
                        // Null entries are skipped below; losses other than NH3 and H2O stay
                        // allowed at every position.
                        bool canBuildCurrentLossyLossFragment = true;

                        //H2O and NH3 losses are very special, there are only some certain amino acids that actually produce these losses
                        if (extraCommonLoss != null)
                        {
                            if (extraCommonLoss.CommonLossType == CommonLossTypes.NH3)
                            {
                                canBuildCurrentLossyLossFragment = currentPositionInfo.AllowNH3(baseFragment.Position);//only are allowed to use NH3 when ionPosition larger/eqal than any known nh3 producing amino acid position
                            }
                            else if (extraCommonLoss.CommonLossType == CommonLossTypes.H2O)
                            {
                                canBuildCurrentLossyLossFragment = currentPositionInfo.AllowH2O(baseFragment.Position);
                            }

                            if (canBuildCurrentLossyLossFragment)
                            {
                                LossType newLType;

                                // A base ion without a loss takes the extra loss as is; one that
                                // already has a loss gets a combined type from the factory.
                                newLType = (baseFragment.LossType.CommonLossType == CommonLossTypes.None) ? extraCommonLoss : CommonFragmentLossTypesFactory.getInstance().getNewLossType(new List<LossType>() { baseFragment.LossType, extraCommonLoss });

                                //we changed the LossType and need to recalculate the mz for our current peak
                                double lossyMz = baseFragment.Mz  - extraCommonLoss.DeltaMass / (double) baseFragment.Charge;

                                // Mz drops by DeltaMass/charge, because m/z = mass/charge +
                                // proton: base Mz 500.0 at charge 2 with a loss of 18.0 gives
                                // 491.0.
                                FragmentIon lossyBaseFragment = new FragmentIon(baseFragment.Type, baseFragment.Position, lossyMz, baseFragment.Charge, newLType);

                                lossyFragments.Add(lossyBaseFragment);
                            }
                        }
                    }
                }
            }

            return lossyFragments;
        }

        /// <summary>
        /// Rewrites the Mz of every listed ion whose Position equals fragmentNr, using that ion's
        /// own charge and loss. Other ions are handled in their own pass, and an ion whose Position
        /// never occurs keeps its old Mz.
        /// </summary>
        private void doGetFragments(
            List<FragmentIon>       frgms, 
            double                  baseMassN, 
            double                  baseMassC, 
            int                     fragmentNr, 
            bool                    isLastFragment
            )
        {
            foreach (FragmentIon f in frgms)
            {
                if (fragmentNr == f.Position)
                {
                    // The ion's loss is taken off both sums, and the switch picks the sum for the
                    // ion's side.
                    double mnN = getMassAfterLoss(baseMassN, f.LossType);
                    double mnC = getMassAfterLoss(baseMassC, f.LossType);

                    switch (f.Type)
                    {
                        // At the last position every type except y and precursor is set to NaN,
                        // and precursor is NaN at every other position.
                        case IonTypes.a:
                            f.Mz = isLastFragment ? double.NaN : getMz(mnN, IonTypes.a, f.Charge);
                            break;
                        case IonTypes.z:
                            f.Mz = isLastFragment ? double.NaN : getMz(mnC, IonTypes.z, f.Charge);
                            break;
                        case IonTypes.b:
                            f.Mz = isLastFragment ? double.NaN : getMz(mnN, IonTypes.b, f.Charge);
                            break;
                        case IonTypes.y:
                            f.Mz = getMz(mnC, IonTypes.y, f.Charge);
                            break;
                        case IonTypes.c:
                            f.Mz = isLastFragment ? double.NaN : getMz(mnN, IonTypes.c, f.Charge);
                            break;
                        case IonTypes.x:
                            f.Mz = isLastFragment ? double.NaN : getMz(mnC, IonTypes.x, f.Charge);
                            break;
                        case IonTypes.precursor:
                            f.Mz = isLastFragment ? getMz(mnC, IonTypes.precursor, f.Charge) : double.NaN;
                            break;
                        // Any type not listed gets NaN.
                        default:
                            f.Mz = double.NaN;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the loss's DeltaMass, so a positive DeltaMass lowers the mass.
        /// </summary>
        public static double getMassAfterLoss(double neutralFragmentMass, LossType lossType)
        {
            return neutralFragmentMass - lossType.DeltaMass;
        }

        /// <summary>
        /// Example: a b ion with residue sum R at charge 2 gives (18.0105646837 + R −
        /// 18.010564683699997)/2 + PROTON_MASS, about R/2 + PROTON_MASS.
        /// </summary>
        private double getMz(double fragmentMass, IonTypes ionType, ushort charge)
        {
            fragmentMass += DELTA_IONTYPE_MASSES[(int)ionType];//extends neutral ion mass by actual ion type (e.g proton in case if b-ion, oxygene in case of y-ion..

            return fragmentMass / charge + PROTON_MASS;// true mz 
        }

        /// <summary>
        /// Takes the loss off, divides by charge and adds one proton; no offset from
        /// DELTA_IONTYPE_MASSES is added here.
        /// </summary>
        public double getLosstypeMzFromIon(double fragmentMass, IonTypes ionType, ushort charge, LossType lType)
        {
            return getMassAfterLoss(fragmentMass, lType) / charge + PROTON_MASS;
        }

        /// <summary>
        /// Applies the loss first, then the type offset, charge and proton through the private
        /// getMz.
        /// </summary>
        public double getMz(double fragmentMass, IonTypes ionType, ushort charge, LossType lType)
        {
            return getMz(getMassAfterLoss(fragmentMass, lType), ionType, charge);
        }

        #endregion
    }
}
