using ChartLib;
using ChartLib.CustomAxis;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ChartLibTests
    {
        public ChartLibTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void AxisFormattersLabelTicks()
        {
            var strings = new StringCustomAxis(new[] { "alpha", new string('x', 40) });
            Assert.Equal("alpha", strings.getScaleValue(0));
            Assert.Equal(30, strings.getScaleValue(1).Length);
            Assert.Equal("", strings.getScaleValue(0.5));
            Assert.Equal("", strings.getScaleValue(2));

            Assert.Equal("12.5", new FixedCorrectionCustomAxis(2.5).getScaleValue(10));

            var bars = new BarPlotCustomAxisScale(new Dictionary<double, string> { { 2, "two" } });
            Assert.Equal("two", bars.getScaleValue(2));
            Assert.Equal("3", bars.getScaleValue(3));

            var absolute = new MirroredAbsoluteAxesScale();
            Assert.Equal("3.5", absolute.getScaleValue(-3.5));
            Assert.Equal("2.5E+04", absolute.getScaleValue(-25000));

            var relative = new MirroredRelativeAxisScale(200f, 8f, true);
            Assert.Equal(4.0, relative.calculateScaledValue(-50));
            Assert.Equal("100.0", relative.getScaleValue(50));
            Assert.Equal(0.0, relative.calculateScaledValue(0));
        }
    }
}
