/*
 * Abstract per-run cache that writes a peptide's precursor groups and their PSMs to the base store
 * and rebuilds them on read. The subclass's IPSMFormat supplies the PSM byte layout and the
 * storage path. Instances are tracked in the static stores map by owner ID. releaseInstance, under
 * INSTANCELOCK, clears one owner's store, deletes its temporary disk data and drops it from the
 * map.
 */
using CachingFramework;
using ProteomicsTools.TransferObjects.BasicObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProteomicsTools.SpeclibCaching
{
    public abstract class PeptidePrecursorGroupStore : AbstractStore<ARunStoreOwner, APeptideFragmentStorageItem>
    {
        protected static object INSTANCELOCK = new object();

        public static Dictionary<long, PeptidePrecursorGroupStore> stores = new Dictionary<long, PeptidePrecursorGroupStore>();

        public abstract IPSMFormat getPSMFormat();

        protected PeptidePrecursorGroupStore(ARunStoreOwner r)
            : base(r, "P", -1, null)
        {

        }

        public static void releaseInstance(ARunStoreOwner r)
        {
            lock (INSTANCELOCK)
            {
                if (stores.ContainsKey(r.ID))
                {
                    stores[r.ID].clear();
                    stores[r.ID].clearTemporaryDataOnHDD();
                    stores.Remove(r.ID);
                }
            }
        }

        /// <summary>
        /// Empties the map only; releaseInstance is the path that also clears a store and its disk
        /// data.
        /// </summary>
        public static void releaseAll()
        {
            stores.Clear();
        }

        protected override string getStoragePath()
        {
            return getPSMFormat().getStoragePath(owner);
        }


        /// <summary>
        /// Layout: the group count, then for each group its PSM count followed by each PSM's bytes.
        /// For example, groups with 3 and 1 PSMs write [2][3][psm][psm][psm][1][psm]. loadPrecursor
        /// reads in the same order, so both sides must use the same format.
        /// </summary>
        protected override bool doStore(APeptideFragmentStorageItem p)
        {
            byte[] myByte = null;

            List<CachedPrecursor> allPrecursors = p.getCachedPrecursor().getPrecursors();
            myByte = BinaryConverter.toByte(allPrecursors.Count());
            write(myByte);

            foreach (CachedPrecursor precursorGroup in allPrecursors)
            {
                List<APSM> psms = precursorGroup.getPSMs();
                myByte = BinaryConverter.toByte(psms.Count());
                write(myByte);

                foreach (APSM psm in psms)
                {
                    write(getPSMFormat().writeAPSMToByteArray(psm));
                }
            }

            return true;
        }

        /// <summary>
        /// Items flagged Invalid are not loaded. An exception while reading or decoding is caught,
        /// and because loadPrecursor calls addPSMs only at its end, p then receives nothing.
        /// </summary>
        protected override void doGet(APeptideFragmentStorageItem p, MemoryBlock block)
        {
            try
            {
                if (!p.Invalid)
                {
                    byte[] dataToGet = new byte[block.size];
                    loadPrecursor(read(ref dataToGet, block.size), ref p);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the whole CachedPeptidePrecursor before handing it to p.addPSMs in a single call.
        /// </summary>
        public void loadPrecursor(byte[] data, ref APeptideFragmentStorageItem p)
        {
            MemoryStream stream = new MemoryStream(data);

            CachedPeptidePrecursor cachedPrecursor = new CachedPeptidePrecursor();

            int groupCount = BinaryConverter.readInt(stream);
            for (int i = 0; i < groupCount; i++)
            {
                CachedPrecursor precursorGroup = new CachedPrecursor();
                int psmCount = BinaryConverter.readInt(stream);
                for (int j = 0; j < psmCount; j++)
                {
                    precursorGroup.addPSM(getPSMFormat().readAPSMFromByteArray(stream));
                }
                cachedPrecursor.addPrecursor(precursorGroup);
            }
            p.addPSMs(cachedPrecursor);
        }
    }
}
