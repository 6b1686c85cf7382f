/*
 * Abstract cached item for one peptide's precursor data; subclasses supply its ID and Invalid
 * flag, clearing, and handing over or taking in a CachedPeptidePrecursor.
 */
using OwnedListLib;
using ProteomicsTools.TransferObjects.BasicObjects;
using CachingFramework;

namespace ProteomicsTools.SpeclibCaching
{
    public abstract class APeptideFragmentStorageItem : AOwnedItem, IStorageItem
    {
        public abstract void clearStorageItem();

        public abstract bool Invalid
        {
            get;
            set;
        }


        public abstract CachedPeptidePrecursor getCachedPrecursor();
        public abstract void addPSMs(CachedPeptidePrecursor cachedPrecursor);
        public abstract long getID();

    }
}
