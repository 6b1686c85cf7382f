/*
 * Holds the settings that steer fragment generation: the selected ion types, the loss types, the
 * m/z window and the fragment number bounds. The constructor normalizes its inputs. The precursor
 * ion becomes the allowPrecursorIon flag instead of a selected ion type, a no-loss entry is turned
 * into the generateNoLoss flag, and the m/z bounds are clamped. Selected ions are tracked both as
 * a boolean mask indexed by enum value, for constant-time lookup, and as a set for counting and
 * enumeration. The add and remove methods update both. LossTypeWithDirection pairs a loss type
 * with the fragment direction it applies to.
 */
using FragLib.TransferObjects;
using ProteomicsTools.Molecule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FragLib.Fragments {
    public class FragmentationOptions {

        public FragmentationOptions(HashSet<IonTypes> ionTypes, LossType[] lossTypes, double minFragmentMz = 0, double maxFragmentMz = double.MaxValue, Int32 maxFragmentNumber = Int32.MaxValue, Int32 minFragmentNumber = 0, bool generateAllPrecursorIonLossCombinations = true) {
            // A null set counts as empty, so no ion type is selected and allowPrecursorIon ends up
            // false.
            if (ionTypes == null) {
                ionTypes = new HashSet<IonTypes>();
            }
            foreach (IonTypes it in ionTypes) {
                // The precursor ion is left out of the mask and the set and is recorded only
                // through allowPrecursorIon.
                if (it == IonTypes.PrecursorIon) {
                    continue;
                }
                selectedIonsMask[(int)it] = true;
                selectedIons.Add(it);
            }
            if ((lossTypes == null) || (lossTypes.Length == 0)) {
                lossTypes = new LossType[0];
            } else {
                // If losses are given without no-loss, unmodified fragments are switched off:
                // passing only a water loss gives generateNoLoss false. A null or empty list
                // leaves it true.
                if (!lossTypes.Contains(CommonFragmentLossTypesFactory.getInstance().getCommonLossType(CommonLossTypes.NoLoss))) { //we do not want no loss when we have a loss type that contains loss
                    generateNoLoss = false;
                }
                // No-loss is never kept in the stored list, because generateNoLoss stands for it.
                lossTypes = lossTypes.Where(x => x.CommonLossType != CommonLossTypes.NoLoss).ToArray();
            }
            _lossTypes = lossTypes;
            if (minFragmentMz < 0) {
                minFragmentMz = 0;
            }
            _minFragmentMz = minFragmentMz;
            // A maximum below the minimum collapses the window to one value: minimum 200 and
            // maximum 150 give 200 to 200.
            if (maxFragmentMz < _minFragmentMz) {
                maxFragmentMz = _minFragmentMz;
            }
            _maxFragmentMz = maxFragmentMz;
            this.MaxFragmentNumber = maxFragmentNumber;
            MinFragmentNumber = minFragmentNumber;
            this.allowPrecursorIon = ionTypes.Contains(IonTypes.PrecursorIon);
            this.generateAllPrecursorIonLossCombinations = generateAllPrecursorIonLossCombinations;
        }

        public readonly bool allowPrecursorIon = false;
        public readonly bool generateAllPrecursorIonLossCombinations = true;
        public readonly bool generateNoLoss = true;

        /// <summary>
        /// Sized to the number of enum values and indexed by each ion type's numeric value.
        /// </summary>
        private bool[] selectedIonsMask = new bool[Enum.GetValues(typeof(IonTypes)).Length];
        private HashSet<IonTypes> selectedIons = new HashSet<IonTypes>();
        private LossType[] _lossTypes = null;
        private double _minFragmentMz = 0;
        private double _maxFragmentMz = double.MaxValue;

        public bool ContainsIonType(IonTypes type) {
            return selectedIonsMask[(int)type];
        }

        /// <summary>
        /// Unlike the constructor, this accepts PrecursorIon as an ordinary ion type and leaves
        /// allowPrecursorIon unchanged.
        /// </summary>
        public void AddIonTypes(params IonTypes[] types) {
            foreach (IonTypes it in types) {
                selectedIonsMask[(int)it] = true;
                selectedIons.Add(it);
            }
        }

        public void RemoveIonTypes(params IonTypes[] types) {
            foreach (IonTypes it in types) {
                selectedIonsMask[(int)it] = false;
                selectedIons.Remove(it);
            }
        }

        public int IonTypeCount {
            get { return selectedIons.Count; }
        }

        public HashSet<IonTypes> SelectedIons {
            get { return selectedIons; }
        }

        public LossType[] LossTypes {
            get {
                return _lossTypes;
            }
        }


        public double MinFragmentMz {
            get { return _minFragmentMz; }
            // Unlike the constructor, the setters do no clamping, so a minimum above the maximum
            // can be set here.
            set { _minFragmentMz = value; }
        }

        public double MaxFragmentMz {
            get { return _maxFragmentMz; }
            set { _maxFragmentMz = value; }
        }

        public Int32 MaxFragmentNumber { get; set; }

        public bool isInMzRange(double mz) {
            // Both bounds are inclusive. If the minimum exceeds the maximum, no m/z passes.
            return ((_minFragmentMz <= mz) && (mz <= _maxFragmentMz));
        }

        public Int32 MinFragmentNumber { get; set; }
    }

    /// <summary>
    /// class for handling loss types at different residue indexes
    /// </summary>
    public class LossTypeWithDirection {

        public LossTypeWithDirection(LossType lType, FragmentDirection direction) {
            this.lType = lType;
            this.direction = direction;
        }

        public LossType lType { get; set; }
        public FragmentDirection direction { get; set; }

        public override string ToString() {
            return (lType.Label + " (direction: " + direction.ToString() + ")");
        }
    }
}
