using ProteomicsTools.Molecule;

namespace FragLib.TransferObjects
{
    /// <summary>
    /// A theoretical or measured fragment ion: series, position, charge, m/z and neutral loss.
    /// </summary>
    public interface IFragmentIon
    {
        IonTypes Type { get; set; }
        ushort Position { get; set; }
        ushort Charge { get; set; }
        double Mz { get; set; }
        double Mass { get; }
        LossType LossType { get; set; }
    }
}
