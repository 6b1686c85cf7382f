namespace ProteomicsTools.TransferObjects.Interfaces
{
    /// <summary>
    /// An object that belongs to an inference group; objects with the same id are grouped.
    /// </summary>
    public interface IInferenceGroupingObject
    {
        string InferenceId { get; set; }
    }
}
