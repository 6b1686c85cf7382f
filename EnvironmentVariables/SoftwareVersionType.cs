namespace EnvironmentVariables
{
    /// <summary>
    /// Editions and versions of the software, as tiers: a feature marked with a tier is shown from that
    /// tier on (compared with &gt;=). The names are written to and read from files, so they must not change.
    /// ALL is -1, the "no version given" value, and sits below every other tier.
    /// </summary>
    public enum SoftwareVersionType
    {
        ALL = -1,
        UNKNOWN = 0,
        Community = 1,
        V4_1 = 2,
        N = 3,
        PRO = 4
    }
}
