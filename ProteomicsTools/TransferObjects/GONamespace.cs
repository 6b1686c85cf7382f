namespace ProteomicsTools.TransferObjects
{
    /// <summary>
    /// The three GO namespaces, stored as a byte. The OBO names (biological_process, ...) and the
    /// GAF aspect names (Process, ...) are aliases of one value, so terms read from an ontology and
    /// entries imported from a GAF file meet in every namespace filter; none is an alias of Unknown.
    /// Under Mono, ToString() of an aliased value gives the second name of each pair below, except
    /// for the last value, where it gives the first: the order makes reports show the OBO names and
    /// Unknown.
    /// </summary>
    public enum GONamespace : byte
    {
        none = 0,
        Unknown = none,
        Process = 1,
        biological_process = Process,
        Function = 2,
        molecular_function = Function,
        cellular_component = 3,
        Component = cellular_component
    }
}
