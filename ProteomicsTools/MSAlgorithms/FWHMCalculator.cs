/*
 * Forwards full-width-at-half-maximum calculation and peak-boundary adjustment to
 * DoubleFWHMCalculator or FloatFWHMCalculator, chosen by the trace array's element type, and
 * passes every argument through unchanged.
 */
namespace ProteomicsTools.MSAlgorithms
{
    public class FWHMCalculator
    {
        /// <summary>
        /// Because these wrappers forward every value explicitly, their own defaults (factor 0.5,
        /// minValue 0, rule off) are the ones that apply, whatever defaults the delegated method
        /// declares.
        /// </summary>
        public static double calculateFWHM(double[,] trace, int apex, out double leftValue, out double rightValue, double factor = .5, double minValue = 0, bool halfTimeBoundryRule = false)
        {
            return DoubleFWHMCalculator.calculateFWHM(trace, apex, out leftValue, out rightValue, factor, minValue, halfTimeBoundryRule);
        }

        public static double calculateFWHM(float[,] trace, int apex, out double leftValue, out double rightValue, double factor = .5, double minValue = 0, bool halfTimeBoundryRule = false)
        {
            return FloatFWHMCalculator.calculateFWHM(trace, apex, out leftValue, out rightValue, factor, minValue, halfTimeBoundryRule);
        }

        /// <summary>
        /// left and right are ref parameters, so the delegated method's changes to them reach the
        /// caller. hm and fm have no defaults and must be supplied.
        /// </summary>
        public static void findBoundries(double[,] trace, ref int left, ref int right, double hm, double fm, double minValue, bool halfTimeBoundryRule = false)
        {
            DoubleFWHMCalculator.findBoundries(trace, ref left, ref right, hm, fm, minValue, halfTimeBoundryRule);
        }

        public static void findBoundries(float[,] trace, ref int left, ref int right, double hm, double fm, double minValue, bool halfTimeBoundryRule = false)
        {
            FloatFWHMCalculator.findBoundries(trace, ref left, ref right, hm, fm, minValue, halfTimeBoundryRule);
        }

        /// <summary>
        /// Also edits left and right in place through ref.
        /// </summary>
        public static void fixBoundriesToLastValidPoint(double[,] trace, ref int left, ref int right)
        {
            DoubleFWHMCalculator.fixBoundriesToLastValidPoint(trace, ref left, ref right);
        }

        public static void fixBoundriesToLastValidPoint(float[,] trace, ref int left, ref int right)
        {
            FloatFWHMCalculator.fixBoundriesToLastValidPoint(trace, ref left, ref right);
        }
    }
}
