namespace ProteomicsTools.TransferObjects.BasicObjects
{
    /// <summary>
    /// An observed fragment ion of a PSM; the store's IFragmentIonFormat gives its byte layout.
    /// </summary>
    public abstract class AFragmentIon
    {
    }
}
