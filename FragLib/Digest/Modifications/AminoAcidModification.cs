using System.Collections.Generic;

namespace FragLib.Digest.Modifications
{
    /// <summary>
    /// Changes one amino acid into a modification character, either everywhere (fixed) or in all
    /// combinations (variable).
    /// </summary>
    public class AminoAcidModification : AbstractModification
    {
		//Fields
        private char _modifiedAminoAcid;
        private char _modificationCharacter;
        private string _modificationString;
        private string _fullModificationString;

        #region Contructors
        /// <summary>
        /// By using this Constructor an amino acid modification will be instantiated as a fixed modification (which is default).
        /// </summary>
        /// <param name="modifiedAminoAcid">The one letter code for the target Amino Acid of your modification. It is the one
        /// letter code, which will be found in the coexisting protein's sequences, which you wish to modify.</param>
        /// <param name="modificationString">The name of the modification. For example: "[+C2+H3+N+O]".</param>
        /// <param name="modificationCharacter">The modification character. This character is refered to in the coexisting protein's
        /// sequences. This character should be unused in Amino acid in literature (eg 1char Code only contains character A to Z).</param>
        public AminoAcidModification(char modifiedAminoAcid, string modificationString, char modificationCharacter, bool isFixedModification = true) : base(isFixedModification)
        {
            _modifiedAminoAcid = modifiedAminoAcid;
            _modificationCharacter = modificationCharacter;
            _modificationString = modificationString;
            _fullModificationString = _modifiedAminoAcid + _modificationString;
        }

        /// <summary>
        /// By using this Constructor an amino acid modification will be instantiated as a variable modification.
        /// </summary>
        /// <param name="modifiedAminoAcid">The one letter code for the target Amino Acid of your modification. It is the one
        /// letter code, which will be found in the coexisting protein's sequences, which you wish to modify.</param>
        /// <param name="modificationString">The name of the modification. For example: "[+C2+H3+N+O]".</param>
        /// <param name="modificationCharacter">The modification character. This character is refered to in the coexisting protein's
        /// sequences. This character should be unused in Amino acid in literature (eg 1char Code only contains character A to Z).</param>
        /// <param name="isVariableModification">This value should be "true", since it is a variable modification.</param>
        /// <param name="maxVariableModifications">The amount of variable modification of the same kind, which are allowed
        /// at a maximum at one single peptide sequence instance. An amount of 3 would for example mean, that at maximum 3 modifications
        /// of kind "[+O]" could be mapped onto one peptide.</param>
        public AminoAcidModification(char modifiedAminoAcid, string modificationString, char modificationCharacter, bool isVariableModification, int maxVariableModifications) : base(isVariableModification, maxVariableModifications)
        {
            _modifiedAminoAcid = modifiedAminoAcid;
            _modificationCharacter = modificationCharacter;
            _modificationString = modificationString;
            _fullModificationString = _modifiedAminoAcid + _modificationString;
        }


        #endregion Constructors


        //Methods
        #region Getters&ModifyingData
        /// <summary>
        /// In the case of the fixed type of instance this method will simply return a list with one item,
        /// which represents the protein sequence given as input parameter, for which all characters
        /// (which match the modified Amino Acid) have been replaced by the newly defined modification character.
        /// In case of the variable type instance this method will take the modification character and map it onto all possible combinations.
        /// </summary>
        /// <param name="sequence">The sequence, which holds the modified Amino Acids, which you wish to get a list of all possible
        /// modifications from.</param>
        protected override List<string> doGetModifiedSequences(string sequence)
        {
            /* Fixed Example
             * Sequence: 		"XAMBVAAMAMBCVAAMMMMB"
             * it should return: "XAcBVAAcAcBCVAAccccB" */

            List<string> modifiedSequences = new List<string>();
            // A null sequence yields an empty list.
            if (sequence != null)
            {
                if (IsFixedModification)
                {
                    modifiedSequences.Add(doGetModifiedSequence(sequence));
                }
                else
                {
                    // modCounter[j] holds the number of modifications already in
                    // modifiedSequences[j]. The two lists grow in step.
                    List<int> modCounter = new List<int>();
                    modCounter.Add(0);
                    modifiedSequences.Add("");
                    for (int pos = 0; pos < sequence.Length; pos++)
                    {

                        char c = sequence[pos];
                        if (c == _modifiedAminoAcid)
                        {
                            // Only sequences that existed before this residue are extended, so new
                            // variants are not extended twice here. The character replaces the
                            // residue in the new variant. For example, "AMM" with a maximum of 1
                            // gives "AMM", "AxM" and "AMx", where x is the modification character.
                            int cl = modifiedSequences.Count;
                            for (int j = 0; j < cl; j++)
                            {
                                if (modCounter[j] < MaxVariableModificationsPerPeptide)
                                {
                                    modifiedSequences.Add(modifiedSequences[j] + _modificationCharacter);
                                    modCounter.Add(modCounter[j] + 1);
                                }

                                modifiedSequences[j] = modifiedSequences[j] + c;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < modifiedSequences.Count; j++)
                            {
                                modifiedSequences[j] = modifiedSequences[j] + c;
                            }
                        }
                    }
                }
            }
            return modifiedSequences;
        }

        /// <summary>
        /// This method will return the sequence for which all occurences of the modified Amino Acid will
        /// be substituted with the modification character.
        /// </summary>
        /// <param name="sequence">The sequence, which holds the modified Amino Acids, which you wish to modify.</param>
        protected override string doGetModifiedSequence(string sequence)
        {
            if (sequence != null)
            {
                // In fixed mode every occurrence is replaced. Matching is case-sensitive.
                return sequence.Replace(_modifiedAminoAcid, _modificationCharacter);
            }
            return null;
        }
        #endregion Getters&ModifyingData


        #region GetterSetter

        /// <summary>
        /// The one letter code of the modified amino acid.
        /// </summary>
        public char ModifiedAminoAcid
        {
            get { return _modifiedAminoAcid; }
        }

        /// <summary>
        /// The modification character, which will be found in the coexisting protein's sequences.
        /// This character should be unused in Amino acid in literature (eg 1char Code only contains
        /// character A to Z, or lower character a to z).
        /// </summary>
        public char ModificationCharacter
        {
            get { return _modificationCharacter; }
            // Overwritten when DigestOptions registers the modification.
            set { _modificationCharacter = value; }
        }

        /// <summary>
        /// The name of the modification. For example: "[+C2+H3+N+O]".
        /// </summary>
        public string ModificationString
        {
            get { return _modificationString; }
        }

        public string FullModificationString
        {
            get { return _fullModificationString; }
        }


        #endregion GetterSetter
    }
}
