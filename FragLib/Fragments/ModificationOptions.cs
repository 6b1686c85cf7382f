using FragLib.TransferObjects;
using ProteomicsTools.Molecule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FragLib.Fragments {

    /// <summary>
    /// handles modification fragmentation options for a single stripped CMID
    /// </summary>
    public class ModificationOptions {

        /// <summary>
        /// A non-empty CMID without an underscore gets one added at each end, so "PEPTIDE" becomes
        /// "_PEPTIDE_" of length 9. An empty CMID becomes null with length 0.
        /// </summary>
        public ModificationOptions(string strippedCMID, List<LossType>[] modSpecificLossTypes) {
            this.strippedCMID = strippedCMID;
            this.strippedCMID = string.IsNullOrEmpty(this.strippedCMID) ? null : (this.strippedCMID.Contains("_") ? this.strippedCMID : "_" + this.strippedCMID + "_");
            strippedCMIDLength = this.strippedCMID == null ? 0 : this.strippedCMID.Length;
            modificationSpecificLossTypes = modSpecificLossTypes;
        }

        /// <summary>
        /// gets a list of loss types that are compatible with the terminal fragment numbers
        /// </summary>
        public Dictionary<string, LossTypeWithDirection> getFragmentNumberSpecificLossType(int fragmentNumber) {
            List<LossType> lossTypeList = new List<LossType>();
            // Left side: index fragmentNumber of the padded sequence. Index 0, the terminal pad,
            // is folded into fragment 1.
            if ((lossTypeList = modificationSpecificLossTypes[fragmentNumber]) != null) {
                enumerateLeftCombo(lossTypeList);
            }
            if (fragmentNumber == 1 && (lossTypeList = modificationSpecificLossTypes[0]) != null) { //the first index is associated: b1 as well as a 2
                enumerateLeftCombo(lossTypeList);
            }
            // Right side is mirrored. With length 9 and fragmentNumber 2, the index is 9 - 3 = 6.
            // At fragmentNumber 1 the last index, the other pad, is added as well.
            if ((lossTypeList = modificationSpecificLossTypes[strippedCMIDLength - (fragmentNumber + 1)]) != null) {
                enumerateRightCombo(lossTypeList);
            }
            if (fragmentNumber == 1 && (lossTypeList = modificationSpecificLossTypes[strippedCMIDLength - 1]) != null) { //the last index is associated: y1 as well as y2
                enumerateRightCombo(lossTypeList);
            }
            // Keyed by chemical formula. A loss reachable from both sides is marked BOTH rather
            // than listed twice.
            Dictionary<string, LossTypeWithDirection> result = new Dictionary<string, LossTypeWithDirection>();
            foreach (KeyValuePair<string, LossType> entry in leftSidePreviousDict) {
                result[entry.Value.LossChemicalFormulaString] = new LossTypeWithDirection(entry.Value, FragmentDirection.LEFT);
            }
            foreach (KeyValuePair<string, LossType> entry in rightSidePreviousDict) {
                LossTypeWithDirection ltd;
                if (result.TryGetValue(entry.Value.LossChemicalFormulaString, out ltd)) {
                    ltd.direction = FragmentDirection.BOTH;
                } else {
                    result[entry.Value.LossChemicalFormulaString] = new LossTypeWithDirection(entry.Value, FragmentDirection.RIGHT);
                }
            }
            return result;
        }

        /// <summary>
        /// enumerates the different losses that are obtainable if combinations are allowed
        /// </summary>
        /// <param name="currentPositionLossTypeList"></param>
        private void enumerateLeftCombo(List<LossType> currentPositionLossTypeList) {
            //to enumerate we do cross multiplication for those selected loss types
            foreach (LossType newLt in currentPositionLossTypeList) {
                // The copy lets the dictionary be written while the loop runs.
                foreach (LossType oldLt in leftSidePreviousDict.Values.ToList()) { //putting it in the ToList is required to not have any enumeration errors
                    LossType newcomb = CommonFragmentLossTypesFactory.getInstance().getNewLossType(new List<LossType> { newLt, oldLt });
                    leftSidePreviousDict[newcomb.LossChemicalFormulaString] = newcomb;
                }
                leftSidePreviousDict[newLt.LossChemicalFormulaString] = newLt;
            }
        }

        private void enumerateRightCombo(List<LossType> currentPositionLossTypeList) {
            //to enumerate we do cross multiplication for those selected loss types
            foreach (LossType newLt in currentPositionLossTypeList) {
                foreach (LossType oldLt in rightSidePreviousDict.Values.ToList()) { //putting it in the ToList is required to not have any enumeration errors
                    LossType newcomb = CommonFragmentLossTypesFactory.getInstance().getNewLossType(new List<LossType> { newLt, oldLt });
                    rightSidePreviousDict[newcomb.LossChemicalFormulaString] = newcomb;
                }
                rightSidePreviousDict[newLt.LossChemicalFormulaString] = newLt;
            }
        }

        /// <summary>
        /// Distinct losses over all positions, with null positions skipped. Returns an empty array
        /// when no list was given.
        /// </summary>
        public LossType[] getallUniqueModificationSpecificLossTypes() {
            if (modificationSpecificLossTypes != null) {
                HashSet<LossType> lossTypeSet = new HashSet<LossType>();
                foreach (List<LossType> lt in modificationSpecificLossTypes) {
                    if (lt != null) {
                        foreach (LossType ltind in lt) {
                            lossTypeSet.Add(ltind);
                        }
                    }
                }
                return lossTypeSet.ToArray();
            } else return new LossType[0];
        }

        string strippedCMID = null;
        Int32 strippedCMIDLength = 0;

        List<LossType>[] modificationSpecificLossTypes = null;

        Dictionary<string, LossType> leftSidePreviousDict = new Dictionary<string, LossType>();

        Dictionary<string, LossType> rightSidePreviousDict = new Dictionary<string, LossType>();
    }
}
