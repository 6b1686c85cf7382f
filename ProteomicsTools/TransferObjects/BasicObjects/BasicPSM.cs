using System.Collections.Generic;

namespace ProteomicsTools.TransferObjects.BasicObjects
{
    /// <summary>
    /// A PSM that holds nothing but its observed fragment ions.
    /// </summary>
    public class BasicPSM : APSM
    {
        public BasicPSM(List<AFragmentIon> fragments)
        {
            this.ObservedFragments = fragments;
        }
    }
}
