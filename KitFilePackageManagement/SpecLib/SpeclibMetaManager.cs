using System;
using System.Collections.Generic;
using System.Linq;
using KitFilePackageManagement;

namespace KitFilePackageManagement.SpecLib
{
    /// <summary>
    /// The Speclib Meta Manager is a layer of abstraction over the generic kit file meta data containers.
    /// Each kit file can be used to store instances of SpectralLibrary Objects (which are not a very
    /// general purpose class).  However, it has several meta data tables that are relevant and specific
    /// to SpectralLibraries.
    ///        
    /// A complication with the speclib meta data is the experiment summary info string.
    /// This string is encoded meta data to describe a lot of statistics about the spec lib data more concisely.
    /// However, this complicates it, so within this assembly there will be an intermediate layer to mediate.
    /// </summary>
    public class SpeclibMetaManager
    {
        private KitFileManager kit;

        /// <summary>
        /// Holds the encoded summary string. It stays null when the kit has none, and then every
        /// getter returns null or -1 and every setter does nothing.
        /// </summary>
        private String _summaryInfo = null;

        public SpeclibMetaManager(KitFileManager kitManager)
        {
            this.kit = kitManager;
            var allMeta = kit.getAllCombinedMeta();
            // saveToKit is false so that building the manager never writes to the kit.
            setSummaryInfo(SpectralLibraryExtension.getKitExperimentSummaryInfo(allMeta), false);
        }

        public String getSummaryInfo()
        {
            return _summaryInfo;
        }

        public void setSummaryInfo(String summaryInfo, bool saveToKit = true)
        {
            _summaryInfo = summaryInfo;
            if (saveToKit)
            {
                // The combined meta is copied with the summary key replaced, then written
                // wholesale as extensive meta and saved.
                var allMeta = new Dictionary<String, String>();
                foreach (var kvp in kit.getAllCombinedMeta())
                {
                    allMeta[kvp.Key] = kvp.Value;
                }
                allMeta[SpectralLibraryExtension.KIT_EXPERIMENT_SUMMARY_INFO_KEY] = summaryInfo;
                kit.setExtensiveMetaData(allMeta);
                kit.save();
            }
        }

        public int getExperimentProteinGroupCount()
        {
            return getIntValue(SpectralLibraryExtension.KIT_META_PROTEINGROUPCOUNT_KEY);
        }
        public int getKitActivePlusInactiveFragmentIonCount()
        {
            // The fragment entry's count is read from value position 2 rather than 1, because the
            // entry holds more than one value.
            return getIntValue(SpectralLibraryExtension.KIT_META_FRAGMENTCOUNT_KEY,2);
        }
        public int getKitPrecursorCount()
        {
            return getIntValue(SpectralLibraryExtension.KIT_META_PRECURSORCOUNT_KEY);
        }
        /// <summary>
        /// Returns -1 when the key is absent. A present but unparsable value gives 0, because
        /// TryParse sets its output to 0 on failure.
        /// </summary>
        private int getIntValue(String key, int valueIndex = 1)
        {
            int result = -1;
            var strValue = getSpecificSummaryData(key,valueIndex);
            if (strValue != null)
            {
                int.TryParse(strValue, out result);
                return result;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Summary entries are split on the major separator and fields on the minor one; field 0 is
        /// the key. The first matching entry wins. An index past the entry's fields throws
        /// IndexOutOfRangeException.
        /// </summary>
        public String getSpecificSummaryData(String key, int valueIndex = 1)
        {
            if (this._summaryInfo != null)
            {
                foreach (var entry in this._summaryInfo.Split(SpectralLibraryExtension.GENESISOPTIONSMAJORSEPARATOR))
                {
                    var breakdown = entry.Split(SpectralLibraryExtension.GENESISOPTIONSMINORSEPARATOR);
                    if (breakdown[0].Equals(key))
                    {
                        return breakdown[valueIndex];
                    }
                }
            }
            return null;
        }

        public void setKitProteinGroupCount(String newValue)
        {
            setSpecificSummaryData(SpectralLibraryExtension.KIT_META_PROTEINGROUPCOUNT_KEY, newValue);
        }
        public void setKitProteinCount(String newValue)
        {
            setSpecificSummaryData(SpectralLibraryExtension.KIT_META_PROTEINCOUNT_KEY, newValue);
        }
        public void setKitDateTime(String newValue)
        {
            setSpecificSummaryData(SpectralLibraryExtension.KIT_META_GENERATIONDATE_KEY, newValue);
        }
        public void setKitFragmentCount(String newValue)
        {
            setSpecificSummaryData(SpectralLibraryExtension.KIT_META_FRAGMENTCOUNT_KEY, newValue);
        }
        public void setKitModifiedPeptideCount(String newValue)
        {
            setSpecificSummaryData(SpectralLibraryExtension.KIT_META_MODIFIEDPEPTIDECOUNT_KEY, newValue);
        }
        public void setKitPeptideCount(String newValue)
        {
            setSpecificSummaryData(SpectralLibraryExtension.KIT_META_PEPTIDECOUNT_KEY, newValue);
        }
        public void setKitPrecursorCount(string newValue)
        {
            this.setSpecificSummaryData(SpectralLibraryExtension.KIT_META_PRECURSORCOUNT_KEY, newValue);
        }
        /// <summary>
        /// Only field 1 of the first matching entry is replaced, and the rebuilt string is saved to
        /// the kit at once. An unknown key is ignored rather than appended. For example, with a
        /// minor separator ':' and a major one ';', setting B to 9 in "A:1;B:2" gives "A:1;B:9".
        /// </summary>
        private void setSpecificSummaryData(String key, String newValue)
        {
            if (this._summaryInfo != null)
            {
                var entries = this._summaryInfo.Split(SpectralLibraryExtension.GENESISOPTIONSMAJORSEPARATOR);
                int i = 0;
                foreach (var entry in entries)
                {
                    var breakdown = entry.Split(SpectralLibraryExtension.GENESISOPTIONSMINORSEPARATOR);
                    if (breakdown[0].Equals(key))
                    {
                        breakdown[1] = newValue;
                        entries[i] = String.Join(SpectralLibraryExtension.GENESISOPTIONSMINORSEPARATOR.ToString(), breakdown);
                        this.setSummaryInfo(String.Join(SpectralLibraryExtension.GENESISOPTIONSMAJORSEPARATOR.ToString(), entries));
                        return;
                    }
                    i++;
                }
            }
        }

    }
}
