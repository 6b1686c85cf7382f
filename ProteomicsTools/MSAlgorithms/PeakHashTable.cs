/*
 * Dictionary of peak lists keyed by integer m/z hash, backed by a fixed array sized from
 * FeatureDetectionUtil.MassToHash(maxMZ) + 1. A null slot means the key is absent, so Keys,
 * Values, Count and enumeration scan the whole array and skip nulls. Reads outside the array
 * return null, while writes outside it throw.
 */
using System;
using System.Collections.Generic;

namespace ProteomicsTools.MSAlgorithms
{
    public class PeakHashTable : IDictionary<int, List<MSPeak>>
    {
        private static readonly double HASHSTEPFACTOR = 10;
        private List<MSPeak>[] table;

        private double minMZ;
        private double maxMZ;

        /// <summary>
        /// The array covers hashes 0 through ToHash(maxMZ). The size is fixed here, and Clear keeps
        /// it.
        /// </summary>
        public PeakHashTable(double minMZ, double maxMZ)
        {
            int maxHash = ToHash(maxMZ);
            this.maxMZ = maxMZ;
            this.minMZ = 0;
            table = new List<MSPeak>[maxHash + 1];
        }

        #region IDictionary<int,List<MSPeak>> Members

        /// <summary>
        /// grabs the keys that have at least one item in the bucket
        /// </summary>
        public ICollection<int> Keys
        {

            // Builds a new list on every call by scanning all slots, so the cost grows with the
            // hash range, not with the number of filled keys.
            get
            {
                List<int> keys = new List<int>();
                for (int i = 0; i < table.Length; i++)
                {
                    if (table[i] != null)
                    {
                        keys.Add(i);
                    }
                }
                return keys;
            }
        }

        public ICollection<List<MSPeak>> Values
        {
            get
            {
                List<List<MSPeak>> peaks = new List<List<MSPeak>>();
                for (int i = 0; i < table.Length; i++)
                {
                    if (table[i] != null)
                    {
                        peaks.Add(table[i]);
                    }
                }
                return peaks;
            }
        }

        /// <summary>
        /// Goes through Keys, so each call allocates and scans the full array.
        /// </summary>
        public int Count
        {
            // Returns the number of filled keys, not counting empty slots.
            get { return Keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// try to return the peak list if the index is in range otherwise return null
        /// </summary>
        /// <param name="index1"></param>
        /// <returns></returns>
        public List<MSPeak> this[int index1]
        {
            get
            {
                if (index1 >= 0 && index1 < table.Length)
                {
                    return table[index1];
                }
                else
                {
                    return null;
                }
            }
            // Assigning null removes the key, since null slots are treated as absent everywhere.
            set
            {
                if (index1 >= 0 && index1 < table.Length)
                {
                    table[index1] = value;
                }
                else
                {
                    // Keys outside 0..table length − 1 cannot be stored.
                    throw new IndexOutOfRangeException("");
                }
            }
        }

        /// <summary>
        /// Returns false both for empty slots and for keys outside the array, without throwing.
        /// </summary>
        public bool TryGetValue(int index, out List<MSPeak> peaks)
        {
            peaks = this[index];
            return (peaks != null);

        }





        public bool ContainsKey(int index)
        {
            return (this[index] != null);
        }

        public int ToHash(double mz)
        {
            return FeatureDetectionUtil.MassToHash(mz);
        }
        #endregion

        #region ICollection<KeyValuePair<int,List<MSPeak>>> Members

        /// <summary>
        /// Overwrites an existing entry instead of rejecting a duplicate key.
        /// </summary>
        public void Add(int key, List<MSPeak> value)
        {
            this[key] = value;
        }

       
        /// <summary>
        /// Returns true only if the slot held a list; it is cleared either way.
        /// </summary>
        public bool Remove(int key)
        {
            bool peaksRemoved = this[key] != null;
            this[key] = null;
            return peaksRemoved;
        }

        public void Add(KeyValuePair<int, List<MSPeak>> item)
        {
            this[item.Key] = item.Value;
        }

        /// <summary>
        /// Allocates a fresh array of the same length, so the hash range is preserved.
        /// </summary>
        public void Clear()
        {
            table = new List<MSPeak>[this.table.Length];
        }

        /// <summary>
        /// Lists are compared by reference, so an equal but different list does not match.
        /// </summary>
        public bool Contains(KeyValuePair<int, List<MSPeak>> item)
        {
            return item.Value != null && this[item.Key] == item.Value;
        }

        /// <summary>
        /// Filled slots are written in ascending key order. A too-small target array throws partway
        /// through.
        /// </summary>
        public void CopyTo(KeyValuePair<int, List<MSPeak>>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<int, List<MSPeak>> pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

       

        public bool Remove(KeyValuePair<int, List<MSPeak>> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<int,List<MSPeak>>> Members

        /// <summary>
        /// Lazily yields filled slots in ascending key order, reading the array live during
        /// iteration.
        /// </summary>
        public IEnumerator<KeyValuePair<int, List<MSPeak>>> GetEnumerator()
        {
            for (int i = 0; i < table.Length; i++)
            {
                if (table[i] != null)
                {
                    yield return new KeyValuePair<int, List<MSPeak>>(i, table[i]);
                }
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
