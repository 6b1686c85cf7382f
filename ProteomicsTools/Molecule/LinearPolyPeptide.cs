/*
 * Holds a linear peptide as its residue string, together with a decoy flag and a charge; the
 * constructor takes the string and the flag from its arguments and always starts the charge at
 * zero.
 */
using System;

namespace ProteomicsTools.Molecule
{
    public class LinearPolyPeptide : IMolecule
    {
        public string AA { get; set; }
        public int Charge { get; set; }
        public Boolean Decoy { get; set; }

        public LinearPolyPeptide(string s, Boolean p)
        {
            AA = s;
            Charge = 0;
            Decoy = p;
        }

        public string getCanonicalID()
        {
            throw new NotImplementedException();
        }

        public double getMass()
        {
            throw new NotImplementedException();
        }

        public ChemicalFormula getChemicalFormula()
        {
            throw new NotImplementedException();
        }
    }
}
