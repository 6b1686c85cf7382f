/*
 * Returns the bin count given to the constructor whatever the data; the only constructor
 * overwrites the 120 initializer.
 */
namespace ChartLib.Elements.Histograms
{
    public class FixedBinStrategy : AHistogramBinStrategy
    {
        private int bins = 120;

        public FixedBinStrategy(int bins)
        {
            this.bins = bins;
        }

        public override int getAppropriateBinNr(double[] allData)
        {
            return bins;
        }

        protected override string getName()
        {
            return "Fixed";
        }
    }
}
