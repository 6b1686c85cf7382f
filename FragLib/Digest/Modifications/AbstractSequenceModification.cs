/*
 * Extends modifications with N- and C-terminal flags and two abstract checks that tell callers
 * whether a peptide or a whole protein needs the modification.
 */
namespace FragLib.Digest.Modifications
{
    public abstract class AbstractSequenceModification : AbstractModification
    {
        private bool _isNTerminalModification = false;
        private bool _isCTerminalModification = false;

        public abstract bool PeptideRequiresModification(string peptideSequence, bool peptideIsNTerminal, bool peptideIsCTerminal);
        public abstract bool ProteinRequiresModification(string proteinSequence);

        /// <summary>
        /// Passes true to the base, so every sequence modification is fixed.
        /// </summary>
        public AbstractSequenceModification(bool isNTerminalModification, bool isCTerminalModification) : base(true)
        {
            IsNTerminalModification = isNTerminalModification;
            IsCTerminalModification = isCTerminalModification;
        }

        #region gettersetter 
        public bool IsNTerminalModification
        {
            get { return _isNTerminalModification; }
            set { _isNTerminalModification = value; }
        }


        public bool IsCTerminalModification
        {
            get { return _isCTerminalModification; }
            set { _isCTerminalModification = value; }
        }


        #endregion gettersetter


    }
}
