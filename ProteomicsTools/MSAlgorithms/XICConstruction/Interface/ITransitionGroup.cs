/*
 * Supplies precursor m/z, drift time, fragment and isotope m/z values for a group. For a trace
 * parent it supplies Q1, Q3, MS level, charge and a hash used as a random seed.
 */
using BGSMSEnums;

namespace ProteomicsTools.MSAlgorithms.XICConstruction.Interface
{
	public interface ITransitionGroup
	{
		float getMZ();
		float getDriftTime();
		float[] getFragmentMZs();
		float[] getPrecursorIsotopeMZs();
	}

	public interface IXICParent
	{
	    int getHashCodeForRandomSeed();

	    double getQ1();
	    double getQ3();

	    MSLevel getLevel();
	    int getCharge();
	}


}
