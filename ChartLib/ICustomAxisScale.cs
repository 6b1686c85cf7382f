/*
 * Contract mapping a raw axis value to its tick label text, implemented by the three scales above.
 */
namespace ChartLib
{
    public interface ICustomAxisScale
    {
        string getScaleValue(double originalValue);
    }
}
