using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// A linear polypeptide given by its LPPID, e.g. "_PEPM[+O]K_": the N-terminus '_', the residues
    /// (one-letter codes), the C-terminus '_', each optionally followed by a delta formula in
    /// brackets. It is held as a list of ModifiablePolyPeptideElement, position 0 being the
    /// N-terminus and position Length + 1 the C-terminus. The canonical form (CLPPID) writes each
    /// delta as its sorted, netted CLPPID formula string, so "_A[+O+C2+H2]_" and "_A[+C2+H2+O]_" are
    /// the same molecule.
    /// </summary>
    public class CanonicalLinearPolyPeptide : IMolecule
    {
        public const char GENERATION_AA_TERMINUS_SYMBOL = '_';
        public const char GENERATION_OPEN_DELTA_SYMBOL = '[';
        public const char GENERATION_CLOSE_DELTA_SYMBOL = ']';
        public const char GENERATION_PLUS_ISOTOPE_SYMBOL = '+';
        public const char GENERATION_MINUS_ISOTOPE_SYMBOL = '-';

        /// <summary>
        /// A plain sequence of the 20 standard amino acids.
        /// </summary>
        public static readonly Regex STRIPPEDSEQUENCE = new Regex("^[ARNDCEQGHILKMFPSTWYV]*$", RegexOptions.Compiled);

        private static readonly Regex LPPID_SYNTAX = new Regex(@"^_(\[[^\[\]]*\])?([ARNDCEQGHILKMFPSTWYV](\[[^\[\]]*\])?)+_(\[[^\[\]]*\])?$", RegexOptions.Compiled);
        private static readonly Regex DELTA_SYNTAX = new Regex(@"^([+-]\d*[A-Z][a-z]*\d*)*$", RegexOptions.Compiled);

        private readonly List<ModifiablePolyPeptideElement> elements = new List<ModifiablePolyPeptideElement>();

        /// <summary>
        /// Throws an ArgumentException for an invalid LPPID.
        /// </summary>
        public CanonicalLinearPolyPeptide(string lppid)
        {
            if (lppid == null || !LPPID_SYNTAX.IsMatch(lppid))
            {
                throw new ArgumentException("not a valid LPPID: '" + lppid + "'");
            }
            List<string> parts = identifyParts(lppid);
            for (int i = 0; i < parts.Count; i++)
            {
                ModifiablePolyPeptideElement.EnumMPPEID id;
                if (i == 0)
                {
                    id = ModifiablePolyPeptideElement.EnumMPPEID.Nterm;
                }
                else if (i == parts.Count - 1)
                {
                    id = ModifiablePolyPeptideElement.EnumMPPEID.Cterm;
                }
                else
                {
                    id = (ModifiablePolyPeptideElement.EnumMPPEID)Enum.Parse(typeof(ModifiablePolyPeptideElement.EnumMPPEID), parts[i][0].ToString());
                }
                string delta = parts[i].Length > 1 ? parts[i].Substring(2, parts[i].Length - 3) : "";
                ModifiablePolyPeptideElement element = new ModifiablePolyPeptideElement(id, parseDeltaChemicalFormula(delta));
                if (!element.isPossibleChemicalFormula() || element.getMonoisotopicMass() == null)
                {
                    throw new ArgumentException("not a valid LPPID: '" + lppid + "', the delta of '" + parts[i] + "' gives no possible formula");
                }
                elements.Add(element);
            }
        }

        /// <summary>
        /// Splits a CMID/LPPID into its elements: each residue or terminus symbol together with the
        /// bracketed delta that follows it, e.g. "_PEM[+O]K_" gives "_", "P", "E", "M[+O]", "K", "_".
        /// </summary>
        public static List<string> identifyParts(string cmid)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            int depth = 0;
            foreach (char c in cmid)
            {
                if (depth == 0 && c != GENERATION_OPEN_DELTA_SYMBOL && part.Length > 0)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                if (c == GENERATION_OPEN_DELTA_SYMBOL)
                {
                    depth++;
                }
                else if (c == GENERATION_CLOSE_DELTA_SYMBOL)
                {
                    depth--;
                }
                part.Append(c);
            }
            if (part.Length > 0)
            {
                parts.Add(part.ToString());
            }
            return parts;
        }

        /// <summary>
        /// Parses the delta formula written between the brackets, e.g. "+C2+H3+N+O" or "-C6+13C6";
        /// an empty delta gives an empty formula. Throws an ArgumentException for anything else.
        /// </summary>
        public static ChemicalFormula parseDeltaChemicalFormula(string delta)
        {
            if (delta == null || !DELTA_SYNTAX.IsMatch(delta))
            {
                throw new ArgumentException("not a valid delta chemical formula: '" + delta + "'");
            }
            return delta.Length == 0 ? new ChemicalFormula() : new ChemicalFormula(delta);
        }

        public static bool isValidLPPID(string lppid)
        {
            try
            {
                new CanonicalLinearPolyPeptide(lppid);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Valid and already written in its canonical form.
        /// </summary>
        public static bool isCanonicalLPPID(string lppid)
        {
            return isValidLPPID(lppid) && new CanonicalLinearPolyPeptide(lppid).CLPPIDString.Equals(lppid);
        }

        public string CLPPIDString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (ModifiablePolyPeptideElement element in elements)
                {
                    sb.Append(element.CLPPIDString);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Number of residues, termini not counted.
        /// </summary>
        public int Length
        {
            get { return elements.Count - 2; }
        }

        /// <summary>
        /// Adds the formula to the delta of the element at the position (0 is the N-terminus,
        /// Length + 1 the C-terminus).
        /// </summary>
        public void add(ChemicalFormula chemicalFormula, int position)
        {
            ChemicalFormula delta = getElement(position).DeltaChemicalFormula.copy();
            delta.add(chemicalFormula);
            setDelta(position, delta);
        }

        /// <summary>
        /// Removes the formula from the element at the position. Removing atoms that the element
        /// does not hold throws an InvalidOperationException and leaves the peptide unchanged.
        /// </summary>
        public void remove(ChemicalFormula chemicalFormula, int position)
        {
            ChemicalFormula delta = getElement(position).DeltaChemicalFormula.copy();
            delta.remove(chemicalFormula);
            setDelta(position, delta);
        }

        private ModifiablePolyPeptideElement getElement(int position)
        {
            if (position < 0 || position >= elements.Count)
            {
                throw new ArgumentOutOfRangeException("position", "position " + position + " is outside of " + CLPPIDString + " (0 to " + (elements.Count - 1) + ")");
            }
            return elements[position];
        }

        private void setDelta(int position, ChemicalFormula delta)
        {
            ModifiablePolyPeptideElement changed = elements[position].copy();
            changed.DeltaChemicalFormula = delta;
            if (!changed.isPossibleChemicalFormula())
            {
                throw new InvalidOperationException("the change at position " + position + " of " + CLPPIDString + " gives the impossible formula " + changed.getNetChemicalFormulaString());
            }
            elements[position] = changed;
        }

        public ChemicalFormula getChemicalFormula()
        {
            ChemicalFormula formula = new ChemicalFormula();
            foreach (ModifiablePolyPeptideElement element in elements)
            {
                formula.add(element.MPPEChemicalFormula);
            }
            return formula;
        }

        /// <summary>
        /// Mass of the whole molecule, termini (one water) included.
        /// </summary>
        public double? getMonoisotopicMass()
        {
            return getChemicalFormula().getMonoisotopicMass();
        }

        public double getMass()
        {
            double? mass = getMonoisotopicMass();
            return mass.HasValue ? mass.Value : double.NaN;
        }

        public string getAminoAcidSequence()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ModifiablePolyPeptideElement element in elements.Where(x => x.isAminoAcid()))
            {
                sb.Append(element.BasicMPPESymbolForCLPPID);
            }
            return sb.ToString();
        }

        public string getCanonicalMoleculeID()
        {
            return CLPPIDString;
        }

        public string getCanonicalID()
        {
            return CLPPIDString;
        }

        /// <summary>
        /// The CLPPID with every isotope replaced by the element's most abundant one, so the
        /// labelled and unlabelled forms of a peptide share this id.
        /// </summary>
        public string getPrimaryIsotopeCanonicalMoleculeID()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ModifiablePolyPeptideElement element in elements)
            {
                sb.Append(element.getPrimaryIsotopeMPPE().CLPPIDString);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return CLPPIDString;
        }
    }
}
