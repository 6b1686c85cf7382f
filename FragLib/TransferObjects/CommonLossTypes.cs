namespace FragLib.TransferObjects
{
    /// <summary>
    /// The neutral losses that the loss-type factory knows by name; None and H2o are aliases of
    /// NoLoss and H2O. The members are declared sorted by value, and within one value the order
    /// decides which name Enum.ToString (the loss label) returns under Mono: NoLoss and H2O.
    /// </summary>
    public enum CommonLossTypes
    {
        Unknown = 0,
        None = 1,
        NoLoss = 1,
        H2o = 2,
        H2O = 2,
        NH3 = 3
    }
}
