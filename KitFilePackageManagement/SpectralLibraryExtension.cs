/*
 * Builds and parses the string-encoded values and keys stored in a kit's metadata dictionary. The
 * writers join fields with '&' and separate a field name from its values with '@'. These writers
 * are the summary builders, fromHistogramDictionary and the key builders. The readers split on the
 * same characters: getSearchEngineName, toHistogramDictionary, getKitHistogramPlotInfo and
 * getHistogramPlotKey. getSearchEngineNames finds run entries by the "RunSummaryInfo:" prefix that
 * getGenesisRunSummaryKey writes. The only shared state is the public static key strings, most of
 * them not readonly, so reassigning one changes both what is written and what is later matched.
 */
using EnvironmentVariables;
using static ProteomicsTools.Data.TransitionMeasurement;
using System;
using System.Collections.Generic;

namespace KitFilePackageManagement {
    /// <summary>
    /// Holds the metadata key that marks a kit for calibration use.
    /// </summary>
    public static class CalibrationLibraryExtension {
        /// <summary>
        /// Only the key name is kept here, and nothing in this class reads or writes it.
        /// </summary>
        public static readonly string USE_FOR_CALIBRATION = "UseForCalibration";
    }

    /// <summary>
    /// Encodes kit metadata as flat strings: '&amp;' separates items or key parts, '@' separates a
    /// field name from its values.
    /// </summary>
    public static class SpectralLibraryExtension {

        /// <summary>
        /// Field values must not contain '&amp;' or '@', because every reader splits on these
        /// characters with no escaping.
        /// </summary>
        public static readonly char GENESISOPTIONSMAJORSEPARATOR = '&';
        public static readonly char GENESISOPTIONSMINORSEPARATOR = '@';
        public static readonly char GENESISSEARCHENGINESEPARATOR = ';';
        public static readonly string GENESISOPTIONS = "GENESIS OPTIONS";

        /// <summary>
        /// Run summary keys start with this prefix; getSearchEngineNames finds runs by it.
        /// </summary>
        public static readonly string KIT_RUN_KEY_HEADER = "RunSummaryInfo:";
        /// <summary>
        /// Used as a whole key by getKitExperimentSummaryInfo and as the suffix that
        /// getMergedKitExperimentHeader appends.
        /// </summary>
        public static readonly string KIT_EXPERIMENT_SUMMARY_INFO_KEY = "ExperimentSummaryInfo";

        /// <summary>
        /// getMergedKitExperimentHeaderToken combines this with '@' and an index to name one
        /// experiment inside a merged kit.
        /// </summary>
        public static readonly string MERGED_KIT_EXPERIMENT_KEY_HEADER = "MergedExperimentInfo";

