/*
 * Declares an empty internal class with no fields, methods or behaviour.
 */
namespace ProteomicsTools.Parser.PolyPeptide
{
    internal class PolyPeptideParser
    {
    }
}
