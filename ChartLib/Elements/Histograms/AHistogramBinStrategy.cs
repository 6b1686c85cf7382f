/*
 * Base for rules that pick a histogram bin count from raw data; ToString reports the rule's
 * display name.
 */
namespace ChartLib.Elements.Histograms
{
    public abstract class AHistogramBinStrategy
    {
        protected abstract string getName();
        public abstract int getAppropriateBinNr(double[] allData);
        public override string ToString()
        {
            return getName();
        }
    }
}
