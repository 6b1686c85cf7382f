namespace FragLib.TransferObjects
{
    /// <summary>
    /// One peptide of a digest at one charge. Mass is the value the digest computes for that
    /// charge: the neutral mass plus one proton per charge (0 when masses are not calculated).
    /// Two peptides are equal when sequence and charge are, so that a digest keeps one entry and
    /// counts the repeats in Redundancy.
    /// </summary>
    public class Peptide
    {
        public Peptide(string sequence, double mass, ushort charge)
        {
            Sequence = sequence;
            Mass = mass;
            Charge = charge;
            Redundancy = 1;
        }

        public string Sequence { get; private set; }

        public double Mass { get; private set; }

        public ushort Charge { get; private set; }

        /// <summary>
        /// Mass divided by the charge; a charge of 0 gives the mass itself.
        /// </summary>
        public double Mz
        {
            get { return Charge > 0 ? Mass / Charge : Mass; }
        }

        /// <summary>
        /// How often the digest produced this peptide; 1 when first made.
        /// </summary>
        public int Redundancy { get; private set; }

        public void AddRedundancy()
        {
            Redundancy++;
        }

        public override bool Equals(object obj)
        {
            Peptide other = obj as Peptide;
            return other != null && other.Charge == Charge && string.Equals(other.Sequence, Sequence);
        }

        public override int GetHashCode()
        {
            return (Sequence == null ? 0 : Sequence.GetHashCode()) * 31 + Charge;
        }
    }
}
