/*
 * A sequence modification subtype with no members of its own; it forwards the terminal flags, and
 * NTerminalMethionineCleavingModification derives from it.
 */
namespace FragLib.Digest.Modifications
{
    public abstract class AbstractCleavingSequenceModification : AbstractSequenceModification
    {
        public AbstractCleavingSequenceModification(bool isNTerminalModification, bool isCTerminalModification) : base(isNTerminalModification, isCTerminalModification)
        {

        }
    }
}
