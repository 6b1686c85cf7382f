/*
 * Contract for computing a fragment m/z from mass, ion type, charge and loss type, in two
 * variants.
 */
using ProteomicsTools.Molecule;
using FragLib.TransferObjects;

namespace ProteomicsTools.MSAlgorithms.Interfaces
{
    public interface IFragmentCalculator
    {
        double getMz(double fragmentMass, IonTypes ionType, ushort charge, LossType lType);
        double getLosstypeMzFromIon(double fragmentMass, IonTypes ionType, ushort charge, LossType lType);
    }
}
