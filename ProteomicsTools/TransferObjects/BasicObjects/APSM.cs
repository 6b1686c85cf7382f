using System.Collections.Generic;

namespace ProteomicsTools.TransferObjects.BasicObjects
{
    /// <summary>
    /// A peptide-spectrum match as the spectral-library cache keeps it: the fragment ions
    /// observed in the spectrum.
    /// </summary>
    public abstract class APSM
    {
        public List<AFragmentIon> ObservedFragments { get; set; }
    }
}
