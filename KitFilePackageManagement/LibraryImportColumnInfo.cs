/*
 * Builds the table that matches imported column headers to transition fields.
 * initializeKeywordsAndSynonymes gathers header strings for each EnumMTFKeys value in a local
 * dictionary through add, which appends rather than replaces. It then flattens that dictionary
 * into the inherited keywords and synonymes arrays. The constructor hands STORAGE_FILE and the
 * user-label flag to the base class, and getNewInstance builds a fresh instance with whichever
 * flag it is given.
 */
using DataImportGridNS;
using static ProteomicsTools.Data.TransitionMeasurement;
using System.Collections.Generic;
using System.Linq;

namespace KitFilePackageManagement {
    /// <summary>
    /// Maps imported column headers to EnumMTFKeys; each enum name becomes a keyword and its header
    /// strings become its synonyms.
    /// </summary>
    public class LibraryImportColumnInfo : ABasicSynonymeHandlerWithStorage {
        /// <summary>
        /// Each constructor call passes this to the base class, and it is not readonly, so
        /// reassigning it affects only instances created afterwards.
        /// </summary>
        public static string STORAGE_FILE = "Columninfo.library";

        public LibraryImportColumnInfo(bool loadUserLabels = true) : base(STORAGE_FILE, loadUserLabels) { }

