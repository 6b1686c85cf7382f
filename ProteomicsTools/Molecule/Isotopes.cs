using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// The isotope table of the 118 elements (mass numbers, isotopic masses, natural abundances),
    /// read once from the data file Isotopes.tsv embedded in the library. Elements are looked up by
    /// their primary isotope atomic symbol ("C", "H"); D and T are accepted only where a lookup says
    /// "by atomic symbol". An unknown symbol or isotope gives null.
    /// </summary>
    public class Isotopes
    {
        public const string DATA_RESOURCE = "ProteomicsTools.Molecule.Isotopes.tsv";

        private static readonly object LOCK = new object();
        private static Isotopes instance;

        /// <summary>
        /// Symbols of single isotopes that stand for a hydrogen isotope, with their mass numbers.
        /// </summary>
        private static readonly Dictionary<string, short> HYDROGEN_ISOTOPE_SYMBOLS = new Dictionary<string, short> { { "D", 2 }, { "T", 3 } };

        /// <summary>
        /// MaxQuant names the isotopes of an element by suffix: none for the most abundant, then x, y
        /// and z for the next ranks.
        /// </summary>
        private static readonly string[] RANK_SUFFIXES = { "", "x", "y", "z" };

        private class Isotope
        {
            public short MassNumber;
            public double Mass;
            public double Abundance;
            public int? NaturalRank;
        }

        private class Element
        {
            public string Symbol;
            public short AtomicNumber;
            public short StandardMassNumber;
            public SortedDictionary<short, Isotope> Isotopes = new SortedDictionary<short, Isotope>();
            public short? MostAbundantMassNumber;
        }

        private readonly Dictionary<string, Element> elements = new Dictionary<string, Element>();

        private Isotopes(TextReader reader)
        {
            Element current = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] cols = line.Split('\t');
                if (line[0] == '\t')
                {
                    current.Isotopes[short.Parse(cols[1], CultureInfo.InvariantCulture)] = new Isotope
                    {
                        MassNumber = short.Parse(cols[1], CultureInfo.InvariantCulture),
                        Mass = double.Parse(cols[2], CultureInfo.InvariantCulture),
                        Abundance = double.Parse(cols[3], CultureInfo.InvariantCulture)
                    };
                }
                else
                {
                    current = new Element
                    {
                        Symbol = cols[0],
                        AtomicNumber = short.Parse(cols[1], CultureInfo.InvariantCulture),
                        StandardMassNumber = short.Parse(cols[2], CultureInfo.InvariantCulture)
                    };
                    elements[current.Symbol] = current;
                }
            }
            foreach (Element element in elements.Values)
            {
                // rank 1 is the most abundant natural isotope; isotopes not found in nature get no rank
                int rank = 1;
                foreach (Isotope isotope in element.Isotopes.Values.Where(x => x.Abundance > 0).OrderByDescending(x => x.Abundance))
                {
                    isotope.NaturalRank = rank++;
                    if (isotope.NaturalRank == 1)
                    {
                        element.MostAbundantMassNumber = isotope.MassNumber;
                    }
                }
            }
        }

        public static Isotopes getInstance()
        {
            lock (LOCK)
            {
                if (instance == null)
                {
                    using (Stream stream = typeof(Isotopes).Assembly.GetManifestResourceStream(DATA_RESOURCE))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        instance = new Isotopes(reader);
                    }
                }
                return instance;
            }
        }

        private Element getElement(string primaryIsotopeAtomicSymbol)
        {
            Element element = null;
            if (primaryIsotopeAtomicSymbol != null)
            {
                elements.TryGetValue(primaryIsotopeAtomicSymbol, out element);
            }
            return element;
        }

        private Isotope getIsotope(short massNumber, string primaryIsotopeAtomicSymbol)
        {
            Element element = getElement(primaryIsotopeAtomicSymbol);
            Isotope isotope = null;
            if (element != null)
            {
                element.Isotopes.TryGetValue(massNumber, out isotope);
            }
            return isotope;
        }

        public short? getAtomicNumberByPrimaryIsotopeAtomicSymbol(string primaryIsotopeAtomicSymbol)
        {
            Element element = getElement(primaryIsotopeAtomicSymbol);
            return element == null ? (short?)null : element.AtomicNumber;
        }

        public double? getIsotopicMassByMassNumberAndPrimaryIsotopeAtomicSymbol(short massNumber, string primaryIsotopeAtomicSymbol)
        {
            Isotope isotope = getIsotope(massNumber, primaryIsotopeAtomicSymbol);
            return isotope == null ? (double?)null : isotope.Mass;
        }

        /// <summary>
        /// Null for an unknown symbol and for elements that have no isotope found in nature (Tc, Pm, ...).
        /// </summary>
        public short? getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(string primaryIsotopeAtomicSymbol)
        {
            Element element = getElement(primaryIsotopeAtomicSymbol);
            return element == null ? null : element.MostAbundantMassNumber;
        }

        /// <summary>
        /// As the lookup by primary isotope symbol, but D and T give the mass numbers 2 and 3.
        /// </summary>
        public short? getMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol(string atomicSymbol)
        {
            short massNumber;
            if (atomicSymbol != null && HYDROGEN_ISOTOPE_SYMBOLS.TryGetValue(atomicSymbol, out massNumber))
            {
                return massNumber;
            }
            return getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(atomicSymbol);
        }

        /// <summary>
        /// The mass number that stands for the element where no isotope is found in nature.
        /// </summary>
        public short? getStandardMassNumberByPrimaryIsotopeAtomicSymbol(string primaryIsotopeAtomicSymbol)
        {
            Element element = getElement(primaryIsotopeAtomicSymbol);
            return element == null ? (short?)null : element.StandardMassNumber;
        }

        /// <summary>
        /// All known mass numbers of the element in ascending order; with onlyRelevant only the
        /// isotopes found in nature, or the standard mass number where there are none.
        /// </summary>
        public short[] getMassNumbersByPrimaryIsotopeAtomicSymbol(string primaryIsotopeAtomicSymbol, bool onlyRelevant)
        {
            Element element = getElement(primaryIsotopeAtomicSymbol);
            if (element == null)
            {
                return null;
            }
            if (!onlyRelevant)
            {
                return element.Isotopes.Keys.ToArray();
            }
            short[] natural = element.Isotopes.Values.Where(x => x.NaturalRank != null).Select(x => x.MassNumber).ToArray();
            return natural.Length > 0 ? natural : new short[] { element.StandardMassNumber };
        }

        /// <summary>
        /// 1 for the most abundant isotope, 2 for the next, ...; null for isotopes not found in nature.
        /// </summary>
        public int? getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol(short massNumber, string primaryIsotopeAtomicSymbol)
        {
            Isotope isotope = getIsotope(massNumber, primaryIsotopeAtomicSymbol);
            return isotope == null ? null : isotope.NaturalRank;
        }

        /// <summary>
        /// The mass number for a MaxQuant isotope suffix: "" (or null) the most abundant isotope, "x"
        /// the second, "y" the third, "z" the fourth, e.g. Cx gives 13, Nx 15, Hx 2 and Ox 18.
        /// </summary>
        public short? getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol(string rankSuffix, string primaryIsotopeAtomicSymbol)
        {
            int rank = Array.IndexOf(RANK_SUFFIXES, rankSuffix ?? "") + 1;
            Element element = getElement(primaryIsotopeAtomicSymbol);
            if (rank == 0 || element == null)
            {
                return null;
            }
            Isotope isotope = element.Isotopes.Values.FirstOrDefault(x => x.NaturalRank == rank);
            return isotope == null ? (short?)null : isotope.MassNumber;
        }

        /// <summary>
        /// D and T give H; a known element symbol gives itself; anything else null.
        /// </summary>
        public string getPrimaryIsotopeAtomicSymbolByAtomicSymbol(string atomicSymbol)
        {
            if (atomicSymbol != null && HYDROGEN_ISOTOPE_SYMBOLS.ContainsKey(atomicSymbol))
            {
                return "H";
            }
            Element element = getElement(atomicSymbol);
            return element == null ? null : element.Symbol;
        }
    }
}
