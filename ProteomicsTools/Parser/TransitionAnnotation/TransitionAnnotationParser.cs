/*
 * Turns one transition annotation string into a dictionary of EnumMTFKeys values.
 * detectTransitionAnnotationFormat classifies the string by trying public regex patterns in a
 * fixed order, and parse hands it to the matching layout parser. The dotted layout is read through
 * a minimal, medium and maximal pattern, the underscore layout through one pattern, and the
 * semicolon layout by position after splitting. Ids, fragment series and labels are stored as
 * strings, charges and fragment numbers as int.Parse results, and intensity and iRT through
 * SafeParse. Each layout parser returns an empty dictionary for a null string.
 */
using static ProteomicsTools.Data.TransitionMeasurement;
using ProteomicsTools.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProteomicsTools.Parser.TransitionAnnotation
{
    public partial class TransitionAnnotationParser
    {
        /// <summary>
        /// Prefix-only test for the dotted layout: protein (no dots), sequence, precursor charge,
        /// then fragment type and number. Anything after that is ignored, so 'PROTA.PEPTIDEK.2.y5'
        /// passes even though parseBGSTransitionAnnotation later also needs fragment charge,
        /// isotope and intensity.
        /// </summary>
        public readonly string detectBGSFormatRegex = "^(?<PROT>[^\\.]+)\\.(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+)\\.(?<PREC_Z>[-\\+\\d]+)\\.(?<FRG_TYPE>[xyzabc])(?<FRG_NUM>\\d+)";

        /// <summary>
        /// Underscore layout, e.g. 'PROTA.PEPTIDEK.2_y5_1.L': precursor charge, fragment type and
        /// number, and fragment charge are joined by '_', followed by a label that may be empty.
        /// </summary>
        public readonly string detectBGSmProphetGSFormatRegex = "^(?<PROT>[^\\.]+)\\.(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+)\\.(?<PREC_Z>[-\\+\\d]+)_(?<FRG_TYPE>[xyzabc])(?<FRG_NUM>\\d+)_(?<FRG_Z>[-\\+\\d]+)\\.(?<LABEL>[\\w]*)";

        /// <summary>
        /// Full semicolon layout ending in '@', e.g. '12;PEPTIDEK;2;EG7;y;5;1;80;-3.5@'; the fourth
        /// field is captured as PROT here, but parseElutionGroupTransitionAnnotation treats it as
        /// the elution group id.
        /// </summary>
        public readonly string detectElutionGroupFormatRegex = "^(?<TRS_ID>\\d+);(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+);(?<PREC_Z>[-\\+\\d]+);(?<PROT>[^\\.]+);(?<FRG_TYPE>[xyzabc]);(?<FRG_NUM>\\d+);(?<FRG_Z>[-\\+\\d]+);(?<REL_INT>[\\d]+);(?<IRT>[-\\+\\d\\.]+)\\@";

        /// <summary>
        /// Looser semicolon check that requires only id, sequence, charge and a fourth field
        /// followed by ';', so shorter or unterminated rows are still classed as the elution group
        /// layout.
        /// </summary>
        public readonly string detectElutionGroupFormatRegexSmall = "^(?<TRS_ID>\\d+);(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+);(?<PREC_Z>[-\\+\\d]+);(?<PROT>[^\\.]+);.*";

        /// <summary>
        /// Base dotted layout, e.g. 'PROTA.PEPTIDEK.2.y5.1.L.80': adds fragment charge, isotope
        /// label and an integer intensity, and accepts any tail.
        /// </summary>
        public readonly string BGSFormatRegexMinimal = "^(?<PROT>[^\\.]+)\\.(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+)\\.(?<PREC_Z>[-\\+\\d]+)\\.(?<FRG_TYPE>[xyzabc])(?<FRG_NUM>\\d+)\\.(?<FRG_Z>[-\\+\\d]+)\\.(?<ISOTYPE>[^\\.]+)\\.(?<REL_INT>[\\d]+).*$";

        /// <summary>
        /// Extends the base with two numeric ids and must end right after them; '...L.80.12.345'
        /// gives SQL_ID 12 and TRS_ID 345.
        /// </summary>
        public readonly string BGSFormatRegexMedium = "^(?<PROT>[^\\.]+)\\.(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+)\\.(?<PREC_Z>[-\\+\\d]+)\\.(?<FRG_TYPE>[xyzabc])(?<FRG_NUM>\\d+)\\.(?<FRG_Z>[-\\+\\d]+)\\.(?<ISOTYPE>[^\\.]+)\\.(?<REL_INT>[\\d]+)\\.(?<SQL_ID>\\d+)\\.(?<TRS_ID>\\d+)$";

        /// <summary>
        /// Extends the medium layout with '.iRT:' and a signed decimal, e.g.
        /// '...80.12.345.iRT:-3.5'; it has no end anchor, so text after the number is allowed.
        /// </summary>
        public readonly string BGSFormatRegexMaximal = "^(?<PROT>[^\\.]+)\\.(?<PEP>[ACDEFGHIKLMNPQRSTVWYUXZBO&@$]+)\\.(?<PREC_Z>[-\\+\\d]+)\\.(?<FRG_TYPE>[xyzabc])(?<FRG_NUM>\\d+)\\.(?<FRG_Z>[-\\+\\d]+)\\.(?<ISOTYPE>[^\\.]+)\\.(?<REL_INT>[\\d]+)\\.(?<SQL_ID>\\d+)\\.(?<TRS_ID>\\d+)\\.iRT:(?<IRT>[-\\+\\d\\.]+)";

        /// <summary>
        /// Removes one trailing '.' before numeric parsing; the greedy IRT group can end with a
        /// dot, so 'iRT:12.5.' captures '12.5.', which becomes '12.5'.
        /// </summary>
        private static Regex finalPointCurrentFormat = new Regex("\\.$");

        private static Regex finalPointBGSOldFormat = new Regex("\\.$");

        /// <summary>
        /// Chooses a layout with detectTransitionAnnotationFormat and parses with it; throws when
        /// no layout matches.
        /// </summary>
        public Dictionary<EnumMTFKeys, object> parse(string transitionAnnotation)
        {
            // Unknown reaches the throw below; every other value replaces the empty dictionary
            // with the chosen parser's result.
            TransitionAnnotationParser.ETransitionAnnotation eTransitionAnnotation = this.detectTransitionAnnotationFormat(transitionAnnotation);
            Dictionary<EnumMTFKeys, object> dictionary = new Dictionary<EnumMTFKeys, object>();
            switch (eTransitionAnnotation)
            {
                case TransitionAnnotationParser.ETransitionAnnotation.BGSFormat:
                    dictionary = this.parseBGSTransitionAnnotation(transitionAnnotation);
                    break;
                case TransitionAnnotationParser.ETransitionAnnotation.ElutionGroupFormat:
                    dictionary = this.parseElutionGroupTransitionAnnotation(transitionAnnotation, ';', '@');
                    break;
                case TransitionAnnotationParser.ETransitionAnnotation.LPPIDFormat:
                    dictionary = this.parseLPPIDTransitionAnnotation(transitionAnnotation, ';', '@');
                    break;
                case TransitionAnnotationParser.ETransitionAnnotation.BGSOldMProphetFormat:
                    dictionary = this.parseBGSOldMProphetAnnotation(transitionAnnotation);
                    break;
                case TransitionAnnotationParser.ETransitionAnnotation.Unknown:
                    throw new Exception("transition annotation format unknown");
            }
            return dictionary;
        }

        /// <summary>
        /// Order matters: the dotted check runs first, then the two semicolon checks, then the
        /// underscore layout and the LPPID layout. An underscore annotation whose precursor charge is
        /// followed by '.' instead of '_' would be taken as the dotted format.
        /// </summary>
        public TransitionAnnotationParser.ETransitionAnnotation detectTransitionAnnotationFormat(string transitionAnnotation)
        {
            // Evaluated up front but consulted only after both the dotted check and the semicolon
            // checks have failed.
            Match match = Regex.Match(transitionAnnotation, this.detectBGSmProphetGSFormatRegex);
            return Regex.Match(transitionAnnotation, this.detectBGSFormatRegex).Success ? TransitionAnnotationParser.ETransitionAnnotation.BGSFormat : (Regex.Match(transitionAnnotation, this.detectElutionGroupFormatRegex).Success || Regex.Match(transitionAnnotation, this.detectElutionGroupFormatRegexSmall).Success ? TransitionAnnotationParser.ETransitionAnnotation.ElutionGroupFormat : (match.Success ? TransitionAnnotationParser.ETransitionAnnotation.BGSOldMProphetFormat : (Regex.Match(transitionAnnotation, this.detectLPPIDFormatRegex).Success ? TransitionAnnotationParser.ETransitionAnnotation.LPPIDFormat : TransitionAnnotationParser.ETransitionAnnotation.Unknown)));
        }

        /// <summary>
        /// Unlike parseBGSTransitionAnnotation, a non-matching string returns an empty dictionary
        /// instead of throwing, as null does. 'PROTA.PEPTIDEK.2_y5_1.L' yields precursor charge 2,
        /// series "y", number 5, fragment charge 1 and label "L", and no intensity.
        /// </summary>
        public Dictionary<EnumMTFKeys, object> parseBGSOldMProphetAnnotation(string transitionAnnotation)
        {
            Dictionary<EnumMTFKeys, object> dictionary = new Dictionary<EnumMTFKeys, object>();
            if (transitionAnnotation == null)
            {
                return dictionary;
            }
            Match match = Regex.Match(transitionAnnotation, this.detectBGSmProphetGSFormatRegex);
            if (match.Success)
            {
                dictionary[EnumMTFKeys.eg_proteinId] = match.Groups["PROT"].ToString();
                string text = match.Groups["PEP"].ToString();
                // A sequence the helper reports as carrying ASCII modifications is kept verbatim
                // under two keys, while eg_aminoAcidSequence gets the stripped form; an unmodified
                // sequence fills only eg_aminoAcidSequence.
                if (AminoAcidSequenceWithASCIIMod.isAminoAcidSequenceWithAsciiMod(text))
                {
                    string value = text;
                    dictionary[EnumMTFKeys.tg_aminoAcidSequenceWithASCIIMod] = value;
                    dictionary[EnumMTFKeys.tg_userModifiedSequence] = value;
                    text = AminoAcidSequenceWithASCIIMod.getStrippedAminoAcidSequence(value);
                }
                dictionary[EnumMTFKeys.eg_aminoAcidSequence] = text;
                // The charge groups also accept text such as '+-', which passes the pattern but
                // makes int.Parse throw; that exception reaches the caller.
                dictionary[EnumMTFKeys.tg_precursorCharge] = int.Parse(match.Groups["PREC_Z"].ToString());
                dictionary[EnumMTFKeys.t_fragmentIonSeries] = match.Groups["FRG_TYPE"].ToString();
                dictionary[EnumMTFKeys.t_fragmentIonNumber] = int.Parse(match.Groups["FRG_NUM"].ToString());
                dictionary[EnumMTFKeys.t_fragmentIonCharge] = int.Parse(match.Groups["FRG_Z"].ToString());
                dictionary[EnumMTFKeys.tg_syntheticIsotopeGroupLabel] = match.Groups["LABEL"].ToString();
            }
            return dictionary;
        }

        /// <summary>
        /// Fills the base fields from the minimal pattern, then adds the transition id from the
        /// maximal or medium pattern, preferring maximal, whose iRT also goes into eg_iRT. Medium
        /// and maximal repeat the minimal pattern up to the intensity, and minimal accepts any
        /// tail, so a string they match also matches minimal. The exception is therefore raised
        /// exactly when minimal fails, e.g. for 'PROTA.PEPTIDEK.2.y5', which passes format
        /// detection.
        /// </summary>
        public Dictionary<EnumMTFKeys, object> parseBGSTransitionAnnotation(string transitionAnnotation)
        {
            Dictionary<EnumMTFKeys, object> dictionary = new Dictionary<EnumMTFKeys, object>();
            if (transitionAnnotation == null)
            {
                return dictionary;
            }
            Match match1 = Regex.Match(transitionAnnotation, this.BGSFormatRegexMinimal);
            Match match2 = Regex.Match(transitionAnnotation, this.BGSFormatRegexMedium);
            Match match3 = Regex.Match(transitionAnnotation, this.BGSFormatRegexMaximal);
            if (match1.Success)
            {
                dictionary[EnumMTFKeys.eg_proteinId] = match1.Groups["PROT"].ToString();
                string text = match1.Groups["PEP"].ToString();
                if (AminoAcidSequenceWithASCIIMod.isAminoAcidSequenceWithAsciiMod(text))
                {
                    string value = text;
                    dictionary[EnumMTFKeys.tg_aminoAcidSequenceWithASCIIMod] = value;
                    dictionary[EnumMTFKeys.tg_userModifiedSequence] = value;
                    text = AminoAcidSequenceWithASCIIMod.getStrippedAminoAcidSequence(value);
                }
                dictionary[EnumMTFKeys.eg_aminoAcidSequence] = text;
                dictionary[EnumMTFKeys.tg_precursorCharge] = int.Parse(match1.Groups["PREC_Z"].ToString());
                dictionary[EnumMTFKeys.t_fragmentIonSeries] = match1.Groups["FRG_TYPE"].ToString();
                dictionary[EnumMTFKeys.t_fragmentIonNumber] = int.Parse(match1.Groups["FRG_NUM"].ToString());
                dictionary[EnumMTFKeys.t_fragmentIonCharge] = int.Parse(match1.Groups["FRG_Z"].ToString());
                dictionary[EnumMTFKeys.tg_syntheticIsotopeGroupLabel] = match1.Groups["ISOTYPE"].ToString();
                string s = TransitionAnnotationParser.finalPointCurrentFormat.Replace(match1.Groups["REL_INT"].ToString(), "");
                dictionary[EnumMTFKeys.t_relativeFragmentIonIntensity] = EnvironmentVariables.Util.SafeParse(s);
            }
            if (match3.Success)
            {
                // The transition id stays a string in both the maximal and the medium branch.
                dictionary[EnumMTFKeys.t_transitionId] = match3.Groups["TRS_ID"].ToString();
                string s = TransitionAnnotationParser.finalPointCurrentFormat.Replace(match3.Groups["IRT"].ToString(), "");
                dictionary[EnumMTFKeys.eg_iRT] = EnvironmentVariables.Util.SafeParse(s);
            }
            else if (match2.Success)
                dictionary[EnumMTFKeys.t_transitionId] = match2.Groups["TRS_ID"].ToString();
            else if (!match1.Success)
                throw new Exception("transition annotation does not match the fensatix format");
            return dictionary;
        }

        /// <summary>
        /// Maps fields by position onto the nine keys in enumMtfKeysArray. With the terminator,
        /// '12;PEPTIDEK;2;EG7;y;5;1;80;-3.5@' loses its '@' and all nine fields are used; without
        /// it the last field is dropped, so '12;PEPTIDEK;2;EG7;extra' keeps only the first four.
        /// Fewer fields set fewer keys, and more than nine remaining fields throw.
        /// </summary>
        public Dictionary<EnumMTFKeys, object> parseElutionGroupTransitionAnnotation(string transitionAnnotation, char separator = ';', char terminator = '@')
        {
            EnumMTFKeys[] enumMtfKeysArray = new EnumMTFKeys[9] { EnumMTFKeys.t_transitionId, EnumMTFKeys.eg_aminoAcidSequence, EnumMTFKeys.tg_precursorCharge, EnumMTFKeys.eg_elutionGroupId, EnumMTFKeys.t_fragmentIonSeries, EnumMTFKeys.t_fragmentIonNumber, EnumMTFKeys.t_fragmentIonCharge, EnumMTFKeys.t_relativeFragmentIonIntensity, EnumMTFKeys.eg_iRT };
            Dictionary<EnumMTFKeys, object> dictionary = new Dictionary<EnumMTFKeys, object>();
            if (transitionAnnotation == null)
                return dictionary;
            bool flag = true;
            if (transitionAnnotation.EndsWith(terminator.ToString()))
            {
                transitionAnnotation = transitionAnnotation.Substring(0, transitionAnnotation.Length - 1);
                flag = false;
            }
            List<string> list = transitionAnnotation.Split(new char[1] { separator }).ToList<string>();
            // Split returns at least one element, so this drops only the final field of an
            // unterminated annotation.
            if (flag && list.Count > 0)
                list = list.GetRange(0, list.Count - 1);
            // Charges and the fragment number go through int.Parse and throw on bad text,
            // intensity and iRT go through SafeParse, the elution group id is read but not stored,
            // and the id and fragment series stay strings.
            for (int index = 0; index < list.Count; ++index)
            {
                if (index < enumMtfKeysArray.Length)
                {
                    if (enumMtfKeysArray[index].Equals(EnumMTFKeys.eg_aminoAcidSequence))
                    {
                        string str = list[index];
                        if (AminoAcidSequenceWithASCIIMod.isAminoAcidSequenceWithAsciiMod(str))
                        {
                            string value = str;
                            dictionary[EnumMTFKeys.tg_aminoAcidSequenceWithASCIIMod] = value;
                            dictionary[EnumMTFKeys.tg_userModifiedSequence] = value;
                            str = AminoAcidSequenceWithASCIIMod.getStrippedAminoAcidSequence(value);
                        }
                        dictionary[EnumMTFKeys.eg_aminoAcidSequence] = str;
                    }
                    else if (enumMtfKeysArray[index].Equals(EnumMTFKeys.tg_precursorCharge) || enumMtfKeysArray[index].Equals(EnumMTFKeys.t_fragmentIonNumber) || enumMtfKeysArray[index].Equals(EnumMTFKeys.t_fragmentIonCharge))
                        dictionary[enumMtfKeysArray[index]] = int.Parse(list[index]);
                    else if (enumMtfKeysArray[index].Equals(EnumMTFKeys.eg_iRT) || enumMtfKeysArray[index].Equals(EnumMTFKeys.t_relativeFragmentIonIntensity))
                        dictionary[enumMtfKeysArray[index]] = EnvironmentVariables.Util.SafeParse(list[index]);
                    else if (!enumMtfKeysArray[index].Equals(EnumMTFKeys.eg_elutionGroupId))
                        dictionary[enumMtfKeysArray[index]] = list[index];
                }
                else
                    throw new Exception("transition annotation does not match the elution group format");
            }
            return dictionary;
        }

        /// <summary>
        /// Result of detectTransitionAnnotationFormat; parse throws on Unknown and sends every
        /// other value to its own parser.
        /// </summary>
        public enum ETransitionAnnotation
        {
            BGSFormat,
            BGSOldMProphetFormat,
            ElutionGroupFormat,
            LPPIDFormat,
            Unknown,
        }
    }
}