        /// <summary>
        /// The key strings below are written into summaries as field names, and the readers compare
        /// against the same fields, so changing one changes both sides.
        /// </summary>
        public static string KIT_META_PROTEINGROUPCOUNT_KEY = "Protein Groups";
        public static string KIT_META_PROTEINCOUNT_KEY = "Protein Id";
        /// <summary>
        /// The display label has a space, while the key that summaries write uses an underscore.
        /// </summary>
        public static string KIT_META_SINGLEHITPROTEINGROUPCOUNT_LABEL = "Single Hits";
        public static string KIT_META_SINGLEHITPROTEINGROUPCOUNT_KEY = "Single_Hits";
        public static string KIT_META_PROTEOTYPICSTRIPPEDSEQUENCESCOUNT_KEY = "Proteotypic Peptides";
        public static string KIT_META_PEPTIDECOUNT_KEY = "Peptides";
        public static string KIT_META_MODIFIEDPEPTIDECOUNT_KEY = "Modified Peptides";
        public static string KIT_RUN_COUNT_KEY = "RunCount";
        public static string KIT_META_ISMERGED_KEY = "Merged";
        public static string KIT_META_PRECURSORCOUNT_KEY = "Precursors";
        public static string KIT_META_REGRESSION_KEY = "RegressionData";
        public static string KIT_META_GENERATIONDATE_KEY = "Date created";
        /// <summary>
        /// Read directly by getKitLogInfo and appended as a suffix by
        /// getMergedKitExperimentLogHeader.
        /// </summary>
        public static string KIT_META_LOGHISTORY_KEY = "Log";
        public static string KIT_META_FRAGMENTCOUNT_KEY = "Fragments";
        public static string KIT_META_FULLEXECUTABLEVERSION_KEY_OBSOLETE = "Spectronaut Version";
        public static string KIT_META_FULLEXECUTABLEVERSION_KEY = "Software Version";
        public static string KIT_META_LIBRARYTYPE_KEY = "Library Source";
        public static string KIT_META_HAS_QVALUE_KEY = "HasQValue";
        public static string KIT_META_PROTEASE_KEY = "Protease";
        /// <summary>
        /// getSearchEngineName matches a field name against this exact text, as written by
        /// getGenesisRunSummaryInfo.
        /// </summary>
        public static string KIT_META_SEARCHENGINE_KEY = "Search platform";
        /// <summary>
        /// getKitNameKey appends this to an experiment header.
        /// </summary>
        public static string KIT_NAME_KEY = "Kit Name";
        /// <summary>
        /// getHistogramDictionaryKey uses this as the prefix, and getKitHistogramPlotInfo finds
        /// histogram entries by it with StartsWith.
        /// </summary>
        public static string KIT_META_HISTOGRAM_KEY = "Histogram";
        public static string KIT_META_LENGTH_HISTOGRAM_KEY = "PeptideLength";
        public static string KIT_META_PRECURSOR_EVIDENCE_KEY = "PrecursorEvidence";
        public static string KIT_META_CTERM_RESIDUE_HISTOGRAM_KEY = "CtermResidue";
        public static string KIT_META_MODIFICATION_HISTOGRAM_KEY = "Labelmodifications";
        public static string KIT_META_NTERM_RESIDUE_HISTOGRAM_KEY = "NtermResidue";
        public static string KIT_META_MISSEDCLEAVAGE_HISTOGRAM_KEY = "MissedCleavages";
        public static string KIT_META_FRAGMENTS_PER_PRECURSOR_HISTOGRAM_KEY = "FragmentsPerPrecursor";
        public static string KIT_META_CHARGE_HISTOGRAM_KEY = "PeptideCharge";
        public static string KIT_META_CHANNEL_HISTOGRAM_KEY = "ChannelsPerElutionGroup";
        public static string KIT_META_IRTSOURCE_HISTOGRAM_KEY = "PrecursorsPerIRTSource";
        public static string KIT_META_UNIQUEIRTSOURCE_HISTOGRAM_KEY = "UniquePrecurosrsPerIRTSource";
        public static string KIT_META_FRAGMENTYPE_HISTOGRAM_KEY = "FragmentType";
        public static string KIT_META_PRECURSOR_PER_PG_HISTOGRAM_KEY = "PrecursorsPerProteinGroup";
        public static string KIT_META_PEPTIDES_PER_PG_HISTOGRAM_KEY = "PeptidesPerProteinGroup";
        public static string KIT_META_MODIFIED_PEPTIDES_PER_PG_HISTOGRAM_KEY = "ModifiedPeptidesPerProteinGroup";

        public static string KIT_META_PROTEINCOUNT_LABEL = "Proteins";

        // retrieves the ExperimentSummary as it is written in the Kit file
        // items are separated by &
        public static string getKitExperimentSummaryInfo(Dictionary<string, string> metaInfo) {
            string ExperimentSummaryInfos = null;
            // TryGetValue leaves the local null when the key is missing, so callers get null
            // rather than an exception.
            metaInfo.TryGetValue(KIT_EXPERIMENT_SUMMARY_INFO_KEY, out ExperimentSummaryInfos);
            return ExperimentSummaryInfos;
        }

