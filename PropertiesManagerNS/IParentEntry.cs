namespace PropertiesManagerNS
{
    /// <summary>
    /// Owner of a set of stored schemas (the .prop files of one kind of settings profile).
    /// </summary>
    public interface IParentEntry
    {
        /// <summary>
        /// Directory of the schema files, ending with a directory separator.
        /// </summary>
        string getSchemaStorageDir();
    }
}
