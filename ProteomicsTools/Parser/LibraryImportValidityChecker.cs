/*
 * Validates parsed library lines before import. Each line is a dictionary from column key to raw
 * text, and every non-empty value under a checked key is test-parsed as the type that key expects.
 * ParseAll numbers the lines from 1 and passes each to ParseLine. ParseLine stamps each error from
 * checkEntry with its row and the whole line, then appends it to the shared allErrors list that
 * Errors exposes. Keys that checkEntry does not handle are never reported, and an error's column
 * comes from the map given to the constructor.
 */
using FragLib.TransferObjects;
using static ProteomicsTools.Data.TransitionMeasurement;
using ProteomicsTools.Molecule;
using System;
using System.Collections.Generic;


namespace ProteomicsTools.Parser {
    public class LibraryImportValidityChecker {
        /// <summary>
        /// Maps each key to the column index reported in errors. checkEntry reads it only when an
        /// entry fails, so any key that can fail must be present or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<EnumMTFKeys, int> keyToColumnMap;
        /// <summary>
        /// Collects errors across ParseLine calls. ParseAll clears it first, and both ParseAll and
        /// Errors hand out this same instance, so a list returned earlier is emptied by the next
        /// ParseAll.
        /// </summary>
        List<LibraryParsingError> allErrors = new List<LibraryParsingError>();

        public LibraryImportValidityChecker(Dictionary<EnumMTFKeys, int> keyToColumnMap) {
            this.keyToColumnMap = keyToColumnMap;
        }


        public List<LibraryParsingError> ParseAll(List<Dictionary<EnumMTFKeys, string>> lines) {
            // Rows are 1-based, so the first line gets Row 1.
            int lineNr = 1;
            allErrors.Clear();
            foreach (Dictionary<EnumMTFKeys, string> line in lines) {
                ParseLine(line, lineNr++);
            }

            return allErrors;
        }

        public List<LibraryParsingError> Errors
        {
            get
            {
                return allErrors;
            }
        }

        /// <summary>
        /// Returns only this line's errors, but also appends them to allErrors without clearing it,
        /// so direct calls keep adding up until the next ParseAll. A line yields one error for each
        /// failing entry.
        /// </summary>
        public List<LibraryParsingError> ParseLine(Dictionary<EnumMTFKeys, string> line, int lineNr) {
            List<LibraryParsingError> errors = new List<LibraryParsingError>();
            foreach (KeyValuePair<EnumMTFKeys, string> entry in line) {
                LibraryParsingError err = checkEntry(entry.Key, entry.Value);
                if (err != null) {
                    err.Line = line;
                    err.Row = lineNr;
                    errors.Add(err);
                }
            }

            allErrors.AddRange(errors);
            return errors;
        }

        /// <summary>
        /// Describes one failed entry. Every check here sets IsFatal to true, and Row stays -1
        /// until ParseLine assigns it.
        /// </summary>
        public class LibraryParsingError {
            public readonly bool IsFatal;
            public readonly EnumMTFKeys Key;
            private Dictionary<EnumMTFKeys, string> line;
            private string errorMessage = "";
            public readonly int Column = -1;
            public int Row = -1;

            public LibraryParsingError(string errorMessage, int column, bool isFatal, EnumMTFKeys key) {
                this.IsFatal = isFatal;
                this.errorMessage = string.Intern(errorMessage);
                this.Column = column;
                this.Key = key;
            }

            public Dictionary<EnumMTFKeys, string> Line
            {
                set
                {
                    this.line = value;
                }
                get
                {
                    return this.line;
                }
            }

            /// <summary>
            /// Built on each read from Row and Column. For example, row 3 and column 5 give
            /// "Parsing error @ row 3, column 5: " followed by the stored message.
            /// </summary>
            public string ErrorMessage
            {
                get
                {
                    return "Parsing error @ row " + this.Row + ", column " + this.Column + ": " + this.errorMessage;
                }
            }