        /// <summary>
        /// Collects keys of the form "Histogram&amp;&lt;plotType&gt;" into per-plot histograms.
        /// Keys with another '&amp;' are skipped, and a repeated plot type keeps the last one read.
        /// </summary>
        public static Dictionary<string, Dictionary<object, int>> getKitHistogramPlotInfo(Dictionary<string, string> metaInfo) {
            Dictionary<string, Dictionary<object, int>> plotInfo = new Dictionary<string, Dictionary<object, int>>();
            foreach (KeyValuePair<string, string> metaItem in metaInfo) {
                // StartsWith also accepts longer prefixes such as "HistogramX", so the
                // split-length check below does the real filtering.
                if (metaItem.Key.StartsWith(KIT_META_HISTOGRAM_KEY)) {
                    string[] kitLabels = metaItem.Key.Split(GENESISOPTIONSMAJORSEPARATOR);
                    // "Histogram&PeptideCharge" splits into two parts and gives plot type
                    // "PeptideCharge", while a bare "Histogram" gives one part and is skipped.
                    if (kitLabels.Length == 2) {
                        string plotType = kitLabels[1];
                        // Malformed pairs in the value are dropped by the parser, so a bad value
                        // gives an empty histogram rather than an error.
                        Dictionary<object, int> histograms = toHistogramDictionary(metaItem.Value);
                        plotInfo[plotType] = histograms;
                    }
                }

            }
            return plotInfo;
        }

        public static string getKitLogInfo(Dictionary<string, string> metaInfo) {
            string log = null;
            // Returns null when the kit has no log entry.
            metaInfo.TryGetValue(KIT_META_LOGHISTORY_KEY, out log);
            return log;
        }

        /// <summary>
        /// Replaces only the first '&amp;' token and keeps the rest. Example: "A&amp;B&amp;C" with
        /// token "X" gives "X&amp;B&amp;C". An empty oldKey gives the token alone.
        /// </summary>
        public static string getNewMergedKitKey(string oldKey, string newKeyToken) {
            string[] split = oldKey.Split(GENESISOPTIONSMAJORSEPARATOR);
            string newKit = string.Empty;
            for (int i = 0; i < split.Length; i++) {
                // The first segment is always discarded, e.g.
                // "MergedExperimentInfo@1&ExperimentSummaryInfo" with token
                // "MergedExperimentInfo@2" gives "MergedExperimentInfo@2&ExperimentSummaryInfo".
                if (i == 0) {
                    newKit = newKeyToken;
                }
                else {
                    newKit = newKit + GENESISOPTIONSMAJORSEPARATOR + split[i];
                }
            }

            return newKit;
        }

        /// <summary>
        /// Example: index "3" gives "MergedExperimentInfo@3".
        /// </summary>
        public static string getMergedKitExperimentHeaderToken(string expIndex) {
            return MERGED_KIT_EXPERIMENT_KEY_HEADER + GENESISOPTIONSMINORSEPARATOR + expIndex;
        }

        /// <summary>
        /// With the header "MergedExperimentInfo@3", this gives "MergedExperimentInfo@3&amp;Kit
        /// Name".
        /// </summary>
        public static string getKitNameKey(string experimentHeader) {
            return experimentHeader + GENESISOPTIONSMAJORSEPARATOR + KIT_NAME_KEY;
        }

        /// <summary>
        /// With the header "MergedExperimentInfo@3", this gives "MergedExperimentInfo@3&amp;Log".
        /// </summary>
        public static string getMergedKitExperimentLogHeader(string experimentHeader) {
            return experimentHeader + GENESISOPTIONSMAJORSEPARATOR + KIT_META_LOGHISTORY_KEY;
        }

        /// <summary>
        /// With the token "MergedExperimentInfo@3", this gives
        /// "MergedExperimentInfo@3&amp;ExperimentSummaryInfo", the merged counterpart of the plain
        /// summary key.
        /// </summary>
        public static string getMergedKitExperimentHeader(string experimentHeaderToken) {
            return experimentHeaderToken + GENESISOPTIONSMAJORSEPARATOR + KIT_EXPERIMENT_SUMMARY_INFO_KEY;
        }

