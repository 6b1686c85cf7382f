/*
 * Groups the CachedPrecursor objects of one peptide and flattens their contents into nested lists,
 * with one outer entry per precursor in insertion order.
 */
using ProteomicsTools.TransferObjects.BasicObjects;
using System.Collections.Generic;

namespace ProteomicsTools.SpeclibCaching
{
    public class CachedPeptidePrecursor
    {
        private List<CachedPrecursor> allPrecursors = new List<CachedPrecursor>();

        public CachedPeptidePrecursor() { }

        public void addPrecursor(CachedPrecursor fragmentGroup)
        {
            allPrecursors.Add(fragmentGroup);
        }

        public List<CachedPrecursor> getPrecursors()
        {
            return allPrecursors;
        }

        /// <summary>
        /// Each inner list is the list that the precursor's getPSMs returns, which is its own
        /// field, not a new list.
        /// </summary>
        public List<List<APSM>> getPSMsForAllPrecursors()
        {
            List<List<APSM>> allPSMs = new List<List<APSM>>();
            foreach (CachedPrecursor precursorGroup in allPrecursors)
            {
                allPSMs.Add(precursorGroup.getPSMs());
            }
            return allPSMs;
        }

        /// <summary>
        /// Three levels: precursor, then PSM, then that PSM's observed fragments. For example, two
        /// precursors with 3 and 1 PSMs give an outer count of 2 and inner counts of 3 and 1.
        /// </summary>
        public List<List<List<AFragmentIon>>> getFragmentIonsForAllPSMsInAllPrecursors()
        {
            List<List<List<AFragmentIon>>> allFragmentsForAllPSMs = new List<List<List<AFragmentIon>>>();
            foreach (CachedPrecursor precursorGroup in allPrecursors)
            {
                allFragmentsForAllPSMs.Add(precursorGroup.getFragmentsPerPSM());
            }
            return allFragmentsForAllPSMs;
        }
    }
}
