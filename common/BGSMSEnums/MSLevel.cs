namespace BGSMSEnums
{
    /// <summary>
    /// The level of a measurement: MS1 for precursors, MS2 for fragments.
    /// </summary>
    public enum MSLevel
    {
        MS1 = 1,
        MS2 = 2
    }
}