        /// <summary>
        /// The result begins with the experiment header, not "RunSummaryInfo:", so
        /// getSearchEngineNames' prefix test does not select keys built here.
        /// </summary>
        public static string getMergedKitRunHeaderKey(string experimentHeader, string runKeyHeader) {
            return experimentHeader + GENESISOPTIONSMAJORSEPARATOR + runKeyHeader;
        }

        /// <summary>
        /// Returns distinct search engine names over all run summaries; runs without a "Search
        /// platform" field are skipped.
        /// </summary>
        public static HashSet<string> getSearchEngineNames(Dictionary<string, string> kitMeta) {
            HashSet<string> searchengines = new HashSet<string>();
            foreach (KeyValuePair<string, string> keyValuePair in kitMeta) {
                if (keyValuePair.Key.StartsWith(KIT_RUN_KEY_HEADER)) {
                    string searchenginename = SpectralLibraryExtension.getSearchEngineName(keyValuePair.Value);
                    // Runs whose value has no search platform field give null and are skipped, and
                    // the set removes repeats using exact string comparison.
                    if (!string.IsNullOrEmpty(searchenginename)) {
                        searchengines.Add(searchenginename);
                    }
                }
            }
            return searchengines;
        }

        /// <summary>
        /// Reads the value after "Search platform@" in a summary like "...&amp;Search
        /// platform@X&amp;...". Returns null when the field is absent or the input is null or
        /// empty.
        /// </summary>
        public static string getSearchEngineName(string runSummary) {
            if (!string.IsNullOrEmpty(runSummary)) {
                // Segments are checked in order, and the first one whose name matches wins.
                string[] splits = runSummary.Split(GENESISOPTIONSMAJORSEPARATOR);
                foreach (string split in splits) {
                    string[] innerSplits = split.Split(GENESISOPTIONSMINORSEPARATOR);
                    // A field with no '@' yields one element and is never the search engine key,
                    // so innerSplits[1] is reached only when a value exists.
                    if (innerSplits[0].Equals(KIT_META_SEARCHENGINE_KEY)) {
                        // Given "Protease@Trypsin&Search platform@X&HasQValue@True", the second
                        // segment matches and "X" is returned. Any further '@' parts of that
                        // segment are ignored.
                        return innerSplits[1];
                    }
                }
            }
            return null;
        }

        public static string getHistogramDictionaryKey(string partialKey) {
            return KIT_META_HISTOGRAM_KEY + GENESISOPTIONSMAJORSEPARATOR + partialKey;
        }

        /// <summary>
        /// Returns the plot type of "Histogram&amp;&lt;type&gt;"; any key without exactly one
        /// '&amp;' gives null.
        /// </summary>
        public static string getHistogramPlotKey(string metaString) {
            // "Histogram&A" gives "A", while "Histogram&A&B" gives three parts and returns null.
            string[] parts = metaString.Split(GENESISOPTIONSMAJORSEPARATOR);
            if (parts.Length == 2) {
                return parts[1];
            }

            return null;
        }

        /// <summary>
        /// Example: {1:5, 2:7} gives "1@5&amp;2@7", in dictionary enumeration order. An empty
        /// dictionary gives an empty string.
        /// </summary>
        public static string fromHistogramDictionary(Dictionary<int, int> meta) {
            string converted = string.Empty;
            foreach (var metaEntry in meta) {
                // Only the first pair is written without a leading '&'. A later pair can never see
                // an empty string here, since each pair contains '@'.
                if (string.IsNullOrEmpty(converted)) {
                    converted = metaEntry.Key.ToString() + GENESISOPTIONSMINORSEPARATOR.ToString() + metaEntry.Value;
                }
                else {
                    converted = converted + GENESISOPTIONSMAJORSEPARATOR + metaEntry.Key.ToString() + GENESISOPTIONSMINORSEPARATOR.ToString() + metaEntry.Value;
                }
            }
            return converted;
        }

