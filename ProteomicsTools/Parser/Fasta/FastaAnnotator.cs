/*
 * Fills in parsed metadata for proteins by choosing a FASTA parsing rule for each protein and
 * running it on the protein's FASTA description. annotate gathers the distinct proteins from all
 * lists, asks getRule for each one's rule, stores the parsed Meta and then derives InferenceId
 * from it. The proteins are changed in place and the same array is returned. getRule prefers a
 * rule carried by the protein itself, then the single rule given at construction, then a lookup by
 * the FASTA path of a digest protein.
 */
using System;
using System.Collections.Generic;
using MessageLoggerNS;
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.Digest;
using ProteomicsTools.TransferObjects.Enums;
using ProteomicsTools.TransferObjects.Interfaces;
using ProteomicsTools.TransferObjects.Parsing;
using TokenizedParsingEditor;

namespace ProteomicsTools.Parser.Fasta
{
    public class FastaAnnotator
    {
        #region Fields
        private Dictionary<string, FASTAParsingRule> parsingRules;

        private FASTAParsingRule parsingRule;

        #endregion

        #region Constructors
        public FastaAnnotator()
        {
        }
        public FastaAnnotator(Dictionary<string, FASTAParsingRule> parsingRules)
        {
            this.parsingRules = parsingRules;
        }
        public FastaAnnotator(FASTAParsingRule rule)
        {
            this.parsingRule = rule;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Proteins with no rule are left untouched. A failure on one protein is logged and the
        /// loop goes on. If Parse throws, Meta and InferenceId keep their old values; if only
        /// getInferenceGroup throws, the new Meta stays.
        /// </summary>
        public List<IProtein>[] annotate(List<IProtein>[] proteins)
        {
            // Proteins occurring in several lists are annotated once, as judged by the set's
            // equality for IProtein.
            HashSet<IProtein> proteinSet = new HashSet<IProtein>();
            foreach (List<IProtein> list in proteins)
            {
                foreach (IProtein protein in list)
                {
                    proteinSet.Add(protein);
                }
            }
            foreach (IProtein protein in proteinSet)
            {
                FASTAParsingRule rule = getRule(protein);
                if (rule == null)
                {
                    continue;
                }
                try
                {
                    protein.Meta = rule.Parse(protein.FastaDescription);
                    // Must follow the Meta assignment, because the inference group is computed
                    // from the freshly parsed Meta.
                    protein.InferenceId = rule.getInferenceGroup(protein.Meta);
                }
                catch (Exception ex)
                {
                    MessageLogger.getInstance().logLine("Error in protein annotation: " + ex.Message, ErrorLevel.Error, MessageType.JESUS, ex);
                }
            }
            return proteins;
        }

        protected virtual FASTAParsingRule getRule(IProtein protein)
        {
            //this is necessary if the fasta collections get merged such that multiple fasta annotation rules are stored.
            //So far this only happens when an experiment planned for HiRIEF is analysed without proper entries in the sample table.
            if (protein is FASTAFileProteinEntry)
            {
                // The protein's own rule wins even when it is null; the rules given at
                // construction are then not consulted.
                return ((FASTAFileProteinEntry)protein).ParsingRule;
            }
            else
            {
                FASTAParsingRule rule = null;
                // The single rule is used only when no dictionary was given. With the
                // parameterless constructor both are null, so only FASTAFileProteinEntry proteins
                // get a rule.
                if (parsingRules == null && parsingRule != null)
                {
                    return parsingRule;
                }
                else if (protein is DigestProtein && parsingRules != null)
                {
                    // Rules are keyed by FASTA file path; a digest protein whose path is not in
                    // the dictionary gets null and is skipped.
                    string fastaPath = ((DigestProtein)protein).FastaPath;
                    if (parsingRules.TryGetValue(fastaPath, out rule))
                    {
                        return rule;
                    }
                }
            }
            return null;
        }


        #endregion
    }
}
