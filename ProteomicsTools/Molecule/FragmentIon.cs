/*
 * Models one peptide fragment ion (type, position, charge, m/z and neutral loss) and offers ways
 * to compare, sort and locate it within a sequence string. Equals and GetHashCode rest on type,
 * position, charge and loss, while the natural order and MzComparer sort by m/z alone.
 * PriorityComparerer ranks ions by type, then charge, then loss. The static helpers turn an ion
 * into the slice of a sequence string it covers: getFragmentCmidSplitPosition finds the index of
 * the residue that ends the fragment, and getFragmentSubString cuts the text at that index, from
 * the right end for x, y and z ions and from the left for all others.
 */
using FragLib.TransferObjects;
using ProteomicsUtil;
using System;
namespace ProteomicsTools.Molecule
{
    public class FragmentIon : IComparable<FragmentIon> , IFragmentIon
    {
        /// <summary>
        /// Only the loss's delta mass is kept. The LossType getter rebuilds a loss object from it
        /// through the factory on every read, so a new ion starts with a delta of zero.
        /// </summary>
        private float deltamass;
        #region property
        public ushort Position { get; set; }
        public ushort Charge { get; set; }
        public double Mz { get; set; }
        /// <summary>
        /// Derived on each read from Mz and Charge, so it follows any later change to either.
        /// </summary>
        public double Mass { get { return MSUtil.getMass(Mz, Charge); } }
        public LossType LossType {
            get {
                return CommonFragmentLossTypesFactory.getInstance().getLossType(deltamass);
            }
             set {
                 deltamass = value.DeltaMass;
            }
        }
        public IonTypes Type { get; set; }
        /// <summary>
        /// Observed peak values: Equals, GetHashCode and the comparers ignore them, but copy
        /// carries them over.
        /// </summary>
        public float MeasuredMz { get; set; }
        public float MeasuredIntensity { get; set; }
        #endregion
        #region constractor
        public FragmentIon() { }