        /// <summary>
        /// Starts from a new dictionary on each call, so the arrays it produces hold only what the
        /// calls below register.
        /// </summary>
        protected override void initializeKeywordsAndSynonymes() {
            // Holds one entry per distinct key, however many add calls name that key.
            Dictionary<EnumMTFKeys, List<string>> labelList = new Dictionary<EnumMTFKeys, List<string>>();

            // Calls for the same key append rather than replace, so PG_ProteinName ends up with
            // both lists, duplicates included.
            add(labelList, EnumMTFKeys.RawRunName, new string[] { "R.RawFile" });
            add(labelList, EnumMTFKeys.ProteinGroupQvalue, new string[] { "PG.Qvalue" });
            add(labelList, EnumMTFKeys.RetentionTimeNormalized, new string[] { "PG.MedianiRTEmpirical", "iRT" });
            add(labelList, EnumMTFKeys.PrecursorEvidenceCount, new string[] { "PG.EvidenceCount" });
            add(labelList, EnumMTFKeys.PG_ProteinId, new string[] { "PG.BGSInferenceId", "PG.BGSProteinId", "PG.ProteinId", "PG.Protein" });
            add(labelList, EnumMTFKeys.PG_ProteinName, new string[] { "PG.BGSProteinName", "PG.ProteinName", "protein_name", "protein_label" });
            add(labelList, EnumMTFKeys.PG_GeneName, new string[] { "PG.BGSGene", "PG.BGSGenes", "PG.BGSGeneID", "PG.BGSGeneIDs", "PG.Gene", "PG.Genes", "PG.GeneID", "PG.GeneIDs", "gene_id", "geneId", "gene" });
            add(labelList, EnumMTFKeys.PG_ProteinName, new string[] { "PG.BGSProteinName", "PG.ProteinName", "protein_label", "PG.ProteinDescription" });
            add(labelList, EnumMTFKeys.ProteinDescription, new string[] { "PG.BGSProteinHeader" });
            // "PG.ProteinDescription" is also listed under PG_ProteinName, so the same header is a
            // synonym of two keywords.
            add(labelList, EnumMTFKeys.ProteinGroupDescription, new string[] { "PG.BGSProteinDescription", "PG.ProteinDescription" });
            add(labelList, EnumMTFKeys.eg_isDecoy, new string[] { "decoy" });
            add(labelList, EnumMTFKeys.DecoyAlgorithm, new string[] { "decoy_algorithm" });
            add(labelList, EnumMTFKeys.PG_Index, new string[] { "PICMID", "PG.PICMID" });
            add(labelList, EnumMTFKeys.PG_StrippedSequence, new string[] { "StrippedSequence", "stripped_sequence", "PG.StrippedSequence", "peptide_sequence" });
            add(labelList, EnumMTFKeys.PG_Method, new string[] { "workflow" });
            add(labelList, EnumMTFKeys.PG_Species, new string[] { "PG.BGSUniProtId", "PG.UniProtId" });
            // Within one key, synonyms keep the order of the add calls and of each array, e.g.
            // Precursor_Mz holds "PrecursorMz", "PG.Mz", "FG.MonoisotopicMz".
            add(labelList, EnumMTFKeys.Precursor_Mz, new string[] { "PrecursorMz", "PG.Mz", "FG.MonoisotopicMz" });
            add(labelList, EnumMTFKeys.PrecursorMonoisotopicPeakIntensity, new string[] { "PG.MS1Intensity" });
            add(labelList, EnumMTFKeys.PrecursorNormalizedMonoisotopicPeakIntensity, new string[] { "PG.NormMS1Intensity" });
            add(labelList, EnumMTFKeys.PrecursorIndex, new string[] { "clppid", "CMID", "PG.CMID", "FG.CMID" });
            add(labelList, EnumMTFKeys.PrecursorLabel, new string[] { "label" });
            add(labelList, EnumMTFKeys.Precursor_Z, new string[] { "prec_z", "PG.Charge" });
            add(labelList, EnumMTFKeys.IntPepIndex, new string[] { "PG.IntPIMID", "PG.IntPMID" });
            add(labelList, EnumMTFKeys.IntModifiedPepIdex, new string[] { "PG.IntMID" });
            add(labelList, EnumMTFKeys.PepId, new string[] { "PG.PIMID", "PG.PMID" });
            // "PG.PMID" is listed under both PepId and ModifiedPepId.
            add(labelList, EnumMTFKeys.ModifiedPepId, new string[] { "lppid", "ModifiedSequence", "PG.MoleculeId", "PG.MID", "PG.PMID" });
            add(labelList, EnumMTFKeys.Magda_FragmentMz, new string[] { "FragmentMz", "FI.TheoreticalMz" });
            add(labelList, EnumMTFKeys.Magda_FragmentId, new string[] { "transition_id", "transition id" });
            add(labelList, EnumMTFKeys.Magda_Height, new string[] { "relative_intensity", "FI.NormRelativeIntensity", "RelativeFragmentIntensity" });
            add(labelList, EnumMTFKeys.ProductCharge, new string[] { "frg_z", "FI.FrgZ", "FragmentCharge" });
            add(labelList, EnumMTFKeys.FragmentType, new string[] { "frg_type", "FragmentType", "FI.FrgType" });
            add(labelList, EnumMTFKeys.FragmentSeriesNumber, new string[] { "frg_nr", "FragmentNumber", "FI.FrgNum" });
            add(labelList, EnumMTFKeys.FragmentLossType, new string[] { "FI.FrgLossType" });
            add(labelList, EnumMTFKeys.Filter, new string[] { "ExcludeFromAssay" });
            // Empty lists still register the key, so these fields appear as keywords with no
            // header synonyms.
            add(labelList, EnumMTFKeys.Magda_User, new string[] { });
            add(labelList, EnumMTFKeys.Magda_Comment, new string[] { });
            // keywords and synonymes are parallel arrays: synonymes[i] belongs to keywords[i], in
            // dictionary enumeration order.
            keywords = new string[labelList.Count];
            // Both arrays are sized by labelList.Count, which counts distinct keys, not add calls.
            synonymes = new string[keywords.Length][];
            // The index advances both arrays together, so a keyword and its synonym array always
            // share a position.
            int index = 0;
            foreach (var entry in labelList) {
                // The enum member name becomes the keyword, e.g. EnumMTFKeys.RawRunName gives
                // "RawRunName".
                keywords[index] = entry.Key.ToString();
                // For example, PG_ProteinName gets 8 strings, the 4 from the first call followed
                // by the 4 from the second.
                synonymes[index] = entry.Value.ToArray();
                index++;
            }
        }

        public override string getShortDisplayDescription() {
            return "Kit Import";
        }

        /// <summary>
        /// Lets code that holds only the base type get a new instance of this subclass, with or
        /// without user labels.
        /// </summary>
        public override ABasicSynonymeHandlerWithStorage getNewInstance(bool loadWithUserLabels) {
            return new LibraryImportColumnInfo(loadWithUserLabels);
        }

        /// <summary>
        /// Merges synonyms into an existing key's list instead of overwriting it.
        /// </summary>
        private void add(Dictionary<EnumMTFKeys, List<string>> labelList, EnumMTFKeys key, string[] synonymes) {
            // The first call for a key creates its list, and later calls reuse it.
            if (!labelList.ContainsKey(key)) {
                labelList[key] = new List<string>();
            }
            // An empty array adds nothing but leaves the key registered with an empty list.
            labelList[key].AddRange(synonymes);
        }

    }
}
