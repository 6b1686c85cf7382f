/*
 * Abstract owned store owner whose subclasses supply a numeric ID.
 */
using CachingFramework;
using OwnedListLib;

namespace ProteomicsTools.SpeclibCaching
{
    public abstract class ARunStoreOwner : AOwnedItem, IStoreOwner
    {
        public abstract long getID();
    }
}
