/*
 * Represents one position of a peptide, which is the N-terminus, one of the twenty residues, or
 * the C-terminus, together with a delta formula for its modification. CLPPIDString writes the
 * position's symbol and appends the delta between delimiters when the delta's own string is
 * non-empty. MPPEChemicalFormula builds the full formula from the residue formula, H for the
 * N-terminus or HO for the C-terminus, and then adds the delta. The mass and plausibility checks
 * and the net formula string all rely on that computed formula.
 */
using System;

namespace ProteomicsTools.Molecule
{
    public class ModifiablePolyPeptideElement
    {
        /// <summary>
        /// Apart from the two termini, the names are one-letter residue codes; ToString on them
        /// gives the symbol used in IDs and in the residue formula lookup.
        /// </summary>
        public enum EnumMPPEID
        {
            Nterm,
            A,
            C,
            D,
            E,
            F,
            G,
            H,
            I,
            K,
            L,
            M,
            N,
            P,
            Q,
            R,
            S,
            T,
            V,
            W,
            Y,
            Cterm
        }
        /// <summary>
        /// Has no access modifier, so it is private and can only be set by the constructors.
        /// </summary>
        EnumMPPEID Identifier { get; set; }

        public ChemicalFormula DeltaChemicalFormula { get; set; }

        public ModifiablePolyPeptideElement(EnumMPPEID identifier, String chemicalFormulaString)
        {
            Identifier = identifier;
            DeltaChemicalFormula = new ChemicalFormula(chemicalFormulaString);
        }

        /// <summary>
        /// Keeps a reference to the given formula rather than a copy.
        /// </summary>
        public ModifiablePolyPeptideElement(EnumMPPEID MPPESymbolEnum, ChemicalFormula chemicalFormula)
        {
            Identifier = MPPESymbolEnum;
            DeltaChemicalFormula = chemicalFormula;
        }

        public String BasicMPPESymbolForCLPPID
        {
            get
            {
                // Both termini give the same symbol, so the symbol alone does not show which end
                // is meant.
                if (Identifier == EnumMPPEID.Nterm || Identifier == EnumMPPEID.Cterm)
                {
                    return CanonicalLinearPolyPeptide.GENERATION_AA_TERMINUS_SYMBOL.ToString();
                }
                else
                {
                    return Identifier.ToString();
                }
            }
            private set { throw new NotImplementedException("cannot set BasicMPPESymbolForCLPPID"); }
        }

        public String CLPPIDString
        {
            get
            {
                string mppeString = BasicMPPESymbolForCLPPID;
                // An unmodified K yields just "K"; with a delta whose string is D it yields K, the
                // open symbol, D and the close symbol.
                if(!DeltaChemicalFormula.CLPPIDString.Equals(""))
                {
                    mppeString += CanonicalLinearPolyPeptide.GENERATION_OPEN_DELTA_SYMBOL + DeltaChemicalFormula.CLPPIDString + CanonicalLinearPolyPeptide.GENERATION_CLOSE_DELTA_SYMBOL;
                }
                
                return mppeString;
            }
            private set { throw new NotImplementedException("cannot set CLPPIDString"); }
        }

        public Boolean isTerminus()
        {
            if (isNTerminus() || isCTerminus())
            {
                return true;
            }
            return false;
        }

        public Boolean isNTerminus()
        {
            if (Identifier == EnumMPPEID.Nterm)
            {
                return true;
            }
            return false;
        }

        public Boolean isCTerminus()
        {
            if (Identifier == EnumMPPEID.Cterm)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every enum value other than the two termini counts as an amino acid.
        /// </summary>
        public Boolean isAminoAcid()
        {
            if (!isNTerminus() && !isCTerminus())
            {
                return true;
            }
            return false;
        }

        public Boolean isPossibleChemicalFormula()
        {
            // Checks the complete formula rather than the delta alone, so a delta with negative
            // counts is allowed as long as the base formula covers them.
            return !MPPEChemicalFormula.hasNegativeIsotopeCounts();
        }

        public double? getMonoisotopicMass()
        {
            return MPPEChemicalFormula.getMonoisotopicMass();
        }

        public ChemicalFormula MPPEChemicalFormula
        {
            get
            {
                ChemicalFormula chemicalFormula = new ChemicalFormula();
                if (isAminoAcid())
                {
                    // For residues the symbol is the one-letter enum name, so its first character
                    // selects the residue formula.
                    chemicalFormula = ProteinogenicAminoAcids.getResidueChemicalFormula(BasicMPPESymbolForCLPPID[0]);
                }
                else if (isNTerminus())
                {
                    chemicalFormula = new ChemicalFormula("H");
                }
                else if (isCTerminus())
                {
                    chemicalFormula = new ChemicalFormula("HO");
                }
                chemicalFormula.add(DeltaChemicalFormula);
                return chemicalFormula;
            }
            private set { throw new NotImplementedException("cannot set the MPPE ChemicalFormula"); }
        }
        public string getNetChemicalFormulaString()
        {
            return this.MPPEChemicalFormula.String;
        }

        public ModifiablePolyPeptideElement getPrimaryIsotopeMPPE()
        {
            ModifiablePolyPeptideElement primaryIsotopeMPPE = this.copy();
            // The copy at first shares this element's delta object, which is then replaced, so
            // this element's delta is left as it was.
            primaryIsotopeMPPE.DeltaChemicalFormula = this.DeltaChemicalFormula.getPrimaryIsotopeChemicalFormula();
            return primaryIsotopeMPPE;
        }

        public ModifiablePolyPeptideElement copy()
        {
            // The new element refers to the same DeltaChemicalFormula object, so changes made to
            // that object through one element are seen by the other.
            return new ModifiablePolyPeptideElement(this.Identifier, this.DeltaChemicalFormula);
        }

    }
}
