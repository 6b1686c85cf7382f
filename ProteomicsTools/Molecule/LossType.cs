/*
 * Models a neutral loss as a chemical formula with its monoisotopic delta mass, plus a lookup that
 * counts the base losses it is built from. A loss made from a single common type counts its own
 * formula string once. A combined loss adds up the counts of its parts, and the third constructor
 * adopts a ready-made count dictionary. The label comes from the enum name for known common types,
 * or else from the sorted counts. Equality and hashing use only the formula string.
 * getBaseLossTypes turns the lookup keys back into single losses through the factory.
 */
using ProteomicsUtil;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.Molecule
{
    public class LossType
    {
        /// <summary>
        /// Only code in this assembly can set this; the single-type constructor sets it and the
        /// other constructors leave it at Unknown.
        /// </summary>
        public FragLib.TransferObjects.CommonLossTypes CommonLossType { get; internal set; }
        public float DeltaMass { get; set; }
        public bool IsNoLoss
        {
            get
            {
                return CommonLossType == FragLib.TransferObjects.CommonLossTypes.NoLoss;
            }
        }

        private string label;
        public string Label
        {
            get
            {
                return label;
            }
        }

        public ChemicalFormula LossChemicalFormula { get; private set; }
        public string LossChemicalFormulaString { get; private set; }
        /// <summary>
        /// Maps each base loss formula string to how many times it occurs in this loss; the label
        /// and the base-loss checks read it.
        /// </summary>
        Dictionary<string, int> lossTypeCountLookup = new Dictionary<string, int>();
        internal LossType(ChemicalFormula lossChemicalFormula, FragLib.TransferObjects.CommonLossTypes clt)
        {
            init(lossChemicalFormula, clt);
            // A formula with an empty string adds no entry, so such a loss has an empty lookup and
            // an empty set of base losses.
            if (!String.IsNullOrEmpty(LossChemicalFormulaString))
            {
                lossTypeCountLookup[LossChemicalFormulaString] = 1;
            }
            generateLabel();
        }

        /// <summary>
        /// Counts are summed per key: parts with {X:1} and {X:1,Y:1} give {X:2,Y:1}, and since the
        /// type stays Unknown, the label becomes "2(X)1(Y)".
        /// </summary>
        internal LossType(ChemicalFormula lossChemicalFormula, List<LossType> losstypesToCombine)
        {
            init(lossChemicalFormula);
            foreach (LossType losstype in losstypesToCombine)
            {
                foreach (var entry in losstype.lossTypeCountLookup)
                {
                    if (!lossTypeCountLookup.ContainsKey(entry.Key))
                    {
                        lossTypeCountLookup[entry.Key] = 0;
                    }
                    lossTypeCountLookup[entry.Key] += losstype.lossTypeCountLookup[entry.Key];
                }
            }
            generateLabel();
        }
        internal LossType(ChemicalFormula lossChemicalFormula, Dictionary<string, int> losstypeCount)
        {
            init(lossChemicalFormula);
            // Stores the caller's dictionary itself, so later changes to that dictionary show up
            // in this loss's counts and base losses.
            lossTypeCountLookup = losstypeCount;
            generateLabel();
        }

        private void init(ChemicalFormula lossChemicalFormula, FragLib.TransferObjects.CommonLossTypes clt = FragLib.TransferObjects.CommonLossTypes.Unknown)
        {
            LossChemicalFormula = lossChemicalFormula;
            LossChemicalFormulaString = lossChemicalFormula.CLPPIDString;
            CommonLossType = clt;
            // When the formula reports no mass, DeltaMass keeps its default of zero.
            double? lltMass = LossChemicalFormula.getMonoisotopicMass();
            if (lltMass != null)
            {
                DeltaMass = (float)lltMass;
            }
        }
        private void generateLabel()
        {
            if (this.CommonLossType == FragLib.TransferObjects.CommonLossTypes.Unknown)
            {
                string newlabel = "";

                // Sorting by key makes the label independent of the order in which the losses were
                // combined.
                foreach (string losstypeString in lossTypeCountLookup.OrderBy(x => x.Key).ThenBy(x => x.Value).Select(x => x.Key).ToList())
                {
                    newlabel += lossTypeCountLookup[losstypeString] + "(" + losstypeString + ")";
                }
                this.label = newlabel;
            }
            else
            {
                this.label = this.CommonLossType.ToString();
            }
        }

        /// <summary>
        /// Hashes only the formula string, with null treated as empty, to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = LossChemicalFormulaString ?? "";
            return hashCode.GetHashCode();
        }
        /// <summary>
        /// Two losses with the same formula string are equal even if their common type or counts
        /// differ.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is LossType)
            {
                var objStr = LossChemicalFormulaString ?? "";
                var objParam = ((LossType)obj).LossChemicalFormulaString ?? "";
                return objStr.Equals(objParam);
            }

            return false;
        }
        public bool checkIfBaseLossTypeIsPresent(LossType losstype)
        {
            if (lossTypeCountLookup.ContainsKey(losstype.LossChemicalFormulaString))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns on the first base loss found; an empty list gives false.
        /// </summary>
        public bool checkIfBaseLossTypeIsPresent(List<LossType> losstypes)
        {
            foreach (LossType losstype in losstypes)
            {
                if (lossTypeCountLookup.ContainsKey(losstype.LossChemicalFormulaString))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The set uses the Equals above, so factory results with the same formula string are kept
        /// once.
        /// </summary>
        public HashSet<LossType> getBaseLossTypes()
        {
            HashSet<LossType> LTs = new HashSet<LossType>();
            foreach (KeyValuePair<string, int> pair in this.lossTypeCountLookup)
            {
                LTs.Add(CommonFragmentLossTypesFactory.getInstance().getNewLossType(pair.Key));
            }
            return LTs;
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
