using System;
using System.Globalization;
using ProteomicsTools.Molecule;

namespace Examples
{
    /// <summary>
    /// ProteomicsTools molecules: parses two chemical formulas (arguments, or a carbamidomethyl delta
    /// and a 13C6 label), adds them and prints the monoisotopic mass and the CLPPID string.
    /// </summary>
    public static class ChemicalFormulas
    {
        public static void Run(string[] args)
        {
            ChemicalFormula first = new ChemicalFormula(args.Length > 0 ? args[0] : "C2H3NO");
            ChemicalFormula second = new ChemicalFormula(args.Length > 1 ? args[1] : "+13C6-C6");
            first.add(second);
            Console.WriteLine("sum:    " + first.String);
            Console.WriteLine("mass:   " + first.getMonoisotopicMass().Value.ToString("F6", CultureInfo.InvariantCulture));
            Console.WriteLine("CLPPID: " + first.CLPPIDString);
        }
    }
}
