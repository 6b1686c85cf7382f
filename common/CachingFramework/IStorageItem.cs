namespace CachingFramework
{
    /// <summary>
    /// An item that a store writes to disk and loads back; its ID keys the item's block in the
    /// store file.
    /// </summary>
    public interface IStorageItem
    {
        long getID();

        /// <summary>
        /// Releases the item's data from memory once it is on disk.
        /// </summary>
        void clearStorageItem();

        bool Invalid { get; set; }
    }
}
