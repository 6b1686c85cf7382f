/*
 * Models search-engine modifications together with their per-residue data. ModificationObject
 * holds a net chemical formula, a float delta mass, a position type and a map from residue code to
 * SiteInfo, whose lists hold neutral-loss and diagnostic-peak entries. Each entry's net formula is
 * an add formula minus a subtract formula, and its formula object and mass are rebuilt lazily from
 * the stored formula string. isActive combines the position type with terminus flags to decide
 * whether the modification applies at a residue. CanonicalKey, built once from formula, position
 * type and proteinogenic sites, drives Equals and GetHashCode.
 */
using CustomDataStructures;
using ProteomicsTools.Molecule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.TransferObjects.SearchEngine.Modification
{
    /// <summary>
    /// A diagnostic peak entry whose net formula is the add formula minus the subtract formula. Key
    /// and TotalChemicalFormulaString are enough to rebuild the rest, because the formula object
    /// and mass are filled lazily from that string.
    /// </summary>
    [Serializable]
    public class ModificationDiagnosticPeakType
    {
        private string AddChemicalFormula;
        private string SubtractChemicalFormula;
        public string TotalChemicalFormulaString;
        public ChemicalFormula totalChemicalFormula;
        public double? mass;

        /// <summary>
        /// Parses the add formula and subtracts the other. It then stores the result's CLPPIDString
        /// as the canonical text, its monoisotopic mass and the formula object itself, so neither
        /// lazy getter has to reparse later.
        /// </summary>
        public ModificationDiagnosticPeakType(string Key, string addChemicalFormula, string subtractChemicalFormula)
        {
            this.Key = Key;
            this.AddChemicalFormula = addChemicalFormula;
            this.SubtractChemicalFormula = subtractChemicalFormula;
            ChemicalFormula cf = new ChemicalFormula(AddChemicalFormula);
            cf.subtract(SubtractChemicalFormula);
            TotalChemicalFormulaString = cf.CLPPIDString;
            DeltaMass = cf.getMonoisotopicMass();
            this.TotalChemicalFormula = cf;
        }

        /// <summary>
        /// Parses TotalChemicalFormulaString on first read when no formula object is cached. If
        /// there is no object and the string is null or empty, it returns null.
        /// </summary>
        public ChemicalFormula TotalChemicalFormula
        {
            get
            {
                if (totalChemicalFormula == null && !String.IsNullOrEmpty(TotalChemicalFormulaString))
                {
                    totalChemicalFormula = new ChemicalFormula(TotalChemicalFormulaString);
                }
                return totalChemicalFormula;
            }
            set
            {
                totalChemicalFormula = value;
            }
        }

        /// <summary>
        /// Stores only the key and formula text; DeltaMass and TotalChemicalFormula are computed on
        /// first read.
        /// </summary>
        public ModificationDiagnosticPeakType(string Key, string totalChemicalFormula)
        {
            this.Key = Key;
            TotalChemicalFormulaString = totalChemicalFormula;
        }

        /// <summary>
        /// Copies only Key and TotalChemicalFormulaString. The add and subtract strings stay null,
        /// and the mass and formula object are rebuilt from the string when first read.
        /// </summary>
        public ModificationDiagnosticPeakType(ModificationDiagnosticPeakType dp)
        {
            this.Key = dp.Key;
            this.TotalChemicalFormulaString = dp.TotalChemicalFormulaString;
        }

        public string Key { get; set; }

        /// <summary>
        /// Once mass holds a value it is returned as is. Otherwise the formula string is parsed
        /// again, rather than the cached formula object being used, and its monoisotopic mass is
        /// stored. Setting null forces a recomputation on the next read.
        /// </summary>
        public double? DeltaMass
        {
            get
            {
                if (!mass.HasValue)
                {
                    ChemicalFormula cf = new ChemicalFormula(this.TotalChemicalFormulaString);
                    if (cf != null)
                    {
                        mass = cf.getMonoisotopicMass();
                    }
                }
                return mass;
            }

            set
            {
                mass = value;
            }
        }
    }

    /// <summary>
    /// Neutral-loss counterpart of ModificationDiagnosticPeakType, with the same lazy formula and
    /// mass handling; here the add and subtract strings are public fields.
    /// </summary>
    [Serializable]
    public class ModificationNeutralLossType
    {
        public string AddChemicalFormula;
        public string SubtractChemicalFormula;
        public string TotalChemicalFormulaString;
        public double? mass;
        public ChemicalFormula totalChemicalFormula;

        /// <summary>
        /// Same steps as the diagnostic peak constructor: add minus subtract, then the canonical
        /// string, the mass and the cached formula.
        /// </summary>
        public ModificationNeutralLossType(string Key, string addChemicalFormula, string subtractChemicalFormula)
        {
            this.Key = Key;
            this.AddChemicalFormula = addChemicalFormula;
            this.SubtractChemicalFormula = subtractChemicalFormula;
            ChemicalFormula cf = new ChemicalFormula(AddChemicalFormula);
            cf.subtract(SubtractChemicalFormula);
            TotalChemicalFormulaString = cf.CLPPIDString;
            DeltaMass = cf.getMonoisotopicMass();
            this.TotalChemicalFormula = cf;
        }

        public ChemicalFormula TotalChemicalFormula
        {
            get
            {
                if (totalChemicalFormula == null && !String.IsNullOrEmpty(TotalChemicalFormulaString))
                {
                    totalChemicalFormula = new ChemicalFormula(TotalChemicalFormulaString);
                }
                return totalChemicalFormula;
            }
            set
            {
                totalChemicalFormula = value;
            }
        }

        public ModificationNeutralLossType(string Key, string totalChemicalFormula)
        {
            this.Key = Key;
            TotalChemicalFormulaString = totalChemicalFormula;
        }

        /// <summary>
        /// Carries over only Key and the formula string, which is all getCloneOfSites copies per
        /// entry.
        /// </summary>
        public ModificationNeutralLossType(ModificationNeutralLossType nl)
        {
            this.Key = nl.Key;
            this.TotalChemicalFormulaString = nl.TotalChemicalFormulaString;
        }

        public string Key { get; set; }

        /// <summary>
        /// Computed lazily from TotalChemicalFormulaString the first time mass has no value.
        /// </summary>
        public double? DeltaMass
        {
            get
            {
                if (!mass.HasValue)
                {
                    ChemicalFormula cf = new ChemicalFormula(this.TotalChemicalFormulaString);
                    if (cf != null)
                    {
                        mass = cf.getMonoisotopicMass();
                    }
                }
                return mass;
            }
            set
            {
                mass = value;
            }
        }
    }

    /// <summary>
    /// A modification definition. The formula text is the serialized form; the formula object is
    /// marked NonSerialized and is reparsed on first access after deserialization.
    /// </summary>
    [Serializable]
    public class ModificationObject
    {
        

        public static ModificationObjectVersion Version = ModificationObjectVersion.V2;

        /// <summary>
        /// Maps exact lowercase names to short titles. The lookup is case-sensitive, so "oxidation
        /// (m)" becomes "Ox" but "Oxidation (M)" is kept unchanged as the title.
        /// </summary>
        public static readonly Dictionary<string, string> bgsMidHash = new Dictionary<string, string>()
        {
            {"oxidation (m)","Ox"},
            {"acetyl (protein n-term)", "NtermAc" },
            {"phospho (sty)", "Ph"},
            {"carbamidomethyl (c)", "CAM"}
        };

        /// <summary>
        /// Titles are escaped with a backslash before brackets and the separator; for example, a
        /// title "a,b" becomes "a\,b".
        /// </summary>
        public static char MID_ESCAPE_CHARACTER = '\\';
        public static char MID_MOD_SEPARATOR = ',';

        private string searchEngineCode = null;
        private string internalCode = null;
        private string externalCode = null;

        private bool active = false;



        /// <summary>
        /// Monoisotopic delta mass stored as a float; it feeds the numeric synonyms, the tooltip
        /// and DeltaMassComparer.
        /// </summary>
        public float mass;

        /// <summary>
        /// Set from isCumulativeTotalChemForm when either formula-taking constructor runs.
        /// </summary>
        public bool cumulative;

        public bool editable;

        public string TotalChemicalFormulaString;
        [NonSerialized]
        private ChemicalFormula _totalChemicalFormula;

        /// <summary>
        /// The first read parses TotalChemicalFormulaString. Assigning a new formula also drops the
        /// stored primary-isotope formula.
        /// </summary>
        public ChemicalFormula TotalChemicalFormula {
            get {
                if (_totalChemicalFormula == null)
                {
                    _totalChemicalFormula = new ChemicalFormula(TotalChemicalFormulaString);
                }
                return _totalChemicalFormula;
            }
            set
            {
                _totalChemicalFormula = value;
                _primaryChemicalFormula = null;
            }
        }

        private ChemicalFormula _primaryChemicalFormula;

        /// <summary>
        /// Recomputed from TotalChemicalFormula on every read, so it follows any change to the
        /// total formula.
        /// </summary>
        public ChemicalFormula PrimaryChemicalFormula
        {
            get
            {
                _primaryChemicalFormula = TotalChemicalFormula.getPrimaryIsotopeChemicalFormula();
                return _primaryChemicalFormula;
            }
        }

        

        

        /// <summary>
        /// Maps each residue code to its SiteInfo; addSite and addDiagnosticPeak store "-" as "_".
        /// Whether this map is empty changes how isActive reads the terminus flags.
        /// </summary>
        public Dictionary<string, SiteInfo> siteDictionary = new Dictionary<string, SiteInfo>();




        /// <summary>
        /// Compared case-insensitively, so "[Ph]" and "[ph]" count as one synonym.
        /// </summary>
        private HashSet<string> synonyms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Cache for CanonicalKey; it is filled on the first read while empty and reused
        /// afterwards.
        /// </summary>
        string canonicalKey;

        private HashSet<string> categories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cache of site-plus-synonym strings for ExpandedSynonyms; an empty or null set means it
        /// is rebuilt on the next read.
        /// </summary>
        private HashSet<string> expandedSynonymSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Unlike synonyms and categories, user names are compared case-sensitively.
        /// </summary>
        HashSet<string> userNames = new HashSet<String>();

        /// <summary>
        /// Holds one entry per source; adding another entry for the same source replaces it.
        /// </summary>
        private Dictionary<ModificationSource, ModificationSourceInfo> sourceInfoDictionary = new Dictionary<ModificationSource, ModificationSourceInfo>();

        public ModificationObject()
        {
        }

        /// <summary>
        /// Builds the net formula from an empty formula plus the add string and minus the subtract
        /// string, then derives the canonical string, the mass and the cumulative flag. mass must
        /// be set before initializeSynonyms, which formats it. Any exception in these steps is
        /// swallowed and Invalid is set, leaving the remaining fields at their defaults.
        /// </summary>
        public ModificationObject(string key, string addChemFormula, string subtractChemFormula, ModificationPositionType positionType, ModificationType type, bool editable = true)
        {
            setTitle(key);
            try {
                TotalChemicalFormula = new ChemicalFormula();
                TotalChemicalFormula.add(addChemFormula);
                TotalChemicalFormula.subtract(subtractChemFormula);
                TotalChemicalFormulaString = TotalChemicalFormula.CLPPIDString;
                mass = (float)TotalChemicalFormula.getMonoisotopicMass().Value;
                cumulative = isCumulativeTotalChemForm();
                PositionType = positionType;
                Type = type;
                // The type name doubles as a category.
                Categories.Add(Type.ToString());
                this.editable = editable;
                initializeSynonyms();
            } catch (Exception e)
            {
                Invalid = true;
            }
        }

        /// <summary>
        /// Looks up the exact key. A mapped title has its brackets and separator escaped; an
        /// unmapped key is used unchanged and is not escaped. For example, "phospho (sty)" gives
        /// "Ph".
        /// </summary>
        public void setTitle(string key)
        {
            if (bgsMidHash.ContainsKey(key))
            {
                Title = bgsMidHash[key];
                Title = Title.Replace("[", "\\[");
                Title = Title.Replace("]", "\\]");
                Title = Title.Replace(MID_MOD_SEPARATOR.ToString(), "\\" + MID_MOD_SEPARATOR);
            } else {
                Title = key;
            }
        }

        /// <summary>
        /// Adds three bracketed synonyms. With mass 79.96633 and Title "Ph" they are "[80]", "[Ph]"
        /// and "[+80.0]"; with mass -17.0265 the first and last are "[-17]" and "[-17.0]".
        /// Math.Round rounds halves to even, and the number text follows the current culture.
        /// </summary>
        private void initializeSynonyms()
        {
            addSynonym("[" +Math.Round(mass)+"]");
            addSynonym("[" + Title + "]");
            addSynonym("[" + Math.Round(mass,1).ToString("+#.0;-#.0") + "]");
            
        }

        /// <summary>
        /// Differs from the other constructor in four ways. The mass comes from the caller rather
        /// than from the formula, and the title is escaped whether or not the key is mapped. No
        /// synonyms or type category are added, and parse errors are not caught.
        /// </summary>
        public ModificationObject(string key, string totalChemicalFormula, ModificationPositionType positionType, ModificationType type, float mass, bool editable = true)
        {
            if (bgsMidHash.ContainsKey(key))
            {
                Title = bgsMidHash[key];
            } else {
                Title = key;
            }
           
            TotalChemicalFormulaString = totalChemicalFormula;
            TotalChemicalFormula = new ChemicalFormula(TotalChemicalFormulaString);
            PositionType = positionType;
            Type = type;
            Title = Title.Replace("[", "\\[");
            Title = Title.Replace("]", "\\]");
            Title = Title.Replace(MID_MOD_SEPARATOR.ToString(), "\\" + MID_MOD_SEPARATOR);
            this.mass = mass;
            cumulative = isCumulativeTotalChemForm();
            this.editable = editable;
        }

        /// <summary>
        /// Replaces any info already stored for this source.
        /// </summary>
        public void addSourceInfo(ModificationSource source, ModificationSourceInfo info)
        {
            sourceInfoDictionary[source] = info;
        }

        /// <summary>
        /// Returns null when the source has no entry.
        /// </summary>
        public ModificationSourceInfo getSourceInfo(ModificationSource source)
        {
            ModificationSourceInfo info;
            if (sourceInfoDictionary.TryGetValue(source, out info))
            {
                return info;
            }
            return null;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it affect this object.
        /// </summary>
        public Dictionary<ModificationSource, ModificationSourceInfo> getSources()
        {
            return sourceInfoDictionary;
        }

        public bool isEditable()
        {
            return editable;
        }

        public void addUserName(string user)
        {
            userNames.Add(user);
        }

        public void removeUserName(string user)
        {
            userNames.Remove(user);
        }

        public HashSet<string> getUserNames()
        {
            return userNames;
        }

        /// <summary>
        /// Clearing the expanded set makes the next ExpandedSynonyms read rebuild it with the new
        /// synonym.
        /// </summary>
        public void addSynonym(string synonym)
        {
            synonyms.Add(synonym);
            expandedSynonymSet.Clear();
        }

        public void removeSynonym(string synonym)
        {
            synonyms.Remove(synonym);
            expandedSynonymSet.Clear();
        }

        public void addCategory(string category)
        {
            categories.Add(category);
        }

        public void removeCategory(string category)
        {
            categories.Remove(category);
        }

        public void removeAllCategories()
        {
            categories.Clear();
        }

        /// <summary>
        /// Makes one key per isotope entry from its primary-isotope symbol and absolute count, and
        /// toggles it in a set so that matching pairs cancel. The result is true only when every
        /// key occurs an even number of times. For example, two entries with the same primary
        /// symbol and counts +6 and -6 cancel, while any unpaired entry leaves the set non-empty
        /// and gives false. An empty formula gives true.
        /// </summary>
        public bool isCumulativeTotalChemForm()
        {
            HashSet<string> elementSet = new HashSet<string>();
            String s;
            foreach (KeyValuePair<string, IsotopeCount> kvp in TotalChemicalFormula.IsotopeCountDic)
            {
                s = kvp.Value.PrimaryIsotopeAtomicSymbol.ToString() + Math.Abs(kvp.Value.Count).ToString();
                if (!elementSet.Add(s))
                {
                    elementSet.Remove(s);
                }

            }
            if(elementSet.Count != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each position predicate compares PositionType with exactly one enum value.
        /// </summary>
        public bool isActiveNterm()
        {
            return (PositionType.Equals(ModificationPositionType.anynterm));
        }

        public bool isNotActiveCterm()
        {
            return (PositionType.Equals(ModificationPositionType.notcterm));
        }

        public bool isActiveCterm()
        {
            return (PositionType.Equals(ModificationPositionType.anycterm));
        }

        public bool isNotActiveNterm()
        {
            return (PositionType.Equals(ModificationPositionType.notnterm));
        }

        public bool isAnywhere()
        {
            return (PositionType.Equals(ModificationPositionType.anywhere));
        }

        public bool isNotAtTerminus()
        {
            return (PositionType.Equals(ModificationPositionType.notterm));
        }

        public bool isActiveProteinNterm()
        {
            return (PositionType.Equals(ModificationPositionType.proteinnterm));
        }

        public bool isActiveProteinCterm()
        {
            return (PositionType.Equals(ModificationPositionType.proteincterm));
        }

        /// <summary>
        /// Covers anycterm, anynterm, proteincterm and proteinnterm; anyterm is not included.
        /// </summary>
        public bool isActiveOnTerm()
        {
            return isActiveCterm() || isActiveNterm() || isActiveProteinCterm() || isActiveProteinNterm();
        }


        /// <summary>
        /// Browsable(false) hides these codes and Active from property-grid editors.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string SearchEngineCode {
            get { return searchEngineCode;  }
            set { searchEngineCode = value; } }
        [System.ComponentModel.Browsable(false)]
        public string InternalCode { get { return internalCode; } set { internalCode = value; } }
        [System.ComponentModel.Browsable(false)]
        public string ExternalCode { get { return externalCode; } set { externalCode = value; } }
        [System.ComponentModel.Browsable(false)]
        public bool Active { get { return active; } set { active = value; } }


        /// <summary>
        /// There are three regimes: the site is in siteDictionary, the dictionary is empty, or
        /// neither, which returns false. With a matching site, the terminal position types accept
        /// either the terminus flag or the terminal-residue flag. With no sites, the positive
        /// terminal types look at the terminus flag alone. Position types not listed fall through
        /// to false.
        /// </summary>
        public bool isActive(string site, bool nTerm, bool cTerm, bool nTerminusResidue, bool cTerminusResidue, int sitePosition = -1, string strippedSequenceWithTerminals = null, bool proteinNTerm = false, bool proteinCTerm = false, bool proteinNTermResidue = false, bool proteinCTermResidue = false)
        {
            // The lookup on the residue code is exact and case-sensitive.
            if (siteDictionary.ContainsKey(site))
            {
                if (isAnywhere())
                {
                    return true;
                }
                else if (isActiveNterm())
                {
                    return (nTerm || nTerminusResidue);
                }
                else if (isActiveCterm())
                {
                    return (cTerm || cTerminusResidue);
                }
                else if (isActiveProteinNterm())
                {
                    return proteinNTerm || proteinNTermResidue;
                }
                else if (isActiveProteinCterm())
                {
                    return proteinCTerm || proteinCTermResidue;
                }
                else if (isNotActiveCterm())
                {
                    return (!cTerm && !cTerminusResidue);
                }
                else if (isNotActiveNterm())
                {
                    return (!nTerm && !nTerminusResidue);
                }
                else if (PositionType == ModificationPositionType.anyterm)
                {
                    return (cTerm || nTerm || nTerminusResidue || cTerminusResidue);
                }
                else if (PositionType == ModificationPositionType.notterm)
                {
                    return (!cTerm && !nTerm && !nTerminusResidue && !cTerminusResidue);
                }
                else if (PositionType == ModificationPositionType.closesttonterm)
                {
                    // The site counts only at its first occurrence in
                    // strippedSequenceWithTerminals. For example, in "PEPTIDE" with site "E",
                    // IndexOf gives 1, so sitePosition 1 is true and 6 is false. Without a
                    // sequence, or with a negative position, the result is false.
                    if (strippedSequenceWithTerminals != null && sitePosition >= 0)
                    {
                        int closestToTerminusPos = strippedSequenceWithTerminals.IndexOf(site);
                        return (sitePosition == closestToTerminusPos);
                    }
                    else
                    {
                        return false;
                    }

                }
                else if (PositionType == ModificationPositionType.closesttocterm)
                {
                    // Mirror of the case above using the last occurrence; for "PEPTIDE" and "E"
                    // only position 6 passes. Missing inputs drop through to the final false.
                    if (strippedSequenceWithTerminals != null && sitePosition >= 0)
                    {
                        int closestToTerminusPos = strippedSequenceWithTerminals.LastIndexOf(site);
                        return (sitePosition == closestToTerminusPos);
                    }
                }
            }
            else if(siteDictionary.Count == 0) {
                if (isAnywhere())
                {
                    return true;
                }
                else if (isActiveNterm())
                {
                    return nTerm;
                }
                else if (isActiveCterm())
                {
                    return cTerm;
                }
                else if (isActiveProteinNterm())
                {
                    return proteinNTerm;
                }
                else if (isActiveProteinCterm())
                {
                    return proteinCTerm;
                }
                else if (isNotActiveCterm())
                {
                    return (!cTerm && !cTerminusResidue);
                }
                else if (isNotActiveNterm())
                {
                    return (!nTerm && !nTerminusResidue);
                }
                else if (PositionType == ModificationPositionType.anyterm)
                {
                    return (cTerm || nTerm);
                }
                else if (PositionType == ModificationPositionType.notterm)
                {
                    return (!cTerm && !nTerm && !nTerminusResidue && !cTerminusResidue);
                }
                else if (PositionType == ModificationPositionType.closesttonterm)
                {
                    return (nTerm);
                }
                else if (PositionType == ModificationPositionType.closesttocterm)
                {
                    return (cTerm);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for the peptide or protein N-terminal types and peptideLength - 1 for the
        /// C-terminal ones, for example 8 for a 9-residue peptide. Every other position type,
        /// anyterm included, gives -1.
        /// </summary>
        public int getTermPosition(int peptideLength)
        {
            if (this.isActiveNterm() || this.isActiveProteinNterm())
            {
                return 0;
            }
            else if (this.isActiveCterm() || this.isActiveProteinCterm())
            {
                return peptideLength - 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// A known site returns its live list. An unknown site gets a new empty list, so adding to
        /// that list changes nothing here.
        /// </summary>
        public List<ModificationNeutralLossType> getSiteSpecificLossType(string site)
        {
            SiteInfo info = null;
            if (siteDictionary.TryGetValue(site, out info))
            {
                return info.getNeutralLoss();
            }
            return new List<ModificationNeutralLossType>();
        }

        /// <summary>
        /// Concatenates every site's losses in dictionary order; an entry attached to several sites
        /// appears once per site.
        /// </summary>
        public List<ModificationNeutralLossType> getAllNeutralLossTypes()
        {
            List<ModificationNeutralLossType> allLoss = new List<ModificationNeutralLossType>();
            foreach (KeyValuePair<string, SiteInfo> p in this.siteDictionary)
            {
                allLoss.AddRange(p.Value.getNeutralLoss());
            }
            return allLoss;
        }

        public List<ModificationDiagnosticPeakType> getSiteSpecificDiagnosticPeak(string site)
        {
            SiteInfo info = null;
            if (siteDictionary.TryGetValue(site, out info))
            {
                return info.getDiagnosticPeak();
            }
            return new List<ModificationDiagnosticPeakType>();
        }

        /// <summary>
        /// Replaces any SiteInfo already stored for the residue; unlike addSite, it does not map
        /// "-" to "_".
        /// </summary>
        public void addSiteInfo(string residue, SiteInfo site)
        {
            siteDictionary[residue] = site;
        }

        /// <summary>
        /// Appends to an existing site's losses, duplicates included, or creates a new SiteInfo.
        /// CanonicalKey and ExpandedSynonyms are cached, so sites must be added before either is
        /// first read, or RefreshExpandedSynonyms called afterwards.
        /// </summary>
        public void addSite(string code, List<ModificationNeutralLossType> neutralLoss)
        {
            if (code.Equals("-"))
            {
                code = "_";
            }
            if (siteDictionary.ContainsKey(code))
            {
                siteDictionary[code].addNeutralLosses(neutralLoss);
            }
            else
            {
                SiteInfo site = new SiteInfo();
                site.addNeutralLosses(neutralLoss);
                siteDictionary.Add(code, site);
            }
        }

        /// <summary>
        /// Same rules as addSite, applied to diagnostic peaks.
        /// </summary>
        public void addDiagnosticPeak(string code, List<ModificationDiagnosticPeakType> diagnosticPeak)
        {
            if (code.Equals("-"))
            {
                code = "_";
            }
            if (siteDictionary.ContainsKey(code))
            {
                siteDictionary[code].addDiagnosticPeaks(diagnosticPeak);
            }
            else
            {
                SiteInfo site = new SiteInfo();
                site.addDiagnosticPeaks(diagnosticPeak);
                siteDictionary.Add(code, site);
            }
        }

        public string Title { get; set; }


        /// <summary>
        /// Returns Title, which is null for an object made with the parameterless constructor until
        /// it is set.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }

        public HashSet<string> Synonyms
        {
            get { return synonyms; }

        }

        /// <summary>
        /// Setting the cache to null has the same effect as the Clear in addSynonym: the next read
        /// of ExpandedSynonyms rebuilds it.
        /// </summary>
        public void RefreshExpandedSynonyms()
        {

            expandedSynonymSet = null;
        }

        /// <summary>
        /// When the cache is empty, builds every site key prefixed to every synonym. For example,
        /// synonyms "[80]" and "[Ph]" with sites S and T give "S[80]", "T[80]", "S[Ph]" and
        /// "T[Ph]". With no sites or no synonyms the set stays empty and is rebuilt on each read.
        /// </summary>
        public HashSet<string> ExpandedSynonyms
        {
            get {

                if (expandedSynonymSet == null)
                {
                    expandedSynonymSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }

                if (expandedSynonymSet.Count == 0)
                {
                    foreach (string s in synonyms)
                    {
                        foreach (String k in siteDictionary.Keys)
                        {
                            expandedSynonymSet.Add(k + s);
                        }
                    }
                }
                return expandedSynonymSet; }
        }

        /// <summary>
        /// Adds straight to the set, bypassing addSynonym, so an expanded set that is already built
        /// is not cleared.
        /// </summary>
        public void addSynonyms(List<string> list)
        {
            foreach (string s in list)
            {
                this.Synonyms.Add(s);
            }
        }

        public HashSet<string> Categories { get { return categories; } }

        public ModificationPositionType PositionType { get; set; }

        public TerminusType NewTerminus { get; set; }

        public ModificationType Type { get; set; }

        /// <summary>
        /// Joins the formula string and the position-type name with "|"; it is computed on every
        /// call and leaves the sites out.
        /// </summary>
        public string getCanonicalKeyWithoutSite()
        {
            return TotalChemicalFormulaString + "|" + PositionType;
        }

        /// <summary>
        /// Built once from the formula text, then "|" and the position type. Then, for each site in
        /// sorted order that is a standard one-letter proteinogenic symbol, it adds "|", the site,
        /// " NL: " with the comma-joined loss formulas, and " DP: " with the peak formulas. Sites
        /// such as "_" are left out. Loss and peak order follows the lists, so the same entries
        /// added in another order give a different key.
        /// </summary>
        public string CanonicalKey
        {
            get
            {
                if (String.IsNullOrEmpty(canonicalKey))
                {
                    canonicalKey = TotalChemicalFormulaString;
                    canonicalKey = canonicalKey + "|" + PositionType;
                    if (siteDictionary.Count > 0)
                    {
                        List<string> siteStringList = siteDictionary.Keys.ToList<string>();
                        siteStringList.Sort();
                        HashSet<string> proAAs = ProteinogenicAminoAcids.getUniqueStandardProteinogenicAminoAcidOneLetterSymbols();
                        foreach (string site in siteStringList)
                        {
                            if (proAAs.Contains(site))
                            {
                                canonicalKey = canonicalKey + "|" + site;
                                bool firstNL = true;
                                foreach (ModificationNeutralLossType neutralLoss in siteDictionary[site].getNeutralLoss())
                                {
                                    if (firstNL)
                                    {
                                        canonicalKey = canonicalKey + " NL: " + neutralLoss.TotalChemicalFormulaString;
                                        firstNL = false;
                                    }
                                    else
                                    {
                                        canonicalKey = canonicalKey + "," + neutralLoss.TotalChemicalFormulaString;
                                    }
                                }
                                bool firstDP = true;
                                foreach (ModificationDiagnosticPeakType dp in siteDictionary[site].getDiagnosticPeak())
                                {
                                    if (firstDP)
                                    {
                                        canonicalKey = canonicalKey + " DP: " + dp.TotalChemicalFormulaString;
                                        firstDP = false;
                                    }
                                    else
                                    {
                                        canonicalKey = canonicalKey + "," + dp.TotalChemicalFormulaString;
                                    }
                                }
                            }
                        }
                    }
                    
                }
                return canonicalKey;
            }
        }


        /// <summary>
        /// DateTime.MinValue marks a modification that has never been used, which sorts first under
        /// DateTimeComparer.
        /// </summary>
        public DateTime LastUsed { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Orders ascending by LastUsed, oldest first.
        /// </summary>
        public static Comparison<ModificationObject> DateTimeComparer = delegate (ModificationObject m1, ModificationObject m2)
        {
            DateTime t1 = m1.LastUsed;
            DateTime t2 = m2.LastUsed;
            return m1.LastUsed.CompareTo(m2.LastUsed);
        };

        /// <summary>
        /// Orders ascending by the float mass.
        /// </summary>
        public static Comparison<ModificationObject> DeltaMassComparer = delegate (ModificationObject m1, ModificationObject m2)
        {
            return m1.mass.CompareTo(m2.mass);
        };



        /// <summary>
        /// Shows the mass with two decimals, for example 79.96633 as "79.97", followed by an ASCII
        /// tree. The tree has one node per site, with child nodes for the site's neutral-loss and
        /// diagnostic-peak lines when those lines are not empty.
        /// </summary>
        public string getTooltipText()
        {
            string tt = "Delta Mass: " + String.Format("{0:0.00}", mass) + "\n";
            tt = tt + "Position Type: " + (PositionType) + "\n";
            AsciiPrintTree tree = new AsciiPrintTree("Sites:");
            foreach (KeyValuePair<string, SiteInfo> site in this.getSites())
            {
                AsciiPrintTree residueNode = new AsciiPrintTree(site.Key);
                tree.Nodes.Add(residueNode);
                string neutralLossToolTip = site.Value.getNeutralLossToolTipString();
                if (!string.IsNullOrEmpty(neutralLossToolTip))
                {
                    residueNode.Nodes.Add(new AsciiPrintTree(neutralLossToolTip));
                }
                neutralLossToolTip = site.Value.getDiagnosticPeakToolTipString();
                if (!string.IsNullOrEmpty(neutralLossToolTip))
                {
                    residueNode.Nodes.Add(new AsciiPrintTree(neutralLossToolTip));
                }
            }

            tt += tree.Print(true, "");

            return tt;
        }

        public string unimodID { get; set; }

        /// <summary>
        /// Set by the formula-building constructor when any of its steps throws.
        /// </summary>
        public bool Invalid { get; set; }

        /// <summary>
        /// Equality uses CanonicalKey only. Two objects with different titles but the same formula,
        /// position type, and proteinogenic sites with their losses and peaks are therefore equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is ModificationObject && (((ModificationObject)obj)).CanonicalKey.Equals(this.CanonicalKey));
        }

        /// <summary>
        /// Hashes the same key that Equals compares, so the hash stays fixed once the key is
        /// cached.
        /// </summary>
        public override int GetHashCode()
        {
            return CanonicalKey.GetHashCode();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<string, SiteInfo> getSites()
        {
            return siteDictionary;
        }

        /// <summary>
        /// Makes a deep copy with new SiteInfo objects whose entries come from the copy
        /// constructors, which keep only Key and formula text. Null entries are dropped.
        /// </summary>
        public Dictionary<string, SiteInfo> getCloneOfSites()
        {
            Dictionary<string, SiteInfo> sites = new Dictionary<string, SiteInfo>();
            foreach (KeyValuePair<string, SiteInfo> kvp in siteDictionary)
            {
                List<ModificationNeutralLossType> newNLList = new List<ModificationNeutralLossType>();
                List<ModificationDiagnosticPeakType> newDPList = new List<ModificationDiagnosticPeakType>();
                foreach (ModificationNeutralLossType nl in kvp.Value.getNeutralLoss())
                {
                    if (nl != null)
                    {
                        newNLList.Add(new ModificationNeutralLossType(nl));
                    }
                }
                foreach (ModificationDiagnosticPeakType dp in kvp.Value.getDiagnosticPeak())
                {
                    if (dp != null)
                    {
                        newDPList.Add(new ModificationDiagnosticPeakType(dp));
                    }
                }
                SiteInfo newSiteInfo = new SiteInfo();
                newSiteInfo.addDiagnosticPeaks(newDPList);
                newSiteInfo.addNeutralLosses(newNLList);
                sites.Add(kvp.Key, newSiteInfo);
            }
            return sites;
        }
    }

    /// <summary>
    /// Per-residue lists of neutral losses and diagnostic peaks; insertion order is kept and
    /// duplicates are allowed.
    /// </summary>
    [Serializable]
    public class SiteInfo
    {
        private List<ModificationNeutralLossType> siteSpecificNeutralLoss = new List<ModificationNeutralLossType>();
        private List<ModificationDiagnosticPeakType> siteSpecificDiagnosticPeak = new List<ModificationDiagnosticPeakType>();

        public SiteInfo()
        {
        }

        public void addDiagnosticPeak(ModificationDiagnosticPeakType diagnosticPeak)
        {
            siteSpecificDiagnosticPeak.Add(diagnosticPeak);
        }

        public void addDiagnosticPeaks(List<ModificationDiagnosticPeakType> diagnosticPeaks)
        {
            siteSpecificDiagnosticPeak.AddRange(diagnosticPeaks);
        }

        /// <summary>
        /// Returns the live list.
        /// </summary>
        public List<ModificationDiagnosticPeakType> getDiagnosticPeak()
        {
            return siteSpecificDiagnosticPeak;
        }

        public void addNeutralLoss(ModificationNeutralLossType loss)
        {
            siteSpecificNeutralLoss.Add(loss);
        }

        public void addNeutralLosses(List<ModificationNeutralLossType> losses)
        {
            siteSpecificNeutralLoss.AddRange(losses);
        }

        /// <summary>
        /// Returns the live list.
        /// </summary>
        public List<ModificationNeutralLossType> getNeutralLoss()
        {
            return siteSpecificNeutralLoss;
        }

        /// <summary>
        /// Removes only the first entry whose formula text and Key both equal those of o, compared
        /// ordinally; with no match nothing changes. The index is counted inside the loop and the
        /// removal happens after it, because the list cannot be changed while foreach enumerates
        /// it.
        /// </summary>
        public void removeNeutralLoss(ModificationNeutralLossType o)
        {
            ModificationNeutralLossType foundObject = null;
            int index = -1;
            foreach (ModificationNeutralLossType nl in siteSpecificNeutralLoss)
            {
                index++;
                if (nl.TotalChemicalFormulaString.Equals(o.TotalChemicalFormulaString) && nl.Key.Equals(o.Key))
                {
                    foundObject = nl;
                    break;
                }
            }
            if (foundObject != null)
            {
                this.siteSpecificNeutralLoss.RemoveAt(index);
            }

        }

        /// <summary>
        /// Same matching and removal as removeNeutralLoss, applied to the diagnostic peaks.
        /// </summary>
        public void removeDiagnosticPeak(ModificationDiagnosticPeakType o)
        {
            ModificationDiagnosticPeakType foundObject = null;
            int index = -1;
            foreach (ModificationDiagnosticPeakType dp in siteSpecificDiagnosticPeak)
            {
                index++;
                if (dp.TotalChemicalFormulaString.Equals(o.TotalChemicalFormulaString) && dp.Key.Equals(o.Key))
                {
                    foundObject = dp;
                    break;
                }
            }
            if (foundObject != null)
            {
                this.siteSpecificDiagnosticPeak.RemoveAt(index);
            }
        }

        /// <summary>
        /// Joins the masses of the non-null peaks with one decimal after a label; for example,
        /// 97.9769 and 79.966 give "Diagnostic Peaks: 98.0, 80.0". With no peaks the result is
        /// empty, and getTooltipText adds no node.
        /// </summary>
        internal string getDiagnosticPeakToolTipString()
        {
            string toolTip = string.Empty;
            string DPToolTip = string.Empty;
            foreach (ModificationDiagnosticPeakType dp in siteSpecificDiagnosticPeak)
            {
                if (dp != null)
                {
                    if (string.IsNullOrEmpty(DPToolTip))
                    {
                        DPToolTip += "Diagnostic Peaks: ";
                        DPToolTip += String.Format("{0:0.0}", dp.DeltaMass);
                    }
                    else
                    {
                        DPToolTip += ", ";
                        DPToolTip += String.Format("{0:0.0}", dp.DeltaMass);
                    }
                }
            }
            if (!string.IsNullOrEmpty(DPToolTip))
            {
                toolTip += DPToolTip;
            }
            return toolTip;
        }

        /// <summary>
        /// Same format for neutral losses, with the label "Neutral Losses: ".
        /// </summary>
        internal string getNeutralLossToolTipString()
        {
            string toolTip = string.Empty;
            string NLToolTip = string.Empty;
            foreach (ModificationNeutralLossType nl in siteSpecificNeutralLoss)
            {
                if (nl != null)
                {
                    if (string.IsNullOrEmpty(NLToolTip))
                    {
                        NLToolTip += "Neutral Losses: ";
                        NLToolTip += String.Format("{0:0.0}", nl.DeltaMass);
                    }
                    else
                    {
                        NLToolTip += ", ";
                        NLToolTip += String.Format("{0:0.0}", nl.DeltaMass);
                    }
                }
            }
            if (!string.IsNullOrEmpty(NLToolTip))
            {
                toolTip += NLToolTip;
            }
            return toolTip;
        }

    }

    /// <summary>
    /// Source and Key are fixed by the constructor; Name and Description can change later.
    /// </summary>
    [Serializable]
    public class ModificationSourceInfo
    {
        public ModificationSourceInfo(string sourceKey, string label, ModificationSource source, string description)
        {
            this.Key = sourceKey;
            this.Name = label;
            this.Source = source;
            this.Description = description;
        }

        public ModificationSource Source { get; private set; }

        public String Name { get; set; }

        public String Description { get; set; }

        [System.ComponentModel.Browsable(false)]
        public string Key { get; private set; }
    }
}
