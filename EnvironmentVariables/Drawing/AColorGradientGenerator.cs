using System.Drawing;

namespace EnvironmentVariables.Drawing
{
    /// <summary>
    /// Maps values between Min and Max to colours.
    /// </summary>
    public abstract class AColorGradientGenerator
    {
        public double Min { get; set; }

        public double Max { get; set; }

        public abstract Color getColor(double value);
    }
}