            public override string ToString() {
                return this.ErrorMessage;
            }
        }

        /// <summary>
        /// Returns null when the value passes or when the key has no rule. Null or empty values
        /// skip every rule, so blank cells are always accepted.
        /// </summary>
        private LibraryParsingError checkEntry(EnumMTFKeys key, string value) {
            if (!string.IsNullOrEmpty(value)) {
                switch (key)
                {
                    case EnumMTFKeys.eg_iRT:
                    case EnumMTFKeys.eg_predictedRT:
                    case EnumMTFKeys.tg_Q1:
                    case EnumMTFKeys.t_Q3:
                    case EnumMTFKeys.t_relativeFragmentIonIntensity:
                    case EnumMTFKeys.tg_driftTime:
                            double res;
                            // A value is rejected if the parse fails or if it yields NaN, so text
                            // like 'abc' fails either way.
                            if (!EnvironmentVariables.Util.TrySafeParse(value, false, out res) ||
                                    double.IsNaN(res)) {
                                return new LibraryParsingError("Value '" + value + "' is not a floating point number!", keyToColumnMap[key], true, key);
                            }
                            break;
                case EnumMTFKeys.eg_aminoAcidSequence:
                            if (!CanonicalLinearPolyPeptide.STRIPPEDSEQUENCE.IsMatch(value)) {
                                    return new LibraryParsingError("Value '" + value + "' contains unrecognized amino acid symbols!", keyToColumnMap[key], true, key);
                            }
                            break;
                        case EnumMTFKeys.t_fragmentIonNumber:
                            int intres;
                            if (!int.TryParse(value, out intres)) {
                                return new LibraryParsingError("Value '" + value + "' is not a valid integer number!", keyToColumnMap[key], true, key);
                            }
                            break;
                        case EnumMTFKeys.tg_precursorCharge:
                        case EnumMTFKeys.t_fragmentIonCharge:
                            byte byteres;
                            // byte.TryParse limits charges to 0..255: '2' passes, while '-1' and
                            // '256' fail.
                            if (!byte.TryParse(value, out byteres)) {
                                return new LibraryParsingError("Value '" + value + "' is not a valid. Must be an integer >= 0 and < 256 number!", keyToColumnMap[key], true, key);
                            }
                            break;
                        case EnumMTFKeys.eg_isDecoy:
                        case EnumMTFKeys.t_excludeFromAssay:
                            bool boolres;
                            if (!EnvironmentVariables.Util.TryParseBool(value, out boolres)) {
                                return new LibraryParsingError("Value '" + value + "' is not a bool. Must be an either 'True', 'False', '0' or '1'" , keyToColumnMap[key], true, key);
                            }
                            break;
                        case EnumMTFKeys.t_fragmentIonSeries:
                            value = value.Trim();
                            IonTypes ionType;
                            // Enum.TryParse is case-sensitive here and is matched against IonTypes
                            // member names after trimming.
                            if (!Enum.TryParse(value, out ionType)) {
                                return new LibraryParsingError("Invalid fragment ion type '" + value + "'", keyToColumnMap[key], true, key);
                            }
                            break;
                        case EnumMTFKeys.t_fragmentIonLossType:
                            value = value.Trim();
                            // Whitespace-only values reach this point because the empty check
                            // above ran before trimming. For example, '  ' trims to empty and is
                            // accepted.
                            if (string.IsNullOrEmpty(value)) {
                                return null;
                            }

                            var factory = CommonFragmentLossTypesFactory.getInstance();
                            factory.getCommonLossType(default(CommonLossTypes));
                            // The value is accepted when LossTypeFactory.getLossType does not
                            // throw for it; the result is not kept.
                            try {
                                var allTypes = LossTypeFactory.getLossType(value);
                            } catch (System.Exception ex) {
                                return new LibraryParsingError("'" + value + "' is not a supported fragment loss-type", keyToColumnMap[key], true, key);
                            }

                            break;
                    }
            }
            return null;
        }
    }
}
