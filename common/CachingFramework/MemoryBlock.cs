namespace CachingFramework
{
    /// <summary>
    /// Where one stored item lies in a store file: its byte offset and its size in bytes.
    /// </summary>
    public class MemoryBlock
    {
        public long offset;
        public long size;

        public MemoryBlock(long offset, long size)
        {
            this.offset = offset;
            this.size = size;
        }
    }
}
