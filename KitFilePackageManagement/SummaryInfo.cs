/*
 * Summary counters: a fragment count starting at zero plus sets of distinct protein group,
 * peptide, modified peptide, precursor and protein ID strings, so duplicates collapse.
 */
using System.Collections.Generic;

namespace KitFilePackageManagement {
    public class SummaryInfo {
        public int fragmentCount = 0;
        public HashSet<string> proteinGroups = new HashSet<string>();
        public HashSet<string> peptides = new HashSet<string>();
        public HashSet<string> modifiedPeptides = new HashSet<string>();
        public HashSet<string> precursor = new HashSet<string>();
        public HashSet<string> proteinIds = new HashSet<string>();

    }
}
