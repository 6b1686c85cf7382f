/*
 * An XIC exposes a raw trace matrix, a mass shift matrix and a length. The factory builds one from
 * data, with mass shifts optional and defaulting to null.
 */
namespace ProteomicsTools.MSAlgorithms.XICConstruction
{
	public interface IXIC
	{
	    float[,] getRawTrace();
	    float[,] getMassShifts();
	    int getLength();
	}

	public interface IXICFactory<T> where T : IXIC
	{
		T getXIC(float[,] data, float[,] massShifts = null);
	}

}
