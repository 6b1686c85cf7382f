/*
 * Reads a Unimod-style modifications XML and turns each modification element into one
 * ModificationObject per distinct position type, carrying its sites, chemical formula and
 * monoisotopic mass. readModificationsXML walks the specificity and delta children of each element
 * in document order. parseComposition turns the delta composition into separate add and subtract
 * formula strings, which ChemicalFormula combines into a net formula. The handler holds one
 * StreamReader, either supplied by the caller or opened from a path, and closes it only when it
 * opened it itself.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml;
using EnvironmentVariables;
using EnvironmentVariables.XML;
using System.Text.RegularExpressions;
using ProteomicsTools.Molecule;
using ProteomicsTools.TransferObjects.SearchEngine.Modification;

namespace ProteomicsTools.Parser.UnimodModificationFile
{
    public class UnimodModificationsFileHandler
    {
        private StreamReader reader;
        /// <summary>
        /// Set only by the path constructor, so readModificationsXML closes only readers this class
        /// opened.
        /// </summary>
        private bool didOpenStream = false;
        /// <summary>
        /// Splits a token like "13C(1)" into isotope prefix "13", atom "C" and count "1"; for
        /// "H(-2)" the prefix is empty and the count is "-2".
        /// </summary>
        private static Regex siteRegex = new Regex(@"([0-9]*)([^x]*)\((.*)\)", RegexOptions.Compiled);
        /// <summary>
        /// Fallback for tokens without parentheses; every part is optional, so it also matches an
        /// empty token.
        /// </summary>
        private static Regex regexWithoutAmount = new Regex(@"([0-9]*)([^x]*)", RegexOptions.Compiled);

        private const string fileNotFoundMsg = "modifications.xml not found or is inaccessible. Please check file parameters!";

        /// <summary>
        /// Opens the file immediately, so an unreadable path throws here rather than during
        /// parsing.
        /// </summary>
        public UnimodModificationsFileHandler(string modXMLFile)
        {
            reader = new StreamReader(modXMLFile);
            didOpenStream = true;
        }

        /// <summary>
        /// The caller keeps ownership of this reader; readModificationsXML does not close it.
        /// </summary>
        public UnimodModificationsFileHandler(StreamReader streamReader)
        {
            reader = streamReader;
        }

        /// <summary>
        /// Exceptions are written to the console rather than thrown, so callers get whatever list
        /// was built before the failure.
        /// </summary>
        public List<ModificationObject> readModificationsXML()
        {
            // Keys are lower-cased and so is the position attribute before lookup, making the
            // match case-insensitive. A position outside these five throws, which ends the whole
            // parse through the outer catch.
            Dictionary<String, ModificationPositionType> modificationPositionTypeMap
                                = new Dictionary<String, ModificationPositionType>();
            modificationPositionTypeMap.Add("Anywhere".ToLower(), ModificationPositionType.Anywhere);
            modificationPositionTypeMap.Add("Protein N-term".ToLower(), ModificationPositionType.Protein_N_term);
            modificationPositionTypeMap.Add("Protein C-term".ToLower(), ModificationPositionType.Protein_C_term);
            modificationPositionTypeMap.Add("Any N-term".ToLower(), ModificationPositionType.Any_N_term);
            modificationPositionTypeMap.Add("Any C-term".ToLower(), ModificationPositionType.Any_C_term);

            List<ModificationObject> moList = new List<ModificationObject>();
            try
            {
                // The reader is closed right after the parser is built, and only when this handler
                // opened it.
                DOMParser parser = new DOMParser(reader);
                if (didOpenStream)
                {
                    reader.Close();
                }
                foreach (XmlNode modificationsNode in parser.getElementsByTagName("umod:modifications"))
                {
                    foreach (XmlElement mod in modificationsNode)
                    {
                        // Scoped to one modification element, so specificities with the same
                        // position type merge into one object, e.g. sites N and K both at
                        // "Anywhere" give one object with two sites.
                        Dictionary<String, ModificationObject> locatedModificationObject = new Dictionary<String, ModificationObject>();

                        String modificationName = mod.Attributes["title"].Value;

                        foreach (XmlNode childInfo in mod.ChildNodes)
                        {
                            //modification siteinfo
                            if (childInfo.Name.Equals("umod:specificity"))
                            {
                                String modificationSite = childInfo.Attributes["position"].Value;
                                String site = childInfo.Attributes["site"].Value;
                                ModificationPositionType positionType = modificationPositionTypeMap[modificationSite.ToLower()];

                                String modificationNameLoc = modificationName;

                                // Appending the position's display name gives the same title at
                                // different positions distinct keys, objects and titles.
                                if (positionType != ModificationPositionType.Anywhere)
                                {
                                    modificationNameLoc += " (" + EnumPropertyDisplayName.GetDisplayName(positionType) + ")";
                                }

                                ModificationObject moL;
                                if (!locatedModificationObject.TryGetValue(modificationNameLoc, out moL))
                                {
                                    moL = new ModificationObject();
                                    moL.addSourceInfo(ModificationSource.UNIMOD, new ModificationSourceInfo(modificationNameLoc, modificationNameLoc, ModificationSource.UNIMOD, ""));
                                    locatedModificationObject[modificationNameLoc] = moL;

                                    // ExternalCode keeps the bare title, while the source info and
                                    // title carry the position-qualified name.
                                    moL.ExternalCode = modificationName;
                                    moList.Add(moL);
                                }
                                // Reassigned on every specificity, but the key already fixes the
                                // position type, so the values stay the same for one object.
                                moL.PositionType = positionType;
                                moL.Type = ModificationType.FixedPosition;
                                moL.editable = true;
                                moL.setTitle(modificationNameLoc);
                                moL.addSite(site, new List<ModificationNeutralLossType>());
                            }
                            else if (childInfo.Name.Equals("umod:delta"))
                            {
                                //modification composition change
                                String composition = childInfo.Attributes["composition"].Value;
                                string addChemicalFormula = String.Empty, subtractChemicalFormula = String.Empty;
                                try
                                {
                                    // Builds the net formula as additions minus subtractions, e.g.
                                    // "H(-2) C(2) N(-1)" gives add "C2" and subtract "H2N1".
                                    parseComposition(composition, ref addChemicalFormula, ref subtractChemicalFormula);
                                    ChemicalFormula temp = new ChemicalFormula(addChemicalFormula);
                                    ChemicalFormula temp2 = new ChemicalFormula(subtractChemicalFormula);
                                    ChemicalFormula cF = new ChemicalFormula();
                                    cF.add(temp);
                                    cF.subtract(temp2);
                                    string totalChemicalFormula = cF.CLPPIDString;
                                    // Only objects located so far receive the formula, so a delta
                                    // reaches only the specificities that come before it among the
                                    // element's children.
                                    foreach (ModificationObject mO in locatedModificationObject.Values)
                                    {
                                        mO.TotalChemicalFormula = cF;
                                        mO.TotalChemicalFormulaString = totalChemicalFormula;
                                        mO.mass = (float)cF.getMonoisotopicMass();
                                        mO.cumulative = mO.isCumulativeTotalChemForm();
                                    }
                                }
                                catch (Exception)
                                {
                                    // A failure while building the formula drops this element's
                                    // objects from the result, leaving the other modifications in
                                    // place.
                                    foreach (ModificationObject mO in locatedModificationObject.Values)
                                    {
                                        moList.Remove(mO);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            HashSet<string> moTagsList = new HashSet<string>();
            foreach (ModificationObject mo in moList)
            {
                moTagsList.Add(mo.Title);
            }

            return moList;
        }

        /// <summary>
        /// Appends to the ref strings rather than replacing them, so callers should pass empty
        /// strings. An isotope prefix is written in parentheses before the atom, e.g. "13C(1)" adds
        /// "(13)C1".
        /// </summary>
        public void parseComposition(string composition, ref string addChemicalFormula, ref string subtractChemicalFormula)
        {
            //unimod style string split and compile into a chemical formula
            //ex: H(-2) C(2) C(3) C(1) N(-1)
            string[] arr = composition.Split(' ');
            foreach (string atoms in arr)
            {
                Match match = siteRegex.Match(atoms);
                if (match.Success)
                {
                    string amount = match.Groups[1].Value;
                    string atom = match.Groups[2].Value;
                    string difference = match.Groups[3].Value;
                    int amt = 0;
                    if (!String.IsNullOrEmpty(amount))
                    {
                        amt = Int32.Parse(amount);
                    }
                    int dif;
                    // A count that is zero or not numeric leaves dif at 0; that case goes to the
                    // subtract branch and appends the atom with count 0.
                    Int32.TryParse(difference, out dif);

                    if (dif > 0)
                    {
                        addChemicalFormula += (amt > 0 ? "(" + amt.ToString() + ")" : "") + atom + dif.ToString();
                    }
                    else
                    {
                        subtractChemicalFormula += (amt > 0 ? "(" + amt.ToString() + ")" : "") + atom + ((dif * -1).ToString());
                    }
                }
                else
                {
                    // A token without a parenthesised count is added with no number, e.g. "O" adds
                    // "O"; an empty token from doubled spaces has an empty atom and is skipped.
                    Match match2 = regexWithoutAmount.Match(atoms);
                    string amount = match2.Groups[1].Value;
                    string atom = match2.Groups[2].Value;
                    int amt = 0;
                    if (atom != "")
                    {
                        amt = 0;
                        if (!String.IsNullOrEmpty(amount))
                        {
                            amt = Int32.Parse(amount);
                        }
                        addChemicalFormula += (amt > 0 ? "(" + amt.ToString() + ")" : "") + atom;
                    }
                }
            }
        }
    }
}
