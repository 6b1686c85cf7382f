/*
 * Formats axis ticks by adding a fixed offset to each value and printing it with the general "G"
 * format; for example, a correction of 100 shows 2.5 as 102.5.
 */
namespace ChartLib
{
    public class FixedCorrectionCustomAxis : ICustomAxisScale
    {
        private double correction = 0.0;

        public FixedCorrectionCustomAxis(double correction)
        {
            this.correction = correction;
        }

        public string getScaleValue(double originalValue)
        {
            originalValue += correction;

            return originalValue.ToString("G");
        }       
    }
}
