/*
 * Reads modification definitions from XML laid out as /modifications/modification nodes and turns
 * each into a ModificationObject. Each object carries position, type, terminus, title-based source
 * info, and per-site neutral losses and diagnostic peaks. parseMaxQuantComposition splits element
 * composition strings into an added formula string and a subtracted one. parsePDComposition does
 * the same for a form where a mass number may precede the element letters. Each modification is
 * read inside its own try block, so a bad node is skipped and later nodes are still read. The
 * reader comes from the constructor, and readModificationsXML closes it only when the constructor
 * opened the file itself.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using EnvironmentVariables.XML;
using ProteomicsTools.Molecule;
using ProteomicsTools.TransferObjects.SearchEngine.Modification;

#endregion

namespace ProteomicsTools.Parser.MaxQuantModificationFile
{
    public class MaxQuantModificationsFileHandler
    {
        #region Fields
        /// <summary>
        /// Source of the XML. didOpenStream is true only when the path constructor opened the file,
        /// and only then does readModificationsXML close the reader.
        /// </summary>
        private StreamReader reader;
        private bool didOpenStream;

        private const string fileNotFoundMsg = "modifications.xml not found or is inaccessible. Please check file parameters!";

        /// <summary>
        /// Splits a token like 'H(-1)' into symbol 'H', isotope marker '' and amount '-1'. The
        /// marker is a run of the letters x, y or z after the symbol, so a symbol cannot contain
        /// those letters.
        /// </summary>
        private static Regex siteRegex = new Regex(@"([^xyz]*)([xyz]*)\((.*)\)", RegexOptions.Compiled);
        /// <summary>
        /// The same split without an amount, used for bare tokens such as 'N'. Every group is
        /// optional, so a match always succeeds, possibly with empty groups.
        /// </summary>
        private static Regex regexWithoutAmount = new Regex(@"([^xyz]*)([xyz]*)", RegexOptions.Compiled);
        /// <summary>
        /// Optional leading mass number, then letters, then the amount in parentheses: '13C(2)'
        /// gives '13', 'C' and '2'.
        /// </summary>
        private static Regex pdSiteRegex = new Regex(@"(^[0-9]*)([a-zA-Z]+)\((.*)\)", RegexOptions.Compiled);
        #endregion


        #region Constructor

        /// <summary>
        /// Opens the file at once, so a missing or locked file throws here rather than in
        /// readModificationsXML.
        /// </summary>
        public MaxQuantModificationsFileHandler(string modXMLFile)
        {

            this.reader = new StreamReader(modXMLFile);
            this.didOpenStream = true;
        }

        /// <summary>
        /// A reader supplied by the caller is left open; closing it stays with the caller.
        /// </summary>
        public MaxQuantModificationsFileHandler(StreamReader streamReader)
        {
            this.reader = streamReader;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Parses the modifications from the MaxQuant XML file.
        /// </summary>
        /// <returns></returns>
        public List<ModificationObject> readModificationsXML()
        {
            List<ModificationObject> modifications = new List<ModificationObject>();
            // A failure outside a single modification, such as the whole document failing to
            // parse, is written to the console, and the modifications collected so far are
            // returned, possibly none.
            try
            {
                var parser = new DOMParser(reader);
                // Closed right after the parser is built, and only when this class opened the
                // file.
                if (didOpenStream)
                {
                    this.reader.Close();
                }
                foreach (XmlNode modNode in parser.fetchNodeList("/modifications/modification"))
                {
                    try
                    {
                        string addChemicalFormula = string.Empty;
                        string subtractChemicalFormula = string.Empty;
                        string title = modNode.Attributes["title"].Value;
                        string description = modNode.Attributes["description"].Value;
                        // A missing title, description or composition attribute throws here; the
                        // catch below then skips this modification, and the later ones are read.
                        parseMaxQuantComposition(modNode.Attributes["composition"].Value, ref addChemicalFormula,
                            ref subtractChemicalFormula);
                        XmlNode position = modNode.SelectSingleNode("./position");
                        string strPosition = position == null ? string.Empty : position.InnerText;
                        // Enum.Parse without ignoreCase needs the lowered text to equal a member
                        // name exactly. A missing position element gives an empty string, which
                        // throws and skips the whole modification.
                        ModificationPositionType modPositionType =
                            (ModificationPositionType)
                                Enum.Parse(typeof(ModificationPositionType), strPosition.ToLower());

                        XmlNode modTypeNode = modNode.SelectSingleNode("./type");
                        // A missing type element means 'standard'; an unrecognised value falls
                        // back to custom below.
                        string type = modTypeNode == null ? "standard" : modTypeNode.InnerText;

                        XmlNode terminusNode = null;
                        try
                        {
                            terminusNode = modNode.SelectSingleNode("./terminus_type");
                        }
                        catch (Exception)
                        {
                        }
                        // A missing terminus element means 'none', and an unrecognised value also
                        // falls back to none below.
                        string terminus = terminusNode == null ? "none" : terminusNode.InnerText;

                        ModificationType modType;
                        try
                        {
                            modType = (ModificationType) Enum.Parse(typeof(ModificationType), type.ToLower());
                        }
                        catch (Exception)
                        {
                            modType = ModificationType.custom;
                        }

                        TerminusType terminusType;
                        try
                        {
                            terminusType = (TerminusType) Enum.Parse(typeof(TerminusType),
                                        terminus.ToLower());
                        }
                        catch (Exception)
                        {
                            terminusType = TerminusType.none;
                        }

                        var sites = modNode.SelectNodes("./modification_site");
                        var addFormula = new Molecule.ChemicalFormula(addChemicalFormula);
                        var subtractFormula = new Molecule.ChemicalFormula(subtractChemicalFormula);
                        ModificationObject newMod = new ModificationObject(title, addChemicalFormula, subtractChemicalFormula,
                            modPositionType, modType, true);
                        newMod.NewTerminus = terminusType;
                        // The title serves as both names in the source record, which is tagged
                        // maxquant and carries the description.
                        newMod.addSourceInfo(ModificationSource.maxquant,
                            new ModificationSourceInfo(title, title, ModificationSource.maxquant, description));
                        // Each site gets its own neutral-loss and diagnostic-peak lists, keyed by
                        // the site attribute text. A site missing that attribute, or a loss or
                        // peak missing composition or shortname, throws and drops the whole
                        // modification.
                        foreach (XmlNode siteNode in sites)
                        {
                            var modSites = siteNode.Attributes["site"].Value;
                            var nlNodes = siteNode.SelectNodes("./neutralloss_collection/neutralloss");
                            List<ModificationNeutralLossType> neutralLossTypes = new List<ModificationNeutralLossType>();
                            List<ModificationDiagnosticPeakType> diagnosticPeaks;
                            foreach (XmlNode neutralLossNode in nlNodes)
                            {
                                string nlAddChemForm = string.Empty;
                                string nlSubChemForm = string.Empty;
                                string composition = neutralLossNode.Attributes["composition"].Value;
                                string shortNameNL = neutralLossNode.Attributes["shortname"].Value;
                                parseMaxQuantComposition(composition, ref nlAddChemForm, ref nlSubChemForm);
                                var neutralLossType = new ModificationNeutralLossType(shortNameNL, nlAddChemForm,
                                    nlSubChemForm);
                                neutralLossTypes.Add(neutralLossType);
                            }
                            newMod.addSite(modSites, neutralLossTypes);
                            var dNodes = siteNode.SelectNodes("./diagnostic_collection/diagnostic");
                            diagnosticPeaks = new List<ModificationDiagnosticPeakType>();
                            foreach (XmlNode dChemForm in dNodes)
                            {
                                string dAddChemForm = string.Empty;
                                string dSubChemForm = string.Empty;
                                string composition = dChemForm.Attributes["composition"].Value;
                                string shortNameD = dChemForm.Attributes["shortname"].Value;
                                parseMaxQuantComposition(composition, ref dAddChemForm, ref dSubChemForm);
                                var diagnosticPeak = new ModificationDiagnosticPeakType(shortNameD, dAddChemForm,
                                    dSubChemForm);
                                diagnosticPeaks.Add(diagnosticPeak);
                            }
                            newMod.addDiagnosticPeak(modSites, diagnosticPeaks);
                        }
                        modifications.Add(newMod);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            HashSet<string> title2Check = new HashSet<string>();
            foreach (ModificationObject modification in modifications)
            {

                title2Check.Add(modification.Title);
            }
            return modifications;
        }

        /// <summary>
        /// Parses a chemical formula from MaxQuant format. Positive amounts go to the added formula, negative ones to the subtracted formula.
        /// </summary>
        /// <param name="composition"></param>
        /// <param name="addChemicalFormula"></param>
        /// <param name="subtractChemicalFormula"></param>
        public static void parseMaxQuantComposition(string composition, ref string addChemicalFormula,
            ref string subtractChemicalFormula)
        {
            // Tokens are split on single spaces: 'H(-1) N O(2)' gives added 'NO2' and subtracted
            // 'H1'. Results are appended to the ref strings, so callers pass them in empty, as
            // readModificationsXML does.
            foreach (string modAtom in composition.Split(' '))
            {
                var modRegex = siteRegex.Match(modAtom);
                if (modRegex.Success)
                {
                    int amount, massNumber = 0;
                    string modAtomSymbol = modRegex.Groups[1].Value;
                    string modAtomIsotope = modRegex.Groups[2].Value;
                    // The isotope lookup runs for every token, but its result is used only when an
                    // x/y/z marker was present. If it returns n, 'Cx(2)' appends '(n)C2'.
                    short? massNumberNullable =
                        Isotopes.getInstance()
                            .getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol(modAtomIsotope,
                                modAtomSymbol);
                    if (!string.IsNullOrEmpty(modAtomIsotope) && massNumberNullable != null)
                    {
                        massNumber = massNumberNullable.Value;
                    }
                    string strAmount = modRegex.Groups[3].Value;
                    // An amount that does not parse leaves 0 and takes the else branch, so 'C(a)'
                    // appends 'C0' to the subtracted formula.
                    int.TryParse(strAmount, out amount);
                    if (amount > 0)
                    {
                        addChemicalFormula = addChemicalFormula + (massNumber > 0 ? "(" + massNumber + ")" : "") + modAtomSymbol +
                                             amount;
                    }
                    else
                    {
                        // Negative amounts become positive counts in the subtracted formula:
                        // 'H(-2)' appends 'H2'.
                        subtractChemicalFormula = subtractChemicalFormula + (massNumber > 0 ? "(" + massNumber + ")" : "") + modAtomSymbol +
                                                  amount * -1;
                    }
                }
                else
                {
                    // A token without parentheses counts as one added atom and is written without
                    // a number, so 'N' appends 'N'. An empty token, as from two spaces in a row,
                    // leaves an empty symbol and is ignored.
                    int massNumber = 0;
                    var regexResult = regexWithoutAmount.Match(modAtom);
                    var modAtomSymbol = regexResult.Groups[1].Value;
                    string modAtomIsotope = regexResult.Groups[2].Value;
                    if (modAtomSymbol != "")
                    {
                        short? massNumberNullable =
                            Isotopes.getInstance()
                                .getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol(modAtomIsotope,
                                    modAtomSymbol);
                        if (!string.IsNullOrEmpty(modAtomIsotope) && massNumberNullable != null)
                        {
                            massNumber = massNumberNullable.Value;
                        }
                        addChemicalFormula = addChemicalFormula + (massNumber > 0 ? "(" + massNumber + ")" : "") + modAtomSymbol;
                    }
                }
            }
        }

        public static void parsePDComposition(string composition, ref string addChemicalFormula,
            ref string subtractChemicalFormula)
        {
            if (composition.StartsWith("-"))
            {
                // Sometimes the first atom is subtracted; the leading sign is dropped.
                composition = composition.Substring(1);
            }
            // The splitting and the add or subtract choice match parseMaxQuantComposition, but
            // here the mass number comes from leading digits, not from an isotope lookup. '13C(2)
            // H(-1)' gives added '(13)C2' and subtracted 'H1'.
            foreach (string modAtom in composition.Split(' '))
            {
                var modRegex = pdSiteRegex.Match(modAtom);
                if (modRegex.Success)
                {
                    int amount, massNumber = 0;
                    string atomAmount = modRegex.Groups[1].Value;
                    string modAtomSymbol = modRegex.Groups[2].Value;
                    if (!string.IsNullOrEmpty(atomAmount))
                    {
                        // Digits that do not fit an int leave massNumber at 0, so no mass prefix
                        // is written.
                        int.TryParse(atomAmount, out massNumber);
                    }
                    string strAmount = modRegex.Groups[3].Value;
                    int.TryParse(strAmount, out amount);
                    if (amount > 0)
                    {
                        addChemicalFormula = addChemicalFormula + (massNumber > 0 ? "(" + massNumber + ")" : "") + modAtomSymbol +
                                             amount;
                    }
                    else
                    {
                        subtractChemicalFormula = subtractChemicalFormula + (massNumber > 0 ? "(" + massNumber + ")" : "") + modAtomSymbol +
                                                  amount * -1;
                    }
                }
                else
                {
                    // Bare tokens still use the x/y/z marker and the isotope lookup, as in
                    // parseMaxQuantComposition, and are added once without a count.
                    var modRegexResult = regexWithoutAmount.Match(modAtom);
                    var modAtomSymbol = modRegexResult.Groups[1].Value;
                    string modAtomIsotopeAmount = modRegexResult.Groups[2].Value;
                    int massNumber = 0;
                    if (modAtomSymbol != "")
                    {
                        short? massNumberNullable =
                            Isotopes.getInstance()
                                .getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol(modAtomIsotopeAmount,
                                    modAtomSymbol);
                        if (!string.IsNullOrEmpty(modAtomIsotopeAmount) && massNumberNullable != null)
                        {
                            massNumber = massNumberNullable.Value;
                        }
                        addChemicalFormula = addChemicalFormula + (massNumber > 0 ? "(" + massNumber + ")" : "") + modAtomSymbol;
                    }
                }
            }
        }
        #endregion

    }
}
