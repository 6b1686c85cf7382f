using System.Threading;

namespace OwnedListLib
{
    /// <summary>
    /// An item kept in an owner's list, known by an ID that is unique in the process.
    /// </summary>
    public abstract class AOwnedItem
    {
        private static long lastID = 0;

        private readonly long id = Interlocked.Increment(ref lastID);

        public long ID
        {
            get { return id; }
        }
    }
}