        /// <summary>
        /// Like ToString but without the m/z. For example, a y ion at position 3 with charge 2
        /// gives "y3, 2+,  -" followed by the loss text.
        /// </summary>
        public string getFragmentIonID()
        {
            return Type + Position.ToString() + ", " + Charge.ToString() + "+,  -" + LossType;
        }
        public FragmentIon(IonTypes ionType, int position, double mz, ushort charge, LossType lossType)
        {
            this.Type = ionType;
            this.Position = (ushort)position;
            this.LossType = lossType;
            this.Mz = mz;
            this.Charge = charge;
        }
        #endregion
        #region method
        public FragmentIon copy()
        {
            // LossType passes through its setter, so the copy keeps the same delta mass.
            return new FragmentIon { Type = this.Type, Position = this.Position, LossType = this.LossType, Mz = this.Mz, Charge = this.Charge, MeasuredMz = this.MeasuredMz, MeasuredIntensity = this.MeasuredIntensity };
        }
        public override string ToString()
        {
            return Type + Position.ToString() + " m/z=" +  Mz.ToString() + ", " + Charge.ToString() + "+,  -" + LossType;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (obj is FragmentIon)
            {
                FragmentIon other = (FragmentIon)obj;
                // Mz and the measured values take no part, so two ions with different m/z can
                // still be equal.
                if (other.Position == Position && other.Charge == Charge && other.LossType.Equals(LossType))
                {
                    return other.Type.Equals(Type);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Mixes the same four fields that Equals compares, in unchecked arithmetic so that
        /// overflow wraps instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int s = 13;
                s = s * 7 + Position.GetHashCode();
                s = s * 7 + Charge.GetHashCode();
                s = s * 7 + LossType.GetHashCode();
                s = s * 7 + Type.GetHashCode();
                return s;
            }
        }
        public int ChargeComparer(FragmentIon f2)
        {
            return Charge.CompareTo(f2.Charge);
        }
        /// <summary>
        /// Ranks y ions first, then b ions, and any two other types tie. For example, y against b
        /// gives -1, b against c gives -1, and a against c gives 0.
        /// </summary>
        public int IonTypeComparer(FragmentIon f2)
        {
            if (this.Type == f2.Type)
            {
                return 0;
            }
            else if (this.Type == IonTypes.y)
            {
                return -1;
            }
            else if (f2.Type == IonTypes.y)
            {
                return 1;
            }
            else if (this.Type == IonTypes.b)
            {
                return -1;
            }
            else if (f2.Type == IonTypes.b)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Same pattern for losses: no loss first, then water loss, and all others tie.
        /// </summary>
        public int LossTypeComparer(FragmentIon f2)
        {
            if (LossType == f2.LossType)
            {
                return 0;
            }
            else if (LossType.CommonLossType == CommonLossTypes.NoLoss)
            {
                return -1;
            }
            else if (f2.LossType.CommonLossType == CommonLossTypes.NoLoss)
            {
                return 1;
            }
            else if (LossType.CommonLossType == CommonLossTypes.H2o)
            {
                return -1;
            }
            else if (f2.LossType.CommonLossType == CommonLossTypes.H2o)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// The natural order is by m/z only, unlike Equals.
        /// </summary>
        public int CompareTo(FragmentIon other)
        {
            return Mz.CompareTo(other.Mz);
        }

        #endregion
        #region static method
        public static Comparison<FragmentIon> MzComparer = delegate (FragmentIon f1, FragmentIon f2)
        {

            return f1.Mz.CompareTo(f2.Mz);
        };
        /// <summary>
        /// Ion type decides first, ascending charge breaks ties, then loss. For example, y2 at 2+
        /// sorts before b5 at 1+ because ion type wins, and two y ions at 1+ and 2+ sort 1+ first.
        /// </summary>
        public static Comparison<FragmentIon> PriorityComparerer = delegate (FragmentIon f1, FragmentIon f2)
        {
            int resultIon = f1.IonTypeComparer(f2);
            if (resultIon == 0)
            {
                int resultCha = f1.ChargeComparer(f2);
                if (resultCha == 0)
                {
                    int resultPTM = f1.LossTypeComparer(f2);
                    return resultPTM;
                }
                else
                {
                    return resultCha;
                }
            }
            else
            {
                return resultIon;
            }

        };
        public static string getFragmentSubString(string cmid, FragmentIon ion)
        {
            int splitPosition = getFragmentCmidSplitPosition(cmid, ion);
            if (splitPosition >= 0)
            {
                if (ion.Type == IonTypes.z || ion.Type == IonTypes.y || ion.Type == IonTypes.x)
                {
                    // For a C-terminal ion, the text from the split residue to the end already
                    // holds that residue's modification. "AB[+16]C" with y2 splits at index 1 and
                    // gives "B[+16]C".
                    return cmid.Substring(splitPosition, cmid.Length - splitPosition);
                }
                else
                {
                    // N-terminal ions take the text up to and with the residue at the split index
                    // and its modification. For "AB[+16]C" with b2, this gives "AB[+16]".
                    int end = splitPosition + 1;
                    if (end < cmid.Length && cmid[end] == '[')
                    {
                        end = cmid.IndexOf(']', end) + 1;
                    }
                    return cmid.Substring(0, end);
                }
            }
            else
            {
                // -1 means the sequence has fewer counted residues than the ion's position.
                return null;
            }
        }
        public static int getFragmentCmidSplitPosition(string cmid, FragmentIon ion)
        {
            IonTypes type = ion.Type;
            int position = ion.Position;
            // C-terminal types scan from the last character toward index 0, and every other type
            // scans from the start, which is why the loop tests i != end rather than a bound.
            int start = (type == IonTypes.z || type == IonTypes.y || type == IonTypes.x) ? cmid.Length - 1 : 0;
            int end = (type == IonTypes.z || type == IonTypes.y || type == IonTypes.x) ? -1 : cmid.Length;
            int loopDelta = (type == IonTypes.z || type == IonTypes.y || type == IonTypes.x) ? -1 : 1;
            bool inModification = false;
            for (int i = start; i != end; i += loopDelta)
            {
                // Only residue letters outside brackets count down the position; '_' and the text
                // between brackets are skipped.
                if (cmid[i] != '_' && cmid[i] != '[' && cmid[i] != ']' && !inModification)//_表示切割位点；modification表示在‘[’与‘]’之间
                {
                    position--;
                }
                else if (cmid[i] == '[' || cmid[i] == ']')
                {
                    // Toggling works in either scan direction, since each modification has one
                    // bracket on each side.
                    inModification = !inModification;
                }
                // Returns the index of the position-th counted residue. For example, y1 on
                // "AB[+16]C" stops at index 7.
                if (position == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// The same type set that the split helpers treat as C-terminal.
        /// </summary>
        public bool IsAnyCTermIon()
        {
            return (Type == IonTypes.z || Type == IonTypes.y || Type == IonTypes.x);
        }
        public bool IsAnyNTermIon()
        {
            return (Type == IonTypes.a || Type == IonTypes.b || Type == IonTypes.c);
        }
        #endregion
    }
}
