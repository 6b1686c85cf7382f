namespace BGSMSEnums
{
    /// <summary>
    /// The instrument vendor. ABSciex and ABSCIEX are one vendor under two spellings.
    /// </summary>
    public enum VendorType
    {
        ABSciex,
        ABSCIEX = ABSciex
    }
}
