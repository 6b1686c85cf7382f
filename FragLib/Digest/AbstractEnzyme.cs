using FragLib.Digest.Modifications;
using FragLib.TransferObjects;
using ProteomicsTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FragLib.Digest {
    
    /// <summary>
    /// Base for proteases: subclasses define cleavage sites, and this class turns them into peptide
    /// sets with missed and semi-specific cleavages, modification expansion and mass and charge
    /// filtering.
    /// </summary>
    public abstract class AbstractEnzyme {

        

        public AbstractEnzyme(string name, string shortDesc) {
            this.name = name;
            this.shortDescription = shortDesc;
        }
    
        /// <summary>
        /// Returns the index of the last residue before the next cut at or after lastIndex, or a
        /// negative value when no site remains; the digest loops treat negative as "take the rest
        /// of the sequence".
        /// </summary>
        protected abstract int indexOfNextCleavageSite(String sequence, int lastIndex);
        protected abstract bool isPeptideEndCleavageSpecific(String peptide, String proteinSeq);
        protected abstract bool isPeptideStartCleavageSpecific(String peptide, String proteinSeq);
        /// <summary>
        /// indexAfterCleave is the position of the first residue after the cut; implementations
        /// shown treat 0 and sequence.Length as sites, so protein ends count as cleaved.
        /// </summary>
        protected abstract bool isCleavageSite(int indexAfterCleave, String sequence);

        private PeptideMasses pMasses = new PeptideMasses(null);

        /// <summary>
        /// One flag per thread, shared by every enzyme instance on that thread; it is reset at the
        /// start of each doDigest and only ever set to true while peptides are added, so the digest
        /// of one protein must not interleave with another on the same thread.
        /// </summary>
        [ThreadStatic]
        private static bool proteinContainsReferencePeptide = true;
        private HashSet<string> referencePeptides = null;
        public HashSet<string> ReferencePeptides {
            get { return referencePeptides; }
            set { referencePeptides = value; }
        }

        public void setAminoAcidMasses(AminoAcidMasses aaMasses) {
            this.pMasses.setAminoAcidMasses(aaMasses);
        }

        /// <summary>
        /// Searches the executing, calling and entry assemblies (the executing one again in hosts
        /// without an entry assembly, such as test runners) for AbstractEnzyme subclasses and
        /// returns the first whose name matches, ignoring case; null when none matches or the name
        /// is null.
        /// </summary>
        public static AbstractEnzyme getProtease(string enzymeName) {
            if (enzymeName == null) { return null; }
            List<Type> allTypes = new List<Type>();
            allTypes.AddRange(Assembly.GetExecutingAssembly().GetTypes()); 
            allTypes.AddRange(Assembly.GetCallingAssembly().GetTypes()); 
            allTypes.AddRange((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetTypes());
            foreach (Type type in allTypes) {
                if (type.IsSubclassOf(typeof(AbstractEnzyme))) {
                    // Each candidate type is created to read its name, so every subclass needs a
                    // public parameterless constructor or this throws.
                    AbstractEnzyme o = (AbstractEnzyme)Activator.CreateInstance(type);
                    if (o.name.Equals(enzymeName, StringComparison.InvariantCultureIgnoreCase)) {
                        return o;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same type can come from more than one of the three assemblies, so existingTypes
        /// keeps one instance per type.
        /// </summary>
        public static List<AbstractEnzyme> getProteases() {
            List<Type> allTypes = new List<Type>();
            List<Type> existingTypes = new List<Type>();
            List<AbstractEnzyme> proteases = new List<AbstractEnzyme>();
            allTypes.AddRange(Assembly.GetExecutingAssembly().GetTypes());
            allTypes.AddRange(Assembly.GetCallingAssembly().GetTypes());
            allTypes.AddRange((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetTypes());

            foreach (Type type in allTypes) {
                if (type.IsSubclassOf(typeof(AbstractEnzyme))) {
                    if (!existingTypes.Contains(type)) {
                        AbstractEnzyme o = (AbstractEnzyme)Activator.CreateInstance(type);
                        proteases.Add(o);
                        existingTypes.Add(type);
                    }
                }
            }
            return proteases;
        }

        public CleavedProtein digest(Protein p, DigestOptions options) {
            CleavedProtein cp = new CleavedProtein(p);
            cp.Peptides = doDigest(cp.Sequence, options);
            return cp;
        }

        public HashSet<Peptide> digest(String sequence, DigestOptions options) {
            return doDigest(sequence, options);
        }

        public String name { get; private set; }
        public String shortDescription { get; private set; }
        
        /// <summary>
        /// Finds the next aa not followed by P; an aa in the last position still counts because
        /// nothing follows it. For "AKPKA" with aa "K" the result is 3.
        /// </summary>
        protected int indexOfNextNoP(string sequence, string aa, int lastI) {
            int index = sequence.IndexOf(aa, lastI);
            while (index >= 0) {
                if (index + 1 < sequence.Length) {
                    if (sequence[index + 1].Equals('P')) {
                        index = sequence.IndexOf(aa, index + 1);
                        continue;
                    }
                }
                break;
            }
            return index;
        }

        /// <summary>
        /// Performs the digest and calls the handling methods
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private HashSet<Peptide> doDigest(String sequence, DigestOptions options) {
            HashSet<Peptide> peptides = null;
            // Cleared before any peptide is added, so the result below reflects only this protein.
            proteinContainsReferencePeptide = false;
            
            if (options.IncludeSemiCleavedPeptides) {
                peptides = doDigestWithSemiCleaved(sequence, options);
            } else if (options.MaxMissedCleavageSites > 0) {
                peptides = doFullDigestWithMissedCleavages(sequence, options);
            } else {
                peptides = doSimpleDigest(sequence, options);
            }


            // With reference peptides set, a protein that yields none of them gives an empty set;
            // the peptides are still generated first.
            return (referencePeptides != null && proteinContainsReferencePeptide == false) ?
                new HashSet<Peptide>() : peptides;
        }

        /// <summary>
        /// Simple digest without considering missed cleavages or semicleaved results
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private HashSet<Peptide> doSimpleDigest(String sequence, DigestOptions options) {
            Dictionary<Peptide, Peptide> peptides = new Dictionary<Peptide, Peptide>();
            int cleavedEndIndex = 0;
            bool stop = false;
            // The loop also stops once the index reaches the sequence end; a negative index makes
            // curLenght zero or less, which is how the C-terminal remainder is taken.
            for (int i = indexOfNextCleavageSite(sequence, cleavedEndIndex); i < sequence.Length && !stop; i = indexOfNextCleavageSite(sequence, cleavedEndIndex)) {
                int curLenght = i - cleavedEndIndex + 1;
                // No site left: take everything from cleavedEndIndex to the end and stop after
                // this peptide. For length 10 and cleavedEndIndex 6 this gives 4 residues.
                if (curLenght <= 0) {
                    curLenght = sequence.Length - cleavedEndIndex;
                    stop = true;
                }

                if (options.isPeptideLengthOk(curLenght)) {
                    addPeptidesIfOkWithLengthCheck(ref peptides, options, sequence.Substring(cleavedEndIndex, curLenght), (cleavedEndIndex == 0), ((cleavedEndIndex + curLenght) == sequence.Length));
                }

                // The next peptide begins right after the residue at the cut.
                cleavedEndIndex = i + 1;
            }
            return new HashSet<Peptide>(peptides.Keys);
        }

        /// <summary>
        /// Full digest including missed cleavages
        /// </summary>
        /// <remarks>also generates the final peptide sequences which take Modifications and ambiguity into account</remarks>
        /// <param name="sequence"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private HashSet<Peptide> doFullDigestWithMissedCleavages(String sequence, DigestOptions options) {
            Dictionary<Peptide, Peptide> peptides = new Dictionary<Peptide, Peptide>();

            bool stop = false;
            bool max_stop = false;
            // cleaveStart keeps the start positions of the last MaxMissedCleavageSites + 1 pieces,
            // newest in slot 0, so every end j is paired with each start that is up to that many
            // sites back.
            int[] cleaveStart = new int[options.MaxMissedCleavageSites + 1];
            cleaveStart[0] = 0;
            int current = 0;
            for (int i = sequence.Length, j = indexOfNextCleavageSite(sequence, cleaveStart[0]); j < i && stop == false; j = indexOfNextCleavageSite(sequence, cleaveStart[0])) {
                int tempStart = cleaveStart[0];
                for (int iter = 0; iter <= current && max_stop == false; ++iter) {
                    int tempLength = j - tempStart + 1;
                    // Negative j means no site remains, so the peptides run to the end of the
                    // protein; zero length means the previous site was the last residue and
                    // nothing is left.
                    if (tempLength <= 0) {
                        tempLength = i - tempStart;
                        stop = true;
                        if (tempLength == 0) {
                            break;
                        }
                    }

                    if (options.isPeptideLengthOk(tempLength)) {
                        String peptideSeq = sequence.Substring(tempStart, tempLength);
                        addPeptidesIfOkWithLengthCheck(ref peptides, options, peptideSeq, (tempStart == 0), (tempStart + tempLength == sequence.Length));
                    }

                    //cycle cleavage sites
                    if (iter + 1 < cleaveStart.Length) {
                        // Swaps the current start into the next slot while reading the older
                        // start, which shifts the window by one slot per iteration without a
                        // separate copy.
                        int tempEnd = tempStart;
                        tempStart = cleaveStart[iter + 1];
                        cleaveStart[iter + 1] = tempEnd;
                    }
                }
                //inc mc count
                if (current < options.MaxMissedCleavageSites) {
                    ++current;
                }
                // Must come after the inner loop, which still reads the old slot 0 as the first
                // start.
                cleaveStart[0] = j + 1;
            }
            return new HashSet<Peptide>(peptides.Keys);
        }


        /// <summary>
        /// Full digest including semicleaved and missed cleavages
        /// </summary>
        /// <remarks>also generates the final peptide sequences which take Modifications and ambiguity into account</remarks>
        /// <param name="sequence"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private HashSet<Peptide> doDigestWithSemiCleaved(String sequence, DigestOptions options) {
            Dictionary<Peptide, Peptide> peptides = new Dictionary<Peptide, Peptide>();

            //generate sequences with N-Term based indexing
            string[] sq = new string[options.MaxMissedCleavageSites + 1];
            //generate sequence with C-Term based indexing
            string[] rsq = new string[options.MaxMissedCleavageSites + 1];

            int currentIndex = -1;
            int currentIndexCterm = -1;

            sq[0] = "";
            rsq[0] = "";
            bool pc = true, rpc = true;
            //generate sequences
            for (int i = 0, j = sequence.Length - 1; i < sequence.Length; i++, j--) {
                //create N-Term dependent sequences
                if (isCleavageSite(i, sequence)) {
                    //inc missed cleavage count if not max
                    if (currentIndex < sq.Length - 1)
                        ++currentIndex;
                    //shift sequences to make room for new sequence
                    for (int iter = currentIndex; iter >= 0; --iter) {
                        // Shifting from the top down drops the oldest sequence once the array is
                        // full; slot 0 is then restarted empty for the new cut.
                        if (iter - 1 >= 0) {
                            sq[iter] = sq[iter - 1];
                        }
                    }
                    sq[0] = "";
                }

                //attach the next amino acid to all N-Term dependent sequences
                for (int iter = 0; iter <= currentIndex; ++iter) {
                    sq[iter] += sequence[i].ToString();
                    // sq[iter].Length - i == 1 is true only when the sequence started at position
                    // 0, that is at the protein N-terminus.
                    addPeptidesIfOkWithLengthCheck(ref peptides, options, sq[iter], (sq[iter].Length - i == 1), ((i + 1) == sequence.Length));
                }

                //create C-Term dependent sequences
                pc = rpc;
                rpc = isCleavageSite(j, sequence);

                if (pc) {
                    //inc missed cleavage count
                    if (currentIndexCterm < rsq.Length - 1)
                        ++currentIndexCterm;
                    //shift sequences to make room for new sequence
                    for (int iter = currentIndexCterm; iter >= 0; --iter) {
                        if (iter - 1 >= 0) {
                            rsq[iter] = rsq[iter - 1];
                        }
                    }
                    rsq[0] = "";
                }

                //attach the next amino acid to all C-Term dependent sequences
                for (int iter = 0; iter <= currentIndexCterm; ++iter) {
                    rsq[iter] = sequence[j].ToString() + rsq[iter];
                    // Sequences whose left edge is itself a site are skipped, since the N-terminal
                    // pass already produced them; this avoids doubling fully cleaved peptides.
                    if (!rpc)
                        addPeptidesIfOkWithLengthCheck(ref peptides, options, rsq[iter], false, ((j + rsq[iter].Length) == sequence.Length));
                }
            }

            return new HashSet<Peptide>(peptides.Keys);
        }

        /// <summary>
        /// Wrapper for adding peptides by length
        /// </summary>
        /// <param name="peptides">Set of peptides used for storing the information</param>
        /// <param name="options">Options containing information like Modifications</param>
        /// <param name="peptide">Current peptide to store</param>
        /// <param name="peptideIsNTerminal">Peptide originated from the N-Terminal peptide of the protein</param>
        /// <param name="peptideIsCTerminal">Peptide originated from the C-Terminal peptide of the protein</param>
        private void addPeptidesIfOkWithLengthCheck(ref Dictionary<Peptide, Peptide> peptides, DigestOptions options, string peptide, Boolean peptideIsNTerminal, Boolean peptideIsCTerminal) {
            // Without sequence modifications only the length filter applies.
            if (options.SequenceModifications == null || options.SequenceModifications.Count == 0) {
                if (options.isPeptideLengthOk(peptide.Length)) {
                    addPeptidesIfOk(ref peptides, options, peptide, peptideIsNTerminal, peptideIsCTerminal);
                }
            } else {
                Boolean isModified;
                Boolean anyIsModified = false;
                //Check if modifications apply
                foreach (AbstractSequenceModification m in options.SequenceModifications) {
                    isModified = m.PeptideRequiresModification(peptide, peptideIsNTerminal, peptideIsCTerminal);
                    string modPeptide = null;
                    if (isModified) {
                        //peptide origins from modified subsequence-> generate this modification
                        modPeptide = m.getModifiedSequence(peptide);
                        // The modified sequence can differ in length from the input, so it is
                        // checked again.
                        if (options.isPeptideLengthOk(modPeptide.Length)) {
                            addPeptidesIfOk(ref peptides, options, modPeptide, peptideIsNTerminal, peptideIsCTerminal);
                            anyIsModified = true;
                        }
                    }
                }

                //add Peptide if not modified or modification was optional
                if ((options.KeepUnmodifiedPeptides || !anyIsModified)
                    && options.isPeptideLengthOk(peptide.Length)) {
                    addPeptidesIfOk(ref peptides, options, peptide, peptideIsNTerminal, peptideIsCTerminal);
                }
            }
        }


        /// <summary>
        /// Checks amino acid modifications
        /// </summary>
        /// <param name="peptides"></param>
        /// <param name="options"></param>
        /// <param name="peptide"></param>
        /// <param name="peptideIsNTerminal"></param>
        /// <param name="peptideIsCTerminal"></param>
        private void addPeptidesIfOk(ref Dictionary<Peptide, Peptide> peptides, DigestOptions options, string peptide, Boolean peptideIsNTerminal, Boolean peptideIsCTerminal) {
            if (options.AminoAcidModifications == null || options.AminoAcidModifications.Count == 0) {
                addPeptidesIfOkNoModCheck(ref peptides, options, peptide, peptideIsNTerminal, peptideIsCTerminal);
            } else {
                //Each modification is applied to the sequences of the ones before: fixed ones give one sequence, variable ones all combinations (ambiguity)
                List<string> ambigiousIsobaricSequences = new List<string> { peptide };
                foreach (AminoAcidModification m in options.AminoAcidModifications) {
                    ambigiousIsobaricSequences = ambigiousIsobaricSequences.SelectMany(m.getModifiedSequences).ToList();
                }
                foreach (string modifiedSequence in ambigiousIsobaricSequences) {
                    addPeptidesIfOkNoModCheck(ref peptides, options, modifiedSequence, peptideIsNTerminal, peptideIsCTerminal, options.AminoAcidModifications); //generate Peptides for all ambguous modifications
                }
            }
        }

        /// <summary>
        /// Generates the peptides
        /// </summary>
        /// <param name="peptides"></param>
        /// <param name="options"></param>
        /// <param name="peptide"></param>
        /// <param name="peptideIsNTerminal"></param>
        /// <param name="peptideIsCTerminal"></param>
        /// <param name="aaMods"></param>
        private void addPeptidesIfOkNoModCheck(ref Dictionary<Peptide, Peptide> peptides, DigestOptions options, string peptide, Boolean peptideIsNTerminal, Boolean peptideIsCTerminal, List<AminoAcidModification> aaMods = null) {
            ushort[] charges;
            double[] mzs;
            // isInAnyMzAndMassRange yields one m/z per accepted charge, and each pair becomes its
            // own Peptide entry.
            if (peptide.Length > 0 && options.isInAnyMzAndMassRange(peptide, out charges, out mzs)) {
                for (int i = 0; i < charges.Length; i++) {
                    //In swissprot modified AA are annotated with full modification string (e.g. LYS(PHOSPHORYLATION))
                    //-> need to replace it with ModificationCharacter
                    string annotated = aaMods == null ? peptide : aaMods.Aggregate(peptide, (s, aaMod) => s.Replace(aaMod.ModificationCharacter.ToString(), aaMod.FullModificationString));
                    addToPeptideSet(ref peptides, new Peptide(annotated, mzs[i], charges[i]), peptideIsNTerminal, peptideIsCTerminal);
                }
            }
        }

        private void addToPeptideSet(ref Dictionary<Peptide, Peptide> peptides, Peptide newPep, Boolean peptideIsNTerminal, Boolean peptideIsCTerminal) {
            if (this.referencePeptides != null) {
                // Only set to true here; it stays true for the rest of this protein's digest.
                AbstractEnzyme.proteinContainsReferencePeptide = AbstractEnzyme.proteinContainsReferencePeptide || this.referencePeptides.Contains(newPep.Sequence);
            }
            //Dictionary is similar to a HashSet (contains unique keys)
            if (peptides.ContainsKey(newPep)) {
                peptides[newPep].AddRedundancy();
            } else {
                peptides[newPep] = newPep;
            }
        }


        /// <summary>
        /// Counts pieces produced by cutting and returns pieces minus one, the number of internal
        /// sites; null gives 0. Lowercase input is uppercased unless the caller says it already is.
        /// </summary>
        public Int32 getNumberOfCleavageSites(String sequence, Boolean sequenceIsUpperCase = false) {
            if (sequence != null) {
                if (!sequenceIsUpperCase)
                    sequence = sequence.ToUpper();

                Int32 count = 0;
                int curIndex = 0;
                Boolean stop = false;
                for (int i = indexOfNextCleavageSite(sequence, curIndex); i < sequence.Length && stop == false; i = indexOfNextCleavageSite(sequence, curIndex)) {
                    int curLenght = i - curIndex + 1;
                    if (curLenght <= 0) {
                        curLenght = sequence.Length - curIndex;
                        stop = true;
                    }

                    if (curLenght > 0) {
                        ++count;
                    }
                    curIndex = i + 1;
                }
                return count - 1;
            } else
                return 0;
        }

        /// <summary>
        /// Treats any internal cleavage site as a missed cleavage, so a peptide is expected to be
        /// one piece of a full digest.
        /// </summary>
        public Boolean hasMissedCleavages(String peptide) {
            return getNumberOfCleavageSites(peptide) > 0;
        }


        public Boolean isFullyCleavedByThis(String peptide, String proteinSeq) {
            if (proteinSeq == null || peptide == null) {
                return false;
            }

            Boolean sterm = false;
            // Every occurrence of the peptide in the protein is tried until one fits; an absent
            // peptide gives false.
            for (int i = proteinSeq.IndexOf(peptide); !sterm && i >= 0; i = proteinSeq.IndexOf(peptide, i + 1)) {
                //check if next char is aligning cleavage site
                sterm = isCleavageSite(i, proteinSeq) && isCleavageSite(i + peptide.Length, proteinSeq);
            }
            return sterm;
        }

        public Boolean isSemiCleavedByThis(String peptide, String proteinSeq) {
            if (proteinSeq == null || peptide == null) {
                return false;
            }

            Boolean sterm = false;
            for (int i = proteinSeq.IndexOf(peptide); !sterm && i >= 0; i = proteinSeq.IndexOf(peptide, i + 1)) {
                //check if exactly one of the peptide edges is a aligning cleavage site
                Boolean bOne = isCleavageSite(i, proteinSeq);
                Boolean eOne = isCleavageSite(i + peptide.Length, proteinSeq);
                // XOR: true only when exactly one edge is a site, so fully cleaved occurrences do
                // not count here.
                sterm = bOne ^ eOne;
            }
            return sterm;
        }

        public Boolean isOfThisDigest(String peptide, String proteinSeq) {
            if (peptide == null || proteinSeq == null) {
                return false; 
            }
            return isFullyCleavedByThis(peptide, proteinSeq) || isSemiCleavedByThis(peptide, proteinSeq);
        }

        public override String ToString() {
            return name + " - " + shortDescription;
        }
    }
}
