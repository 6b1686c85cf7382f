/*
 * Holds a molecule or a mass delta as signed counts of specific isotopes plus a net charge, built
 * by parsing text in one of two grammars. A formula such as "(13)C6H12+" goes through parse, which
 * reads mass numbers in parentheses and trailing charge signs. A formula that starts with '+' or
 * '-' is read as a delta: it is split on its signs and each piece goes to parsePosPart or
 * parseNegPart. Every path adds into one dictionary keyed by IsotopeCount.ID (mass number then
 * symbol, such as "13C"), so repeated isotopes merge into one entry. The add, subtract and remove
 * methods combine formulas in place, and the remaining members turn the counts into strings,
 * masses and element totals. Default mass numbers and isotopic masses come from the Isotopes
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ProteomicsTools.Molecule
{
    [Serializable]
    public class ChemicalFormula
    {        

        /// <summary>
        /// Subtracted once per unit of positive net charge in getMonoisotopicMass, so it must be in
        /// the same mass unit as the isotopic masses returned by Isotopes.
        /// </summary>
        public static readonly double ELECTRON_MASS = 0.00054857990946;

        /// <summary>
        /// Used only for delta pieces: optional leading digits are the mass number, the letters are
        /// the symbol and optional trailing digits are the count. The letter run is greedy, so
        /// "13C6" gives 13, "C" and 6, but "CH3" gives the single symbol "CH".
        /// </summary>
        private static Regex massAtomCount = new System.Text.RegularExpressions.Regex(@"(\d*)([a-zA-Z]+)(\d*)", RegexOptions.Compiled);

        /// <summary>
        /// Each alternative is anchored at the start and reads one isotope token: an optional
        /// "(mass)", a symbol, an optional count that may carry minus signs, and optional charge
        /// signs. The token must then reach the end of the string or be followed by an uppercase
        /// letter or '('. That following character is matched but is not counted when parse cuts
        /// the token off, so it stays for the next pass. Alternatives with a count come first, so
        /// "C2" is read as a count of 2 rather than as a bare "C".
        /// </summary>
        private static Regex isotopeCountRegex = new Regex(@"^(?<mass_number>\(\d+\))(?<element>[A-Z][a-z]*)(?<count>-*\d+)(?<charge>[\+-]*)[A-Z\(]|" +
                                   @"^(?<mass_number>\(\d+\))(?<element>[A-Z][a-z]*)(?<count>-*\d+)(?<charge>[\+-]*)$|" +
                                   @"^(?<mass_number>\(\d+\))(?<element>[A-Z][a-z]*)(?<charge>[\+-]*)[A-Z\(]|" +
                                   @"^(?<mass_number>\(\d+\))(?<element>[A-Z][a-z]*)(?<charge>[\+-]*)$|" +
                                   @"^(?<element>[A-Z][a-z]*)(?<count>-*\d+)(?<charge>[\+-]*)[A-Z\(]|" +
                                   @"^(?<element>[A-Z][a-z]*)(?<count>-*\d+)(?<charge>[\+-]*)$|" +
                                   @"^(?<element>[A-Z][a-z]*)(?<charge>[\+-]*)[A-Z\(]|" +
                                   @"^(?<element>[A-Z][a-z]*)(?<charge>[\+-]*)$", RegexOptions.Compiled);




        /// <summary>
        /// IsotopeCounts of specific isotopes, identified by their mass number and atomic symbol
        /// </summary>
        private Dictionary<string, IsotopeCount> dic;
        /// <summary>
        /// The setter is private, so the dictionary is replaced only by the constructors. Entries
        /// are changed in place by the arithmetic methods and may be left with a count of zero or
        /// below.
        /// </summary>
        public Dictionary<string, IsotopeCount> IsotopeCountDic
        {
            get { return dic; }
            private set { dic = value; }
        }

        /// <summary>
        /// net charge of the ChemicalFormula
        /// </summary>
        public int NetChargeCount;


        /// <summary>
        /// default constructor
        /// </summary>
        public ChemicalFormula()
        {
            // NetChargeCount keeps its default of 0, so an empty formula is neutral and has a mass
            // of 0.
            IsotopeCountDic = new Dictionary<string, IsotopeCount>();
        }

        /// <summary>
        /// string constructor
        /// </summary>
        /// <param name="formula"></param>
        public ChemicalFormula(string formula)
        {
            // Delta notation adds only isotope counts: neither parsePosPart nor parseNegPart
            // changes NetChargeCount.
            IsotopeCountDic = new Dictionary<string, IsotopeCount>();
            // Delta notation is split on '+' first and then each piece on '-'. For example,
            // "-O+C2+H3-N" gives "C2" and "H3" as positive parts and "O" and "N" as negative parts.
            // A leading sign leaves an empty first positive part, which parsePosPart skips.
            if (formula.StartsWith("+") || formula.StartsWith("-"))
            {
                string[] pos = formula.Split('+');
                for (int i = 0; i < pos.Length; i++)
                {
                    string[] neg = pos[i].Split('-');
                    parsePosPart(neg[0]);
                    for (int j = 1; j < neg.Length; j++)
                    {
                        parseNegPart(neg[j]);
                    }
                }
            }
            else
            {
                parse(formula);
            }
        }
        /// <summary>
        /// Parses one unsigned piece of delta notation, such as "13C6" or "H3", and adds its count
        /// to the dictionary.
        /// </summary>
        private void parsePosPart(string pos)
        {
            if (string.IsNullOrEmpty(pos))
            {
                return;
            }

            // The match is not anchored, so it uses the first run of digits and letters and
            // ignores any text after it.
            Match match = massAtomCount.Match(pos);

            if (match.Success)
            {
                string atom = match.Groups[2].Value;
                int massNumber = 0;
                // With no leading digits the most abundant isotope of the symbol is used; if that
                // lookup gives no value, reading .Value throws.
                if (match.Groups[1].Value == "")
                {
                    massNumber = Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(atom).Value;
                }
                else
                    massNumber = int.Parse(match.Groups[1].Value);
                // An empty count means 1, so "H" adds one hydrogen.
                int cnt = getCountFromCountString(match.Groups[3].Value);
                IsotopeCount ic = new IsotopeCount(massNumber, atom, cnt);
                // Pieces that name the same isotope add up: "+C2+C3" leaves one entry with count
                // 5.
                if (IsotopeCountDic.ContainsKey(ic.ID))
                {
                    IsotopeCountDic[ic.ID].add(ic.Count);
                }
                else
                {
                    IsotopeCountDic.Add(ic.ID, ic);
                }

            }
            else
            {
                throw new System.ArgumentException("The positive part of the chemical formula notation is not valid");
            }
        }

        /// <summary>
        /// Same reading as parsePosPart, except the count is negated. It has no empty check, so an
        /// empty piece, as in "+C2--O", finds no match and throws.
        /// </summary>
        private void parseNegPart(string neg)
        {
            Match match = ChemicalFormula.massAtomCount.Match(neg);
            if (match.Success)
            {
                string atom = match.Groups[2].Value;
                int massNumber = 0;
                if (match.Groups[1].Value == "")
                {
                    massNumber = Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(atom).Value;
                }
                else
                    massNumber = int.Parse(match.Groups[1].Value);
                // "O2" after a minus therefore records -2, and an existing entry for the same
                // isotope is lowered by 2.
                int cnt = -getCountFromCountString(match.Groups[3].Value);

                IsotopeCount ic = new IsotopeCount(massNumber, atom, cnt);
                if (IsotopeCountDic.ContainsKey(ic.ID))
                {
                    IsotopeCountDic[ic.ID].add(ic.Count);
                }
                else
                {
                    IsotopeCountDic.Add(ic.ID, ic);
                }
            }
            else
            {
                throw new System.ArgumentException("The negative part of the chemical formula notation is not valid");
            }
        }


        /// <summary>
        /// formula parse function called by constructor. parses '(12)C2' logic.
        /// </summary>
        /// <param name="chemicalFormula"></param>
        public void parse(string chemicalFormula)
        {
            // The loop removes one token from the front of the string on each pass until the
            // string is empty.
            int i = 0;
            int lastCount = int.MaxValue;
            // The second condition stops the loop if a pass did not shorten the string; every
            // successful match consumes at least one uppercase letter.
            while (chemicalFormula.Length > 0 && lastCount - chemicalFormula.Length > 0)
            {
                lastCount = chemicalFormula.Length;
                // For "(13)C6H12+" the first pass takes "(13)" as the mass number, "C" as the
                // element and "6" as the count, with "H" as the required following character.
                if (isotopeCountRegex.Match(chemicalFormula).Success)
                {
                    string massNumberString = isotopeCountRegex.Match(chemicalFormula).Groups["mass_number"].ToString();
                    string element = isotopeCountRegex.Match(chemicalFormula).Groups["element"].ToString();
                    string countString = isotopeCountRegex.Match(chemicalFormula).Groups["count"].ToString();
                    string chargeString = isotopeCountRegex.Match(chemicalFormula).Groups["charge"].ToString();
                    // The cut length is the sum of the captured group lengths only: for
                    // "(13)C6H12+" it is 4+1+1+0 = 6, leaving "H12+", which the next pass reads as
                    // H, 12 and charge "+".
                    int index = massNumberString.Length + element.Length + countString.Length + chargeString.Length;
                    chemicalFormula = chemicalFormula.Substring(index, chemicalFormula.Length - index);

                    int count = getCountFromCountString(countString);
                    IsotopeCount ic = new IsotopeCount(getMassNumberFromMassNumberString(massNumberString, element), element, count);
                    if (this.IsotopeCountDic.ContainsKey(ic.ID))
                    {
                        IsotopeCountDic[ic.ID].add(ic.Count);
                    }
                    else
                    {
                        IsotopeCountDic.Add(ic.ID, ic);
                    }
                    // Charge signs may follow any token and are added up across the whole formula,
                    // so "Na+Cl-" ends with a net charge of 0.
                    this.NetChargeCount += getNetChargeFromChargeString(chargeString);
                }
                else
                {
                    throw new System.ArgumentException("this part of the chemical formula notation is not valid: '" + chemicalFormula + "'");
                }
                i++;
            }
        }

        /// <summary>
        /// Each '+' adds one and each '-' takes one away: "++" gives 2, "+-" gives 0 and an empty
        /// string gives 0.
        /// </summary>
        private static int getNetChargeFromChargeString(string charge)
        {
            int cnt = 0;
            foreach (char c in charge)
            {
                if (c.Equals('+'))
                {
                    cnt++;
                }
                else if (c.Equals('-'))
                {
                    cnt--;
                }
                else { throw new System.ArgumentException("charge string is not properly formated: " + charge); }
            }
            return cnt;
        }

        /// <summary>
        /// An empty count means one atom. Otherwise int.Parse is used, so "-2" gives -2, while text
        /// too large for an int throws.
        /// </summary>
        private static int getCountFromCountString(string count)
        {
            if (count.Length == 0)
            {
                return 1;
            }
            else
            {
                return int.Parse(count);
            }
        }

        /// <summary>
        /// "(13)" has length 4, and taking the characters between the parentheses gives "13". An
        /// empty string falls back to the most abundant isotope, and a string of length 1 or 2 is
        /// rejected.
        /// </summary>
        private static int getMassNumberFromMassNumberString(string isotope, string element)
        {
            if (isotope.Length == 0)
            {
                return Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(element).Value;
            }
            else if (isotope.Length > 2)
            {
                return int.Parse(isotope.Substring(1, isotope.Length - 2));
            }
            throw new System.ArgumentException("could not parse mass number: " + isotope);
        }


        /// <summary>
        ///  test if the formula can be initialized successfully or not
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        public static bool isValid(string formula)
        {
            // Builds a formula only to see whether it throws. Any exception counts as invalid,
            // including one raised by the isotope lookups.
            try
            {
                new ChemicalFormula(formula);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// serializable string representation of this chemical formula. This preserves full information of
        /// a serialized chemical formula.
        /// </summary>
        public string String
        {
            // Entries are joined in the dictionary's enumeration order, not sorted.
            // IsotopeCount.String returns an empty string for a zero count, so entries cancelled
            // by subtraction leave no trace, and negative counts are written as, for example,
            // "C-2".
            get
            {
                string output = "";
                foreach (string key in IsotopeCountDic.Keys)
                {
                    IsotopeCount ic = IsotopeCountDic[key];
                    output += ic.String;
                }
                output += NetChargeString;
                return output;
            }
            private set
            {
                throw new System.NotImplementedException("cannot set String");

            }
        }

        /// <summary>
        /// Writes the counts as a signed delta: each non-zero entry is prefixed with a plus or
        /// minus symbol, and an entry whose natural isotope rank is not 1 gets its mass number.
        /// </summary>
        public string CLPPIDString
        {
            get
            {
                StringBuilder cppsb = new StringBuilder();
                // Delta notation has no place for charge, so any charged formula throws instead of
                // dropping its charge.
                if (this.NetChargeCount == 0)
                {
                    List<IsotopeCount> ics = IsotopeCountDic.Values.ToList<IsotopeCount>();
                    // IsotopeCount.CompareTo puts non-negative counts before negative ones, then
                    // orders by symbol and then by mass number. This gives the same text for
                    // formulas that hold equal counts in a different insertion order.
                    ics.Sort();
                    for (int i = 0; i < ics.Count; i++)
                    {
                        ics[i].AppendCLPPIDString(cppsb);
                    }
                    return cppsb.ToString();
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException("cannot convert charged molecule to delta chemical formula for CLPPIDString");
                }
            }

            private set
            {
                throw new System.NotImplementedException("cannot set delta chemical formula for CLPPIDString");
            }
        }
        

        /// <summary>
        /// adds number of isotopes of the specific element
        /// </summary>
        /// <param name="chemicalFormula"></param>
        public void add(string chemicalFormula)
        {
            // The string is parsed into a separate formula first, so a parse error throws before
            // this instance is changed.
            ChemicalFormula form = new ChemicalFormula(chemicalFormula);
            add(form);
        }

        /// <summary>
        /// subtracts number of isotopes of the specific element
        /// </summary>
        /// <param name="chemicalFormula"></param>
        public void subtract(string chemicalFormula)
        {
            ChemicalFormula form = new ChemicalFormula(chemicalFormula);
            subtract(form);
        }

        public void remove(string chemicalFormula)
        {
            ChemicalFormula form = new ChemicalFormula(chemicalFormula);
            remove(form);
        }


        /// <summary>
        /// adds the chemical formula to this instance
        /// </summary>
        /// <param name="chemicalFormula"></param>
        public void add(ChemicalFormula chemicalFormula)
        {
            // Each entry goes through add(IsotopeCount), which clones new entries, so this
            // instance never shares IsotopeCount objects with the argument.
            foreach (KeyValuePair<string, IsotopeCount> kp in chemicalFormula.IsotopeCountDic)
            {
                add(kp.Value);
            }
            // Charges add as well: adding "H+" to a neutral formula leaves NetChargeCount at 1.
            this.NetChargeCount += chemicalFormula.NetChargeCount;
        }

        public void subtract(ChemicalFormula chemicalFormula)
        {
            // Every count of the argument is subtracted and its charge is taken away. Isotopes
            // missing here are added with negated counts, which can leave negative entries.
            foreach (KeyValuePair<string, IsotopeCount> kp in chemicalFormula.IsotopeCountDic)
            {
                subtract(kp.Value);
            }
            this.NetChargeCount -= chemicalFormula.NetChargeCount;
        }

        /// <summary>
        /// removes the chemical formula to from this instance
        /// </summary>
        /// <param name="chemicalFormula"></param>
        public void remove(ChemicalFormula chemicalFormula)
        {
            // Gives the same result as subtract: counts and charge are lowered by those of the
            // argument.
            foreach (string key in chemicalFormula.IsotopeCountDic.Keys)
            {
                remove(chemicalFormula.IsotopeCountDic[key]);
            }
            this.NetChargeCount -= chemicalFormula.NetChargeCount;
        }

        /// <summary>
        /// adds the isotope to this chemical formula without changing the net charge. do not use this function to add element with electrons 
        /// unless one wants to overwrite the net charge of the molecule
        /// </summary>
        /// <param name="ic"></param>
        public void add(IsotopeCount ic)
        {
            IsotopeCount isotopeCountGETCOUNTAfterAdd;
            // An existing entry is changed in place, so other references to that IsotopeCount
            // object see the new count.
            if (IsotopeCountDic.TryGetValue(ic.ID, out isotopeCountGETCOUNTAfterAdd))
            {
                isotopeCountGETCOUNTAfterAdd.add(ic.Count);
            }
            else
            {
                // A new entry is a clone, so later changes to this formula do not change the
                // caller's object.
                isotopeCountGETCOUNTAfterAdd = ic.clone();
                IsotopeCountDic.Add(isotopeCountGETCOUNTAfterAdd.ID, isotopeCountGETCOUNTAfterAdd);
            }
        }

        public void subtract(IsotopeCount ic)
        {
            IsotopeCount isotopeCountGETCOUNTAfterAdd;
            if (IsotopeCountDic.TryGetValue(ic.ID, out isotopeCountGETCOUNTAfterAdd))
            {
                isotopeCountGETCOUNTAfterAdd.subtract(ic.Count);
            }
            else
            {
                // The isotope is not present yet, so it is stored as a clone with its count
                // negated: subtracting 13C2 from an empty formula leaves 13C at -2.
                isotopeCountGETCOUNTAfterAdd = ic.clone();
                isotopeCountGETCOUNTAfterAdd.Count = -isotopeCountGETCOUNTAfterAdd.Count;
                IsotopeCountDic.Add(isotopeCountGETCOUNTAfterAdd.ID, isotopeCountGETCOUNTAfterAdd);
            }
        }

        /// <summary>
        /// removes the chemical formula to from this instance
        /// </summary>
        /// <param name="chemicalFormula"></param>
        public void remove(IsotopeCount ic)
        {
            // Works like subtract(IsotopeCount); entries whose count reaches zero stay in the
            // dictionary.
            if (IsotopeCountDic.ContainsKey(ic.ID))
            {
                IsotopeCountDic[ic.ID].remove(ic.Count);
            }
            else
            {
                IsotopeCount ic2 = ic.clone();
                ic2.Count *= -1;
                IsotopeCountDic.Add(ic2.ID, ic2);
            }
        }


        /// <summary>
        /// creates a deep copy of this instance of ChemicalFormula
        /// </summary>
        /// <returns></returns>
        public ChemicalFormula copy()
        {
            // Each entry is cloned, so changing counts on the copy leaves this instance unchanged.
            ChemicalFormula copy = new ChemicalFormula();
            foreach (KeyValuePair<string, IsotopeCount> kp in this.dic)
            {
                copy.dic[kp.Key] = kp.Value.clone();
            }
            copy.NetChargeCount = this.NetChargeCount;
            return copy;
        }



        /// <summary>
        /// net charge string in format ++++++-+
        /// </summary>
        public string NetChargeString
        {
            // The charge is written as repeated signs: a count of 3 gives "+++", -2 gives "--" and
            // 0 gives an empty string.
            get
            {
                if (this.NetChargeCount == 0)
                {
                    return "";
                }
                else if (this.NetChargeCount > 0)
                {
                    return new string('+', Math.Abs(this.NetChargeCount));
                }
                else
                {
                    return new string('-', Math.Abs(this.NetChargeCount));
                }
            }
            private set
            {
                throw new System.NotImplementedException("cannot set NetChargeString, set the NetChargeCount instead");
            }
        }

        /// <summary>
        /// Returns true as soon as one entry is below zero; entries at exactly zero do not count.
        /// </summary>
        public bool hasNegativeIsotopeCounts()
        {
            foreach (string id in this.IsotopeCountDic.Keys)
            {
                if (this.IsotopeCountDic[id].Count < 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// calculates the monoisotopic mass of the full chemical formula. Luckily the 'primary (most common) isotope' is always assumed to be the lightest weight
        /// isotope too. Returns null if any value returned a null value.
        /// </summary>
        /// <returns></returns>
        public double? getMonoisotopicMass()
        {
            // The sum is nullable: once any isotope mass is null, the lifted addition keeps the
            // sum null, so the whole mass is null.
            double? sum = 0.0;
            foreach (KeyValuePair<string, IsotopeCount> kp in IsotopeCountDic)
            {
                sum = sum + kp.Value.getMonoisotopicMass();
            }
            // Each positive charge takes away one electron mass and each negative charge adds one,
            // so a charge of +2 lowers the sum by 2 × ELECTRON_MASS.
            return sum + (-1 * this.NetChargeCount * ELECTRON_MASS);

        }

        public string ToIntMidString()
        {
            double? d = this.getMonoisotopicMass();

            // When no mass is available, the text of Double.NaN is returned instead of throwing.
            if (d.HasValue)
            {
                return ChemicalFormula.ToIntMidString(d.Value);
            }
            else
            {
                return Double.NaN.ToString();
            }
        }

        /// <summary>
        /// Positive masses get an explicit '+', while negative ones carry the minus sign from the
        /// integer text, so 1234.6 gives "+1235", -17.03 gives "-17" and 0 gives "0".
        /// </summary>
        public static string ToIntMidString(double mass)
        {
            StringBuilder sb = new StringBuilder();
            if (mass > 0)
            {
                sb.Append("+");
            }
            // Math.Round with no mode rounds halves to the even neighbour, so 2.5 becomes "+2" and
            // 3.5 becomes "+4".
            sb.Append(((int)Math.Round(mass)).ToString());
            return sb.ToString();
        }

        /// <summary>
        /// returns the total number of atoms (isotopes) in this molecule
        /// </summary>
        /// <returns></returns>
        public int getTotalMassNumber()
        {
            // Adds up signed counts, not mass numbers: C2H6 gives 8, and a delta "+13C6-C6" gives
            // 0.
            int mn = 0;
            foreach (KeyValuePair<string, IsotopeCount> kp in IsotopeCountDic)
            {
                mn += kp.Value.Count;
            }
            return mn;
        }
        /// <summary>
        /// if the chemical formula is an atom label, then only isotopes of each element are contained in this ChemicalFormula,
        /// no other atoms. Thus if this boolean is true, then this ChemicalFormula is an isotopic label.
        /// </summary>
        /// <returns></returns>
        public bool isIsotopicLabel()
        {
            // Every element's isotope counts must net to zero, as in "+13C6-C6".
            Dictionary<string, int> elementCounts = new Dictionary<string, int>();
            foreach (KeyValuePair<string, IsotopeCount> kp in IsotopeCountDic)
            {
                int count;
                elementCounts.TryGetValue(kp.Value.PrimaryIsotopeAtomicSymbol, out count);
                elementCounts[kp.Value.PrimaryIsotopeAtomicSymbol] = count + kp.Value.Count;
            }
            // All over an empty set is true, so a formula with no entries also counts as an
            // isotopic label.
            return elementCounts.Values.All(x => x == 0);
        }


        /// <summary>
        /// returns the total atomic count of the element (not the isotope count!!)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public int getElementCount(string element)
        {
            // The comparison is exact and case-sensitive, and counts of every isotope of the
            // symbol add up: 13C at 6 and 12C at -6 give 0.
            int ecount = 0;
            foreach (string key in IsotopeCountDic.Keys)
            {
                if (IsotopeCountDic[key].PrimaryIsotopeAtomicSymbol.Equals(element))
                {
                    ecount += IsotopeCountDic[key].Count;
                }
            }
            return ecount;
        }


        /// <summary>
        /// converts this chemical formula into molecule where all isotopes are the primary 'naturally most abundant isotope'
        /// </summary>
        /// <returns></returns>
        public ChemicalFormula getPrimaryIsotopeChemicalFormula()
        {
            // The result starts neutral and NetChargeCount is never copied, so any charge is
            // dropped. Every isotope of an element is mapped to the same mass number, and add
            // merges them into one entry.
            ChemicalFormula retval = new ChemicalFormula();
            foreach (string id in IsotopeCountDic.Keys)
            {
                // If the lookup gives no value for a symbol, reading .Value throws and no result
                // is returned.
                short massNumber = Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol(IsotopeCountDic[id].PrimaryIsotopeAtomicSymbol).Value;
                Isotopes
                   .getInstance()
                   .getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol(massNumber, IsotopeCountDic[id].PrimaryIsotopeAtomicSymbol);
                IsotopeCount ic = new IsotopeCount(massNumber, IsotopeCountDic[id].PrimaryIsotopeAtomicSymbol, IsotopeCountDic[id].Count);
                retval.add(ic);
            }
            return retval;
        }
    }

}
