/*
 * Holds a static run method whose body is empty, so calling it does nothing.
 */
using ProteomicsTools.Molecule;
using ProteomicsTools.TransferObjects.BasicObjects;

namespace ProteomicsTools.TestClasses
{
    public class TestPolyPeptide
    {
        public static void run() {        
        }
    }
}
