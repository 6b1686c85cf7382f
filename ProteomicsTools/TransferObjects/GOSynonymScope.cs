namespace ProteomicsTools.TransferObjects
{
    /// <summary>
    /// Scope of an OBO synonym line.
    /// </summary>
    public enum GOSynonymScope
    {
        EXACT,
        BROAD,
        NARROW,
        RELATED
    }
}
