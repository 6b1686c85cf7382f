/*
 * Holds the PSMs of one precursor in insertion order. Raw fragment lists can be added too, wrapped
 * in a BasicPSM, and fragments are read back per PSM.
 */
using ProteomicsTools.TransferObjects.BasicObjects;
using System.Collections.Generic;

namespace ProteomicsTools.SpeclibCaching
{
    public class CachedPrecursor
    {
        private List<APSM> psms = new List<APSM>();

        public CachedPrecursor() { }

        public void addPSM(APSM psm)
        {
            psms.Add(psm);
        }

        public void addPSM(List<AFragmentIon> fragments)
        {
            psms.Add(new BasicPSM(fragments));
        }

        /// <summary>
        /// Returns one entry per PSM, in the same order as getPSMs, holding that PSM's
        /// ObservedFragments.
        /// </summary>
        public List<List<AFragmentIon>> getFragmentsPerPSM()
        {
            List<List<AFragmentIon>> allFragments = new List<List<AFragmentIon>>();
            foreach (APSM psm in psms)
            {
                allFragments.Add(psm.ObservedFragments);
            }
            return allFragments;
        }

        public List<APSM> getPSMs()
        {
            return psms;
        }
    }
}
