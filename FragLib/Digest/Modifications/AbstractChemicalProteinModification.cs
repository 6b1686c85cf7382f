/*
 * A sequence modification subtype that adds no members; its constructor only forwards the N- and
 * C-terminal flags to AbstractSequenceModification.
 */
namespace FragLib.Digest.Modifications
{
    public abstract class AbstractChemicalProteinModification : AbstractSequenceModification
    {
        public AbstractChemicalProteinModification(bool isNTerminalModification, bool isCTerminalModification) : base(isNTerminalModification, isCTerminalModification)
        {
            //empty
        }
    }
}
