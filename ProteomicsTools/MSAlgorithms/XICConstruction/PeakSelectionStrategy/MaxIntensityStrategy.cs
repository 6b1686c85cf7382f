/*
 * Chooses the most intense point between the bounds, scanning forward from the start index; data
 * point recovery is on unless the constructor turns it off.
 */
namespace ProteomicsTools.MSAlgorithms.XICConstruction.PeakSelectionStrategy
{
    public class MaxIntensityStrategy : SelectionStrategy
    {
        public MaxIntensityStrategy()
        {
            AllowDatapointRecovery = true;
        }
        public MaxIntensityStrategy(bool allowDataPointRecovery)
        {
            AllowDatapointRecovery = allowDataPointRecovery;
        }

        protected override int doGetMZIndex(float[,] values, int index, float q3, float lowerBound, float upperBound)
        {
            int scan2 = index;
            float maximum = -1;
            bool lb = false;

            // The scan stops at the first m/z at or above upperBound and never examines the last
            // array element. Points count only once some point after index 0 has exceeded
            // lowerBound, and -1 is returned when no counted point has positive intensity.
            for (int i = index; i < values.GetLength(1) - 1 && values[0, i] < upperBound; i++)
            {
                lb = lb || (i > 0 && values[0, i] > lowerBound);
                if (lb && values[1, i] > maximum)
                {
                    scan2 = i;
                    maximum = values[1, i];
                }
            }
            return maximum > 0 ? scan2 : -1;
        }

        public override string ToString()
        {
            return "Max intensity strategy";
        }
    }
}