        /// <summary>
        /// Inverse of fromHistogramDictionary. Pairs that are not exactly two integers are dropped,
        /// so an empty string gives an empty dictionary. Keys are boxed ints, so lookups must use
        /// int keys.
        /// </summary>
        public static Dictionary<object, int> toHistogramDictionary(string metaString) {
            Dictionary<object, int> back = new Dictionary<object, int>();

            // An empty input splits into one empty part, which fails the length check below.
            string[] splits = metaString.Split(GENESISOPTIONSMAJORSEPARATOR);
            foreach (string split in splits) {
                string[] inner_parts = split.Split(GENESISOPTIONSMINORSEPARATOR);
                if (inner_parts.Length == 2) {
                    int k, v;
                    // A pair like "1@5@6" has three parts and is dropped, and a non-numeric side
                    // also drops the pair.
                    if (int.TryParse(inner_parts[0], out k) && int.TryParse(inner_parts[1], out v)) {
                        // A key repeated later in the string overwrites the earlier value.
                        back[k] = v;
                    }
                }

            }

            return back;
        }

        public static string temp (Dictionary<string,string> experimentMetaInfo) {

            string experimentSummaryInfo = string.Empty;
            foreach (var item in experimentMetaInfo) {
                if (string.IsNullOrEmpty(experimentSummaryInfo)) {
                    experimentSummaryInfo = experimentSummaryInfo + item.Key + item.Value;
                } else {
                    experimentSummaryInfo = GENESISOPTIONSMAJORSEPARATOR + experimentSummaryInfo +
                        item.Key + item.Value;
                }
            }
            return experimentSummaryInfo;
        }


        /// <summary>
        /// Each count field is written as "Name@Item1@Item2", while version, library type, merged
        /// flag and run count carry a single value. The date uses the current culture's format, so
        /// it is not culture stable.
        /// </summary>
        public static string getGenesisExperimentOverviewString(
            Tuple<string, string> proteinGroupCount,
            Tuple<string, string> proteinCount,
            Tuple<string, string> multipleHitProteins,
            Tuple<string, string> strippedSequenceCount,
            Tuple<string, string> modifiedPeptide,
            Tuple<string, string> precursorCount,
            Tuple<string, string> proteotypiCount,
            Tuple<string, string> fragmentIonTuple,
            string fullExecultableVersion,
            string libraryGenerationSoftwareType,
            bool isMerged,
            int runCount) {
            // The result has the form "Date created@<now>&Protein Groups@a@b&…&RunCount@n".
            // strippedSequenceCount is written under the Peptides key and multipleHitProteins
            // under the Single_Hits key. The flag appears as "True" or "False". A null tuple
            // throws when its Item1 is read, and so does a null library type on ToString, while a
            // null version string becomes empty text.
            return KIT_META_GENERATIONDATE_KEY + GENESISOPTIONSMINORSEPARATOR + DateTime.Now.ToString() +
                GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PROTEINGROUPCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + proteinGroupCount.Item1 + GENESISOPTIONSMINORSEPARATOR + proteinGroupCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PROTEINCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + proteinCount.Item1 + GENESISOPTIONSMINORSEPARATOR + proteinCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_SINGLEHITPROTEINGROUPCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + multipleHitProteins.Item1 + GENESISOPTIONSMINORSEPARATOR + multipleHitProteins.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PEPTIDECOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + strippedSequenceCount.Item1 + GENESISOPTIONSMINORSEPARATOR + strippedSequenceCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_MODIFIEDPEPTIDECOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + modifiedPeptide.Item1 + GENESISOPTIONSMINORSEPARATOR + modifiedPeptide.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PRECURSORCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + precursorCount.Item1 + GENESISOPTIONSMINORSEPARATOR + precursorCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PROTEOTYPICSTRIPPEDSEQUENCESCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + proteotypiCount.Item1 + GENESISOPTIONSMINORSEPARATOR + proteotypiCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_FRAGMENTCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + fragmentIonTuple.Item1 + GENESISOPTIONSMINORSEPARATOR + fragmentIonTuple.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_FULLEXECUTABLEVERSION_KEY +
                        GENESISOPTIONSMINORSEPARATOR + fullExecultableVersion +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_LIBRARYTYPE_KEY +
                        GENESISOPTIONSMINORSEPARATOR + libraryGenerationSoftwareType.ToString() +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_ISMERGED_KEY +
                        GENESISOPTIONSMINORSEPARATOR + isMerged.ToString() +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_RUN_COUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + runCount.ToString();
        }


