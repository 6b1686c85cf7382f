namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// A molecule with a canonical id, a mass and a chemical formula.
    /// </summary>
    public interface IMolecule
    {
        string getCanonicalID();
        double getMass();
        ChemicalFormula getChemicalFormula();
    }
}
