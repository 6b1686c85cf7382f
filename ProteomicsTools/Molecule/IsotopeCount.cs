using System;
using System.Text;

namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// One isotope, given as mass number plus symbol, with a signed count. Negative counts stand
    /// for atoms removed in delta formulas.
    /// </summary>
    [Serializable]
    public class IsotopeCount : IComparable
    {
        /// <summary>
        /// gets or sets the count of the isotope. The sign defines the sign of the elecronic charge. Negative number
        /// decreases electronic charge negativity. Thus, changing the sign of this number changes the sigh of the electronic charge.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// the int? NaturalIsotopeRank of the isotope, if its not null then its the isotope that we can label with for HPLC stats. There are
        /// several isotopes that are heavier and lihter that are better proxies for labelling, but their natural isotope abundances are lower
        /// and therefore not valued for vanilla isotopic labels
        /// </summary>
        public int? NaturalIsotopeRank { get; set; }

        public static readonly char START_MASS_NUMBER_SYMBOL = '(';
        public static readonly char END_MASS_NUMBER_SYMBOL = ')';
        public static readonly char GENERATION_PLUS_ISOTOPE_SYMBOL = '+';
        public static readonly char GENERATION_MINUS_ISOTOPE_SYMBOL = '-';
        public int MassNumber { get; set; }
        public string PrimaryIsotopeAtomicSymbol { get; set; }

        private string id;
        /// <summary>
        /// The ID is the mass number followed by the symbol, for example "13C". It is built once in
        /// the constructor, and ChemicalFormula uses it as its dictionary key.
        /// </summary>
        public string ID
        {
            get { return id; }
            private set { throw new NotImplementedException("cannot set ID"); }
        }

        public int SignCompare()
        {
            if (Count > 0)
            {
                return 1;
            }
            else if (Count < 0)
            {
                return -1;
            }
            return 0;
        }


        /// <summary>
        /// preferred constructor
        /// </summary>
        /// <param name="massNumber">the naturally most abundant mass number of the primary isotope</param>
        /// <param name="primaryIsotopeAtomicSymbol">the naturally most abundant atomic symbol for the primary isotope</param>
        /// <param name="count">the number of this isotope in a chemical formula or number of isotopes that gives electrons to a charged molecule</param>
        public IsotopeCount(int massNumber, string primaryIsotopeAtomicSymbol, int count)
        {
            this.MassNumber = massNumber;
            this.PrimaryIsotopeAtomicSymbol = primaryIsotopeAtomicSymbol;
            this.Count = count;
            // The rank decides whether String and CLPPIDString write the mass number. It is
            // written only when the rank is not 1.
            this.NaturalIsotopeRank = Isotopes.getInstance().getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol((short)massNumber, primaryIsotopeAtomicSymbol);
            this.id = this.MassNumber.ToString() + this.PrimaryIsotopeAtomicSymbol;
        }

        /// <summary>
        /// default constructor, does not set any values at all
        /// </summary>
        private IsotopeCount() { }

        /// <summary>
        /// creates a deep copy of the object
        /// </summary>
        /// <returns></returns>
        public IsotopeCount clone()
        {
            // The private constructor skips the isotope table lookups, and id is copied directly
            // because its setter throws.
            return new IsotopeCount()
            {
                MassNumber = this.MassNumber,
                PrimaryIsotopeAtomicSymbol = this.PrimaryIsotopeAtomicSymbol,                
                Count = this.Count,
                NaturalIsotopeRank = this.NaturalIsotopeRank,
                id = this.id

            };
        }

        public void remove(int remove)
        {
            Count -= remove;
        }

        /// <summary>
        /// adds to count
        /// </summary>
        /// <param name="add"></param>
        public void add(int add)
        {
            Count += add;
        }

        /// <summary>
        /// subtracts from count
        /// </summary>
        /// <param name="subtract"></param>
        public void subtract(int subtract)
        {
            Count -= subtract;
        }




        /// <summary>
        /// this is a lossless serial string representation of this single IsotopeCount object. It preserves
        /// all information of this IsotopeCount object
        /// </summary>
        public string String
        {
            get
            {
                if (this.Count == 0)
                {
                    return "";
                }

                string output = "";
                // The mass number appears only for isotopes that are not rank 1. For example,
                // carbon-13 is written "(13)C", while the most abundant one is "C".
                if (NaturalIsotopeRank != 1)
                {
                    output += START_MASS_NUMBER_SYMBOL.ToString() + this.MassNumber + END_MASS_NUMBER_SYMBOL;
                }
                output += this.PrimaryIsotopeAtomicSymbol;
                // A count of 1 is omitted. Negative counts keep their sign, for example "C-2",
                // which the formula parser accepts back.
                if (Count != 1)
                {
                    output += Count;
                }
                return output;
            }

            private set
            {
                throw new NotImplementedException("cannot set String");
            }
        }

        public string CLPPIDString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                AppendCLPPIDString(sb);
                return sb.ToString();
            }
            private set
            {
                throw new NotImplementedException("cannot set CLPPIDString");
            }
        }


        /// <summary>
        /// Entries with count 0 write nothing. Otherwise the sign comes first and the count is
        /// written as an absolute value: -2 H is written "-H2" and +1 C is written "+C".
        /// </summary>
        public void AppendCLPPIDString(StringBuilder stringbuilder)
        {
            if (Count != 0)
            {
                if (Count > 0)
                {
                    stringbuilder.Append(CanonicalLinearPolyPeptide.GENERATION_PLUS_ISOTOPE_SYMBOL);
                }
                else if (Count < 0)
                {
                    stringbuilder.Append(CanonicalLinearPolyPeptide.GENERATION_MINUS_ISOTOPE_SYMBOL);
                }
                if (NaturalIsotopeRank != 1)
                {
                    stringbuilder.Append(this.MassNumber);
                }
                stringbuilder.Append(this.PrimaryIsotopeAtomicSymbol);
                int _count = Math.Abs(this.Count);
                if (_count != 1)
                {
                    stringbuilder.Append(_count);
                }
            }
        }


        /// <summary>
        /// A null argument sorts before this instance. Count 0 counts as positive. Within the same
        /// sign, entries are ordered by String.Compare on the symbol, which is culture-sensitive,
        /// and then by ascending mass number.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            IsotopeCount ic = obj as IsotopeCount;
            bool postive1 = this.Count >= 0;
            bool postive2 = ic.Count >= 0;
            if (postive1 == postive2)
            {
                int comp = String.Compare(this.PrimaryIsotopeAtomicSymbol, ic.PrimaryIsotopeAtomicSymbol);
                if (comp != 0)
                {
                    return comp;
                }
                if (this.MassNumber > ic.MassNumber)
                {
                    return 1;
                }
                else if (this.MassNumber == ic.MassNumber)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else if (postive1 && !postive2)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// The result is count times the isotopic mass, so negative counts give a negative mass. An
        /// isotope missing from the table gives null.
        /// </summary>
        public double? getMonoisotopicMass()
        {
            double count = this.Count;
            double? isotopicmass = Isotopes.getInstance().getIsotopicMassByMassNumberAndPrimaryIsotopeAtomicSymbol((short)this.MassNumber, this.PrimaryIsotopeAtomicSymbol);

            if (isotopicmass.HasValue)
            {
                return count * isotopicmass.Value;
            }
            else
            {
                return null;
            }
        }
    }
}
