/*
 * Base of the modification types. The public getModifiedSequences and getModifiedSequence only
 * forward to the abstract do-methods that each subclass implements. The class also stores whether
 * the modification is fixed and how many variable ones a peptide may carry.
 */
using System.Collections.Generic;

namespace FragLib.Digest.Modifications
{
    public abstract class AbstractModification
    {
        private bool _isFixedModification = true;
        private int _maxVariableModificationsPerPeptide = 1;

        protected abstract List<string> doGetModifiedSequences(string sequence);
        protected abstract string doGetModifiedSequence(string sequence);

        public AbstractModification(bool isFixedModification = true)
        {
            IsFixedModification = isFixedModification;
        }

        /// <summary>
        /// Inverts the flag: isVariableModification true makes IsFixedModification false.
        /// </summary>
        public AbstractModification(bool isVariableModification, int maxVariableModificationsPerPeptide) : this(!isVariableModification)
        {
            MaxVariableModificationsPerPeptide = maxVariableModificationsPerPeptide;
        }

        #region gettersetter 
        public bool IsFixedModification
        {
            get { return _isFixedModification; }
            set { _isFixedModification = value; }
        }


        public int MaxVariableModificationsPerPeptide
        {
            get { return _maxVariableModificationsPerPeptide; }
            // Zero or negative values are ignored, so the limit stays at least 1.
            set { if (value > 0) _maxVariableModificationsPerPeptide = value; }
        }

        #endregion gettersetter
        public List<string> getModifiedSequences(string sequence)
        {
            return doGetModifiedSequences(sequence);
        }

        public string getModifiedSequence(string sequence)
        {
            return doGetModifiedSequence(sequence);
        }

    }
}
