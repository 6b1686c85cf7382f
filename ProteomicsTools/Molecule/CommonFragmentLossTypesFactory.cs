using System;
using System.Collections.Generic;
using System.Linq;
using FragLib.TransferObjects;

namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// Hands out the fragment neutral losses. Every LossType it builds is registered by its CLPPID
    /// formula and by its float DeltaMass, so asking again for the same formula, or looking a loss up
    /// by the delta mass a FragmentIon keeps, gives the same LossType. No-loss is the empty formula,
    /// the only one at delta mass 0.
    /// </summary>
    public class CommonFragmentLossTypesFactory
    {
        private static readonly object LOCK = new object();
        private static CommonFragmentLossTypesFactory instance;

        /// <summary>
        /// The formula of each named loss; Unknown has none.
        /// </summary>
        private static readonly Dictionary<CommonLossTypes, string> COMMON_LOSS_FORMULAS = new Dictionary<CommonLossTypes, string>
        {
            { CommonLossTypes.NoLoss, "" },
            { CommonLossTypes.H2O, "H2O" },
            { CommonLossTypes.NH3, "NH3" }
        };

        private readonly Dictionary<CommonLossTypes, LossType> commonLossTypes = new Dictionary<CommonLossTypes, LossType>();
        private readonly Dictionary<string, LossType> lossTypesByFormula = new Dictionary<string, LossType>();
        private readonly Dictionary<float, LossType> lossTypesByDeltaMass = new Dictionary<float, LossType>();

        private CommonFragmentLossTypesFactory()
        {
            foreach (KeyValuePair<CommonLossTypes, string> common in COMMON_LOSS_FORMULAS)
            {
                commonLossTypes[common.Key] = register(new LossType(new ChemicalFormula(common.Value), common.Key));
            }
        }

        public static CommonFragmentLossTypesFactory getInstance()
        {
            lock (LOCK)
            {
                if (instance == null)
                {
                    instance = new CommonFragmentLossTypesFactory();
                }
                return instance;
            }
        }

        /// <summary>
        /// Keeps the first LossType of each formula and of each delta mass.
        /// </summary>
        private LossType register(LossType lossType)
        {
            lock (LOCK)
            {
                LossType known;
                if (lossTypesByFormula.TryGetValue(lossType.LossChemicalFormulaString, out known))
                {
                    return known;
                }
                lossTypesByFormula[lossType.LossChemicalFormulaString] = lossType;
                if (!lossTypesByDeltaMass.ContainsKey(lossType.DeltaMass))
                {
                    lossTypesByDeltaMass[lossType.DeltaMass] = lossType;
                }
                return lossType;
            }
        }

        private LossType getRegistered(string clppidFormula)
        {
            lock (LOCK)
            {
                LossType known;
                lossTypesByFormula.TryGetValue(clppidFormula, out known);
                return known;
            }
        }

        public LossType getNoLossLossType()
        {
            return commonLossTypes[CommonLossTypes.NoLoss];
        }

        /// <summary>
        /// Null for Unknown, which stands for no particular formula.
        /// </summary>
        public LossType getCommonLossType(CommonLossTypes commonLossType)
        {
            LossType lossType;
            commonLossTypes.TryGetValue(commonLossType, out lossType);
            return lossType;
        }

        /// <summary>
        /// The named losses (water, ammonia), with or without no-loss first.
        /// </summary>
        public LossType[] getCommonLossTypes(bool includeNoLoss)
        {
            return commonLossTypes.Values.Where(x => includeNoLoss || !x.IsNoLoss).OrderBy(x => x.DeltaMass).ToArray();
        }

        /// <summary>
        /// The loss registered under this delta mass, as FragmentIon keeps it; null if the factory
        /// never built a loss of that mass.
        /// </summary>
        public LossType getLossType(float deltaMass)
        {
            lock (LOCK)
            {
                LossType lossType;
                lossTypesByDeltaMass.TryGetValue(deltaMass, out lossType);
                return lossType;
            }
        }

        /// <summary>
        /// The loss of a formula, given as CLPPID delta ("+H2+O") or plain formula ("H2O"), or the
        /// name of a common loss in any case ("noloss", "H2O"). Throws an ArgumentException for a
        /// formula that cannot be parsed or has no mass.
        /// </summary>
        public LossType getNewLossType(string clppidFormula)
        {
            string name = Enum.GetNames(typeof(CommonLossTypes)).FirstOrDefault(x => string.Equals(x, clppidFormula, StringComparison.OrdinalIgnoreCase));
            if (name != null && name != CommonLossTypes.Unknown.ToString())
            {
                return getCommonLossType((CommonLossTypes)Enum.Parse(typeof(CommonLossTypes), name));
            }
            ChemicalFormula formula = new ChemicalFormula(clppidFormula ?? "");
            if (formula.getMonoisotopicMass() == null)
            {
                throw new ArgumentException("the loss formula '" + clppidFormula + "' holds an unknown isotope");
            }
            LossType known = getRegistered(formula.CLPPIDString);
            return known ?? register(new LossType(formula, CommonLossTypes.Unknown));
        }

        /// <summary>
        /// The combination of several losses: the sum of their formulas, counting each base loss
        /// (e.g. water twice gives "2(+H2+O)"). No-loss adds nothing.
        /// </summary>
        public LossType getNewLossType(List<LossType> lossTypesToCombine)
        {
            ChemicalFormula formula = new ChemicalFormula();
            foreach (LossType lossType in lossTypesToCombine)
            {
                formula.add(lossType.LossChemicalFormula);
            }
            LossType known = getRegistered(formula.CLPPIDString);
            return known ?? register(new LossType(formula, lossTypesToCombine));
        }

        /// <summary>
        /// Whether the ion can show the loss: water needs S, T, E or D and ammonia R, K, N or Q among
        /// the residues the ion covers (its first or last fragmentLength residues, the whole sequence
        /// for the precursor; -1 takes the ion's position). Losses in alwaysAllowed, no-loss and
        /// other formulas are always allowed.
        /// </summary>
        public bool allowLoss(LossType lossType, string strippedSequence, FragmentIon ion, int fragmentLength, HashSet<LossType> alwaysAllowed)
        {
            if (lossType == null || lossType.IsNoLoss || (alwaysAllowed != null && alwaysAllowed.Contains(lossType)))
            {
                return true;
            }
            int length = fragmentLength < 0 ? ion.Position : fragmentLength;
            length = Math.Min(length, strippedSequence.Length);
            string covered = ion.Type == IonTypes.precursor ? strippedSequence
                : ion.IsAnyCTermIon() ? strippedSequence.Substring(strippedSequence.Length - length)
                : strippedSequence.Substring(0, length);
            foreach (LossType baseLoss in lossType.getBaseLossTypes())
            {
                if (baseLoss.CommonLossType == CommonLossTypes.H2O && !covered.Any(IsH2OLossAA))
                {
                    return false;
                }
                if (baseLoss.CommonLossType == CommonLossTypes.NH3 && !covered.Any(IsNH3LossAA))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Residues whose side chain can lose ammonia: R, K, N, Q.
        /// </summary>
        public static bool IsNH3LossAA(char aminoAcid)
        {
            return aminoAcid == 'R' || aminoAcid == 'K' || aminoAcid == 'N' || aminoAcid == 'Q';
        }

        /// <summary>
        /// Residues whose side chain can lose water: S, T, E, D.
        /// </summary>
        public static bool IsH2OLossAA(char aminoAcid)
        {
            return aminoAcid == 'S' || aminoAcid == 'T' || aminoAcid == 'E' || aminoAcid == 'D';
        }
    }
}
