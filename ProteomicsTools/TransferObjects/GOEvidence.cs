namespace ProteomicsTools.TransferObjects
{
    /// <summary>
    /// GO evidence codes as written in column 7 of a GAF file, stored as a byte; Unknown for a code
    /// that is missing or not listed.
    /// </summary>
    public enum GOEvidence : byte
    {
        Unknown,
        EXP, IDA, IPI, IMP, IGI, IEP,
        HTP, HDA, HMP, HGI, HEP,
        IBA, IBD, IKR, IRD,
        ISS, ISO, ISA, ISM, IGC, RCA,
        TAS, NAS, IC, ND, IEA
    }
}
