/*
 * Produces a filtered list of B and Y fragment ions for one sequence string. It runs a
 * Fragmentation with common loss types and a fixed options object. It then keeps only fragments at
 * position 3 or later whose charge passes a mass check and whose loss the loss-type factory allows
 * for the stripped sequence.
 */
using FragLib.Fragments;
using FragLib.TransferObjects;
using ProteomicsTools.Molecule;
using ProteomicsTools.TransferObjects.SearchEngine.Modification;
using System.Collections.Generic;


namespace FragLib
{
    public class EasyFragmentCalculator
    {
        public List<FragmentIon> GenerateFragments(string cmid)
        {
            Fragmentation fragmentation = new Fragmentation(null);

            HashSet<IonTypes> commonIonTypes = new HashSet<IonTypes>() {
                IonTypes.B,
                IonTypes.Y
            };

            LossType[] lossTypes = CommonFragmentLossTypesFactory.getInstance().getCommonLossTypes(true);

            FragmentationOptions options = new FragmentationOptions(commonIonTypes, lossTypes, 0.0, double.MaxValue, int.MaxValue, 0, true);


            List<FragmentIon> list = fragmentation.getFragments(cmid, 2, options, null);

            List<FragmentIon> filteredList = new List<FragmentIon>();
            // Modification markup is removed so the loss check sees only the plain residue
            // sequence.
            string clearSequence = CMIDUtil.ToStrippedSequence(cmid);
            foreach (FragmentIon frag in list)
            {
                // Fragments at positions 1 and 2 are dropped, along with multiply charged ions too
                // light to keep.
                if (frag.Position >= 3 && chargeMakesSense(frag))
                {
                    // The same factory instance that supplied the loss types decides, per
                    // fragment, whether its loss is acceptable for this sequence.
                    if (CommonFragmentLossTypesFactory.getInstance().allowLoss(frag.LossType, clearSequence, frag, -1, null))
                    {
                        filteredList.Add(frag);
                    }
                }
            }

            return filteredList;
        }

        /// <summary>
        /// Singly charged ions are always kept. Higher charges are kept only from mass 800 up, so a
        /// charge-2 ion of mass 650 is dropped and one of mass 900 is kept.
        /// </summary>
        private bool chargeMakesSense(FragmentIon ion)
        {
            if (ion.Charge == 1) return true;
            if (ion.Mass < 800) return false;
            return true;
        }


    }
}
