using System.Collections.Generic;
using System.IO;

namespace CachingFramework
{
    /// <summary>
    /// Keeps items of one owner on disk: store writes an item through doStore to the end of a
    /// temporary file (prefix + owner ID under getStoragePath) and releases it from memory, get
    /// reads its block back through doGet. limit caps the file size in bytes (-1: no cap).
    /// </summary>
    public abstract class AbstractStore<TOwner, TItem>
        where TOwner : IStoreOwner
        where TItem : IStorageItem
    {
        protected TOwner owner;
        private readonly string prefix;
        private readonly long limit;
        private readonly object syncRoot;
        private readonly Dictionary<long, MemoryBlock> blocks = new Dictionary<long, MemoryBlock>();
        private FileStream file;

        /// <param name="syncRoot">lock shared with other stores; null gives the store its own.</param>
        protected AbstractStore(TOwner owner, string prefix, long limit, object syncRoot)
        {
            this.owner = owner;
            this.prefix = prefix;
            this.limit = limit;
            this.syncRoot = syncRoot ?? new object();
        }

        protected abstract string getStoragePath();
        protected abstract bool doStore(TItem item);
        protected abstract void doGet(TItem item, MemoryBlock block);

        public string getFileName()
        {
            return Path.Combine(getStoragePath(), prefix + owner.getID() + ".tmp");
        }

        /// <summary>
        /// Writes the item to disk and releases it; false when the file has reached the limit
        /// or doStore fails, in which case the item stays in memory.
        /// </summary>
        public bool store(TItem item)
        {
            lock (syncRoot)
            {
                FileStream f = open();
                if (limit >= 0 && f.Length >= limit)
                {
                    return false;
                }
                long start = f.Seek(0, SeekOrigin.End);
                if (!doStore(item))
                {
                    f.SetLength(start);
                    return false;
                }
                f.Flush();
                blocks[item.getID()] = new MemoryBlock(start, f.Position - start);
                item.clearStorageItem();
                return true;
            }
        }

        /// <summary>
        /// Loads a stored item back through doGet; false when the item was never stored.
        /// </summary>
        public bool get(TItem item)
        {
            lock (syncRoot)
            {
                MemoryBlock block;
                if (!blocks.TryGetValue(item.getID(), out block))
                {
                    return false;
                }
                open().Seek(block.offset, SeekOrigin.Begin);
                doGet(item, block);
                return true;
            }
        }

        public bool contains(TItem item)
        {
            lock (syncRoot)
            {
                return blocks.ContainsKey(item.getID());
            }
        }

        /// <summary>
        /// Appends to the store file at the current position.
        /// </summary>
        protected void write(byte[] data)
        {
            open().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads size bytes from the current position into buffer and returns it.
        /// </summary>
        protected byte[] read(ref byte[] buffer, long size)
        {
            FileStream f = open();
            int done = 0;
            while (done < size)
            {
                int n = f.Read(buffer, done, (int)(size - done));
                if (n <= 0)
                {
                    throw new EndOfStreamException(getFileName());
                }
                done += n;
            }
            return buffer;
        }

        /// <summary>
        /// Forgets all stored items; the file is emptied.
        /// </summary>
        public void clear()
        {
            lock (syncRoot)
            {
                blocks.Clear();
                if (file != null)
                {
                    file.SetLength(0);
                }
            }
        }

        /// <summary>
        /// Closes and deletes the store file.
        /// </summary>
        public void clearTemporaryDataOnHDD()
        {
            lock (syncRoot)
            {
                blocks.Clear();
                if (file != null)
                {
                    file.Dispose();
                    file = null;
                }
                string name = getFileName();
                if (File.Exists(name))
                {
                    File.Delete(name);
                }
            }
        }

        private FileStream open()
        {
            if (file == null)
            {
                Directory.CreateDirectory(getStoragePath());
                file = new FileStream(getFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            return file;
        }
    }
}
