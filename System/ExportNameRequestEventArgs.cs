namespace System
{
    /// <summary>
    /// Asks for the file name of an export: ExportFileName starts as the proposed name and a
    /// handler may replace it; BaseEntity is what is exported.
    /// </summary>
    public class ExportNameRequestEventArgs : EventArgs
    {
        public ExportNameRequestEventArgs(object baseEntity, string proposedName)
        {
            BaseEntity = baseEntity;
            ExportFileName = proposedName;
        }

        public object BaseEntity { get; private set; }

        public string ExportFileName { get; set; }
    }
}
