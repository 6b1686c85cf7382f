namespace CachingFramework
{
    /// <summary>
    /// Owner of a store, for example one run; its ID names the store's temporary file.
    /// </summary>
    public interface IStoreOwner
    {
        long getID();
    }
}
