using ProteomicsTools.Parser.CustomModificationParsing;
using System.Collections.Generic;
using static ProteomicsTools.Data.TransitionMeasurement;

namespace ProteomicsTools.Parser.TransitionAnnotation
{
    public partial class TransitionAnnotationParser
    {
        /// <summary>
        /// Semicolon layout like the elution group one, with a modified sequence in LPPID notation
        /// ("_PEPM[+O]K_", termini as '_', modifications in brackets) in place of the plain
        /// sequence.
        /// </summary>
        public readonly string detectLPPIDFormatRegex = "^(?<TRS_ID>\\d+);(?<LPPID>_[^;]*_(\\[[^;\\]]*\\])?);(?<PREC_Z>[-\\+\\d]+);";

        /// <summary>
        /// Reads the fields as parseElutionGroupTransitionAnnotation does; the LPPID goes to
        /// tg_moleculeId and its residues, without termini and modifications, to
        /// eg_aminoAcidSequence.
        /// </summary>
        public Dictionary<EnumMTFKeys, object> parseLPPIDTransitionAnnotation(string transitionAnnotation, char separator = ';', char terminator = '@')
        {
            if (transitionAnnotation == null)
            {
                return new Dictionary<EnumMTFKeys, object>();
            }
            string[] fields = transitionAnnotation.Split(separator);
            string lppid = fields.Length > 1 ? fields[1] : null;
            if (lppid != null)
            {
                fields[1] = new CustomModifiedSequenceParser(true).Parse(lppid).StrippedCMID.Replace("_", "");
            }
            Dictionary<EnumMTFKeys, object> dictionary = parseElutionGroupTransitionAnnotation(string.Join(separator.ToString(), fields), separator, terminator);
            if (dictionary.ContainsKey(EnumMTFKeys.eg_aminoAcidSequence))
            {
                dictionary[EnumMTFKeys.tg_moleculeId] = lppid;
            }
            return dictionary;
        }
    }
}
