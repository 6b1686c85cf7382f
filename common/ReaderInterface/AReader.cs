using System.IO;
using EnvironmentVariables;

namespace ReaderInterface
{
    /// <summary>
    /// A line reader over a data source that can be read again from the start (Reset) and that
    /// carries a description of where its data came from.
    /// </summary>
    public abstract class AReader : TextReader
    {
        public string Source { get; private set; }

        public string SourcePath { get; private set; }

        public string SourceName { get; private set; }

        public SoftwareVersionType SourceUsedSoftwareVersion { get; private set; }

        public string SourceType { get; private set; }

        /// <summary>
        /// Starts reading again from the first line.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// The number of lines the source is known to hold, or -1 when it is not known.
        /// </summary>
        public virtual int getKnownLinesCount()
        {
            return -1;
        }

        public void setSource(string source)
        {
            Source = source;
        }

        public void setSourcePath(string path)
        {
            SourcePath = path;
        }

        public void setSourceName(string name)
        {
            SourceName = name;
        }

        public void setSourceUsedSoftwareVersion(SoftwareVersionType version)
        {
            SourceUsedSoftwareVersion = version;
        }

        public void setSourceType(string type)
        {
            SourceType = type;
        }
    }
}