        /// <summary>
        /// Protein group and protein counts carry two values; the other counts carry one value
        /// each. Protease and search engine default to "N/A".
        /// </summary>
        public static string getGenesisRunSummaryInfo(
            Tuple<string, string> proteinGroupCount,
            Tuple<string, string> proteinCount,
            int peptideCount,
            int modifiedPeptideCount,
            int precursorCount,
            int frgCount,
            string protease = "N/A",
            string searchEngine = "N/A",
            bool hasQValue = true) {
            // The searchEngine value is written after "Search platform@", which
            // getSearchEngineName later reads back. The flag appears as "True" or "False", and the
            // date uses the current culture as in the experiment overview.
            return KIT_META_GENERATIONDATE_KEY + GENESISOPTIONSMINORSEPARATOR + DateTime.Now.ToString() +
                GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PROTEINGROUPCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + proteinGroupCount.Item1 + GENESISOPTIONSMINORSEPARATOR + proteinGroupCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PROTEINCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + proteinCount.Item1 + GENESISOPTIONSMINORSEPARATOR + proteinCount.Item2 +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PEPTIDECOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + peptideCount +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_MODIFIEDPEPTIDECOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + modifiedPeptideCount +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PRECURSORCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + precursorCount +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_FRAGMENTCOUNT_KEY +
                        GENESISOPTIONSMINORSEPARATOR + frgCount +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_PROTEASE_KEY +
                        GENESISOPTIONSMINORSEPARATOR + protease +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_SEARCHENGINE_KEY +
                        GENESISOPTIONSMINORSEPARATOR + searchEngine +
                    GENESISOPTIONSMAJORSEPARATOR + SpectralLibraryExtension.KIT_META_HAS_QVALUE_KEY +
                        GENESISOPTIONSMINORSEPARATOR + hasQValue.ToString();
        }

        /// <summary>
        /// Example key shape: "RunSummaryInfo:&amp;raw@ext@searchFile@&lt;timestamp&gt;". The
        /// timestamp makes repeated imports of the same raw file give separate keys.
        /// </summary>
        public static string getGenesisRunSummaryKey(string rawFileName, string rawFileExtension, string searchEngineFileName) {
            return SpectralLibraryExtension.KIT_RUN_KEY_HEADER + SpectralLibraryExtension.GENESISOPTIONSMAJORSEPARATOR +
                rawFileName + SpectralLibraryExtension.GENESISOPTIONSMINORSEPARATOR +
                    rawFileExtension + SpectralLibraryExtension.GENESISOPTIONSMINORSEPARATOR +
                    searchEngineFileName + SpectralLibraryExtension.GENESISOPTIONSMINORSEPARATOR +
                    EnvironmentVariables.Util.getTimeStampString();
        }

        /// <summary>
        /// Prefixes an existing key body with the run header so the key is again found by
        /// getSearchEngineNames.
        /// </summary>
        public static string getGenesisRunSummaryKey(string key) {
            // Passing a key that already carries the header adds the header a second time, e.g.
            // "RunSummaryInfo:&RunSummaryInfo:&…".
            return SpectralLibraryExtension.KIT_RUN_KEY_HEADER + SpectralLibraryExtension.GENESISOPTIONSMAJORSEPARATOR + key;
        }
    }

}
